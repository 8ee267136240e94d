// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s.Configuration
{
    /// <summary>An object that checks itself and reports errors to a validation context.</summary>
    public interface IContextualValidatableObject
    {
        void Validate(IObjectValidationContext context);
    }
}

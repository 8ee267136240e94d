// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s.Configuration
{
    /// <summary>Kind of validation error.</summary>
    public enum ObjectValidationErrorType
    {
        RequiredValueMissing
    }
}

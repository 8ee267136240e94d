// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s.Configuration
{
    /// <summary>Collects the errors found while validating an object.</summary>
    public interface IObjectValidationContext
    {
        void AddError(ObjectValidationError error);

        /// <summary>Adds a <see cref="ObjectValidationErrorType.RequiredValueMissing"/> error when the reference points at nothing.</summary>
        void CheckEntityReferenceIsNotNull<T>(object owner, EntityReference<T> reference)
            where T : EntityBase;
    }
}

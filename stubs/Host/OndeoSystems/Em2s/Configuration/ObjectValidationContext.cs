// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s.Configuration
{
    /// <summary>Keeps the validation errors, in the order found.</summary>
    public class ObjectValidationContext : IObjectValidationContext
    {
        private readonly List<ObjectValidationError> errors = [];

        public IReadOnlyList<ObjectValidationError> Errors => errors;

        public void AddError(ObjectValidationError error) => errors.Add(error);

        public void CheckEntityReferenceIsNotNull<T>(object owner, EntityReference<T> reference)
            where T : EntityBase
        {
            if (reference?.Id == null)
            {
                AddError(new ObjectValidationError(ObjectValidationErrorType.RequiredValueMissing,
                                                   $"{owner.GetType().Name}: no {typeof(T).Name} is referenced."));
            }
        }
    }
}

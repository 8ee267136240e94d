// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s.Configuration
{
    /// <summary>An error found while validating an object.</summary>
    public class ObjectValidationError
    {
        public ObjectValidationError(ObjectValidationErrorType type, string message)
        {
            Type = type;
            Message = message;
        }

        public ObjectValidationErrorType Type { get; }

        public string Message { get; }
    }
}

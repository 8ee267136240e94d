// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx
{
    /// <summary>A property value an object must have.</summary>
    public class ObjectPropertyCriteria
    {
        public ObjectPropertyCriteria(string propertyName, object value)
        {
            PropertyName = propertyName;
            Value = value;
        }

        public string PropertyName { get; }

        public object Value { get; }
    }
}

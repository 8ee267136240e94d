// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx.Spatial
{
    /// <summary>Display name of an enum member, read from a resource class.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LocalizableEnumMemberDisplayNameAttribute : Attribute
    {
        public LocalizableEnumMemberDisplayNameAttribute(Type resourceType, string resourceName)
        {
        }
    }
}

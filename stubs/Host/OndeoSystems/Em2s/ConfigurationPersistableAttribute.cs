// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s
{
    /// <summary>Marks a property the configuration stores.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigurationPersistableAttribute : Attribute
    {
    }
}

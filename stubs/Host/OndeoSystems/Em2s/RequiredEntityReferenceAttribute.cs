// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s
{
    /// <summary>Marks an entity reference that must point at an entity when validated.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RequiredEntityReferenceAttribute : Attribute
    {
    }
}

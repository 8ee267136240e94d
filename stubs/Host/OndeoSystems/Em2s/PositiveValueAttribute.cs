// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s
{
    /// <summary>Marks a value that must not be negative; zero is accepted only when allowed.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PositiveValueAttribute : Attribute
    {
        public PositiveValueAttribute(bool allowZero)
        {
        }
    }
}

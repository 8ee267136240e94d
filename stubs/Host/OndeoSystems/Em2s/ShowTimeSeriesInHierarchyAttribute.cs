// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s
{
    /// <summary>Marks a time series property shown in the hierarchy.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ShowTimeSeriesInHierarchyAttribute : Attribute
    {
    }
}

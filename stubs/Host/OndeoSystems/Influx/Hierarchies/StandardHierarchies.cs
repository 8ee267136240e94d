// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx.Hierarchies
{
    /// <summary>The hierarchies the platform builds.</summary>
    public enum StandardHierarchies
    {
        System
    }
}

// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx.Module
{
    /// <summary>The platform's core module, which other modules depend on.</summary>
    public class InfluxCoreModule : InfluxModule
    {
    }
}

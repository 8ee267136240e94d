// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx.Model
{
    /// <summary>A monitoring station.</summary>
    public class MonitoringStation : InfluxEntity
    {
    }
}

// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx.Model
{
    /// <summary>A measuring station.</summary>
    public class Station : InfluxEntity
    {
    }
}

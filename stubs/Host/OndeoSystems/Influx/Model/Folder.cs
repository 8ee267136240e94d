// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx.Model
{
    /// <summary>A folder grouping entities.</summary>
    public class Folder : InfluxEntity
    {
    }
}

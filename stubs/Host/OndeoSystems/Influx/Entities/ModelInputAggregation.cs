// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx.Entities
{
    /// <summary>How a model input combines samples over each time step.</summary>
    public enum ModelInputAggregation
    {
        None
    }
}

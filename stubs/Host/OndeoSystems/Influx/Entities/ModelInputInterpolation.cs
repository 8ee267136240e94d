// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx.Entities
{
    /// <summary>How a model input fills the times between samples.</summary>
    public enum ModelInputInterpolation
    {
        None
    }
}

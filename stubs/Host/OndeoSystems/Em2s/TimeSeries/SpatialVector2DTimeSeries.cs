// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s.TimeSeries
{
    /// <summary>A time series of vector fields on a grid.</summary>
    public class SpatialVector2DTimeSeries : DataTimeSeries<SpatialVector2DField>
    {
        public SpatialGrid SpatialGrid { get; set; }
    }
}

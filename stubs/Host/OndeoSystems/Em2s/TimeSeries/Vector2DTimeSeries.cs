// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s.TimeSeries
{
    /// <summary>A time series of vectors at one place (such as a wind station's X/Y velocity).</summary>
    public class Vector2DTimeSeries : DataTimeSeries<Vector2D>
    {
    }
}

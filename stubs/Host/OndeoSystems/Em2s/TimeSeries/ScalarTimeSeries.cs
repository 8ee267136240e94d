// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s.TimeSeries
{
    /// <summary>A time series of numbers.</summary>
    public class ScalarTimeSeries : DataTimeSeries<double>
    {
    }
}

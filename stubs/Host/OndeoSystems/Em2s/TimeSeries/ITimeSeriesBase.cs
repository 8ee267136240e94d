// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s.TimeSeries
{
    /// <summary>Marks a time series entity.</summary>
    public interface ITimeSeriesBase
    {
    }
}

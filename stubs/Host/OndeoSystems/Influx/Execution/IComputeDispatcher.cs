// Plain stand-in of the forecasting platform.
using OndeoSystems.Em2s.TimeSeries;

namespace OndeoSystems.Influx.Execution
{
    /// <summary>
    /// Queues the computations that follow new samples of time series; they run once the
    /// dispatcher is disposed, not when queued.
    /// </summary>
    public interface IComputeDispatcher : IDisposable
    {
        /// <summary>
        /// Queues the computations of the series between two times, forecast ones when a time of
        /// forecast is given, observed ones otherwise.
        /// </summary>
        void AppendCompute(ITimeSeriesBase timeSeries, DateTime startTime, DateTime endTime, DateTime? timeOfForecast);
    }
}

// Plain stand-in of the forecasting platform.
using OndeoSystems.Em2s.TimeSeries;

namespace OndeoSystems.Influx.Execution
{
    /// <summary>Keeps the computations appended to it; running them is not part of this stand-in.</summary>
    public class ComputeDispatcher : IComputeDispatcher
    {
        private readonly List<(ITimeSeriesBase TimeSeries, DateTime StartTime, DateTime EndTime, DateTime? TimeOfForecast)> computes = [];

        /// <summary>Gets the computations appended, in order.</summary>
        public IReadOnlyList<(ITimeSeriesBase TimeSeries, DateTime StartTime, DateTime EndTime, DateTime? TimeOfForecast)> Computes => computes;

        public void AppendCompute(ITimeSeriesBase timeSeries, DateTime startTime, DateTime endTime, DateTime? timeOfForecast) =>
            computes.Add((timeSeries, startTime, endTime, timeOfForecast));

        public void Dispose()
        {
        }
    }
}

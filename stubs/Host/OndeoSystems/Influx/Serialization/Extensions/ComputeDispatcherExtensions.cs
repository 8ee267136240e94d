// Plain stand-in of the forecasting platform.
using OndeoSystems.Em2s.TimeSeries;
using OndeoSystems.Influx.Execution;

namespace OndeoSystems.Influx.Serialization.Extensions
{
    /// <summary>Queues computations for the period new samples cover.</summary>
    public static class ComputeDispatcherExtensions
    {
        /// <summary>Queues the computations of observed samples; nothing when there are none.</summary>
        public static void AppendObservedCompute<T>(this IComputeDispatcher dispatcher, IEnumerable<DataSample<T>> samples,
                                                    ITimeSeriesBase timeSeries) =>
            Append(dispatcher, samples, timeSeries, null);

        /// <summary>Queues the computations of forecast samples; nothing when there are none.</summary>
        public static void AppendForecastCompute<T>(this IComputeDispatcher dispatcher, IEnumerable<DataSample<T>> samples,
                                                    DateTime timeOfForecast, ITimeSeriesBase timeSeries) =>
            Append(dispatcher, samples, timeSeries, timeOfForecast);

        private static void Append<T>(IComputeDispatcher dispatcher, IEnumerable<DataSample<T>> samples,
                                      ITimeSeriesBase timeSeries, DateTime? timeOfForecast)
        {
            var times = samples.Select(s => s.Time).ToList();
            if (times.Count > 0)
            {
                dispatcher.AppendCompute(timeSeries, times.Min(), times.Max(), timeOfForecast);
            }
        }
    }
}

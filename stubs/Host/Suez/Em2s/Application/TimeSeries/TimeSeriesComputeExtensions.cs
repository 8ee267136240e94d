// Plain stand-in of the forecasting platform.
using OndeoSystems.Em2s.TimeSeries;
using OndeoSystems.Influx.Execution;
using OndeoSystems.Influx.Serialization.Extensions;

namespace Suez.Em2s.Application.TimeSeries
{
    /// <summary>Queues computations for samples that span a time of forecast.</summary>
    public static class TimeSeriesComputeExtensions
    {
        /// <summary>
        /// Splits the samples at the time of forecast: those up to it are observed, those from it on
        /// are forecast (a sample at that time is both).
        /// </summary>
        public static void AppendObservedAndForecastCompute<T>(this IComputeDispatcher dispatcher, DataSample<T>[] samples,
                                                               DateTime timeOfForecast, ITimeSeriesBase timeSeries)
        {
            dispatcher.AppendObservedCompute(samples.Where(s => s.Time <= timeOfForecast), timeSeries);
            dispatcher.AppendForecastCompute(samples.Where(s => s.Time >= timeOfForecast), timeOfForecast, timeSeries);
        }
    }
}

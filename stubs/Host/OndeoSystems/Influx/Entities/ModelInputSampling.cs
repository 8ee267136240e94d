// Plain stand-in of the forecasting platform.
using OndeoSystems.Em2s.TimeSeries;

namespace OndeoSystems.Influx.Entities
{
    /// <summary>Sampling of model inputs over a query's window.</summary>
    internal static class ModelInputSampling
    {
        /// <summary>
        /// Samples the series (the first one with a value wins at each time) over the window: at
        /// the series' own times for a zero time step, otherwise every time step from the start,
        /// each time taking the sample there, the line between its neighbours when
        /// <paramref name="interpolate"/> is given, or else the last sample before it within the
        /// query's lookup period; where none has a value, the default value when
        /// <paramref name="useDefaultValue"/>, else no sample. With no series, the default value at
        /// the window's times. Aggregating samples over each time step is not part of the stand-in.
        /// </summary>
        public static DataSample<T>[] Sample<T>(IReadOnlyList<DataTimeSeries<T>> series, T defaultValue, bool useDefaultValue, ModelInputDataQuery query,
                                                ModelInputAggregation aggregation, Func<T, T, double, T> interpolate = null)
        {
            if (aggregation != ModelInputAggregation.None)
            {
                throw new NotImplementedException($"{aggregation} aggregation of model inputs");
            }

            bool InWindow(DateTime time) => time >= query.StartTime && (time < query.EndTime || query.IncludeEndTime && time == query.EndTime);

            IEnumerable<DateTime> times = query.TimeStep > TimeSpan.Zero
                ? Enumerable.Range(0, (int)((query.EndTime - query.StartTime).Ticks / query.TimeStep.Ticks) + 1)
                            .Select(i => query.StartTime + i * query.TimeStep)
                : series.Count == 0
                    ? [query.StartTime, query.EndTime]
                    : series.SelectMany(s => s.DataSamples.Select(d => d.Time)).Distinct().Order();

            var result = new List<DataSample<T>>();
            foreach (var time in times.Where(InWindow))
            {
                var sample = series.Select(s => ValueAt(s.DataSamples.ToList(), time, query, interpolate)).FirstOrDefault(s => s != null)
                             ?? (series.Count == 0 || useDefaultValue ? new DataSample<T>(time, defaultValue) : null);
                if (sample != null)
                {
                    result.Add(sample);
                }
            }

            return result.ToArray();
        }

        private static DataSample<T> ValueAt<T>(List<DataSample<T>> samples, DateTime time, ModelInputDataQuery query, Func<T, T, double, T> interpolate)
        {
            var before = samples.LastOrDefault(s => s.Time <= time);
            if (before == null || before.Time == time)
            {
                return before;
            }

            var after = samples.FirstOrDefault(s => s.Time > time);
            if (interpolate != null && after != null)
            {
                return new DataSample<T>(time, interpolate(before.Value, after.Value, (time - before.Time) / (after.Time - before.Time)));
            }

            bool withinLookup = query.MaximumLookpPeriodForBestData <= TimeSpan.Zero || time - before.Time <= query.MaximumLookpPeriodForBestData;
            return withinLookup ? new DataSample<T>(time, before.Value) : null;
        }
    }
}

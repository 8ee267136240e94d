// Plain stand-in of the forecasting platform.
using OndeoSystems.Em2s.TimeSeries;

namespace OndeoSystems.Influx.Entities
{
    /// <summary>Sampling of model inputs over a query's window.</summary>
    internal static class ModelInputSampling
    {
        /// <summary>
        /// Samples the inputs' series of <typeparamref name="T"/> (the first one with a value wins at
        /// each time) over the window: at the series' own times for a zero time step, otherwise every
        /// time step from the start, each time taking the sample there, or else the last sample
        /// before it within the query's lookup period; where none has a value, the default value when
        /// <paramref name="useDefaultValue"/>, else no sample. With no such series, the default value
        /// at the window's times.
        /// </summary>
        public static DataSample<T>[] Sample<T>(IEnumerable<ModelMixedInputTimeSeries> inputs, T defaultValue, bool useDefaultValue, ModelInputDataQuery query)
        {
            var series = inputs.Select(i => i.TimeSeries).OfType<DataTimeSeries<T>>().ToList();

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
                var sample = series.Select(s => ValueAt(s.DataSamples.ToList(), time, query)).FirstOrDefault(s => s != null)
                             ?? (series.Count == 0 || useDefaultValue ? new DataSample<T>(time, defaultValue) : null);
                if (sample != null)
                {
                    result.Add(sample);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Samples the inputs' series of fields as <see cref="Sample{T}"/> does, without default
        /// value; cells without a value take <paramref name="defaultValue"/> when
        /// <paramref name="replaceNulls"/>. None when no such series is given.
        /// </summary>
        public static DataSample<TField>[] SampleSpatial<TField, TCell>(IEnumerable<ModelMixedInputTimeSeries> inputs, TCell defaultValue, bool replaceNulls, ModelInputDataQuery query,
                                                                        Func<TField, TCell?[,]> cells, Func<TField, TCell?[,], TField> withCells)
            where TCell : struct
        {
            if (!inputs.Any(i => i.TimeSeries is DataTimeSeries<TField>))
            {
                return [];
            }

            var samples = Sample<TField>(inputs, default!, false, query);
            if (!replaceNulls)
            {
                return samples;
            }

            return samples.Select(s =>
            {
                var values = (TCell?[,])cells(s.Value).Clone();
                for (int row = 0; row < values.GetLength(0); row++)
                {
                    for (int column = 0; column < values.GetLength(1); column++)
                    {
                        values[row, column] ??= defaultValue;
                    }
                }

                return new DataSample<TField>(s.Time, withCells(s.Value, values));
            }).ToArray();
        }

        private static DataSample<T> ValueAt<T>(List<DataSample<T>> samples, DateTime time, ModelInputDataQuery query)
        {
            var before = samples.LastOrDefault(s => s.Time <= time);
            if (before == null || before.Time == time)
            {
                return before;
            }

            bool withinLookup = query.MaximumLookpPeriodForBestData <= TimeSpan.Zero || time - before.Time <= query.MaximumLookpPeriodForBestData;
            return withinLookup ? new DataSample<T>(time, before.Value) : null;
        }
    }
}

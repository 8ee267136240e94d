// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s.TimeSeries
{
    /// <summary>A time series of fields on a grid.</summary>
    public class SpatialTimeSeries : DataTimeSeries<SpatialField>
    {
        public SpatialGrid SpatialGrid { get; set; }

        /// <summary>Returns the samples with a field from the start time to before (or at) the end time.</summary>
        public DataSample<SpatialField>[] GetValidDataSamples(DateTime startTime, DateTime endTime, bool includeEndTime) =>
            DataSamples.Where(s => s.Value != null && s.Time >= startTime && (s.Time < endTime || includeEndTime && s.Time == endTime))
                       .ToArray();

        /// <summary>
        /// As <see cref="GetValidDataSamples"/> after the start time; at the start time (when
        /// included) the last sample with a field at or before it, looked for back to the
        /// maximum lookup period.
        /// </summary>
        public DataSample<SpatialField>[] GetBestValidDataSamples(DateTime startTime, DateTime endTime, bool includeStartTime, bool includeEndTime, TimeSpan maximumLookupPeriod)
        {
            var samples = GetValidDataSamples(startTime, endTime, includeEndTime).Where(s => s.Time > startTime);
            var first = DataSamples.LastOrDefault(s => s.Value != null && s.Time <= startTime && s.Time >= startTime - maximumLookupPeriod);
            return includeStartTime && first != null ? samples.Prepend(first).ToArray() : samples.ToArray();
        }
    }
}

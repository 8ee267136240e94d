// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s.TimeSeries
{
    /// <summary>A time series of fields on a grid.</summary>
    public class SpatialTimeSeries : DataTimeSeries<SpatialField>
    {
        public SpatialGrid SpatialGrid { get; set; }

        /// <summary>Sampling for model inputs; specified later.</summary>
        public DataSample<SpatialField>[] GetValidDataSamples(DateTime startTime, DateTime endTime, bool includeEndTime) =>
            throw new NotImplementedException();

        /// <summary>Sampling for model inputs; specified later.</summary>
        public DataSample<SpatialField>[] GetBestValidDataSamples(DateTime startTime, DateTime endTime, bool includeStartTime, bool includeEndTime, TimeSpan maximumLookupPeriod) =>
            throw new NotImplementedException();
    }
}

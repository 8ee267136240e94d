// Plain stand-in of the forecasting platform.
using OndeoSystems.Influx.Entities;

namespace OndeoSystems.Em2s.TimeSeries
{
    /// <summary>The period and time step for which a model input is sampled.</summary>
    public class ModelInputDataQuery
    {
        public ModelInputDataQuery(DateTime startTime, DateTime endTime, TimeSpan timeStep, bool includeEndTime)
        {
            StartTime = startTime;
            EndTime = endTime;
            TimeStep = timeStep;
            IncludeEndTime = includeEndTime;
        }

        public DateTime StartTime { get; }

        public DateTime EndTime { get; }

        public TimeSpan TimeStep { get; }

        public bool IncludeEndTime { get; }

        public TimeSpan MaximumLookpPeriodForBestData { get; set; }

        public AggregatedDataSampleTimePositions AggregatedDataSampleTimePosition { get; set; }

        public bool UseDiscreteMode { get; set; }
    }
}

// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx.Execution
{
    /// <summary>When and how a registered task runs.</summary>
    public class TaskConfiguration
    {
        private readonly List<PeriodSpan> triggers = [];

        public TaskConfiguration(InfluxSchedulerConfiguration scheduler)
        {
            Scheduler = scheduler;
        }

        public InfluxSchedulerConfiguration Scheduler { get; }

        public bool RunImmediatelyAfterStartup { get; set; }

        public bool AllowConcurrentExecution { get; set; }

        public bool SkipNonExecutedPeriodicActions { get; set; }

        /// <summary>Gets the periodic triggers added to the scheduler's own.</summary>
        public IReadOnlyList<PeriodSpan> Triggers => triggers;

        public void AppendTrigger(PeriodSpan period) => triggers.Add(period);
    }
}

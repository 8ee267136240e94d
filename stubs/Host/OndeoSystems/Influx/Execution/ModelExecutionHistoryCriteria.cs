// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx.Execution
{
    /// <summary>Selects model executions of a period.</summary>
    public class ModelExecutionHistoryCriteria
    {
        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public bool LoadAllSimulations { get; set; }

        public bool DisplayOnlyModelsVisibleToUser { get; set; }
    }
}

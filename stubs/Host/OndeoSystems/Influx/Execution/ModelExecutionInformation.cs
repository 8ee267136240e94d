// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx.Execution
{
    /// <summary>Summary of one model execution.</summary>
    public class ModelExecutionInformation
    {
        public Guid ModelId { get; set; }

        public bool Success { get; set; }

        public DateTime ForecastTime { get; set; }
    }
}

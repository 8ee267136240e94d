// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx.Execution
{
    // Inside the namespace, so that Model names the entity, not the OndeoSystems.Influx.Model namespace.
    using OndeoSystems.Influx.Entities;

    /// <summary>Selects the executions of a model whose forecast time lies in a period.</summary>
    public class ModelExecutionCriteria
    {
        public ModelExecutionCriteria(Model model, DateTime startTime, DateTime endTime, bool onlySuccessful)
        {
            Model = model;
            StartTime = startTime;
            EndTime = endTime;
            OnlySuccessful = onlySuccessful;
        }

        public Model Model { get; }

        public DateTime StartTime { get; }

        public DateTime EndTime { get; }

        /// <summary>Gets whether only executions that ended successfully are selected.</summary>
        public bool OnlySuccessful { get; }
    }
}

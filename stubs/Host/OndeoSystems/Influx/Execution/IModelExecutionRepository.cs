// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx.Execution
{
    // Inside the namespace, so that Model names the entity, not the OndeoSystems.Influx.Model namespace.
    using OndeoSystems.Influx.Entities;

    /// <summary>Stores the model executions.</summary>
    public interface IModelExecutionRepository
    {
        IEnumerable<T> GetModelExecution<T>(ModelExecutionCriteria criteria)
            where T : ModelExecutionBase;

        IEnumerable<ModelExecutionInformation> GetModelExecutionHistory(ModelExecutionHistoryCriteria criteria);

        /// <summary>Creates and stores a new execution of the model, giving it its identifier.</summary>
        T CreateNewModelExecution<T>(Model model, string name, DateTime forecastTime)
            where T : ModelExecutionBase, new();

        void Save(ModelExecutionBase execution);

        /// <summary>Deletes the model's executions of type <typeparamref name="T"/> older than the time.</summary>
        void DeleteHistory<T>(DateTime olderThan, Model model)
            where T : ModelExecutionBase;
    }
}

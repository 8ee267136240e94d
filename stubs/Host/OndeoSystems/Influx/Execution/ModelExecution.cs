// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx.Execution
{
    // Inside the namespace, so that Model names the entity, not the OndeoSystems.Influx.Model namespace.
    using OndeoSystems.Influx.Entities;

    /// <summary>Record of one run of a model of type <typeparamref name="T"/>.</summary>
    public abstract class ModelExecution<T> : ModelExecutionBase
        where T : Model
    {
        /// <summary>The name of the kind of execution is not kept by this stand-in.</summary>
        protected ModelExecution(string kind)
        {
        }

        public new T Model
        {
            get => (T)base.Model;
            set => base.Model = value;
        }
    }
}

// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx.Execution
{
    // Inside the namespace, so that Model names the entity, not the OndeoSystems.Influx.Model namespace.
    using OndeoSystems.Influx.Entities;

    /// <summary>Record of one run of a model of type <typeparamref name="T"/>.</summary>
    public abstract class ModelExecution<T> : ModelExecutionBase
        where T : Model
    {
        protected ModelExecution(string kind)
            : base(kind)
        {
        }

        public new T Model
        {
            get => (T)base.Model;
            set => base.Model = value;
        }
    }
}

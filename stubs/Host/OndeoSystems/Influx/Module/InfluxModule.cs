// Plain stand-in of the forecasting platform.
using Suez.Em2s.Application.BuildingBlocks.Modularity;
using Suez.Em2s.Runtime;

namespace OndeoSystems.Influx.Module
{
    /// <summary>Base of the platform's modules; the platform calls each step of the lifecycle in turn.</summary>
    public abstract class InfluxModule
    {
        public virtual void Initialize(EntityApplicationModuleInitializationContext context)
        {
        }

        public virtual void Setup(ConfigurationApplicationModuleSetup setup)
        {
        }

        public virtual void Setup(ExecutionApplicationModuleSetup setup)
        {
        }

        public virtual void Starting(IExecutionApplicationModuleStartingContext context)
        {
        }

        public virtual void Started(IExecutionApplicationModuleStartedContext context)
        {
        }

        /// <summary>Called by the platform at runtime initialisation; runs <see cref="OnInitialize"/>.</summary>
        public void InitializeRuntime(RuntimeInitializationContext context) => OnInitialize(context);

        protected virtual void OnInitialize(RuntimeInitializationContext context)
        {
        }
    }
}

// Plain stand-in of the forecasting platform.
using OndeoSystems.Influx.Execution;

namespace Suez.Em2s.Application.BuildingBlocks.Modularity
{
    /// <summary>Given to a module while the execution application starts and once it has started: the entities and the services added.</summary>
    public class ExecutionApplicationModuleContext : IExecutionApplicationModuleStartingContext, IExecutionApplicationModuleStartedContext
    {
        private readonly Dictionary<Type, object> services = [];

        public ExecutionApplicationModuleContext(IExecutionEntityStore entityStore)
        {
            EntityStore = entityStore;
        }

        public IExecutionEntityStore EntityStore { get; }

        /// <summary>Adds the service under the type <typeparamref name="TService"/>.</summary>
        public ExecutionApplicationModuleContext AddService<TService>(TService service)
        {
            services[typeof(TService)] = service;
            return this;
        }

        /// <summary>Returns the service added under the type; null when none was.</summary>
        public object GetService(Type serviceType) => services.GetValueOrDefault(serviceType);
    }
}

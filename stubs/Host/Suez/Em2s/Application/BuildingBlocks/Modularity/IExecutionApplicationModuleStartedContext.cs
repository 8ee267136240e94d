// Plain stand-in of the forecasting platform.
using OndeoSystems.Influx.Execution;

namespace Suez.Em2s.Application.BuildingBlocks.Modularity
{
    /// <summary>Given to a module once the execution application has started: its services and entities.</summary>
    public interface IExecutionApplicationModuleStartedContext : IServiceProvider
    {
        IExecutionEntityStore EntityStore { get; }
    }
}

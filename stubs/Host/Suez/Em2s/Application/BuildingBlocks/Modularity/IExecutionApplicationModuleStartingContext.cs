// Plain stand-in of the forecasting platform.
using OndeoSystems.Influx.Execution;

namespace Suez.Em2s.Application.BuildingBlocks.Modularity
{
    /// <summary>Given to a module while the execution application starts: its services and entities.</summary>
    public interface IExecutionApplicationModuleStartingContext : IServiceProvider
    {
        IExecutionEntityStore EntityStore { get; }
    }
}

// Plain stand-in of the forecasting platform.
namespace Suez.Em2s.Application.BuildingBlocks.Modularity
{
    /// <summary>Given to a module to set up the execution application.</summary>
    public class ExecutionApplicationModuleSetup
    {
    }
}

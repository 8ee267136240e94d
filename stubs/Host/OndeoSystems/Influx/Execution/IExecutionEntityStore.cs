// Plain stand-in of the forecasting platform.
using OndeoSystems.Em2s.Execution;

namespace OndeoSystems.Influx.Execution
{
    /// <summary>The entity store as seen while executing.</summary>
    public interface IExecutionEntityStore : IEntityStore
    {
    }
}

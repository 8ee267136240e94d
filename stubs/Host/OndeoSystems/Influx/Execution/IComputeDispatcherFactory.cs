// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx.Execution
{
    /// <summary>Creates the dispatchers that queue time series computations for a model.</summary>
    public interface IComputeDispatcherFactory
    {
        IComputeDispatcher Create(string modelName);
    }
}

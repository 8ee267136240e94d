// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx.Execution
{
    /// <summary>Creates <see cref="ComputeDispatcher"/>s and keeps them.</summary>
    public class ComputeDispatcherFactory : IComputeDispatcherFactory
    {
        private readonly List<ComputeDispatcher> dispatchers = [];

        /// <summary>Gets the dispatchers created, in order.</summary>
        public IReadOnlyList<ComputeDispatcher> Dispatchers => dispatchers;

        public IComputeDispatcher Create(string modelName)
        {
            var dispatcher = new ComputeDispatcher();
            dispatchers.Add(dispatcher);
            return dispatcher;
        }
    }
}

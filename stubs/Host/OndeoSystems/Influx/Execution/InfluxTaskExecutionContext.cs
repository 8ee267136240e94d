// Plain stand-in of the forecasting platform.
using OndeoSystems.Influx.Execution.TasksManagement;

namespace OndeoSystems.Influx.Execution
{
    /// <summary>The context the platform gives a task for one execution, as its scheduler builds it.</summary>
    public class InfluxTaskExecutionContext : IInfluxTaskExecutionContext
    {
        private readonly CancellationTokenSource cancellation = new();

        public InfluxTaskExecutionContext(DateTime currentTime, IModelExecutionRepository modelExecutionRepository,
                                          IComputeDispatcherFactory computeDispatcherFactory, IExecutionEntityStore entityStore)
        {
            CurrentTime = currentTime;
            ModelExecutionRepository = modelExecutionRepository;
            ComputeDispatcherFactory = computeDispatcherFactory;
            EntityStore = entityStore;
        }

        public CancellationToken CancellationToken => cancellation.Token;

        public bool IsUserCancelled { get; private set; }

        public bool IsStartupTask { get; set; }

        public DateTime CurrentTime { get; }

        public TaskUserParameters Parameters { get; set; }

        public TaskProgress Progress { get; } = new(nameof(Progress));

        public IModelExecutionRepository ModelExecutionRepository { get; }

        public IComputeDispatcherFactory ComputeDispatcherFactory { get; }

        public IExecutionEntityStore EntityStore { get; }

        /// <summary>Cancels the execution, by the user or (when false) by a platform shutdown.</summary>
        public void Cancel(bool byUser)
        {
            IsUserCancelled = byUser;
            cancellation.Cancel();
        }
    }
}

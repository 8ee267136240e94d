// Plain stand-in of the forecasting platform.
using OndeoSystems.Influx.Execution.TasksManagement;

namespace OndeoSystems.Influx.Execution
{
    /// <summary>What the platform gives a task for one execution.</summary>
    public interface IInfluxTaskExecutionContext
    {
        CancellationToken CancellationToken { get; }

        /// <summary>Gets whether a cancellation came from the user rather than from a shutdown.</summary>
        bool IsUserCancelled { get; }

        /// <summary>Gets whether this execution is the one run at platform start-up.</summary>
        bool IsStartupTask { get; }

        DateTime CurrentTime { get; }

        /// <summary>Gets the user's parameters of a manual run; null for a scheduled run.</summary>
        TaskUserParameters Parameters { get; }

        TaskProgress Progress { get; }

        IModelExecutionRepository ModelExecutionRepository { get; }

        IComputeDispatcherFactory ComputeDispatcherFactory { get; }

        IExecutionEntityStore EntityStore { get; }
    }
}

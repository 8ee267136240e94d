// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx.Execution.TasksManagement
{
    /// <summary>A task that can also be run by a user with parameters.</summary>
    public interface ITaskWithUserOptions
    {
        void Execute(IInfluxTaskExecutionContext context);

        /// <summary>Returns the parameters a user starts from for a manual run.</summary>
        TaskUserParameters GetUserRunDefaultOptions();
    }
}

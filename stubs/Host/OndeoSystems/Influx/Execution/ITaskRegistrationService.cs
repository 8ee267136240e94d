// Plain stand-in of the forecasting platform.
using OndeoSystems.Influx.Execution.TasksManagement;

namespace OndeoSystems.Influx.Execution
{
    /// <summary>Registers the tasks the platform schedules.</summary>
    public interface ITaskRegistrationService
    {
        void RegisterTask(string name, ITaskWithUserOptions task, TaskConfiguration configuration);
    }
}

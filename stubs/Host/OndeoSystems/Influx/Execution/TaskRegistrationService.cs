// Plain stand-in of the forecasting platform.
using OndeoSystems.Influx.Execution.TasksManagement;

namespace OndeoSystems.Influx.Execution
{
    /// <summary>Keeps the registered tasks, in the order registered.</summary>
    public class TaskRegistrationService : ITaskRegistrationService
    {
        private readonly List<(string Name, ITaskWithUserOptions Task, TaskConfiguration Configuration)> tasks = [];

        public IReadOnlyList<(string Name, ITaskWithUserOptions Task, TaskConfiguration Configuration)> Tasks => tasks;

        public void RegisterTask(string name, ITaskWithUserOptions task, TaskConfiguration configuration) =>
            tasks.Add((name, task, configuration));
    }
}

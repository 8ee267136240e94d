// Plain stand-in of the forecasting platform.
using System.Collections.ObjectModel;

namespace OndeoSystems.Influx.Execution
{
    /// <summary>Progress of a task and its sub-tasks; what is reported is not kept by this stand-in.</summary>
    public class TaskProgress
    {
        public TaskProgress(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public Collection<TaskProgress> SubTasks { get; } = [];

        public void ReportOperation(string operation)
        {
        }

        public void ReportProgress(double percent)
        {
        }

        public void ReportProgress(double percent, string message)
        {
        }

        public void ReportEnd()
        {
        }

        /// <summary>Adds a sub-task; its weight among its siblings is not kept.</summary>
        public TaskProgress CreateSubTask(string name, double weight)
        {
            var subTask = new TaskProgress(name);
            SubTasks.Add(subTask);
            return subTask;
        }
    }
}

// Plain stand-in of the forecasting platform.
using System.Collections.ObjectModel;

namespace OndeoSystems.Influx.Execution
{
    /// <summary>Progress of a task: the current operation, a percentage and weighted sub-tasks.</summary>
    public class TaskProgress
    {
        public TaskProgress(string name, double weight = 1)
        {
            Name = name;
            Weight = weight;
        }

        public string Name { get; }

        /// <summary>Gets the share of the parent task this sub-task stands for, relative to its siblings.</summary>
        public double Weight { get; }

        public double Percent { get; private set; }

        /// <summary>Gets the last operation or message reported; null before any.</summary>
        public string Operation { get; private set; }

        public bool IsEnded { get; private set; }

        public Collection<TaskProgress> SubTasks { get; } = [];

        public void ReportOperation(string operation) => Operation = operation;

        public void ReportProgress(double percent) => Percent = percent;

        public void ReportProgress(double percent, string message)
        {
            Percent = percent;
            Operation = message;
        }

        /// <summary>Marks the task as ended at 100 percent.</summary>
        public void ReportEnd()
        {
            Percent = 100;
            IsEnded = true;
        }

        public TaskProgress CreateSubTask(string name, double weight)
        {
            var subTask = new TaskProgress(name, weight);
            SubTasks.Add(subTask);
            return subTask;
        }
    }
}

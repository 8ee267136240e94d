// Plain stand-in of the forecasting platform.
using System.Runtime.Serialization;

namespace OndeoSystems.Influx.Execution.TasksManagement
{
    /// <summary>Base of the parameters a user gives to a manual task run.</summary>
    [DataContract]
    public class TaskUserParameters
    {
    }
}

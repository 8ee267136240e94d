// Plain stand-in of the compute-node client.
namespace OndeoSystems.ComputeManager.Node
{
    /// <summary>State of a job on a compute node.</summary>
    public enum JobState
    {
        Queued,
        Running,
        Finished,
        Failed,
        Cancelled
    }
}

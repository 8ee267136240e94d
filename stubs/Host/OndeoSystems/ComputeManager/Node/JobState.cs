// Plain stand-in of the compute-node client.
namespace OndeoSystems.ComputeManager.Node
{
    /// <summary>State of a job on a compute node.</summary>
    public enum JobState
    {
        Queued,
        Running,

        /// <summary>The program ended with exit code 0.</summary>
        Finished,

        /// <summary>The program ended with another exit code, or was stopped past its maximum executing delay.</summary>
        Failed,

        /// <summary>The job was stopped on request.</summary>
        Cancelled
    }
}

// Plain stand-in of the compute-node client.
namespace OndeoSystems.ComputeManager.Node
{
    /// <summary>A job as the compute node reports it.</summary>
    public class JobStatus
    {
        public JobStatus(int id, JobState state)
        {
            Id = id;
            State = state;
        }

        /// <summary>Gets the job identifier given by the node.</summary>
        public int Id { get; }

        public JobState State { get; }
    }
}

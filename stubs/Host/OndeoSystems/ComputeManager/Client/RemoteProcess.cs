// Plain stand-in of the compute-node client.
using OndeoSystems.ComputeManager.Node;

namespace OndeoSystems.ComputeManager.Client
{
    /// <summary>A job run on a compute node. Running jobs is not part of this stand-in yet.</summary>
    public class RemoteProcess : IDisposable
    {
        public RemoteProcess(RemoteProcessInformation information)
        {
            Information = information;
        }

        public RemoteProcessInformation Information { get; }

        /// <summary>Gets or sets the node address format, {0} being the server name.</summary>
        public static string ConnectionUrlTemplate { get; set; }

        public bool HasExited => throw new NotImplementedException();

        public double PercentProgress => throw new NotImplementedException();

        /// <summary>Starts the job and returns its status.</summary>
        public JobStatus StartRemoteExecution(string jobName, string description, string applicationName) =>
            throw new NotImplementedException();

        /// <summary>Follows a job started earlier.</summary>
        public JobStatus AttachToExistingJob(int jobId) => throw new NotImplementedException();

        public void StopRemoteExecution() => throw new NotImplementedException();

        /// <summary>Gets the console output of the job.</summary>
        public string GetOutput() => throw new NotImplementedException();

        public void Dispose()
        {
        }
    }
}

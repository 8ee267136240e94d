// Plain stand-in of the compute-node client.
namespace OndeoSystems.ComputeManager.Client
{
    /// <summary>Where and how a program is run on a compute node.</summary>
    public class RemoteProcessInformation
    {
        public RemoteProcessInformation(string server, string executableProfileName, string directory)
        {
            Server = server;
            ExecutableProfileName = executableProfileName;
            Directory = directory;
        }

        /// <summary>Gets the compute node's host name.</summary>
        public string Server { get; }

        /// <summary>Gets the name under which the node knows the program to run.</summary>
        public string ExecutableProfileName { get; }

        /// <summary>Gets the working directory of the job.</summary>
        public string Directory { get; }

        /// <summary>Gets or sets the longest time the job may run.</summary>
        public TimeSpan MaxExecutingDelay { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }
}

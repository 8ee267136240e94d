// Plain stand-in of the compute-node client.
namespace OndeoSystems.ComputeManager.Node
{
    /// <summary>The program a compute node starts for a profile name: a file and its arguments.</summary>
    public class ExecutableProfile
    {
        public ExecutableProfile(string fileName, string arguments)
        {
            FileName = fileName;
            Arguments = arguments;
        }

        public string FileName { get; }

        public string Arguments { get; }
    }
}

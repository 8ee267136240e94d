using OndeoSystems.ComputeManager.Client;
using OndeoSystems.ComputeManager.Node;
using Xunit;

namespace BriraTra.Selnoren.Mohid.Tests.Execution
{
    /// <summary>The compute-node client stand-in: jobs run as local processes of the profile's program.</summary>
    [Collection(TestHost.Collection)]
    public sealed class RemoteProcessTests
    {
        [Fact]
        public void JobReportsProgressOutputAndIsFoundByItsIdentifier()
        {
            RemoteProcess.Profiles["echo"] = new ExecutableProfile("sh", "-c \"echo PROGRESS : 42.5; echo done\"");
            using var process = new RemoteProcess(new RemoteProcessInformation("any-node", "echo", Path.GetTempPath()));
            var status = process.StartRemoteExecution("job", "a job", "app");

            SpinWait.SpinUntil(() => process.HasExited, TimeSpan.FromSeconds(10));
            using var attached = new RemoteProcess(new RemoteProcessInformation("any-node", "NOPROFILE", string.Empty));

            Assert.Equal(JobState.Finished, attached.AttachToExistingJob(status.Id).State);
            Assert.Equal(42.5, attached.PercentProgress);
            Assert.Equal($"PROGRESS : 42.5{Environment.NewLine}done{Environment.NewLine}", attached.GetOutput());
        }

        [Fact]
        public void JobRunningPastItsMaximumDelayIsKilledAndFailed()
        {
            RemoteProcess.Profiles["sleep"] = new ExecutableProfile("sleep", "30");
            using var process = new RemoteProcess(new RemoteProcessInformation("any-node", "sleep", Path.GetTempPath()) { MaxExecutingDelay = TimeSpan.FromMilliseconds(300) });
            var status = process.StartRemoteExecution("job", "a job", "app");

            Assert.True(SpinWait.SpinUntil(() => process.HasExited, TimeSpan.FromSeconds(10)));
            Assert.Equal(JobState.Failed, process.AttachToExistingJob(status.Id).State);
            Assert.Contains("maximum executing delay", process.GetOutput());
        }

        [Fact]
        public void StoppedJobIsCancelled()
        {
            RemoteProcess.Profiles["sleep"] = new ExecutableProfile("sleep", "30");
            using var process = new RemoteProcess(new RemoteProcessInformation("any-node", "sleep", Path.GetTempPath()));
            var status = process.StartRemoteExecution("job", "a job", "app");
            Assert.False(process.HasExited);

            process.StopRemoteExecution();

            Assert.True(process.HasExited);
            Assert.Equal(JobState.Cancelled, process.AttachToExistingJob(status.Id).State);
        }
    }
}

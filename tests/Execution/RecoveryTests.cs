/*
 * The tests slow the water model, start a scheduled Eulerian run on a pool thread and cancel it
 * once its compute job reports Running. The cancel comes either as a shutdown or as a user's
 * request. After a shutdown the execution stays open with no end time, and a start-up pass of the
 * task finishes it. A user's cancel ends the execution as failed and cancels the job, which State
 * reads by attaching to the recorded job.
 */
using BriraTra.Selnoren.Mohid.Execution;
using OndeoSystems.ComputeManager.Client;
using OndeoSystems.ComputeManager.Node;
using OndeoSystems.Em2s.TimeSeries;
using Xunit;

namespace BriraTra.Selnoren.Mohid.Tests.Execution
{
    /// <summary>An Eulerian run cancelled while its job runs: left open at a shutdown and recovered at the next start, or stopped by a user.</summary>
    [Collection(TestHost.Collection)]
    public sealed class RecoveryTests
    {
        private static readonly DateTime Time = RunHost.FirstTime.AddHours(12);

        [Fact]
        public void RunLeftOpenAtAShutdownIsFinishedByTheStartUpTask()
        {
            using var host = new RunHost();
            // Set before any run, so that the shutdown cancel later leaves the execution open.
            host.Model.KeepEulerianExecutionAliveOnShutdown = true;
            host.RunFirst(RunHost.FirstTime);

            var open = CancelWhileRunning(host, byUser: false);

            Assert.Null(open.SystemEndTime);
            Assert.Equal("localhost", open.ExecutionMachine);
            Assert.True(open.JobIdentifier > 0);

            var context = host.Context(Time);
            context.IsStartupTask = true;
            host.Task.Execute(context);

            var run = host.Executions().Single(e => e.Id == open.Id);
            Assert.True(run.Success, run.Errors);
            Assert.NotNull(run.SystemEndTime);
            // Every domain must hold a series with a sample 12 hours after Time, the end of the
            // recovered run's forecast.
            Assert.All(host.Host.Domains, d => Assert.Contains(host.Host.Store.GetChildren<SpatialTimeSeries>(d), s => s.DataSamples.Any(x => x.Time == Time.AddHours(12))));
        }

        [Fact]
        public void UserCancelStopsTheJobAndRecordsAFailedRunWithoutAFaultSample()
        {
            using var host = new RunHost();
            host.Model.KeepEulerianExecutionAliveOnShutdown = true;
            host.RunFirst(RunHost.FirstTime);
            int faultSamples = host.Model.FaultSamples.Count();

            var run = CancelWhileRunning(host, byUser: true);

            Assert.False(run.Success);
            Assert.NotNull(run.SystemEndTime);
            Assert.Equal(JobState.Cancelled, State(run));
            // The user's cancel adds no fault sample to the model.
            Assert.Equal(faultSamples, host.Model.FaultSamples.Count());
        }

        [Fact]
        public void StartUpTaskWithNoOpenExecutionDoesNothing()
        {
            using var host = new RunHost();
            var first = host.RunFirst(RunHost.FirstTime);
            int dispatchers = host.Dispatchers.Dispatchers.Count;

            var context = host.Context(Time);
            context.IsStartupTask = true;
            host.Task.Execute(context);

            var only = Assert.Single(host.Executions());
            Assert.Equal((first.Id, first.SystemEndTime), (only.Id, only.SystemEndTime));
            // A start-up pass with nothing open adds neither an execution nor a dispatcher.
            Assert.Equal(dispatchers, host.Dispatchers.Dispatchers.Count);
        }

        /// <summary>
        /// Starts a scheduled run with the water model waiting at each step, cancels it once its job
        /// runs and returns the execution as then recorded.
        /// </summary>
        private static MohidModelExecution CancelWhileRunning(RunHost host, bool byUser)
        {
            var profile = RemoteProcess.Profiles[string.Empty];
            // The added step delay keeps the job running long enough for the cancel to arrive
            // while it runs.
            RemoteProcess.Profiles[string.Empty] = new ExecutableProfile(profile.FileName, profile.Arguments + " --step-delay 150");
            var context = host.Context(Time);
            // Execute runs on a pool thread so that this thread can wait for the job and cancel
            // it.
            var running = System.Threading.Tasks.Task.Run(() => host.Task.Execute(context));
            // Waits up to 30 seconds for an open execution whose job has an identifier and reports
            // Running, and fails the test otherwise.
            Assert.True(SpinWait.SpinUntil(() => host.Executions().Any(e => e.SystemEndTime == null && e.JobIdentifier > 0 && State(e) == JobState.Running), TimeSpan.FromSeconds(30)));
            // Restoring the profile now means later runs, such as the start-up pass, run without
            // the delay.
            RemoteProcess.Profiles[string.Empty] = profile;

            context.Cancel(byUser);

            if (byUser)
            {
                // A user's cancel comes out of Execute as OperationCanceledException or a type
                // derived from it.
                Assert.ThrowsAny<OperationCanceledException>(() => running.GetAwaiter().GetResult());
            }
            else
            {
                // A shutdown cancel lets Execute return without throwing.
                running.Wait();
            }

            return host.Executions().Last();
        }

        /// <summary>
        /// Attaches to the recorded job by its identifier on the recorded machine, naming the
        /// NOPROFILE profile, and reads its state.
        /// </summary>
        private static JobState State(MohidModelExecution run) =>
            new RemoteProcess(new RemoteProcessInformation(run.ExecutionMachine, "NOPROFILE", run.RunDirectory)).AttachToExistingJob(run.JobIdentifier).State;
    }
}

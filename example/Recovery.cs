// The recovery part of the example, with --shutdown-during-run (example/Program.cs calls it last).
using OndeoSystems.ComputeManager.Client;
using OndeoSystems.ComputeManager.Node;
using OndeoSystems.Influx;
using OndeoSystems.Influx.Execution;

using BriraTra.Selnoren.Mohid.Execution;

namespace BriraTra.Selnoren.Mohid.Example
{
    /// <summary>
    /// The platform shuts down during a scheduled Eulerian run of a model that keeps its runs alive,
    /// and at its next start runs the task once as the start-up task, which finishes that run.
    /// </summary>
    internal static class Recovery
    {
        public static void Run(EntityStore store, MohidModelEulerian model, TaskRegistrationService tasks, IModelExecutionRepository repository)
        {
            Print.Step("9. Shutdown during a run, recovery at the next start");
            model.KeepEulerianExecutionAliveOnShutdown = true;
            store.SaveChanges();
            // The water-model stand-in waits at each output step, so that the run is still going at the shutdown.
            var profile = RemoteProcess.Profiles[string.Empty];
            RemoteProcess.Profiles[string.Empty] = new ExecutableProfile(profile.FileName, profile.Arguments + " --step-delay 100");
            Console.WriteLine("User: keeps Eulerian runs alive on shutdown; compute node: the default profile passes --step-delay 100 (ms per output step) to the water model");

            var task = tasks.Tasks.First(t => t.Name.Contains("Eulerian")).Task;
            var criteria = new ModelExecutionCriteria(model, DateTime.MinValue, DateTime.MaxValue, false);
            var time = repository.GetModelExecution<MohidModelExecution>(criteria).Where(e => !e.IsLagrangianRun).Max(e => e.ForecastTime).AddHours(12);
            var context = new InfluxTaskExecutionContext(time, repository, new ComputeDispatcherFactory(), store);
            var running = Task.Run(() => task.Execute(context));
            MohidModelExecution open;
            while ((open = repository.GetModelExecution<MohidModelExecution>(criteria).FirstOrDefault(e => e.SystemEndTime == null && e.JobIdentifier > 0)) == null && !running.IsCompleted)
            {
                Thread.Sleep(50);
            }

            context.Cancel(byUser: false);
            running.Wait();
            Console.WriteLine($"{Environment.NewLine}Run at {time:yyyy-MM-dd HH:mm} UTC, as the scheduler runs it: the platform shuts down once its job runs (a shutdown, not a user cancel)");
            if (open == null)
            {
                Console.WriteLine("  The task ended before its job was seen running: no execution left open, nothing to recover");
                RemoteProcess.Profiles[string.Empty] = profile;
                return;
            }

            open = repository.GetModelExecution<MohidModelExecution>(criteria).Single(e => e.Id == open.Id);
            var job = new RemoteProcess(new RemoteProcessInformation(open.ExecutionMachine, string.Empty, open.RunDirectory)).AttachToExistingJob(open.JobIdentifier);
            Console.WriteLine($"  Execution {open.Id} left open: {(open.SystemEndTime is null ? "no end time" : "ended")}, job {open.JobIdentifier} on {open.ExecutionMachine} still {job.State}");

            EulerianRuns.Execute(task, new InfluxTaskExecutionContext(time, repository, new ComputeDispatcherFactory(), store) { IsStartupTask = true },
                                 "At the next start, the task run once as the start-up task", store, model, repository);
            RemoteProcess.Profiles[string.Empty] = profile;
        }
    }
}

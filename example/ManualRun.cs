// The manual run part of the example (example/Program.cs calls it after the scheduled runs).
using OndeoSystems.Influx;
using OndeoSystems.Influx.Execution;

using BriraTra.Selnoren.Mohid.Execution;

namespace BriraTra.Selnoren.Mohid.Example
{
    /// <summary>
    /// A user's run of the Eulerian task: the platform shows the task's default options, the user
    /// changes them and the task runs with them now; the next default options hold the saved choices.
    /// </summary>
    internal static class ManualRun
    {
        /// <summary>
        /// Defaults are shown, changed and run, then read again. The second read shows which
        /// choices the task kept.
        /// </summary>
        public static void Run(EntityStore store, MohidModelEulerian model, TaskRegistrationService tasks, IModelExecutionRepository repository)
        {
            Print.Step("8. Manual run");
            var task = tasks.Tasks.First(t => t.Name.Contains("Eulerian")).Task;
            // Default options as the platform offers them; the cast assumes
            // MohidRunUserParameters.
            var parameters = (MohidRunUserParameters)task.GetUserRunDefaultOptions();
            Options("Default options shown to the user", parameters);

            // The discharge the scheduled runs linked a flow series to, which does not reach the present.
            parameters.ForecastHours++;
            // Single throws unless exactly one configured discharge has that name.
            parameters.Options.ConfiguredDischarges.Single(d => d.Name == model.EulerianDischarges[0].Name).IsEnabled = false;
            // The manual discharge window is relative to this time: a 12:00 forecast time gives
            // 10:00 to 15:00.
            var time = parameters.TimeOfForecast;
            parameters.Options.ManualDischarges.Add(new UserDischarge
            {
                Name = "Tanker", X = -8.97, Y = 38.63, Flow = 3.5, IsEnabled = true,
                UseTimeWindow = true, StartTime = time.AddHours(-2), EndTime = time.AddHours(3)
            });
            parameters.Options.UseMpiDomainConsolidation = true;
            parameters.Options.UseRemoteExecution = true;
            parameters.Options.RemoteNodeName = "compute-node-2";
            Console.WriteLine($"User: forecast {parameters.ForecastHours} h, disables discharge {model.EulerianDischarges[0].Name}, adds manual discharge Tanker (3.5 m3/s from {time.AddHours(-2):HH:mm} to {time.AddHours(3):HH:mm}), "
                              + $"MPI domain consolidation on, runs on node {parameters.Options.RemoteNodeName} (net share {InfluxEnvironment.NetShareDataDirectory})");

            // The context time is now, while the parameters keep the default forecast time shown
            // in the title.
            EulerianRuns.Execute(task, new InfluxTaskExecutionContext(DateTime.UtcNow, repository, new ComputeDispatcherFactory(), store) { Parameters = parameters },
                                 $"Run at {time:yyyy-MM-dd HH:mm} UTC, the user's", store, model, repository);
            // The newest execution, by highest Id, is taken as this run.
            var run = repository.GetModelExecution<MohidModelExecution>(new ModelExecutionCriteria(model, DateTime.MinValue, DateTime.MaxValue, false)).MaxBy(e => e.Id);
            // Single expects exactly one USER_DISCHARGE_ file and throws on none or several; a
            // missing InputData folder also throws.
            string file = Directory.GetFiles(Path.Combine(run.RunDirectory, "InputData"), "USER_DISCHARGE_*").Single();
            Console.WriteLine($"  {Path.GetFileName(file)}:");
            // Lines are trimmed and blank ones are dropped.
            File.ReadAllLines(file).Where(l => l.Trim().Length > 0).ToList().ForEach(l => Console.WriteLine("    " + l.Trim()));

            // Read after the run, so it shows what the task saved from the user's choices.
            Options("Default options shown at the next manual run", (MohidRunUserParameters)task.GetUserRunDefaultOptions());
        }

        private static void Options(string title, MohidRunUserParameters parameters)
        {
            var options = parameters.Options;
            Console.WriteLine($"{title}: forecast time {parameters.TimeOfForecast:yyyy-MM-dd HH:mm} UTC, hindcast {parameters.HindcastHours} h (minimal {parameters.MinimalHindcastHours} h), "
                              + $"forecast {parameters.ForecastHours} h, cold start {parameters.ColdStart}");
            // A discharge marked overridden is flagged after its flow.
            Console.WriteLine("  configured discharges: " + string.Join(", ", options.ConfiguredDischarges.Select(d => $"{d.Name} {(d.IsEnabled ? "enabled" : "disabled")}, flow {d.Flow}{(d.OverrideDefaultSetting ? " (overridden)" : "")}")));
            // Only the hour of the end time is printed, next to the full start date.
            Console.WriteLine("  manual discharges: " + (options.ManualDischarges.Count == 0 ? "none" : string.Join(", ", options.ManualDischarges.Select(d => $"{d.Name} {d.Flow} m3/s from {d.StartTime:yyyy-MM-dd HH:mm} to {d.EndTime:HH:mm}"))));
            Console.WriteLine($"  MPI domain consolidation {(options.UseMpiDomainConsolidation ? "on" : "off")}, remote execution {(options.UseRemoteExecution ? "on node " + options.RemoteNodeName : "off")}");
        }
    }
}

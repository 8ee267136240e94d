// The run part of the example (example/Program.cs calls it after the tasks are registered).
using System.Globalization;

using OndeoSystems.ComputeManager.Client;
using OndeoSystems.ComputeManager.Node;
using OndeoSystems.Em2s.TimeSeries;
using OndeoSystems.Influx;
using OndeoSystems.Influx.Execution;
using OndeoSystems.Influx.Execution.TasksManagement;

using BriraTra.Selnoren.Mohid.Execution;

namespace BriraTra.Selnoren.Mohid.Example
{
    /// <summary>
    /// The scheduled Eulerian runs: the compute node's default profile runs the water-model stand-in
    /// (stubs/MohidWater) built beside the example; the task runs at a time, then 12 hours later.
    /// </summary>
    internal static class EulerianRuns
    {
        /// <summary>The forecast time of the first run unless "--time" gives one: a fixed past hour (UTC).</summary>
        private static readonly DateTime DefaultTime = new(2024, 3, 1, 12, 0, 0, DateTimeKind.Utc);

        /// <summary>The forecast time of the first run: "--time" or the default.</summary>
        public static DateTime FirstTime(string[] args)
        {
            int index = Array.IndexOf(args, "--time");
            return index >= 0
                ? DateTime.Parse(args[index + 1], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal)
                : DefaultTime;
        }

        public static void Run(string[] args, EntityStore store, MohidModelEulerian model, TaskRegistrationService tasks, IModelExecutionRepository repository)
        {
            Print.Step("6. Scheduled Eulerian runs");
            var time = FirstTime(args);
            // Run folders are numbered by execution; this repository is in memory, so earlier runs' folders go.
            string runs = Path.Combine(InfluxEnvironment.DataDirectory, "Mohid");
            if (Directory.Exists(runs))
            {
                Directory.Delete(runs, true);
            }

            string waterModel = Path.Combine(AppContext.BaseDirectory, "MohidWater.dll");
            RemoteProcess.Profiles[string.Empty] = new ExecutableProfile("dotnet", $"\"{waterModel}\"");
            Console.WriteLine($"Compute node: the default executable profile runs dotnet {Path.GetFileName(waterModel)} (the water-model stand-in) in the job's folder");

            // A user links an hourly flow series to the first discharge, covering both runs.
            var discharge = model.EulerianDischarges[0];
            var flow = new ScalarTimeSeries { Name = $"{discharge.Name} flow" };
            var start = time.AddHours(-model.EulerianRunConfiguration.SpinupPeriodHours);
            flow.SaveDataSamples(Enumerable.Range(0, 48).Select(h => new DataSample<double>(start.AddHours(h), Math.Round(discharge.Flow.DefaultValue * (1 + 0.2 * Math.Sin(h * Math.PI / 6)), 2))), start);
            store.Add(flow);
            discharge.Flow.Inputs.Add(new MohidDischargeInputSeries { TimeSeries = flow });
            Console.WriteLine($"User: links \"{flow.Name}\" to discharge {discharge.Name}: {flow.DataSamples.Count()} hourly samples from {start:yyyy-MM-dd HH:mm}, {flow.DataSamples.Min(s => s.Value)} to {flow.DataSamples.Max(s => s.Value)} m3/s");

            var task = tasks.Tasks.First(t => t.Name.Contains("Eulerian")).Task;
            var dispatchers = new ComputeDispatcherFactory();

            // A model's first run has no earlier run to hot-start from (a scheduled run would stop on
            // that): it runs with the task's default options, a cold start of all domains.
            var parameters = (MohidRunUserParameters)task.GetUserRunDefaultOptions();
            parameters.TimeOfForecast = time;
            Forcing.Choose(parameters.Options);
            Execute(task, new InfluxTaskExecutionContext(time, repository, dispatchers, store) { Parameters = parameters },
                    $"Run at {time:yyyy-MM-dd HH:mm} UTC, the model's first: the task's default options", store, model, repository);
            Execute(task, new InfluxTaskExecutionContext(time.AddHours(12), repository, dispatchers, store),
                    $"Run at {time.AddHours(12):yyyy-MM-dd HH:mm} UTC, as the scheduler runs it", store, model, repository);
        }

        internal static void Execute(ITaskWithUserOptions task, InfluxTaskExecutionContext context, string title, EntityStore store, MohidModelEulerian model, IModelExecutionRepository repository)
        {
            Console.WriteLine($"{Environment.NewLine}{title}");
            try
            {
                task.Execute(context);
            }
            catch (Exception e)
            {
                Console.WriteLine($"  The task failed: {e.Message}");
            }

            var run = repository.GetModelExecution<MohidModelExecution>(new ModelExecutionCriteria(model, DateTime.MinValue, DateTime.MaxValue, false)).MaxBy(e => e.Id);
            Print.Execution(run);
            Forcing.PrintRun(run);

            var from = run.ForecastTime - run.Hindcast;
            var to = run.ForecastTime + run.Forecast;
            foreach (var domain in store.GetEntities<MohidDomain>().Where(d => d.ModelId == model.Id))
            {
                foreach (var series in store.GetChildren<SpatialTimeSeries>(domain))
                {
                    Range(domain, series.Name, series.DataSamples.Where(s => s.Time >= from && s.Time <= to).Select(s => s.Value.Values.Cast<double?>()));
                }

                foreach (var series in store.GetChildren<SpatialVector2DTimeSeries>(domain))
                {
                    Range(domain, series.Name + " (speed)", series.DataSamples.Where(s => s.Time >= from && s.Time <= to)
                                                                   .Select(s => s.Value.Values.Cast<Vector2D?>().Select(v => v is Vector2D d ? Math.Sqrt(d.X * d.X + d.Y * d.Y) : (double?)null)));
                }
            }

            static void Range(MohidDomain domain, string name, IEnumerable<IEnumerable<double?>> fields)
            {
                var values = fields.ToList();
                var all = values.SelectMany(f => f).OfType<double>().ToList();
                Console.WriteLine($"  {domain.Name} {name}: {values.Count} samples" + (all.Count > 0 ? $", {all.Min():0.###} to {all.Max():0.###}" : string.Empty));
            }
        }
    }
}

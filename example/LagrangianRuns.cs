// The particle run part of the example (example/Program.cs calls it after the Eulerian runs).
using OndeoSystems.Em2s.TimeSeries;
using OndeoSystems.Influx;
using OndeoSystems.Influx.Configuration;
using OndeoSystems.Influx.Em2sExtensions.Hierarchies;
using OndeoSystems.Influx.Execution;
using OndeoSystems.Influx.Execution.TasksManagement;

using Suez.Em2s.Application.BuildingBlocks.Modularity;

using BriraTra.Selnoren.Mohid.Execution;
using BriraTra.Selnoren.Mohid.Hdf;

namespace BriraTra.Selnoren.Mohid.Example
{
    /// <summary>
    /// The Lagrangian runs on the water-model stand-in: the sample model's embedded particle run on
    /// best files stitched from its Eulerian runs or, with "--lagrangian &lt;project&gt;", a
    /// stand-alone Lagrangian model imported from that project and run on its Eulerian forcing.
    /// </summary>
    internal static class LagrangianRuns
    {
        /// <summary>Takes "--lagrangian &lt;project&gt;" out of the arguments.</summary>
        public static string[] TakeProject(string[] args, out string? project)
        {
            // Only the first "--lagrangian" is looked for; a second one later in the arguments is
            // left in the returned array.
            int index = Array.IndexOf(args, "--lagrangian");
            // The project is null when the flag is absent or is the last argument. For ["--time",
            // "2024-03-01T12:00", "--lagrangian"] the index is 2 and index + 1 is 3, which is not
            // below the length of 3, so the project is null.
            project = index >= 0 && index + 1 < args.Length ? args[index + 1] : null;
            // Drops the flag and the element after it by position, so "--time" and its value stay
            // where EulerianRuns.FirstTime finds them. When the flag is last, index + 1 matches no
            // element and only the flag goes.
            return index >= 0 ? args.Where((_, i) => i != index && i != index + 1).ToArray() : args;
        }

        /// <summary>
        /// Takes one of two paths. Without a project, the sample model's Lagrangian task runs on
        /// the Eulerian runs already in the repository. With one, a new Lagrangian model is added
        /// and imported, then given water level forcing, and its task is registered by starting the
        /// module again. The only await is the import.
        /// </summary>
        public static async Task Run(string? project, DateTime firstTime, ConfigurationApplication application, MohidModule module, EntityStore store,
                                     MohidModelEulerian model, TaskRegistrationService tasks, IModelExecutionRepository repository)
        {
            // A null project selects the embedded particle run of the sample model.
            if (project == null)
            {
                Print.Step("7. Embedded Lagrangian run, after the Eulerian runs");
                // Last throws if the model has no Lagrangian discharges.
                var origin = model.LagrangianDischarges.Last();
                // The task's default options are built later from the model, so this flow must be
                // set before Execute asks for them.
                origin.Flow.DefaultValue = 12.5;
                // For a first time of 12:00 the run below is at 00:00 the next day, and 16 h back
                // reaches 08:00 on the first day.
                model.LagrangianRunConfiguration.SpinupPeriodHours = 16;
                Console.WriteLine($"User: gives origin {origin.Name} a flow of 12.5 m3/s (imported origins have none) and the Lagrangian run a 16 h spin-up, "
                                  + "which reaches back before the second Eulerian run");
                // Lagrangian executions are filtered out so only Eulerian runs are listed. The
                // query is lazy and is enumerated once, by the join below.
                var eulerian = repository.GetModelExecution<MohidModelExecution>(new ModelExecutionCriteria(model, DateTime.MinValue, DateTime.MaxValue, true)).Where(e => !e.IsLagrangianRun);
                Console.WriteLine("Eulerian runs to stitch best files from: " + string.Join(", ", eulerian.Select(e => $"execution {e.Id} ({e.ForecastTime - e.Hindcast:yyyy-MM-dd HH:mm} to {e.ForecastTime + e.Forecast:yyyy-MM-dd HH:mm})")));
                // The particle run uses the forecast time of the second Eulerian run, first time
                // plus 12 h.
                Execute(tasks.Tasks.First(t => t.Name.Contains("Lagrangian")).Task, firstTime.AddHours(12), store, model, repository);
                return;
            }

            Print.Step($"7. Stand-alone Lagrangian model from {project}");
            var lagrangian = new MohidModelLagrangian { Name = "Plume model" };
            // Adds the new model through the same synchronization path that the import result
            // takes next.
            application.Apply(AssetProviderSynchronizationResultBuilder.Create().WithAddedEntities([lagrangian]).Build());
            // A path naming a file is read as an archive as it is. Any other path is taken as a
            // folder, whose contents Print.Zip zips in memory.
            byte[] archive = File.Exists(project) ? File.ReadAllBytes(project) : Print.Zip(project);
            var update = await lagrangian.SynchronizeAsync(new AssetConnectorContext { AssetConnectorFileContent = archive });
            application.Apply(update);
            Print.Changes($"Platform: adds {lagrangian.GetType().Name} \"{lagrangian.Name}\"; import of the project (MohidModel.SynchronizeAsync, IMohidImportService.Update)", update);
            // Single throws unless exactly one domain belongs to the imported model.
            var domain = store.GetEntities<MohidDomain>().Single(d => d.ModelId == lagrangian.Id);
            Console.WriteLine($"  Domain {domain.RelativePath}: grid {domain.Grid.Rows} x {domain.Grid.Columns}, Lagrangian support {domain.IsLagrangianSupported}");
            Console.WriteLine($"  Origins: {string.Join(", ", lagrangian.LagrangianDischarges.Select(d => $"{d.Name} at ({d.X}, {d.Y}) flow {d.Flow.DefaultValue}"))}");

            // Works on the first imported origin; an import without origins makes the index throw.
            var origin2 = lagrangian.LagrangianDischarges[0];
            origin2.Flow.DefaultValue = 0.3;
            lagrangian.Hydrodynamic.SaveWaterLevel = true;
            lagrangian.Hydrodynamic.SaveNumberOfParticles = true;
            lagrangian.WaterProperties.Salinity.SaveSpatialData = true;
            // LangragianEulerianInputs is read only after this save, and its first entry gets the
            // water level below.
            store.SaveChanges();
            Console.WriteLine($"User: gives origin {origin2.Name} a flow of 0.3 m3/s, saves water level, particle and salinity maps; saved, "
                              + $"Eulerian forcing inputs seeded for {string.Join(", ", lagrangian.LangragianEulerianInputs.Select(i => i.Domain?.Name))}");

            // A user links an hourly water level over the first run, and the surface node depths at the same times.
            var input = lagrangian.LangragianEulerianInputs[0].Inputs.WaterLevel;
            // The series run from the spin-up start to the end of the forecast. With a 6 h spin-up
            // and a 24 h forecast, hours is 30 and Series writes 31 hourly fields, from first time
            // minus 6 h to first time plus 24 h, both ends included.
            var start = firstTime.AddHours(-lagrangian.LagrangianRunConfiguration.SpinupPeriodHours);
            int hours = lagrangian.LagrangianRunConfiguration.SpinupPeriodHours + lagrangian.LagrangianRunConfiguration.ForecastHours;
            // Captures domain, start, hours and store. Forcing.Field passes a column index, but
            // the lambda ignores it, so each field holds the same value on every cell.
            SpatialTimeSeries Series(string name, Func<int, double> value)
            {
                var series = new SpatialTimeSeries { Name = name, SpatialGrid = domain.Grid };
                series.SaveDataSamples(Enumerable.Range(0, hours + 1).Select(h => new DataSample<SpatialField>(start.AddHours(h), Forcing.Field(domain.Grid, _ => value(h)))), start);
                store.Add(series);
                return series;
            }

            // A 12 h cycle: h = 3 gives 0.5 m, h = 9 gives -0.5 m.
            input.TimeSeries = Series("Plume water level", h => Math.Round(0.5 * Math.Sin(h * Math.PI / 6), 3));
            // The node depth is the negated level of the same hour, so h = 3 gives -0.5.
            input.GridNodeDepthTimeSeries = Series("Plume surface node depth", h => -Math.Round(0.5 * Math.Sin(h * Math.PI / 6), 3));
            // Set before the module start below, which is what registers the model's tasks.
            lagrangian.LagrangianRunConfiguration.InfluxScheduler.Enable = true;
            Console.WriteLine($"User: links \"{input.TimeSeries.Name}\" and \"{input.GridNodeDepthTimeSeries.Name}\" ({hours + 1} hourly fields from {start:yyyy-MM-dd HH:mm}, -0.5 to 0.5 m) "
                              + $"to the water level of {domain.Name}'s Eulerian forcing, enables the Lagrangian schedule");

            // The platform registers the new model's task at its next start.
            var restarted = new TaskRegistrationService();
            // A fresh registration service, so only tasks registered on this start are searched.
            // The context carries the store, the hierarchy groups and the shared repository.
            module.Starting(new ExecutionApplicationModuleContext(store)
                            .AddService<ITaskRegistrationService>(restarted)
                            .AddService<IHierarchyGroupProvider>(new HierarchyGroupProvider())
                            .AddService<IModelExecutionRepository>(repository));
            // Single throws unless exactly one registered task name contains the model's name.
            var (name, task, _) = restarted.Tasks.Single(t => t.Name.Contains(lagrangian.Name));
            Console.WriteLine($"Start: task \"{name}\" registered");
            // Runs at the first time itself, so the spin-up begins where the linked series begin.
            Execute(task, firstTime, store, lagrangian, repository);
        }

        /// <summary>The model's first particle run: the task's default options at the time; prints it.</summary>
        private static void Execute(ITaskWithUserOptions task, DateTime time, EntityStore store, MohidModel model, IModelExecutionRepository repository)
        {
            // The cast assumes the task's default options are MohidRunUserParameters and throws
            // otherwise. Later changes to the model show up only in options read after them.
            var parameters = (MohidRunUserParameters)task.GetUserRunDefaultOptions();
            parameters.TimeOfForecast = time;
            // An origin that is not enabled is printed as left out, without a flow.
            var origins = parameters.Options.ConfiguredDischarges;
            Console.WriteLine($"{Environment.NewLine}Run at {time:yyyy-MM-dd HH:mm} UTC, the model's first particle run: the task's default options; origins "
                              + string.Join(", ", origins.Select(d => $"{d.Name} {(d.IsEnabled ? $"{d.Flow} m3/s" : "without flow (left out)")}")));
            try
            {
                // A thrown exception is printed, and the execution is read back from the
                // repository either way.
                task.Execute(new InfluxTaskExecutionContext(time, repository, new ComputeDispatcherFactory(), store) { Parameters = parameters });
            }
            catch (Exception e)
            {
                Console.WriteLine($"  The task failed: {e.Message}");
            }

            // The execution with the highest Id is taken as the run just made.
            var run = repository.GetModelExecution<MohidModelExecution>(new ModelExecutionCriteria(model, DateTime.MinValue, DateTime.MaxValue, false)).MaxBy(e => e.Id);
            // Only samples inside hindcast plus forecast around the forecast time are counted
            // below.
            DateTime from = run.ForecastTime - run.Hindcast, to = run.ForecastTime + run.Forecast;
            Print.Execution(run);
            string inputData = Path.Combine(run.RunDirectory, "InputData");
            // A missing InputData folder gives an empty list; only ".hdf" files are read, in
            // ordinal order.
            foreach (var file in (Directory.Exists(inputData) ? Directory.GetFiles(inputData) : []).Where(f => f.EndsWith(".hdf")).Order(StringComparer.Ordinal))
            {
                using var reader = new MohidHdfFactory().CreateModidHdfReader(file);
                // "/Results/x" becomes "x"; group paths outside "/Results/" are skipped.
                var results = reader.DataSets.Select(d => d.GroupPath).Where(g => g.StartsWith("/Results/")).Distinct().Select(g => g["/Results/".Length..]);
                Console.WriteLine($"  {Path.GetFileName(file)}: {reader.Times.Length} times, {reader.Times.Min():yyyy-MM-dd HH:mm} to {reader.Times.Max():yyyy-MM-dd HH:mm}; {string.Join(", ", results)}");
            }

            // What the water model's log says of the origins.
            foreach (var log in Directory.GetFiles(run.RunDirectory, "Error_and_Messages_1.log", SearchOption.AllDirectories))
            {
                // Searches every subfolder of the run and prints only the lines starting with
                // ORIGIN or PARTICLES.
                File.ReadAllLines(log).Where(l => l.StartsWith("ORIGIN") || l.StartsWith("PARTICLES")).ToList().ForEach(l => Console.WriteLine("  Water model: " + l));
            }

            // Particle series of the model's domains (and for a stand-alone model its imposed water level).
            foreach (var domain in store.GetEntities<MohidDomain>().Where(d => d.ModelId == model.Id))
            {
                // For a Lagrangian model every series is kept. Otherwise only series whose source
                // reports a Lagrangian result type are kept, and the cast assumes each Source is a
                // MohidSpatialDataSource.
                foreach (var series in store.GetChildren<SpatialTimeSeries>(domain).Where(s => model is MohidModelLagrangian || ((MohidSpatialDataSource)s.Source).ModelType == MohidResultType.Lagrangian))
                {
                    var samples = series.DataSamples.Where(s => s.Time >= from && s.Time <= to).ToList();
                    // Null cells are dropped, so the range covers numbers only; with none, the
                    // range is left off.
                    var values = samples.SelectMany(s => s.Value.Values.Cast<double?>()).OfType<double>().ToList();
                    Console.WriteLine($"  {domain.Name} {series.Name}: {samples.Count} samples" + (values.Count > 0 ? $", {values.Min():0.###} to {values.Max():0.###}" : string.Empty));
                }
            }
        }
    }
}

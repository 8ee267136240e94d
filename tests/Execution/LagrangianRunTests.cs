/*
 * The tests start a model's Lagrangian task, registered through LagrangianTask, and check what it
 * reads and writes. For the sample model's embedded particle run, earlier Eulerian runs must cover
 * its window. Two runs yield best hydrodynamic and water-property files over the whole window plus
 * particle counts in the domain's series, while one run makes the task throw and record a failed
 * execution. For a stand-alone model, ImportStandalone imports the particle project and links a
 * sine water level to the domain's Eulerian forcing input. That run writes the forcing to an HDF
 * file and releases particles only from discharges with a flow.
 */
using BriraTra.Selnoren.Mohid.Execution;
using BriraTra.Selnoren.Mohid.Hdf;
using BriraTra.Selnoren.Mohid.Project;
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.TimeSeries;
using OndeoSystems.Influx.Configuration;
using OndeoSystems.Influx.Execution;
using OndeoSystems.Influx.Execution.TasksManagement;
using Xunit;

namespace BriraTra.Selnoren.Mohid.Tests.Execution
{
    /// <summary>
    /// Particle runs through the compute-node and water-model stand-ins: the sample model's embedded
    /// run on best files, and a stand-alone Lagrangian model imported from example/SampleLagrangianProject.
    /// </summary>
    [Collection(TestHost.Collection)]
    public sealed class LagrangianRunTests
    {
        /// <summary>
        /// The second Eulerian run and both embedded Lagrangian runs use this time, 12 hours after
        /// the first run's forecast time.
        /// </summary>
        private static readonly DateTime SecondTime = RunHost.FirstTime.AddHours(12);

        [Fact]
        public void EmbeddedRunAfterTwoEulerianRunsBuildsBestFilesAndCountsParticlesWhereTheOriginsLie()
        {
            using var host = new RunHost();
            host.Model.LagrangianDischarges.Single(d => d.Name == "River").Flow.DefaultValue = 12.5;
            host.Model.Hydrodynamic.SaveNumberOfParticles = true;
            // 16 hours of hindcast reach back before the second Eulerian run's own 12.
            host.Model.LagrangianRunConfiguration.SpinupPeriodHours = 16;
            var task = LagrangianTask(host, host.Model);
            var first = host.RunFirst(RunHost.FirstTime);
            var second = host.Run(SecondTime);

            var run = host.RunFirst(task, host.Model, SecondTime);

            Assert.True(run.Success, run.Errors);
            // The window starts 16 hours before SecondTime, which is 4 hours before FirstTime, and
            // ends 12 hours after SecondTime, spanning 28 hours.
            DateTime start = SecondTime.AddHours(-16), end = SecondTime.AddHours(12);
            // The window starts inside the first run's span (its forecast time less its hindcast)
            // but before the second run's, so the best files have to join both runs.
            Assert.True(first.ForecastTime - first.Hindcast <= start && second.ForecastTime - second.Hindcast > start);
            foreach (var file in new[] { "BEST_Hydrodynamic_Level1.hdf", "BEST_Waterproperties_Level1.hdf" })
            {
                using var reader = new MohidHdfFactory().CreateModidHdfReader(Path.Combine(run.RunDirectory, "InputData", file));
                // 28 hourly steps give 29 times, both ends included.
                Assert.Equal(Enumerable.Range(0, 29).Select(h => start.AddHours(h)), reader.Times);
            }

            // The river releases a particle every 10 minutes into its cell; the other cells stay empty.
            var level1 = host.Host.Domains.Single(d => d.Name == "Level1");
            // Keeps only the samples of the domain's Lagrangian particle series from the window
            // start on.
            var particles = Series(host, level1, MohidVariableType.NumberOfParticules, MohidResultType.Lagrangian).DataSamples.Where(s => s.Time >= start).ToList();
            Assert.Equal(29, particles.Count);
            // One particle every 10 minutes over 28 hours is 28 × 6 = 168, and with one more at
            // the start that makes 169, all in cell [4, 4].
            Assert.Equal(28 * 6 + 1, particles.Last().Value.Values[4, 4]);
            // The sum over all cells equals that one cell's count, so no particle lies anywhere
            // else.
            Assert.Equal(28 * 6 + 1, particles.Last().Value.Values.Cast<double?>().Sum());
            var salinity = Series(host, level1, MohidVariableType.Salinity, MohidResultType.Lagrangian).DataSamples.Where(s => s.Time >= start);
            // Each sample from the window start must have at least one cell at 35.5.
            Assert.All(salinity, s => Assert.Contains(35.5, s.Value.Values.Cast<double?>()));
            Assert.Equal(end, particles.Last().Time);
        }

        [Fact]
        public void EmbeddedRunWithoutEnoughEulerianRunsFails()
        {
            using var host = new RunHost();
            var task = LagrangianTask(host, host.Model);
            host.RunFirst(RunHost.FirstTime);

            // With a single Eulerian run recorded, the task throws instead of returning an
            // execution.
            var error = Assert.Throws<NotSupportedException>(() => host.RunFirst(task, host.Model, SecondTime));

            Assert.Equal(ExecutionResources.NotEnoughtEulerianRuns, error.Message);
            // The failure is still recorded as the latest execution: a Lagrangian run, failed,
            // with the message among its errors.
            var run = host.Executions().Last();
            Assert.True(run.IsLagrangianRun);
            Assert.False(run.Success);
            Assert.Contains(ExecutionResources.NotEnoughtEulerianRuns, run.Errors);
        }

        [Fact]
        public void StandaloneRunWritesItsEulerianForcingFileLeavesOutDischargesWithoutFlowAndEndsSuccessful()
        {
            using var host = new RunHost();
            var (model, domain) = ImportStandalone(host);
            var task = LagrangianTask(host, model);
            // Another domain's forcing inputs do not reach this domain.
            model.LangragianEulerianInputs.Add(new MohidLangragianEulerianInputs { Domain = new MohidDomain { Name = "Other" }, Inputs = new MohidOffshoreInputs() });
            // A salinity of 1 on the other domain lets the salinity check below tell its inputs
            // apart from this domain's.
            model.LangragianEulerianInputs.Last().Inputs.Salinity.DefaultValue = 1;

            var run = host.RunFirst(task, model, RunHost.FirstTime);

            Assert.True(run.Success, run.Errors);
            // The file name joins the forced variable with "-Plume", and the Hydrodynamic data
            // file's waterlevel section points to it from Plume/data.
            string forcing = Path.Combine(run.RunDirectory, "InputData", "eulerian_forcing_water_level-Plume.hdf");
            Assert.True(File.Exists(forcing));
            var hydrodynamic = new MohidDataFile(Path.Combine(run.RunDirectory, "Plume", "data", "Hydrodynamic_1.dat")).Root;
            Assert.Equal("../../InputData/eulerian_forcing_water_level-Plume.hdf", hydrodynamic.GetSection("waterlevel").GetAttribute("FILENAME").StringValue);
            // The imposed water level comes back as the domain's water level.
            var level = Series(host, domain, MohidVariableType.WaterLevel, MohidResultType.Eulerian).DataSamples.Single(s => s.Time == RunHost.FirstTime);
            // At FirstTime the sine is 0.5 × sin 0 = 0, so cell [0, 0] must hold 0 to five decimal
            // places.
            Assert.Equal(WaterLevel(RunHost.FirstTime), level.Value.Values[0, 0]!.Value, 5);
            // Only "Beach outfall" has a flow: it alone releases particles.
            var origins = new MohidDataFile(Path.Combine(run.RunDirectory, "Plume", "data", "Lagrangian_1.dat")).Root.GetSections("Origin_Clone");
            Assert.Equal(["Beach outfall"], origins.Select(o => o.GetAttribute("ORIGIN_NAME").StringValue));
            var particles = Series(host, domain, MohidVariableType.NumberOfParticules, MohidResultType.Lagrangian).DataSamples.Last().Value.Values;
            // Cell [2, 2] gains particles, which can only come from Beach outfall, while cell [3,
            // 4] stays empty.
            Assert.True(particles[2, 2] > 0);
            Assert.Equal(0, particles[3, 4]);
            // 36 is neither the template's 35.5 nor the other domain's 1.
            Assert.Equal(36, Salinity(run));

            // A model without Eulerian forcing inputs keeps the template's water properties.
            model.LangragianEulerianInputs = null;
            // Reruns the same task at the same time, now with no forcing-inputs list at all.
            var withoutInputs = host.RunFirst(task, model, RunHost.FirstTime);
            Assert.True(withoutInputs.Success, withoutInputs.Errors);
            Assert.Equal(35.5, Salinity(withoutInputs));
        }

        /// <summary>
        /// Reads the salinity section's DEFAULTVALUE from the Plume domain's WaterProperties data
        /// file, giving 0 when the attribute is absent.
        /// </summary>
        private static double Salinity(MohidModelExecution run) =>
            new MohidDataFile(Path.Combine(run.RunDirectory, "Plume", "data", "WaterProperties_1.dat")).Root.GetSectionUsingNameValueAttribute("salinity").GetAttributeValue("DEFAULTVALUE", 0d);

        /// <summary>Registers the tasks of the saved models as the platform starts them; returns the model's Lagrangian task.</summary>
        private static ITaskWithUserOptions LagrangianTask(RunHost host, MohidModel model)
        {
            ((IMohidModelLagrangian)model).LagrangianRunConfiguration.InfluxScheduler.Enable = true;
            // Saving before Start means the started platform sees the enabled scheduler when it
            // registers the model's tasks.
            host.Host.Store.SaveChanges();
            // Single throws unless exactly one started task has the Lagrangian task name formatted
            // with this model's name.
            return host.Host.Start(host.Repository).Tasks.Single(t => t.Name == MohidResources.TaskNameLagrangian.FormatCurrentCulture(model.Name)).Task;
        }

        /// <summary>
        /// Single throws unless the domain has exactly one series whose MohidSpatialDataSource
        /// matches both the variable and the result type.
        /// </summary>
        private static SpatialTimeSeries Series(RunHost host, MohidDomain domain, MohidVariableType variable, MohidResultType result) =>
            host.Host.Store.GetChildren<SpatialTimeSeries>(domain).Single(s => s.Source is MohidSpatialDataSource source && source.VariableType == variable && source.ModelType == result);

        /// <summary>
        /// A sine with a 12-hour period and amplitude 0.5, rounded to three decimals. Three hours
        /// after FirstTime it gives 0.5 × sin(π/2) = 0.5, and six hours after, sin π rounds to 0.
        /// </summary>
        private static double WaterLevel(DateTime time) => Math.Round(0.5 * Math.Sin((time - RunHost.FirstTime).TotalHours * Math.PI / 6), 3);

        /// <summary>
        /// Adds a stand-alone Lagrangian model, imports the sample particle project into it through
        /// its synchronisation (the import service's Update), gives "Beach outfall" a flow and the
        /// domain's Eulerian forcing input an hourly water level with node depths over the first
        /// run, and saves it with water level and particle maps.
        /// </summary>
        private static (MohidModelLagrangian Model, MohidDomain Domain) ImportStandalone(RunHost host)
        {
            var model = new MohidModelLagrangian { Name = "Plume" };
            var application = host.Host.Application;
            // The model is added to the application first, and the synchronisation below then
            // fills it from the zipped project.
            application.Apply(AssetProviderSynchronizationResultBuilder.Create().WithAddedEntities([model]).Build());
            // The particle project sits in the same folder as the sample project, under
            // SampleLagrangianProject.
            string project = Path.Combine(Path.GetDirectoryName(TestHost.SampleProject)!, "SampleLagrangianProject");
            // .Result blocks until the synchronisation ends, and its result is then applied like
            // the add above.
            application.Apply(model.SynchronizeAsync(new AssetConnectorContext { AssetConnectorFileContent = TestHost.Zip(project) }).Result);
            model.LagrangianDischarges.Single(d => d.Name == "Beach outfall").Flow.DefaultValue = 0.3;
            model.Hydrodynamic.SaveWaterLevel = true;
            model.Hydrodynamic.SaveNumberOfParticles = true;
            host.Host.Store.SaveChanges();

            // The imported domain is found by the model's Id, read after the save.
            var domain = host.Host.Domains.Single(d => d.ModelId == model.Id);
            var start = RunHost.FirstTime.AddHours(-model.LagrangianRunConfiguration.SpinupPeriodHours);
            // Spin-up plus forecast plus one gives hourly times from the start through the
            // forecast's end; for example, a 6-hour spin-up and a 12-hour forecast give 19 times.
            var hours = Enumerable.Range(0, model.LagrangianRunConfiguration.SpinupPeriodHours + model.LagrangianRunConfiguration.ForecastHours + 1).Select(h => start.AddHours(h)).ToList();
            SpatialTimeSeries Field(string name, Func<DateTime, double> value)
            {
                var series = new SpatialTimeSeries { Name = name, SpatialGrid = domain.Grid };
                // Every cell at time t holds the same value(t), because the column that
                // RunHost.Field passes is ignored. Each series is also added to the store.
                series.SaveDataSamples(hours.Select(t => RunHost.Field(domain.Grid, t, _ => value(t))), start);
                host.Host.Store.Add(series);
                return series;
            }

            var input = model.LangragianEulerianInputs.Single(i => i.Domain == domain).Inputs.WaterLevel;
            input.TimeSeries = Field("Plume water level", WaterLevel);
            // Node depths are the negated water levels, sample by sample.
            input.GridNodeDepthTimeSeries = Field("Plume surface node depth", t => -WaterLevel(t));
            return (model, domain);
        }
    }
}

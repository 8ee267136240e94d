/*
 * Runs the sample model end to end through RunHost, one host per test, disposed at the end. The
 * cases cover a hot-started second run and the run directory it lays out, and a run the water
 * model fails on a short discharge series. They also cover waiting for an upstream model's run,
 * with and without giving up after the delay, and a start-up task that trims old history. Sharing
 * the TestHost collection keeps these tests from running in parallel with the others in that
 * collection.
 */
using BriraTra.Selnoren.Mohid.Execution;
using BriraTra.Selnoren.Mohid.Project;
using OndeoSystems.Em2s.TimeSeries;
using OndeoSystems.Influx.Execution;
using Xunit;

namespace BriraTra.Selnoren.Mohid.Tests.Execution
{
    /// <summary>Scheduled Eulerian runs of the sample model through the compute-node and water-model stand-ins.</summary>
    [Collection(TestHost.Collection)]
    public sealed class EulerianRunTests
    {
        /// <summary>
        /// Twelve hours after the first run, so the second run's hindcast spans exactly the gap to
        /// the first.
        /// </summary>
        private static readonly DateTime SecondTime = RunHost.FirstTime.AddHours(12);

        [Fact]
        public void ScheduledRunHotStartsFromTheFirstAndEndsSuccessfulWithSeriesFilledAndRunDirectoryLaidOut()
        {
            using var host = new RunHost();
            // The series starts 8 hours before the first run and must cover both runs, or the
            // water model would stop on it as in the failing case.
            string discharge = host.LinkFlowSeries(RunHost.FirstTime.AddHours(-8), 36);
            host.Model.WaterProperties.T90FecalColiforms.T90Method = 2;
            // With no earlier run this one has no PreviousRunId, and its final files seed the
            // second run.
            var first = host.RunFirst(RunHost.FirstTime);

            var run = host.Run(SecondTime);

            Assert.True(first.Success, first.Errors);
            Assert.True(run.Success, run.Errors);
            Assert.Equal(TimeSpan.FromHours(12), run.Hindcast);
            Assert.Null(first.PreviousRunId);
            Assert.Equal(first.Id, run.PreviousRunId);
            foreach (var data in new[] { Path.Combine("Level1", "data"), Path.Combine("Level1", "Level2", "data") })
            {
                // Both domains get their hot start files in their own data folder.
                Assert.True(File.Exists(Path.Combine(run.RunDirectory, data, "Hydrodynamic.ini")));
                Assert.True(File.Exists(Path.Combine(run.RunDirectory, data, "WaterProperties.ini5")));
            }

            // The root domain's IN_CNDI points at that file, and the model logs "hot start"
            // because the run is set as continuous.
            Assert.Equal("../data/Hydrodynamic.ini", new MohidDataFile(Path.Combine(run.RunDirectory, "Level1", "exe", "Nomfich.dat")).Root.GetAttribute("IN_CNDI").StringValue);
            Assert.Contains("hot start", File.ReadAllText(Path.Combine(run.RunDirectory, "Level1", "exe", "Error_and_Messages_1.log")));
            var nomfich = new MohidDataFile(Path.Combine(run.RunDirectory, "Level1", "Level2", "exe", "Nomfich.dat")).Root;
            Assert.Equal("../Level2/res/Hydrodynamic.hdf", nomfich.GetAttribute("OUT_DESF").StringValue);
            Assert.Equal("../Level2/res/Waterproperties.fin", nomfich.GetAttribute("EUL_FIN").StringValue);
            string flowFile = Path.Combine(run.RunDirectory, "InputData", $"DISCHARGE_{discharge}.dat");
            Assert.Contains("<BeginTimeSerie>", File.ReadAllText(flowFile));
            var discharges = new MohidDataFile(Path.Combine(run.RunDirectory, "Level1", "data", "Discharges_1.dat")).Root;
            // The discharge file in Level1/data reaches the shared InputData folder two levels up.
            Assert.Equal($"../../InputData/DISCHARGE_{discharge}.dat", discharges.GetSectionUsingNameValueAttribute(discharge).GetAttribute("DATA_BASE_FILE").StringValue);
            // The fecal coliforms block takes its T90 settings from the model's T90 entry.
            var coliforms = new MohidDataFile(Path.Combine(run.RunDirectory, "Level1", "data", "WaterProperties_1.dat")).Root.GetSectionUsingNameValueAttribute("fecal coliforms");
            Assert.True(coliforms.GetAttributeValue("T90_VARIABLE", false));
            Assert.Equal(2, coliforms.GetAttributeValue("T90_VAR_METHOD", 0));

            // 12 hours of hindcast and 12 of forecast at the hourly output interval.
            foreach (var domain in host.Host.Domains)
            {
                var series = host.Host.Store.GetChildren<SpatialTimeSeries>(domain).Where(s => ((MohidSpatialDataSource)s.Source).ModelType == MohidResultType.Eulerian).ToList();
                Assert.Equal(4, series.Count);
                // 12 hours of hindcast plus 12 of forecast at one output per hour is 24 intervals,
                // and counting both ends gives 25 samples.
                Assert.All(series, s => Assert.Equal(25, s.DataSamples.Count(d => d.Time >= RunHost.FirstTime)));
                var salinity = series.Single(s => s.Name == host.Model.WaterProperties.Salinity.Name);
                // Salinity is written unchanged from its initial value, so 35.5 must appear in
                // every sample of both runs.
                Assert.All(salinity.DataSamples, d => Assert.Contains(35.5, d.Value.Values.Cast<double?>()));
                Assert.Equal(25, host.Host.Store.GetChildren<SpatialVector2DTimeSeries>(domain).Single().DataSamples.Count(d => d.Time >= RunHost.FirstTime));
            }

            // The last dispatcher must have scheduled a compute for the second run's forecast
            // time.
            Assert.Contains(host.Dispatchers.Dispatchers.Last().Computes, c => c.TimeOfForecast == SecondTime);
            Assert.False(host.Model.FaultSamples.Last().Value);
        }

        [Fact]
        public void RunWhoseLogIsNotSuccessfulIsRecordedAsFailed()
        {
            using var host = new RunHost();
            // The flow series ends 3 hours into the run: the water model stops on it.
            string discharge = host.LinkFlowSeries(RunHost.FirstTime.AddHours(-8), 3);

            // The run throws, yet its execution is still saved, marked failed and given an end
            // time.
            Assert.Throws<ApplicationException>(() => host.RunFirst(RunHost.FirstTime));

            var run = host.Executions().Single();
            Assert.False(run.Success);
            Assert.NotNull(run.SystemEndTime);
            Assert.Contains(ExecutionResources.MohidExecutionFailed, run.Errors);
            // The model's error names the flow file whose period falls short of the run.
            Assert.Contains($"DISCHARGE_{discharge}.dat", run.Messages);
            Assert.DoesNotContain("SUCCESSFUL : 1", File.ReadAllText(Path.Combine(run.RunDirectory, "Level1", "exe", "Error_and_Messages_1.log")));
            Assert.True(host.Model.FaultSamples.Single().Value);
        }

        [Fact]
        public async System.Threading.Tasks.Task ModelComputeDependenciesWaitForAndFindADependencysSuccessfulRun()
        {
            using var host = new RunHost();
            host.RunFirst(RunHost.FirstTime);
            // Upstream has no execution yet, so the dependency cannot be met when the run starts.
            var upstream = new MohidModelEulerian { Name = "Upstream" };
            host.Model.ModelComputeDependency.Enable = true;
            host.Model.ModelComputeDependency.WaitingDelay = TimeSpan.FromSeconds(30);
            host.Model.ModelComputeDependency.Models.Add(upstream);
            var context = host.Context(SecondTime);

            // Execute blocks while it waits, so it runs on another thread and the test can meet
            // the dependency meanwhile.
            var running = System.Threading.Tasks.Task.Run(() => host.Task.Execute(context));
            // The upstream model's run ends once this run shows it waits (its waiting and execution sub-tasks).
            Assert.True(SpinWait.SpinUntil(() => context.Progress.SubTasks.Count == 2, TimeSpan.FromSeconds(30)));
            Assert.Equal(ExecutionResources.WaitingForModelDependencies, context.Progress.SubTasks[0].Name);
            // A successful Upstream execution at SecondTime is what releases the waiting run.
            var execution = host.Repository.CreateNewModelExecution<MohidModelExecution>(upstream, "Upstream run", SecondTime);
            execution.ExecutionEnd(true);
            host.Repository.Save(execution);
            await running;

            var run = host.Executions().Last();
            Assert.True(run.Success, run.Errors);
        }

        [Fact]
        public void ModelComputeDependenciesThrowWhenTheDelayPassesUnlessToldToContinue()
        {
            using var host = new RunHost();
            host.RunFirst(RunHost.FirstTime);
            host.Model.ModelComputeDependency.Enable = true;
            // One second with no upstream run lets the delay pass quickly, and the run is
            // cancelled and recorded as failed.
            host.Model.ModelComputeDependency.WaitingDelay = TimeSpan.FromSeconds(1);
            host.Model.ModelComputeDependency.Models.Add(new MohidModelEulerian { Name = "Upstream" });

            var error = Assert.Throws<ApplicationException>(() => host.Run(SecondTime));
            Assert.Equal(MohidResources.ExecutionCancelledNoDependenciesReached, error.Message);
            Assert.False(host.Executions().Last().Success);

            // With this flag the same expired wait no longer cancels the run.
            host.Model.ModelComputeDependency.ContinueExecutionIfDelayReached = true;
            var run = host.Run(SecondTime);

            Assert.True(run.Success, run.Errors);
        }

        [Fact]
        public void HistoryOlderThanTheRetentionIsDeleted()
        {
            using var host = new RunHost();
            var days = host.Model.RunHistoryRetentionDays;
            // One execution sits a day past the retention and one a day inside it, both counted
            // back from SecondTime.
            foreach (var age in new[] { days + 1, days - 1 })
            {
                var execution = host.Repository.CreateNewModelExecution<MohidModelExecution>(host.Model, $"{age} days old", SecondTime.AddDays(-age));
                execution.ExecutionEnd(true);
                host.Repository.Save(execution);
            }

            // A start-up run with no open execution only trims the history.
            var context = host.Context(SecondTime);
            context.IsStartupTask = true;
            host.Task.Execute(context);

            // Only the newer execution survives, and the start-up task adds none of its own.
            Assert.Equal([$"{days - 1} days old"], host.Executions().Select(e => e.Name));
        }
    }
}

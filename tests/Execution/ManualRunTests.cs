/*
 * The tests drive the sample model's Eulerian task through GetUserRunDefaultOptions and Execute,
 * as a manual run does. They check how the default parameters depend on an earlier run and how
 * user discharges, disabled discharges and remote-execution choices reach the data files and
 * execution record. They also check how options saved by one run later merge with the model's
 * discharges by name and how ChildrenOnly treats the two nested domains. The last test shows how a
 * continuous schedule after a recent run shrinks the run to its hindcast.
 */
using BriraTra.Selnoren.Mohid.Execution;
using BriraTra.Selnoren.Mohid.Project;
using OndeoSystems.Em2s;
using OndeoSystems.Influx;
using Xunit;

namespace BriraTra.Selnoren.Mohid.Tests.Execution
{
    /// <summary>Manual Eulerian runs: the task's default options, then a run with the user's parameters.</summary>
    [Collection(TestHost.Collection)]
    public sealed class ManualRunTests
    {
        [Fact]
        public void ManualRunWithAWindowedDischargeWritesItsFlowFileAndSavesTheOptions()
        {
            using var host = new RunHost();
            // The options this run saves are read back from under this directory at the end of the
            // test.
            InfluxEnvironment.NetShareDataDirectory = host.Host.DataDirectory;
            var parameters = (MohidRunUserParameters)host.Task.GetUserRunDefaultOptions();
            var time = parameters.TimeOfForecast = RunHost.FirstTime;
            // One forecast hour more than the default; the run's 13-hour Forecast checked below
            // shows the default here is 12.
            parameters.ForecastHours++;
            // A disabled configured discharge leaves no section in Discharges_1.dat.
            parameters.Options.ConfiguredDischarges.Single(d => d.Name == "Outfall").IsEnabled = false;
            // The time window runs from 2 hours before to 3 hours after the forecast time.
            parameters.Options.ManualDischarges.Add(new UserDischarge
            {
                Name = "Tanker", Flow = 3.5, IsEnabled = true, UseTimeWindow = true, StartTime = time.AddHours(-2), EndTime = time.AddHours(3)
            });
            parameters.Options.UseMpiDomainConsolidation = true;
            parameters.Options.UseRemoteExecution = true;
            // The node name comes back as the execution's ExecutionMachine.
            parameters.Options.RemoteNodeName = "node-7";

            var run = host.Run(time, parameters);

            Assert.True(run.Success, run.Errors);
            Assert.Equal(TimeSpan.FromHours(13), run.Forecast);
            Assert.Equal("node-7", run.ExecutionMachine);
            var discharges = new MohidDataFile(Path.Combine(run.RunDirectory, "Level1", "data", "Discharges_1.dat")).Root;
            Assert.Null(discharges.GetSectionUsingNameValueAttribute("Outfall"));
            // A user discharge gets a file named with a four-digit number and its name, which the
            // data file links as DATA_BASE_FILE.
            Assert.Equal("../../InputData/USER_DISCHARGE_0001_Tanker.dat", discharges.GetSectionUsingNameValueAttribute("Tanker").GetAttribute("DATA_BASE_FILE").StringValue);
            // The second space-separated column of each sample row is the flow: zero before and
            // after the time window and 3.5 inside it.
            var flows = File.ReadAllLines(Path.Combine(run.RunDirectory, "InputData", "USER_DISCHARGE_0001_Tanker.dat")).Select(l => l.Trim())
                            .SkipWhile(l => l != "<BeginTimeSerie>").Skip(1).TakeWhile(l => l != "<EndTimeSerie>").Select(l => l.Split(' ')[1]);
            Assert.Equal(["0", "0", "3.5", "3.5", "0", "0"], flows);
            // The run's options are saved as Eulerian.config in the model's own folder under
            // Mohid.
            var saved = MohidRunOptions.LoadFromFile(Path.Combine(host.Host.DataDirectory, "Mohid", host.Model.Name, "Eulerian.config"));
            Assert.Equal("Tanker", saved.ManualDischarges.Single().Name);
            Assert.True(saved.UseMpiDomainConsolidation);
        }

        [Fact]
        public void DefaultOptionsColdStartOverTheSpinUpWithoutAnEarlierRunAndReachBackToItAfterOne()
        {
            using var host = new RunHost();
            var config = host.Model.EulerianRunConfiguration;

            var first = (MohidRunUserParameters)host.Task.GetUserRunDefaultOptions();
            // The earlier run is placed relative to the current time because the next default
            // forecast time is compared with it below.
            var earlier = DateTime.UtcNow.RoundDate(TimeSpan.FromHours(1)).AddHours(-5);
            host.RunFirst(earlier);
            var next = (MohidRunUserParameters)host.Task.GetUserRunDefaultOptions();

            Assert.Equal(ColdStartType.AllDomains, first.ColdStart);
            Assert.Equal(config.SpinupPeriodHours, first.HindcastHours);
            Assert.Equal(config.SpinupPeriodHours, first.MinimalHindcastHours);
            Assert.Equal(config.ForecastHours, first.ForecastHours);
            Assert.Equal(ColdStartType.None, next.ColdStart);
            // The hindcast reaches back to the earlier run's forecast time, rounded up to whole
            // hours; for example, a gap of 4.2 hours gives 5.
            Assert.Equal((int)Math.Ceiling((next.TimeOfForecast - earlier).TotalHours), next.HindcastHours);
            Assert.Equal(next.HindcastHours, next.MinimalHindcastHours);
        }

        [Fact]
        public void SavedOptionsMergeWithTheModelsDischargesByName()
        {
            using var host = new RunHost();
            var parameters = (MohidRunUserParameters)host.Task.GetUserRunDefaultOptions();
            var outfall = parameters.Options.ConfiguredDischarges.Single(d => d.Name == "Outfall");
            outfall.OverrideDefaultSetting = true;
            outfall.Flow = 2.5;
            parameters.TimeOfForecast = RunHost.FirstTime;
            host.Run(RunHost.FirstTime, parameters);

            // River is removed and Spillway added only after the options were saved.
            host.Model.EulerianDischarges.Remove(host.Model.EulerianDischarges.Single(d => d.Name == "River"));
            var spillway = new MohidEulerianDischarge { Name = "Spillway" };
            spillway.Flow.DefaultValue = 4;
            host.Model.EulerianDischarges.Add(spillway);
            var merged = ((MohidRunUserParameters)host.Task.GetUserRunDefaultOptions()).Options.ConfiguredDischarges;

            // River is gone from the merged list. Outfall keeps its saved override and flow of
            // 2.5, and Spillway joins enabled with the model's default flow of 4.
            Assert.Equal(["Outfall", "Spillway"], merged.Select(d => d.Name));
            Assert.True(merged[0].OverrideDefaultSetting);
            Assert.Equal(2.5, merged[0].Flow);
            Assert.True(merged[1].IsEnabled);
            Assert.Equal(4, merged[1].Flow);
        }

        [Fact]
        public void ColdStartOfTheChildrenOnlyHotStartsTheRootDomainOnly()
        {
            using var host = new RunHost();
            var first = host.RunFirst(RunHost.FirstTime);
            var time = RunHost.FirstTime.AddHours(12);

            // Explicit parameters replace the defaults, and ChildrenOnly applies to the nested
            // Level2 domain.
            var run = host.Run(time, new MohidRunUserParameters { TimeOfForecast = time, HindcastHours = 12, ForecastHours = 12, ColdStart = ColdStartType.ChildrenOnly });

            Assert.True(run.Success, run.Errors);
            // The run continues from the first run's results.
            Assert.Equal(first.Id, run.PreviousRunId);
            // A Hydrodynamic.ini in a domain's data folder marks its hot start: Level1 gets one
            // and the nested Level2 does not.
            Assert.True(File.Exists(Path.Combine(run.RunDirectory, "Level1", "data", "Hydrodynamic.ini")));
            Assert.False(File.Exists(Path.Combine(run.RunDirectory, "Level1", "Level2", "data", "Hydrodynamic.ini")));
            var log = File.ReadAllLines(Path.Combine(run.RunDirectory, "Level1", "exe", "Error_and_Messages_1.log"));
            Assert.EndsWith("hot start", log.Single(l => l.Contains("Level1 (")));
            Assert.EndsWith("cold start", log.Single(l => l.Contains("Level2 (")));
        }

        [Fact]
        public void ContinuousScheduleAfterARecentRunWithMoreThanAnHourOfForecastRunsTheHindcastOnly()
        {
            using var host = new RunHost();
            // A day's period: the window searched for a recent run starts at the day's start, which the module takes in local time.
            var dayStart = TimeZoneInfo.ConvertTimeToUtc(new DateTime(2024, 3, 1), TimeZoneInfo.Local);
            var first = dayStart.AddHours(12).RoundDate(TimeSpan.FromHours(1));
            host.RunFirst(first);
            // Continuous scheduling and a 24-hour period are set only after the first run has been
            // recorded.
            host.Model.EulerianRunConfiguration.ContiniousSchedule.Enable = true;
            host.Model.EulerianRunConfiguration.InfluxScheduler.Period = new PeriodSpan(24, PeriodSpanUnit.Hour);

            var run = host.Run(first.AddHours(1));

            Assert.True(run.Success, run.Errors);
            // The first run's forecast already covers the hour since it, so only that hour is run
            // as hindcast and no forecast follows.
            Assert.Equal(TimeSpan.FromHours(1), run.Hindcast);
            Assert.Equal(TimeSpan.Zero, run.Forecast);
        }
    }
}

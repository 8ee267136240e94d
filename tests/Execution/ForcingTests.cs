/*
 * Each test builds a RunHost, links input series or options to the sample model, runs its first
 * Eulerian run and then reads what the run wrote. It checks the input files in the run directory's
 * InputData folder and the sections of the Level1 data files, which DataFile opens. Whether a
 * forcing reaches the run depends on the user forcing option set in the callback passed to
 * RunFirst. LinkOffshoreWaterLevel gives the offshore tests level and node-depth series on one
 * 3-by-4 grid, each starting at its own time. Those start times decide whether no file is written
 * or the run stops.
 */
using BriraTra.Selnoren.Mohid.Execution;
using BriraTra.Selnoren.Mohid.Project;
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.TimeSeries;
using OndeoSystems.Influx.Entities;
using Xunit;

namespace BriraTra.Selnoren.Mohid.Tests.Execution
{
    /// <summary>Wind, heat-flux and offshore forcing of a run, from the series linked to the model's inputs.</summary>
    [Collection(TestHost.Collection)]
    public sealed class ForcingTests
    {
        /// <summary>
        /// Start lies 8 hours before the first run's forecast time, where the run starts, so hourly
        /// series saved from it cover the run from its first step and hour h sits h hours after the
        /// run start.
        /// </summary>
        private static readonly DateTime Start = RunHost.FirstTime.AddHours(-8);

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void WindSeriesIsWrittenAndReadByTheWindSectionOnlyWhenForced(bool forced)
        {
            using var host = new RunHost();
            // The model allows wind forcing in both cases, so only the user option set in the run
            // decides whether the series is used.
            host.Model.ForcingOptions.Wind = true;
            var wind = host.Model.Inputs.WindVelocity.Single();
            wind.DefaultValue = new Vector2D(3, 1);
            var series = new Vector2DTimeSeries { Name = "Wind" };
            // The sample at hour 5 is missing (NaN) and is left out of the file.
            series.SaveDataSamples(Enumerable.Range(0, 21).Select(h => new DataSample<Vector2D>(Start.AddHours(h), new Vector2D(h == 5 ? double.NaN : h, -h))), Start);
            wind.Inputs.Add(new ModelMixedInputTimeSeries(ModelInputDataSamplesTypes.Values, series));

            var run = host.RunFirst(RunHost.FirstTime, p => p.Options.UserForcingOptions.Wind = forced);

            Assert.True(run.Success, run.Errors);
            string file = Path.Combine(run.RunDirectory, "InputData", "wind_velocity.dat");
            var section = DataFile(run, "Atmosphere_1.dat").GetSectionUsingNameValueAttribute("wind velocity");
            // The default passed is the opposite of the expected value, so a missing WIND
            // attribute fails the assertion in both cases.
            Assert.Equal(forced, DataFile(run, "Hydrodynamic_1.dat").GetAttributeValue("WIND", !forced));
            if (forced)
            {
                // Only the rows between the two markers are samples: 21 hours minus the NaN hour
                // leaves 20.
                var rows = File.ReadLines(file).SkipWhile(l => l != "<BeginTimeSerie>").Skip(1).TakeWhile(l => l != "<EndTimeSerie>").ToList();
                Assert.Equal(20, rows.Count);
                // Each row is seconds since the series start, then x and y. Hour 1 gives "3600 1
                // -1", and because hour 5 is dropped, index 5 holds hour 6, so 6 × 3600 = 21600.
                Assert.Equal(("3600 1 -1", "21600 6 -6"), (rows[1], rows[5]));
                Assert.Equal("TIMESERIE", section.GetAttribute("FILE_IN_TIME").StringValue);
                Assert.Equal("../../InputData/wind_velocity.dat", section.GetAttribute("FILENAME").StringValue);
                // Column 1 holds the time, so x and y are read from columns 2 and 3, as in the
                // rows checked above.
                Assert.Equal(2, section.GetAttributeValue("DATA_COLUMN_X", 0));
                Assert.Equal(3, section.GetAttributeValue("DATA_COLUMN_Y", 0));
            }
            else
            {
                Assert.False(File.Exists(file));
                // Without forcing, the section falls back to the wind input's DefaultValue (3, 1)
                // and names no file.
                Assert.Equal("3 1", section.GetAttribute("DEFAULTVALUE").StringValue);
                Assert.Equal("NONE", section.GetAttribute("FILE_IN_TIME").StringValue);
                Assert.Null(section.GetAttribute("FILENAME"));
            }
        }

        [Fact]
        public void SpatialAirTemperatureSeriesGivesAnHdfFileAndSection()
        {
            using var host = new RunHost();
            host.Model.ForcingOptions.HeatFluxes = true;
            var series = new SpatialTimeSeries { Name = "Air temperature", SpatialGrid = Grid() };
            // Cells hold 10 + h + column, so sample 2 at column 3 holds 10 + 2 + 3 = 15, the value
            // checked below.
            series.SaveDataSamples(Enumerable.Range(0, 21).Select(h => RunHost.Field(series.SpatialGrid, Start.AddHours(h), c => 10 + h + c)), Start);
            host.Model.Inputs.AirTemperature.Single().Inputs.Add(new ModelMixedInputTimeSeries(ModelInputDataSamplesTypes.Values, series));

            var run = host.RunFirst(RunHost.FirstTime, p => p.Options.UserForcingOptions.HeatFluxes = true);

            Assert.True(run.Success, run.Errors);
            using (var reader = MohidEnvironment.HdfFactory.CreateModidHdfReader(Path.Combine(run.RunDirectory, "InputData", "air_temperature.hdf5")))
            {
                Assert.Equal(series.DataSamples.Select(s => s.Time), reader.Times);
                var samples = reader.GetSpatialDataSamples("air temperature", false);
                Assert.Equal(21, samples.Length);
                Assert.Equal(15, samples[2].Value.Values[1, 3]);
            }

            var section = DataFile(run, "Atmosphere_1.dat").GetSectionUsingNameValueAttribute("air temperature");
            Assert.Equal("HDF", section.GetAttribute("FILE_IN_TIME").StringValue);
            Assert.Equal("HDF", section.GetAttribute("INITIALIZATION_METHOD").StringValue);
            Assert.Equal("../../InputData/air_temperature.hdf5", section.GetAttribute("FILENAME").StringValue);
        }

        [Fact]
        public void OffshoreSamplesThatDoNotCoverTheRunWriteNoFile()
        {
            using var host = new RunHost();
            // The samples begin at the forecast time, 8 hours after the run starts.
            LinkOffshoreWaterLevel(host, RunHost.FirstTime, RunHost.FirstTime);

            var run = host.RunFirst(RunHost.FirstTime, p => p.Options.UserForcingOptions.Offshore = true);

            Assert.True(run.Success, run.Errors);
            // Levels saved from the forecast time miss the eight hours from the run start, so no
            // HDF file is written for them.
            Assert.False(File.Exists(Path.Combine(run.RunDirectory, "InputData", "offshore_water_level.hdf5")));
            // The water-level switch stays on even so, while the assimilation field reads no file.
            Assert.True(DataFile(run, "Hydrodynamic_1.dat").GetAttributeValue("BRWATERLEVEL", false));
            var field = DataFile(run, "Assimilation_1.dat").GetSectionUsingNameValueAttribute("water level").GetSection("field");
            Assert.Equal("NONE", field.GetAttribute("FILE_IN_TIME").StringValue);
        }

        [Fact]
        public void NodeDepthsAtOtherTimesThanTheSamplesStopTheRun()
        {
            using var host = new RunHost();
            // Levels start at the run start but node depths start half an hour later, so no depth
            // sample matches a level time.
            var level = LinkOffshoreWaterLevel(host, Start, Start.AddMinutes(30));

            var error = Assert.Throws<InvalidOperationException>(() => host.RunFirst(RunHost.FirstTime, p => p.Options.UserForcingOptions.Offshore = true));

            Assert.Equal(MohidResources.MismatchGridNodeDepthData.FormatCurrentCulture(level.TimeSeries.Name, level.GridNodeDepthTimeSeries.Name), error.Message);
            // The stopped run is still recorded, as the only execution, and marked failed.
            Assert.False(host.Executions().Single().Success);
        }

        /// <summary>Turns on offshore forcing and links hourly water levels and node depths from the two times.</summary>
        private static MohidOffshoreForcingInputDouble LinkOffshoreWaterLevel(RunHost host, DateTime levelsFrom, DateTime depthsFrom)
        {
            host.Model.ForcingOptions.Offshore = true;
            var level = host.Model.OffshoreInputs.WaterLevel;
            level.TimeSeries = new SpatialTimeSeries { Name = "Offshore level", SpatialGrid = Grid() };
            // Thirty hourly fields whose cells hold 0.1 times their column, for example 0.3 in
            // column 3. The node depths below are the negatives on the same grid object.
            level.TimeSeries.SaveDataSamples(Enumerable.Range(0, 30).Select(h => RunHost.Field(level.TimeSeries.SpatialGrid, levelsFrom.AddHours(h), c => 0.1 * c)), levelsFrom);
            level.GridNodeDepthTimeSeries = new SpatialTimeSeries { Name = "Offshore node depths", SpatialGrid = level.TimeSeries.SpatialGrid };
            level.GridNodeDepthTimeSeries.SaveDataSamples(Enumerable.Range(0, 30).Select(h => RunHost.Field(level.TimeSeries.SpatialGrid, depthsFrom.AddHours(h), c => -0.1 * c)), depthsFrom);
            return level;
        }

        /// <summary>
        /// Returns a new grid on each call, 3 rows by 4 columns at 0.04 spacing, so column indices
        /// run from 0 to 3.
        /// </summary>
        private static RectangularRegularySpacedSpatialGrid Grid() => new()
        {
            Rows = 3, Columns = 4, HorizontalFirstPoint = -9.02, VerticalFirstPoint = 38.58, HorizontalIncrement = 0.04, VerticalIncrement = 0.04
        };

        /// <summary>
        /// Level1's data files sit in the run directory's Level1/data folder, and the relative
        /// FILENAME values ../../InputData point from there back to the run's InputData folder.
        /// </summary>
        private static MohidDataFileSection DataFile(MohidModelExecution run, string name) =>
            new MohidDataFile(Path.Combine(run.RunDirectory, "Level1", "data", name)).Root;
    }
}

// The forcing part of the example (example/Program.cs calls it before the scheduled runs; example/EulerianRuns.cs
// asks it for the user's forcing choice of a run and to print a run's forcing).
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.TimeSeries;
using OndeoSystems.Influx;
using OndeoSystems.Influx.Entities;

using BriraTra.Selnoren.Mohid.Execution;
using BriraTra.Selnoren.Mohid.Hdf;
using BriraTra.Selnoren.Mohid.Project;

namespace BriraTra.Selnoren.Mohid.Example
{
    /// <summary>
    /// Wind and offshore forcing as a user sets them: the model's forcing switches, an hourly wind
    /// velocity series at a station and an offshore water level on a small grid with its node depths,
    /// both covering the scheduled runs; per run, the forcing files written and the sections pointing at them.
    /// </summary>
    internal static class Forcing
    {
        private static readonly string[] Keywords = ["FILE_IN_TIME", "FILENAME", "DATA_COLUMN_X", "DATA_COLUMN_Y", "DEFAULTVALUE"];

        public static void Set(EntityStore store, MohidModelEulerian model, DateTime firstRun)
        {
            Print.Step("5. Forcing inputs");
            model.ForcingOptions.Wind = true;
            model.ForcingOptions.Offshore = true;
            Console.WriteLine("User: turns on the model's wind and offshore forcing");

            var start = firstRun.AddHours(-model.EulerianRunConfiguration.SpinupPeriodHours);
            var wind = new Vector2DTimeSeries { Name = "Wind at the harbour station" };
            wind.SaveDataSamples(Enumerable.Range(0, 48).Select(h => new DataSample<Vector2D>(start.AddHours(h), new Vector2D(Math.Round(4 * Math.Cos(h * Math.PI / 12), 2), Math.Round(2 + Math.Sin(h * Math.PI / 12), 2)))), start);
            store.Add(wind);
            var input = model.Inputs.WindVelocity.Single();
            input.Inputs.Add(new ModelMixedInputTimeSeries(ModelInputDataSamplesTypes.Values, wind));
            input.UseDefaultvalue = true;
            Console.WriteLine($"User: links \"{wind.Name}\" to the wind velocity: {wind.DataSamples.Count()} hourly X/Y samples from {start:yyyy-MM-dd HH:mm}, speed up to {wind.DataSamples.Max(s => Math.Sqrt(s.Value.X * s.Value.X + s.Value.Y * s.Value.Y)):0.##} m/s"
                              + $"; outside them the default value ({input.DefaultValue.X}, {input.DefaultValue.Y}) is used");

            // A 3 x 4 grid of 0.04 degree cells around the root domain; the level rises eastwards and follows a semi-diurnal tide.
            var grid = new RectangularRegularySpacedSpatialGrid { Rows = 3, Columns = 4, HorizontalFirstPoint = -9.02, VerticalFirstPoint = 38.58, HorizontalIncrement = 0.04, VerticalIncrement = 0.04 };
            var level = model.OffshoreInputs.WaterLevel;
            level.TimeSeries = new SpatialTimeSeries { Name = "Offshore water level", SpatialGrid = grid };
            level.GridNodeDepthTimeSeries = new SpatialTimeSeries { Name = "Offshore node depths", SpatialGrid = grid };
            var levels = Enumerable.Range(0, 48).Select(h => (Time: start.AddHours(h), Level: Math.Round(0.8 * Math.Sin(2 * Math.PI * h / 12.42), 3))).ToList();
            level.TimeSeries.SaveDataSamples(levels.Select(l => new DataSample<SpatialField>(l.Time, Field(grid, column => l.Level + 0.01 * column))), start);
            level.GridNodeDepthTimeSeries.SaveDataSamples(levels.Select(l => new DataSample<SpatialField>(l.Time, Field(grid, column => -(l.Level + 0.01 * column)))), start);
            store.Add(level.TimeSeries);
            store.Add(level.GridNodeDepthTimeSeries);
            Console.WriteLine($"User: links \"{level.TimeSeries.Name}\" ({grid.Rows} x {grid.Columns} cells from ({grid.HorizontalFirstPoint}, {grid.VerticalFirstPoint}), {levels.Count} hourly fields, "
                              + $"{levels.Min(l => l.Level)} to {levels.Max(l => l.Level) + 0.03:0.###} m) and its node depths \"{level.GridNodeDepthTimeSeries.Name}\" to the offshore water level");
        }

        /// <summary>The user's forcing choice in a run's options: what the model forces.</summary>
        public static void Choose(MohidRunOptions options)
        {
            options.UserForcingOptions.Wind = true;
            options.UserForcingOptions.Offshore = true;
        }

        /// <summary>The forcing files of the run and the root domain's sections that point at them (those it has).</summary>
        public static void PrintRun(MohidModelExecution run)
        {
            var inputData = Path.Combine(run.RunDirectory, "InputData");
            string data = Path.Combine(run.RunDirectory, "Level1", "data");
            if (!Directory.Exists(inputData) || !Directory.Exists(data))
            {
                return;
            }

            foreach (var file in Directory.GetFiles(inputData, "wind*").Concat(Directory.GetFiles(inputData, "offshore*")).Order(StringComparer.Ordinal))
            {
                Console.WriteLine($"  Forcing file {Path.GetFileName(file)}: " + (file.EndsWith(".dat")
                    ? $"{File.ReadLines(file).SkipWhile(l => l != "<BeginTimeSerie>").Skip(1).TakeWhile(l => l != "<EndTimeSerie>").Count()} rows of seconds, X, Y"
                    : Times(file)));
            }

            Section("Atmosphere_1.dat", f => f.GetSectionUsingNameValueAttribute("wind velocity"), "wind velocity");
            Section("Hydrodynamic_1.dat", f => f, null, "WIND", "DATA_ASSIMILATION", "BRFORCE", "BRWATERLEVEL");
            Section("Assimilation_1.dat", f => f.GetSectionUsingNameValueAttribute("water level")?.GetSection("field"), "water level field");

            void Section(string file, Func<MohidDataFileSection, MohidDataFileSection> find, string name, params string[] keywords)
            {
                var section = File.Exists(Path.Combine(data, file)) ? find(new MohidDataFile(Path.Combine(data, file)).Root) : null;
                if (section != null)
                {
                    Console.WriteLine($"  {file}{(name == null ? string.Empty : $" [{name}]")}: "
                                      + string.Join(", ", section.Attributes.Where(a => (keywords.Length == 0 ? Keywords : keywords).Contains(a.Name)).Select(a => $"{a.Name} : {a.StringValue}")));
                }
            }
        }

        private static string Times(string fileName)
        {
            using var reader = new MohidHdfFactory().CreateModidHdfReader(fileName);
            return $"{reader.Times.Length} times {reader.Times[0]:yyyy-MM-dd HH:mm} to {reader.Times[^1]:yyyy-MM-dd HH:mm}, groups {string.Join(", ", reader.DataSets.Select(d => d.GroupPath).Distinct())}";
        }

        /// <summary>A field holding on every cell the value of its column, rounded to 3 decimals.</summary>
        public static SpatialField Field(SpatialGrid grid, Func<int, double> value)
        {
            var values = new double?[grid.Rows, grid.Columns];
            for (int row = 0; row < grid.Rows; row++)
            {
                for (int column = 0; column < grid.Columns; column++)
                {
                    values[row, column] = Math.Round(value(column), 3);
                }
            }

            return new SpatialField(grid, values);
        }
    }
}

// Plain stand-in of the water-model executable: no physics. Run in the root domain's exe folder, it
// reads Tree.dat, each domain's Nomfich.dat and the files they name, and writes what a run leaves
// behind: the result HDF5 files, the final and restart files, Error_and_Messages_1.log and progress
// lines on the standard output. Every value it writes comes from the files it was given: the fields
// hold their initial values from START to END, but for an offshore water level forced on a domain
// (OffshoreForcing.cs). The initial values come from the initial files on a hot start, else from the
// data files: a cold start is at rest (velocities 0, water level INITIAL_ELEVATION_VALUE or 0), and
// the vertical velocity, which no initial file holds, is 0.
// "--step-delay <ms>" (a compute-node profile's argument) waits that long at each output step, so
// that a run can be caught while running.
using System.Globalization;

using BriraTra.Selnoren.Mohid.Hdf;
using BriraTra.Selnoren.Mohid.Project;

namespace MohidWater
{
    internal static partial class Program
    {
        private const string LogFileName = "Error_and_Messages_1.log";
        private static readonly IHdfFactory Hdf = new MohidHdfFactory();

        private static int Main(string[] args)
        {
            int stepDelay = args.Length == 2 && args[0] == "--step-delay" ? int.Parse(args[1], CultureInfo.InvariantCulture) : 0;
            string rootExeDirectory = Directory.GetCurrentDirectory();
            var log = new List<string> { "Water model stand-in (no physics)" };
            try
            {
                if (IsParticleRun(rootExeDirectory))
                {
                    RunParticles(rootExeDirectory, log);
                    log.Add("SUCCESSFUL : 1");
                    return 0;
                }

                var domains = ReadTree(rootExeDirectory).Select(d => new Domain(d.Name, d.ExeDirectory, rootExeDirectory)).ToList();
                int steps = domains.Sum(d => d.OutputTimes.Length), done = 0;
                foreach (var domain in domains)
                {
                    log.Add(string.Format(CultureInfo.InvariantCulture, "DOMAIN     : {0} ({1} x {2} cells) {3:yyyy-MM-dd HH:mm} to {4:yyyy-MM-dd HH:mm}, {5}",
                                          domain.Name, domain.Grid.Rows, domain.Grid.Columns, domain.Start, domain.End, domain.IsHotStart ? "hot start" : "cold start"));
                    domain.CheckDischarges();
                    domain.WriteHydrodynamic();
                    domain.WriteWaterProperties();
                    Console.WriteLine($"Domain {domain.Name}: results, final and restart files written");
                    foreach (var _ in domain.OutputTimes)
                    {
                        Thread.Sleep(stepDelay);
                        Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "PROGRESS : {0:0.0}", ++done * 100.0 / steps));
                    }
                }

                log.Add("SUCCESSFUL : 1");
                return 0;
            }
            catch (Exception e)
            {
                log.Add("ERROR      : " + e.Message);
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            finally
            {
                File.WriteAllLines(Path.Combine(rootExeDirectory, LogFileName), log);
            }
        }

        /// <summary>
        /// The domains of Tree.dat ("+Level1/exe", "++Level1/Level2/exe"...), whose paths are
        /// relative to the folder holding the root domain's folder.
        /// </summary>
        private static IEnumerable<(string Name, string ExeDirectory)> ReadTree(string rootExeDirectory)
        {
            var paths = File.ReadAllLines(Path.Combine(rootExeDirectory, "Tree.dat"))
                            .Where(l => l.StartsWith('+'))
                            .Select(l => l.Split(':')[0].Trim().TrimStart('+').Replace('\\', '/').Replace("../", string.Empty))
                            .ToList();
            if (paths.Count == 0)
            {
                throw new InvalidDataException("Tree.dat lists no domain.");
            }

            string baseDirectory = rootExeDirectory;
            for (int i = 0; i < paths[0].Split('/', StringSplitOptions.RemoveEmptyEntries).Length; i++)
            {
                baseDirectory = Path.GetDirectoryName(baseDirectory);
            }

            return paths.Select(p => (p.Split('/', StringSplitOptions.RemoveEmptyEntries)[^2], Path.Combine(baseDirectory, p)));
        }

        /// <summary>The second number of a "0 interval" keyword, in seconds.</summary>
        private static TimeSpan ReadInterval(MohidDataFileSection section, string keyword)
        {
            string value = section.GetAttribute(keyword)?.StringValue ?? throw new InvalidDataException($"{keyword} is missing.");
            var seconds = double.Parse(value.Split(' ', StringSplitOptions.RemoveEmptyEntries).Last(), NumberStyles.Float, CultureInfo.InvariantCulture);
            return seconds > 0 ? TimeSpan.FromSeconds(seconds) : throw new InvalidDataException($"{keyword} gives no positive interval.");
        }

        /// <summary>One domain as its Nomfich.dat and the files it names describe it.</summary>
        private sealed class Domain : DomainFiles
        {
            private readonly MohidDataFileSection hydrodynamic;
            private readonly double[,] depths;

            public Domain(string name, string exeDirectory, string rootExeDirectory)
                : base(name, exeDirectory, rootExeDirectory)
            {
                depths = ReadDepths(PathOf("IN_BATIM"));
                hydrodynamic = new MohidDataFile(PathOf("IN_DAD3D")).Root;
                var outputInterval = ReadInterval(hydrodynamic, "OUTPUT_TIME");
                OutputTimes = Enumerable.Range(0, (int)((End - Start).Ticks / outputInterval.Ticks) + 1).Select(i => Start + i * outputInterval).ToArray();
                IsHotStart = hydrodynamic.GetAttributeValue("CONTINUOUS", false);
            }

            public DateTime[] OutputTimes { get; }

            public bool IsHotStart { get; }

            /// <summary>Checks that the discharges' time series files cover the run.</summary>
            public void CheckDischarges()
            {
                if (!Has("DISCHARG"))
                {
                    return;
                }

                foreach (var discharge in new MohidDataFile(PathOf("DISCHARG")).Root.GetSections("discharge"))
                {
                    var files = discharge.Sections.Select(p => p.GetAttribute("FILENAME")).Prepend(discharge.GetAttribute("DATA_BASE_FILE"));
                    foreach (var file in files.Where(f => f != null).Select(f => Resolve(f.StringValue)))
                    {
                        var (first, last) = ReadTimeSeriesPeriod(file);
                        if (first > Start || last < End)
                        {
                            throw new InvalidDataException($"{Name}: the time series {Path.GetFileName(file)} of discharge '{discharge.NameAttributeValue}' covers {first:yyyy-MM-dd HH:mm} to {last:yyyy-MM-dd HH:mm}, not the run.");
                        }
                    }
                }
            }

            /// <summary>
            /// Writes the hydrodynamic results: water level and velocity from the initial file on a
            /// hot start, else the initial elevation (0 without one) and no velocity.
            /// </summary>
            public void WriteHydrodynamic()
            {
                double?[,] waterLevel, velocityU, velocityV;
                if (IsHotStart)
                {
                    using var initial = OpenInitialFile(PathOf("IN_CNDI"));
                    waterLevel = ReadInitialField(initial, "water level");
                    velocityU = ReadInitialField(initial, "velocity U");
                    velocityV = ReadInitialField(initial, "velocity V");
                }
                else
                {
                    double elevation = hydrodynamic.GetAttributeValue("INITIAL_ELEVATION", false) ? hydrodynamic.GetAttributeValue("INITIAL_ELEVATION_VALUE", 0d) : 0;
                    waterLevel = Field(_ => elevation);
                    velocityU = Field(_ => 0);
                    velocityV = Field(_ => 0);
                }

                var results = new Dictionary<string, double?[,]>
                {
                    ["water level"] = waterLevel,
                    ["velocity U"] = velocityU,
                    ["velocity V"] = velocityV,
                    ["velocity W"] = Field(_ => 0),
                    ["velocity modulus"] = Field(c => Math.Sqrt(Math.Pow(velocityU[c.Row, c.Column] ?? 0, 2) + Math.Pow(velocityV[c.Row, c.Column] ?? 0, 2)))
                };

                // A domain forced with an offshore water level takes it at each time, the final state at END.
                var levelAt = Has("ASSIMILA_DAT") && hydrodynamic.GetAttributeValue("BRWATERLEVEL", false)
                    ? ReadOffshoreWaterLevel(PathOf("ASSIMILA_DAT"), Resolve, Grid, waterLevel) : null;
                var levels = OutputTimes.Select(t => levelAt?.Invoke(t) ?? waterLevel).ToArray();
                results["water level"] = levelAt?.Invoke(End) ?? waterLevel;
                using (var writer = CreateWriter(PathOf("OUT_DESF") + "5", OutputTimes, depths))
                {
                    foreach (var result in results)
                    {
                        writer.AppendResult(result.Key, Samples(OutputTimes, i => result.Key == "water level" ? levels[i] : result.Value));
                    }

                    // The surface node of each water column sits at minus the water level (0 - level, so 0 not -0).
                    writer.AppendVerticalNodeDepths(Samples(OutputTimes, i => Field(c => 0 - levels[i][c.Row, c.Column])));
                }

                var state = results.Where(r => r.Key != "velocity W" && r.Key != "velocity modulus");
                WriteFinalFiles("OUT_FIN", "Hydrodynamic", ".fin", ReadInterval(hydrodynamic, "RESTART_FILE_OUTPUT_TIME"), (file, time) => WriteState(file, time, state));
            }

            /// <summary>
            /// Writes each property with OUTPUT_HDF: its field from the initial file when OLD on a
            /// hot start, else its DEFAULTVALUE.
            /// </summary>
            public void WriteWaterProperties()
            {
                if (!Has("DISPQUAL") || !Has("EUL_HDF"))
                {
                    return;
                }

                var data = new MohidDataFile(PathOf("DISPQUAL")).Root;
                var properties = data.GetSections("property").ToList();
                using var initial = properties.Any(p => p.GetAttributeValue("OLD", false)) ? OpenInitialFile(PathOf("EUL_INI") + "5") : null;
                var fields = properties.ToDictionary(p => p.NameAttributeValue,
                                                     p => p.GetAttributeValue("OLD", false)
                                                              ? ReadInitialField(initial, p.NameAttributeValue)
                                                              : Field(_ => p.GetAttribute("DEFAULTVALUE")?.GetDoubleValue() ?? throw new InvalidDataException($"{Name}: property '{p.NameAttributeValue}' has no DEFAULTVALUE.")));

                using (var writer = CreateWriter(PathOf("EUL_HDF") + "5", OutputTimes, depths))
                {
                    foreach (var property in properties.Where(p => p.GetAttributeValue("OUTPUT_HDF", true)))
                    {
                        writer.AppendResult(property.NameAttributeValue, Samples(OutputTimes, _ => fields[property.NameAttributeValue]));
                    }
                }

                WriteFinalFiles("EUL_FIN", "WaterProperties", ".fin5", ReadInterval(data, "RESTART_FILE_OUTPUT_TIME"), (file, time) => WriteState(file, time, fields));
            }

            /// <summary>Writes the state to a final or restart file at its time.</summary>
            private void WriteState(string fileName, DateTime time, IEnumerable<KeyValuePair<string, double?[,]>> fields)
            {
                using var writer = CreateWriter(fileName, [time], depths);
                foreach (var field in fields)
                {
                    writer.AppendResult(field.Key, Samples([time], _ => field.Value));
                }
            }

            /// <summary>Opens an initial (hot start) file, which must hold the state at START.</summary>
            private IMohidHdf5Reader OpenInitialFile(string fileName)
            {
                var reader = Hdf.CreateModidHdfReader(fileName);
                if (reader.Times.Length == 0 || reader.Times[0] != Start)
                {
                    reader.Dispose();
                    throw new InvalidDataException($"{Name}: the initial file {Path.GetFileName(fileName)} does not hold the state at START.");
                }

                return reader;
            }

            private double?[,] ReadInitialField(IMohidHdf5Reader reader, string name)
            {
                var values = reader.GetSpatialDataSamples(name, true).FirstOrDefault()?.Value.Values
                             ?? throw new InvalidDataException($"{Name}: the initial file has no '{name}'.");
                return values.GetLength(0) == Grid.Rows && values.GetLength(1) == Grid.Columns
                    ? values
                    : throw new InvalidDataException($"{Name}: '{name}' of the initial file is not on the domain grid.");
            }

            /// <summary>The depths of the bathymetry's GridData2D block, row by row; null without one.</summary>
            private double[,] ReadDepths(string fileName)
            {
                var lines = File.ReadAllLines(fileName).Select(l => l.Trim()).SkipWhile(l => l != "<BeginGridData2D>").Skip(1).TakeWhile(l => l != "<EndGridData2D>").ToList();
                if (lines.Count != Grid.Rows * Grid.Columns)
                {
                    return null;
                }

                var result = new double[Grid.Rows, Grid.Columns];
                for (int i = 0; i < lines.Count; i++)
                {
                    result[i / Grid.Columns, i % Grid.Columns] = double.Parse(lines[i], NumberStyles.Float, CultureInfo.InvariantCulture);
                }

                return result;
            }

            /// <summary>The first and last times of a time series file.</summary>
            private static (DateTime First, DateTime Last) ReadTimeSeriesPeriod(string fileName)
            {
                var lines = File.ReadAllLines(fileName).Select(l => l.Trim()).ToList();
                var initial = new MohidDataFile(fileName).Root.GetAttribute("SERIE_INITIAL_DATA").GetTimeValue();
                var offsets = lines.SkipWhile(l => l != "<BeginTimeSerie>").Skip(1).TakeWhile(l => l != "<EndTimeSerie>")
                                   .Select(l => double.Parse(l.Split(' ', StringSplitOptions.RemoveEmptyEntries)[0], CultureInfo.InvariantCulture))
                                   .ToList();
                return offsets.Count == 0
                    ? throw new InvalidDataException($"The time series {Path.GetFileName(fileName)} holds no value.")
                    : (initial.AddSeconds(offsets.Min()), initial.AddSeconds(offsets.Max()));
            }
        }
    }
}

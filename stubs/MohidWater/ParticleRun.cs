// Plain stand-in of the water model's particle runs: no physics. A run whose root model file says
// LAGRANGIAN : 1 takes its fields from what the data files impose (an HDF5 file named by FILENAME
// when FILE_IN_TIME is hdf, else DEFAULTVALUE), releases particles at the origins of the particle
// data file and keeps them there (nothing moves them), and writes the particle, litter, imposed
// hydrodynamic and final files. Every value comes from the files it was given.
using System.Globalization;

using BriraTra.Selnoren.Mohid.Hdf;
using BriraTra.Selnoren.Mohid.Project;

namespace MohidWater
{
    internal static partial class Program
    {
        /// <summary>True when the root domain's model file asks for a particle run.</summary>
        private static bool IsParticleRun(string rootExeDirectory)
        {
            var model = new MohidDataFile(Path.Combine(rootExeDirectory, "Nomfich.dat")).Root.GetAttribute("IN_MODEL");
            return model != null && new MohidDataFile(Path.GetFullPath(Path.Combine(rootExeDirectory, model.StringValue))).Root.GetAttributeValue("LAGRANGIAN", false);
        }

        /// <summary>
        /// Runs the particles of the root domain's particle data file over every domain of Tree.dat.
        /// As the run code reads them back, the particle file of a single domain with water
        /// properties is the root's PARTIC_HDF, else "Lagrangian_&lt;domain&gt;.hdf5" beside it (and
        /// the same for litter); the final files are the root domain's.
        /// </summary>
        private static void RunParticles(string rootExeDirectory, List<string> log)
        {
            var domains = ReadTree(rootExeDirectory).Select(d => new ParticleDomain(d.Name, d.ExeDirectory, rootExeDirectory)).ToList();
            var root = domains[0];
            var data = new MohidDataFile(root.PathOf("PARTIC_DATA")).Root;
            var general = data.GetSection("GeneralKeywords") ?? throw new InvalidDataException("The particle data file has no GeneralKeywords block.");
            var origins = ReadOrigins(data, log);
            TimeSpan outputInterval = ReadInterval(general, "OUTPUT_TIME"), restartInterval = ReadInterval(general, "RESTART_FILE_OUTPUT_TIME");
            int withProperties = domains.Count(d => d.Has("DISPQUAL")), withLitter = domains.Count(d => d.Has("LITTER_HDF")), done = 0;
            foreach (var domain in domains)
            {
                var times = Enumerable.Range(0, (int)((domain.End - domain.Start).Ticks / outputInterval.Ticks) + 1).Select(i => domain.Start + i * outputInterval).ToArray();
                log.Add(string.Format(CultureInfo.InvariantCulture, "DOMAIN     : {0} ({1} x {2} cells) {3:yyyy-MM-dd HH:mm} to {4:yyyy-MM-dd HH:mm}, particle run, {5}",
                                      domain.Name, domain.Grid.Rows, domain.Grid.Columns, domain.Start, domain.End, domain == root && root.Has("PARTIC_INI") ? "hot start" : "cold start"));
                var (floating, beached) = domain.CountParticles(origins, times, domain == root, log);
                domain.WriteHydrodynamic(times);
                if (domain.Has("DISPQUAL"))
                {
                    var properties = new MohidDataFile(domain.PathOf("DISPQUAL")).Root.GetSections("property").ToList();
                    var results = properties.Select(p => (p.NameAttributeValue, domain.Imposed(p, p.NameAttributeValue, times))).Prepend(("Number", floating));
                    domain.Write(OutputFile(root, "PARTIC_HDF", "Lagrangian", domain, withProperties), times, results);
                }

                if (domain.Has("LITTER_HDF"))
                {
                    domain.Write(OutputFile(root, "LITTER_HDF", "Litter", domain, withLitter), times, [("Number", beached)]);
                }

                if (domain == root)
                {
                    root.WriteFinalFiles("PARTIC_FIN", "Lagrangian", restartInterval, times, floating);
                    root.WriteFinalFiles("LITTER_FIN", "Litter", restartInterval, times, beached);
                }

                Console.WriteLine($"Domain {domain.Name}: particle, imposed field and final files written");
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "PROGRESS : {0:0.0}", ++done * 100.0 / domains.Count));
            }
        }

        private static string OutputFile(ParticleDomain root, string keyword, string name, ParticleDomain domain, int domains) =>
            domains == 1 ? root.PathOf(keyword) + "5" : Path.Combine(Path.GetDirectoryName(root.PathOf(keyword)), $"{name}_{domain.Name}.hdf5");

        /// <summary>
        /// The origins that are not the default (template) one; a clone takes what it does not say
        /// from the origin it clones. A continuous origin with a flow releases a particle every
        /// DT_EMIT seconds from START, an instantaneous one a single particle at START.
        /// </summary>
        private static List<Origin> ReadOrigins(MohidDataFileSection data, List<string> log)
        {
            var origins = data.Sections.Where(s => s.Name is "Origin" or "Origin_Clone").ToList();
            var result = new List<Origin>();
            foreach (var origin in origins.Where(o => !o.GetAttributeValue("DEFAULT", false)))
            {
                var clone = origin.GetAttribute("CLONE") is { } name ? origins.Single(o => o.GetAttribute("ORIGIN_NAME")?.StringValue == name.StringValue) : null;
                string Value(string keyword) => (origin.GetAttribute(keyword) ?? clone?.GetAttribute(keyword))?.StringValue;
                string originName = Value("ORIGIN_NAME");
                if (Value("FLOW_VARIABLE") == "1")
                {
                    throw new NotSupportedException($"Origin '{originName}': the stand-in releases particles from constant flows only.");
                }

                var position = (Value("POSITION_COORDINATES") ?? throw new InvalidDataException($"Origin '{originName}' has no POSITION_COORDINATES."))
                    .Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(v => double.Parse(v, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
                double flow = double.Parse(Value("FLOW") ?? "0", NumberStyles.Float, CultureInfo.InvariantCulture);
                bool instantaneous = string.Equals(Value("EMISSION_TEMPORAL"), "Instantaneous", StringComparison.OrdinalIgnoreCase);
                var interval = TimeSpan.FromSeconds(instantaneous ? 0 : double.Parse(Value("DT_EMIT") ?? throw new InvalidDataException($"Origin '{originName}' has no DT_EMIT."), NumberStyles.Float, CultureInfo.InvariantCulture));
                result.Add(new Origin(originName, position[0], position[1], flow, interval));
                log.Add(string.Format(CultureInfo.InvariantCulture, "ORIGIN     : {0} at ({1}, {2}), flow {3} m3/s, {4}", originName, position[0], position[1], flow,
                                      flow <= 0 ? "no flow, no particles" : instantaneous ? "one particle at START" : $"a particle every {interval.TotalSeconds} s"));
            }

            return result;
        }

        /// <summary>An origin of the particle data file; a zero interval releases once.</summary>
        private sealed record Origin(string Name, double X, double Y, double Flow, TimeSpan Interval)
        {
            /// <summary>The particles released from START up to the time.</summary>
            public int Released(DateTime start, DateTime time) =>
                Flow <= 0 || time < start ? 0 : Interval == TimeSpan.Zero ? 1 : (int)((time - start).Ticks / Interval.Ticks) + 1;
        }

        /// <summary>One domain of a particle run as its Nomfich.dat and the files it names describe it.</summary>
        private sealed class ParticleDomain(string name, string exeDirectory, string rootExeDirectory)
            : DomainFiles(name, exeDirectory, rootExeDirectory)
        {
            /// <summary>
            /// The particles at each time, per cell: on water cells those of the origins in them,
            /// on land cells as beached particles; for the root domain on a hot start with those of
            /// the initial files.
            /// </summary>
            public (double?[][,] Floating, double?[][,] Beached) CountParticles(List<Origin> origins, DateTime[] times, bool isRoot, List<string> log)
            {
                double?[,] floating = isRoot ? ReadInitial("PARTIC_INI") : null, beached = isRoot ? ReadInitial("LITTER_INI") : null;
                var cells = origins.Select(o => (Origin: o, Cell: CellOf(o.X, o.Y))).Where(o => o.Cell != null).Select(o => (o.Origin, Cell: o.Cell!.Value)).ToList();
                foreach (var (origin, cell) in cells)
                {
                    log.Add($"PARTICLES  : {Name} {origin.Name} in cell ({cell.Row}, {cell.Column}), {origin.Released(Start, End)} released by END");
                }

                double?[,] Count(DateTime time, bool water) => Field(c => IsWater(c) != water ? null
                    : ((water ? floating : beached)?[c.Row, c.Column] ?? 0) + cells.Where(o => o.Cell == c).Sum(o => o.Origin.Released(Start, time)), true);
                return (times.Select(t => Count(t, true)).ToArray(), times.Select(t => Count(t, false)).ToArray());
            }

            /// <summary>The particles per cell at START of an initial file; none without the keyword.</summary>
            private double?[,] ReadInitial(string keyword)
            {
                if (!Has(keyword))
                {
                    return null;
                }

                using var reader = Hdf.CreateModidHdfReader(PathOf(keyword));
                var sample = reader.GetSpatialDataSamples("Number", false).FirstOrDefault();
                return sample != null && sample.Time == Start ? sample.Value.Values
                    : throw new InvalidDataException($"{Name}: the initial file of {keyword} does not hold the particles at START.");
            }

            /// <summary>
            /// Writes the imposed hydrodynamic fields (each block with an HDF_FIELD_NAME) under
            /// OUT_DESF, the surface node of each water column at minus the water level.
            /// </summary>
            public void WriteHydrodynamic(DateTime[] times)
            {
                if (!Has("OUT_DESF") || !Has("IN_DAD3D"))
                {
                    return;
                }

                var blocks = new MohidDataFile(PathOf("IN_DAD3D")).Root.Sections.Where(s => s.GetAttribute("HDF_FIELD_NAME") != null);
                var results = blocks.Select(s => (Name: s.GetAttribute("HDF_FIELD_NAME").StringValue, Fields: Imposed(s, s.GetAttribute("HDF_FIELD_NAME").StringValue, times))).ToList();
                var level = results.FirstOrDefault(r => r.Name == "water level").Fields;
                Write(PathOf("OUT_DESF") + "5", times, results, level?.Select(f => Field(c => -f[c.Row, c.Column])).ToArray());
            }

            /// <summary>
            /// The field a block imposes at each time: from its HDF5 file (FILE_IN_TIME hdf, the
            /// file's times increasing and covering the run, its fields on the domain grid and
            /// interpolated in time), else its DEFAULTVALUE.
            /// </summary>
            public double?[][,] Imposed(MohidDataFileSection block, string fieldName, DateTime[] times)
            {
                if (!string.Equals(block.GetAttribute("FILE_IN_TIME")?.StringValue, "hdf", StringComparison.OrdinalIgnoreCase))
                {
                    double value = block.GetAttribute("DEFAULTVALUE")?.GetDoubleValue() ?? throw new InvalidDataException($"{Name}: '{fieldName}' has neither an HDF5 file nor a DEFAULTVALUE.");
                    return times.Select(t => Field(c => value)).ToArray();
                }

                // The run code's best files have no grid, which the bridge's fields need: their values
                // are read raw, a cell with what the bridge's writers store for no value having none.
                string fileName = Resolve(block.GetAttribute("FILENAME")?.StringValue ?? throw new InvalidDataException($"{Name}: '{fieldName}' has no FILENAME."));
                float noValue = MohidHdfFactory.FillValue;
                using var reader = Hdf.CreateModidHdfReader(fileName);
                var fileTimes = reader.Times;
                var fields = reader.DataSets.Where(d => d.GroupPath == "/Results/" + fieldName).OrderBy(d => d.Name, StringComparer.Ordinal).Select(reader.GetFloat2DValues).ToArray();
                string file = Path.GetFileName(fileName);
                if (fields.Length == 0 || fields.Length != fileTimes.Length)
                {
                    throw new InvalidDataException($"{Name}: {file} has no '{fieldName}' for each of its times.");
                }

                if (fileTimes.Zip(fileTimes.Skip(1)).Any(p => p.Second <= p.First))
                {
                    throw new InvalidDataException($"{Name}: the times of {file} do not increase.");
                }

                if (fileTimes[0] > Start || fileTimes[^1] < End)
                {
                    throw new InvalidDataException($"{Name}: {file} covers {fileTimes[0]:yyyy-MM-dd HH:mm} to {fileTimes[^1]:yyyy-MM-dd HH:mm}, not the run.");
                }

                if (fields[0].GetLength(0) != Grid.Rows || fields[0].GetLength(1) != Grid.Columns)
                {
                    throw new InvalidDataException($"{Name}: '{fieldName}' of {file} is not on the domain grid.");
                }

                return times.Select(time =>
                {
                    int before = Array.FindLastIndex(fileTimes, t => t <= time), after = Math.Min(before + 1, fileTimes.Length - 1);
                    double weight = after == before ? 0 : (time - fileTimes[before]) / (fileTimes[after] - fileTimes[before]);
                    return Field(c =>
                    {
                        float a = fields[before][c.Row, c.Column], b = fields[after][c.Row, c.Column];
                        return a == noValue || b == noValue ? null : a + (b - a) * weight;
                    });
                }).ToArray();
            }

            /// <summary>The final files of the particles at their restart times and at END, with the .fin extension.</summary>
            public void WriteFinalFiles(string keyword, string name, TimeSpan restartInterval, DateTime[] times, double?[][,] fields) =>
                WriteFinalFiles(keyword, name, ".fin", restartInterval, (file, time) =>
                {
                    int index = Array.IndexOf(times, time);
                    Write(file, [time], [("Number", [index >= 0 ? fields[index] : throw new InvalidDataException($"{Name}: the restart time {time:yyyy-MM-dd HH:mm} is not an output time.")])]);
                });

            public void Write(string fileName, DateTime[] times, IEnumerable<(string Name, double?[][,] Fields)> results, double?[][,] verticalNodeDepths = null)
            {
                using var writer = CreateWriter(fileName, times);
                foreach (var (name, fields) in results)
                {
                    writer.AppendResult(name, Samples(times, i => fields[i]));
                }

                if (verticalNodeDepths != null)
                {
                    writer.AppendVerticalNodeDepths(Samples(times, i => verticalNodeDepths[i]));
                }
            }

            /// <summary>The cell holding a point (the grid's axes turned by its angle), none outside the grid.</summary>
            private (int Row, int Column)? CellOf(double x, double y)
            {
                double[] horizontal = Grid.GetHorizontalEdges(), vertical = Grid.GetVerticalEdges();
                double angle = -Grid.AngleDegrees * Math.PI / 180.0, dx = x - horizontal[0], dy = y - vertical[0];
                double u = horizontal[0] + dx * Math.Cos(angle) - dy * Math.Sin(angle), v = vertical[0] + dx * Math.Sin(angle) + dy * Math.Cos(angle);
                int column = Array.FindLastIndex(horizontal, e => e <= u), row = Array.FindLastIndex(vertical, e => e <= v);
                return column >= 0 && column < Grid.Columns && row >= 0 && row < Grid.Rows ? (row, column) : null;
            }
        }
    }
}

// Plain stand-in of the water model's MPI domain-consolidation tool (no MPI here). Run in the root
// domain's exe folder, it merges the per-process result files "MPI_<rank>_<file>.hdf5" that an MPI
// run of the water model leaves in the domains' folders, each group into "<file>.hdf5" beside it.
// Each per-process file is taken to hold the domain grid with values on its own process's cells
// only; the merged file takes each cell's value from the lowest rank that has one. It says what it
// merged: nothing after a single-process run, which leaves no per-process file.
using System.Text.RegularExpressions;

using BriraTra.Selnoren.Mohid.Hdf;

using OndeoSystems.Em2s;
using OndeoSystems.Em2s.TimeSeries;

namespace MohidDDC
{
    internal static class Program
    {
        private static readonly IHdfFactory Hdf = new MohidHdfFactory();
        private static readonly Regex PerProcessFile = new(@"^MPI_(\d+)_(.+\.hdf5)$", RegexOptions.IgnoreCase);

        private static int Main()
        {
            // The root domain's folder holds the nested domains' folders.
            string rootDomain = Path.GetDirectoryName(Directory.GetCurrentDirectory());
            var groups = Directory.GetFiles(rootDomain, "MPI_*", SearchOption.AllDirectories)
                                  .Select(f => (File: f, Match: PerProcessFile.Match(Path.GetFileName(f))))
                                  .Where(f => f.Match.Success)
                                  .OrderBy(f => int.Parse(f.Match.Groups[1].Value))
                                  .GroupBy(f => Path.Combine(Path.GetDirectoryName(f.File), f.Match.Groups[2].Value), f => f.File)
                                  .ToList();
            if (groups.Count == 0)
            {
                Console.WriteLine($"MPI domain consolidation: no per-process result file in {Path.GetFileName(rootDomain)} or its nested domains, nothing merged (a single-process run)");
            }

            foreach (var group in groups)
            {
                Merge(group.Key, group.ToList());
                Console.WriteLine($"MPI domain consolidation: {Path.GetRelativePath(rootDomain, group.Key)} merged from {string.Join(", ", group.Select(Path.GetFileName))}");
            }

            return 0;
        }

        /// <summary>Writes the results and vertical node depths of the per-process files, laid over each other, to the file.</summary>
        private static void Merge(string fileName, List<string> parts)
        {
            var readers = parts.Select(Hdf.CreateModidHdfReader).ToList();
            try
            {
                var names = readers[0].DataSets.Select(d => d.GroupPath).Where(g => g.StartsWith("/Results/", StringComparison.Ordinal)).Distinct().Select(g => g["/Results/".Length..]);
                var results = names.ToDictionary(n => n, n => Overlay(readers.Select(r => r.GetSpatialDataSamples(n, false))));
                var depths = Overlay(readers.Select(r => r.GetVerticalNodeDepths()));
                using var writer = Hdf.CreateModidHdfWriter(fileName);
                writer.AppendGrid((RectangularSpatialGrid)results.Values.Append(depths).First(s => s.Length > 0)[0].Value.Grid);
                writer.AppendTimes(readers[0].Times);
                foreach (var result in results)
                {
                    writer.AppendResult(result.Key, result.Value);
                }

                if (depths.Length > 0)
                {
                    writer.AppendVerticalNodeDepths(depths);
                }
            }
            finally
            {
                readers.ForEach(r => r.Dispose());
            }
        }

        /// <summary>Each sample of the first part, where it has no value taking the value of a later part at the same time and cell.</summary>
        private static DataSample<SpatialField>[] Overlay(IEnumerable<DataSample<SpatialField>[]> parts)
        {
            var list = parts.ToList();
            return list[0].Select((sample, time) =>
            {
                var values = (double?[,])sample.Value.Values.Clone();
                for (int row = 0; row < values.GetLength(0); row++)
                {
                    for (int column = 0; column < values.GetLength(1); column++)
                    {
                        values[row, column] ??= list.Skip(1).Select(p => p[time].Value.Values[row, column]).FirstOrDefault(v => v.HasValue);
                    }
                }

                return new DataSample<SpatialField>(sample.Time, new SpatialField(sample.Value.Grid, values));
            }).ToArray();
        }
    }
}

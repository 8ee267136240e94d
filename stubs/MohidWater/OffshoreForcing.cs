// Part of the plain stand-in of the water-model executable: the offshore water level a domain is forced
// with (BRWATERLEVEL on, and its assimilation file's water level field read from an HDF5 file).
using BriraTra.Selnoren.Mohid.Project;

using OndeoSystems.Em2s;
using OndeoSystems.Em2s.TimeSeries;

namespace MohidWater
{
    internal static partial class Program
    {
        /// <summary>
        /// The water level of the grid's cells at a time from the offshore field the assimilation file
        /// points at: the value of the offshore cell holding each cell's centre, linear in time between
        /// the file's times; the initial level where the offshore grid has none. Null when the water
        /// level field is not read from a file.
        /// </summary>
        private static Func<DateTime, double?[,]> ReadOffshoreWaterLevel(string assimilationFile, Func<string, string> resolve, RectangularSpatialGrid grid, double?[,] initial)
        {
            var field = new MohidDataFile(assimilationFile).Root.GetSectionUsingNameValueAttribute("water level")?.GetSection("field");
            if (field == null || !field.GetAttributeValue("FILE_IN_TIME", "NONE").Equals("hdf", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            string fileName = resolve(field.GetAttribute("FILENAME")?.StringValue ?? throw new InvalidDataException("The water level field of the assimilation file has no FILENAME."));
            DataSample<SpatialField>[] samples;
            using (var reader = Hdf.CreateModidHdfReader(fileName))
            {
                samples = reader.GetSpatialDataSamples("water level", false);
            }

            if (samples.Length == 0)
            {
                throw new InvalidDataException($"The offshore file {Path.GetFileName(fileName)} holds no water level.");
            }

            var offshore = (RectangularSpatialGrid)samples[0].Value.Grid;
            double[] x = offshore.GetHorizontalEdges(), y = offshore.GetVerticalEdges(), gridX = grid.GetHorizontalEdges(), gridY = grid.GetVerticalEdges();
            static int Cell(double[] edges, double value)
            {
                int index = Array.FindLastIndex(edges, e => e <= value);
                return index < edges.Length - 1 ? index : -1;
            }

            return time =>
            {
                int next = Array.FindIndex(samples, s => s.Time >= time);
                var after = samples[next < 0 ? samples.Length - 1 : next];
                var before = next > 0 ? samples[next - 1] : after;
                double fraction = after.Time > before.Time ? (time - before.Time) / (after.Time - before.Time) : 1;
                var level = new double?[grid.Rows, grid.Columns];
                for (int row = 0; row < grid.Rows; row++)
                {
                    for (int column = 0; column < grid.Columns; column++)
                    {
                        int i = Cell(y, (gridY[row] + gridY[row + 1]) / 2), j = Cell(x, (gridX[column] + gridX[column + 1]) / 2);
                        level[row, column] = initial[row, column] is null ? null
                            : i >= 0 && j >= 0 && before.Value.Values[i, j] is double a && after.Value.Values[i, j] is double b ? a + (b - a) * fraction
                            : initial[row, column];
                    }
                }

                return level;
            };
        }
    }
}

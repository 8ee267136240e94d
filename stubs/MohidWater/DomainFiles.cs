// Part of the plain stand-in of the water-model executable: what both kinds of run (Program.cs,
// ParticleRun.cs) read of a domain and write on its grid.
using BriraTra.Selnoren.Mohid.Hdf;
using BriraTra.Selnoren.Mohid.Project;

using OndeoSystems.Em2s;
using OndeoSystems.Em2s.TimeSeries;

namespace MohidWater
{
    internal static partial class Program
    {
        /// <summary>
        /// A domain as its Nomfich.dat describes it: the paths it names, its model file's START and
        /// END and its bathymetry's grid.
        /// </summary>
        private abstract class DomainFiles
        {
            private readonly MohidDataFileSection nomfich;
            private readonly string rootExeDirectory;

            protected DomainFiles(string name, string exeDirectory, string rootExeDirectory)
            {
                Name = name;
                this.rootExeDirectory = rootExeDirectory;
                nomfich = new MohidDataFile(Path.Combine(exeDirectory, "Nomfich.dat")).Root;
                var model = new MohidDataFile(PathOf("IN_MODEL")).Root;
                Start = model.GetAttribute("START").GetTimeValue();
                End = model.GetAttribute("END").GetTimeValue();
                if (End <= Start)
                {
                    throw new InvalidDataException($"{Name}: END is not after START.");
                }

                Grid = MohidBathymetryReader.LoadSpatialGridFromFile(PathOf("IN_BATIM")) as RectangularSpatialGrid
                       ?? throw new NotSupportedException($"{Name}: only rectangular grids are supported.");
            }

            public string Name { get; }

            public DateTime Start { get; }

            public DateTime End { get; }

            public RectangularSpatialGrid Grid { get; }

            public bool Has(string keyword) => nomfich.GetAttribute(keyword) != null;

            /// <summary>A Nomfich.dat path, which is relative to the root domain's exe folder.</summary>
            public string PathOf(string keyword) =>
                Resolve(nomfich.GetAttribute(keyword)?.StringValue ?? throw new InvalidDataException($"{Name}: Nomfich.dat has no {keyword}."));

            protected string Resolve(string relativePath) => Path.GetFullPath(Path.Combine(rootExeDirectory, relativePath));

            protected bool IsWater((int Row, int Column) cell) => Grid.CellsType == null || Grid.CellsType[cell.Row, cell.Column] == SpatialCellType.Active;

            /// <summary>A field of the value on water cells (on every cell with allCells), none elsewhere.</summary>
            protected double?[,] Field(Func<(int Row, int Column), double?> value, bool allCells = false)
            {
                var field = new double?[Grid.Rows, Grid.Columns];
                for (int row = 0; row < Grid.Rows; row++)
                {
                    for (int column = 0; column < Grid.Columns; column++)
                    {
                        field[row, column] = allCells || IsWater((row, column)) ? value((row, column)) : null;
                    }
                }

                return field;
            }

            /// <summary>A sample per time, of the field of the time's index.</summary>
            protected DataSample<SpatialField>[] Samples(DateTime[] times, Func<int, double?[,]> field) =>
                times.Select((t, i) => new DataSample<SpatialField>(t, new SpatialField(Grid, field(i)))).ToArray();

            /// <summary>A writer of the file holding the grid, the depths when given, and the times.</summary>
            protected IMohidHdf5Writer CreateWriter(string fileName, DateTime[] times, double[,] depths = null)
            {
                var writer = Hdf.CreateModidHdfWriter(fileName);
                writer.AppendGrid(Grid);
                if (depths != null)
                {
                    writer.AppendBathymetry(depths);
                }

                writer.AppendTimes(times);
                return writer;
            }

            /// <summary>
            /// Writes the state at each restart time inside the run ("&lt;name&gt;_yyyyMMdd-HHmmss")
            /// and at END ("&lt;name&gt;"), with the extension, in the folder of the final file
            /// keyword, named as the run code looks them up; nothing without the keyword.
            /// </summary>
            protected void WriteFinalFiles(string keyword, string name, string extension, TimeSpan restartInterval, Action<string, DateTime> write)
            {
                if (!Has(keyword))
                {
                    return;
                }

                string directory = Path.GetDirectoryName(PathOf(keyword));
                for (var time = Start + restartInterval; time < End; time += restartInterval)
                {
                    write(Path.Combine(directory, FormattableString.Invariant($"{name}_{time:yyyyMMdd}-{time:HHmmss}{extension}")), time);
                }

                write(Path.Combine(directory, name + extension), End);
            }
        }
    }
}

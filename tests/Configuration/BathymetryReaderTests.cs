/*
 * Checks that MohidBathymetryReader.LoadSpatialGridFromFile picks the right grid type for each
 * kind of bathymetry file. Each case joins the shared header with one way of giving the geometry
 * and writes the result to a scratch file. It reads the file back and checks the grid's size,
 * spacing or cell positions, and which cells are land. A file that gives no geometry must be
 * refused.
 */
using BriraTra.Selnoren.Mohid.Project;
using OndeoSystems.Em2s;
using Xunit;

namespace BriraTra.Selnoren.Mohid.Tests.Configuration
{
    /// <summary>The bathymetry reader the import uses to build each domain's grid: one case per grid kind it supports.</summary>
    public sealed class BathymetryReaderTests : IDisposable
    {
        // 2 rows x 3 columns, cell values row by row; -99 (the fill value) marks land.
        private const string Header = "ILB_IUB : 1 2\nJLB_JUB : 1 3\nCOORD_TIP : 4\nORIGIN : -9.0 38.6\nFILL_VALUE : -99\n";
        /// <summary>
        /// Read row by row this gives row 0 = 5, 4, -99 and row 1 = 3, 2, 1, so [0,0] is Active and
        /// [0,2] is the only NotValid cell.
        /// </summary>
        private const string Cells = "<BeginGridData2D>\n5\n4\n-99\n3\n2\n1\n<EndGridData2D>\n";

        /// <summary>
        /// Each test instance gets its own temporary folder, and Dispose deletes it with all its
        /// contents.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("mohid-bathymetry-").FullName;

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void ReadsARegularGrid()
        {
            var grid = Assert.IsType<RectangularRegularySpacedSpatialGrid>(Read(Header + "GRID_ANGLE : 10\nCONSTANT_SPACING_X : 1\nCONSTANT_SPACING_Y : 1\nDX : 0.5\nDY : 0.25\n" + Cells));

            Assert.Equal((2, 3, -9.0, 38.6, 0.5, 0.25, 10.0), (grid.Rows, grid.Columns, grid.HorizontalFirstPoint, grid.VerticalFirstPoint, grid.HorizontalIncrement, grid.VerticalIncrement, grid.AngleDegrees));
            Assert.Equal((SpatialCellType.Active, SpatialCellType.NotValid), (grid.CellsType[0, 0], grid.CellsType[0, 2]));
        }

        [Fact]
        public void ReadsXxYyEdgesAsIrregularSpacingOrAsARegularGridWhenEven()
        {
            // The increments are the differences between edges: XX 0, 1, 3, 4 gives 1, 2, 1 across
            // three columns, and YY 0, 2, 2.5 gives 2, 0.5 down two rows.
            var irregular = Assert.IsType<RectangularIrregularySpacedSpatialGrid>(Read(Header + "<BeginXX>\n0\n1\n3\n4\n<EndXX>\n<BeginYY>\n0\n2\n2.5\n<EndYY>\n" + Cells));
            Assert.Equal([1.0, 2.0, 1.0], irregular.HorizontalIncrements);
            Assert.Equal([2.0, 0.5], irregular.VerticalIncrements);
            Assert.Equal(SpatialCellType.NotValid, irregular.CellsType[0, 2]);

            // Evenly spaced edges collapse to a single increment per axis, and this file carries
            // no GridData2D block at all.
            var regular = Assert.IsType<RectangularRegularySpacedSpatialGrid>(Read(Header + "<BeginXX>\n0\n1\n2\n3\n<EndXX>\n<BeginYY>\n0\n2\n4\n<EndYY>\n"));
            Assert.Equal((1.0, 2.0), (regular.HorizontalIncrement, regular.VerticalIncrement));
        }

        [Fact]
        public void ReadsCornersXyAsAnIrregularGridOfCellCentres()
        {
            // Twelve corners are the 4 x 3 nodes around 3 x 2 cells: k % 4 is the corner column
            // and k / 4 the corner row, 0.1 apart. Cell [1,2] lies between longitudes -8.8 and
            // -8.7 and latitudes 38.7 and 38.8, so its centre is (38.75, -8.75), rounded to absorb
            // floating-point error.
            string corners = string.Concat(Enumerable.Range(0, 12).Select(k => $"{-9 + 0.1 * (k % 4)} {38.6 + 0.1 * (k / 4)}\n"));
            var grid = Assert.IsType<IrregularSpatialGrid>(Read(Header + "<BeginCornersXY>\n" + corners + "<EndCornersXY>\n" + Cells));

            Assert.Equal((2, 3, 2, 3), (grid.Rows, grid.Columns, grid.Grid.GetLength(0), grid.Grid.GetLength(1)));
            Assert.Equal((38.75, -8.75), (Math.Round(grid.Grid[1, 2].Latitude, 10), Math.Round(grid.Grid[1, 2].Longitude, 10)));
            Assert.Equal(SpatialCellType.NotValid, grid.CellsType[0, 2]);
        }

        [Fact]
        public void RejectsAnUnknownGridKind()
        {
            // With no DX/DY, no XX/YY and no CornersXY block, the reader cannot tell the grid
            // kind.
            var exception = Assert.Throws<NotSupportedException>(() => Read(Header + Cells));
            Assert.Equal(ProjectResources.GridImportUnknowGridType, exception.Message);
        }

        private SpatialGrid Read(string content)
        {
            string fileName = Path.Combine(folder, "Bathymetry.dat");
            File.WriteAllText(fileName, content);
            return MohidBathymetryReader.LoadSpatialGridFromFile(fileName);
        }
    }
}

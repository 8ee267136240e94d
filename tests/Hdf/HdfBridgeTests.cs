/*
 * Checks the HDF5 bridge that the environment loads from configuration. One test writes a grid,
 * bathymetry, times and scalar, vector and vertical-depth results through the factory's writer,
 * then reads each one back through its reader. A second test builds a file laid out like the water
 * model's own output with PureHDF and reads its top layer. A third hides a runtime library file to
 * make loading fail. Every test gets its factory from InitializeEnvironment, which re-runs the
 * static environment setup, so the collection keeps these tests from running in parallel.
 */
using BriraTra.Selnoren.Mohid.Hdf;
using Microsoft.Extensions.Configuration;
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.TimeSeries;
using OndeoSystems.Influx;
using PureHDF;
using Xunit;

namespace BriraTra.Selnoren.Mohid.Tests.Hdf
{
    /// <summary>
    /// Runs apart from the other tests: one of them moves a runtime file away for a moment.
    /// </summary>
    [CollectionDefinition(nameof(HdfBridgeCollection), DisableParallelization = true)]
    public sealed class HdfBridgeCollection
    {
    }

    /// <summary>
    /// The HDF5 bridge loaded by MohidEnvironment: what its writer writes, its reader reads back.
    /// </summary>
    [Collection(nameof(HdfBridgeCollection))]
    public sealed class HdfBridgeTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own temporary folder
        /// and files from one test never meet another's.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("mohid-hdf-").FullName;

        public void Dispose()
        {
            // The recursive delete removes the HDF5 files a test leaves behind. It runs after the
            // using blocks inside the test have closed the reader and the writer.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void WriterWritesWhatReaderReadsBack()
        {
            var factory = InitializeEnvironment();
            Assert.Equal("BriraTra.Selnoren.Mohid.Hdf.MohidHdfFactory", factory.GetType().FullName);

            // 2 rows x 3 columns, the cell at row 0, column 2 is land.
            var grid = new RectangularRegularySpacedSpatialGrid
            {
                Rows = 2, Columns = 3, HorizontalFirstPoint = -1.5, VerticalFirstPoint = 43.25, HorizontalIncrement = 0.5, VerticalIncrement = 0.25,
                CellsType = new CellTypeSpatialData(2, 3)
            };
            // Every cell is set active except row 0, column 2, which is marked NotValid. The
            // masked reads later blank out exactly this cell.
            for (int row = 0; row < 2; row++)
            {
                for (int column = 0; column < 3; column++)
                    grid.CellsType[row, column] = row == 0 && column == 2 ? SpatialCellType.NotValid : SpatialCellType.Active;
            }
            // Two time steps are used, and the second has nonzero minutes and seconds. This lets
            // every field of the six-number time form be checked.
            DateTime[] times = { new DateTime(2024, 3, 1, 0, 0, 0), new DateTime(2024, 3, 1, 1, 30, 15) };
            // Temperature depends on the step index k: cell [0,0] is 12.5 at the first step and
            // 13.5 at the second. Cell [1,1] is null at both steps, so missing values and per-step
            // data are both exercised.
            var scalars = times.Select((t, k) => new DataSample<SpatialField>(t, new SpatialField(grid, new double?[,] { { 12.5 + k, 13, 14 }, { 15, null, -2.25 } }))).ToArray();
            // Cell [0,1] holds a null vector, and cell [1,0] has a Y equal to k, so at the second
            // step it reads back as (0.5, 1).
            var vectors = times.Select((t, k) => new DataSample<SpatialVector2DField>(t, new SpatialVector2DField(grid, new Vector2D?[,] { { new Vector2D(1, -1), null, new Vector2D(2, 2) }, { new Vector2D(0.5, k), new Vector2D(3, 4), new Vector2D(-5, 6) } }))).ToArray();
            // The two steps differ only in cell [1,2], which is 60 then 61. This tells the two
            // written steps apart.
            var depths = times.Select((t, k) => new DataSample<SpatialField>(t, new SpatialField(grid, new double?[,] { { 10, 20, 30 }, { 40, 50, 60 + k } }))).ToArray();

            string fileName = Path.Combine(folder, "Forcing.hdf5");
            // Disposing the writer at the end of this block closes the file before the reader
            // opens it.
            using (var writer = factory.CreateModidHdfWriter(fileName))
            {
                writer.AppendGrid(grid);
                // The grid gets one depth, 7.5. It is later expected as a float in cell [1,2] of
                // the Bathymetry dataset.
                writer.AppendConstantBathymetry(7.5);
                writer.AppendTimes(times);
                writer.AppendResult("temperature", scalars);
                // One vector result is written here, and the expected path list shows it stored as
                // two scalar groups, with " X" and " Y" added to its name.
                writer.AppendResult("wind velocity", vectors);
                writer.AppendVerticalNodeDepths(depths);
            }

            using var reader = factory.CreateModidHdfReader(fileName);
            Assert.Equal(times, reader.Times);
            // The paths are sorted with an ordinal comparison, so the order in which the writer
            // creates datasets does not matter. Numbered names use five digits and start at 1.
            Assert.Equal(new[]
            {
                "/Grid/Bathymetry", "/Grid/ConnectionX", "/Grid/ConnectionY", "/Grid/VerticalZ/Vertical_00001", "/Grid/VerticalZ/Vertical_00002", "/Grid/WaterPoints2D",
                "/Results/temperature/temperature_00001", "/Results/temperature/temperature_00002",
                "/Results/wind velocity X/wind velocity X_00001", "/Results/wind velocity X/wind velocity X_00002",
                "/Results/wind velocity Y/wind velocity Y_00001", "/Results/wind velocity Y/wind velocity Y_00002",
                "/Time/Time_00001", "/Time/Time_00002"
            }, reader.DataSets.Select(d => d.FullPath).OrderBy(p => p, StringComparer.Ordinal));
            var connectionX = reader.DataSets.Single(d => d.Name == "ConnectionX");
            // ConnectionX holds the cell corners, so 2 rows give 3 corner rows and 3 columns give
            // 4 corner columns.
            Assert.Equal((2, 3, 4), (connectionX.DimensionsCount, connectionX.Dimension0Size, connectionX.Dimension1Size));
            var cornersX = reader.GetFloat2DValues(connectionX);
            // Corner row 2 starts at the first horizontal point, -1.5, and adds the 0.5 increment
            // for each column, giving -1.5, -1, -0.5 and 0.
            Assert.Equal(new[] { -1.5f, -1f, -0.5f, 0f }, Enumerable.Range(0, 4).Select(j => cornersX[2, j]));
            Assert.Equal(7.5f, reader.GetFloat2DValues(reader.DataSets.Single(d => d.Name == "Bathymetry"))[1, 2]);
            // A time step is stored as six floats: year, month, day, hour, minute and second.
            Assert.Equal(new[] { 2024f, 3, 1, 1, 30, 15 }, reader.GetFloat1DValues(reader.DataSets.Single(d => d.Name == "Time_00002")));

            // Masked: the land cell has no value; unmasked: it keeps its value.
            var masked = reader.GetSpatialDataSamples("temperature", true);
            Assert.Equal(times, masked.Select(s => s.Time));
            // At the second step the land cell [0,2] reads null although 14 was written, and cell
            // [0,0] shows the k = 1 value of 13.5.
            Assert.Equal(new double?[,] { { 13.5, 13, null }, { 15, null, -2.25 } }, masked[1].Value.Values);
            // At the first step the land cell keeps 14, and cell [0,0] holds 12.5.
            Assert.Equal(new double?[,] { { 12.5, 13, 14 }, { 15, null, -2.25 } }, reader.GetSpatialDataSamples("temperature", false)[0].Value.Values);

            // The regular grid that was written reads back as the irregular grid type. Its
            // increments come back as arrays and its angle is 0.
            var readGrid = Assert.IsType<RectangularIrregularySpacedSpatialGrid>(masked[0].Value.Grid);
            Assert.Equal((2, 3, -1.5, 43.25, 0.0), (readGrid.Rows, readGrid.Columns, readGrid.HorizontalFirstPoint, readGrid.VerticalFirstPoint, readGrid.AngleDegrees));
            // There are three horizontal increments for the 3 columns and two vertical ones for
            // the 2 rows, each equal to the uniform step that was written.
            Assert.Equal(new[] { 0.5, 0.5, 0.5 }, readGrid.HorizontalIncrements);
            Assert.Equal(new[] { 0.25, 0.25 }, readGrid.VerticalIncrements);
            Assert.Equal((SpatialCellType.NotValid, SpatialCellType.Active), (readGrid.CellsType[0, 2], readGrid.CellsType[1, 1]));

            // Vectors are read back by naming the X and Y result groups separately.
            var readVectors = reader.GetVectorDataSamples("wind velocity X", "wind velocity Y");
            Assert.Equal(times, readVectors.Select(s => s.Time));
            // At the second step, [0,1] was written as null and [0,2] is on land, so both read
            // null. Cell [1,0] carries k = 1 as its Y.
            Assert.Equal(new Vector2D?[,] { { new Vector2D(1, -1), null, null }, { new Vector2D(0.5, 1), new Vector2D(3, 4), new Vector2D(-5, 6) } }, readVectors[1].Value.Values);

            var readDepths = reader.GetVerticalNodeDepths();
            Assert.Equal(times, readDepths.Select(s => s.Time));
            // Depths are not masked: the land cell [0,2] still reads 30, and the second step ends
            // with 61.
            Assert.Equal(new double?[,] { { 10, 20, 30 }, { 40, 50, 61 } }, readDepths[1].Value.Values);
        }

        [Fact]
        public void ReaderTakesTopLayerOfModelResults()
        {
            // As the water model writes its results: 3D water points and velocities, 2 layers of
            // 1 row x 2 columns, the surface last.
            string fileName = Path.Combine(folder, "Hydrodynamic.hdf5");
            // PureHDF writes this file directly rather than the bridge's writer. The reader
            // therefore meets a layout unlike the first test's, with WaterPoints3D in place of
            // WaterPoints2D and a three-dimensional result.
            new H5File
            {
                ["Time"] = new H5Group { ["Time_00001"] = new double[] { 2024, 3, 1, 6, 0, 0 } },
                ["Grid"] = new H5Group
                {
                    ["ConnectionX"] = new double[,] { { 0, 1, 2 }, { 0, 1, 2 } },
                    ["ConnectionY"] = new double[,] { { 5, 5, 5 }, { 6, 6, 6 } },
                    ["WaterPoints3D"] = new int[,,] { { { 1, 1 } }, { { 1, 0 } } }
                },
                ["Results"] = new H5Group { ["velocity U"] = new H5Group { ["velocity U_00001"] = new float[,,] { { { 0.25f, 0.5f } }, { { 1.5f, 2f } } } } }
            }.Write(fileName);

            using var reader = InitializeEnvironment().CreateModidHdfReader(fileName);
            var waterPoints = reader.DataSets.Single(d => d.Name == "WaterPoints3D");
            // The dimensions are layer, row and column: 2 layers of 1 row by 2 columns.
            Assert.Equal((3, 2, 1, 2), (waterPoints.DimensionsCount, waterPoints.Dimension0Size, waterPoints.Dimension1Size, waterPoints.Dimension2Size));
            Assert.Equal(new int[,,] { { { 1, 1 } }, { { 1, 0 } } }, reader.GetInt3DValues(waterPoints));
            Assert.Equal(new float[,,] { { { 0.25f, 0.5f } }, { { 1.5f, 2f } } }, reader.GetFloat3DValues(reader.DataSets.Single(d => d.Name == "velocity U_00001")));

            var sample = Assert.Single(reader.GetSpatialDataSamples("velocity U", true));
            Assert.Equal(new DateTime(2024, 3, 1, 6, 0, 0), sample.Time);
            // Only the last layer, the surface, is kept, giving 1.5 for the first column. The
            // second column reads null because its surface water point is 0, even though its
            // bottom point is 1.
            Assert.Equal(new double?[,] { { 1.5, null } }, sample.Value.Values);
            // The 2D grid takes its row and column counts from the second and third dimensions.
            Assert.Equal((1, 2), (sample.Value.Grid.Rows, sample.Value.Grid.Columns));
        }

        [Fact]
        public void MissingRuntimeFileThrows()
        {
            // The file is looked up beside the executing assembly. Moving it hides it without
            // losing it.
            string runtimeFile = Path.Combine(InfluxEnvironment.ExecutingDirectory, "zlib.dll");
            File.Move(runtimeFile, runtimeFile + ".moved");
            try
            {
                // The exception is expected to carry only the missing file's name as its message.
                var exception = Assert.Throws<FileNotFoundException>(() => InitializeEnvironment());
                Assert.Equal("zlib.dll", exception.Message);
            }
            finally
            {
                // The finally block puts the file back even when an assertion fails. Otherwise
                // every later environment setup, in this test class or any other, would throw in
                // the same way.
                File.Move(runtimeFile + ".moved", runtimeFile);
            }
        }

        /// <summary>
        /// Re-initialises the static environment with the same two in-memory keys that TestHost
        /// uses, then returns the factory that this setup left on the environment.
        /// </summary>
        private static IHdfFactory InitializeEnvironment()
        {
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["Mohid:HdfBridge"] = "BriraTra.Selnoren.Mohid.Hdf5.dll",
                ["Mohid:MpiDomainConsolidationExecutable"] = "MohidDDC"
            }).Build();
            MohidEnvironment.InitializeEnvironment(configuration);
            return MohidEnvironment.HdfFactory;
        }
    }
}

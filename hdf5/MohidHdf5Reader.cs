/*
 * Opens a water-model HDF5 file for reading and turns its contents into platform types: timestamps
 * from the numbered time datasets, typed arrays for any dataset, and scalar or vector fields for
 * each time step. Every read goes through ReadValues, which flattens an int32, float32 or float64
 * dataset to doubles; ReadArray and ReadSurface then reshape that flat buffer. Result fields are
 * matched to times by the number in each dataset name, so the time group and the result groups
 * must be numbered alike from 1. The grid is read once from the corner coordinates and shared by
 * every field returned. The file stays open until Dispose.
 */
using System.Collections.ObjectModel;
using System.Globalization;

using OndeoSystems.Em2s;
using OndeoSystems.Em2s.TimeSeries;

using PureHDF;
using PureHDF.VOL.Native;

namespace BriraTra.Selnoren.Mohid.Hdf
{
    /// <summary>
    /// Reads a file in the water model's HDF5 layout (see <see cref="MohidHdfFactory"/>). The file
    /// stays open until Dispose.
    /// </summary>
    internal sealed class MohidHdf5Reader : IMohidHdf5Reader
    {
        #region Fields
        // --------------------------------------------------------------------
        // Fields
        // --------------------------------------------------------------------
        private readonly NativeFile file;
        /// <summary>
        /// Built by the Grid property on first use and then reused, so the corner coordinates are
        /// read only once.
        /// </summary>
        private RectangularIrregularySpacedSpatialGrid grid;
        #endregion

        #region Constructors
        // --------------------------------------------------------------------
        // Constructor
        // --------------------------------------------------------------------
        public MohidHdf5Reader(string fileName)
        {
            file = H5File.OpenRead(fileName);
        }
        #endregion

        #region Properties
        // --------------------------------------------------------------------
        // Properties
        // --------------------------------------------------------------------
        public DateTime[] Times
        {
            get
            {
                // Each time dataset holds six numbers, read in dataset-number order. The property
                // rereads the file on every access, which is why ReadFields copies it to a local
                // once.
                return GetNumberedDatasets(MohidHdfFactory.TimeGroup).Select(d => ToDateTime(ReadValues(d.Path, out _))).ToArray();
            }
        }

        public HdfDataSetInfo[] DataSets
        {
            get
            {
                var dataSets = new List<HdfDataSetInfo>();
                // The walk starts at the root with an empty path, so group paths come out as
                // "/Group/Sub".
                AddDataSets(file, string.Empty, dataSets);
                return dataSets.ToArray();
            }
        }

        /// <summary>
        /// The grid built from the corner coordinates, with the cell types from the water points.
        /// </summary>
        private RectangularIrregularySpacedSpatialGrid Grid
        {
            get { return grid ??= ReadGrid(); }
        }
        #endregion

        #region Methods
        // --------------------------------------------------------------------
        // Methods
        // --------------------------------------------------------------------
        public float[] GetFloat1DValues(HdfDataSetInfo dataSet)
        {
            // The rank passed here must equal the dataset's own rank, otherwise ReadArray throws;
            // int32 and float64 storage are converted to float.
            return (float[])ReadArray(dataSet, 1, v => (float)v);
        }

        public float[,] GetFloat2DValues(HdfDataSetInfo dataSet)
        {
            return (float[,])ReadArray(dataSet, 2, v => (float)v);
        }

        public float[,,] GetFloat3DValues(HdfDataSetInfo dataSet)
        {
            return (float[,,])ReadArray(dataSet, 3, v => (float)v);
        }

        public int[,,] GetInt3DValues(HdfDataSetInfo dataSet)
        {
            // The int cast truncates toward zero, so a floating-point value of 2.7 becomes 2.
            return (int[,,])ReadArray(dataSet, 3, v => (int)v);
        }

        /// <summary>
        /// One sample per dataset of /Results/&lt;variableName&gt;; 3D results give their top
        /// layer. Cells holding the fill value, and with the validity mask land cells, have no
        /// value.
        /// </summary>
        public DataSample<SpatialField>[] GetSpatialDataSamples(string variableName, bool useValidityMask)
        {
            return ReadFields(MohidHdfFactory.ResultsGroup + "/" + variableName, useValidityMask ? ReadWaterPoints() : null);
        }

        /// <summary>
        /// One sample per dataset of /Grid/VerticalZ, the top layer of each.
        /// </summary>
        public DataSample<SpatialField>[] GetVerticalNodeDepths()
        {
            return ReadFields(MohidHdfFactory.VerticalZGroup, null);
        }

        /// <summary>
        /// Pairs the two components, masked by the water points; a cell has a vector only when
        /// both components have a value.
        /// </summary>
        public DataSample<SpatialVector2DField>[] GetVectorDataSamples(string variableX, string variableY)
        {
            // Both components are read with the water-point mask. Zip pairs them by position, so
            // the shorter series sets the count, and the X sample supplies each pair's time and
            // grid.
            var samplesY = GetSpatialDataSamples(variableY, true);
            return GetSpatialDataSamples(variableX, true).Zip(samplesY, (x, y) =>
            {
                var values = new Vector2D?[x.Value.Values.GetLength(0), x.Value.Values.GetLength(1)];
                for (int row = 0; row < values.GetLength(0); row++)
                {
                    for (int column = 0; column < values.GetLength(1); column++)
                    {
                        // A cell with x 0.3 and no y value gets no vector, so a cell that is empty
                        // in either component stays empty.
                        double? valueX = x.Value.Values[row, column], valueY = y.Value.Values[row, column];
                        values[row, column] = valueX.HasValue && valueY.HasValue ? new Vector2D(valueX.Value, valueY.Value) : null;
                    }
                }
                return new DataSample<SpatialVector2DField>(x.Time, new SpatialVector2DField(x.Value.Grid, values));
            }).ToArray();
        }

        public void Dispose()
        {
            file.Dispose();
        }

        private static void AddDataSets(IH5Group group, string groupPath, List<HdfDataSetInfo> dataSets)
        {
            foreach (var child in group.Children())
            {
                if (child is IH5Group childGroup)
                {
                    AddDataSets(childGroup, groupPath + "/" + child.Name, dataSets);
                }
                else if (child is IH5Dataset dataset)
                {
                    // The sizes are padded with three zeros so that sizes[0] to sizes[2] always
                    // exist; a 10 by 20 dataset gives 10, 20, 0.
                    var sizes = dataset.Space.Dimensions.Select(d => (int)d).Concat(new int[3]).ToArray();
                    dataSets.Add(new HdfDataSetInfo(child.Name, groupPath, string.Empty, dataset.Space.Rank, sizes[0], sizes[1], sizes[2]));
                }
            }
        }

        private static DateTime ToDateTime(double[] values)
        {
            // The sixth value holds the seconds together with their fraction: 12.5 adds
            // 125,000,000 ticks, rounded to the nearest tick.
            return new DateTime((int)values[0], (int)values[1], (int)values[2], (int)values[3], (int)values[4], 0)
                .AddTicks((long)Math.Round(values[5] * TimeSpan.TicksPerSecond));
        }

        /// <summary>
        /// The datasets "&lt;name&gt;_&lt;number&gt;" of a group ordered by number; none when the
        /// group is missing.
        /// </summary>
        private IEnumerable<(int Number, string Path)> GetNumberedDatasets(string groupPath)
        {
            // A missing group yields an empty sequence rather than an error, so a file without
            // that group gives no samples.
            if (!file.LinkExists(groupPath))
            {
                return [];
            }

            // The number is the text after the last underscore, so "name_00012" gives 12; a name
            // without an underscore is parsed whole.
            return file.Group(groupPath).Children().OfType<IH5Dataset>()
                .Select(d => (Number: int.Parse(d.Name[(d.Name.LastIndexOf('_') + 1)..], CultureInfo.InvariantCulture), Path: groupPath + "/" + d.Name))
                .OrderBy(d => d.Number);
        }

        /// <summary>
        /// All values of a float64, float32 or int32 dataset as float64, in storage order.
        /// </summary>
        private double[] ReadValues(string path, out int[] lengths)
        {
            var dataset = file.Dataset(path);
            lengths = dataset.Space.Dimensions.Select(d => (int)d).ToArray();
            // Fixed-point datasets are read as int32. Any other class is read as floating point
            // and told apart by byte size: 8 means float64, and any other size is read as float32.
            if (dataset.Type.Class == H5DataTypeClass.FixedPoint)
            {
                return Array.ConvertAll(dataset.Read<int[]>(), v => (double)v);
            }

            return dataset.Type.Size == 8 ? dataset.Read<double[]>() : Array.ConvertAll(dataset.Read<float[]>(), v => (double)v);
        }

        private Array ReadArray<T>(HdfDataSetInfo dataSet, int rank, Converter<double, T> convert) where T : struct
        {
            // Values are read and converted before the rank check, so a dataset of the wrong rank
            // is read in full before the exception.
            var values = Array.ConvertAll(ReadValues(dataSet.FullPath, out var lengths), convert);
            if (lengths.Length != rank)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "{0} has {1} dimensions, not {2}.", dataSet.FullPath, lengths.Length, rank));
            }

            // The flat buffer is in row-major storage order, the same order a .NET
            // multidimensional array uses, so a byte copy fills the new array directly.
            var array = Array.CreateInstance(typeof(T), lengths);
            Buffer.BlockCopy(values, 0, array, 0, Buffer.ByteLength(values));
            return array;
        }

        /// <summary>
        /// A 2D dataset, or the last (top) layer of a 3D one, as [row, column].
        /// </summary>
        private double[,] ReadSurface(string path)
        {
            var values = ReadValues(path, out var lengths);
            // The last two dimensions are the horizontal ones; a leading dimension in a 3D dataset
            // counts layers.
            int rows = lengths[^2], columns = lengths[^1];
            var surface = new double[rows, columns];
            // The top layer is the last rows × columns values. For a 5 by 4 by 3 dataset the copy
            // skips 48 values and takes 12; for a 2D dataset it starts at 0.
            Buffer.BlockCopy(values, (values.Length - rows * columns) * sizeof(double), surface, 0, rows * columns * sizeof(double));
            return surface;
        }

        /// <summary>
        /// WaterPoints3D (top layer) or WaterPoints2D; null when the file has neither.
        /// </summary>
        private double[,] ReadWaterPoints()
        {
            // When a file has both, the 3D water points take precedence over the 2D ones.
            if (file.LinkExists(MohidHdfFactory.WaterPoints3D))
            {
                return ReadSurface(MohidHdfFactory.WaterPoints3D);
            }

            return file.LinkExists(MohidHdfFactory.WaterPoints2D) ? ReadSurface(MohidHdfFactory.WaterPoints2D) : null;
        }

        private DataSample<SpatialField>[] ReadFields(string groupPath, double[,] waterPoints)
        {
            var times = Times;
            return GetNumberedDatasets(groupPath).Select(d =>
            {
                var surface = ReadSurface(d.Path);
                var values = new double?[surface.GetLength(0), surface.GetLength(1)];
                for (int row = 0; row < values.GetLength(0); row++)
                {
                    for (int column = 0; column < values.GetLength(1); column++)
                    {
                        // A cell keeps its value only if it is water (or no mask is given) and
                        // differs from the fill value; a land cell holding 12.0 and a water cell
                        // holding the fill value both become null.
                        bool valid = (waterPoints == null || waterPoints[row, column] != 0) && surface[row, column] != MohidHdfFactory.FillValue;
                        values[row, column] = valid ? surface[row, column] : null;
                    }
                }
                // Dataset numbers start at 1, so number n takes the time at index n - 1.
                return new DataSample<SpatialField>(times[d.Number - 1], new SpatialField(Grid, values));
            }).ToArray();
        }

        private RectangularIrregularySpacedSpatialGrid ReadGrid()
        {
            // The corner arrays have one more row and column than the cells, hence the minus one.
            // They are flat in row-major order, so corner (i, j) is at index i × (columns + 1) +
            // j.
            var x = ReadValues(MohidHdfFactory.ConnectionX, out var lengths);
            var y = ReadValues(MohidHdfFactory.ConnectionY, out _);
            int rows = lengths[0] - 1, columns = lengths[1] - 1;
            // Spacing is the straight-line distance between two corners, so it holds for a rotated
            // grid as well.
            Func<int, int, double> distance = (a, b) => double.Hypot(x[b] - x[a], y[b] - y[a]);

            // The angle is taken from the first edge of the first row. Column increments run along
            // the first row, from corner j to j + 1, and row increments run down the first column;
            // with 3 columns, the second row starts at index 4.
            var result = new RectangularIrregularySpacedSpatialGrid
            {
                Rows = rows,
                Columns = columns,
                HorizontalFirstPoint = x[0],
                VerticalFirstPoint = y[0],
                AngleDegrees = Math.Atan2(y[1] - y[0], x[1] - x[0]) * 180.0 / Math.PI,
                HorizontalIncrements = new Collection<double>(Enumerable.Range(0, columns).Select(j => distance(j, j + 1)).ToList()),
                VerticalIncrements = new Collection<double>(Enumerable.Range(0, rows).Select(i => distance(i * (columns + 1), (i + 1) * (columns + 1))).ToList())
            };

            // Without water points, CellsType is not set on the grid.
            var waterPoints = ReadWaterPoints();
            if (waterPoints != null)
            {
                result.CellsType = new CellTypeSpatialData(rows, columns);
                for (int row = 0; row < rows; row++)
                {
                    for (int column = 0; column < columns; column++)
                    {
                        // Any non-zero water point makes the cell active; zero marks it not valid.
                        result.CellsType[row, column] = waterPoints[row, column] != 0 ? SpatialCellType.Active : SpatialCellType.NotValid;
                    }
                }
            }
            return result;
        }
        #endregion
    }
}

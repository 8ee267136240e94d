/*
 * Builds a water-model HDF5 file in memory. An existing file's datasets are loaded into a
 * dictionary keyed by full path, each Append call adds or replaces entries, and Dispose writes the
 * whole dictionary as a new file, creating the groups along each path. Timed data go into numbered
 * datasets, and SetNumbered first removes a group's old datasets, so a new series replaces the
 * previous one instead of merging with it. The grid must be appended before a constant bathymetry,
 * because that call takes its size from the grid. Missing sample values are written as
 * NullReplaceValue, which starts as the factory's fill value.
 */
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.TimeSeries;

using PureHDF;

namespace BriraTra.Selnoren.Mohid.Hdf
{
    /// <summary>
    /// Writes a file in the water model's HDF5 layout (see <see cref="MohidHdfFactory"/>). The
    /// datasets of an existing file are kept; what is appended is collected in memory and the
    /// whole file is written on Dispose.
    /// </summary>
    internal sealed class MohidHdf5Writer : IMohidHdf5Writer
    {
        #region Fields
        // --------------------------------------------------------------------
        // Fields
        // --------------------------------------------------------------------
        private readonly string fileName;
        /// <summary>
        /// Ordinal ordering of the full paths gives a stable write order, and "_00002" sorts after
        /// "_00001".
        /// </summary>
        private readonly SortedDictionary<string, object> datasets = new(StringComparer.Ordinal);
        /// <summary>
        /// -1 means no grid has been appended yet; AppendConstantBathymetry checks it.
        /// </summary>
        private int rows = -1;
        private int columns = -1;
        /// <summary>
        /// Makes Dispose write the file at most once.
        /// </summary>
        private bool disposed;
        #endregion

        #region Constructors
        // --------------------------------------------------------------------
        // Constructor
        // --------------------------------------------------------------------
        public MohidHdf5Writer(string fileName)
        {
            this.fileName = fileName;
            NullReplaceValue = MohidHdfFactory.FillValue;
            if (File.Exists(fileName))
            {
                // The existing file is only read here and then closed; Dispose overwrites it as a
                // whole.
                using var file = H5File.OpenRead(fileName);
                Load(file, string.Empty);
            }
        }
        #endregion

        #region Properties
        // --------------------------------------------------------------------
        // Properties
        // --------------------------------------------------------------------
        /// <summary>
        /// The value written where a sample has no value.
        /// </summary>
        public float NullReplaceValue { get; set; }
        #endregion

        #region Methods
        // --------------------------------------------------------------------
        // Methods
        // --------------------------------------------------------------------
        public void AppendTimes(DateTime[] times)
        {
            // Each time becomes six doubles, and the seconds keep their fraction: 12 seconds plus
            // 5,000,000 ticks is stored as 12.5, the form the reader converts back.
            SetNumbered(MohidHdfFactory.TimeGroup, MohidHdfFactory.TimeName, times.Select(t => new double[]
            {
                t.Year, t.Month, t.Day, t.Hour, t.Minute, t.Second + (double)(t.Ticks % TimeSpan.TicksPerSecond) / TimeSpan.TicksPerSecond
            }));
        }

        /// <summary>
        /// Writes the corner coordinates (rotated by the grid angle around the first point) and the
        /// water points (from the cell types, all water when there are none).
        /// </summary>
        public void AppendGrid(RectangularSpatialGrid grid)
        {
            // The grid's size is kept for AppendConstantBathymetry.
            rows = grid.Rows;
            columns = grid.Columns;
            var horizontal = grid.GetHorizontalEdges();
            var vertical = grid.GetVerticalEdges();
            double angle = grid.AngleDegrees * Math.PI / 180.0, cos = Math.Cos(angle), sin = Math.Sin(angle);

            var x = new double[rows + 1, columns + 1];
            var y = new double[rows + 1, columns + 1];
            for (int row = 0; row <= rows; row++)
            {
                for (int column = 0; column <= columns; column++)
                {
                    // Offsets are measured from the first edges, which are the pivot of the
                    // rotation.
                    double dx = horizontal[column] - horizontal[0], dy = vertical[row] - vertical[0];
                    // With no rotation the edges are used as they are. Otherwise each offset is
                    // rotated: at 90 degrees, dx 10 and dy 0 leave x at the first edge and move y
                    // up by 10.
                    x[row, column] = sin == 0 ? horizontal[column] : horizontal[0] + dx * cos - dy * sin;
                    y[row, column] = sin == 0 ? vertical[row] : vertical[0] + dx * sin + dy * cos;
                }
            }

            var waterPoints = new int[rows, columns];
            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    // With no cell types every cell is water (1); otherwise only active cells are
                    // water.
                    waterPoints[row, column] = grid.CellsType == null || grid.CellsType[row, column] == SpatialCellType.Active ? 1 : 0;
                }
            }

            // These entries replace any loaded from an existing file under the same paths.
            datasets[MohidHdfFactory.ConnectionX] = x;
            datasets[MohidHdfFactory.ConnectionY] = y;
            datasets[MohidHdfFactory.WaterPoints2D] = waterPoints;
        }

        public void AppendConstantBathymetry(double constantValue)
        {
            // Only the constant case needs the grid; AppendBathymetry takes its size from the
            // array it is given.
            if (rows < 0)
            {
                throw new InvalidOperationException("The grid must be appended before the bathymetry.");
            }

            var bathymetry = new double[rows, columns];
            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    bathymetry[row, column] = constantValue;
                }
            }
            AppendBathymetry(bathymetry);
        }

        public void AppendBathymetry(double[,] bathymetry)
        {
            var values = new float[bathymetry.GetLength(0), bathymetry.GetLength(1)];
            for (int row = 0; row < values.GetLength(0); row++)
            {
                for (int column = 0; column < values.GetLength(1); column++)
                {
                    // Bathymetry is narrowed to float32 when it is stored.
                    values[row, column] = (float)bathymetry[row, column];
                }
            }
            datasets[MohidHdfFactory.Bathymetry] = values;
        }

        public void AppendResult(string dataSetName, DataSample<SpatialField>[] dataSamples)
        {
            // Samples are numbered in array order, so times must be appended in the same order for
            // the reader to match each field to its time.
            SetNumbered(MohidHdfFactory.ResultsGroup + "/" + dataSetName, dataSetName, dataSamples.Select(s => ToFloats(s.Value.Values, v => v)));
        }

        /// <summary>
        /// Writes the components as the results "&lt;dataSetName&gt; X" and "&lt;dataSetName&gt; Y".
        /// </summary>
        public void AppendResult(string dataSetName, DataSample<SpatialVector2DField>[] dataSamples)
        {
            // The two components go to separate numbered groups, and a cell without a vector gets
            // NullReplaceValue in both.
            AppendComponent(dataSetName + " X", dataSamples, v => v.X);
            AppendComponent(dataSetName + " Y", dataSamples, v => v.Y);
        }

        public void AppendVerticalNodeDepths(DataSample<SpatialField>[] dataSamples)
        {
            SetNumbered(MohidHdfFactory.VerticalZGroup, MohidHdfFactory.VerticalZName, dataSamples.Select(s => ToFloats(s.Value.Values, v => v)));
        }

        /// <summary>
        /// Writes the whole file.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            disposed = true;

            // A new file object is filled from the dictionary only, so anything not in the
            // dictionary is absent from the file written.
            var file = new H5File();
            foreach (var dataset in datasets)
            {
                H5Group group = file;
                // A key such as "/Results/A/A_00001" splits into its group names and the dataset
                // name; each group is reused if an earlier key created it, otherwise it is added.
                var names = dataset.Key.Split('/', StringSplitOptions.RemoveEmptyEntries);
                foreach (var name in names[..^1])
                {
                    group = group.TryGetValue(name, out var child) ? (H5Group)child : (H5Group)(group[name] = new H5Group());
                }

                group[names[^1]] = dataset.Value;
            }
            file.Write(fileName);
        }

        private void AppendComponent(string name, DataSample<SpatialVector2DField>[] dataSamples, Func<Vector2D, double> component)
        {
            SetNumbered(MohidHdfFactory.ResultsGroup + "/" + name, name, dataSamples.Select(s => ToFloats(s.Value.Values, component)));
        }

        /// <summary>
        /// Keeps every float64, float32 and int32 dataset of an existing file.
        /// </summary>
        private void Load(IH5Group group, string groupPath)
        {
            foreach (var child in group.Children())
            {
                string path = groupPath + "/" + child.Name;
                if (child is IH5Group childGroup)
                {
                    Load(childGroup, path);
                }
                else if (child is IH5Dataset dataset)
                {
                    // Only int32, float32 and float64 datasets are kept; any other type makes the
                    // constructor throw NotSupportedException naming the dataset's path.
                    object data = dataset.Type.Class == H5DataTypeClass.FixedPoint && dataset.Type.Size == 4 ? dataset.Read<int[]>()
                        : dataset.Type.Class == H5DataTypeClass.FloatingPoint && dataset.Type.Size == 8 ? dataset.Read<double[]>()
                        : dataset.Type.Class == H5DataTypeClass.FloatingPoint && dataset.Type.Size == 4 ? dataset.Read<float[]>()
                        : throw new NotSupportedException(path);
                    // The data are read flat, and the stored dimensions go with them, so the
                    // dataset keeps its shape when it is written again.
                    datasets[path] = new H5Dataset(data, fileDims: dataset.Space.Dimensions);
                }
            }
        }

        /// <summary>
        /// Replaces the datasets of a group with "&lt;name&gt;_00001", "&lt;name&gt;_00002"...
        /// </summary>
        private void SetNumbered(string groupPath, string name, IEnumerable<object> values)
        {
            // The prefix ends with a slash, so clearing "Velocity" leaves "Velocity X" alone. The
            // keys are copied to a list first because removing from the dictionary while
            // enumerating its keys would throw.
            foreach (var key in datasets.Keys.Where(k => k.StartsWith(groupPath + "/", StringComparison.Ordinal)).ToList())
            {
                datasets.Remove(key);
            }

            // Numbering starts at 1, matching the reader's use of number minus one as the time
            // index.
            int number = 1;
            foreach (var value in values)
            {
                datasets[MohidHdfFactory.GetNumberedPath(groupPath, name, number++)] = value;
            }
        }

        private float[,] ToFloats<T>(T?[,] values, Func<T, double> select) where T : struct
        {
            var result = new float[values.GetLength(0), values.GetLength(1)];
            for (int row = 0; row < result.GetLength(0); row++)
            {
                for (int column = 0; column < result.GetLength(1); column++)
                {
                    // The pattern unwraps the nullable; a null cell gets NullReplaceValue.
                    result[row, column] = values[row, column] is T value ? (float)select(value) : NullReplaceValue;
                }
            }
            return result;
        }
        #endregion
    }
}

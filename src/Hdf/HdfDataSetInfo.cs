namespace BriraTra.Selnoren.Mohid.Hdf
{
    /// <summary>
    /// Represent an HDF dataset meta-data.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{FullPath} ({DimensionsCount}D)")]
    public class HdfDataSetInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HdfDataSetInfo"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="groupPath">The group path containing the dataset.</param>
        /// <param name="description">The description.</param>
        /// <param name="dimensions">The dimensions.</param>
        /// <param name="dimension0">The dimension 0.</param>
        /// <param name="dimension1">The dimension 1.</param>
        /// <param name="dimension2">The dimension 2.</param>
        public HdfDataSetInfo(string name, string groupPath, string description, int dimensions, int dimension0, int dimension1, int dimension2)
        {
            // Values are stored as given, with no checks, so a null name or group path is kept.
            this.Name = name;
            this.GroupPath = groupPath;
            this.Description = description;

            // Nothing ties the three sizes to DimensionsCount. All three are kept whatever the
            // count, so sizes past the count hold whatever the caller passed.
            this.DimensionsCount = dimensions;
            this.Dimension0Size = dimension0;
            this.Dimension1Size = dimension1;
            this.Dimension2Size = dimension2;
        }

        /// <summary>
        /// Gets the dataset name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the group path in which the dataset is contained.
        /// </summary>
        public string GroupPath { get; private set; }

        /// <summary>
        /// Gets the description of the dataset.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Gets the dataset full path.
        /// </summary>
        /// <value>
        /// The full path.
        /// </value>
        public string FullPath
        {
            get
            {
                // Joins with a single '/', e.g. group "/Results" and name "velocity" give
                // "/Results/velocity". A null group path is formatted as empty, giving
                // "/velocity".
                return string.Format("{0}/{1}", this.GroupPath, this.Name);
            }
        }

        /// <summary>
        /// Gets the dataset dimensions count.
        /// </summary>
        public int DimensionsCount { get; private set; }

        /// <summary>
        /// Gets the count of dimension 0.
        /// </summary>
        public int Dimension0Size { get; private set; }

        /// <summary>
        /// Gets the count of dimension 1.
        /// </summary>
        public int Dimension1Size { get; private set; }

        /// <summary>
        /// Gets the count of dimension 2.
        /// </summary>
        public int Dimension2Size { get; private set; }
    }
}

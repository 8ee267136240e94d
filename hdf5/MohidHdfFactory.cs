using System.Globalization;

namespace BriraTra.Selnoren.Mohid.Hdf
{
    /// <summary>
    /// Creates the readers and writers of the water model's HDF5 files. Both go through PureHDF, so
    /// no native HDF5 library is loaded.
    /// </summary>
    /// <remarks>
    /// Layout: /Time/Time_00001... (year, month, day, hour, minute, second as float64);
    /// /Grid/ConnectionX and /Grid/ConnectionY (corner coordinates, float64, (rows+1) x (columns+1)),
    /// /Grid/Bathymetry (float32, rows x columns), /Grid/WaterPoints2D (int32, 1 = water, 0 = land;
    /// the reader also takes WaterPoints3D), /Grid/VerticalZ/Vertical_00001...;
    /// /Results/&lt;name&gt;/&lt;name&gt;_00001... (float32, rows x columns, or layers x rows x
    /// columns with the surface last). Numbers count from 1 and match the times. The fill value
    /// stands for no value.
    /// </remarks>
    public class MohidHdfFactory : IHdfFactory
    {
        #region Constants
        // --------------------------------------------------------------------
        // Constants
        // --------------------------------------------------------------------
        internal const string TimeGroup = "/Time";
        internal const string TimeName = "Time";
        internal const string ConnectionX = "/Grid/ConnectionX";
        internal const string ConnectionY = "/Grid/ConnectionY";
        internal const string Bathymetry = "/Grid/Bathymetry";
        internal const string WaterPoints2D = "/Grid/WaterPoints2D";
        internal const string WaterPoints3D = "/Grid/WaterPoints3D";
        internal const string VerticalZGroup = "/Grid/VerticalZ";
        internal const string VerticalZName = "Vertical";
        internal const string ResultsGroup = "/Results";

        /// <summary>
        /// The water model's fill value: written where a sample has no value unless the writer's
        /// NullReplaceValue says otherwise, and read back as no value.
        /// </summary>
        public const float FillValue = -9.9E15f;
        #endregion

        #region Methods
        // --------------------------------------------------------------------
        // Methods
        // --------------------------------------------------------------------
        public IMohidHdf5Writer CreateModidHdfWriter(string fileName)
        {
            return new MohidHdf5Writer(fileName);
        }

        public IMohidHdf5Reader CreateModidHdfReader(string fileName)
        {
            return new MohidHdf5Reader(fileName);
        }

        /// <summary>
        /// Path of the numbered dataset of a group, e.g. ("/Time", "Time", 1) gives
        /// "/Time/Time_00001".
        /// </summary>
        internal static string GetNumberedPath(string groupPath, string name, int number)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}/{1}_{2:00000}", groupPath, name, number);
        }
        #endregion
    }
}

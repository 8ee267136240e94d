// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx
{
    /// <summary>Folders of the running platform.</summary>
    public static class InfluxEnvironment
    {
        /// <summary>Gets the folder of the running program.</summary>
        public static string ExecutingDirectory => AppContext.BaseDirectory;

        /// <summary>Gets or sets the local data folder.</summary>
        public static string DataDirectory { get; set; }

        /// <summary>Gets or sets the data folder as remote compute nodes see it.</summary>
        public static string NetShareDataDirectory { get; set; }
    }
}

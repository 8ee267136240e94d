/*
 * Holds process-wide Mohid settings and the HDF5 factory in static properties that
 * InitializeEnvironment fills from the "Mohid" configuration section. InitializeEnvironment checks
 * that the native HDF5 libraries sit in the executing directory, then loads the bridge assembly
 * named in settings and instantiates the first type in it that implements IHdfFactory. It must run
 * before HdfFactory or the remote node and consolidation settings are read, since they stay null
 * or default until then. GetModelDirectory and GetModelDirectoryModel depend only on the Influx
 * data directory and the model name.
 */
using System.IO;
using System.Linq;
using System.Reflection;

using JetBrains.Annotations;

using Microsoft.Extensions.Configuration;

using OndeoSystems.ComputeManager.Client;
using OndeoSystems.Influx;

using BriraTra.Selnoren.Mohid.Hdf;

namespace BriraTra.Selnoren.Mohid
{
    internal static class MohidEnvironment
    {
        #region Constructors
        // --------------------------------------------------------------------
        // Constructor
        // --------------------------------------------------------------------
        static MohidEnvironment()
        {
            // Created once in the static constructor, so every caller locking on HdfSyncObject
            // shares the same instance.
            HdfSyncObject = new object();
        }
        #endregion

        #region Attributes
        // --------------------------------------------------------------------
        // Attributes
        // --------------------------------------------------------------------
        public static object HdfSyncObject { get; private set; }
        #endregion

        #region Properties
        // --------------------------------------------------------------------
        // Properties
        // --------------------------------------------------------------------
        public static IHdfFactory HdfFactory { get; internal set; }
        /// <summary>
        /// A relative path here is made absolute under the executing directory at the end of
        /// InitializeEnvironment.
        /// </summary>
        public static string MpiDomainConsolidationExecutable { get; internal set; }
        public static bool RemoteNodeUseSsl { get; internal set; }
        public static string RemoteNodePort { get; internal set; }
        public static string RemoteNodeUserName { get; internal set; }
        public static string RemoteNodePassword { get; internal set; }
        #endregion

        #region Methods
        // --------------------------------------------------------------------
        // Methods
        // --------------------------------------------------------------------
        public static void InitializeEnvironment(IConfiguration configuration)
        {
            // Récupérer les options
            var configurationSection = configuration.GetSection("Mohid");
            var mohidSettings = configurationSection.Get<MohidSettings>();
            MpiDomainConsolidationExecutable = mohidSettings.MpiDomainConsolidationExecutable;
            RemoteNodeUseSsl = mohidSettings.RemoteNodeUseSsl;
            RemoteNodePort = mohidSettings.RemoteNodePort;
            RemoteNodeUserName = mohidSettings.RemoteNodeUserName;
            RemoteNodePassword = mohidSettings.RemoteNodePassword;

            // Each of these files must exist in the executing directory; the first missing one
            // stops initialization with a FileNotFoundException carrying its name, before the
            // bridge is loaded.
            string[] requiredFiles =
            {
                "hdf5_hldll.dll",
                "hdf5dll.dll",
                "HDF5DotNet.dll",
                "szip.dll",
                "zlib.dll"
            };

            // Verify HDF5 dependence.
            var dir = InfluxEnvironment.ExecutingDirectory;
            // ReSharper disable once LoopCanBePartlyConvertedToQuery
            foreach (var file in requiredFiles)
            {
                if (!File.Exists(Path.Combine(dir, file)))
                    throw new FileNotFoundException(file);
            }

            // Récupère le fichier de bridge DotNet 
            var bridgePath = mohidSettings.HdfBridge;
            // Assembly.LoadFile needs an absolute path, so a relative bridge path such as
            // "Bridge.dll" becomes the executing directory joined with "Bridge.dll", while a
            // rooted path is used as is.
            if (!Path.IsPathRooted(bridgePath))
                bridgePath = Path.Combine(InfluxEnvironment.ExecutingDirectory, bridgePath);

            // Create the HDF5 bridge
            HdfFactory = (IHdfFactory)System.Activator.CreateInstance(
                Assembly
                        .LoadFile(bridgePath)
                        .GetTypes()
                        .First(t => typeof(IHdfFactory).IsAssignableFrom(t))
                );

            if (!Path.IsPathRooted(MpiDomainConsolidationExecutable))
                MpiDomainConsolidationExecutable = Path.Combine(InfluxEnvironment.ExecutingDirectory, MpiDomainConsolidationExecutable);
        }

        public static string GetModelDirectory(string modelName)
        {
            // The model name is passed through PathHelper.GetValidStringForFileName, giving
            // DataDirectory/Mohid/<adjusted name>.
            return Path.Combine(InfluxEnvironment.DataDirectory, "Mohid", PathHelper.GetValidStringForFileName(modelName));
        }
        public static string GetModelDirectoryModel(string modelName)
        {
            // Same folder as GetModelDirectory, plus a "_Model" subfolder.
            return Path.Combine(InfluxEnvironment.DataDirectory, "Mohid", PathHelper.GetValidStringForFileName(modelName), "_Model");
        }
        #endregion
    }
}

// Plain stand-in of the forecasting platform.
using OndeoSystems.Influx.Configuration;

namespace Suez.Em2s.Application.BuildingBlocks.Modularity
{
    /// <summary>Registration of the import services, kept by name.</summary>
    public static class EntityApplicationModuleInitializationContextExtension
    {
        private static readonly Dictionary<string, Type> importServices = [];

        /// <summary>Gets the registered import service types by name.</summary>
        public static IReadOnlyDictionary<string, Type> ImportServices => importServices;

        /// <summary>Registers the import service under the name; a second registration under a name replaces the first.</summary>
        public static void RegisterImportService<TImportService>(string name)
            where TImportService : IImportService, new() =>
            importServices[name] = typeof(TImportService);

        /// <summary>Creates an instance of the import service registered under the name, to run one import.</summary>
        public static IImportService CreateImportService(string name) => (IImportService)Activator.CreateInstance(importServices[name]);
    }
}

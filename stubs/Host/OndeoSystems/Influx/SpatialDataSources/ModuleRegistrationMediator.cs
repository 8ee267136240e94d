// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx.SpatialDataSources
{
    /// <summary>Former registration of client module names, kept in order.</summary>
    public static class ModuleRegistrationMediator
    {
        private static readonly List<string> clientModuleNames = [];

        public static IReadOnlyList<string> ClientModuleNames => clientModuleNames;

        [Obsolete("Client modules no longer need to be registered by name.")]
        public static void RegisterClientModuleName(string moduleName) => clientModuleNames.Add(moduleName);
    }
}

// Plain stand-in of the forecasting platform.
namespace Suez.Em2s.Application.BuildingBlocks.Modularity
{
    /// <summary>Given to a module to set up the configuration application; it keeps the services registered.</summary>
    public class ConfigurationApplicationModuleSetup
    {
        private readonly Dictionary<Type, Type> services = [];

        /// <summary>Gets the implementation type registered for each service type.</summary>
        public IReadOnlyDictionary<Type, Type> Services => services;

        public void RegisterService<TService, TImplementation>()
            where TImplementation : TService =>
            services[typeof(TService)] = typeof(TImplementation);
    }
}

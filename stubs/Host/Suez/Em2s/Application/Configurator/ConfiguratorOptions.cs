// Plain stand-in of the forecasting platform.
using System.Reflection;

using OndeoSystems.Em2s.Configuration;

using Suez.Em2s.Configuration.Services;
using Suez.Em2s.Configuration.Services.ConfigurationTree;

namespace Suez.Em2s.Application.Configurator
{
    /// <summary>What a module registers with the configurator, kept in the order registered.</summary>
    public class ConfiguratorOptions
    {
        private readonly List<Assembly> entityAssemblies = [];
        private readonly List<Type> objectTypes = [];
        private readonly List<Type> formMetadataBuilders = [];
        private readonly List<Type> treeBuilders = [];
        private readonly List<Type> autoConfigurators = [];

        public IReadOnlyList<Assembly> EntityAssemblies => entityAssemblies;

        /// <summary>Gets the object types registered, each once.</summary>
        public IReadOnlyList<Type> ObjectTypes => objectTypes;

        public IReadOnlyList<Type> FormMetadataBuilders => formMetadataBuilders;

        public IReadOnlyList<Type> TreeBuilders => treeBuilders;

        public IReadOnlyList<Type> AutoConfigurators => autoConfigurators;

        public void RegisterObjectEntitiesFromAssembly(Assembly assembly) => entityAssemblies.Add(assembly);

        public void RegisterObject<T>()
        {
            if (!objectTypes.Contains(typeof(T)))
            {
                objectTypes.Add(typeof(T));
            }
        }

        public void RegisterConfiguratorFormMetadataBuilder<T>()
            where T : IFormMetadataBuilder, new() =>
            formMetadataBuilders.Add(typeof(T));

        public void RegisterConfiguratorTreeBuilder<T>()
            where T : IConfigurationTreeServiceBuilder, new() =>
            treeBuilders.Add(typeof(T));

        public void RegisterAutoConfigurator<T>()
            where T : IConfigurationVersionAutoConfigurator, new() =>
            autoConfigurators.Add(typeof(T));
    }
}

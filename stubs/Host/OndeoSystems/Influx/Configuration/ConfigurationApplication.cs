// Plain stand-in of the forecasting platform.
using OndeoSystems.Em2s;

using Suez.Em2s.Application.BuildingBlocks.Modularity;

namespace OndeoSystems.Influx.Configuration
{
    /// <summary>
    /// In-memory configuration over an entity store. It runs imports and applies their changes, and it is
    /// the service provider of its models: itself, then the services a module registered in its setup.
    /// </summary>
    public class ConfigurationApplication : IConfigurationApplication, IServiceProvider
    {
        private readonly EntityStore store;
        private readonly ConfigurationApplicationModuleSetup setup;

        public ConfigurationApplication(EntityStore store, ConfigurationApplicationModuleSetup setup, string workingDirectory)
        {
            this.store = store;
            this.setup = setup;
            WorkingDirectory = workingDirectory;
        }

        public IEnumerable<EntityBase> Entities => store.Entities;

        public string WorkingDirectory { get; }

        /// <summary>Returns this configuration, or a new instance of the implementation registered for the type; null otherwise.</summary>
        public object GetService(Type serviceType) =>
            serviceType == typeof(IConfigurationApplication) ? this
            : setup.Services.TryGetValue(serviceType, out var implementation) ? Activator.CreateInstance(implementation)
            : null;

        /// <summary>Runs the import service registered under the name on the file, then applies its changes.</summary>
        public AssetProviderSynchronizationResult Import(string importServiceName, byte[] fileContent)
        {
            var context = new ImportContext(this);
            EntityApplicationModuleInitializationContextExtension.CreateImportService(importServiceName).Import(context, fileContent);
            var result = AssetProviderSynchronizationResultBuilder.Create()
                                                                  .WithAddedEntities(context.GetAddedEntities())
                                                                  .WithUpdatedEntities(context.GetUpdatedEntities())
                                                                  .WithDeletedEntities(context.GetDeletedEntities())
                                                                  .Build();
            Apply(result);
            return result;
        }

        /// <summary>Stores the added entities (handing models this service provider), replaces the updated ones and removes the deleted ones.</summary>
        public void Apply(AssetProviderSynchronizationResult result)
        {
            foreach (var entity in result.AddedEntities)
            {
                if (entity is Entities.Model model)
                {
                    model.ServiceProvider = this;
                }

                store.Add(entity);
            }

            foreach (var entity in result.UpdatedEntities)
            {
                store.Update(entity);
            }

            foreach (var entity in store.Entities.Where(e => result.DeletedEntities.Contains(e.Id)).ToList())
            {
                store.Delete(entity);
            }
        }
    }
}

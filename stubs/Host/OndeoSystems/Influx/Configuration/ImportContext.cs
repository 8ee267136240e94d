// Plain stand-in of the forecasting platform.
using OndeoSystems.Em2s;

namespace OndeoSystems.Influx.Configuration
{
    /// <summary>Import context over a configuration; it keeps the changes instead of applying them.</summary>
    public class ImportContext : IConfigurationImportContext
    {
        private readonly IConfigurationApplication application;
        private readonly List<EntityBase> added = [];
        private readonly List<EntityBase> updated = [];
        private readonly List<Guid> deleted = [];

        public ImportContext(IConfigurationApplication application)
        {
            this.application = application;
        }

        /// <summary>Gets the configuration's entities not deleted, then the added ones.</summary>
        public IEnumerable<EntityBase> AllEntities => application.Entities.Where(e => !deleted.Contains(e.Id)).Concat(added);

        public string WorkingDirectory => application.WorkingDirectory;

        public void AddEntity(EntityBase entity) => added.Add(entity);

        /// <summary>Records an update of an entity that was not added or deleted by this import.</summary>
        public void UpdateEntity(EntityBase entity)
        {
            if (!added.Contains(entity) && !updated.Contains(entity) && !deleted.Contains(entity.Id))
            {
                updated.Add(entity);
            }
        }

        public void DeleteEntity(EntityBase entity)
        {
            updated.Remove(entity);
            if (!added.Remove(entity))
            {
                deleted.Add(entity.Id);
            }
        }

        /// <summary>The messages are not kept by this stand-in.</summary>
        public void ReportMessage(string message)
        {
        }

        public IEnumerable<EntityBase> GetAddedEntities() => added;

        public IEnumerable<EntityBase> GetUpdatedEntities() => updated;

        public IEnumerable<Guid> GetDeletedEntities() => deleted;
    }
}

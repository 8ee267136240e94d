// Plain stand-in of the forecasting platform.
using OndeoSystems.Em2s;
using OndeoSystems.Influx.Execution;

namespace OndeoSystems.Influx
{
    /// <summary>In-memory entity store; it is also its own repository and save context.</summary>
    public class EntityStore : IExecutionEntityStore, IEntityRepository, IInfluxEntitySaveChangesContext
    {
        private readonly List<EntityBase> entities = [];

        public IEnumerable<EntityBase> Entities => entities;

        public IEntityRepository Repository => this;

        public IEnumerable<T> GetEntities<T>() => entities.OfType<T>();

        public IEnumerable<T> GetChildren<T>(EntityBase parent) => GetChildren<T>(parent.Id);

        public IEnumerable<T> GetChildren<T>(Guid parentId) => entities.Where(e => e.Parent?.Id == parentId).OfType<T>();

        public void Add(EntityBase entity) => entities.Add(entity);

        /// <summary>Replaces the stored entity with the same identifier.</summary>
        public void Update(EntityBase entity)
        {
            int index = entities.FindIndex(e => e.Id == entity.Id);
            if (index < 0)
            {
                throw new KeyNotFoundException($"No entity with identifier {entity.Id}.");
            }

            entities[index] = entity;
        }

        public void Delete(EntityBase entity) => entities.RemoveAll(e => e.Id == entity.Id);

        /// <summary>Runs the save step of each stored entity, as the platform does when the configuration is saved.</summary>
        public void SaveChanges()
        {
            foreach (var entity in entities.OfType<InfluxEntity>().ToList())
            {
                entity.SaveInfluxEntity(this);
            }
        }
    }
}

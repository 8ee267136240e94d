// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s.Configuration
{
    /// <summary>Upgrade context over a set of entities; it keeps the entities marked as updated.</summary>
    public class AutoConfigurationVersionContext : IAutoConfigurationVersionContext
    {
        private readonly List<EntityBase> updatedEntities = [];

        public AutoConfigurationVersionContext(IEnumerable<EntityBase> entities)
        {
            Entities = entities;
        }

        public IEnumerable<EntityBase> Entities { get; }

        public IReadOnlyList<EntityBase> UpdatedEntities => updatedEntities;

        public void UpdateEntity(EntityBase entity) => updatedEntities.Add(entity);
    }
}

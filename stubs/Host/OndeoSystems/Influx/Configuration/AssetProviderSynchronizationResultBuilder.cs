// Plain stand-in of the forecasting platform.
using OndeoSystems.Em2s;

namespace OndeoSystems.Influx.Configuration
{
    /// <summary>Builds an <see cref="AssetProviderSynchronizationResult"/>.</summary>
    public class AssetProviderSynchronizationResultBuilder
    {
        private IEnumerable<EntityBase> added = [];
        private IEnumerable<EntityBase> updated = [];
        private IEnumerable<Guid> deleted = [];

        public static AssetProviderSynchronizationResultBuilder Create() => new();

        public AssetProviderSynchronizationResultBuilder WithAddedEntities(IEnumerable<EntityBase> entities)
        {
            added = entities;
            return this;
        }

        public AssetProviderSynchronizationResultBuilder WithUpdatedEntities(IEnumerable<EntityBase> entities)
        {
            updated = entities;
            return this;
        }

        public AssetProviderSynchronizationResultBuilder WithDeletedEntities(IEnumerable<Guid> entityIds)
        {
            deleted = entityIds;
            return this;
        }

        public AssetProviderSynchronizationResult Build() => new()
        {
            AddedEntities = added.ToList(),
            UpdatedEntities = updated.ToList(),
            DeletedEntities = deleted.ToList()
        };
    }
}

// Plain stand-in of the forecasting platform.
using OndeoSystems.Em2s;

namespace OndeoSystems.Influx.Configuration
{
    /// <summary>The entities a synchronisation added, updated and deleted.</summary>
    public class AssetProviderSynchronizationResult
    {
        public IReadOnlyList<EntityBase> AddedEntities { get; init; } = [];

        public IReadOnlyList<EntityBase> UpdatedEntities { get; init; } = [];

        public IReadOnlyList<Guid> DeletedEntities { get; init; } = [];
    }
}

// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx.Configuration
{
    /// <summary>An entity updated from a file an asset connector provides.</summary>
    public interface IAssetSynchronizationEntity
    {
        Task<AssetProviderSynchronizationResult> SynchronizeAsync(AssetConnectorContext context);
    }
}

// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx.Configuration
{
    /// <summary>What an asset connector hands over for a synchronisation.</summary>
    public class AssetConnectorContext
    {
        public byte[] AssetConnectorFileContent { get; set; }
    }
}

// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx.Configuration
{
    /// <summary>Imports an uploaded file into the configuration.</summary>
    public interface IImportService
    {
        void Import(IConfigurationImportContext context, byte[] fileContent);
    }
}

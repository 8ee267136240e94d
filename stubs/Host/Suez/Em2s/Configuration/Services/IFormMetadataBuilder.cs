// Plain stand-in of the forecasting platform.
namespace Suez.Em2s.Configuration.Services
{
    /// <summary>Describes the configurator forms of a module.</summary>
    public interface IFormMetadataBuilder
    {
        void Configure(IFormMetadataService metadataService);
    }
}

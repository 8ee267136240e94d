// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s.Configuration
{
    /// <summary>An upgrade step run on the stored configuration.</summary>
    public interface IConfigurationVersionAutoConfigurator
    {
        void Configure(IAutoConfigurationVersionContext context);
    }
}

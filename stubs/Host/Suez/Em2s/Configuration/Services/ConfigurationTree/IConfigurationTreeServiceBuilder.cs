// Plain stand-in of the forecasting platform.
namespace Suez.Em2s.Configuration.Services.ConfigurationTree
{
    /// <summary>Adds a module's nodes and hierarchies to the configuration tree.</summary>
    public interface IConfigurationTreeServiceBuilder
    {
        void Configure(IConfigurationTreeService treeService);
    }
}

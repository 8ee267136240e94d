// Plain stand-in of the forecasting platform.
namespace Suez.Em2s.Configuration.Services.ConfigurationTree
{
    /// <summary>The configuration tree: its nodes and which entity types sit under which.</summary>
    public interface IConfigurationTreeService
    {
        /// <summary>Returns the node under which models are listed.</summary>
        ConfigurationTreeNode GetModelsNode();

        void AddNode(ConfigurationTreeNode node, Guid parentId);

        /// <summary>Returns the child types allowed under <typeparamref name="T"/>, to add to.</summary>
        TypeHierarchy HierarchyForType<T>();
    }
}

// Plain stand-in of the forecasting platform.
namespace Suez.Em2s.Configuration.Services.ConfigurationTree
{
    /// <summary>Keeps the configuration tree, starting from a "Models" node, and the type hierarchies.</summary>
    public class ConfigurationTreeService : IConfigurationTreeService
    {
        private readonly ConfigurationTreeNode modelsNode = new("Models");
        private readonly Dictionary<Type, TypeHierarchy> hierarchies = [];

        public IReadOnlyCollection<TypeHierarchy> Hierarchies => hierarchies.Values;

        public ConfigurationTreeNode GetModelsNode() => modelsNode;

        /// <summary>Adds the node under the node with the identifier; throws when there is none.</summary>
        public void AddNode(ConfigurationTreeNode node, Guid parentId)
        {
            var parent = Find(modelsNode, parentId) ?? throw new KeyNotFoundException($"No tree node with identifier {parentId}.");
            parent.Children.Add(node);
        }

        public TypeHierarchy HierarchyForType<T>()
        {
            if (!hierarchies.TryGetValue(typeof(T), out var hierarchy))
            {
                hierarchy = new TypeHierarchy(typeof(T));
                hierarchies.Add(typeof(T), hierarchy);
            }

            return hierarchy;
        }

        private static ConfigurationTreeNode Find(ConfigurationTreeNode node, Guid id) =>
            node.Id == id ? node : node.Children.Select(c => Find(c, id)).FirstOrDefault(n => n != null);
    }
}

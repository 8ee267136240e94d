// Plain stand-in of the forecasting platform.
using System.Collections.ObjectModel;

namespace OndeoSystems.Em2s.Execution
{
    /// <summary>The navigation hierarchy: a forest of nodes.</summary>
    public class Hierarchy
    {
        public Collection<HierarchyNode> Nodes { get; } = [];

        /// <summary>Finds the node with the identifier, searching depth first; null when absent.</summary>
        public HierarchyNode Find(string id) => Find(Nodes, id);

        private static HierarchyNode Find(IEnumerable<HierarchyNode> nodes, string id)
        {
            foreach (var node in nodes)
            {
                var found = node.Id == id ? node : Find(node.Children, id);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}

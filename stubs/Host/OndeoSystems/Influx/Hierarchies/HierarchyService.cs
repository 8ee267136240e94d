// Plain stand-in of the forecasting platform.
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.Execution;

namespace OndeoSystems.Influx.Hierarchies
{
    /// <summary>Keeps the registered hierarchy extenders, in the order registered, and builds the hierarchies with them.</summary>
    public class HierarchyService : IHierarchyService
    {
        private readonly List<(StandardHierarchies Hierarchy, IHierarchyBuilderExtender Extender)> extenders = [];

        public void RegisterHierarchyExtender(StandardHierarchies hierarchy, IHierarchyBuilderExtender extender) =>
            extenders.Add((hierarchy, extender));

        /// <summary>Builds the hierarchy: its models node, then what each extender registered for it adds.</summary>
        public Hierarchy Build(StandardHierarchies hierarchy)
        {
            var result = new Hierarchy();
            result.Nodes.Add(new HierarchyNode(LocalizableString.FromString("Models")) { Id = StandardNodes.ModelsNodeId });
            foreach (var (_, extender) in extenders.Where(e => e.Hierarchy == hierarchy))
            {
                extender.Extend(result);
            }

            return result;
        }
    }
}

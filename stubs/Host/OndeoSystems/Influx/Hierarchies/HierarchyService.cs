// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx.Hierarchies
{
    /// <summary>Keeps the registered hierarchy extenders, in the order registered.</summary>
    public class HierarchyService : IHierarchyService
    {
        private readonly List<(StandardHierarchies Hierarchy, IHierarchyBuilderExtender Extender)> extenders = [];

        public IReadOnlyList<(StandardHierarchies Hierarchy, IHierarchyBuilderExtender Extender)> Extenders => extenders;

        public void RegisterHierarchyExtender(StandardHierarchies hierarchy, IHierarchyBuilderExtender extender) =>
            extenders.Add((hierarchy, extender));
    }
}

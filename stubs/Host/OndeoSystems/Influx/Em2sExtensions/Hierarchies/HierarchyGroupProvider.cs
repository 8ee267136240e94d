// Plain stand-in of the forecasting platform.
using OndeoSystems.Em2s;

namespace OndeoSystems.Influx.Em2sExtensions.Hierarchies
{
    /// <summary>Keeps the registered groups, in the order registered.</summary>
    public class HierarchyGroupProvider : IHierarchyGroupProvider
    {
        private readonly List<(LocalizableString Name, Type EntityType)> groups = [];

        public IReadOnlyList<(LocalizableString Name, Type EntityType)> Groups => groups;

        public void RegisterGroup(LocalizableString name, Type entityType) => groups.Add((name, entityType));
    }
}

// Plain stand-in of the forecasting platform.
using OndeoSystems.Em2s;

namespace OndeoSystems.Influx.Em2sExtensions.Hierarchies
{
    /// <summary>Registers named groups of entity types.</summary>
    public interface IHierarchyGroupProvider
    {
        void RegisterGroup(LocalizableString name, Type entityType);
    }
}

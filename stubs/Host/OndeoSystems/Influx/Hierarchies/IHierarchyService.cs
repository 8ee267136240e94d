// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx.Hierarchies
{
    /// <summary>Registers the extenders run when a hierarchy is built.</summary>
    public interface IHierarchyService
    {
        void RegisterHierarchyExtender(StandardHierarchies hierarchy, IHierarchyBuilderExtender extender);
    }
}

// Plain stand-in of the forecasting platform.
using OndeoSystems.Em2s.Execution;

namespace OndeoSystems.Influx.Hierarchies
{
    /// <summary>Adds nodes to a hierarchy when it is built.</summary>
    public interface IHierarchyBuilderExtender
    {
        void Extend(Hierarchy hierarchy);
    }
}

// Plain stand-in of the forecasting platform.
using System.Collections.ObjectModel;

namespace OndeoSystems.Influx
{
    /// <summary>Selects objects by type and property values.</summary>
    public class ObjectCriteria
    {
        public Collection<Type> Types { get; } = [];

        public Collection<ObjectPropertyCriteria> Properties { get; } = [];
    }
}

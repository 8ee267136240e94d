// Plain stand-in of the forecasting platform.
using System.Collections.ObjectModel;

namespace OndeoSystems.Em2s
{
    /// <summary>Collection of entities kept by a configuration object.</summary>
    public class EntityCollection<T> : Collection<T>
        where T : EntityBase
    {
        /// <summary>Gets the entities as a list.</summary>
        public IList<T> Collection => this;
    }
}

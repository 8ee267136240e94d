// Plain stand-in of the forecasting platform.
using System.Runtime.Serialization;

using OndeoSystems.Em2s;

namespace OndeoSystems.Influx
{
    /// <summary>An entity laid on a grid.</summary>
    [DataContract]
    public class GridEntity : InfluxEntity
    {
        public SpatialGrid Grid { get; set; }
    }
}

// Plain stand-in of the forecasting platform.
using System.Runtime.Serialization;

using OndeoSystems.Em2s.TimeSeries;

namespace OndeoSystems.Influx.TimeSeries
{
    /// <summary>Source of a spatial time series computed by a model.</summary>
    [DataContract]
    public class ModelSpatialDataSource : ModelDataSource<SpatialField>
    {
        /// <summary>Gets the series this source is set on; null when none.</summary>
        public SpatialTimeSeries TimeSeries => (SpatialTimeSeries)Owner;
    }
}

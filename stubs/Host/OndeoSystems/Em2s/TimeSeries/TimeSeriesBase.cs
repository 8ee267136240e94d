// Plain stand-in of the forecasting platform.
using System.Runtime.Serialization;

using OndeoSystems.Influx;

namespace OndeoSystems.Em2s.TimeSeries
{
    /// <summary>Base of the time series entities.</summary>
    [DataContract]
    public abstract class TimeSeriesBase : InfluxEntity, ITimeSeriesBase
    {
    }
}

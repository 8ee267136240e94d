// Plain stand-in of the forecasting platform.
using System.Runtime.Serialization;

namespace OndeoSystems.Influx
{
    /// <summary>A periodic schedule that can be switched off.</summary>
    [DataContract]
    public class InfluxSchedulerConfiguration
    {
        [DataMember]
        public bool Enable { get; set; }

        [DataMember]
        public PeriodSpan Period { get; set; }
    }
}

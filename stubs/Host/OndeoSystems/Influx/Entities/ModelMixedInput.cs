// Plain stand-in of the forecasting platform.
using System.Runtime.Serialization;

namespace OndeoSystems.Influx.Entities
{
    /// <summary>A model input given either as a constant default value or by time series.</summary>
    [DataContract]
    public abstract class ModelMixedInput<TValue, TSpatial>
    {
        /// <summary>Gets or sets the constant value used when no time series is given.</summary>
        [DataMember]
        public TValue DefaultValue { get; set; }
    }
}

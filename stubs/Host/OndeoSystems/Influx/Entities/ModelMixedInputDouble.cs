// Plain stand-in of the forecasting platform.
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace OndeoSystems.Influx.Entities
{
    /// <summary>A number given as a default value or by the time series in <see cref="Inputs"/>.</summary>
    [DataContract]
    public class ModelMixedInputDouble : ModelMixedInputDoubleBase
    {
        public Collection<ModelMixedInputTimeSeries> Inputs { get; set; } = [];

        [DataMember]
        public bool ReplaceGridNullValuesByDefaultValue { get; set; }

        protected override IEnumerable<ModelMixedInputTimeSeries> InputCollection => Inputs;

        protected override bool ReplaceGridNullValuesByDefault => ReplaceGridNullValuesByDefaultValue;
    }
}

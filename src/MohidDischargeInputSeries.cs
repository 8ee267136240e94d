/*
 * One time series feeding a discharge input, with an input data type that defaults to Values. The
 * series is held through a scalar time series reference serialized under the name TimeSeries.
 * Validate reports through the validation context when that reference is not set.
 */
using System.Runtime.Serialization;

using OndeoSystems.Em2s;
using OndeoSystems.Em2s.Configuration;
using OndeoSystems.Em2s.TimeSeries;
using OndeoSystems.Influx;
using OndeoSystems.Influx.Entities;

namespace BriraTra.Selnoren.Mohid
{
    [DataContract(Namespace = Consts.DataContractNamespace)]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.ModelMixedInputTimeSeries))]
    public class MohidDischargeInputSeries : IContextualValidatableObject
    {
        public MohidDischargeInputSeries()
        {
            // The reference exists from construction, so the TimeSeries accessors never meet a
            // null reference on a new object, though the referenced series itself may still be
            // unset.
            TimeSeriesReference = new ScalarTimeSeriesReference();
            InputDataType = ModelInputDataSamplesTypes.Values;
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.InputDataType))]
        public ModelInputDataSamplesTypes InputDataType { get; set; }

        [ShowTimeSeriesInHierarchy]
        public ScalarTimeSeries TimeSeries
        {
            get => TimeSeriesReference.Instance;
            set => TimeSeriesReference.Instance = value;
        }

        [DataMember(Name = "TimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.TimeSeries))]
        private ScalarTimeSeriesReference TimeSeriesReference { get; set; }

        public void Validate(IObjectValidationContext context)
        {
            context.CheckEntityReferenceIsNotNull(this, TimeSeriesReference);
        }
    }
}

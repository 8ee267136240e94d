/*
 * The input of a discharge flow or property, combining the default value held by its base class
 * with optional time series. Inputs lists the series, and InputCollection turns each one into a
 * ModelMixedInputTimeSeries for the base class. The base class's GetScalarDataSamples then
 * produces the samples returned by both GetDataSamples overloads.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.Configuration;
using OndeoSystems.Em2s.TimeSeries;
using OndeoSystems.Influx.Entities;

namespace BriraTra.Selnoren.Mohid
{
    [DataContract(Namespace = Consts.DataContractNamespace)]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.ModelInput))]
    public class MohidDischargeInput : ModelMixedInputDoubleBase
    {
        public MohidDischargeInput()
        {
            Inputs = [];
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Inputs))]
        public Collection<MohidDischargeInputSeries> Inputs { get; set; }

        /// <summary>
        /// True as soon as at least one series is listed.
        /// </summary>
        public bool UseTimeSeries => Inputs.Count > 0;

        protected override IEnumerable<ModelMixedInputTimeSeries> InputCollection =>
            Inputs.Select(i => new ModelMixedInputTimeSeries(i.InputDataType, i.TimeSeries));

        protected override bool ReplaceGridNullValuesByDefault => false;

        public DataSample<double>[] GetDataSamples(ModelInputDataQuery query) => GetScalarDataSamples(query);

        /// <summary>
        /// Returns the same samples as the one-argument overload. Any failure is rethrown with a
        /// message naming nameInformation and the original message, and the original is kept as the
        /// inner exception.
        /// </summary>
        public DataSample<double>[] GetDataSamples(ModelInputDataQuery query, string nameInformation)
        {
            try
            {
                return GetScalarDataSamples(query);
            }
            catch (Exception ex)
            {
                throw new Exception(
                  MohidResources.ErrorWritingInputData.FormatCurrentCulture(nameInformation, ex.Message),
                  ex);
            }
        }
    }
}

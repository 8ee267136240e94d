/*
 * Pairs a Mohid variable type with its units, a description and a MohidDischargeInput carrying the
 * values; the full constructor sets that input's default value. MohidName maps the variable type
 * to its name through MohidEnums and is not serialized.
 */
using System.Runtime.Serialization;
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.Configuration;

namespace BriraTra.Selnoren.Mohid
{
    [DataContract(Namespace = Consts.DataContractNamespace)]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidDischargeProperty))]
    public class MohidDischargeProperty
    {
        public MohidDischargeProperty()
        {
            // Only Value is created here: VariableType keeps its enum default, and Units and
            // Description stay null until set.
            Value = new MohidDischargeInput();
        }

        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.VariableType))]
        public MohidVariableType VariableType { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Description))]
        public string Description { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Units))]
        public string Units { get; set; }

        /// <summary>
        /// The parameter order puts units before description.
        /// </summary>
        public MohidDischargeProperty(MohidVariableType variableType, string units, string description, double defaultValue)
        {
            Value = new MohidDischargeInput();

            VariableType = variableType;
            Description = description;
            Units = units;
            Value.DefaultValue = defaultValue;
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Value))]
        public MohidDischargeInput Value { get; set; }

        /// <summary>
        /// Throws NotSupportedException for a variable type MohidEnums does not map.
        /// </summary>
        public string MohidName => MohidEnums.GetMohidVariableName(VariableType);
    }
}

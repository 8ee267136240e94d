/*
 * Shared data for every Mohid discharge: a name, a flow input and five water properties. Each
 * property is a MohidDischargeProperty holding a variable type, units, a description and an input
 * whose default value comes from the constructor. AllProperties gathers the five properties in a
 * fixed order so callers can loop over them, while Flow stays separate.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.Configuration;

namespace BriraTra.Selnoren.Mohid
{
    [DataContract(Name = "MohidDischargeBase", Namespace = Consts.DataContractNamespace)]
    public abstract class MohidDischargeBase
    {
        public MohidDischargeBase()
        {
            // Defaults are salinity 0.1 PSU, temperature 20 ºC, cohesive sediments 15 mg/L and 0
            // for both coliform counts. The arguments go in the order units, description, default
            // value.
            Salinity = new MohidDischargeProperty(MohidVariableType.Salinity, "PSU", "---", 0.1);
            Temperature = new MohidDischargeProperty(MohidVariableType.Temperature, "ºC", "---", 20);
            CohesiveSediments = new MohidDischargeProperty(MohidVariableType.CohesiveSediments, "mg/L", "---", 15);
            EscherichiaColi = new MohidDischargeProperty(MohidVariableType.EscherichiaColi, "MPN/100ml", "---", 0);

            FecalColiforms = new MohidDischargeProperty(MohidVariableType.FecalColiforms, "MPN/100ml", "---", 0);

            // Flow gets an empty input with no default value set here.
            Flow = new MohidDischargeInput();
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Name))]
        [StringLength(100, MinimumLength = 2)]
        public string? Name { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Flow))]
        public MohidDischargeInput Flow { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Salinity))]
        public MohidDischargeProperty Salinity { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Temperature))]
        public MohidDischargeProperty Temperature { get; set; }

        /// <summary>Total suspended solids (transport variable used to represent the concentration of sediments of cohesive nature suspended in the water column)</summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.CohesiveSediments))]
        public MohidDischargeProperty CohesiveSediments { get; set; }

        /// <summary>Fecal coliforms, most probable number (MPN) per volume unit</summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.FecalColiforms))]
        public MohidDischargeProperty FecalColiforms { get; set; }

        /// <summary>Escherichia Coli, most probable number (MPN) per volume unit</summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.EscherichiaColi))]
        public MohidDischargeProperty EscherichiaColi { get; set; }

        /// <summary>
        /// Builds a new array on each read, so changing the array does not change the discharge,
        /// though its elements are the same objects. EscherichiaColi comes before FecalColiforms
        /// here, which differs from the declaration order above.
        /// </summary>
        public MohidDischargeProperty[] AllProperties =>
        [
            Salinity,
            Temperature,
            CohesiveSediments,
            EscherichiaColi,
            FecalColiforms,
        ];
    }
}

/*
 * Configuration data for a bypass discharge. On top of the shared discharge properties, it stores
 * integer grid positions and a side, plus a link to the Mohid domain the bypass belongs to. The
 * domain is serialized as an entity reference under the name Domain, while the public Domain
 * property reads and writes the referenced instance.
 */
using System.Runtime.Serialization;
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.Configuration;
using OndeoSystems.Influx;

namespace BriraTra.Selnoren.Mohid
{
    [DataContract(Namespace = Consts.DataContractNamespace)]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidBypassDischarge))]
    public class MohidBypassDischarge : MohidDischargeBase
    {
        public MohidBypassDischarge()
        {
            // Creates the reference up front, so the Domain accessors do not dereference null on a
            // new object.
            DomainReference = new();
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.BypassLevel))]
        [System.Obsolete("Not used, to be removed")]
        public int BypassLevel { get; set; }

        /// <summary>
        /// The cell and bypass I, J and K values and BypassSide are plain integers with no range
        /// check in this class.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.BypassCellI))]
        public int BypassCellI { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.BypassCellJ))]
        public int BypassCellJ { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.BypassCellK))]
        public int BypassCellK { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.BypassI))]
        public int BypassI { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.BypassJ))]
        public int BypassJ { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.BypassK))]
        public int BypassK { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.BypassSide))]
        public int BypassSide { get; set; }

        public MohidDomain Domain
        {
            get => DomainReference.Instance;
            set => DomainReference.Instance = value;
        }

        /// <summary>
        /// Private, so callers go through Domain; the DataMember name keeps the serialized key as
        /// Domain.
        /// </summary>
        [DataMember(Name = "Domain")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Domain))]
        private EntityReference<MohidDomain> DomainReference { get; set; }
    }
}

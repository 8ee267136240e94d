/*
 * Wraps the list of bypass discharges as a single serialized, configuration-persistable member.
 * The constructor starts the list empty, so callers can add to it without a null check.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.Configuration;

namespace BriraTra.Selnoren.Mohid
{
    [DataContract(Namespace = Consts.DataContractNamespace)]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidBypassDischarges))]
    public class MohidBypassDischarges
    {
        public MohidBypassDischarges()
        {
            BypassDischarges = [];
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.BypassDischarges))]
        public Collection<MohidBypassDischarge> BypassDischarges { get; set; }
    }
}

/*
 * Lists, as plain strings, the activated modules and the activated water properties of a domain.
 * MohidDomain keeps one instance for Eulerian and one for Lagrangian runs, and both lists start
 * empty so items can be added without null checks.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.Configuration;

namespace BriraTra.Selnoren.Mohid
{
    [DataContract(Namespace = Consts.DataContractNamespace)]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidDomainInformation))]
    public class MohidDomainInformation
    {
        public MohidDomainInformation()
        {
            ActivatedModulesInfo = [];
            ActivatedWaterProperties = [];
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.ActivatedModulesInfo))]
        public Collection<string> ActivatedModulesInfo { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.ActivatedWaterProperties))]
        public Collection<string> ActivatedWaterProperties { get; set; }
    }
}

/*
 * Grid entity for one Mohid domain. It holds the domain's relative path, Eulerian and Lagrangian
 * lists of modules and water properties, whether Lagrangian runs are supported, and a reference to
 * the owning Mohid model. Model reads and writes the referenced instance, while ModelId returns
 * the referenced id.
 */
using System.Runtime.Serialization;
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.Configuration;
using OndeoSystems.Influx;

namespace BriraTra.Selnoren.Mohid
{
    [DataContract(Namespace = Consts.DataContractNamespace)]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidDomain))]
    public class MohidDomain : GridEntity
    {
        public MohidDomain()
        {
            ModelReference = new EntityReference<MohidModel>();
            EulerianInfo = new MohidDomainInformation();
            LagrangianInfo = new MohidDomainInformation();
            // New domains start without Lagrangian support.
            IsLagrangianSupported = false;
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.RelativePath))]
        public string? RelativePath { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.EulerianInfo))]
        public MohidDomainInformation EulerianInfo { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.LagrangianInfo))]
        public MohidDomainInformation LagrangianInfo { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.IsLagrangianSupported))]
        public bool IsLagrangianSupported { get; set; }

        public Guid ModelId
        {
            get
            {
                // Throws InvalidOperationException, with no message, when the reference carries no
                // id, so callers must link a model first.
                if (!ModelReference.Id.HasValue)
                {
                    throw new InvalidOperationException();
                }
                else
                {
                    return ModelReference.Id.Value;
                }
            }
        }

        public MohidModel? Model
        {
            get => ModelReference.Instance;
            set => ModelReference.Instance = value;
        }

        /// <summary>
        /// Carries ConfigurationPersistable but no DataMember, so data contract serialization
        /// leaves the model link out.
        /// </summary>
        [ConfigurationPersistable]
        private EntityReference<MohidModel> ModelReference { get; set; }
    }
}

/*
 * Declares an abstract InfluxEntity data contract with three nullable, serialized members: one
 * run-parameters object, one Eulerian discharge and one Lagrangian discharge. It has no behaviour
 * of its own, so derived types and serializers see only these properties.
 */
using System.Runtime.Serialization;

using OndeoSystems.Em2s;
using OndeoSystems.Influx;

using BriraTra.Selnoren.Mohid.Execution;

namespace BriraTra.Selnoren.Mohid
{
    /// <summary>
    /// The contract name is fixed, so serialized data keeps the same name even if the class is
    /// renamed.
    /// </summary>
    [DataContract(Name = "EntityGeneratorHack", Namespace = Consts.DataContractNamespace)]
    public abstract class EntityGeneratorHack : InfluxEntity
    {
        [DataMember]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidRunUserParameters))]
        public MohidRunUserParameters? MohidRunUserParameters { get; set; }

        [DataMember]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidRunUserParameters))]
        public MohidEulerianDischarge? MohidEulerianDischarge { get; set; }

        [DataMember]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidRunUserParameters))]
        public MohidLagrangianDischarge? MohidLagrangianDischarge { get; set; }
    }
}

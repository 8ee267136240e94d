/*
 * An abstract discharge positioned by X and Y coordinates, on top of the shared discharge
 * properties. Each concrete subclass states through IsLagrangian whether it is Lagrangian.
 */
using System.Runtime.Serialization;
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.Configuration;

namespace BriraTra.Selnoren.Mohid
{
    [DataContract(Name = "MohidDischarge", Namespace = Consts.DataContractNamespace)]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidDischarge))]
    public abstract class MohidDischarge : MohidDischargeBase
    {
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.X))]
        public double X { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Y))]
        public double Y { get; set; }

        public abstract bool IsLagrangian { get; }
    }
}

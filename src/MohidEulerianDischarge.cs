/*
 * Describes a discharge that is not Lagrangian (IsLagrangian returns false) and carries a
 * serializable discharge level, which starts as Uniform.
 */
using System.Runtime.Serialization;

namespace BriraTra.Selnoren.Mohid;

[DataContract(Namespace = "http://schemas.BriraTra.com/mohid/1.0.0")]
[LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidDischarge))]
public class MohidEulerianDischarge : MohidDischarge
{
    public MohidEulerianDischarge()
    {
        // A new discharge starts at the Uniform level until the configuration sets another value.
        DischargeLevel = Project.MohidDischargeLevel.Uniform;
    }

    public override bool IsLagrangian => false;

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.DischargeLevel))]
    public Project.MohidDischargeLevel  DischargeLevel { get; set; }
}

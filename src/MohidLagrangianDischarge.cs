/*
 * Describes a discharge that is Lagrangian (IsLagrangian returns true), with an emission depth, a
 * surface-emission switch and a dilution time counted in whole minutes.
 */
using System.Runtime.Serialization;

namespace BriraTra.Selnoren.Mohid;

[DataContract(Namespace = "http://schemas.BriraTra.com/mohid/1.0.0")]
[LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidDischarge))]
public class MohidLagrangianDischarge : MohidDischarge
{
    public MohidLagrangianDischarge()
    {
        // New discharges default to a 60-minute dilution time and surface emission; Depth is left
        // at 0.
        DilutionTimeMinutes = 60;
        SurfaceEmission = true;
    }

    public override bool IsLagrangian => true;

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Depth))]
    public double Depth { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.SurfaceEmission))]
    public bool SurfaceEmission { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.DilutionTime))]
    public int DilutionTimeMinutes { get; set; }
}

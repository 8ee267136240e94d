/*
 * Holds the output flags for a hydrodynamic run, each one saying whether to save a quantity such
 * as water level, velocity, particle counts, beached particle counts or vertical Z.
 */
using System.Runtime.Serialization;

namespace BriraTra.Selnoren.Mohid;

[DataContract(Namespace = "http://schemas.BriraTra.com/mohid/1.0.0")]
[LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidHydrodynamic))]
public class MohidHydrodynamic
{
    /// <summary>
    /// Only two flags are set explicitly; the other three are bools left at false, so every output
    /// starts disabled.
    /// </summary>
    public MohidHydrodynamic()
    {
        SaveVelocity = false;
        SaveWaterLevel = false;
    }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.SaveWaterLevel))]
    public bool SaveWaterLevel { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.SaveVelocity))]
    public bool SaveVelocity { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.SaveNumberOfParticules))]
    public bool SaveNumberOfParticles { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.SaveNumberOfBeachedParticles))]
    public bool SaveNumberOfBeachedParticles { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.SaveVerticalZ))]
    public bool SaveVerticalZ { get; set; }
}

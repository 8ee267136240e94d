/*
 * Holds the on/off switches for the forcings of a Mohid run: tide, wind, waves, heat fluxes and
 * offshore.
 */
using System.Runtime.Serialization;

namespace BriraTra.Selnoren.Mohid;

[DataContract(Namespace = "http://schemas.BriraTra.com/mohid/1.0.0")]
[LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidForcingOptions))]
public class MohidForcingOptions
{
    /// <summary>
    /// Offshore is not assigned here, but an unassigned bool is false, so all five switches start
    /// off.
    /// </summary>
    public MohidForcingOptions()
    {
        Tide = false;
        Wind = false;
        Waves = false;
        HeatFluxes = false;
    }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Tide))]
    public bool Tide { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Wind))]
    public bool Wind { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Waves))]
    public bool Waves { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.HeatFluxes))]
    public bool HeatFluxes { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Offshore))]
    public bool Offshore { get; set; }
}

/*
 * Holds the list of Eulerian discharges as one serializable configuration item; the constructor
 * creates an empty list, so a new instance can be added to at once.
 */
using System.Runtime.Serialization;
using System.Collections.ObjectModel;

namespace BriraTra.Selnoren.Mohid;

[DataContract(Namespace = "http://schemas.BriraTra.com/mohid/1.0.0")]
[LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidDischarges))]
public class MohidEulerianDischarges
{
    public MohidEulerianDischarges()
    {
        Discharges = new Collection<MohidEulerianDischarge>();
    }
    
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Discharges))]
    public Collection<MohidEulerianDischarge> Discharges { get; set; }
}

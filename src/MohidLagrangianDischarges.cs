/*
 * Holds the list of Lagrangian discharges as one serializable configuration item; the constructor
 * creates an empty list.
 */
using System.Runtime.Serialization;
using System.Collections.ObjectModel;

namespace BriraTra.Selnoren.Mohid;

[DataContract(Namespace = "http://schemas.BriraTra.com/mohid/1.0.0")]
[LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidDischarges))]
public class MohidLagrangianDischarges
{
    public MohidLagrangianDischarges()
    {
        Discharges = new Collection<MohidLagrangianDischarge>();
    }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Discharges))]
    public Collection<MohidLagrangianDischarge> Discharges { get; set; }
}

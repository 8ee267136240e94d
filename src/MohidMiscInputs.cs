/*
 * Holds the list of miscellaneous inputs as one serializable configuration item, which starts
 * empty.
 */
using System.Runtime.Serialization;
using System.Collections.ObjectModel;

namespace BriraTra.Selnoren.Mohid;

[DataContract(Namespace = "http://schemas.BriraTra.com/mohid/1.0.0")]
[LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidMiscInputs))]
public class MohidMiscInputs
{
    public MohidMiscInputs()
    {
        Inputs = new Collection<MohidMiscInput>();
    }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Inputs))]
    public Collection<MohidMiscInput> Inputs { get; set; }
}

/*
 * Pairs a set of offshore inputs with the domain they apply to. The domain is kept in an internal
 * entity reference, serialized as "Domain" and marked RequiredEntityReference, and the Domain
 * property reads and writes through it. Inputs is marked Required but the constructor does not
 * create it, so it stays null until it is assigned or loaded.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace BriraTra.Selnoren.Mohid;

[DataContract(Namespace = "http://schemas.BriraTra.com/mohid/1.0.0")]
[LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidLangragianEulerianInputs))]
public class MohidLangragianEulerianInputs
{
    public MohidLangragianEulerianInputs()
    {
        DomainReference = new EntityReference<MohidDomain>();
    }

    [DataMember]
    [ConfigurationPersistable]
    [Required]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Inputs))]
    public MohidOffshoreInputs Inputs { get; set; }

    public MohidDomain? Domain
    {
        get
        {
            return DomainReference.Instance;
        }
        set
        {
            DomainReference.Instance = value;
        }
    }

    /// <summary>
    /// Marked internal rather than private, which lets other code in the same assembly reach the
    /// reference directly.
    /// </summary>
    [DataMember(Name="Domain")]
    [RequiredEntityReference]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Domain))]
    internal EntityReference<MohidDomain> DomainReference { get; set; }
}

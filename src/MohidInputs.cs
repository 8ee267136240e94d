/*
 * Gathers the meteorological and wave forcing inputs for a Mohid run as one collection per
 * quantity, each holding forcing inputs that may be tied to a domain. The constructor fills each
 * collection with a single default entry that has no domain assigned and a fixed default value.
 * GetByDomain is how callers pick the input for a domain: it looks for an entry tied to that exact
 * domain, falls back to the entry with no domain, and throws if neither exists. The two public
 * overloads only adapt the typed collections to the shared private lookup.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.TimeSeries;

namespace BriraTra.Selnoren.Mohid;

[DataContract(Namespace = "http://schemas.BriraTra.com/mohid/1.0.0")]
[LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidInputs))]
public class MohidInputs
{
    public MohidInputs()
    {
        WindVelocity = new Collection<MohidForcingInputVector2D>();
        AirTemperature = new Collection<MohidForcingInputDouble>();
        RelativeHumidity = new Collection<MohidForcingInputDouble>();
        SolarRadiation = new Collection<MohidForcingInputDouble>();
        CloudCover = new Collection<MohidForcingInputDouble>();

        WavePeriod = new Collection<MohidForcingInputDouble>();
        WaveDirection = new Collection<MohidForcingInputDouble>();
        WaveHeight = new Collection<MohidForcingInputDouble>();
        WaveRadiationStresses = new Collection<MohidForcingInputVector2D>();

        // Each collection starts with one entry, so a domain with no input of its own still
        // resolves through the null-domain fallback in GetByDomain.
        AddDefaultValue(WindVelocity);
        // Air temperature defaults to 20 and relative humidity to 0.7; the other scalar inputs
        // default to 0.
        AddDefaultValue(AirTemperature, 20);
        AddDefaultValue(RelativeHumidity, 0.7);
        AddDefaultValue(SolarRadiation, 0);
        AddDefaultValue(CloudCover, 0);

        AddDefaultValue(WavePeriod, 0);
        AddDefaultValue(WaveDirection, 0);
        AddDefaultValue(WaveHeight, 0);
        AddDefaultValue(WaveRadiationStresses);
    }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.WindVelocity))]
    public Collection<MohidForcingInputVector2D> WindVelocity { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.AirTemperature))]
    public Collection<MohidForcingInputDouble> AirTemperature { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.RelativeHumidity))]
    public Collection<MohidForcingInputDouble> RelativeHumidity { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.SolarRadiation))]
    public Collection<MohidForcingInputDouble> SolarRadiation { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.CloudCover))]
    public Collection<MohidForcingInputDouble> CloudCover { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.WavePeriod))]
    public Collection<MohidForcingInputDouble> WavePeriod { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.WaveDirection))]
    public Collection<MohidForcingInputDouble> WaveDirection { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.WaveHeight))]
    public Collection<MohidForcingInputDouble> WaveHeight { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.WaveRadiationStresses))]
    public Collection<MohidForcingInputVector2D> WaveRadiationStresses { get; set; }

    public IMohidForcingInput GetByDomain(Collection<MohidForcingInputDouble> inputs, MohidDomain? domain)
    {
        // Cast only adapts the element type; the lookup runs on the caller's collection as it is.
        return GetByDomain(inputs.Cast<IMohidForcingInput>(), domain);
    }

    public IMohidForcingInput GetByDomain(Collection<MohidForcingInputVector2D> inputs, MohidDomain? domain)
    {
        return GetByDomain(inputs.Cast<IMohidForcingInput>(), domain);
    }

    private IMohidForcingInput GetByDomain(IEnumerable<IMohidForcingInput> inputs, MohidDomain? domain)
    {
        // An exact domain match wins. SingleOrDefault throws InvalidOperationException if two
        // entries match, so each domain may appear at most once per collection.
        IMohidForcingInput? result = inputs.SingleOrDefault(r => r.Domain == domain);
        // Fallback: the entry whose Domain is null. Example: a collection holds a null-domain
        // default and an entry for domain A; asking for A returns the A entry, and asking for B
        // returns the default.
        result ??= inputs.SingleOrDefault(r => r.Domain == null);

        if (result == null)
        {
            // Reached only when there is no match for the domain and no null-domain entry either,
            // for example after the default entry has been removed.
            throw new NotSupportedException(StringHelper.FormatCurrentCulture(MohidResources.ForcingInputIsMissingForDomain, inputs.ToString(), domain?.Name));
        }

        return result;
    }

    private void AddDefaultValue(Collection<MohidForcingInputDouble> inputs, double defaultValue)
    {
        // Only DefaultValue is set, so the entry keeps the constructor's defaults: no domain, a
        // one-hour step and interpolation turned off.
        inputs.Add(new MohidForcingInputDouble { DefaultValue = defaultValue });
    }

    private void AddDefaultValue(Collection<MohidForcingInputVector2D> inputs)
    {
        // The vector default is whatever new Vector2D() produces; there is no explicit component
        // value.
        inputs.Add(new MohidForcingInputVector2D { DefaultValue = new Vector2D() });
    }
}

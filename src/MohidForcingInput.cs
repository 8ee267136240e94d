/*
 * Two parallel forcing-input types, one for scalar values and one for 2D vectors, add the settings
 * the Mohid interfaces need on top of the mixed-input base classes: a time step, a
 * spatial-interpolation switch and a domain. The domain is stored in an entity reference that is
 * serialized under the name "Domain", and the public Domain property reads and writes through that
 * reference. The interface members are implemented explicitly and forward to the base class, so
 * the base's time-series flags and sample queries are exposed through IMohidForcingInput without
 * changing their behaviour. Both classes have the same shape, and a change to one usually belongs
 * in the other too.
 */
using System.Runtime.Serialization;
using OndeoSystems.Em2s.TimeSeries;
using OndeoSystems.Influx.Entities;

namespace BriraTra.Selnoren.Mohid;

[DataContract(Namespace = "http://schemas.BriraTra.com/mohid/1.0.0")]
[LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidForcingInputDouble))]
public class MohidForcingInputDouble : ModelMixedInputDouble, IMohidForcingInput<double, SpatialField>
{
    public MohidForcingInputDouble()
    {
        // The reference object is created here because the Domain property reads and writes its
        // Instance without a null check.
        DomainReference = new EntityReference<MohidDomain>();
        // Defaults to one hour; the PositiveValue(false) attribute sits on this property.
        TimeStep = TimeSpan.FromHours(1);
        EnableMohidSpatialInterpolation = false;
    }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.TimeStep))]
    [PositiveValue(false)]
    public TimeSpan TimeStep { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.EnableMohidSpatialInterpolation))]
    public bool EnableMohidSpatialInterpolation { get; set; }

    /// <summary>
    /// Passes straight through to DomainReference, so setting Domain changes what is serialized
    /// under "Domain".
    /// </summary>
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
    /// Explicit implementations make the base class's flags visible through the non-generic
    /// interface.
    /// </summary>
    bool IMohidForcingInput.UseScalarTimeSeries => UseScalarTimeSeries;

    bool IMohidForcingInput.UseSpatialTimeSeries => UseSpatialTimeSeries;

    /// <summary>
    /// The private reference is the member that is persisted; the public Domain property itself has
    /// no DataMember.
    /// </summary>
    [DataMember(Name="Domain")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Domain))]
    private EntityReference<MohidDomain> DomainReference { get; set; }

    /// <summary>
    /// Forwards to the base class with the same query, so results for the interface and the base
    /// class are identical.
    /// </summary>
    DataSample<double>[] IMohidForcingInput<double, SpatialField>.GetScalarDataSamples(ModelInputDataQuery query)
    {
        return base.GetScalarDataSamples(query);
    }

    DataSample<SpatialField>[] IMohidForcingInput<double, SpatialField>.GetSpatialDataSamples(ModelInputDataQuery query)
    {
        return base.GetSpatialDataSamples(query);
    }
}

[DataContract(Namespace = "http://schemas.BriraTra.com/mohid/1.0.0")]
[LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidForcingInputVector2D))]
public class MohidForcingInputVector2D : ModelMixedInputVector2D, IMohidForcingInput<Vector2D, SpatialVector2DField>
{
    /// <summary>
    /// Same defaults as the scalar input: an empty domain reference, a one-hour step and
    /// interpolation turned off.
    /// </summary>
    public MohidForcingInputVector2D()
    {
        DomainReference = new EntityReference<MohidDomain>();
        TimeStep = TimeSpan.FromHours(1);
        EnableMohidSpatialInterpolation = false;
    }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.TimeStep))]
    [PositiveValue(false)]
    public TimeSpan TimeStep { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.EnableMohidSpatialInterpolation))]
    public bool EnableMohidSpatialInterpolation { get; set; }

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

    [DataMember(Name="Domain")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Domain))]
    private EntityReference<MohidDomain> DomainReference { get; set; }

    bool IMohidForcingInput.UseScalarTimeSeries => UseScalarTimeSeries;

    bool IMohidForcingInput.UseSpatialTimeSeries => UseSpatialTimeSeries;

    DataSample<Vector2D>[] IMohidForcingInput<Vector2D, SpatialVector2DField>.GetScalarDataSamples(ModelInputDataQuery query)
    {
        return base.GetScalarDataSamples(query);
    }

    DataSample<SpatialVector2DField>[] IMohidForcingInput<Vector2D, SpatialVector2DField>.GetSpatialDataSamples(ModelInputDataQuery query)
    {
        return base.GetSpatialDataSamples(query);
    }
}

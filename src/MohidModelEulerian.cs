/*
 * A model variant that carries Eulerian, Lagrangian and bypass discharge collections, offshore
 * inputs, and separate Eulerian and Lagrangian run configurations, and reports Lagrangian runs as
 * embedded in it. The constructor creates every collection and configuration. Discharges combines
 * the Eulerian and Lagrangian lists but not the bypass ones. Saving first runs the base series
 * synchronization, then puts back OffshoreInputs if it was cleared.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.Configuration;
using OndeoSystems.Em2s.TimeSeries;
using OndeoSystems.Influx;
using OndeoSystems.Influx.Execution;

namespace BriraTra.Selnoren.Mohid;

[DataContract(Namespace = "http://schemas.BriraTra.com/mohid/1.0.0")]
[LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidModelEulerian))]
public class MohidModelEulerian : MohidModel, IMohidModelEulerian, IMohidModelLagrangian
{
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.KeepEulerianExecutionAliveOnShutdown))]
    public bool KeepEulerianExecutionAliveOnShutdown { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.EulerianDischarges))]
    public MohidEulerianDischarges EulerianDischargesCollection { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.LangrangianDischarges))]
    public MohidLagrangianDischarges LagrangianDischargesCollection { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.BypassDischarges))]
    public MohidBypassDischarges BypassDischargesCollection { get; set; }

    /// <summary>
    /// Builds a new list on each read, Eulerian discharges first, then Lagrangian; bypass
    /// discharges are not part of it, and changes to the returned list do not reach the model.
    /// </summary>
    public override IReadOnlyList<MohidDischarge> Discharges
    {
        get
        {
            Collection<MohidDischarge> discharges = new();
            discharges.AddRange(EulerianDischarges);
            discharges.AddRange(LagrangianDischarges);
            return discharges;
        }
    }

    /// <summary>
    /// These pass-through properties read from the wrapper objects, so they throw if a wrapper has
    /// been set to null.
    /// </summary>
    public Collection<MohidEulerianDischarge> EulerianDischarges => EulerianDischargesCollection.Discharges;

    public Collection<MohidLagrangianDischarge> LagrangianDischarges => LagrangianDischargesCollection.Discharges;

    public Collection<MohidBypassDischarge> BypassDischarges => BypassDischargesCollection.BypassDischarges;

    [DataMember]
    [ConfigurationPersistable]
    [Required]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidOffshoreInputs))]
    public MohidOffshoreInputs OffshoreInputs { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.EulerianRunConfiguration))]
    public MohidRunConfiguration EulerianRunConfiguration { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.LagrangianRunConfiguration))]
    public MohidRunConfiguration LagrangianRunConfiguration { get; set; }

    /// <summary>
    /// True here and false in the Lagrangian-only variant, which is how the two kinds of model tell
    /// apart whether Lagrangian runs live inside this model.
    /// </summary>
    public bool IsEmbeddedLagragian => true;

    /// <summary>
    /// The base constructor runs first, so shared settings are in place before the variant-specific
    /// collections and configurations are added here.
    /// </summary>
    public MohidModelEulerian()
    {
        KeepEulerianExecutionAliveOnShutdown = false;
        EulerianDischargesCollection = new MohidEulerianDischarges();
        LagrangianDischargesCollection = new MohidLagrangianDischarges();
        BypassDischargesCollection = new MohidBypassDischarges();
        OffshoreInputs = new MohidOffshoreInputs();
        EulerianRunConfiguration = new MohidRunConfiguration();
        LagrangianRunConfiguration = new MohidRunConfiguration();
    }

    /// <summary>
    /// Returns a new empty list on each call, so no output series are reported through this method.
    /// </summary>
    public override IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(IExecutionEntityStore entityStore)
    {
        return new List<ITimeSeriesBase>();
    }

    /// <summary>
    /// The null check runs after the base save, so it only restores the Required OffshoreInputs on
    /// the model itself and has no effect on the domain series created during that save.
    /// </summary>
    protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
    {
        base.OnSaveInfluxEntity(context);

        if (OffshoreInputs == null)
        {
            OffshoreInputs = new MohidOffshoreInputs();
        }
    }
}

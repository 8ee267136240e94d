/*
 * A model variant that has only Lagrangian discharges and a single Lagrangian run configuration,
 * plus a list of offshore inputs held per domain. Lagrangian runs here are reported as not
 * embedded. Saving first runs the base series synchronization and then, if the per-domain list is
 * null or empty, seeds it with one entry for each domain this model owns.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.Configuration;
using OndeoSystems.Em2s.TimeSeries;
using OndeoSystems.Influx;
using OndeoSystems.Influx.Execution;

namespace BriraTra.Selnoren.Mohid;

[DataContract(Namespace = "http://schemas.BriraTra.com/mohid/1.0.0")]
[LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidModelLagrangian))]
public class MohidModelLagrangian : MohidModel, IMohidModelLagrangian
{
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.LangrangianDischarges))]
    public MohidLagrangianDischarges LagrangianDischargesCollection { get; set; }

    /// <summary>
    /// Builds a new list holding only the Lagrangian discharges on each read.
    /// </summary>
    public override IReadOnlyList<MohidDischarge> Discharges
    {
        get
        {
            Collection<MohidDischarge> discharges = new();
            discharges.AddRange(LagrangianDischarges);
            return discharges;
        }
    }

    public Collection<MohidLagrangianDischarge> LagrangianDischarges => LagrangianDischargesCollection.Discharges;

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.LagrangianRunConfiguration))]
    public MohidRunConfiguration LagrangianRunConfiguration { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidLangragianEulerianInputs))]
    public Collection<MohidLangragianEulerianInputs> LangragianEulerianInputs { get; set; }

    public bool IsEmbeddedLagragian => false;

    /// <summary>
    /// Creates the discharge wrapper, run configuration and an empty per-domain input list, so the
    /// first save seeds one entry per domain.
    /// </summary>
    public MohidModelLagrangian()
    {
        LagrangianDischargesCollection = new MohidLagrangianDischarges();
        LagrangianRunConfiguration = new MohidRunConfiguration();
        LangragianEulerianInputs = new Collection<MohidLangragianEulerianInputs>();
    }

    /// <summary>
    /// Returns a new empty list on each call.
    /// </summary>
    public override IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(IExecutionEntityStore entityStore)
    {
        return new List<ITimeSeriesBase>();
    }

    protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
    {
        base.OnSaveInfluxEntity(context);

        // Seeding happens only when the list is null or empty; once it holds any entry, domains
        // added later do not get an entry here.
        if (LangragianEulerianInputs == null || LangragianEulerianInputs.Count == 0)
        {
            LangragianEulerianInputs ??= new Collection<MohidLangragianEulerianInputs>();

            foreach (MohidDomain domain in context.GetEntities<MohidDomain>()
                                                  .Where(d => d.ModelId == Id)
                                                  .ToList())
            {
                // Skips a domain that already has an entry with the same domain id, so one domain
                // never receives two entries.
                if (LangragianEulerianInputs.FirstOrDefault(d => d.DomainReference.Id == domain.Id) == null)
                {
                    // Each new entry links the domain to its own fresh, default offshore inputs.
                    LangragianEulerianInputs.Add(new MohidLangragianEulerianInputs
                    {
                        Domain = domain,
                        Inputs = new MohidOffshoreInputs()
                    });
                }
            }
        }
    }
}

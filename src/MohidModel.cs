/*
 * An abstract, persisted model configuration that bundles run settings and sub-configurations,
 * names its working directory, pulls its content from an uploaded asset file, and keeps each of
 * its domains' spatial result series in step with its output flags. On every save,
 * OnSaveInfluxEntity takes the domains whose ModelId equals this model's Id and, for each output
 * variable, calls one of two create-or-delete helpers. Each helper finds an existing series by
 * data source type, variable and result type. It then adds the series when the flag is on and none
 * exists, fills in a missing grid, or deletes the series when the flag is off. GetDomains flattens
 * the domain tree under this model through the recursive PopulateDomains. Subclasses supply the
 * Discharges list.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.Configuration;
using OndeoSystems.Em2s.TimeSeries;
using OndeoSystems.Influx;
using OndeoSystems.Influx.Configuration;
using OndeoSystems.Influx.Entities;
using OndeoSystems.Influx.Execution;
using Suez.Em2s.Configuration.Services;
using BriraTra.Selnoren.Mohid.Configuration;

namespace BriraTra.Selnoren.Mohid;

/// <summary>
/// Serialized under a fixed contract name and namespace that persisted data must match; the
/// Eulerian and Lagrangian variants derive from it and add their own discharge sets and run
/// configurations.
/// </summary>
[DataContract(Name = nameof(MohidModel), Namespace = "http://schemas.BriraTra.com/mohid/1.0.0")]
[LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidModel))]
public abstract class MohidModel : Model, IAssetSynchronizationEntity
{
    /// <summary>
    /// Validated to 1–50 days; the constructor sets 10, which an out-of-range value would fail
    /// validation against.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [Range(1, 50)]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.RunHistoryRetentionDays))]
    public int RunHistoryRetentionDays { get; set; }

    /// <summary>
    /// Validated to 0–50 hours; the constructor leaves it at 0.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [Range(0, 50)]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.HindcastOffsetHours))]
    public int HindcastOffsetHours { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Hydrodynamic))]
    public MohidHydrodynamic Hydrodynamic { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.WaterProperties))]
    public MohidWaterProperties WaterProperties { get; set; }

    /// <summary>
    /// Required members are always given an instance by the constructor, so a freshly created model
    /// passes the Required check.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [Required]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.ForcingOptions))]
    public MohidForcingOptions ForcingOptions { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [Required]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.ForcingInputs))]
    public MohidInputs Inputs { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidMiscInputs))]
    public MohidMiscInputs MiscsInputsCollection { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Outputs))]
    public MohidOutputs Outputs { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [Required]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.ModelComputeDependency))]
    public ModelComputeDependencies ModelComputeDependency { get; set; }

    /// <summary>
    /// The Eulerian variant returns its Eulerian then Lagrangian discharges, and the Lagrangian
    /// variant returns only Lagrangian ones; both build a new list on each read.
    /// </summary>
    public abstract IReadOnlyList<MohidDischarge> Discharges { get; }

    /// <summary>
    /// Marked persistable for configuration storage but not a DataMember, so data contract
    /// serialization leaves it out.
    /// </summary>
    [ConfigurationPersistable]
    public byte[] ZippedModel { get; set; }

    /// <summary>
    /// Every sub-configuration is created here so that OnSaveInfluxEntity can read Hydrodynamic and
    /// WaterProperties flags without first creating them.
    /// </summary>
    public MohidModel()
    {
        RunHistoryRetentionDays = 10;
        HindcastOffsetHours = 0;
        ModelComputeDependency = new ModelComputeDependencies();
        WaterProperties = new MohidWaterProperties();
        Hydrodynamic = new MohidHydrodynamic();
        ForcingOptions = new MohidForcingOptions();
        Inputs = new MohidInputs();
        MiscsInputsCollection = new MohidMiscInputs();
        Outputs = new MohidOutputs();
    }

    /// <summary>
    /// Constant for every instance of this type.
    /// </summary>
    public bool RequiresInput => true;

    /// <summary>
    /// Falls back from Mnemonic to Name to Id, skipping values that are null, empty or whitespace,
    /// and passes the chosen one through the file-name sanitizer; e.g. Mnemonic "  " with Name
    /// "Bay" yields the sanitized "Bay".
    /// </summary>
    public string GetModelDirectoryName()
    {
        if (!string.IsNullOrWhiteSpace(Mnemonic))
        {
            return PathHelper.GetValidStringForFileName(Mnemonic);
        }

        if (!string.IsNullOrWhiteSpace(Name))
        {
            return PathHelper.GetValidStringForFileName(Name);
        }

        return PathHelper.GetValidStringForFileName(Id.ToString());
    }

    /// <summary>
    /// The import service applies the uploaded file content to the entities under this model's Id
    /// and records its changes in the import context; the added, updated and deleted sets are read
    /// only after Update returns, because they come from that context.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public async Task<AssetProviderSynchronizationResult> SynchronizeAsync(AssetConnectorContext context)
    {
        ImportContext importContext = new(ServiceProvider.GetService<IConfigurationApplication>());
        ServiceProvider.GetService<IMohidImportService>().Update(importContext, Id, context.AssetConnectorFileContent);

        IEnumerable<EntityBase> addedEntities = importContext.GetAddedEntities();
        IEnumerable<EntityBase> updatedEntities = importContext.GetUpdatedEntities();
        IEnumerable<Guid> deletedEntities = importContext.GetDeletedEntities();

        return AssetProviderSynchronizationResultBuilder.Create()
                                                        .WithAddedEntities(addedEntities)
                                                        .WithUpdatedEntities(updatedEntities)
                                                        .WithDeletedEntities(deletedEntities)
                                                        .Build();
    }

    /// <summary>
    /// Returns every descendant of this model, not just direct children; see PopulateDomains for
    /// the order.
    /// </summary>
    internal IList<MohidDomain> GetDomains(IEnumerable<MohidDomain> nonFilteredDomains)
    {
        List<MohidDomain> domains = new();
        PopulateDomains(nonFilteredDomains, Id, domains);
        return domains;
    }

    /// <summary>
    /// The base save logic runs first, then each domain owned by this model gets its scalar and
    /// vector result series added, completed or removed according to the current flags.
    /// </summary>
    protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
    {
        base.OnSaveInfluxEntity(context);

        foreach (MohidDomain domain in context.GetEntities<MohidDomain>()
                                              .Where(d => d.ModelId == Id)
                                              .ToList())
        {
            // Water level, velocity and vertical Z are Eulerian results driven by the hydrodynamic
            // save flags; velocity goes through the vector helper because it is stored as a 2D
            // vector series.
            CreateOrDeleteSpatialTimeSeries(
                context,
                domain,
                MohidResources.WaterLevel,
                MohidResultType.Eulerian,
                MohidVariableType.WaterLevel,
                Hydrodynamic.SaveWaterLevel);

            CreateOrDeleteSpatialVectorTimeSeries(
                context,
                domain,
                MohidResources.Velocity,
                MohidResultType.Eulerian,
                MohidVariableType.Velocity,
                Hydrodynamic.SaveVelocity);

            CreateOrDeleteSpatialTimeSeries(
                context,
                domain,
                MohidResources.VerticalZ,
                MohidResultType.Eulerian,
                MohidVariableType.VerticalZ,
                Hydrodynamic.SaveVerticalZ);

            // Particle counts use the Lagrangian result type and, unlike the per-property series
            // below, are handled whether or not the domain supports Lagrangian results.
            CreateOrDeleteSpatialTimeSeries(
                context,
                domain,
                MohidResources.NumberOfParticles,
                MohidResultType.Lagrangian,
                MohidVariableType.NumberOfParticules,
                Hydrodynamic.SaveNumberOfParticles);

            CreateOrDeleteSpatialTimeSeries(
                context,
                domain,
                MohidResources.NumberOfBeachedParticles,
                MohidResultType.Lagrangian,
                MohidVariableType.NumberOfBeachedParticules,
                Hydrodynamic.SaveNumberOfBeachedParticles);

            // A property counts as active only if its spatial save flag is set and the domain's
            // Eulerian info lists its MohidName; e.g. SaveSpatialData true but a name missing from
            // the list deletes the property's series.
            foreach (MohidWaterProperty waterProperty in WaterProperties.AllProperties)
            {
                bool isWaterPropertyActivated = waterProperty.SaveSpatialData && domain.EulerianInfo.ActivatedWaterProperties.Contains(waterProperty.MohidName);

                CreateOrDeleteSpatialTimeSeries(
                    context,
                    domain,
                    waterProperty.Name,
                    MohidResultType.Eulerian,
                    waterProperty.VariableType,
                    isWaterPropertyActivated);

                // The Lagrangian copy, named with a " - [LAG]" suffix, is created or deleted only
                // for domains that support Lagrangian results; on other domains any such series is
                // left as it is.
                if (domain.IsLagrangianSupported)
                {
                    CreateOrDeleteSpatialTimeSeries(
                        context,
                        domain,
                        waterProperty.Name + " - [LAG]",
                        MohidResultType.Lagrangian,
                        waterProperty.VariableType,
                        isWaterPropertyActivated);
                }
            }
        }
    }

    /// <summary>
    /// Adds, completes or removes one scalar spatial series for a domain, so repeated saves never
    /// create duplicates and reflect flag changes both ways.
    /// </summary>
    private static void CreateOrDeleteSpatialTimeSeries(
        IInfluxEntitySaveChangesContext context,
        MohidDomain domain,
        string name,
        MohidResultType resultType,
        MohidVariableType variableType,
        bool create)
    {
        // Get time series
        ObjectCriteria criteria = new();
        criteria.Types.Add(typeof(SpatialTimeSeries));
        criteria.Properties.Add(new ObjectPropertyCriteria("Parent", domain.Id));

        // The match uses only the data source's variable and result type among the domain's
        // children, not the name; the name is applied only when a series is created, so an
        // existing series keeps whatever name it has.
        SpatialTimeSeries timeSeries = context.GetChildren<SpatialTimeSeries>(domain.Id)
                                              .FirstOrDefault(t => t.Source is MohidSpatialDataSource source
                                                                     && source.VariableType == variableType
                                                                     && source.ModelType == resultType);

        // Three outcomes: flag on and no series adds one; flag on and series without a grid gets
        // the domain grid and is updated; flag off and series present deletes it. Flag on with a
        // grid already set changes nothing.
        if (create)
        {
            if (timeSeries == null)
            {
                // Create parent series if needed
                timeSeries = new SpatialTimeSeries
                {
                    Name = name,
                    Parent = domain,
                    Source = new MohidSpatialDataSource { ModelType = resultType, VariableType = variableType },
                    SpatialGrid = domain.Grid
                };

                context.Repository.Add(timeSeries);
            }
            else if (timeSeries.SpatialGrid == null)
            {
                timeSeries.SpatialGrid = domain.Grid;
                context.Repository.Update(timeSeries);
            }
        }
        else if (timeSeries != null)
        {
            context.Repository.Delete(timeSeries);
        }
    }

    /// <summary>
    /// Vector counterpart of CreateOrDeleteSpatialTimeSeries, matching on the 2D vector data source
    /// type and following the same three outcomes.
    /// </summary>
    private static void CreateOrDeleteSpatialVectorTimeSeries(
        IInfluxEntitySaveChangesContext context,
        MohidDomain domain,
        string name,
        MohidResultType resultType,
        MohidVariableType variableType,
        bool create)
    {
        // Get time series
        ObjectCriteria criteria = new();
        criteria.Types.Add(typeof(SpatialVector2DTimeSeries));
        criteria.Properties.Add(new ObjectPropertyCriteria("Parent", domain.Id));

        SpatialVector2DTimeSeries timeSeries = context.GetChildren<SpatialVector2DTimeSeries>(domain.Id)
                                                      .FirstOrDefault(t => t.Source is MohidSpatialVector2DDataSource source
                                                                     && source.VariableType == variableType
                                                                     && source.ModelType == resultType);

        if (create)
        {
            if (timeSeries == null)
            {
                // Create parent series if needed
                timeSeries = new SpatialVector2DTimeSeries
                {
                    Name = name,
                    Parent = domain,
                    Source = new MohidSpatialVector2DDataSource { ModelType = resultType, VariableType = variableType },
                    SpatialGrid = domain.Grid
                };

                context.Repository.Add(timeSeries);
            }
            else if (timeSeries.SpatialGrid == null)
            {
                // Only the grid is filled in; the name and source of the existing vector series
                // are not touched.
                timeSeries.SpatialGrid = domain.Grid;
                context.Repository.Update(timeSeries);
            }
        }
        else if (timeSeries != null)
        {
            context.Repository.Delete(timeSeries);
        }
    }

    /// <summary>
    /// Appends all direct children of parentId, then recurses into each child in turn; e.g. root
    /// with children A and B, where A has A1, gives [A, B, A1]. Every domain in the input needs a
    /// non-null Parent, and the parent links must form a tree for the recursion to end.
    /// </summary>
    private static void PopulateDomains(IEnumerable<MohidDomain> nonFilteredDomains, Guid parentId, List<MohidDomain> list)
    {
        List<MohidDomain> subs = nonFilteredDomains.Where(e => e.Parent.Id == parentId).ToList();
        list.AddRange(subs);
        subs.ForEach(d => PopulateDomains(nonFilteredDomains, d.Id, list));
    }
}

/*
 * Counterpart of MohidSpatialDataSource for two-component vector fields, built on
 * ModelDataSource<SpatialVector2DField> with the same result kind and variable settings.
 */
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.Configuration;
using OndeoSystems.Influx;
using OndeoSystems.Influx.TimeSeries;
using OndeoSystems.Em2s.TimeSeries;
using System.Runtime.Serialization;

namespace BriraTra.Selnoren.Mohid
{
  /// <summary>
  /// Reuses the MohidSpatialDataSource display name resource, so both source kinds show the same
  /// label.
  /// </summary>
  [DataContract(Namespace = Consts.DataContractNamespace)]
  [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidSpatialDataSource))]
  public class MohidSpatialVector2DDataSource : ModelDataSource<SpatialVector2DField>
  {
    #region Constructors

    public MohidSpatialVector2DDataSource()
    {
      
    }

    #endregion Constructors

    #region Properties

    [ConfigurationPersistable]
    public MohidResultType ModelType { get; set; }

    [ConfigurationPersistable]
    public MohidVariableType VariableType { get; set; }

    #endregion Properties
  }
}

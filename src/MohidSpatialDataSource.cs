/*
 * Extends ModelSpatialDataSource with the result kind and the variable that a spatial data source
 * refers to.
 */
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.Configuration;
using OndeoSystems.Influx;
using OndeoSystems.Influx.TimeSeries;
using System.Runtime.Serialization;

namespace BriraTra.Selnoren.Mohid
{
  [DataContract(Namespace = Consts.DataContractNamespace)]
  [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidSpatialDataSource))]
  public class MohidSpatialDataSource : ModelSpatialDataSource
  {
    #region Constructors

    public MohidSpatialDataSource()
    {
      
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Without DataMember these two properties stay out of the data contract and are persisted only
    /// through ConfigurationPersistable.
    /// </summary>
    [ConfigurationPersistable]
    public MohidResultType ModelType { get; set; }

    [ConfigurationPersistable]
    public MohidVariableType VariableType { get; set; }

    #endregion Properties
  }
}

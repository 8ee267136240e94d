/*
 * Describes one point at which time series output is requested; instances are kept in
 * MohidOutputs.TimeSeries.
 */
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.Configuration;
using System.Runtime.Serialization;

namespace BriraTra.Selnoren.Mohid
{
  /// <summary>
  /// Configuration of a time series output point
  /// </summary>
  [DataContract(Namespace = Consts.DataContractNamespace)]
  [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidTimeSeriesOutput))]
  public class MohidTimeSeriesOutput
  {
    #region Constructors

    /// <summary>
    /// Leaves Name null and X, Y and Depth at 0, so a new point has no name and sits at the origin
    /// until its fields are set.
    /// </summary>
    public MohidTimeSeriesOutput()
    {

    }

    #endregion Constructors

    #region Properties

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Name))]
    public string Name { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.X))]
    public double X { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Y))]
    public double Y { get; set; }

    /// <summary>
    /// Depth is an integer while X and Y are doubles, so fractional depths cannot be stored.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Depth))]
    public int Depth { get; set; }

    #endregion Properties
  }
}

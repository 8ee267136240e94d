/*
 * Holds how often the model writes spatial results and restart files, and which point locations
 * get time series output at their own interval, with defaults set in the constructor.
 */
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.Configuration;
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace BriraTra.Selnoren.Mohid
{
  /// <summary>
  /// Configuration of output flags and time step
  /// </summary>
  [DataContract(Namespace = Consts.DataContractNamespace)]
  [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidOutputs))]
  public class MohidOutputs
  {
    #region Constructors

    /// <summary>
    /// Creates new ModelOutputs object used for specifying what model outputs are saved.
    /// </summary>
    public MohidOutputs()
    {
      // Defaults: spatial output and restart files every hour, point time series every 10 minutes.
      OutputInterval = TimeSpan.FromHours(1.0);
      RestartFilesInterval = TimeSpan.FromHours(1.0);
      // Starts empty rather than null so callers can add points directly.
      TimeSeries = new Collection<MohidTimeSeriesOutput>();
      TimeSeriesOutputInterval = TimeSpan.FromMinutes(10);
    }

    #endregion Constructors

    #region Properties

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.RestartFilesInterval))]
    public TimeSpan RestartFilesInterval { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.OutputInterval))]
    public TimeSpan OutputInterval { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.TimeSeriesOutputInterval))]
    public TimeSpan TimeSeriesOutputInterval { get; set; }


    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.TimeSeries))]
    public Collection<MohidTimeSeriesOutput> TimeSeries { get; set; }


    /// <summary>
    /// False both when the list is empty and when it was replaced by null through the public
    /// setter, so callers can test this instead of checking TimeSeries themselves.
    /// </summary>
    public bool HasScalarTimeSeries { get { return TimeSeries != null && TimeSeries.Count > 0; } }
    #endregion Properties
  }
}

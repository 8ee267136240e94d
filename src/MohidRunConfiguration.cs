using OndeoSystems.Em2s;
using OndeoSystems.Em2s.Configuration;
using OndeoSystems.Influx;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;

namespace BriraTra.Selnoren.Mohid
{
  /// <summary>
  /// This class contains run related configuration.
  /// </summary>
  [DataContract(Namespace = Consts.DataContractNamespace)]
[LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidRunConfiguration))]
  public class MohidRunConfiguration
  {
    #region Constructors

    /// <summary>
    /// Defaults run a 12 hour forecast after an 8 hour spin-up, scheduled every 12 hours.
    /// </summary>
    public MohidRunConfiguration()
    {
      ForecastHours = 12;
      SpinupPeriodHours = 8;
      InfluxScheduler = new InfluxSchedulerConfiguration() { Period = new PeriodSpan(12, PeriodSpanUnit.Hour) };
      // The continuous schedule starts with the scheduler's own defaults and is Required, so it
      // must not be set to null.
      ContiniousSchedule = new InfluxSchedulerConfiguration();
    }

    #endregion Constructors

    #region Properties

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.ForecastHours))]
    public int ForecastHours { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.SpinupPeriodHours))]
    public int SpinupPeriodHours { get; set; }

    /// <summary>
    /// Gets or sets configuration for Influx scheduler.
    /// This property should be used if model runs are defined by configuration. Do not change this property
    /// from inside the model, as the scheduler creates always a new model instance.
    /// Changes done to model will be overwritten.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Schedule))]
    public InfluxSchedulerConfiguration InfluxScheduler { get; set; }

    /// <summary>
    /// Gets or sets configuration for Influx scheduler.
    /// This property should be used if model runs are defined by configuration. Do not change this property
    /// from inside the model, as the scheduler creates always a new model instance.
    /// Changes done to model will be overwritten.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.ContiniousSchedule))]
    [Required]
    public InfluxSchedulerConfiguration ContiniousSchedule { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.EnableTimeOut))]
    public bool EnableTimeOut { get; set; }

    /// <summary>
    /// Must be positive by the PositiveValue attribute; it is only relevant when EnableTimeOut is
    /// set.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.TimeoutRatio))]
    [PositiveValue(false)]
    public double TimeoutRatio { get; set; }
    #endregion Properties
  }
}

using OndeoSystems.Em2s;
using OndeoSystems.Em2s.Configuration;
using OndeoSystems.Em2s.TimeSeries;
using OndeoSystems.Influx;
using OndeoSystems.Influx.Entities;
using OndeoSystems.Influx.TimeSeries;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace BriraTra.Selnoren.Mohid
{
  /// <summary>
  /// Offshore boundary forcing for one scalar, taken from a spatial time series when one is
  /// referenced, with DefaultValue as the configured fallback.
  /// </summary>
  [DataContract(Namespace = Consts.DataContractNamespace)]
  [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidOffshoreForcingInputDouble))]
  public class MohidOffshoreForcingInputDouble : IContextualValidatableObject
  {
    #region Constructors

    /// <summary>
    /// Both references are created empty so Validate and the TimeSeries accessors can read Id and
    /// Instance without null checks on a fresh object.
    /// </summary>
    public MohidOffshoreForcingInputDouble()
    {
      TimeSeriesReference = new EntityReference<SpatialTimeSeries>();
      GridNodeDepthTimeSeriesReference = new EntityReference<SpatialTimeSeries>();
    }

    #endregion Constructors

    #region Properties

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.DefaultValue))]
    public double DefaultValue { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.InputDataType))]
    public ModelInputDataSamplesTypes InputDataType { get; set; }

    public SpatialTimeSeries TimeSeries
    {
      get { return TimeSeriesReference.Instance; }
      set { TimeSeriesReference.Instance = value; }
    }

    public SpatialTimeSeries GridNodeDepthTimeSeries
    {
      get { return GridNodeDepthTimeSeriesReference.Instance; }
      set { GridNodeDepthTimeSeriesReference.Instance = value; }
    }

    /// <summary>
    /// Only the references are serialized, under the public property names, so the contract keeps
    /// "TimeSeries" while the resolved instance stays out of the data.
    /// </summary>
    [DataMember(Name = "TimeSeries")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.TimeSeries))]
    private EntityReference<SpatialTimeSeries> TimeSeriesReference { get; set; }

    [DataMember(Name = "GridNodeDepthTimeSeries")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.GridNodeDepthTimeSeries))]
    private EntityReference<SpatialTimeSeries> GridNodeDepthTimeSeriesReference { get; set; }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Samples are fetched up to endTime plus 24 hours, then cut so that only one sample at or
    /// after endTime is kept as the closing value.
    /// </summary>
    public DataSample<SpatialField>[] GetSpatialDataSamples(DateTime startTime, DateTime endTime, TimeSpan maximumLookupPeriod, SpatialTimeSeries timeSeries)
    {
      // Decision logic:
      // Our boundary tide file is in time zero based and we include 24 hours
      // afterwards, so that we can get the value for MeteoWind time that is shifted by
      // MeteoWindInputOffset (user defined).
      // When we are going to deal with station TimeSeries - values on RequestPeriod
      // start and wind TimeSeries that is shifted wind values might be available.
      // Since some station files may misss some data on request period start time or shorter than
      // request period for opendap met data we search in the extra 24 hour period
      // for those values.

      DateTime actualEndTime = endTime.AddHours(24);

      // LatestValid uses the best-valid lookup bounded by maximumLookupPeriod; any other type
      // takes plain valid samples.
      var values = InputDataType == ModelInputDataSamplesTypes.LatestValid
             ? timeSeries.GetBestValidDataSamples(startTime, actualEndTime, true, true, maximumLookupPeriod)
             : timeSeries.GetValidDataSamples(startTime, actualEndTime, true);

      // Keeps only samples strictly before endTime; the closing sample is added below from the
      // wider fetch.
      var filteredValues = values.Where(v => v.Time < endTime).ToList();

      // With samples at 10:00 and 11:00, endTime 12:00 and the next sample at 13:30, the result is
      // 10:00, 11:00, 13:30. An empty list also gets the first sample at or after endTime, if one
      // exists.
      if (filteredValues.Count == 0 || filteredValues.Last().Time != endTime)
      {
        // Take the first sample at or after endTime
        var closingSample = values.FirstOrDefault(v => v.Time >= endTime);
        // If nothing lies at or after endTime within the extra 24 hours, the result ends before
        // endTime or is empty.
        if (closingSample != null)
        {
          filteredValues.Add(closingSample);
        }
      }

      return filteredValues.ToArray();
    }

    /// <summary>
    /// A selected forcing time series is only usable with a grid node depth series; choosing
    /// neither passes.
    /// </summary>
    public void Validate(IObjectValidationContext context)
    {
      // If TimeSeries is selected then check GridNodeDepthTimeSeries
      if (TimeSeriesReference.Id.HasValue)
      {
        if (!GridNodeDepthTimeSeriesReference.Id.HasValue)
        {
          context.AddError(new ObjectValidationError(ObjectValidationErrorType.RequiredValueMissing, MohidResources.GridNodeDepthTimeSeriesRequired));
        }
      }
    }


    #endregion Methods
  }
}

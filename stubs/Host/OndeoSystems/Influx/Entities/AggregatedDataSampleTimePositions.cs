// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx.Entities
{
    /// <summary>Where in its interval an aggregated sample is stamped.</summary>
    public enum AggregatedDataSampleTimePositions
    {
        Start,
        Centered,
        End
    }
}

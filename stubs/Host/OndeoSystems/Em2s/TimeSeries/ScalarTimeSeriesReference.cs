// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s.TimeSeries
{
    /// <summary>Reference to a <see cref="ScalarTimeSeries"/>.</summary>
    public class ScalarTimeSeriesReference : EntityReference<ScalarTimeSeries>
    {
    }
}

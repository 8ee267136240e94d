// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx
{
    /// <summary>Unit of a <see cref="PeriodSpan"/>.</summary>
    public enum PeriodSpanUnit
    {
        Hour
    }
}

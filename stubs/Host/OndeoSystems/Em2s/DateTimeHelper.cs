// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s
{
    /// <summary>Current-time helpers.</summary>
    public static class DateTimeHelper
    {
        /// <summary>Gets the current UTC time without its fraction of a second.</summary>
        public static DateTime UtcNowInSeconds => DateTime.UtcNow.RoundToSeconds();
    }
}

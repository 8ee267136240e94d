// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s
{
    /// <summary>Rounding and comparison of times.</summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Rounds the time down to a whole multiple of the interval, keeping its kind
        /// (14:20 with one hour gives 14:00).
        /// </summary>
        public static DateTime RoundDate(this DateTime time, TimeSpan interval) =>
            new DateTime(time.Ticks - time.Ticks % interval.Ticks, time.Kind);

        /// <summary>Drops the fraction of a second.</summary>
        public static DateTime RoundToSeconds(this DateTime time) => time.RoundDate(TimeSpan.FromSeconds(1));

        /// <summary>Gets whether the UTC time lies before the current UTC time.</summary>
        public static bool IsLowerThanCurrentUtcTime(this DateTime time) => time < DateTime.UtcNow;
    }
}

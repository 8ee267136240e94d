using System;
using System.Globalization;

namespace BriraTra.Selnoren.Mohid.Project
{
    internal static class MohidConverter
    {
        /// <summary>
        /// Converts a value to a Mohid supported time format.
        /// </summary>
        /// <param name="time">The time value.</param>
        /// <returns>A string format for time in Mohid.</returns>
        public static string ToMohidTime(DateTime time)
        {
            // Fractional seconds carry the milliseconds, so 5 seconds and 250 ms are written as
            // 5.25.
            double seconds = time.Second + time.Millisecond / 1000.0;

            return string.Format(
                CultureInfo.InvariantCulture,
                "{0} {1} {2} {3} {4} {5}",
                time.Year,
                time.Month,
                time.Day,
                time.Hour,
                time.Minute,
                seconds);
        }

        /// <summary>
        /// Converts a Mohid time string to a date time value.
        /// </summary>
        /// <param name="time">The time string in mohid format (space separated date parts).</param>
        /// <returns>DateTime.</returns>
        /// <exception cref="InvalidOperationException"></exception>
        public static DateTime FromMohidTime(string time)
        {
            // Parts are split on single spaces, so repeated spaces create empty parts and the
            // count check fails.
            var parts = time.Split(' ');

            if (parts.Length != 6)
            {
                throw new InvalidOperationException();
            }

            double seconds = double.Parse(parts[5], CultureInfo.InvariantCulture);
            int wholeSeconds = Convert.ToInt32(Math.Floor(seconds));
            // Milliseconds are rounded from the fraction and added after construction, so a value
            // like 59.9996 rounds up to the next second.
            int decimalMilliseconds = Convert.ToInt32((seconds - wholeSeconds) * 1000);

            // The result is always marked UTC, while ToMohidTime writes the fields without looking
            // at the kind.
            return new DateTime(
                int.Parse(parts[0], CultureInfo.InvariantCulture),
                int.Parse(parts[1], CultureInfo.InvariantCulture),
                int.Parse(parts[2], CultureInfo.InvariantCulture),
                int.Parse(parts[3], CultureInfo.InvariantCulture),
                int.Parse(parts[4], CultureInfo.InvariantCulture),
                wholeSeconds,
                0,
                DateTimeKind.Utc).AddMilliseconds(decimalMilliseconds);
        }
    }
}

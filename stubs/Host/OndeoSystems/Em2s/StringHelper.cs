// Plain stand-in of the forecasting platform.
using System.Globalization;

namespace OndeoSystems.Em2s
{
    /// <summary>String helpers.</summary>
    public static class StringHelper
    {
        /// <summary>Formats with the current culture.</summary>
        public static string FormatCurrentCulture(this string format, params object[] args) =>
            string.Format(CultureInfo.CurrentCulture, format, args);
    }
}

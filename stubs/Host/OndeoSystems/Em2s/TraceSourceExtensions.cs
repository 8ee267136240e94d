// Plain stand-in of the forecasting platform.
using System.Diagnostics;

namespace OndeoSystems.Em2s
{
    /// <summary>Creating and writing to trace sources.</summary>
    public static class TraceSourceExtensions
    {
        public static TraceSource Create(string name) => new(name);

        public static void TraceVerbose(this TraceSource source, string message) =>
            source.TraceEvent(TraceEventType.Verbose, 0, message);

        public static void TraceWarning(this TraceSource source, string message) =>
            source.TraceEvent(TraceEventType.Warning, 0, message);
    }
}

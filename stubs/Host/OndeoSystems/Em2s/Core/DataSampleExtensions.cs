// Plain stand-in of the forecasting platform.
using OndeoSystems.Em2s.TimeSeries;

namespace OndeoSystems.Em2s.Core
{
    /// <summary>Checks on data samples.</summary>
    public static class DataSampleExtensions
    {
        /// <summary>True when the sample holds a number (not NaN).</summary>
        public static bool IsValidAndNotMissing(this DataSample<double> sample) => !double.IsNaN(sample.Value);

        /// <summary>True when both components hold a number (not NaN).</summary>
        public static bool IsValidAndNotMissing(this DataSample<Vector2D> sample) => !double.IsNaN(sample.Value.X) && !double.IsNaN(sample.Value.Y);
    }
}

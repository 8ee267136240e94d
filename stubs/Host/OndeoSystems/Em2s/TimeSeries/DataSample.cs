// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s.TimeSeries
{
    /// <summary>A value at a time.</summary>
    public class DataSample<T>
    {
        public DataSample(DateTime time, T value)
        {
            Time = time;
            Value = value;
        }

        public DateTime Time { get; }

        public T Value { get; }
    }
}

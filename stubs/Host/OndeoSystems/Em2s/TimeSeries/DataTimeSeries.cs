// Plain stand-in of the forecasting platform.
using System.Runtime.Serialization;

using OndeoSystems.Influx.TimeSeries;

namespace OndeoSystems.Em2s.TimeSeries
{
    /// <summary>A time series that keeps its samples in time order, one per time.</summary>
    [DataContract]
    public abstract class DataTimeSeries<T> : TimeSeriesBase
    {
        private readonly SortedList<DateTime, DataSample<T>> samples = [];
        private ModelDataSource<T> source;

        /// <summary>Gets the samples in time order.</summary>
        public IEnumerable<DataSample<T>> DataSamples => samples.Values;

        /// <summary>Gets or sets the source that computes this series; it saves its samples here.</summary>
        public ModelDataSource<T> Source
        {
            get => source;
            set
            {
                source = value;
                if (value != null)
                {
                    value.Owner = this;
                }
            }
        }

        /// <summary>Adds the samples; a sample at a time already present replaces it. The time of forecast is not kept.</summary>
        public void SaveDataSamples(IEnumerable<DataSample<T>> dataSamples, DateTime timeOfForecast)
        {
            foreach (var sample in dataSamples)
            {
                samples[sample.Time] = sample;
            }
        }
    }
}

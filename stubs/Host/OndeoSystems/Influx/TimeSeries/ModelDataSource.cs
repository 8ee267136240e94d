// Plain stand-in of the forecasting platform.
using System.Runtime.Serialization;

using OndeoSystems.Em2s.TimeSeries;

namespace OndeoSystems.Influx.TimeSeries
{
    /// <summary>Source of a time series computed by a model.</summary>
    [DataContract]
    public class ModelDataSource<T>
    {
        /// <summary>Gets the series this source is set on.</summary>
        internal DataTimeSeries<T> Owner { get; set; }

        /// <summary>Saves the samples into the series this source is set on.</summary>
        public void SaveDataSamples(DataSample<T>[] samples, DateTime timeOfForecast)
        {
            if (Owner == null)
            {
                throw new InvalidOperationException("The data source is not set on a time series.");
            }

            Owner.SaveDataSamples(samples, timeOfForecast);
        }
    }
}

// Plain stand-in of the forecasting platform.
using OndeoSystems.Em2s.TimeSeries;

namespace OndeoSystems.Influx.Entities
{
    /// <summary>A time series given to a mixed model input, with the samples it takes from it.</summary>
    public class ModelMixedInputTimeSeries
    {
        public ModelMixedInputTimeSeries(ModelInputDataSamplesTypes inputDataType, TimeSeriesBase timeSeries)
        {
            InputDataType = inputDataType;
            TimeSeries = timeSeries;
        }

        public ModelInputDataSamplesTypes InputDataType { get; }

        public TimeSeriesBase TimeSeries { get; }
    }
}

// Plain stand-in of the forecasting platform.
using System.Runtime.Serialization;

using OndeoSystems.Em2s.TimeSeries;
using OndeoSystems.Influx.Execution;

namespace OndeoSystems.Influx.Entities
{
    /// <summary>Base of the model entities.</summary>
    [DataContract]
    public abstract class Model : InfluxEntity
    {
        private readonly List<DataSample<bool>> faultSamples = [];

        [DataMember]
        public string Mnemonic { get; set; }

        /// <summary>Gets or sets the platform services the model may use; set by the platform.</summary>
        public IServiceProvider ServiceProvider { get; set; }

        /// <summary>Gets the fault flags recorded by <see cref="SaveModelFaultTimeSeries"/>, in the order saved.</summary>
        public IReadOnlyList<DataSample<bool>> FaultSamples => faultSamples;

        public abstract IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(IExecutionEntityStore entityStore);

        /// <summary>Records whether the model was at fault at the time.</summary>
        public void SaveModelFaultTimeSeries(DateTime time, bool isFault, IComputeDispatcherFactory computeDispatcherFactory) =>
            faultSamples.Add(new DataSample<bool>(time, isFault));
    }
}

// Plain stand-in of the forecasting platform.
using System.Xml.Linq;
using OndeoSystems.Em2s;

namespace OndeoSystems.Influx.Execution
{
    // Inside the namespace, so that Model names the entity, not the OndeoSystems.Influx.Model namespace.
    using OndeoSystems.Influx.Entities;

    /// <summary>
    /// Record of one run of a model, whatever the model type; the repository keeps these and
    /// stores each kind's own fields through <see cref="SerializeExtraInformation"/>.
    /// </summary>
    public abstract class ModelExecutionBase
    {
        /// <summary>Gets or sets the identifier the repository gives the execution.</summary>
        public int Id { get; set; }

        public Model Model { get; set; }

        public string Name { get; set; }

        public DateTime ForecastTime { get; set; }

        public TimeSpan Hindcast { get; set; }

        public TimeSpan Forecast { get; set; }

        /// <summary>Gets or sets the execution this one starts from; null for none.</summary>
        public int? PreviousRunId { get; set; }

        public string Errors { get; set; }

        public string Messages { get; set; }

        /// <summary>Gets whether the execution ended successfully; false until it ends.</summary>
        public bool Success { get; set; }

        /// <summary>Gets when the execution ended; null while it has not.</summary>
        public DateTime? SystemEndTime { get; set; }

        public abstract string RunDirectory { get; }

        /// <summary>Ends the execution now with the outcome.</summary>
        public void ExecutionEnd(bool success)
        {
            Success = success;
            SystemEndTime = DateTimeHelper.UtcNowInSeconds;
        }

        /// <summary>Writes the fields of a derived kind; the base has none.</summary>
        public virtual void SerializeExtraInformation(XElement element)
        {
        }

        /// <summary>Reads back what <see cref="SerializeExtraInformation"/> wrote.</summary>
        public virtual void DeserializeExtraInformation(XElement element)
        {
        }
    }
}

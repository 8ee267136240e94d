// Plain stand-in of the forecasting platform.
using System.Xml.Linq;

namespace OndeoSystems.Influx.Execution
{
    // Inside the namespace, so that Model names the entity, not the OndeoSystems.Influx.Model namespace.
    using OndeoSystems.Influx.Entities;

    /// <summary>
    /// In-memory execution store. Each save keeps the stored form of the execution (its common
    /// fields and what <see cref="ModelExecutionBase.SerializeExtraInformation"/> writes); each read
    /// builds a new execution from that form.
    /// </summary>
    public class ModelExecutionRepository : IModelExecutionRepository
    {
        private readonly Dictionary<int, (Type Type, XElement Element)> stored = [];
        private readonly Dictionary<Guid, Model> models = [];
        private int lastId;

        /// <summary>Returns the model's executions whose forecast time lies in the period (both ends included), by forecast time.</summary>
        public IEnumerable<T> GetModelExecution<T>(ModelExecutionCriteria criteria)
            where T : ModelExecutionBase
        {
            lock (stored)
            {
                return stored.Values.Where(s => typeof(T).IsAssignableFrom(s.Type))
                             .Select(s => (T)Load(s.Type, s.Element))
                             .Where(e => e.Model.Id == criteria.Model.Id && e.ForecastTime >= criteria.StartTime && e.ForecastTime <= criteria.EndTime)
                             .Where(e => !criteria.OnlySuccessful || e.Success)
                             .OrderBy(e => e.ForecastTime).ThenBy(e => e.Id)
                             .ToList();
            }
        }

        /// <summary>Returns the executions of every model whose forecast time lies in the period.</summary>
        public IEnumerable<ModelExecutionInformation> GetModelExecutionHistory(ModelExecutionHistoryCriteria criteria)
        {
            lock (stored)
            {
                return stored.Values.Select(s => Load(s.Type, s.Element))
                             .Where(e => e.ForecastTime >= criteria.StartTime && e.ForecastTime <= criteria.EndTime)
                             .OrderBy(e => e.ForecastTime)
                             .Select(e => new ModelExecutionInformation { ModelId = e.Model.Id, Success = e.Success, ForecastTime = e.ForecastTime })
                             .ToList();
            }
        }

        public T CreateNewModelExecution<T>(Model model, string name, DateTime forecastTime)
            where T : ModelExecutionBase, new()
        {
            var execution = new T { Model = model, Name = name, ForecastTime = forecastTime };
            lock (stored)
            {
                execution.Id = ++lastId;
                Save(execution);
            }

            return execution;
        }

        public void Save(ModelExecutionBase execution)
        {
            var extraInformation = new XElement("ExtraInformation");
            execution.SerializeExtraInformation(extraInformation);
            var element = new XElement("ModelExecution",
                                       new XAttribute("Id", execution.Id),
                                       new XAttribute("Model", execution.Model.Id),
                                       new XAttribute("Name", execution.Name ?? string.Empty),
                                       new XAttribute("ForecastTime", execution.ForecastTime),
                                       new XAttribute("Hindcast", execution.Hindcast),
                                       new XAttribute("Forecast", execution.Forecast),
                                       new XAttribute("Success", execution.Success),
                                       execution.PreviousRunId is int previousRunId ? new XAttribute("PreviousRunId", previousRunId) : null,
                                       execution.SystemEndTime is DateTime endTime ? new XAttribute("SystemEndTime", endTime) : null,
                                       execution.Errors != null ? new XElement("Errors", execution.Errors) : null,
                                       execution.Messages != null ? new XElement("Messages", execution.Messages) : null,
                                       extraInformation);
            lock (stored)
            {
                models[execution.Model.Id] = execution.Model;
                stored[execution.Id] = (execution.GetType(), element);
            }
        }

        /// <summary>Deletes the model's executions of type <typeparamref name="T"/> whose forecast time is before the time.</summary>
        public void DeleteHistory<T>(DateTime olderThan, Model model)
            where T : ModelExecutionBase
        {
            lock (stored)
            {
                foreach (var id in GetModelExecution<T>(new ModelExecutionCriteria(model, DateTime.MinValue, olderThan, false))
                                   .Where(e => e.ForecastTime < olderThan).Select(e => e.Id).ToList())
                {
                    stored.Remove(id);
                }
            }
        }

        private ModelExecutionBase Load(Type type, XElement element)
        {
            var execution = (ModelExecutionBase)Activator.CreateInstance(type);
            execution.Id = (int)element.Attribute("Id");
            execution.Model = models[(Guid)element.Attribute("Model")];
            execution.Name = (string)element.Attribute("Name");
            execution.ForecastTime = (DateTime)element.Attribute("ForecastTime");
            execution.Hindcast = (TimeSpan)element.Attribute("Hindcast");
            execution.Forecast = (TimeSpan)element.Attribute("Forecast");
            execution.Success = (bool)element.Attribute("Success");
            execution.PreviousRunId = (int?)element.Attribute("PreviousRunId");
            execution.SystemEndTime = (DateTime?)element.Attribute("SystemEndTime");
            execution.Errors = (string)element.Element("Errors");
            execution.Messages = (string)element.Element("Messages");
            execution.DeserializeExtraInformation(element.Element("ExtraInformation"));
            return execution;
        }
    }
}

/*
 * Describes the upstream models a Mohid computation depends on and how long to wait for them.
 * WaitForDependencies polls the model execution history every five seconds through
 * IsDependenciesReached. It stops when every listed model has a successful run in the window that
 * starts at the forecast time, and it reports progress and honours cancellation while it waits.
 * When the wait runs out, it either returns or throws, depending on
 * ContinueExecutionIfDelayReached. GetLastForecastTimeOfExternalModels works on a supplied history
 * and pulls the forecast time back to the latest time that all dependencies have reached.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.Configuration;
using OndeoSystems.Influx;
using OndeoSystems.Influx.Entities;
using OndeoSystems.Influx.Execution;

namespace BriraTra.Selnoren.Mohid
{
    [DataContract(Namespace = Consts.DataContractNamespace)]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.ModelComputeDependencies))]
    public class ModelComputeDependencies
    {
        /// <summary>
        /// Pause between polls, in milliseconds, passed to Thread.Sleep; it is fixed and not
        /// persisted.
        /// </summary>
        private readonly int waitDelay = 5000;
        public ModelComputeDependencies()
        {
            // Starts empty; with no models, every dependency check succeeds at once.
            ModelsCollection = [];

            // A zero delay disables the time out
            WaitingDelay = TimeSpan.Zero;
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Enable))]
        [PositiveValue(true)]
        public bool Enable { get; set; }

        /// <summary>
        /// Maximum time to wait for the dependencies
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.WaitingDelay))]
        [PositiveValue(true)]
        public TimeSpan WaitingDelay { get; set; }

        /// <summary>
        /// If true when the delay is reached the execution continues
        /// If false the task is cancelled
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.ContinueExecutionIfDelayReached))]
        [PositiveValue(true)]
        public bool ContinueExecutionIfDelayReached { get; set; }

        /// <summary>
        /// Exposes the items of the private, serialized ModelsCollection.
        /// </summary>
        public IList<Model> Models => ModelsCollection.Collection;

        [DataMember(Name = "Models")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Inputs))]
        private EntityCollection<Model> ModelsCollection { get; set; }

        /// <summary>
        /// Returns the earliest of the original forecast time and each model's latest successful
        /// forecast time in the history; models with no successful run are skipped. Example:
        /// original 12:00, model A last succeeded at 06:00 and model B at 18:00 gives 06:00,
        /// because a later time never replaces the current value.
        /// </summary>
        internal DateTime GetLastForecastTimeOfExternalModels(DateTime originalForecastTime,
                                                              IEnumerable<ModelExecutionInformation> history)
        {
            var lastForecastTime = originalForecastTime;
            foreach (var model in Models)
            {
                var modelSimulations = history.Where(c => c.ModelId == model.Id && c.Success).ToList();
                if (modelSimulations.Count != 0)
                {
                    var dependeceLastForecastTime = modelSimulations.Max(d => d.ForecastTime);
                    if (dependeceLastForecastTime < lastForecastTime)
                    {
                        lastForecastTime = dependeceLastForecastTime;
                    }
                }
            }

            return lastForecastTime;
        }

        internal void WaitForDependencies(IInfluxTaskExecutionContext context,
                                          DateTime forecastTime,
                                          TaskProgress waitingTask)
        {
            // Now and the deadline are taken once before the loop; now is refreshed only after
            // each sleep.
            var now = DateTime.Now;
            var targetTime = now + WaitingDelay;

            // A zero delay disables the time out
            if (WaitingDelay != TimeSpan.Zero)
            {
                while (now <= targetTime)
                {
                    if (IsDependenciesReached(context, forecastTime))
                    {
                        return;
                    }

                    // Reports the elapsed share of the wait as a percentage. Example: a 60 s delay
                    // with 45 s left reports 100 - 45*100/60 = 25.
                    waitingTask.ReportProgress(100 - (targetTime - now).TotalSeconds * 100 / WaitingDelay.TotalSeconds);

                    // Blocks the calling thread, and cancellation is checked only after the sleep,
                    // so a cancel can take up to five seconds to take effect.
                    Thread.Sleep(waitDelay);

                    context.CancellationToken.ThrowIfCancellationRequested();
                    now = DateTime.Now;
                }
            }
            else
            {
                // With no time out, the dependencies are checked exactly once and nothing waits.
                if (IsDependenciesReached(context, forecastTime))
                {
                    return;
                }
            }

            // Reached when the deadline passed or the single check failed. Returning lets
            // execution go on without the dependencies.
            if (!ContinueExecutionIfDelayReached)
            {
                throw
                    new ApplicationException(MohidResources.ExecutionCancelledNoDependenciesReached);
            }
        }

        /// <summary>
        /// Loads the execution history from forecastTime to one year later. Each model in Models
        /// needs at least one successful execution in that history, and the first model without one
        /// makes the result false.
        /// </summary>
        private bool IsDependenciesReached(IInfluxTaskExecutionContext context, DateTime forecastTime)
        {
            var history = context.ModelExecutionRepository
            .GetModelExecutionHistory(new ModelExecutionHistoryCriteria
            {
                StartTime = forecastTime,
                EndTime = forecastTime.AddYears(1),
                LoadAllSimulations = false,
                DisplayOnlyModelsVisibleToUser = false
            });

            foreach (var model in Models)
            {
                var modelSimulations = history.Where(c => c.ModelId == model.Id && c.Success).ToList();
                if (modelSimulations.Count == 0)
                {
                    return false;
                }
            }

            return true;
        }
    }
}

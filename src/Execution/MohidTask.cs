/*
 * Runs one model run of a given type, either on a schedule, by a user with edited parameters, or
 * as a startup recovery. Execute always prunes old execution records first. It then either resumes
 * an unfinished Eulerian run at startup or builds a MohidRunStartInfo and hands it to MohidRun.
 * User options persist in a per-model config file: GetUserRunDefaultOptions offers them, a manual
 * run saves them back, and GetDefaultRunOptions merges them with the model's current discharges.
 * Hindcast length comes from the most recent earlier execution of the same kind, and failures are
 * recorded on an execution record before being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using OndeoSystems.Em2s;
using OndeoSystems.Influx;
using OndeoSystems.Influx.Entities;
using OndeoSystems.Influx.Execution;
using OndeoSystems.Influx.Execution.TasksManagement;
using BriraTra.Selnoren.Mohid.Project;
namespace BriraTra.Selnoren.Mohid.Execution
{
    public class MohidTask : ITaskWithUserOptions
    {
        private readonly MohidModel model;
        private readonly List<MohidDomain> domains;
        private readonly MohidRunConfiguration runConfiguration;
        private readonly MohidModelType runType;
        private readonly IModelExecutionRepository modelExecutionRepository;
        private readonly string optionsFileName;
        public MohidTask(MohidModel model, IEnumerable<MohidDomain> domains, MohidRunConfiguration runConfiguration, MohidModelType runType, IModelExecutionRepository modelExecutionRepository)
        {
            this.model = model;
            this.domains = domains.ToList();
            this.runConfiguration = runConfiguration;
            this.runType = runType;
            this.modelExecutionRepository = modelExecutionRepository;
            // The options file is named by run kind, so Eulerian and Lagrangian runs of one model
            // keep separate saved options.
            optionsFileName = Path.Combine(MohidEnvironment.GetModelDirectory(model.Name), this.IsLagrangian ? "Lagrangian.config" : "Eulerian.config");
            // Creating the directory up front lets a later MohidRunOptions.SaveToFile write the
            // file without checking again.
            if (!Directory.Exists(Path.GetDirectoryName(optionsFileName)))
                Directory.CreateDirectory(Path.GetDirectoryName(optionsFileName));
        }
        private bool IsLagrangian
        {
            get
            {
                // Any type other than Eulerian is treated as Lagrangian, matching
                // MohidRunStartInfo.IsLagrangianRun.
                return runType != MohidModelType.Eulerian;
            }
        }
        public void Execute(IInfluxTaskExecutionContext context)
        {
            // History cleanup runs on every call, including startup calls that do nothing else.
            this.CleanupHistory(context);
            if (context.IsStartupTask)
            {
                // At startup, only Eulerian tasks try to resume an unfinished run; a Lagrangian
                // startup call just cleans up.
                if (runType == MohidModelType.Eulerian)
                    this.TryToRecoverEulerianRun(context);
            }
            else
            {
                this.ExecuteRun(context);
            }
        }
        public TaskUserParameters GetUserRunDefaultOptions()
        {
            // The suggested forecast time is the current UTC time rounded to the hour, moved back
            // by HindcastOffsetHours; for example, 14:00 with an offset of 3 gives 11:00.
            DateTime defaultForecastTime = DateTimeExtensions.RoundDate(DateTime.UtcNow, TimeSpan.FromHours(1)).AddHours(-model.HindcastOffsetHours);
            // user options and previous related model
            if (runType == MohidModelType.Eulerian && model.ModelComputeDependency.Enable)
            {
                // For a dependent Eulerian model, execution history within a year either side is
                // read, so the forecast time can follow the latest forecast of the models it
                // depends on.
                var modelExecuctionHistory = modelExecutionRepository.GetModelExecutionHistory(new ModelExecutionHistoryCriteria { StartTime = defaultForecastTime.AddYears(-1), EndTime = defaultForecastTime.AddYears(1), LoadAllSimulations = false, DisplayOnlyModelsVisibleToUser = false });
                defaultForecastTime = model.ModelComputeDependency.GetLastForecastTimeOfExternalModels(defaultForecastTime, modelExecuctionHistory).RoundDate(TimeSpan.FromHours(1));
            }
            MohidRunUserParameters result = new MohidRunUserParameters
            {
                TimeOfForecast = defaultForecastTime,
                DefaultWaterProperties = this.model.WaterProperties,
                OriginalForcingOptions = this.model.ForcingOptions,
                HindcastHours = runConfiguration.SpinupPeriodHours,
                ForecastHours = runConfiguration.ForecastHours + model.HindcastOffsetHours,
                IsLagrangianRun = IsLagrangian,
                Options = this.GetDefaultRunOptions()
            };
            var criteria = new ModelExecutionCriteria(model, defaultForecastTime.AddDays(-10), defaultForecastTime, true);
            // Only executions of the same kind from the last 10 days count; the last one returned
            // is taken.
            var previousModelExecution = modelExecutionRepository.GetModelExecution<MohidModelExecution>(criteria).Where(r => r.IsLagrangianRun == IsLagrangian).LastOrDefault();
            if (previousModelExecution != null)
            {
                // The hindcast reaches back to the previous run's forecast time, rounded up to
                // whole hours; a gap of 5.5 hours becomes 6.
                result.HindcastHours = Convert.ToInt32(Math.Ceiling((result.TimeOfForecast - previousModelExecution.ForecastTime).TotalHours));
                result.MinimalHindcastHours = result.HindcastHours;
            }
            else
            {
                // With no earlier run to continue from, every domain must cold start, using the
                // configured spin-up length.
                result.ColdStart = ColdStartType.AllDomains;
                result.HindcastHours = this.runConfiguration.SpinupPeriodHours;
                result.MinimalHindcastHours = result.HindcastHours;
            }
            result.MinimalHindcastHours = result.HindcastHours;
            result.DefaultWaterProperties = this.model.WaterProperties;
            return result;
        }
        private MohidRunOptions GetDefaultRunOptions()
        {
            MohidRunOptions defaultRunOptions = new MohidRunOptions();
            // Saved options replace the blank defaults when the file exists; otherwise an empty
            // option set is merged below.
            if (File.Exists(optionsFileName))
                defaultRunOptions = MohidRunOptions.LoadFromFile(optionsFileName);
            //merge discharges
            Collection<UserDischarge> newConfiguredDischarges = new Collection<UserDischarge>();
            // Saved entries are matched to the model's discharges by name. An entry marked as
            // overriding is kept whole. Otherwise a fresh copy from the model is used, keeping
            // only the saved enabled flag. Saved names the model no longer has are dropped.
            if (defaultRunOptions.ConfiguredDischarges.Count > 0)
            {
                foreach (var modelDischarge in model.Discharges.Where(md => md.IsLagrangian == IsLagrangian).ToList())
                {
                    var userDischarge = defaultRunOptions.ConfiguredDischarges.FirstOrDefault(x => x.Name == modelDischarge.Name);
                    if (userDischarge != null)
                    {
                        if (userDischarge.OverrideDefaultSetting)
                            newConfiguredDischarges.Add(userDischarge);
                        else
                            newConfiguredDischarges.Add(new UserDischarge(modelDischarge) { IsEnabled = userDischarge.IsEnabled });
                    }
                    else
                    {
                        newConfiguredDischarges.Add(new UserDischarge(modelDischarge));
                    }
                }
            }
            else
            {
                // With nothing saved, each discharge of this run kind comes straight from the
                // model.
                newConfiguredDischarges = new Collection<UserDischarge>(this.model.Discharges.Where(d => d.IsLagrangian == IsLagrangian).Select(d => new UserDischarge(d)).ToList());
            }
            foreach (UserDischarge discharge in newConfiguredDischarges)
            {
                // Times are normalized to UTC and whole seconds so that options saved and later
                // reloaded compare consistently.
                discharge.StartTime = discharge.StartTime.ToUniversalTime().RoundToSeconds();
                discharge.EndTime = discharge.EndTime.ToUniversalTime().RoundToSeconds();
            }
            // Sorting by name gives a stable order regardless of how the model lists its
            // discharges.
            defaultRunOptions.ConfiguredDischarges = new Collection<UserDischarge>(newConfiguredDischarges.OrderBy(c => c.Name).ToList());
            return defaultRunOptions;
        }
        private bool IsMohidProjectValid(string path)
        {
            try
            {
                // Building the project is used as the validity probe. Only invalid data and
                // missing files count as invalid; any other exception propagates to the caller.
                new MohidProject(path, this.runType);
                return true;
            }
            catch (InvalidDataException)
            {
                return false;
            }
            catch (FileNotFoundException)
            {
                return false;
            }
        }
        private MohidModelExecution GetPreviousModelExecution(DateTime timeOfForecast)
        {
            var criteria = new ModelExecutionCriteria(this.model, timeOfForecast.AddDays(-10), timeOfForecast, true);
            // Ordering by Id makes the last element the most recently created matching execution.
            return this.modelExecutionRepository.GetModelExecution<MohidModelExecution>(criteria).Where(r => r.IsLagrangianRun == IsLagrangian).OrderBy(r => r.Id).LastOrDefault();
        }
        private void CopyDischargesOptions(MohidRunStartInfo startInfo)
        {
            startInfo.ConfiguredDischarges = new Collection<MohidDischarge>();
            startInfo.ManualDischarges = new Collection<UserDischarge>();
            // Enabled configured discharges that override the model's settings are treated like
            // manual ones, because their own values must be used.
            startInfo.ManualDischarges.AddRange(startInfo.Options.ConfiguredDischarges.Where(c => c.IsEnabled && c.OverrideDefaultSetting));
            startInfo.ManualDischarges.AddRange(startInfo.Options.ManualDischarges.Where(c => c.IsEnabled));
            // Enabled discharges that do not override are replaced by the model's own definition;
            // a name with no match for this run kind is skipped.
            foreach (UserDischarge connetedDischarge in startInfo.Options.ConfiguredDischarges.Where(c => !c.OverrideDefaultSetting && c.IsEnabled).ToList())
            {
                var baseDischarge = startInfo.Model.Discharges.FirstOrDefault(x => x.Name == connetedDischarge.Name && x.IsLagrangian == IsLagrangian);
                if (baseDischarge != null)
                    startInfo.ConfiguredDischarges.Add(baseDischarge);
            }
            // remover descargas lagrangianas sem caudal definido
            if (IsLagrangian)
            {
                // A Lagrangian discharge with constant flow of zero releases nothing, so it is
                // removed. ToList snapshots the matches first, so the collection is not changed
                // while it is being enumerated.
                startInfo.ConfiguredDischarges.Where(d => d.Flow.UseTimeSeries == false && d.Flow.DefaultValue == 0).ToList().ForEach(d => startInfo.ConfiguredDischarges.Remove(d));
            }
        }
        /// <summary>
        /// Execute a Mohid Run
        /// </summary>
        /// <param name="context"></param>
        private void ExecuteRun(IInfluxTaskExecutionContext context)
        {
            // Start info is built before the try block, so the catch block can always read its
            // times and type.
            MohidRunStartInfo startInfo = this.GetRunStartInfo(context);
            string executionName = startInfo.IsLagrangianRun ? ExecutionResources.LagrangianRunName.FormatCurrentCulture(this.model.Name) : ExecutionResources.EulerianRunName.FormatCurrentCulture(this.model.Name);
            MohidModelExecution execution = null;
            try
            {
                MohidProject previousProject = null;
                int? previousModelId = null;
                // Both of these cold-start settings keep a hot start somewhere, so a usable
                // previous run is mandatory. Without one, the run fails through the catch block
                // below.
                if (startInfo.ColdStart == ColdStartType.None || startInfo.ColdStart == ColdStartType.ChildrenOnly)
                {
                    // check previous run
                    var criteria = new ModelExecutionCriteria(model, startInfo.TimeOfForecast.AddDays(-10), startInfo.TimeOfForecast, true);
                    // Only earlier runs that started at or before the new start time qualify, so
                    // their saved state can cover the new start; the highest Id wins.
                    var previosExecution = modelExecutionRepository.GetModelExecution<MohidModelExecution>(criteria).Where(r => r.IsLagrangianRun == IsLagrangian).Where(r => r.ForecastTime - r.Hindcast <= startInfo.StartTime).OrderBy(r => r.Id).LastOrDefault();
                    if (previosExecution != null && IsMohidProjectValid(previosExecution.RunDirectory))
                    {
                        previousModelId = previosExecution.Id;
                        previousProject = new MohidProject(previosExecution.RunDirectory, this.runType);
                        // The flag limits hot-start loading to what ChildrenOnly needs, in line
                        // with MohidRunStartInfo.UsesHotStart.
                        startInfo.HotStartupFiles = MohidHotStartupFiles.LoadFromProject(previousProject, startInfo.StartTime, startInfo.ColdStart == ColdStartType.ChildrenOnly);
                    }
                    if (previousProject == null)
                        throw new InvalidOperationException(ExecutionResources.UnableToLoadPreviousRun);
                }
                // When both spans are zero, no execution is created and nothing runs;
                // GetRunStartInfo only ever zeroes the forecast.
                if (startInfo.Hindcast != TimeSpan.Zero || startInfo.Forecast != TimeSpan.Zero)
                {
                    startInfo.TimeOfForecast.IsLowerThanCurrentUtcTime();
                    execution = context.ModelExecutionRepository.CreateNewModelExecution<MohidModelExecution>(model, executionName, startInfo.TimeOfForecast);
                    execution.IsLagrangianRun = startInfo.IsLagrangianRun;
                    execution.Hindcast = startInfo.Hindcast;
                    execution.Forecast = startInfo.Forecast;
                    execution.PreviousRunId = previousModelId;
                    // The execution is saved before discharges are copied and the run starts, so a
                    // later failure has a stored record to update.
                    context.ModelExecutionRepository.Save(execution);
                    this.CopyDischargesOptions(startInfo);
                    MohidRun run = new MohidRun(startInfo, context, execution, previousProject);
                    run.Execute();
                }
            }
            catch (Exception ex)
            {
                // A failure before the record exists still gets one, so every failed attempt
                // leaves an entry with its error.
                if (execution == null)
                {
                    // the execution can be null if it fails before to create it at the database
                    // in this situation, we must create a new one in order to register the error
                    execution = context.ModelExecutionRepository.CreateNewModelExecution<MohidModelExecution>(model, executionName, startInfo.TimeOfForecast);
                    execution.IsLagrangianRun = startInfo.IsLagrangianRun;
                    execution.Hindcast = startInfo.Hindcast;
                    execution.Forecast = startInfo.Forecast;
                }
                execution.Errors = ex.ToString();
                execution.ExecutionEnd(false);
                context.ModelExecutionRepository.Save(execution);
                // A fault time series is written only for genuine failures, not for a cancelled
                // task; the exception is rethrown either way.
                if (!context.CancellationToken.IsCancellationRequested)
                    this.model.SaveModelFaultTimeSeries(DateTimeHelper.UtcNowInSeconds, true, context.ComputeDispatcherFactory);
                throw;
            }
        }
        private MohidRunStartInfo GetRunStartInfo(IInfluxTaskExecutionContext context)
        {
            // Same default as GetUserRunDefaultOptions, but based on the context's current time
            // rather than the wall clock.
            DateTime defaultForecastTime = context.CurrentTime.RoundDate(TimeSpan.FromHours(1)).AddHours(-model.HindcastOffsetHours);
            MohidRunStartInfo startInfo = new MohidRunStartInfo(this.model, this.domains, this.runType)
            {
                TimeOfForecast = defaultForecastTime,
                Options = this.GetDefaultRunOptions(),
                Hindcast = TimeSpan.FromHours(this.runConfiguration.SpinupPeriodHours),
                Forecast = TimeSpan.FromHours(this.runConfiguration.ForecastHours + model.HindcastOffsetHours)
            };
            // Parameters of this type mean a user started the run by hand; their values replace
            // the scheduled defaults, and their options are saved as the next defaults.
            var userParams = context.Parameters as MohidRunUserParameters;
            if (userParams != null)
            {
                startInfo.IsManualExecution = true;
                startInfo.Hindcast = TimeSpan.FromHours(userParams.HindcastHours);
                startInfo.Forecast = TimeSpan.FromHours(userParams.ForecastHours);
                startInfo.ColdStart = userParams.ColdStart;
                startInfo.Options = userParams.Options;
                startInfo.TimeOfForecast = userParams.TimeOfForecast.ToUniversalTime();
                MohidRunOptions.SaveToFile(optionsFileName, userParams.Options);
            }
            else
            {
                var previousModelExecution = this.GetPreviousModelExecution(defaultForecastTime);
                if (previousModelExecution != null)
                {
                    // As for the user defaults, the hindcast covers the gap since the previous
                    // run's forecast time, rounded up to whole hours.
                    var hindcast = Convert.ToInt32(Math.Ceiling((startInfo.TimeOfForecast - previousModelExecution.ForecastTime).TotalHours));
                    startInfo.Hindcast = TimeSpan.FromHours(hindcast);
                }
                // Under a continuous schedule, the current time is aligned to the scheduler's
                // period and offset in local time, rounded to the hour, and converted back to UTC.
                if (runConfiguration.ContiniousSchedule.Enable)
                {
                    defaultForecastTime = context.CurrentTime;
                    defaultForecastTime = defaultForecastTime.ToLocalTime();
                    defaultForecastTime = defaultForecastTime.Subtract(runConfiguration.InfluxScheduler.Period.Offset).RoundDate(runConfiguration.InfluxScheduler.Period.TimeSpan);
                    defaultForecastTime = defaultForecastTime.Add(runConfiguration.InfluxScheduler.Period.Offset).RoundDate(TimeSpan.FromHours(1));
                    defaultForecastTime = defaultForecastTime.ToUniversalTime();
                    DateTime windowStartTime = defaultForecastTime.AddHours(-model.HindcastOffsetHours);
                    // If this kind of run already produced a forecast longer than one hour in the
                    // window, the forecast is dropped and this run covers only its hindcast.
                    if (modelExecutionRepository.GetModelExecution<MohidModelExecution>(new ModelExecutionCriteria(model, windowStartTime, context.CurrentTime.RoundDate(TimeSpan.FromHours(1)), true)).Where(r => r.IsLagrangianRun == IsLagrangian).Where(r => r.Forecast.TotalHours > 1).LastOrDefault() != null)
                    {
                        startInfo.Forecast = TimeSpan.Zero;
                    }
                }
            }
            return startInfo;
        }
        /// <summary>
        /// Try to Recover unfinished previous run
        /// </summary>
        /// <param name="context"></param>
        private void TryToRecoverEulerianRun(IInfluxTaskExecutionContext context)
        {
            var criteria = new ModelExecutionCriteria(model, context.CurrentTime.AddDays(-10), context.CurrentTime, false);
            // Looks for the latest Eulerian execution in the last 10 days that never recorded a
            // system end time.
            var execution = modelExecutionRepository.GetModelExecution<MohidModelExecution>(criteria).Where(r => !r.IsLagrangianRun).Where(r => !r.SystemEndTime.HasValue).LastOrDefault();
            if (execution != null)
            {
                // The stored window and run directory are reused, so the recovery continues the
                // same run rather than starting a new one.
                var startInfo = new MohidRunStartInfo(this.model, this.domains, this.runType)
                {
                    TimeOfForecast = execution.ForecastTime,
                    Options = this.GetDefaultRunOptions(),
                    Hindcast = execution.Hindcast,
                    Forecast = execution.Forecast,
                    RunDirectory = execution.RunDirectory
                };
                MohidRun run = new MohidRun(startInfo, context, execution);
                run.TryToRecoverEulerianRun();
            }
        }
        private void CleanupHistory(IInfluxTaskExecutionContext context)
        {
            // Execution records older than the model's retention period, counted back from the
            // context's current time, are deleted.
            context.ModelExecutionRepository.DeleteHistory<MohidModelExecution>(context.CurrentTime.AddDays(-model.RunHistoryRetentionDays), model);
        }
    }
}

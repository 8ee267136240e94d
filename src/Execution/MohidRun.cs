/*
 * Drives one Mohid run for an Influx task: waiting for dependencies, writing input files, running
 * the model as a remote compute job, optionally consolidating MPI domains, importing outputs, and
 * persisting the MohidModelExecution record. The first constructor serves fresh runs through
 * Execute. The second wraps a saved execution for TryToRecoverEulerianRun, which reattaches to the
 * job identifier and machine that Execute saved right after submitting. Both paths end the same
 * way: close progress, save results, mark the execution successful, store it in the repository,
 * and write the fault time series with false. Cancellation is checked between stages and inside
 * 500 ms polling loops; when an Eulerian job is kept alive, the run returns false and nothing
 * further is saved.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using OndeoSystems.ComputeManager.Client;
using OndeoSystems.Em2s;
using OndeoSystems.Influx;
using OndeoSystems.Influx.Execution;
using BriraTra.Selnoren.Mohid.Project;

namespace BriraTra.Selnoren.Mohid.Execution
{
    internal class MohidRun
    {
        private const string ErrorAndMessagesLogFileName = "Error_and_Messages_1.log";

        /// <summary>
        /// Shared by all instances for trace output of run start, process start and run end.
        /// </summary>
        private static readonly System.Diagnostics.TraceSource TraceSource = Consts.Create();

        private readonly MohidModel model;
        private readonly MohidRunStartInfo startInfo;
        private readonly IInfluxTaskExecutionContext context;
        private readonly MohidProject previousMohidProjectRun;
        private readonly MohidModelExecution modelExecution;

        public MohidRun(MohidRunStartInfo startInfo, IInfluxTaskExecutionContext context,
                        MohidModelExecution modelExecution, MohidProject previousMohidProjectRun)
        {
            this.model = startInfo.Model;
            this.startInfo = startInfo;
            this.context = context;
            this.modelExecution = modelExecution;
            this.previousMohidProjectRun = previousMohidProjectRun;

            // Creates the run directory up front so SaveRunInformation and the input file writer
            // have somewhere to write.
            if (!Directory.Exists(this.modelExecution.RunDirectory))
            {
                Directory.CreateDirectory(this.modelExecution.RunDirectory);
            }

            // Execute(TaskProgress) and SaveResults build MohidProject from
            // startInfo.RunDirectory, so copying the path here keeps the project and the execution
            // record pointing at the same folder.
            this.startInfo.RunDirectory = this.modelExecution.RunDirectory;
        }

        /// <summary>
        /// Recovery constructor: it neither creates the directory nor sets startInfo.RunDirectory.
        /// ReattachToRemoteProcess reads the stored directory from the execution record instead.
        /// </summary>
        public MohidRun(MohidRunStartInfo startInfo, IInfluxTaskExecutionContext context,
                        MohidModelExecution existingModelExecution)
        {
            this.model = startInfo.Model;
            this.startInfo = startInfo;
            this.context = context;
            this.modelExecution = existingModelExecution;
        }

        public void Execute()
        {
            TraceSource.TraceInformation(StringHelper.FormatCurrentCulture(ExecutionResources.StartingMohidRun,
                                                                           startInfo.Model.Name,
                                                                           startInfo.TimeOfForecast,
                                                                           startInfo.Hindcast.TotalHours,
                                                                           startInfo.Forecast.TotalHours,
                                                                           startInfo.ColdStart));

            context.Progress.ReportOperation(StringHelper.FormatCurrentCulture(ExecutionResources.RunTimesInformation,
                                                                               startInfo.TimeOfForecast,
                                                                               startInfo.Hindcast.TotalHours,
                                                                               startInfo.Forecast.TotalHours));

            // The consolidation executable is checked before any waiting or file writing, so a bad
            // configuration fails early. The exception message is the path, with an inner
            // ApplicationException carrying the explanation.
            if (this.startInfo.Options.UseMpiDomainConsolidation &&
                !File.Exists(MohidEnvironment.MpiDomainConsolidationExecutable))
            {
                throw new FileNotFoundException(MohidEnvironment.MpiDomainConsolidationExecutable,
                                                new ApplicationException(
                                                                         MohidResources
                                                                            .MissingMpiDomainConsolidationExecutable));
            }

            this.WaitForModelsDependencies();

            // Clears any subtasks added by the dependency wait so the three stages below stand
            // alone.
            context.Progress.SubTasks.Clear();

            var preparation = context.Progress.CreateSubTask(ExecutionResources.Initialization, 5);
            var execution = context.Progress.CreateSubTask(ExecutionResources.Execute, 100);
            var saving = context.Progress.CreateSubTask(ExecutionResources.Saving, 5);

            this.PrepareInputFiles(preparation);

            // The report is written after the input files and before the remote job starts, so it
            // is present even if execution fails.
            this.modelExecution.SaveRunInformation();
            preparation.SubTasks.Clear();
            preparation.ReportEnd();

            // Last cancellation check before a remote job is submitted.
            context.CancellationToken.ThrowIfCancellationRequested();

            // Execute(TaskProgress) returns false only when cancellation leaves an Eulerian job
            // running. In that case saving, ExecutionEnd and the repository save are all skipped,
            // so the stored record keeps the job identifier and machine for later recovery.
            // Exceptions are not caught in this method.
            if (this.Execute(execution))
            {
                execution.ReportEnd();

                context.CancellationToken.ThrowIfCancellationRequested();

                this.SaveResults(saving);

                saving.ReportEnd();

                // ExecutionEnd runs before the save so the persisted record already holds the end
                // state.
                this.modelExecution.ExecutionEnd(true);

                context.ModelExecutionRepository.Save(this.modelExecution);

                // The false flag marks a successful run; the failure path in
                // TryToRecoverEulerianRun passes true.
                model.SaveModelFaultTimeSeries(DateTimeHelper.UtcNowInSeconds, false, context.ComputeDispatcherFactory);

                TraceSource.TraceInformation(StringHelper.FormatCurrentCulture(ExecutionResources.EndOfMohidRun,
                                                                               startInfo.Model.Name));
            }
        }

        public void TryToRecoverEulerianRun()
        {
            try
            {
                TraceSource.TraceInformation(StringHelper.FormatCurrentCulture(ExecutionResources.ReattachRemoteJob,
                                                                               this.modelExecution.ExecutionMachine));

                var preparation =
                    context.Progress.CreateSubTask(ExecutionResources.ReattachToExistingJob, 5);
                var execution = context.Progress.CreateSubTask(ExecutionResources.Execute, 100);
                var saving = context.Progress.CreateSubTask(ExecutionResources.Saving, 5);

                // There is nothing to prepare when reattaching, so this stage is opened and closed
                // at once.
                preparation.ReportProgress(0);
                preparation.ReportEnd();

                if (this.ReattachToRemoteProcess(execution))
                {
                    execution.ReportEnd();

                    context.CancellationToken.ThrowIfCancellationRequested();

                    this.SaveResults(saving);

                    saving.ReportEnd();

                    this.modelExecution.ExecutionEnd(true);

                    context.ModelExecutionRepository.Save(this.modelExecution);

                    model.SaveModelFaultTimeSeries(DateTimeHelper.UtcNowInSeconds, false,
                                                   context.ComputeDispatcherFactory);

                    TraceSource.TraceInformation(StringHelper.FormatCurrentCulture(ExecutionResources.EndOfMohidRun,
                                                                                   startInfo.Model.Name));
                }
            }
            catch (Exception e)
            {
                // Stores the full exception text, marks the run failed and saves it. The fault
                // series is written only when the failure was not a cancellation; `throw;` then
                // rethrows with the original stack trace.
                this.modelExecution.Errors = e.ToString();
                this.modelExecution.ExecutionEnd(false);

                context.ModelExecutionRepository.Save(this.modelExecution);

                if (!context.CancellationToken.IsCancellationRequested)
                {
                    this.model.SaveModelFaultTimeSeries(DateTimeHelper.UtcNowInSeconds, true,
                                                        context.ComputeDispatcherFactory);
                }

                throw;
            }
        }

        private void WaitForModelsDependencies()
        {
            // Only automatic Eulerian runs whose model has dependencies enabled wait; manual or
            // Lagrangian runs go straight on.
            if (!startInfo.IsManualExecution && startInfo.IsEulerianRun && this.model.ModelComputeDependency.Enable)
            {
                var waitForDependenciesProgress =
                    context.Progress.CreateSubTask(ExecutionResources.WaitingForModelDependencies, 1);
                // This second subtask is not kept; Execute clears all subtasks right after the
                // wait returns.
                context.Progress.CreateSubTask(ExecutionResources.Execute, 1000);

                this.model.ModelComputeDependency.WaitForDependencies(context, startInfo.TimeOfForecast,
                                                                       waitForDependenciesProgress);
            }
        }

        private void PrepareInputFiles(
            TaskProgress progress)
        {
            progress.ReportProgress(0);

            // Input files are written through the repository with the shared cancellation token,
            // so a cancel can stop preparation part way.
            var inputFiles = new MohidRunInputFiles(this.startInfo, context.CancellationToken, progress);

            inputFiles.WriteInputFiles(context.ModelExecutionRepository);
        }

        private bool Execute(TaskProgress progress)
        {
            var project =
                new MohidProject(this.startInfo.RunDirectory,
                                 this.startInfo.ModelType);

            // Runs default to the local node. For remote execution, every occurrence of the local
            // data directory in the path is swapped for the network share path so the remote node
            // can reach the same files.
            string remoteServer = "localhost";
            string directory = project.ExecutionDirectory;

            if (startInfo.Options.UseRemoteExecution)
            {
                remoteServer = startInfo.Options.RemoteNodeName;
                directory =
                    project.ExecutionDirectory.Replace(InfluxEnvironment.DataDirectory,
                                                       InfluxEnvironment.NetShareDataDirectory);
            }

            TraceSource.TraceInformation(StringHelper.FormatCurrentCulture(ExecutionResources.StartingMohidProcess,
                                                                           remoteServer,
                                                                           startInfo.Options.ExecutableProfileName,
                                                                           directory));

            var outputLog = string.Empty;

            var remote =
                new RemoteProcessInformation(remoteServer, this.startInfo.Options.ExecutableProfileName, directory);

            string remoteNodeUrlTemplate = MohidEnvironment.RemoteNodeUseSsl ? "https://{0}" : "http://{0}";

            if (!string.IsNullOrEmpty(MohidEnvironment.RemoteNodePort))
            {
                remoteNodeUrlTemplate += ":" + MohidEnvironment.RemoteNodePort + "/";
            }
            else
            {
                remoteNodeUrlTemplate += !MohidEnvironment.RemoteNodeUseSsl ? ":8252/" : string.Empty;
            }

            // The template is static on RemoteProcess, so it is reset before every connection
            // rather than relying on an earlier value.
            RemoteProcess.ConnectionUrlTemplate = remoteNodeUrlTemplate;

            remote.MaxExecutingDelay = this.GetExecutionTimeout();

            remote.UserName = MohidEnvironment.RemoteNodeUserName;
            remote.Password = MohidEnvironment.RemoteNodePassword;

            using (var mohid = new RemoteProcess(remote))
            {
                // All spaces are removed from the model name. For example, "North Sea" on an
                // Eulerian run gives "NorthSea_EUL_Mohid".
                string jobName = string.Format("{0}_{1}_Mohid", startInfo.Model.Name.Replace(" ", string.Empty).Trim(),
                                               startInfo.IsEulerianRun ? "EUL" : "LAG");

                var jobStatus =
                    mohid.StartRemoteExecution(jobName,
                                               string.Format("Mohid {0} [{1}]", startInfo.Model.Name,
                                                             Environment.MachineName), "Zenbefen");

                string processStartedMessage =
                    StringHelper.FormatCurrentCulture(ExecutionResources.MohidProcessStarted, remoteServer,
                                                      jobStatus.Id);

                TraceSource.TraceInformation(processStartedMessage);
                progress.ReportOperation(processStartedMessage);

                // The job identifier and machine are saved immediately, so a restarted service can
                // find and reattach to this job.
                this.modelExecution.JobIdentifier = jobStatus.Id;
                this.modelExecution.ExecutionMachine = remoteServer;

                context.ModelExecutionRepository.Save(this.modelExecution);

                while (!mohid.HasExited)
                {
                    if (context.CancellationToken.IsCancellationRequested)
                    {
                        // The remote job is stopped if the model is not Eulerian with keep-alive
                        // set, if the user cancelled, or if this is a Lagrangian run; after
                        // stopping, the next line throws OperationCanceledException. Otherwise the
                        // method returns false and leaves the job running.
                        bool keepEulerianExecutionActive = false;

                        if (this.model is MohidModelEulerian eulerianModel)
                        {
                            keepEulerianExecutionActive = eulerianModel.KeepEulerianExecutionAliveOnShutdown;
                        }

                        if (!keepEulerianExecutionActive || context.IsUserCancelled || startInfo.IsLagrangianRun)
                        {
                            mohid.StopRemoteExecution();
                        }
                        else
                        {
                            return false;
                        }

                        context.CancellationToken.ThrowIfCancellationRequested();
                    }

                    // Progress is rounded to one decimal, so 42.37 reports as 42.4. WaitOne waits
                    // up to 500 ms but returns early once cancellation is signalled.
                    progress.ReportProgress(Math.Round(mohid.PercentProgress, 1));
                    context.CancellationToken.WaitHandle.WaitOne(500);
                }

                TraceSource.TraceInformation(ExecutionResources.EndOfMohidProcess);

                // Output is read after the job exits and before the RemoteProcess is disposed.
                outputLog = mohid.GetOutput();
            }

            // Keep a copy of the executable running information
            this.modelExecution.SaveMohidLog(outputLog);

            // Success is judged from the project's files, not from the process exit. On failure
            // the output goes into Messages and is saved before throwing.
            if (!project.CheckMohidRunSuccessful())
            {
                this.modelExecution.Messages = outputLog;
                context.ModelExecutionRepository.Save(this.modelExecution);

                throw new ApplicationException(ExecutionResources.MohidExecutionFailed);
            }

            return true;
        }

        /// <summary>Copies the results from the compute machine.</summary>
        private void SaveResults(TaskProgress progress)
        {
            // Consolidation runs locally in the execution directory, and only when enabled;
            // Execute has already checked that the executable exists.
            if (this.startInfo.Options.UseMpiDomainConsolidation)
            {
                var project =
                    new MohidProject(this.startInfo.RunDirectory,
                                     this.startInfo.ModelType);

                string directory = project.ExecutionDirectory;

                // Consolidate results
                var consolidate =
                    new ProcessStartInfo
                    {
                        FileName = MohidEnvironment.MpiDomainConsolidationExecutable,
                        CreateNoWindow = false,
                        WorkingDirectory = directory
                    };

                using var process = new Process { StartInfo = consolidate };

                if (!process.Start())
                {
                    throw new InvalidOperationException(
                                                        StringHelper.FormatCurrentCulture(MohidResources.UnableToStartProgram,
                                                                                          consolidate.FileName));
                }

                // Polls every 500 ms and kills the process on cancellation, then keeps waiting
                // until it exits. The check after the loop turns the cancellation into an
                // exception before outputs are read.
                while (!process.WaitForExit(500))
                {
                    if (context.CancellationToken.IsCancellationRequested)
                    {
                        process.Kill();
                    }
                }
            }

            context.CancellationToken.ThrowIfCancellationRequested();

            // Copy results to Output directory
            var outputFiles = new MohidRunOutputFiles(this.startInfo, this.context, progress);

            // Reads the run outputs into the system through MohidRunOutputFiles; this runs only if
            // no cancellation was requested.
            outputFiles.ReadOutputs();
        }

        private bool ReattachToRemoteProcess(TaskProgress progress)
        {
            string machine = this.modelExecution.ExecutionMachine;
            string runDirectory = this.modelExecution.RunDirectory;

            var outputLog = string.Empty;

            // Machine and directory come from the saved execution record rather than startInfo,
            // since the recovery constructor never set startInfo.RunDirectory.
            var remote =
                new RemoteProcessInformation(machine, "NOPROFILE", runDirectory);

            // Set here too, as after a restart no fresh run has set the static template yet.
            RemoteProcess.ConnectionUrlTemplate = (MohidEnvironment.RemoteNodeUseSsl ? "https://{0}" : "http://{0}") +
                (!string.IsNullOrEmpty(MohidEnvironment.RemoteNodePort) ? ":" + MohidEnvironment.RemoteNodePort + "/" : !MohidEnvironment.RemoteNodeUseSsl ? ":8252/" : string.Empty);

            remote.MaxExecutingDelay = this.GetExecutionTimeout();

            remote.UserName = MohidEnvironment.RemoteNodeUserName;
            remote.Password = MohidEnvironment.RemoteNodePassword;

            using (var mohid = new RemoteProcess(remote))
            {
                var jobStatus =
                    mohid.AttachToExistingJob(this.modelExecution.JobIdentifier);

                // Polling happens only while the job is Running or Queued. Any other state skips
                // straight to reading output and checking success.
                if (jobStatus.State == OndeoSystems.ComputeManager.Node.JobState.Running ||
                    jobStatus.State == OndeoSystems.ComputeManager.Node.JobState.Queued)
                {
                    while (!mohid.HasExited)
                    {
                        if (context.CancellationToken.IsCancellationRequested)
                        {
                            bool keepEulerianExecutionActive = false;

                            if (this.model is MohidModelEulerian eulerianModel)
                            {
                                keepEulerianExecutionActive = eulerianModel.KeepEulerianExecutionAliveOnShutdown;
                            }

                            // Unlike a fresh run, this choice depends only on the keep-alive
                            // setting and whether the user cancelled.
                            if (!keepEulerianExecutionActive || context.IsUserCancelled)
                            {
                                mohid.StopRemoteExecution();
                            }
                            else
                            {
                                return false;
                            }

                            context.CancellationToken.ThrowIfCancellationRequested();
                        }

                        progress.ReportProgress(Math.Round(mohid.PercentProgress, 1));
                        context.CancellationToken.WaitHandle.WaitOne(500);
                    }
                }

                TraceSource.TraceInformation(ExecutionResources.EndOfMohidProcess);

                outputLog = mohid.GetOutput();
            }

            // Keep a copy of the executable running information
            this.modelExecution.SaveMohidLog(outputLog);

            // The project is always built as Eulerian here, whatever startInfo.ModelType holds.
            var project =
                new MohidProject(runDirectory, MohidModelType.Eulerian);

            if (!project.CheckMohidRunSuccessful())
            {
                this.modelExecution.Messages = outputLog;
                context.ModelExecutionRepository.Save(this.modelExecution);

                throw new ApplicationException(ExecutionResources.MohidExecutionFailed);
            }

            return true;
        }

        private TimeSpan GetExecutionTimeout()
        {
            MohidRunConfiguration runConfiguration;

            // Eulerian models pick the configuration matching the run kind; any other model is
            // cast to MohidModelLagrangian, which throws InvalidCastException for other types.
            if (this.model is MohidModelEulerian eulerianModel)
            {
                runConfiguration = this.startInfo.IsEulerianRun
                                        ? eulerianModel.EulerianRunConfiguration
                                        : eulerianModel.LagrangianRunConfiguration;
            }
            else
            {
                runConfiguration = ((MohidModelLagrangian) this.model).LagrangianRunConfiguration;
            }

            // One day is used when timeouts are disabled or the ratio is not positive.
            TimeSpan remoteProcessExecutionTimeout = TimeSpan.FromDays(1);

            if (runConfiguration.EnableTimeOut && runConfiguration.TimeoutRatio > 0)
            {
                // The timeout scales with the simulated span. For example, a 48-hour span (172800
                // s) with ratio 0.5 gives 86400 s, which is one day.
                remoteProcessExecutionTimeout = TimeSpan.FromSeconds((startInfo.EndTime - startInfo.StartTime)
                                                                     .TotalSeconds * runConfiguration.TimeoutRatio);
            }

            return remoteProcessExecutionTimeout;
        }
    }
}

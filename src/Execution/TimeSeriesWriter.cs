/*
 * Writes the input files for a MOHID run into an "InputData" folder under the run directory,
 * covering the window from StartTime to EndTime: scalar and vector time series go to .dat files
 * and gridded fields go to HDF files. WriteTimeSeries picks a sequence of writer steps by model
 * type and reports progress between them. Each step fetches samples, builds a path through
 * GetFileNameWithoutExtension and, except for the misc inputs, records that path against the
 * source object in fileNamesByObjects. Callers read the recorded paths back through
 * GetTimeSeriesFileNameBySource and ContainsTimeSeriesFileNameBySource once WriteTimeSeries has
 * run. Every HDF write holds a lock on MohidEnvironment.HdfSyncObject.
 */
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.TimeSeries;
using OndeoSystems.Influx;
using OndeoSystems.Influx.Entities;
using OndeoSystems.Influx.Execution;
using OndeoSystems.Influx.Spatial;
using BriraTra.Selnoren.Mohid.Hdf;
using BriraTra.Selnoren.Mohid.Project;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace BriraTra.Selnoren.Mohid.Execution
{
    /// <summary>
    /// Writer of the time series input MOHID between the start and end times.
    /// </summary>
    internal class TimeSeriesWriter : ITimeSeriesWriter
    {
        #region Fields

        /// <summary>
        /// Lookup limit passed to every query below as MaximumLookpPeriodForBestData and to both
        /// offshore GetSpatialDataSamples calls.
        /// </summary>
        private static readonly TimeSpan DefaultMaximumLookupPeriod = TimeSpan.FromDays(5);

        private readonly MohidModel model;
        private readonly MohidRunStartInfo startInfo;
        private readonly CancellationToken cancellationToken;
        private readonly TaskProgress progress;
        private readonly string dataDirectory;
        /// <summary>
        /// Maps each written source object to its full file path. It is filled through
        /// AddNewFileName, which uses Dictionary.Add, so registering the same source twice throws
        /// ArgumentException.
        /// </summary>
        private readonly Dictionary<object, string> fileNamesByObjects = new Dictionary<object, string>();
        /// <summary>
        /// Used only in the EmbeddedLagrangian branch, and it is given the same data directory as
        /// the other writers.
        /// </summary>
        private readonly MohidEulerianBestFilesBuilder eulerianBestFilesBuilder;
        private static readonly TraceSource TraceSource = Consts.Create();

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Creates the data directory on construction; Directory.CreateDirectory does nothing if
        /// the directory already exists, so repeated runs in one run directory do not fail here.
        /// </summary>
        public TimeSeriesWriter(MohidRunStartInfo startInfo, CancellationToken cancellationToken, TaskProgress progress)
        {
            model = startInfo.Model;
            this.startInfo = startInfo;
            this.cancellationToken = cancellationToken;
            this.progress = progress;

            dataDirectory = Path.Combine(startInfo.RunDirectory, "InputData");
            Directory.CreateDirectory(dataDirectory);
            eulerianBestFilesBuilder = new MohidEulerianBestFilesBuilder(startInfo, cancellationToken, dataDirectory);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Selects which branch WriteTimeSeries runs and which HDF extension offshore inputs get.
        /// </summary>
        private MohidModelType ModelType => startInfo.ModelType;

        /// <summary>
        /// Time of the forecast run.
        /// </summary>
        private DateTime TimeOfForecast => startInfo.TimeOfForecast;

        /// <summary>
        /// Start time of the run.
        /// </summary>
        private DateTime StartTime => startInfo.StartTime;

        /// <summary>
        /// End time of the run.
        /// </summary>
        private DateTime EndTime => startInfo.EndTime;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Throws KeyNotFoundException for a source that was never registered, such as a misc input
        /// or an input that had no usable data.
        /// </summary>
        public string GetTimeSeriesFileNameBySource(object source)
        {
            return fileNamesByObjects[source];
        }

        /// <summary>
        /// Use this before GetTimeSeriesFileNameBySource when a source may have been skipped, for
        /// example an offshore input without full time coverage.
        /// </summary>
        public bool ContainsTimeSeriesFileNameBySource(object source)
        {
            return fileNamesByObjects.ContainsKey(source);
        }

        /// <inheritdoc />
        public void WriteTimeSeries(IModelExecutionRepository modelExecutionRepository)
        {
            // Eulerian runs write offshore inputs, forcing, discharges, bypass discharges and misc
            // series. A model type matching no branch writes nothing.
            if (ModelType == MohidModelType.Eulerian)
            {
                WriteOffshoreForcingInputs();
                WriteForcingInputs();
                progress.ReportProgress(50.0);
                WriteDischarges();
                WriteBypassDischarges();
                progress.ReportProgress(90.0);
                WriteMiscTimeSeries();
            }
            else if (ModelType == MohidModelType.StandaloneLagrangian)
            {
                // Standalone Lagrangian runs write per-domain Eulerian forcing instead of offshore
                // inputs and have no bypass discharges.
                WriteLangrangianEulerianInputs();
                WriteForcingInputs();
                progress.ReportProgress(50.0);
                WriteDischarges();
                progress.ReportProgress(90.0);
                WriteMiscTimeSeries();
            }
            else if (ModelType == MohidModelType.EmbeddedLagrangian)
            {
                // The best-files step runs as a sub task with weight 1.0. The sub task list is
                // cleared afterwards, before overall progress jumps to 75.
                TaskProgress bestFilesTask = progress.CreateSubTask(ExecutionResources.BestFiles, 1.0);
                eulerianBestFilesBuilder.BuildBestFiles(bestFilesTask, modelExecutionRepository);
                progress.SubTasks.Clear();
                progress.ReportProgress(75.0);

                // Discharges are written before forcing here. Because this model type is not
                // standalone, WriteForcingInputs adds only solar radiation and cloud cover. Misc
                // series are not written for this model type.
                WriteDischarges();
                WriteForcingInputs();

                progress.ReportProgress(80.0);
            }
        }

        /// <summary>
        /// Central point where a path is bound to its source. A duplicate key throws and stops the
        /// write.
        /// </summary>
        private void AddNewFileName(object source, string fileName)
        {
            fileNamesByObjects.Add(source, fileName);
        }

        /// <summary>
        /// Builds a path without registering it, so callers that need a lookup call AddNewFileName
        /// themselves.
        /// </summary>
        private string GetDataFileName(string name)
        {
            return GetDataFileName(name, null);
        }

        /// <summary>
        /// Same path as GenerateFileNameAndStore would produce, but the path is not stored.
        /// </summary>
        private string GetDataFileName(string name, MohidDomain domain)
        {
            return GetFileNameWithoutExtension(name, domain) + ".dat";
        }

        private string GenerateFileNameAndStore(object targetObject, string name)
        {
            return GenerateFileNameAndStore(targetObject, name, null);
        }

        /// <summary>
        /// Combines GetDataFileName with registration, so the source must not already be in the
        /// map.
        /// </summary>
        private string GenerateFileNameAndStore(object targetObject, string name, MohidDomain domain)
        {
            string fileName = GetFileNameWithoutExtension(name, domain) + ".dat";
            AddNewFileName(targetObject, fileName);
            return fileName;
        }

        /// <summary>
        /// The extension defaults to ".hdf5"; the offshore writer passes ".hdf" for standalone
        /// Lagrangian runs.
        /// </summary>
        private string GenerateHdfFileNameAndStore(object targetObject, string name, MohidDomain domain, string extention = ".hdf5")
        {
            string fileName = GetFileNameWithoutExtension(name, domain) + extention;
            AddNewFileName(targetObject, fileName);
            return fileName;
        }

        /// <summary>
        /// Appends "-" plus the domain name when a domain is given, cleans the text with
        /// PathHelper, turns spaces into underscores and roots the result in the data directory.
        /// For example, "wind velocity" with domain "North" becomes "wind velocity-North", then
        /// "wind_velocity-North" if PathHelper keeps the other characters.
        /// </summary>
        private string GetFileNameWithoutExtension(string name, MohidDomain domain)
        {
            string nameWithDomain = domain == null ? name : string.Format("{0}-{1}", name, domain.Name);
            return Path.Combine(dataDirectory, PathHelper.GetValidStringForFileName(nameWithDomain).Replace(' ', '_'));
        }

        private void WriteOffshoreForcingInputs()
        {
            // The cast throws if the model is not a MohidModelEulerian; this is reached only from
            // the Eulerian branch.
            MohidModelEulerian modelEulerian = (MohidModelEulerian)model;

            // Offshore files are written only when forcing is requested and the model has offshore
            // inputs; otherwise nothing is written or registered.
            if (startInfo.ForceOffshore)
            {
                if (modelEulerian.OffshoreInputs != null)
                {
                    WriteOffshoreForcingInputVariable("offshore_", modelEulerian.OffshoreInputs);
                }
            }
        }

        private void WriteLangrangianEulerianInputs()
        {
            // Each entry gets its own files with the "eulerian_forcing_" prefix and that entry's
            // domain suffix, so equal keys in different domains do not collide on disk.
            MohidModelLagrangian lagrangianModel = (MohidModelLagrangian)model;

            if (lagrangianModel.LangragianEulerianInputs != null)
            {
                foreach (MohidLangragianEulerianInputs eulerianInputs in lagrangianModel.LangragianEulerianInputs)
                {
                    WriteOffshoreForcingInputVariable("eulerian_forcing_", eulerianInputs.Inputs, eulerianInputs.Domain);
                }
            }
        }

        /// <summary>
        /// Writes one HDF file per input with a time series, holding grid, zero bathymetry, times,
        /// the values under the input's key and vertical node depths.
        /// </summary>
        private void WriteOffshoreForcingInputVariable(string namePrefix, MohidOffshoreInputs inputs, MohidDomain domain = null)
        {
            foreach (var input in inputs.AllInputs)
            {
                // An input key K gives the variable and file base name prefix + K, for example
                // "offshore_K".
                string variableName = namePrefix + input.Key;
                var offshoreInput = input.Value;

                // Inputs without a time series are skipped without a warning.
                if (offshoreInput.TimeSeries != null)
                {
                    progress.ReportOperation(StringHelper.FormatCurrentCulture(ExecutionResources.WritingData, variableName));
                    var samples = offshoreInput.GetSpatialDataSamples(StartTime, EndTime, DefaultMaximumLookupPeriod, offshoreInput.TimeSeries);
                    // A file is written only when the samples cover the whole run: the first time
                    // at or before StartTime and the last at or after EndTime. For example, with a
                    // window of 00:00–06:00, samples from 00:00 to 05:00 fail this test and only a
                    // warning is traced. An empty result also fails the test.
                    if (samples.Length != 0 && samples.First().Time <= StartTime && samples.Last().Time >= EndTime)
                    {
                        // Depths become mandatory only once coverage is met, so an uncovered input
                        // without depths warns instead of throwing.
                        if (offshoreInput.GridNodeDepthTimeSeries == null)
                        {
                            throw new InvalidOperationException(MohidResources.InvalidGridNodeDepthTimeSeries);
                        }

                        RectangularSpatialGrid grid = offshoreInput.TimeSeries.SpatialGrid as RectangularSpatialGrid;
                        if (grid == null)
                        {
                            throw new NotSupportedException(ExecutionResources.InvalidSpatialGrid);    
                        }

                        string hdfExtention = ModelType == MohidModelType.StandaloneLagrangian ? ".hdf" : ".hdf5";
                        // The name is registered before the file is written, so a later exception
                        // still leaves the entry in the map.
                        string fileName = GenerateHdfFileNameAndStore(offshoreInput, variableName, domain, hdfExtention);

                        // Serializes access to the HDF factory with every other HDF write in this
                        // class that locks the same object.
                        lock (MohidEnvironment.HdfSyncObject)
                        {
                            using (var writer = MohidEnvironment.HdfFactory.CreateModidHdfWriter(fileName))
                            {
                                writer.AppendGrid(grid);
                                writer.AppendConstantBathymetry(0.0);
                                writer.AppendTimes(samples.Select(d => d.Time).ToArray());

                                writer.AppendResult(input.Key, samples);

                                // Depths are fetched with the same window and lookup limit and
                                // must match the value samples one to one. For example, 3 value
                                // samples against 2 depth samples, or any differing time at the
                                // same index, throws. The writer is disposed by the using block,
                                // but part of the file has already been written.
                                var nodeDepths = offshoreInput.GetSpatialDataSamples(StartTime, EndTime, DefaultMaximumLookupPeriod, offshoreInput.GridNodeDepthTimeSeries);

                                string errorMessage = StringHelper.FormatCurrentCulture(MohidResources.MismatchGridNodeDepthData, offshoreInput.TimeSeries.Name, offshoreInput.GridNodeDepthTimeSeries.Name);
                                if (samples.Length != nodeDepths.Length)
                                {
                                    throw new InvalidOperationException(errorMessage);
                                }
                                for (int i = 0; i < samples.Length; i++)
                                {
                                    if(samples[i].Time != nodeDepths[i].Time)
                                    {
                                        throw new InvalidOperationException(errorMessage);
                                    }
                                }
                                
                                writer.AppendVerticalNodeDepths(nodeDepths);
                            }
                        }
                    }
                    else
                    {
                        // The warning names the domain when one is given, so per-domain Lagrangian
                        // inputs can be told apart in the trace.
                        if (domain != null)
                        {
                            TraceSource.TraceWarning("Writing offshore forcing, not enougth data for " + domain.Name + " time series '" + offshoreInput.TimeSeries);
                        }
                        else
                        {
                            TraceSource.TraceWarning("Writing offshore forcing, not enougth data time series '" + offshoreInput.TimeSeries);
                        }
                    }
                }
            }
        }

        private void WriteForcingInputs()
        {
            // Wave, wind and heat-flux inputs are written only for Eulerian and standalone
            // Lagrangian runs and only when their flags are set.
            bool isStandalone = ModelType == MohidModelType.Eulerian || ModelType == MohidModelType.StandaloneLagrangian;
            // Each input maps to a label that serves as progress text, series name and file base
            // name.
            var forcingInputsToWrite = new Dictionary<IMohidForcingInput, string>();

            if (isStandalone && startInfo.ForceWaves)
            {
                forcingInputsToWrite.AddRange(model.Inputs.WaveHeight.Cast<IMohidForcingInput>().ToDictionary(r => r, r => "significant wave height"));
                forcingInputsToWrite.AddRange(model.Inputs.WavePeriod.Cast<IMohidForcingInput>().ToDictionary(r => r, r => "mean wave period"));
                forcingInputsToWrite.AddRange(model.Inputs.WaveRadiationStresses.Cast<IMohidForcingInput>().ToDictionary(r => r, r => "wave stress"));
                forcingInputsToWrite.AddRange(model.Inputs.WaveDirection.Cast<IMohidForcingInput>().ToDictionary(r => r, r => "mean wave direction"));
            }
            if (isStandalone && startInfo.ForceWind)
            {
                forcingInputsToWrite.AddRange(model.Inputs.WindVelocity.Cast<IMohidForcingInput>().ToDictionary(r => r, r => "wind velocity"));
            }
            if (isStandalone && startInfo.ForceHeatFluxes)
            {
                forcingInputsToWrite.AddRange(model.Inputs.AirTemperature.Cast<IMohidForcingInput>().ToDictionary(r => r, r => "air temperature"));
                forcingInputsToWrite.AddRange(model.Inputs.RelativeHumidity.Cast<IMohidForcingInput>().ToDictionary(r => r, r => "relative humidity"));
            }
            // Solar radiation and cloud cover are added for every model type, whatever the forcing
            // flags.
            forcingInputsToWrite.AddRange(model.Inputs.SolarRadiation.Cast<IMohidForcingInput>().ToDictionary(r => r, r => "solar radiation"));
            forcingInputsToWrite.AddRange(model.Inputs.CloudCover.Cast<IMohidForcingInput>().ToDictionary(r => r, r => "cloud cover"));

            foreach (var kvp in forcingInputsToWrite)
            {
                var input = kvp.Key;
                string name = kvp.Value;
                progress.ReportOperation(StringHelper.FormatCurrentCulture(ExecutionResources.WritingData, name));

                // The query is built per input because it uses that input's own time step;
                // aggregated samples are positioned at the centre of their interval.
                var query = new ModelInputDataQuery(StartTime, EndTime, input.TimeStep, true)
                {
                    MaximumLookpPeriodForBestData = DefaultMaximumLookupPeriod,
                    AggregatedDataSampleTimePosition = AggregatedDataSampleTimePositions.Centered
                };

                // Scalar inputs go to an HDF file when a spatial series is used, otherwise to a
                // .dat file when a scalar series is used. An input with neither writes nothing and
                // is not registered. The spatial path takes precedence.
                if (input is MohidForcingInputDouble)
                {
                    var forcingInput = (MohidForcingInputDouble)input;
                    if (input.UseSpatialTimeSeries)
                    {
                        // The HDF file name is generated and registered only after samples and
                        // grid are fetched, because arguments are evaluated left to right.
                        var samples = forcingInput.GetSpatialDataSamples(query);

                        WriteHdfFile(name, forcingInput.GetSpatialGrid(), samples,
                            GenerateHdfFileNameAndStore(input, name, input.Domain));
                    }
                    else if (forcingInput.UseScalarTimeSeries)
                    {
                        var samples = forcingInput.GetScalarDataSamples(query, name);
                        WriteTimeSeries(name, samples, GenerateFileNameAndStore(input, name, input.Domain));
                    }
                }

                // Vector inputs follow the same precedence as scalar ones; the sample types select
                // the vector overloads of WriteHdfFile and WriteTimeSeries.
                if (input is MohidForcingInputVector2D)
                {
                    var forcingInput = (MohidForcingInputVector2D)input;
                    if (input.UseSpatialTimeSeries)
                    {
                        var samples = forcingInput.GetSpatialDataSamples(query);

                        WriteHdfFile(name, forcingInput.GetSpatialGrid(), samples,
                            GenerateHdfFileNameAndStore(input, name, input.Domain));
                    }
                    else if (forcingInput.UseScalarTimeSeries)
                    {
                        var samples = forcingInput.GetScalarDataSamples(query, name);
                        WriteTimeSeries(name, samples, GenerateFileNameAndStore(input, name, input.Domain));
                    }
                }
            }
        }

        private void WriteDischarges()
        {
            // A zero step with discrete mode is shared by all discharges here, rather than the
            // per-input step used for forcing.
            var query = new ModelInputDataQuery(StartTime, EndTime, TimeSpan.Zero, true)
            {
                MaximumLookpPeriodForBestData = DefaultMaximumLookupPeriod,
                UseDiscreteMode = true
            };

            // Each configured discharge gets "DISCHARGE_<name>" for its flow and
            // "DISCHARGE_<name>_<MOHID NAME>" for each property. These names have no domain
            // suffix.
            foreach (var d in startInfo.ConfiguredDischarges)
            {
                progress.ReportOperation(StringHelper.FormatCurrentCulture(ExecutionResources.WritingDischarge, d.Name));

                if (d.Flow.UseTimeSeries)
                {
                    // Sets the flow's Aggregation to None before sampling. This changes the
                    // discharge object itself, not a copy.
                    d.Flow.Aggregation = ModelInputAggregation.None;

                    string fileName = GetDataFileName("DISCHARGE_" + d.Name);
                    AddNewFileName(d.Flow, fileName);
                    WriteTimeSeries(d.Name, d.Flow.GetDataSamples(query), fileName);
                }

                foreach (var property in d.AllProperties)
                {
                    if (property.Value.UseTimeSeries)
                    {
                        // Sets the property's Aggregation to None before sampling, the same as for
                        // the flow.
                        property.Value.Aggregation = ModelInputAggregation.None;

                        string fileName = GetDataFileName($"DISCHARGE_{d.Name}_{property.MohidName.ToUpper()}");
                        AddNewFileName(property, fileName);
                        WriteTimeSeries(d.Name, property.Value.GetDataSamples(query, d.Name), fileName);
                    }
                }
            }

            // The index counts only user discharges with a time window and is padded to four
            // digits. For example, the second windowed discharge named Spill gets
            // "USER_DISCHARGE_0002_Spill", even if unwindowed ones came before it.
            int userDischargeIndex = 0;
            foreach (UserDischarge ud in startInfo.ManualDischarges)
            {
                progress.ReportOperation(StringHelper.FormatCurrentCulture(ExecutionResources.WritingDischarge, ud.Name));

                if (ud.UseTimeWindow)
                {
                    userDischargeIndex++;
                    string fileName = GetDataFileName(string.Format("USER_DISCHARGE_{0:0000}_{1}", userDischargeIndex, ud.Name));
                    AddNewFileName(ud, fileName);

                    // The user times are converted to UTC before the window is applied, then the
                    // flow is held constant between them.
                    var samples = CreateConstantSeries(ud.StartTime.ToUniversalTime(), ud.EndTime.ToUniversalTime(), ud.Flow);
                    
                    WriteTimeSeries(ud.Name, samples, fileName);
                }
            }
        }

        private void WriteBypassDischarges()
        {
            var query = new ModelInputDataQuery(StartTime, EndTime, TimeSpan.Zero, true)
            {
                MaximumLookpPeriodForBestData = DefaultMaximumLookupPeriod,
                UseDiscreteMode = true
            };

            // The cast assumes an Eulerian model; this is reached only from the Eulerian branch.
            MohidModelEulerian modelEulerian = (MohidModelEulerian)model;

            // Each bypass writes three domain-suffixed files: flow, fecal coliforms and E. coli.
            // They are keyed by the Flow, FecalColiforms and EscherichiaColi objects, not by their
            // Value properties.
            foreach (var d in modelEulerian.BypassDischarges)
            {
                progress.ReportOperation(StringHelper.FormatCurrentCulture(ExecutionResources.WritingDischarge, d.Name));

                string fileName = GetDataFileName($"BYPASS_{d.Name}", d.Domain);
                AddNewFileName(d.Flow, fileName);
                // Only the flow sampling receives the discharge name as a second argument.
                WriteTimeSeries(d.Name, d.Flow.GetDataSamples(query, d.Name), fileName);

                fileName = GetDataFileName($"BYPASS_{d.Name}_FECALCOLIFORMS", d.Domain);
                AddNewFileName(d.FecalColiforms, fileName);
                WriteTimeSeries(d.Name, d.FecalColiforms.Value.GetDataSamples(query), fileName);

                fileName = GetDataFileName($"BYPASS_{d.Name}_ECOLI", d.Domain);
                AddNewFileName(d.EscherichiaColi, fileName);
                WriteTimeSeries(d.Name, d.EscherichiaColi.Value.GetDataSamples(query), fileName);
            }
        }

        private void WriteMiscTimeSeries()
        {
            var query = new ModelInputDataQuery(StartTime, EndTime, TimeSpan.Zero, true)
            {
                MaximumLookpPeriodForBestData = DefaultMaximumLookupPeriod,
                UseDiscreteMode = true
            };

            // Misc paths are built inline and never registered, so the lookup methods know nothing
            // about them. A null collection or null input list writes nothing.
            if (model.MiscsInputsCollection != null)
            {
                if (model.MiscsInputsCollection.Inputs != null)
                {
                    foreach (MohidMiscInput scalarModelInput in model.MiscsInputsCollection.Inputs)
                    {
                        string filePath = PathHelper.GetValidStringForFileName(scalarModelInput.Name).Replace(' ', '_');
                        filePath = Path.Combine(dataDirectory, filePath + ".dat");
                        WriteTimeSeries(scalarModelInput.Name, scalarModelInput.GetScalarDataSamples(query, scalarModelInput.Name), filePath);
                    }
                }
            }
        }

        /// <summary>
        /// Two-point series holding the value at the run's start and end times.
        /// </summary>
        private DataSample<double>[] CreateConstantSeries(double value)
        {
            return new[] { 
                new DataSample<double>(StartTime, value), 
                new DataSample<double>(EndTime, value)
            };
        }

        /// <summary>
        /// Builds a step series that is zero outside [startTime, endTime] and value inside it,
        /// clipped to the run window, with one-second edges. For example, a run of 00:00–06:00 with
        /// a discharge of 01:00–03:00 and value 5 gives (00:00,0), (00:59:59,0), (01:00,5),
        /// (03:00,5), (03:00:01,0), (06:00,0).
        /// </summary>
        private DataSample<double>[] CreateConstantSeries(DateTime startTime, DateTime endTime, double value)
        {
            var samples = new List<DataSample<double>>();
            var d = endTime - startTime;

            // A discharge entirely outside the run, or shorter than 2 seconds, becomes zero across
            // the whole run.
            if (endTime <= StartTime || startTime >= EndTime || d.TotalSeconds < 2)
            {
                samples.Add(new DataSample<double>(StartTime, 0));
                samples.Add(new DataSample<double>(EndTime, 0));
            }
            else
            {
                // A start within 2 seconds of StartTime, or before it, starts the value at
                // StartTime; there is no room for the zero step and its one-second edge.
                if (startTime > StartTime.AddSeconds(2))
                {
                    samples.Add(new DataSample<double>(StartTime, 0));
                    samples.Add(new DataSample<double>(startTime.AddSeconds(-1), 0));
                    samples.Add(new DataSample<double>(startTime, value));
                }
                else
                {
                    samples.Add(new DataSample<double>(StartTime, value));
                }
                // An end within 2 seconds of EndTime, or after it, holds the value to EndTime.
                // Otherwise the series drops to zero one second after endTime.
                if (endTime < EndTime.AddSeconds(-2))
                {
                    samples.Add(new DataSample<double>(endTime, value));
                    samples.Add(new DataSample<double>(endTime.AddSeconds(1), 0));
                    samples.Add(new DataSample<double>(EndTime, 0));
                }
                else
                {
                    samples.Add(new DataSample<double>(EndTime, value));
                }
            }

            return samples.ToArray();
        }

        /// <summary>
        /// Count() walks the samples for the trace line before SaveDataSamples walks them again, so
        /// a lazy sequence is evaluated twice.
        /// </summary>
        private void WriteTimeSeries(string timeSeriesName, IEnumerable<DataSample<double>> dataSamples,
            string fileName)
        {
            TraceSource.TraceVerbose(StringHelper.FormatCurrentCulture(ExecutionResources.WritingScalarTimeSeries,
                Path.GetFileName(fileName), dataSamples.Count()));

            var file = new MohidTimeSeriesFile(timeSeriesName);
            file.SaveDataSamples(dataSamples, fileName);
        }

        /// <summary>
        /// Vector overload with the same logging and save steps as the scalar one.
        /// </summary>
        private void WriteTimeSeries(string timeSeriesName, IEnumerable<DataSample<Vector2D>> dataSamples, string fileName)
        {
            TraceSource.TraceVerbose(StringHelper.FormatCurrentCulture(ExecutionResources.WritingVectorTimeSeries,
                Path.GetFileName(fileName), dataSamples.Count()));

            var file = new MohidTimeSeriesFile(timeSeriesName);
            file.SaveDataSamples(dataSamples, fileName);
        }

        /// <summary>
        /// Non-rectangular grids are rejected before the lock is taken. Writes happen in the order
        /// grid, zero bathymetry, sample times, then values under the series name.
        /// </summary>
        private void WriteHdfFile(string timeSeriesName, SpatialGrid spatialGrid, DataSample<SpatialField>[] dataSamples,
            string fileName)
        {
            TraceSource.TraceVerbose(StringHelper.FormatCurrentCulture(ExecutionResources.WritingVectorTimeSeries,
                Path.GetFileName(fileName), dataSamples.Length));

            RectangularSpatialGrid grid = spatialGrid as RectangularSpatialGrid;
            if (grid == null)
            {
                throw new NotSupportedException(ExecutionResources.InvalidSpatialGrid);
            }
            
            lock (MohidEnvironment.HdfSyncObject)
            {
                using (var writer = MohidEnvironment.HdfFactory.CreateModidHdfWriter(fileName))
                {
                    writer.AppendGrid(grid);
                    writer.AppendConstantBathymetry(0.0);
                    writer.AppendTimes(dataSamples.Select(d => d.Time).ToArray());
                    
                    writer.AppendResult(timeSeriesName, dataSamples);
                }
            }
        }

        /// <summary>
        /// Writes only a result under the lock, without grid, bathymetry or times, and does not
        /// check the grid.
        /// </summary>
        private void AppendDataIntoHdfFile(string timeSeriesName, DataSample<SpatialField>[] dataSamples, string fileName)
        {
            TraceSource.TraceVerbose(StringHelper.FormatCurrentCulture(ExecutionResources.WritingVectorTimeSeries, Path.GetFileName(fileName), dataSamples.Length));

            lock (MohidEnvironment.HdfSyncObject)
            {
                using (var writer = MohidEnvironment.HdfFactory.CreateModidHdfWriter(fileName))
                {
                    writer.AppendResult(timeSeriesName, dataSamples);
                }
            }
        }
        /// <summary>
        /// Vector-field twin of the scalar WriteHdfFile, with the same grid check, lock and write
        /// order.
        /// </summary>
        private void WriteHdfFile(string timeSeriesName, SpatialGrid spatialGrid, DataSample<SpatialVector2DField>[] dataSamples,
            string fileName)
        {
            TraceSource.TraceVerbose(StringHelper.FormatCurrentCulture(ExecutionResources.WritingVectorTimeSeries,
                Path.GetFileName(fileName), dataSamples.Length));

            RectangularSpatialGrid grid = spatialGrid as RectangularSpatialGrid;
            if (grid == null)
            {
                throw new NotSupportedException(ExecutionResources.InvalidSpatialGrid);
            }

            lock (MohidEnvironment.HdfSyncObject)
            {
                using (var writer = MohidEnvironment.HdfFactory.CreateModidHdfWriter(fileName))
                {
                    writer.AppendGrid(grid);
                    writer.AppendConstantBathymetry(0.0);
                    writer.AppendTimes(dataSamples.Select(d => d.Time).ToArray());

                    writer.AppendResult(timeSeriesName, dataSamples);
                }
            }
        }
        #endregion Methods
    }
}

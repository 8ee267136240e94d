/*
 * Prepares a MOHID run directory and rewrites its text data files so that the engine runs with the
 * settings of one start request. The constructor copies the unzipped model template into the run
 * directory and loads it as a MohidProject. It then pairs each project domain with its
 * run-configuration domain and creates the results, executable and temp folders. WriteInputFiles
 * first has the TimeSeriesWriter produce the forcing time series files, then loops over the
 * domains and edits each module file, so later steps can look up those files by source. Each data
 * file edit follows one pattern: open a MohidDataFile, set or remove keywords and sections, then
 * Save. Which files are edited depends on the model type (Eulerian, embedded Lagrangian or
 * standalone Lagrangian) and on the force flags and hot/cold start settings in MohidRunStartInfo.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using OndeoSystems.Em2s;
using OndeoSystems.Influx;
using OndeoSystems.Influx.Execution;
using BriraTra.Selnoren.Mohid.Project;

namespace BriraTra.Selnoren.Mohid.Execution
{
    /// <summary>
    /// Construction has disk side effects: it copies the template, deletes folders and creates
    /// directories. A second instance on an already populated run directory fails in
    /// CreateMohidProject, because File.Copy without overwrite throws IOException when a target
    /// file exists.
    /// </summary>
    internal class MohidRunInputFiles
    {
        /// <summary>
        /// Verbose trace of every file written and every hot start copy, with paths shown relative
        /// to the run directory.
        /// </summary>
        private static readonly TraceSource TraceSource = Consts.Create();

        /// <summary>
        /// Same object as startInfo.Model, kept for the many reads of outputs, inputs and water
        /// properties; several methods cast it to the Eulerian or Lagrangian model class matching
        /// the run type.
        /// </summary>
        private readonly MohidModel model;
        private readonly MohidRunStartInfo startInfo;

        private readonly CancellationToken cancellationToken;
        /// <summary>
        /// One entry per project domain, pairing its project-side description with the configured
        /// MohidDomain. It is filled once in the constructor, and WriteInputFiles visits it in the
        /// project's domain order.
        /// </summary>
        private readonly List<Domain> domains = new List<Domain>();
        private readonly TaskProgress progress;
        private readonly MohidProject mohidProject;
        /// <summary>
        /// Writes all forcing time series files and maps each forcing source to the file it
        /// produced. GetTimeSeriesFileNameBySource lookups made by the data file writers depend on
        /// WriteTimeSeries having run first.
        /// </summary>
        private readonly ITimeSeriesWriter timeSeriesWriter;

        /// <summary>
        /// Order matters: the template must be copied before MohidProject reads the run directory,
        /// and the domain folders must exist before any data file or hot start copy targets them.
        /// </summary>
        public MohidRunInputFiles(MohidRunStartInfo startInfo, CancellationToken cancellationToken, TaskProgress progress)
        {
            this.model = startInfo.Model;
            this.startInfo = startInfo;
            this.cancellationToken = cancellationToken;
            this.progress = progress;

            // Copies the template tree into the run directory; MohidProject on the next line reads
            // the project files from there, so these two calls cannot be swapped.
            this.CreateMohidProject(this.startInfo.RunDirectory);
            this.mohidProject = new MohidProject(this.startInfo.RunDirectory, startInfo.ModelType);
            this.mohidProject.DeleteUnnecessaryFolders();

            // Eulerian domains are matched on relative path and the other model types on domain
            // name. Single throws InvalidOperationException when no configured domain or more than
            // one matches, so each project domain needs exactly one counterpart in
            // startInfo.Domains.
            if (this.ModelType == MohidModelType.Eulerian)
            {
                foreach (var projectDomain in mohidProject.AllDomains)
                {
                    // The lambda compares against the loop variable of this iteration, so each
                    // project domain looks up its own counterpart.
                    var domain = this.startInfo.Domains.Single(c => c.RelativePath == projectDomain.DomainRelativePath);
                    this.domains.Add(new Domain(projectDomain, domain));
                }
            }
            else
            {
                foreach (var projectDomain in mohidProject.AllDomains)
                {
                    var domain = this.startInfo.Domains.Single(c => c.Name == projectDomain.DomainName);
                    this.domains.Add(new Domain(projectDomain, domain));
                }
            }

            // Runs over the project's domains, not the paired list. It ensures the results folder
            // (target of the .hdf/.fin paths written by ProcessModules), the executable folder and
            // a "temp" folder under each domain's absolute directory exist.
            foreach (var domain in this.mohidProject.AllDomains)
            {
                if (!Directory.Exists(domain.ResultsDirectory))
                {
                    Directory.CreateDirectory(domain.ResultsDirectory);
                }

                if (!Directory.Exists(domain.ExeDirectory))
                {
                    Directory.CreateDirectory(domain.ExeDirectory);
                }

                var tempDirectory = Path.Combine(domain.DomainAbsoluteDirectory, "temp");
                if (!Directory.Exists(tempDirectory))
                {
                    Directory.CreateDirectory(tempDirectory);
                }
            }

            // Created last, with the same start info, token and progress, once the run directory
            // layout exists.
            timeSeriesWriter = new TimeSeriesWriter(startInfo, cancellationToken, progress);
        }

        /// <summary>
        /// Shortcut used to choose between the Eulerian and non-Eulerian branches in the
        /// constructor and in WriteInputFiles.
        /// </summary>
        private MohidModelType ModelType
        {
            get
            {
                return this.startInfo.ModelType;
            }
        }

        /// <summary>
        /// Writes the input files to the running directory.
        /// </summary>
        /// <exception cref="InvalidOperationException">Error during write of the input files</exception>
        public void WriteInputFiles(IModelExecutionRepository modelExecutionRepository)
        {
            // Runs once for all domains before any data file is edited, because the per-domain
            // writers ask timeSeriesWriter for the file names it produced. Exceptions thrown here
            // are not wrapped with a domain name.
            this.timeSeriesWriter.WriteTimeSeries(modelExecutionRepository);

            foreach (var domain in this.domains)
            {
                // The token is checked here between domains, outside the try block, so
                // OperationCanceledException reaches the caller unwrapped. This loop does not
                // check it again while one domain's files are being written.
                this.cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    // Each domain gets its own TimeSeriesLocation.dat in its data directory. The
                    // same full path is handed to the hydrodynamic and water property writers,
                    // which store it relative to the execution directory.
                    var timeSeriesLocationFileName = Path.Combine(domain.ProjectDomain.DataDirectory, "TimeSeriesLocation.dat");

                    this.WriteTimeSeriesLocation(timeSeriesLocationFileName);

                    // The project file, model, air-water interface, atmosphere, sediment-water
                    // interface and waves files are edited for every model type; WriteWaves
                    // returns early when the waves module is off.
                    this.WriteNomFich(domain);
                    this.WriteModel(domain);
                    this.WriteInterfaceWaterAir(domain);
                    this.WriteAtmosphere(domain);
                    this.WriteInterfaceSedimentWater(domain);
                    this.WriteWaves(domain);

                    // WriteEulerianDischarges clears the discharges file and saves it, then
                    // WriteBypassDischarges reopens the saved file and appends bypass blocks.
                    // Calling them in the other order would erase the bypass entries.
                    if (this.ModelType == MohidModelType.Eulerian)
                    {
                        this.WriteEulerianHydrodynamic(domain, timeSeriesLocationFileName);
                        this.WriteEulerianWaterProperties(domain, timeSeriesLocationFileName);
                        this.WriteEulerianTurbulence(domain);
                        this.WriteEulerianDischarges(domain);
                        this.WriteBypassDischarges(domain);
                        this.WriteAssimilation(domain);
                    }
                    else if (this.ModelType == MohidModelType.EmbeddedLagrangian)
                    {
                        // Embedded Lagrangian runs take hydrodynamics and water properties from
                        // the HDF files listed in startInfo.EulerianBestFiles for this domain.
                        this.WriteLagrangianHydrodynamicUsingBestFiles(domain);
                        this.WriteLagrangianWaterPropertiesUsingBestFiles(domain);
                        this.WriteLagrangian(domain, timeSeriesLocationFileName);
                    }
                    else if (this.ModelType == MohidModelType.StandaloneLagrangian)
                    {
                        // Standalone Lagrangian runs take them from the model's Eulerian forcing
                        // inputs, either as written time series files or as constant defaults.
                        this.WriteLagrangianHydrodynamicUsingForcing(domain);
                        this.WriteLagrangianWaterPropertiesUsingForcing(domain);
                        this.WriteLagrangian(domain, timeSeriesLocationFileName);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure inside one domain is rethrown with the domain name and the
                    // original message, keeping the original exception as inner exception. Later
                    // domains are not processed.
                    throw new InvalidOperationException(StringHelper.FormatCurrentCulture(MohidResources.DomainWriteInputFilesException, domain.ProjectDomain.DomainName, ex.Message), ex);
                }
            }
        }

        /// <summary>
        /// Fills the run directory from a per-model local cache, which is extracted from the zipped
        /// model only when the cache folder does not exist yet.
        /// </summary>
        private void CreateMohidProject(string directory)
        {
            TraceSource.TraceVerbose(StringHelper.FormatCurrentCulture(ExecutionResources.UnzipModel, directory));
            // The cache folder is keyed by model name. An existing folder is reused as it is,
            // without any comparison against ZippedModel.
            var mohidLocalModelPath = MohidEnvironment.GetModelDirectoryModel(this.model.Name);
            if (!Directory.Exists(mohidLocalModelPath))
            {
                Directory.CreateDirectory(mohidLocalModelPath);

                // The archive is written inside the cache folder, extracted there and then
                // deleted, so the archive itself is not mirrored into run directories.
                var zipFilePath = Path.Combine(mohidLocalModelPath, "Model.zip");
                File.WriteAllBytes(zipFilePath, this.model.ZippedModel);
                ZipHelper.UnZipFile(zipFilePath, mohidLocalModelPath);
                File.Delete(zipFilePath);
            }

            // GetDirectories returns every nested subdirectory but not the cache root, so only
            // files inside subdirectories are copied. Paths are mapped by text replacement of the
            // cache prefix, for example "C:\cache\M\Dom1\data" with prefix "C:\cache\M" and target
            // "D:\run" becomes "D:\run\Dom1\data".
            foreach (var directorySource in Directory.GetDirectories(mohidLocalModelPath, "*", SearchOption.AllDirectories))
            {
                var directoryDestination = directorySource.Replace(mohidLocalModelPath, directory);
                if (!Directory.Exists(directoryDestination))
                {
                    Directory.CreateDirectory(directoryDestination);
                }

                foreach (var fileSource in Directory.GetFiles(directorySource, "*.*", SearchOption.TopDirectoryOnly))
                {
                    // File.Copy without the overwrite flag throws IOException if the target
                    // already holds a file of that name.
                    File.Copy(fileSource, Path.Combine(directoryDestination, Path.GetFileName(fileSource)));
                }
            }
        }

        /// <summary>
        /// Paths written into data files are expressed relative to the project's execution
        /// directory rather than as absolute paths.
        /// </summary>
        private string GetRelativePath(string path)
        {
            return this.mohidProject.ExecutionDirectory.GetRelativePathTo(path);
        }

        /// <summary>
        /// Edits the domain's project file: output file entries for every fully defined module,
        /// plus initial-condition entries when this domain starts hot.
        /// </summary>
        private void WriteNomFich(Domain domain)
        {
            var dataFile = new MohidDataFile(domain.ProjectDomain.MohidProjectFilePath);
            this.TraceWriteFile(dataFile.FileName);

            var section = dataFile.Root;

            // ProcessModules removes every initial keyword first; the hot start branch below then
            // adds back only the ones needed, so a cold start leaves no initial-condition entries.
            ProcessModules(domain, section);

            // UsesHotStart receives the root flag, so the root and child domains of one run can
            // differ; the run type then picks which hot start files are copied.
            if (this.startInfo.UsesHotStart(domain.IsRootDomain))
            {
                var domainPath = domain.ProjectDomain.DomainRelativePath;
                if (this.startInfo.IsEulerianRun)
                {
                    this.ProcessSectionForEulerian(domain, section, domainPath);
                }
                else
                {
                    this.ProcessSectionForLagrangian(domain, section, domainPath);
                }
            }

            dataFile.Save();
        }

        /// <summary>
        /// For Lagrangian runs, the Lagrangian and litter modules each get a copied hot start file
        /// under their initial keyword when enabled. When both are disabled nothing is added.
        /// </summary>
        private void ProcessSectionForLagrangian(Domain domain, MohidDataFileSection section, string domainPath)
        {
            if (domain.ProjectDomain.Modules.Lagrangian.IsEnabled)
            {
                // GetFile looks up the hot start file by domain relative path and type; the result
                // is dereferenced in CopyHotStartupFile.
                var file = this.startInfo.HotStartupFiles.GetFile(domainPath, MohidHotStartupFileType.Lagrangian);
                section.WriteAttribute(domain.ProjectDomain.Modules.Lagrangian.InitialKeyword, this.CopyHotStartupFile(domain, file));
            }

            if (domain.ProjectDomain.Modules.LitterOn.IsEnabled)
            {
                var file = this.startInfo.HotStartupFiles.GetFile(domainPath, MohidHotStartupFileType.Litter);
                section.WriteAttribute(domain.ProjectDomain.Modules.LitterOn.InitialKeyword, this.CopyHotStartupFile(domain, file));
            }
        }

        /// <summary>
        /// For Eulerian runs the hydrodynamic hot start is written unconditionally; turbulence and
        /// water property hot starts depend on module state.
        /// </summary>
        private void ProcessSectionForEulerian(Domain domain, MohidDataFileSection section, string domainPath)
        {
            // Always write the hydrodynamic hot start file
            var file = startInfo.HotStartupFiles.GetFile(domainPath, MohidHotStartupFileType.Hydrodynamic);
            section.WriteAttribute(domain.ProjectDomain.Modules.Hydrodynamic.InitialKeyword, CopyHotStartupFile(domain, file));

            // The GOTM module's state decides whether a turbulence hot start is copied, but the
            // entry is written under the Turbulence module's initial keyword.
            if (domain.ProjectDomain.Modules.GOTM.IsEnabled)
            {
                file = startInfo.HotStartupFiles.GetFile(domainPath, MohidHotStartupFileType.Turbulence);
                section.WriteAttribute(domain.ProjectDomain.Modules.Turbulence.InitialKeyword, this.CopyHotStartupFile(domain, file));
            }

            // Water properties need both the module enabled and at least one enabled property; an
            // enabled module with no enabled property gets no hot start entry.
            if (domain.ProjectDomain.Modules.WaterProperties.IsEnabled
                && domain.ProjectDomain.WaterProperties.HasEnabledProperties)
            {
                file = this.startInfo.HotStartupFiles.GetFile(domainPath, MohidHotStartupFileType.WaterProperties);
                section.WriteAttribute(domain.ProjectDomain.Modules.WaterProperties.InitialKeyword, this.CopyHotStartupFile(domain, file));
            }
        }

        /// <summary>
        /// Resets module output entries in the project file so that they match the current enabled
        /// state of each module.
        /// </summary>
        private static void ProcessModules(Domain domain, MohidDataFileSection section)
        {
            // Modules whose definition is incomplete are skipped and their entries are left
            // exactly as found in the file.
            var modules = domain.ProjectDomain.Modules.All.Where(c => c.IsCompleteDefinition).ToList();

            foreach (var module in modules)
            {
                // The initial keyword is removed for enabled and disabled modules alike; hot start
                // entries are re-added afterwards in WriteNomFich.
                section.RemoveAttributeIfExists(module.InitialKeyword);

                if (module.IsEnabled)
                {
                    // Enabled modules write results and final-state files into the result folder,
                    // for example DefaultHDFFileName "Hydrodynamic" gives paths ending in
                    // "Hydrodynamic.hdf" and "Hydrodynamic.fin".
                    section.WriteAttribute(module.HdfKeyword, domain.ProjectDomain.GetExecutionRelativePathUsingResultFolder(module.DefaultHDFFileName + ".hdf"));
                    section.WriteAttribute(module.FinalKeyword, domain.ProjectDomain.GetExecutionRelativePathUsingResultFolder(module.DefaultHDFFileName + ".fin"));
                }
                else
                {
                    // Disabled modules lose both output entries, so a module switched off since
                    // the template was built produces no output files.
                    section.RemoveAttributeIfExists(module.HdfKeyword);
                    section.RemoveAttributeIfExists(module.FinalKeyword);
                }
            }
        }

        /// <summary>
        /// Sets the simulation window in the domain's model file and, for Lagrangian runs, the time
        /// step.
        /// </summary>
        private void WriteModel(Domain domain)
        {
            var dataFile = new MohidDataFile(domain.ProjectDomain.Modules.Model.DataFileName);
            this.TraceWriteFile(dataFile.FileName);

            dataFile.Root.WriteAttribute("START", this.startInfo.StartTime);
            dataFile.Root.WriteAttribute("END", this.startInfo.EndTime);
            // WAVES is true only when the domain has the waves module and the run forces waves;
            // either one false writes false.
            dataFile.Root.WriteAttribute("WAVES", domain.ProjectDomain.Modules.Waves.IsEnabled && this.startInfo.ForceWaves);

            if (this.startInfo.IsLagrangianRun)
            {
                dataFile.Root.WriteAttribute("LAGRANGIAN", true);
                // Lagrangian runs use the output interval as time step in seconds, for example a
                // 15 minute output interval gives DT 900.
                dataFile.Root.WriteAttribute("DT", this.model.Outputs.OutputInterval.TotalSeconds);
            }

            dataFile.Save();
        }

        /// <summary>
        /// Edits the waves file only when the domain's waves module is enabled; otherwise the file
        /// is left untouched.
        /// </summary>
        private void WriteWaves(Domain domain)
        {
            if (!domain.ProjectDomain.Modules.Waves.IsEnabled)
            {
                return;
            }

            var wavesProperties = domain.ProjectDomain.Waves;
            var dataFile = new MohidDataFile(domain.ProjectDomain.Modules.Waves.DataFileName);
            this.TraceWriteFile(dataFile.FileName);

            dataFile.Root.WriteTimeSpanAttribute("OUTPUT_TIME", this.model.Outputs.OutputInterval);
            // Radiation tension keywords are aligned with the stress section layout chosen later
            // in WriteEulerianWaves.
            this.SetRadiationTension(domain, dataFile);
            // With ForceWaves false these flags are false and WriteWavesInput also forces constant
            // default values.
            dataFile.Root.WriteAttribute("WAVE_PERIOD", this.startInfo.ForceWaves);
            dataFile.Root.WriteAttribute("WAVE_HEIGHT", this.startInfo.ForceWaves);
            // Eulerian runs never read wave direction; Lagrangian runs read it only when waves are
            // forced, and its input is written below.
            if (this.startInfo.IsEulerianRun)
            {
                dataFile.Root.WriteAttribute("WAVE_DIRECTION", false);
            }
            else
            {
                dataFile.Root.WriteAttribute("WAVE_DIRECTION", this.startInfo.ForceWaves);
            }

            var inputs = this.model.Inputs;
            // GetByDomain picks the period and height inputs configured for this domain; both are
            // scalar inputs written as Double.
            this.WriteWavesInput(dataFile, wavesProperties.WavePeriod, inputs.GetByDomain(inputs.WavePeriod, domain.MohidDomain), ForcingInputType.Double);
            this.WriteWavesInput(dataFile, wavesProperties.WaveHeight, inputs.GetByDomain(inputs.WaveHeight, domain.MohidDomain), ForcingInputType.Double);

            if (startInfo.IsEulerianRun)
            {
                // Eulerian runs write the radiation stress input instead of wave direction.
                this.WriteEulerianWaves(domain, dataFile, inputs);
            }
            else
            {
                this.WriteWavesInput(dataFile, wavesProperties.WaveDirection, inputs.GetByDomain(inputs.WaveDirection, domain.MohidDomain), ForcingInputType.Double);
            }

            dataFile.Save();
        }

        /// <summary>
        /// Writes the wave radiation stress input in whichever layout the project's waves file
        /// uses.
        /// </summary>
        private void WriteEulerianWaves(Domain domain, MohidDataFile dataFile, MohidInputs wavesInputs)
        {
            var waveStresses = wavesInputs.GetByDomain(wavesInputs.WaveRadiationStresses, domain.MohidDomain);
            // A combined stress section takes the two-component input with explicit HDF field
            // names for X and Y; otherwise separate X and Y sections each take one component of
            // the same input.
            if (domain.ProjectDomain.Waves.WaveRadiationStress.ExistInProjectFile)
            {
                var section = this.WriteWavesInput(dataFile, domain.ProjectDomain.Waves.WaveRadiationStress, waveStresses, ForcingInputType.Vector);
                section.WriteAttribute("HDF_FIELD_NAME_X", "wave stress X");
                section.WriteAttribute("HDF_FIELD_NAME_Y", "wave stress Y");
            }
            else
            {
                this.WriteWavesInput(dataFile, domain.ProjectDomain.Waves.WaveStressX, waveStresses, ForcingInputType.VectorX);
                this.WriteWavesInput(dataFile, domain.ProjectDomain.Waves.WaveStressY, waveStresses, ForcingInputType.VectorY);
            }
        }

        /// <summary>
        /// Keeps exactly the radiation tension keywords that match the stress layout and removes
        /// the others, so the file never holds both forms.
        /// </summary>
        private void SetRadiationTension(Domain domain, MohidDataFile dataFile)
        {
            if (this.startInfo.IsEulerianRun)
            {
                if (domain.ProjectDomain.Waves.WaveRadiationStress.ExistInProjectFile)
                {
                    dataFile.Root.WriteAttribute("RADIATION_TENSION", this.startInfo.ForceWaves);
                    dataFile.Root.RemoveAttributeIfExists("RADIATION_TENSION_X");
                    dataFile.Root.RemoveAttributeIfExists("RADIATION_TENSION_Y");
                }
                else
                {
                    dataFile.Root.WriteAttribute("RADIATION_TENSION_X", this.startInfo.ForceWaves);
                    dataFile.Root.WriteAttribute("RADIATION_TENSION_Y", this.startInfo.ForceWaves);
                    dataFile.Root.RemoveAttributeIfExists("RADIATION_TENSION");
                }
            }
            else
            {
                // Lagrangian runs write no radiation stress input, so all three keywords are
                // removed.
                dataFile.Root.RemoveAttributeIfExists("RADIATION_TENSION_X");
                dataFile.Root.RemoveAttributeIfExists("RADIATION_TENSION_Y");
                dataFile.Root.RemoveAttributeIfExists("RADIATION_TENSION");
            }
        }

        /// <summary>
        /// Returns the section so callers can add keywords, such as the HDF field names for
        /// combined stresses.
        /// </summary>
        private MohidDataFileSection WriteWavesInput(MohidDataFile dataFile, MohidProjectWaveProperty waveProperty, IMohidForcingInput input, ForcingInputType inputType)
        {
            // The section is created if missing, with markers built from the tag, for example tag
            // "wave_height" gives "<begin_wave_height>" and "<end_wave_height>".
            var section = dataFile.Root.GetOrCreateSection(waveProperty.TagName, $"<begin_{waveProperty.TagName}>", $"<end_{waveProperty.TagName}>");
            section.WriteAttribute("NAME", waveProperty.Name);
            section.WriteAttribute("UNITS", waveProperty.Units);
            section.WriteAttribute("DESCRIPTION", waveProperty.Description);

            // When waves are not forced, the input is written as its constant default value even
            // if a time series exists.
            this.WriteForcingInput(section, input, inputType, !this.startInfo.ForceWaves);

            return section;
        }

        /// <summary>
        /// Edits every section of the atmosphere file according to its NAME value, choosing the
        /// matching model input for this domain.
        /// </summary>
        private void WriteAtmosphere(Domain domain)
        {
            var dataFile = new MohidDataFile(domain.ProjectDomain.Modules.Atmosphere.DataFileName);
            this.TraceWriteFile(dataFile.FileName);

            dataFile.Root.WriteTimeSpanAttribute("OUTPUT_TIME", this.model.Outputs.OutputInterval);

            var inputs = this.model.Inputs;
            var constantForcing = false;

            // Each section must carry one of the seven names handled below; any other name throws
            // NotSupportedException, which aborts this domain's writing.
            foreach (var section in dataFile.Root.Sections)
            {
                IMohidForcingInput input = null;
                switch (section.NameAttributeValue)
                {
                    case "air temperature":
                        input = inputs.GetByDomain(inputs.AirTemperature, domain.MohidDomain);
                        // constantForcing is reassigned in every case that uses it, so no value
                        // carries over from one section to the next.
                        constantForcing = !this.startInfo.ForceHeatFluxes;
                        this.WriteForcingInput(section, input, ForcingInputType.Double, constantForcing);
                        break;
                    case "relative humidity":
                        input = inputs.GetByDomain(inputs.RelativeHumidity, domain.MohidDomain);
                        constantForcing = !this.startInfo.ForceHeatFluxes;
                        this.WriteForcingInput(section, input, ForcingInputType.Double, constantForcing);
                        break;
                    case "solar radiation":
                        input = inputs.GetByDomain(inputs.SolarRadiation, domain.MohidDomain);
                        // Solar radiation is never forced constant by a run flag; it follows its
                        // own input settings.
                        this.WriteForcingInput(section, input, ForcingInputType.Double, false);

                        // Without any time series, solar radiation is still marked as not constant
                        // with no input file, replacing the REMAIN_CONSTANT true written by
                        // WriteForcingInput.
                        if (!input.UseScalarTimeSeries && !input.UseSpatialTimeSeries)
                        {
                            section.WriteAttribute("REMAIN_CONSTANT", false);
                            section.WriteAttribute("FILE_IN_TIME", "NONE");
                        }

                        break;
                    case "cloud cover":
                        input = inputs.GetByDomain(inputs.CloudCover, domain.MohidDomain);
                        this.WriteForcingInput(section, input, ForcingInputType.Double, false);
                        break;
                    case "wind velocity":
                        input = inputs.GetByDomain(inputs.WindVelocity, domain.MohidDomain);
                        constantForcing = !this.startInfo.ForceWind;
                        // The HDF field names are written after WriteForcingInput, so they survive
                        // its reset of file-related keywords.
                        this.WriteForcingInput(section, input, ForcingInputType.Vector, constantForcing);
                        section.WriteAttribute("HDF_FIELD_NAME_X", "wind velocity X");
                        section.WriteAttribute("HDF_FIELD_NAME_Y", "wind velocity Y");
                        break;
                    // Separate X and Y wind sections each take one component of the same wind
                    // input, with column 2 for X and 3 for Y in scalar time series.
                    case "wind velocity X":
                        input = inputs.GetByDomain(inputs.WindVelocity, domain.MohidDomain);
                        constantForcing = !this.startInfo.ForceWind;
                        this.WriteForcingInput(section, input, ForcingInputType.VectorX, constantForcing);
                        break;
                    case "wind velocity Y":
                        input = inputs.GetByDomain(inputs.WindVelocity, domain.MohidDomain);
                        constantForcing = !this.startInfo.ForceWind;
                        this.WriteForcingInput(section, input, ForcingInputType.VectorY, constantForcing);
                        break;
                    default:
                        throw new NotSupportedException(section.NameAttributeValue);
                }
            }

            dataFile.Save();
        }

        /// <summary>
        /// Removes OUTPUT_SHEAR_STRESS and switches wave tension on only when the waves module is
        /// enabled and waves are forced.
        /// </summary>
        private void WriteInterfaceSedimentWater(Domain domain)
        {
            var dataFile = new MohidDataFile(domain.ProjectDomain.Modules.InterfaceSedimentWater.DataFileName);
            this.TraceWriteFile(dataFile.FileName);

            dataFile.Root.RemoveAttributeIfExists("OUTPUT_SHEAR_STRESS");
            dataFile.Root.WriteAttribute("WAVETENSION", domain.ProjectDomain.Modules.Waves.IsEnabled && this.startInfo.ForceWaves);

            dataFile.Save();
        }

        private void WriteInterfaceWaterAir(Domain domain)
        {
            var dataFile = new MohidDataFile(domain.ProjectDomain.Modules.InterfaceWaterAir.DataFileName);
            this.TraceWriteFile(dataFile.FileName);

            // Writes the output time as a start of 0 followed by the interval in seconds, for
            // example 0 and 3600 for an hourly interval.
            dataFile.Root.WriteAttribute("OUTPUT_TIME", new[] { 0d, this.model.Outputs.OutputInterval.TotalSeconds });

            // The rugosity block must exist; without it InvalidDataException aborts this domain.
            var section = dataFile.Root.GetSection("rugosity");
            if (section == null)
            {
                throw new InvalidDataException(StringHelper.FormatCurrentCulture(ExecutionResources.SectionIsMissingInFile, "rugosity", dataFile.FileName));
            }

            section.WriteAttribute("WAVES_FUNCTION", domain.ProjectDomain.Modules.Waves.IsEnabled && this.startInfo.ForceWaves);

            dataFile.Save();
        }

        /// <summary>
        /// Rebuilds the list of time series output points from the model outputs.
        /// </summary>
        private void WriteTimeSeriesLocation(string timeSeriesLocationFileName)
        {
            var dataFile = new MohidDataFile(timeSeriesLocationFileName, true);
            this.TraceWriteFile(dataFile.FileName);

            // Clearing discards all previous content, so the file holds only the two keywords and
            // one TimeSerie block per output point; with no output points only the keywords
            // remain.
            dataFile.Root.Clear();
            dataFile.Root.WriteAttribute("DT_OUTPUT_TIME", this.model.Outputs.TimeSeriesOutputInterval.TotalSeconds);
            dataFile.Root.WriteAttribute("IGNORE_ON", true);

            foreach (var timeSeries in this.model.Outputs.TimeSeries)
            {
                var section = dataFile.Root.CreateSection("TimeSerie", "<BeginTimeSerie>", "<EndTimeSerie>");
                section.WriteAttribute("NAME", timeSeries.Name);
                section.WriteAttribute("COORD_X", timeSeries.X);
                section.WriteAttribute("COORD_Y", timeSeries.Y);
                section.WriteAttribute("DEPTH_LEVEL", timeSeries.Depth);
            }

            dataFile.Save();
        }

        /// <summary>
        /// Configures one forcing section: a constant default value, replaced by a spatial or
        /// scalar time series file unless forceConstantValue is true.
        /// </summary>
        private void WriteForcingInput(MohidDataFileSection section, IMohidForcingInput input, ForcingInputType inputType, bool forceConstantValue)
        {
            // File-related keywords from the template are removed first so that the constant setup
            // below starts from a known state.
            section.RemoveAttributeIfExists("FILENAME");
            section.RemoveAttributeIfExists("FIELD4D");
            section.RemoveAttributeIfExists("SPATIAL_INTERPOL");
            section.RemoveAttributeIfExists("EXTRAPOLATE");

            // The cast must match the input's concrete type; a scalar input paired with a vector
            // type, or the reverse, throws InvalidCastException.
            switch (inputType)
            {
                case ForcingInputType.Double:
                    section.WriteAttribute("DEFAULTVALUE", ((MohidForcingInputDouble)input).DefaultValue);
                    break;
                case ForcingInputType.Vector:
                    var vector2D = ((MohidForcingInputVector2D)input).DefaultValue;
                    // Vector inputs write both components on one line, for example X 1.5 and Y
                    // -0.3 as default value.
                    section.WriteAttribute("DEFAULTVALUE", vector2D.X, vector2D.Y);
                    break;
                case ForcingInputType.VectorX:
                    section.WriteAttribute("DEFAULTVALUE", ((MohidForcingInputVector2D)input).DefaultValue.X);
                    break;
                case ForcingInputType.VectorY:
                    section.WriteAttribute("DEFAULTVALUE", ((MohidForcingInputVector2D)input).DefaultValue.Y);
                    break;
            }

            // Constant baseline: no file in time, constant initialisation and no time series. It
            // stays in effect when forcing is disabled or the input has no time series.
            section.WriteAttribute("FILE_IN_TIME", "NONE");
            section.WriteAttribute("INITIALIZATION_METHOD", "CONSTANT");
            section.WriteAttribute("REMAIN_CONSTANT", true);
            section.RemoveAttributeIfExists("FILENAME");
            section.WriteAttribute("TIME_SERIE", false);

            if (!forceConstantValue)
            {
                // A spatial time series takes precedence over a scalar one when an input has both.
                if (input.UseSpatialTimeSeries)
                {
                    var fileName = this.timeSeriesWriter.GetTimeSeriesFileNameBySource(input);
                    section.WriteAttribute("FILE_IN_TIME", "HDF");
                    section.WriteAttribute("INITIALIZATION_METHOD", "HDF");
                    section.WriteAttribute("REMAIN_CONSTANT", false);
                    section.WriteAttribute("FILENAME", this.GetRelativePath(fileName));

                    // HDF_FIELD_NAME is removed only in this branch; HDF_FIELD_NAME_X and
                    // HDF_FIELD_NAME_Y written by callers afterwards are unaffected.
                    section.RemoveAttributeIfExists("HDF_FIELD_NAME");
                    // The FIELD4D, SPATIAL_INTERPOL and EXTRAPOLATE flags were removed at the
                    // start, so they appear only when the input asks for interpolation.
                    if (input.EnableMohidSpatialInterpolation)
                    {
                        section.WriteAttribute("FIELD4D", true);
                        section.WriteAttribute("SPATIAL_INTERPOL", true);
                        section.WriteAttribute("EXTRAPOLATE", true);
                    }
                }
                else if (input.UseScalarTimeSeries)
                {
                    var fileName = this.timeSeriesWriter.GetTimeSeriesFileNameBySource(input);
                    section.WriteAttribute("FILE_IN_TIME", "TIMESERIE");
                    section.WriteAttribute("REMAIN_CONSTANT", false);
                    section.WriteAttribute("FILENAME", this.GetRelativePath(fileName));

                    // Column numbers select values in the time series file: 2 for a scalar or an X
                    // component, 3 for a Y component, and 2 and 3 for a two-component vector.
                    switch (inputType)
                    {
                        case ForcingInputType.Double:
                            section.WriteAttribute("DATA_COLUMN", 2);
                            break;
                        case ForcingInputType.Vector:
                            section.WriteAttribute("DATA_COLUMN_X", 2);
                            section.WriteAttribute("DATA_COLUMN_Y", 3);
                            break;
                        case ForcingInputType.VectorX:
                            section.WriteAttribute("DATA_COLUMN", 2);
                            break;
                        case ForcingInputType.VectorY:
                            section.WriteAttribute("DATA_COLUMN", 3);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies a hot start file into the domain data directory under a fixed name and returns
        /// the path to write into the project file.
        /// </summary>
        private string CopyHotStartupFile(Domain domain, MohidHotStartupFile hotStartupFile)
        {
            // Source names ending in '5' get ".ini5", others ".ini", for example a Hydrodynamic
            // file "run.fin5" is copied to "Hydrodynamic.ini5".
            var extension = hotStartupFile.FileName.EndsWith('5') ? ".ini5" : ".ini";
            var destinationFile = Path.Combine(domain.ProjectDomain.DataDirectory, hotStartupFile.FileType.ToString() + extension);
            TraceSource.TraceVerbose(StringHelper.FormatCurrentCulture(ExecutionResources.CopyHotStartupFile, this.startInfo.RunDirectory.GetRelativePathTo(hotStartupFile.FileName), this.startInfo.RunDirectory.GetRelativePathTo(destinationFile)));
            // File.Copy throws IOException if the destination already exists, so each type can be
            // copied once per domain.
            File.Copy(hotStartupFile.FileName, destinationFile);
            // The returned path always ends in ".ini", even when the copied file carries ".ini5";
            // the replacement acts on the whole path text.
            destinationFile = destinationFile.Replace(".ini5", ".ini");
            return this.GetRelativePath(destinationFile);
        }

        /// <summary>
        /// Logs a data file about to be edited, with its path relative to the run directory.
        /// </summary>
        private void TraceWriteFile(string fullPath)
        {
            var relativePath = startInfo.RunDirectory.GetRelativePathTo(fullPath);
            TraceSource.TraceVerbose(StringHelper.FormatCurrentCulture(ExecutionResources.WriteFile, relativePath));
        }

        /// <summary>
        /// Appends bypass discharge blocks for this domain to the discharges file saved by
        /// WriteEulerianDischarges.
        /// </summary>
        private void WriteBypassDischarges(Domain domain)
        {
            // The cast succeeds only for Eulerian models; this method is called only from the
            // Eulerian branch.
            var eulerianModel = (MohidModelEulerian)this.model;

            if (domain.ProjectDomain.Modules.Discharges.IsEnabled)
            {
                var dataFile = new MohidDataFile(domain.ProjectDomain.Modules.Discharges.DataFileName);
                this.TraceWriteFile(dataFile.FileName);

                // The root is not cleared, so blocks are appended after the discharges already
                // written.
                MohidDataFileSection section = dataFile.Root;

                // Write the bypass discharges
                foreach (var bypass in eulerianModel.BypassDischarges.Where(d => d.Domain == domain.MohidDomain))
                {
                    // Each block is preceded by an empty line and a banner of comments naming the
                    // bypass.
                    section.Elements.Add(new MohidDataFileComment(String.Empty));
                    section.Elements.Add(new MohidDataFileComment("!########################################"));
                    section.Elements.Add(new MohidDataFileComment($"! BYPASS {bypass.Name}"));
                    section.Elements.Add(new MohidDataFileComment("!########################################"));

                    var ds = section.CreateSection("discharge", "<begindischarge>", "<enddischarge>");
                    ds.WriteAttribute("NAME", bypass.Name);
                    ds.WriteAttribute("DESCRIPTION", "---");
                    ds.WriteAttribute("DEFAULT_FLOW_VALUE", bypass.Flow.DefaultValue);
                    // BYPASS_ON is written as 1; the cell indices and bypass side come straight
                    // from the bypass configuration.
                    ds.WriteAttribute("BYPASS_ON", 1);
                    ds.WriteAttribute("I_CELL", bypass.BypassCellI);
                    ds.WriteAttribute("J_CELL", bypass.BypassCellJ);
                    ds.WriteAttribute("K_CELL", bypass.BypassCellK);
                    ds.WriteAttribute("BYPASS_I", bypass.BypassI);
                    ds.WriteAttribute("BYPASS_J", bypass.BypassJ);
                    ds.WriteAttribute("BYPASS_K", bypass.BypassK);
                    ds.WriteAttribute("BYPASS_SIDE", bypass.BypassSide);

                    // A flow time series file replaces the default flow, read from column 2.
                    if (bypass.Flow.UseTimeSeries)
                    {
                        var dynamicFlowFilePath = this.timeSeriesWriter.GetTimeSeriesFileNameBySource(bypass.Flow);
                        ds.WriteAttribute("DATA_BASE_FILE", this.GetRelativePath(dynamicFlowFilePath));
                        ds.WriteAttribute("FLOW_COLUMN", 2);
                    }

                    foreach (var dischargeProperty in bypass.AllProperties)
                    {
                        // Properties not activated in this domain's Eulerian settings are left out
                        // of the block.
                        if (domain.MohidDomain.EulerianInfo.ActivatedWaterProperties.Contains(dischargeProperty.MohidName))
                        {
                            var dss = ds.CreateSection("property", "<<beginproperty>>", "<<endproperty>>");
                            dss.WriteAttribute("NAME", dischargeProperty.MohidName);
                            dss.WriteAttribute("UNITS", dischargeProperty.Units);
                            dss.WriteAttribute("DESCRIPTION", dischargeProperty.Description);
                            dss.WriteAttribute("DEFAULTVALUE", dischargeProperty.Value.DefaultValue);
                        }
                    }
                }

                dataFile.Save();
            }
        }

        /// <summary>
        /// Sets turbulence restart and continuation keywords depending on whether the GOTM module
        /// is enabled.
        /// </summary>
        private void WriteEulerianTurbulence(Domain domain)
        {
            var dataFile = new MohidDataFile(domain.ProjectDomain.Modules.Turbulence.DataFileName);
            this.TraceWriteFile(dataFile.FileName);

            if (domain.ProjectDomain.Modules.GOTM.IsEnabled)
            {
                // With GOTM on, continuation follows the domain's hot start state, and restart
                // files are written from time 0 at the restart interval without overwriting.
                dataFile.Root.WriteAttribute("CONTINUOUS", this.startInfo.UsesHotStart(domain.IsRootDomain));
                dataFile.Root.WriteAttribute("RESTART_FILE_OUTPUT_TIME", 0d, this.model.Outputs.RestartFilesInterval.TotalSeconds);
                dataFile.Root.WriteAttribute("RESTART_FILE_OVERWRITE", false);
            }
            else
            {
                // With GOTM off, continuation is disabled and the restart keywords are removed.
                dataFile.Root.WriteAttribute("CONTINUOUS", false);
                dataFile.Root.RemoveAttributeIfExists("RESTART_FILE_OUTPUT_TIME");
                dataFile.Root.RemoveAttributeIfExists("RESTART_FILE_OVERWRITE");
            }

            dataFile.Save();
        }

        /// <summary>
        /// Edits the hydrodynamic file: continuation, forcing flags, outputs and nesting keywords
        /// that depend on root status and cold start type.
        /// </summary>
        private void WriteEulerianHydrodynamic(Domain domain, string timeSeriesLocationFileName)
        {
            var eulerianModel = (MohidModelEulerian)this.model;
            var dataFile = new MohidDataFile(domain.ProjectDomain.Modules.Hydrodynamic.DataFileName);
            this.TraceWriteFile(dataFile.FileName);

            dataFile.Root.WriteAttribute("CONTINUOUS", this.startInfo.UsesHotStart(domain.IsRootDomain));
            // Tide and wave stress each need both the domain module and the matching force flag;
            // wind depends on the run flag alone.
            dataFile.Root.WriteAttribute("TIDE", domain.ProjectDomain.Modules.Tides.IsEnabled && this.startInfo.ForceTide);
            dataFile.Root.WriteAttribute("WIND", this.startInfo.ForceWind);
            dataFile.Root.WriteAttribute("WAVE_STRESS", domain.ProjectDomain.Modules.Waves.IsEnabled && this.startInfo.ForceWaves);
            dataFile.Root.WriteAttribute("OUTPUT_WATER_LEVEL_UNITS", 2);
            dataFile.Root.WriteTimeSpanAttribute("RESTART_FILE_OUTPUT_TIME", this.model.Outputs.RestartFilesInterval);
            dataFile.Root.WriteAttribute("RESTART_FILE_OVERWRITE", false);
            dataFile.Root.WriteTimeSpanAttribute("OUTPUT_TIME", this.model.Outputs.OutputInterval);
            // SUBMODEL_FATHER_HOT_START and SUBMODEL_EXTRAPOLATE are removed before the branches
            // below, so they remain only for child domains in a ChildrenOnly cold start.
            dataFile.Root.RemoveAttributeIfExists("SURFACE_OUTPUT_TIME");
            dataFile.Root.RemoveAttributeIfExists("SUBMODEL_FATHER_HOT_START");
            dataFile.Root.RemoveAttributeIfExists("SUBMODEL_EXTRAPOLATE");

            dataFile.Root.WriteAttribute("TIME_SERIE", this.model.Outputs.HasScalarTimeSeries);
            // Points to the TimeSeriesLocation.dat written for this domain at the start of the
            // domain loop.
            dataFile.Root.WriteAttribute("TIME_SERIE_LOCATION", this.GetRelativePath(timeSeriesLocationFileName));

            // Only the root domain receives offshore assimilation and boundary forcing, all three
            // switched by ForceOffshore.
            if (domain.IsRootDomain)
            {
                dataFile.Root.WriteAttribute("DATA_ASSIMILATION", this.startInfo.ForceOffshore);
                dataFile.Root.WriteAttribute("BRFORCE", this.startInfo.ForceOffshore);
                dataFile.Root.WriteAttribute("BRWATERLEVEL", this.startInfo.ForceOffshore);

                // In a FatherOnly cold start the root starts from a uniform elevation equal to the
                // offshore water level default.
                if (this.startInfo.ColdStart == ColdStartType.FatherOnly)
                {
                    dataFile.Root.WriteAttribute("INITIAL_ELEVATION", true);
                    dataFile.Root.WriteAttribute("INITIAL_ELEVATION_VALUE", eulerianModel.OffshoreInputs.WaterLevel.DefaultValue);
                }
            }
            else
            {
                // In a FatherOnly cold start, child domains have assimilation, nesting and
                // discharges switched off.
                if (this.startInfo.ColdStart == ColdStartType.FatherOnly)
                {
                    dataFile.Root.WriteAttribute("DATA_ASSIMILATION", false);
                    dataFile.Root.WriteAttribute("SUBMODEL", false);
                    dataFile.Root.WriteAttribute("RADIATION", 0);
                    dataFile.Root.WriteAttribute("LOCAL_SOLUTION", 1);
                    dataFile.Root.WriteAttribute("WATER_DISCHARGES", false);
                }
                else if (this.startInfo.ColdStart == ColdStartType.ChildrenOnly)
                {
                    dataFile.Root.WriteAttribute("SUBMODEL_FATHER_HOT_START", true);
                    dataFile.Root.WriteAttribute("SUBMODEL_EXTRAPOLATE", false);
                }
            }

            dataFile.Save();
        }

        /// <summary>
        /// Edits each activated water property block, setting defaults, outputs, continuation,
        /// decay options and nesting per domain. Nothing is edited when the module is disabled.
        /// </summary>
        private void WriteEulerianWaterProperties(Domain domain, string timeSeriesLocationFileName)
        {
            if (domain.ProjectDomain.Modules.WaterProperties.IsEnabled)
            {
                var dataFile = new MohidDataFile(domain.ProjectDomain.Modules.WaterProperties.DataFileName);
                this.TraceWriteFile(dataFile.FileName);

                // Restart and output times are written as a start of 0 followed by the interval in
                // seconds.
                dataFile.Root.WriteAttribute("RESTART_FILE_OUTPUT_TIME", 0d, this.model.Outputs.RestartFilesInterval.TotalSeconds);
                dataFile.Root.WriteAttribute("RESTART_FILE_OVERWRITE", false);
                dataFile.Root.WriteAttribute("OUTPUT_TIME", 0d, this.model.Outputs.OutputInterval.TotalSeconds);
                dataFile.Root.RemoveAttributeIfExists("SURFACE_OUTPUT_TIME");

                dataFile.Root.WriteAttribute("TIME_SERIE", this.model.Outputs.HasScalarTimeSeries);
                dataFile.Root.WriteAttribute("TIME_SERIE_LOCATION", this.GetRelativePath(timeSeriesLocationFileName));

                foreach (var mohidWaterProperty in this.model.WaterProperties.AllProperties)
                {
                    // Properties disabled in this domain's project are skipped and their blocks
                    // are left as found.
                    var activated = domain.ProjectDomain.WaterProperties.GetWaterProperty(mohidWaterProperty).IsEnabled;

                    if (activated)
                    {
                        // The block is found by its NAME value; a missing block throws
                        // NotSupportedException and aborts this domain.
                        var section = dataFile.Root.GetSectionUsingNameValueAttribute(mohidWaterProperty.MohidName);
                        if (section == null)
                        {
                            throw new NotSupportedException(StringHelper.FormatCurrentCulture(ExecutionResources.SectionIsMissingInFile, mohidWaterProperty.Name, Path.GetFileName(dataFile.FileName)));
                        }

                        // All nested sections and REINITIALIZE keywords are removed from the
                        // block; ToList runs first so the element list is not modified while it is
                        // being enumerated.
                        section.Sections.ToList().ForEach(c => section.Elements.Remove(c));
                        section.Attributes.Where(a => a.Name.StartsWith("REINITIALIZE", StringComparison.InvariantCultureIgnoreCase)).ToList().ForEach(c => section.Elements.Remove(c));

                        section.RemoveAttributeIfExists("OUTPUT_SURFACE_HDF");
                        section.RemoveAttributeIfExists("SUBMODEL_INI");
                        section.RemoveAttributeIfExists("SUBMODEL_EXTRAPOLATE");

                        section.WriteAttribute("DEFAULTVALUE", mohidWaterProperty.DefaultValue);
                        // OLD follows the domain's hot start state, but coliform properties
                        // overwrite it with false further down.
                        section.WriteAttribute("OLD", this.startInfo.UsesHotStart(domain.IsRootDomain));
                        section.WriteAttribute("OUTPUT_HDF", true);
                        section.WriteAttribute("TIME_SERIE", mohidWaterProperty.OutputTimeSeries);

                        switch (mohidWaterProperty.VariableType)
                        {
                            case MohidVariableType.Temperature:
                                // Surface fluxes are switched on for temperature only in Eulerian
                                // runs that force heat fluxes.
                                section.WriteAttribute("SURFACE_FLUXES", this.startInfo.IsEulerianRun && this.startInfo.ForceHeatFluxes);
                                break;
                            case MohidVariableType.FecalColiforms:
                            case MohidVariableType.EscherichiaColi:
                                // Fecal coliforms and E. coli share this branch; the ternary picks
                                // the T90 settings of the matching organism.
                                var t90Info = mohidWaterProperty.VariableType == MohidVariableType.FecalColiforms ? this.model.WaterProperties.T90FecalColiforms : this.model.WaterProperties.T90EscherichiaColi;
                                section.WriteAttribute("T90_VARIABLE", t90Info.IsT90Variable);
                                section.WriteAttribute("T90_VAR_METHOD", t90Info.T90Method);
                                section.WriteAttribute("OLD", false);
                                break;
                        }

                        // In the root domain only salinity and temperature get offshore
                        // assimilation and the boundary condition value.
                        if (domain.IsRootDomain)
                        {
                            if (mohidWaterProperty.VariableType == MohidVariableType.Salinity || mohidWaterProperty.VariableType == MohidVariableType.Temperature)
                            {
                                section.WriteAttribute("DATA_ASSIMILATION", this.startInfo.ForceOffshore);
                                section.WriteAttribute("BOUNDARY_CONDITION", 4);
                            }
                        }
                        else
                        {
                            // Child domains in a FatherOnly cold start have assimilation, nesting,
                            // transport and discharges switched off for each property.
                            if (this.startInfo.ColdStart == ColdStartType.FatherOnly)
                            {
                                section.WriteAttribute("DATA_ASSIMILATION", false);
                                section.WriteAttribute("SUBMODEL", false);
                                section.WriteAttribute("ADVECTION_DIFFUSION", false);
                                section.WriteAttribute("DISCHARGES", false);
                            }
                            else if (this.startInfo.ColdStart == ColdStartType.ChildrenOnly)
                            {
                                section.WriteAttribute("SUBMODEL_INI", true);
                                section.WriteAttribute("SUBMODEL_EXTRAPOLATE", false);
                            }
                        }
                    }
                }

                dataFile.Save();
            }
        }

        /// <summary>
        /// Rebuilds the discharges file from the configured Eulerian discharges and the manual
        /// discharges; nothing is written when the discharges module is off.
        /// </summary>
        private void WriteEulerianDischarges(Domain domain)
        {
            if (domain.ProjectDomain.Modules.Discharges.IsEnabled)
            {
                var dataFile = new MohidDataFile(domain.ProjectDomain.Modules.Discharges.DataFileName);
                this.TraceWriteFile(dataFile.FileName);

                MohidDataFileSection section = dataFile.Root;
                // Clearing discards the template's discharges; bypass blocks are appended later by
                // WriteBypassDischarges.
                section.Clear();
                section.WriteAttribute("IGNORE_ON", true);

                // OfType keeps only Eulerian discharges. No domain filter is applied here, so each
                // domain's file lists every one of them, and only their properties are filtered
                // per domain.
                var eulerianDischarges = this.startInfo.ConfiguredDischarges.OfType<MohidEulerianDischarge>();
                foreach (var discharge in eulerianDischarges)
                {
                    section.Elements.Add(new MohidDataFileComment(String.Empty));
                    section.Elements.Add(new MohidDataFileComment("!########################################"));
                    section.Elements.Add(new MohidDataFileComment($"! {discharge.Name}"));
                    section.Elements.Add(new MohidDataFileComment("!########################################"));

                    var ds = section.CreateSection("discharge", "<begindischarge>", "<enddischarge>");
                    ds.WriteAttribute("NAME", discharge.Name);
                    ds.WriteAttribute("DESCRIPTION", "---");
                    ds.WriteAttribute("DEFAULT_FLOW_VALUE", discharge.Flow.DefaultValue);
                    ds.WriteAttribute("COORD_X", discharge.X);
                    ds.WriteAttribute("COORD_Y", discharge.Y);
                    ds.WriteEnumAttribute<MohidDischargeLevel>("VERTICAL_DISCHARGE", discharge.DischargeLevel);

                    // A flow time series file replaces the default flow, read from column 2.
                    if (discharge.Flow.UseTimeSeries)
                    {
                        var dynamicFlowFilePath = this.timeSeriesWriter.GetTimeSeriesFileNameBySource(discharge.Flow);
                        ds.WriteAttribute("DATA_BASE_FILE", this.GetRelativePath(dynamicFlowFilePath));
                        ds.WriteAttribute("FLOW_COLUMN", 2);
                    }

                    foreach (var dischargeProperty in discharge.AllProperties)
                    {
                        // Properties not activated in this domain's Eulerian settings are left
                        // out.
                        if (domain.MohidDomain.EulerianInfo.ActivatedWaterProperties.Contains(dischargeProperty.MohidName))
                        {
                            var ps = ds.CreateSection("property", "<<beginproperty>>", "<<endproperty>>");
                            ps.WriteAttribute("NAME", dischargeProperty.MohidName);
                            ps.WriteAttribute("UNITS", dischargeProperty.Units);
                            ps.WriteAttribute("DESCRIPTION", dischargeProperty.Description);
                            ps.WriteAttribute("DEFAULTVALUE", dischargeProperty.Value.DefaultValue);

                            // A property time series is looked up by the property itself and read
                            // from column 2.
                            if (dischargeProperty.Value.UseTimeSeries)
                            {
                                var fileName = this.timeSeriesWriter.GetTimeSeriesFileNameBySource(dischargeProperty);
                                ps.WriteAttribute("TIME_SERIE_COLUMN", 2);
                                ps.WriteAttribute("FILENAME", this.GetRelativePath(fileName));
                            }
                        }
                    }
                }

                // Manual discharges follow configured ones in the same file; their flow and
                // property values are plain numbers written directly.
                foreach (var manualDischarge in this.startInfo.ManualDischarges)
                {
                    section.Elements.Add(new MohidDataFileComment(String.Empty));
                    section.Elements.Add(new MohidDataFileComment("!########################################"));
                    section.Elements.Add(new MohidDataFileComment($"! MANUAL DISCHARGE {manualDischarge.Name}"));
                    section.Elements.Add(new MohidDataFileComment("!########################################"));

                    var ds = section.CreateSection("discharge", "<begindischarge>", "<enddischarge>");
                    ds.WriteAttribute("NAME", manualDischarge.Name);
                    ds.WriteAttribute("DESCRIPTION", "---");
                    ds.WriteAttribute("DEFAULT_FLOW_VALUE", manualDischarge.Flow);
                    ds.WriteAttribute("COORD_X", manualDischarge.X);
                    ds.WriteAttribute("COORD_Y", manualDischarge.Y);
                    ds.WriteEnumAttribute<MohidDischargeLevel>("VERTICAL_DISCHARGE", manualDischarge.EulerianDischargeLevel);

                    // With a time window, the flow file is looked up by the manual discharge
                    // object itself and read from column 2.
                    if (manualDischarge.UseTimeWindow)
                    {
                        var dynamicFlowFilePath = this.timeSeriesWriter.GetTimeSeriesFileNameBySource(manualDischarge);
                        ds.WriteAttribute("DATA_BASE_FILE", this.GetRelativePath(dynamicFlowFilePath));
                        ds.WriteAttribute("FLOW_COLUMN", 2);
                    }

                    foreach (var dischargeProperty in manualDischarge.AllProperties)
                    {
                        if (domain.MohidDomain.EulerianInfo.ActivatedWaterProperties.Contains(dischargeProperty.MohidName))
                        {
                            var ps = ds.CreateSection("property", "<<beginproperty>>", "<<endproperty>>");
                            ps.WriteAttribute("NAME", dischargeProperty.MohidName);
                            ps.WriteAttribute("UNITS", dischargeProperty.Units);
                            ps.WriteAttribute("DEFAULTVALUE", dischargeProperty.Value);
                        }
                    }
                }

                dataFile.Save();
            }
        }

        /// <summary>
        /// Edits offshore assimilation inputs, only for the root domain and only when the
        /// assimilation module is enabled.
        /// </summary>
        private void WriteAssimilation(Domain domain)
        {
            // The cast runs before the module check, so it applies to every call; this method is
            // reached only in Eulerian runs.
            var eulerianModel = (MohidModelEulerian)this.model;
            if (domain.ProjectDomain.Modules.Assimilation.IsEnabled && domain.IsRootDomain)
            {
                var dataFile = new MohidDataFile(domain.ProjectDomain.Modules.Assimilation.DataFileName);
                this.TraceWriteFile(dataFile.FileName);

                // All property blocks of the file; each offshore input is matched to one of them
                // by NAME, ignoring case.
                var propertiesSection = dataFile.Root.GetSections("property");

                foreach (var input in eulerianModel.OffshoreInputs.AllInputs)
                {
                    var inputVariableName = input.Key;
                    var value = input.Value;

                    var section = propertiesSection.FirstOrDefault(v => v.NameAttributeValue.Equals(inputVariableName, StringComparison.OrdinalIgnoreCase));
                    // Offshore inputs without a matching block are skipped silently; a matching
                    // block without a nested field block throws.
                    if (section != null)
                    {
                        var fieldSection = section.GetSection("field");
                        if (fieldSection == null)
                        {
                            throw new InvalidOperationException(StringHelper.FormatCurrentCulture(MohidResources.AssimilationMissingFieldBlockForVariable, section.NameAttributeValue, dataFile.FileName));
                        }

                        // Each field starts as a constant default with no input file.
                        fieldSection.WriteAttribute("DEFAULTVALUE", value.DefaultValue);
                        fieldSection.WriteAttribute("FILE_IN_TIME", "NONE");
                        fieldSection.RemoveAttributeIfExists("FILENAME");

                        // It switches to an HDF file only when offshore forcing is on and the
                        // writer produced a file for this input.
                        if (this.startInfo.ForceOffshore && this.timeSeriesWriter.ContainsTimeSeriesFileNameBySource(value))
                        {
                            var datFileName = this.timeSeriesWriter.GetTimeSeriesFileNameBySource(value);
                            fieldSection.WriteAttribute("FILE_IN_TIME", "hdf");
                            fieldSection.WriteAttribute("FILENAME", this.GetRelativePath(datFileName));
                        }
                    }
                }

                dataFile.Save();
            }
        }

        /// <summary>
        /// For embedded Lagrangian runs, imposes the hydrodynamic solution read from this domain's
        /// Eulerian hydrodynamic best file.
        /// </summary>
        private void WriteLagrangianHydrodynamicUsingBestFiles(Domain domain)
        {
            if (domain.ProjectDomain.Modules.Hydrodynamic.IsEnabled)
            {
                var dataFile = new MohidDataFile(domain.ProjectDomain.Modules.Hydrodynamic.DataFileName);
                this.TraceWriteFile(dataFile.FileName);

                var bestFile = this.startInfo.EulerianBestFiles.GetFileName(domain.MohidDomain, MohidEulerianBestFilesType.Hydrodynamic);

                dataFile.Root.WriteTimeSpanAttribute("OUTPUT_TIME", this.model.Outputs.OutputInterval);
                dataFile.Root.WriteAttribute("OUTPUT_WATER_LEVEL_UNITS", 2);
                dataFile.Root.WriteAttribute("EVOLUTION", "Imposed Solution");

                // Blocks are matched on the section name, not on a NAME value; listed variables
                // without a block are skipped.
                var variablesNames = new string[] { "velocity_u", "velocity_v", "velocity_w", "velocity_modulus", "waterlevel", "temperature" };
                foreach (var variableName in variablesNames)
                {
                    var section = dataFile.Root.Sections.FirstOrDefault(s => s.Name == variableName);
                    if (section != null)
                    {
                        section.WriteAttribute("INITIALIZATION_METHOD", "hdf");
                        section.WriteAttribute("FILE_IN_TIME", "hdf");
                        section.WriteAttribute("FILENAME", this.GetRelativePath(bestFile));
                    }
                }

                dataFile.Save();
            }
        }

        /// <summary>
        /// For standalone Lagrangian runs, imposes velocities and water level from the model's
        /// Eulerian forcing inputs, using written files where available and constants otherwise.
        /// </summary>
        private void WriteLagrangianHydrodynamicUsingForcing(Domain domain)
        {
            var langragianModel = (MohidModelLagrangian)this.model;
            // Nothing is written when the hydrodynamic module is off or the model has no Eulerian
            // inputs.
            if (domain.ProjectDomain.Modules.Hydrodynamic.IsEnabled && langragianModel.LangragianEulerianInputs != null)
            {
                // Maps input keys to section names in the hydrodynamic file; input keys outside
                // this map are ignored.
                var variablesMap = new Dictionary<string, string>()
                    {
                        { "velocity U", "velocity_u" },
                        { "velocity V", "velocity_v" },
                        { "water level", "waterlevel" }
                    };

                var dataFile = new MohidDataFile(domain.ProjectDomain.Modules.Hydrodynamic.DataFileName);
                this.TraceWriteFile(dataFile.FileName);

                dataFile.Root.WriteTimeSpanAttribute("OUTPUT_TIME", this.model.Outputs.OutputInterval);
                dataFile.Root.WriteAttribute("OUTPUT_WATER_LEVEL_UNITS", 2);
                dataFile.Root.WriteAttribute("EVOLUTION", "Imposed Solution");

                foreach (var input in langragianModel.LangragianEulerianInputs)
                {
                    // Inputs with no domain apply to every domain; others apply only to their own
                    // domain. Inputs are processed in list order, so a later input for the same
                    // key overwrites an earlier one.
                    if (input.Domain == null || input.Domain == domain.MohidDomain)
                    {
                        foreach (var item in input.Inputs.AllInputs)
                        {
                            if (variablesMap.ContainsKey(item.Key))
                            {
                                var variableName = variablesMap[item.Key];

                                var section = dataFile.Root.Sections.FirstOrDefault(s => s.Name == variableName);
                                var inputForcing = item.Value;

                                // An existing section with a written time series file is read from
                                // HDF.
                                if (section != null && this.timeSeriesWriter.ContainsTimeSeriesFileNameBySource(inputForcing))
                                {
                                    var datFileName = this.timeSeriesWriter.GetTimeSeriesFileNameBySource(inputForcing);
                                    section.WriteAttribute("INITIALIZATION_METHOD", "hdf");
                                    section.WriteAttribute("FILE_IN_TIME", "hdf");
                                    section.WriteAttribute("FILENAME", this.GetRelativePath(datFileName));
                                }
                                else
                                {
                                    // Without a file the constant setup needs the section, so a
                                    // missing section throws and aborts this domain.
                                    if (section == null)
                                    {
                                        throw new ArgumentNullException("Mohid data file section is null, attributes can't be written or removed.");
                                    }

                                    section.WriteAttribute("INITIALIZATION_METHOD", "CONSTANT");
                                    section.WriteAttribute("FILE_IN_TIME", "NONE");
                                    section.WriteAttribute("DEFAULTVALUE", inputForcing.DefaultValue);
                                    section.RemoveAttributeIfExists("FILENAME");
                                }
                            }
                        }
                    }
                }

                dataFile.Save();
            }
        }

        /// <summary>
        /// For embedded Lagrangian runs, points every activated water property to this domain's
        /// Eulerian water properties best file.
        /// </summary>
        private void WriteLagrangianWaterPropertiesUsingBestFiles(Domain domain)
        {
            if (domain.ProjectDomain.Modules.WaterProperties.IsEnabled)
            {
                var dataFile = new MohidDataFile(domain.ProjectDomain.Modules.WaterProperties.DataFileName);
                this.TraceWriteFile(dataFile.FileName);

                var bestFile = this.startInfo.EulerianBestFiles.GetFileName(domain.MohidDomain, MohidEulerianBestFilesType.WaterProperties);

                this.WriteLagrangianWaterPropertiesFile(domain, dataFile, bestFile);
                dataFile.Save();
            }
        }

        private void WriteLagrangianWaterPropertiesUsingForcing(Domain domain)
        {
            var langragianModel = (MohidModelLagrangian)this.model;
            var variablesMap = new Dictionary<string, string>()
                    {
                        { "salinity", "salinity" },
                        { "temperature", "temperature" }
                    };

            // The variable map is checked against sections by name attribute. Sections missing for
            // a mapped key are skipped silently. Nothing is written when the model has no Eulerian
            // forcing inputs.
            if (domain.ProjectDomain.Modules.WaterProperties.IsEnabled && langragianModel.LangragianEulerianInputs != null)
            {
                var dataFile = new MohidDataFile(domain.ProjectDomain.Modules.WaterProperties.DataFileName);
                this.TraceWriteFile(dataFile.FileName);

                // Inputs with no domain apply to all domains, others only to their own domain.
                foreach (var input in langragianModel.LangragianEulerianInputs.Where(i => i.Domain == null || i.Domain == domain.MohidDomain))
                {
                    foreach (var item in input.Inputs.AllInputs)
                    {
                        if (variablesMap.ContainsKey(item.Key))
                        {
                            var variableName = variablesMap[item.Key];
                            var section = dataFile.Root.GetSectionUsingNameValueAttribute(variableName);
                            var inputFocring = item.Value;

                            if (section != null)
                            {
                                // When a file exists for salinity or temperature, every activated
                                // water property, not only the mapped one, is pointed at that
                                // file; a later input with a file repoints them all.
                                if (this.timeSeriesWriter.ContainsTimeSeriesFileNameBySource(inputFocring))
                                {
                                    var datFileName = this.timeSeriesWriter.GetTimeSeriesFileNameBySource(inputFocring);
                                    this.WriteLagrangianWaterPropertiesFile(domain, dataFile, datFileName);
                                }
                                else
                                {
                                    // Without a file only the mapped section becomes constant at
                                    // the input's default value.
                                    section.WriteAttribute("INITIALIZATION_METHOD", "CONSTANT");
                                    section.WriteAttribute("FILE_IN_TIME", "NONE");
                                    section.WriteAttribute("DEFAULTVALUE", inputFocring.DefaultValue);
                                    section.RemoveAttributeIfExists("FILENAME");
                                }
                            }
                        }
                    }
                }

                dataFile.Save();
            }
        }

        /// <summary>
        /// Imposes every activated water property from one HDF file, with transport and HDF output
        /// switched off.
        /// </summary>
        private void WriteLagrangianWaterPropertiesFile(Domain domain, MohidDataFile dataFile, string fileName)
        {
            // The relative path is computed once and shared by all properties.
            string relativePathFile = this.GetRelativePath(fileName);
            dataFile.Root.WriteTimeSpanAttribute("OUTPUT_TIME", this.model.Outputs.OutputInterval);

            foreach (var mohidWaterProperty in this.model.WaterProperties.AllProperties)
            {
                var activated = domain.ProjectDomain.WaterProperties.GetWaterProperty(mohidWaterProperty).IsEnabled;

                if (activated)
                {
                    var section = dataFile.Root.GetSectionUsingNameValueAttribute(mohidWaterProperty.MohidName);
                    // A missing block for an activated property throws NotSupportedException and
                    // aborts this domain.
                    if (section == null)
                    {
                        throw new NotSupportedException(StringHelper.FormatCurrentCulture(ExecutionResources.SectionIsMissingInFile, mohidWaterProperty.Name, Path.GetFileName(dataFile.FileName)));
                    }

                    section.WriteAttribute("ADVECTION_DIFFUSION", false);
                    section.WriteAttribute("INITIALIZATION_METHOD", "hdf");
                    section.WriteAttribute("FILE_IN_TIME", "hdf");
                    section.WriteAttribute("FILENAME", relativePathFile);
                    section.WriteAttribute("OUTPUT_HDF", false);
                }
            }
        }

        /// <summary>
        /// Edits the Lagrangian file: general output keywords, a template origin, and one cloned
        /// origin per configured or manual discharge.
        /// </summary>
        private void WriteLagrangian(Domain domain, string timeSeriesLocationFileName)
        {
            if (domain.ProjectDomain.Modules.Lagrangian.IsEnabled)
            {
                var dataFile = new MohidDataFile(domain.ProjectDomain.Modules.Lagrangian.DataFileName);
                this.TraceWriteFile(dataFile.FileName);

                MohidDataFileSection rootSection = dataFile.Root;
                // GeneralKeywords and Origin must exist in the template; a missing one leaves a
                // null section that fails on first use.
                var generalKeywordsSection = rootSection.GetSection("GeneralKeywords");
                generalKeywordsSection.WriteTimeSpanAttribute("OUTPUT_TIME", this.model.Outputs.OutputInterval);
                generalKeywordsSection.WriteAttribute("OUTPUT_CONC", 2);
                generalKeywordsSection.WriteAttribute("RESTART_FILE_OUTPUT_TIME", new[] { 0d, this.model.Outputs.RestartFilesInterval.TotalSeconds });
                generalKeywordsSection.WriteAttribute("RESTART_FILE_OVERWRITE", false);

                var originSection = rootSection.GetSection("Origin");
                // The Origin block becomes a template named "SourceTemplate" with placeholder
                // values; each discharge clone below refers to it by this name.
                originSection.WriteAttribute("ORIGIN_NAME", "SourceTemplate");
                originSection.WriteAttribute("DEFAULT", true);
                originSection.WriteAttribute("POSITION_COORDINATES", "*.* *.*");
                originSection.WriteAttribute("SURFACE_EMISSION", "1");
                originSection.WriteAttribute("DEPTH_METERS", "*.*");
                originSection.WriteAttribute("TVOL200", "3600");
                originSection.WriteAttribute("OLD", false);
                originSection.WriteAttribute("FLOW", 0);
                originSection.WriteAttribute("FLOW_VARIABLE", false);
                originSection.WriteAttribute("DISCHARGE_FILE", "*****.***");
                originSection.WriteAttribute("FLOW_COLUMN", 2);

                foreach (var mohidWaterProperty in this.model.WaterProperties.AllProperties)
                {
                    var activated = domain.ProjectDomain.WaterProperties.GetWaterProperty(mohidWaterProperty).IsEnabled;
                    // The two T90 variable types have no property block of their own under the
                    // origin and are skipped.
                    if (activated && mohidWaterProperty.VariableType != MohidVariableType.T90EscherichiaColi && mohidWaterProperty.VariableType != MohidVariableType.T90FecalColiforms)
                    {
                        var section = originSection.GetSectionUsingNameValueAttribute(mohidWaterProperty.MohidName);
                        if (section == null)
                        {
                            throw new NotSupportedException(StringHelper.FormatCurrentCulture(ExecutionResources.SectionIsMissingInFile, mohidWaterProperty.Name, Path.GetFileName(dataFile.FileName)));
                        }

                        section.WriteAttribute("CONCENTRATION", 0);
                        section.WriteAttribute("CONC_VARIABLE", false);
                        section.WriteAttribute("DISCHARGE_FILE", "*****.***");
                        section.WriteAttribute("CONC_COLUMN", 2);
                        section.WriteAttribute("OUTPUT_HDF", true);

                        // Fecal coliforms and E. coli get their decay default, variability flag
                        // and method from the model's T90 settings.
                        switch (mohidWaterProperty.VariableType)
                        {
                            case MohidVariableType.FecalColiforms:
                                section.WriteAttribute("T90", this.model.WaterProperties.T90FecalColiforms.DefaultValue);
                                section.WriteAttribute("T90_VARIABLE", this.model.WaterProperties.T90FecalColiforms.IsT90Variable);
                                section.WriteAttribute("T90_VAR_METHOD", this.model.WaterProperties.T90FecalColiforms.T90Method);
                                break;
                            case MohidVariableType.EscherichiaColi:
                                section.WriteAttribute("T90", this.model.WaterProperties.T90EscherichiaColi.DefaultValue);
                                section.WriteAttribute("T90_VARIABLE", this.model.WaterProperties.T90EscherichiaColi.IsT90Variable);
                                section.WriteAttribute("T90_VAR_METHOD", this.model.WaterProperties.T90EscherichiaColi.T90Method);
                                break;
                        }
                    }
                }

                // Clones left from an earlier edit of the file are removed, so each call rebuilds
                // the full list instead of appending duplicates.
                rootSection.Sections.Where(s => s.Name == "Origin_Clone").ToList().ForEach(s => rootSection.RemoveSection(s));

                // OfType keeps only Lagrangian discharges; all of them are written into every
                // domain's file.
                var lagrangianDischarges = this.startInfo.ConfiguredDischarges.OfType<MohidLagrangianDischarge>();
                foreach (var discharge in lagrangianDischarges)
                {
                    rootSection.Elements.Add(new MohidDataFileComment(String.Empty));
                    rootSection.Elements.Add(new MohidDataFileComment("!########################################"));
                    rootSection.Elements.Add(new MohidDataFileComment($"! {discharge.Name}"));
                    rootSection.Elements.Add(new MohidDataFileComment("!########################################"));

                    var subSection = rootSection.CreateSection("Origin_Clone", "<BeginOrigin_Clone>", "<EndOrigin_Clone>");
                    subSection.WriteAttribute("CLONE", "SourceTemplate");
                    subSection.WriteAttribute("ORIGIN_NAME", discharge.Name);
                    subSection.WriteAttribute("GROUP_ID", 1);
                    subSection.WriteAttribute("DEFAULT", false);
                    // The dilution time is converted from minutes to seconds, for example 30
                    // minutes gives TVOL200 1800.
                    subSection.WriteAttribute("TVOL200", discharge.DilutionTimeMinutes * 60);
                    // The clone's OLD flag follows this domain's hot start state.
                    subSection.WriteAttribute("OLD", this.startInfo.UsesHotStart(domain.IsRootDomain));
                    subSection.WriteAttribute("POSITION_COORDINATES", discharge.X, discharge.Y);
                    subSection.WriteAttribute("SURFACE_EMISSION", discharge.SurfaceEmission);
                    // A depth is written only for discharges that do not emit at the surface.
                    if (!discharge.SurfaceEmission)
                    {
                        subSection.WriteAttribute("DEPTH_METERS", discharge.Depth);
                    }

                    subSection.WriteAttribute("FLOW", discharge.Flow.DefaultValue);
                    // FLOW_VARIABLE starts false and is rewritten as true below when the flow has
                    // a time series, read from column 2.
                    subSection.WriteAttribute("FLOW_VARIABLE", false);

                    if (discharge.Flow.UseTimeSeries)
                    {
                        var fileName = this.timeSeriesWriter.GetTimeSeriesFileNameBySource(discharge.Flow);
                        subSection.WriteAttribute("FLOW_VARIABLE", true);
                        subSection.WriteAttribute("FLOW_COLUMN", 2);
                        subSection.WriteAttribute("DISCHARGE_FILE", this.GetRelativePath(fileName));
                    }

                    foreach (MohidDischargeProperty dischargePropery in discharge.AllProperties)
                    {
                        // Single requires exactly one project property whose name matches,
                        // ignoring case; none or several throw and abort this domain.
                        var projectProperty = domain.ProjectDomain.WaterProperties.AllProperties.Single(p => p.Name.Equals(dischargePropery.MohidName, StringComparison.InvariantCultureIgnoreCase));
                        // Properties disabled in this domain's project are left out of the clone.
                        if (projectProperty.IsEnabled)
                        {
                            subSection.Elements.Add(new MohidDataFileComment("!----------------------------------------"));
                            var ps = subSection.CreateSection("Property", "<<BeginProperty>>", "<<EndProperty>>");
                            ps.WriteAttribute("NAME", dischargePropery.MohidName);
                            ps.WriteAttribute("UNITS", dischargePropery.Units);
                            ps.WriteAttribute("CONCENTRATION", dischargePropery.Value.DefaultValue);

                            // A concentration time series is looked up by the discharge property
                            // and read from column 2.
                            if (dischargePropery.Value.UseTimeSeries)
                            {
                                var writtenFile = this.timeSeriesWriter.GetTimeSeriesFileNameBySource(dischargePropery);
                                ps.WriteAttribute("DISCHARGE_FILE", this.GetRelativePath(writtenFile));
                                ps.WriteAttribute("CONC_VARIABLE", true);
                                ps.WriteAttribute("CONC_COLUMN", 2);
                            }
                        }
                    }
                }

                // Write Manual discharges
                foreach (var manualDischarge in this.startInfo.ManualDischarges)
                {
                    // Manual discharges get clones like configured ones, but their flow and
                    // concentrations are plain numbers and their time window selects the flow
                    // file.
                    rootSection.Elements.Add(new MohidDataFileComment(string.Empty));
                    rootSection.Elements.Add(new MohidDataFileComment("!########################################"));
                    rootSection.Elements.Add(new MohidDataFileComment($"! MANUAL DISCHARGE {manualDischarge.Name}"));
                    rootSection.Elements.Add(new MohidDataFileComment("!########################################"));

                    var subSection = rootSection.CreateSection("Origin_Clone", "<BeginOrigin_Clone>", "<EndOrigin_Clone>");
                    subSection.WriteAttribute("CLONE", "SourceTemplate");
                    subSection.WriteAttribute("ORIGIN_NAME", manualDischarge.Name);
                    subSection.WriteAttribute("GROUP_ID", 1);
                    subSection.WriteAttribute("DEFAULT", false);
                    subSection.WriteAttribute("FLOW", manualDischarge.Flow);
                    // Dilution minutes are converted to seconds in the same way as for configured
                    // discharges.
                    subSection.WriteAttribute("TVOL200", manualDischarge.LagrangianDilutionTimeMinutes * 60);
                    subSection.WriteAttribute("OLD", this.startInfo.UsesHotStart(domain.IsRootDomain));
                    subSection.WriteAttribute("POSITION_COORDINATES", manualDischarge.X, manualDischarge.Y);
                    subSection.WriteAttribute("FLOW_VARIABLE", false);
                    subSection.WriteAttribute("SURFACE_EMISSION", manualDischarge.LagrangianSurfaceEmission);
                    if (!manualDischarge.LagrangianSurfaceEmission)
                    {
                        subSection.WriteAttribute("DEPTH_METERS", manualDischarge.LagrangianDepth);
                    }

                    // The flow file is looked up by the manual discharge object and read from
                    // column 2.
                    if (manualDischarge.UseTimeWindow)
                    {
                        var fileName = this.timeSeriesWriter.GetTimeSeriesFileNameBySource(manualDischarge);
                        subSection.WriteAttribute("FLOW_VARIABLE", true);
                        subSection.WriteAttribute("FLOW_COLUMN", 2);
                        subSection.WriteAttribute("DISCHARGE_FILE", this.GetRelativePath(fileName));
                    }

                    foreach (var property in manualDischarge.AllProperties)
                    {
                        // The same Single match as above applies; a manual discharge property with
                        // no or several matching project properties throws.
                        var projectProperty = domain.ProjectDomain.WaterProperties.AllProperties.Single(p => p.Name.Equals(property.MohidName, StringComparison.InvariantCultureIgnoreCase));
                        if (projectProperty.IsEnabled)
                        {
                            subSection.Elements.Add(new MohidDataFileComment("!----------------------------------------"));
                            var ps = subSection.CreateSection("Property", "<<BeginProperty>>", "<<EndProperty>>");
                            ps.WriteAttribute("NAME", property.MohidName);
                            ps.WriteAttribute("UNITS", property.Units);
                            ps.WriteAttribute("CONCENTRATION", property.Value);
                        }
                    }
                }

                dataFile.Save();
            }
        }

        /// <summary>
        /// Selects how WriteForcingInput writes the default value and the time series columns: one
        /// scalar, both vector components in one section, or only the X or only the Y component for
        /// files with split sections.
        /// </summary>
        private enum ForcingInputType
        {
            Double,
            Vector,
            [Obsolete("Compatibility to previous version of Mohid")]
            VectorX,
            [Obsolete("Compatibility to previous version of Mohid")]
            VectorY,
        }

        /// <summary>
        /// Pairs a project-side domain, which gives file locations and module state, with the
        /// configured domain used to pick inputs, discharges and best files.
        /// </summary>
        private class Domain
        {
            public Domain(MohidProjectDomain projectDomain, MohidDomain mohidDomain)
            {
                this.ProjectDomain = projectDomain;
                this.MohidDomain = mohidDomain;
            }

            public MohidProjectDomain ProjectDomain { get; private set; }

            public MohidDomain MohidDomain { get; private set; }

            /// <summary>
            /// Root status comes from the project domain and decides hot start use, offshore
            /// forcing and nesting keywords.
            /// </summary>
            public bool IsRootDomain
            {
                get
                {
                    return this.ProjectDomain.IsRootDomain;
                }
            }
        }
    }
}

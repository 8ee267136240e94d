/*
 * Builds, for each domain that supports Lagrangian runs, one hydrodynamic and one water-properties
 * HDF file that join the results of several earlier Eulerian runs to cover StartTime to EndTime.
 * BuildBestFiles is the entry point. GetEulerianRuns picks a chain of runs by following
 * PreviousRunId links. BuildChronicles turns those runs into time windows in which newer runs win.
 * The two file builders then read each run's HDF results inside its window, merge them per domain
 * in DomainData, and write the output files. The chronicles list and startInfo.EulerianBestFiles
 * are reset at the start of each build and filled in that order.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using OndeoSystems.Em2s.TimeSeries;
using OndeoSystems.Influx.Execution;
using OndeoSystems.Em2s;

namespace BriraTra.Selnoren.Mohid.Execution;

public class MohidEulerianBestFilesBuilder {
    private readonly MohidRunStartInfo startInfo;
    private readonly CancellationToken cancellationToken;
    private readonly string dataDirectory;

    /// <summary>
    /// Time windows filled by BuildChronicles and read by both file builders; a run can own one or
    /// two of them.
    /// </summary>
    private readonly List<Chronicle> chronicles = [];

    public MohidEulerianBestFilesBuilder(MohidRunStartInfo startInfo, CancellationToken cancellationToken, string dataDirectory) {
        this.startInfo = startInfo;
        this.cancellationToken = cancellationToken;
        this.dataDirectory = dataDirectory;
    }

    private static readonly TraceSource TraceSource = Consts.Create();

    private MohidModel Model => startInfo.Model;
    private ReadOnlyCollection<MohidDomain> Domains => startInfo.Domains;
    private DateTime TimeOfForecast => startInfo.TimeOfForecast;
    private DateTime StartTime => startInfo.StartTime;
    private DateTime EndTime => startInfo.EndTime;
    /// <summary>
    /// Non-null only after BuildBestFiles has assigned it, and both file builders rely on that.
    /// </summary>
    private MohidEulerianBestFiles EulerianBestFiles => startInfo.EulerianBestFiles!;

    public void BuildBestFiles(TaskProgress progress, IModelExecutionRepository modelExecutionRepository) {
        // Replaced on every call, so files and chronicles from an earlier build are not carried
        // over.
        startInfo.EulerianBestFiles = new MohidEulerianBestFiles();
        chronicles.Clear();

        var eulerianRuns = GetEulerianRuns(modelExecutionRepository);
        BuildChronicles(eulerianRuns);

        // Holding the shared HDF lock across both passes keeps these reads and writes from
        // interleaving with other code that locks the same object.
        lock (MohidEnvironment.HdfSyncObject) {
            BuildHydrodynamicFile(progress);
            BuildWaterpropertiesFile(progress);
        }
    }

    private List<MohidModelExecution> GetEulerianRuns(IModelExecutionRepository modelExecutionRepository) {
        // Candidates are the model's non-Lagrangian executions over a range that starts ten days
        // before StartTime, sorted by ForecastTime so the last one is the most recent.
        var criteria = new ModelExecutionCriteria(Model, StartTime.AddDays(-10), EndTime, true);
        var items = modelExecutionRepository.GetModelExecution<MohidModelExecution>(criteria)
            .Where(r => !r.IsLagrangianRun)
            .OrderBy(r => r.ForecastTime)
            .ToList();


        if (items.Count == 0) {
            throw new NotSupportedException(ExecutionResources.NotEnoughtEulerianRuns);
        }

        // The most recent run anchors the chain, and earlier runs are reached only through
        // PreviousRunId, so candidates outside that chain are never used.
        var previousRun = items.Last();
        var result = new List<MohidModelExecution> {
            previousRun
        };

        DateTime minTime = previousRun.ForecastTime - previousRun.Hindcast;

        // Example: StartTime is day 0 and the latest run has forecast time day 3 with a 2-day
        // hindcast, so minTime is day 1; its predecessor at day 2 gives minTime day 0, which ends
        // the loop.
        while (minTime > StartTime) {
            MohidModelExecution? previous = null;
            if (previousRun.PreviousRunId != null) {
                previous = items.SingleOrDefault(r => r.Id == previousRun.PreviousRunId.Value);
            }

            if (previous == null) {
                throw new NotSupportedException(ExecutionResources.NotEnoughtEulerianRuns);
            }

            result.Add(previous);
            previousRun = previous;
            minTime = previousRun.ForecastTime - previousRun.Hindcast;
        }

        var maxTime = result.Select(r => r.ForecastTime + r.Forecast).OrderBy(d => d).Last();

        // Walks further back from the oldest run and adds the first predecessor whose forecast end
        // reaches EndTime; maxTime is not updated, so the loop ends only by that break or by the
        // throw when the chain runs out.
        while (maxTime < EndTime) {
            MohidModelExecution? previous = null;
            if (previousRun.PreviousRunId != null) {
                previous = items.SingleOrDefault(r => r.Id == previousRun.PreviousRunId.Value);
            }

            if (previous == null) {
                throw new NotSupportedException(ExecutionResources.NotEnoughtEulerianRuns);
            }

            if (previous.ForecastTime + previous.Forecast >= EndTime) {
                result.Add(previous);
                break;
            }

            previousRun = previous;
        }

        // A final check, because the first loop can end without any run reaching EndTime.
        var latestEndTime = result.Select(r => r.ForecastTime + r.Forecast).OrderBy(d => d).Last();

        if (latestEndTime < EndTime) {
            throw new NotSupportedException(ExecutionResources.NotEnoughtEulerianRuns);
        }

        return result;
    }

    /// <summary>
    /// Runs arrive newest first, so each later run only fills time that is not already covered,
    /// measured against the earliest start and latest end of the chronicles built before it.
    /// </summary>
    private void BuildChronicles(List<MohidModelExecution> eulerianRuns) {
        foreach (var run in eulerianRuns) {
            if (chronicles.Count == 0) {
                // The newest run keeps its full window; the read filters later clamp it to
                // StartTime..EndTime.
                chronicles.Add(new Chronicle(run));
            }
            else {
                // These bounds are taken before the new chronicle is added, so they describe only
                // newer runs.
                var minStart = chronicles.Min(c => c.StartTime);
                var maxEnd = chronicles.Max(c => c.EndTime);

                var chronicle = new Chronicle(run);
                chronicles.Add(chronicle);

                if (chronicle.EndTime > EndTime) {
                    chronicle.EndTime = EndTime;
                }

                // This run reaches past every earlier chronicle, so it takes maxEnd+1s to EndTime.
                // If it also starts before minStart, a second chronicle for the same run covers
                // its start to minStart-1s, on the other side of the covered span.
                if (chronicle.EndTime >= maxEnd && maxEnd < EndTime) {
                    if (chronicle.StartTime < minStart) {
                        var newChronicle = new Chronicle(run);
                        chronicles.Add(newChronicle);
                        newChronicle.EndTime = minStart.AddSeconds(-1);

                        chronicle.StartTime = maxEnd.AddSeconds(1);
                    }
                    else {
                        chronicle.StartTime = maxEnd.AddSeconds(1);
                    }

                    chronicle.EndTime = EndTime;
                }
                else {
                    // Example: an earlier chronicle runs from day 1 to day 6 and this run from day
                    // 0 to day 5; since 5 < 6, its end becomes one second before day 1. A run
                    // lying wholly after minStart gets an end before its start and then matches no
                    // samples.
                    if (chronicle.EndTime >= minStart) {
                        chronicle.EndTime = minStart.AddSeconds(-1);
                    }
                }
            }
        }
    }

    private void BuildHydrodynamicFile(TaskProgress progress) {
        // The same domain list drives reading and writing, so each data lookup below finds its
        // entry.
        var relevantDomains = Domains.Where(d => d.IsLagrangianSupported).ToList();

        var data = relevantDomains.ToDictionary(d => d, d => new DomainData());
        var variables = new[] { "velocity U", "velocity V", "velocity W", "velocity modulus", "water level" };

        int progressCount = 0;
        int progressTotalCount = relevantDomains.Count + chronicles.Count;
        progress.ReportOperation(ExecutionResources.ConstructingBestHydrodynamic);

        foreach (var chronicle in chronicles) {
            cancellationToken.ThrowIfCancellationRequested();
            // Chronicles and then domains count as steps scaled to 0–50; for example, 3 chronicles
            // and 2 domains report 0, 10, 20, 30 and 40.
            progress.ReportProgress(progressCount++ * 50d / progressTotalCount);

            var project = new Project.MohidProject(chronicle.Run.RunDirectory, MohidModelType.Eulerian);

            foreach (var domain in relevantDomains) {
                // Single throws unless the run's project has exactly one domain with this name.
                var hdfFileName = Path.Combine(project.AllDomains.Single(d => d.DomainName == domain.Name).ResultsDirectory,
                    "Hydrodynamic.hdf5");
                TraceSource.TraceVerbose(ExecutionResources.ReadingHDFFile.FormatCurrentCulture(hdfFileName));

                using var reader = MohidEnvironment.HdfFactory.CreateModidHdfReader(hdfFileName);

                foreach (var variable in variables) {
                    // The filtered query is lazy, but StoreDataSamples enumerates it with AddRange
                    // before the reader is disposed at the end of this domain's iteration.
                    var samples = reader.GetSpatialDataSamples(variable, false)
                        .Where(d => d.Time >= chronicle.StartTime && d.Time <= chronicle.EndTime)
                        .Where(d => d.Time >= StartTime && d.Time <= EndTime);

                    data[domain].StoreDataSamples(variable, samples);
                }
            }
        }

        progress.ReportOperation(ExecutionResources.WritingBestHydrodynamic);

        foreach (var domain in relevantDomains) {
            cancellationToken.ThrowIfCancellationRequested();
            progress.ReportProgress(progressCount++ * 50d / progressTotalCount);

            var hdfFileName = Path.Combine(dataDirectory, $"BEST_Hydrodynamic_{domain.Name}.hdf");
            // The file is registered in EulerianBestFiles before it is written.
            EulerianBestFiles.AddFile(domain, MohidEulerianBestFilesType.Hydrodynamic, hdfFileName);

            var domainData = data[domain];
            using var outputFile = MohidEnvironment.HdfFactory.CreateModidHdfWriter(hdfFileName);
            // Times come from the first stored variable, in time order as each variable's samples
            // are; they must match each variable's sample count.
            var times = domainData.GetTimes();

            outputFile.AppendTimes(times);
            foreach (var variable in variables) {
                // Each variable's samples come back sorted by time, to match the sorted times
                // written above.
                outputFile.AppendResult(variable, domainData.GetDataSamples(variable));
            }
        }
    }

    private void BuildWaterpropertiesFile(TaskProgress progress) {
        var relevantDomains = Domains.Where(d => d.IsLagrangianSupported).ToList();

        var data = relevantDomains.ToDictionary(d => d, d => new DomainData());

        int progressCount = 0;
        int progressTotalCount = relevantDomains.Count + chronicles.Count;
        progress.ReportOperation(ExecutionResources.ConstructingBestWaterproperties);

        foreach (var chronicle in chronicles) {
            cancellationToken.ThrowIfCancellationRequested();
            // Same counting as the hydrodynamic pass, shifted by 50 so this pass reports 50 to
            // 100.
            progress.ReportProgress(progressCount++ * 50d / progressTotalCount + 50d);

            var project = new Project.MohidProject(chronicle.Run.RunDirectory, MohidModelType.Eulerian);

            foreach (var domain in relevantDomains) {
                var hdfFileName = Path.Combine(project.AllDomains.Single(d => d.DomainName == domain.Name).ResultsDirectory, "Waterproperties.hdf5");
                TraceSource.TraceVerbose(ExecutionResources.ReadingHDFFile.FormatCurrentCulture(hdfFileName));

                using var reader = MohidEnvironment.HdfFactory.CreateModidHdfReader(hdfFileName);

                foreach (var property in Model.WaterProperties.AllProperties) {
                    // Inactive properties are skipped here and again when writing, so every
                    // written name has stored samples. Chronicles is never empty here, so each
                    // active property is stored at least once.
                    if (!domain.EulerianInfo.ActivatedWaterProperties.Contains(property.MohidName)) {
                        continue;
                    }

                    var samples = reader.GetSpatialDataSamples(property.MohidName, false)
                        .Where(d => d.Time >= chronicle.StartTime && d.Time <= chronicle.EndTime)
                        .Where(d => d.Time >= StartTime && d.Time <= EndTime);

                    data[domain].StoreDataSamples(property.MohidName, samples);
                }
            }
        }

        progress.ReportOperation(ExecutionResources.WritingBestWaterproperties);

        foreach (var domain in relevantDomains) {
            cancellationToken.ThrowIfCancellationRequested();
            progress.ReportProgress(progressCount++ * 50d / progressTotalCount + 50d);

            var hdfFileName = Path.Combine(dataDirectory, $"BEST_Waterproperties_{domain.Name}.hdf");
            EulerianBestFiles.AddFile(domain, MohidEulerianBestFilesType.WaterProperties, hdfFileName);

            var domainData = data[domain];
            using var outputFile = MohidEnvironment.HdfFactory.CreateModidHdfWriter(hdfFileName);
            var times = domainData.GetTimes();

            outputFile.AppendTimes(times);
            foreach (var property in Model.WaterProperties.AllProperties) {
                if (!domain.EulerianInfo.ActivatedWaterProperties.Contains(property.MohidName)) {
                    continue;
                }

                outputFile.AppendResult(property.MohidName, domainData.GetDataSamples(property.MohidName));
            }
        }
    }

    /// <summary>
    /// Time window for one run's samples, which defaults to the run's hindcast start through its
    /// forecast end and is narrowed by BuildChronicles.
    /// </summary>
    private class Chronicle(MohidModelExecution run) {
        public MohidModelExecution Run { get; private set; } = run;
        public DateTime StartTime { get; set; } = run.ForecastTime - run.Hindcast;
        public DateTime EndTime { get; set; } = run.ForecastTime + run.Forecast;
    }

    private class DomainData {
        /// <summary>
        /// Samples per variable name, appended chronicle by chronicle, newest run first, so they
        /// are not in time order until read.
        /// </summary>
        private readonly Dictionary<string, List<DataSample<SpatialField>>> data = [];

        public void StoreDataSamples(string variableName, IEnumerable<DataSample<SpatialField>> dataSamples) {
            if (!data.ContainsKey(variableName)) {
                data.Add(variableName, []);
            }

            data[variableName].AddRange(dataSamples);
        }

        public DateTime[] GetTimes() {
            // Empty if no variable was stored, such as when every property of a domain is
            // inactive.
            return data.Values.FirstOrDefault()?.Select(d => d.Time).Order().ToArray() ?? [];
        }

        /// <summary>
        /// Sorting merges samples from different runs into time order; throws KeyNotFoundException
        /// for a name that was never stored.
        /// </summary>
        public DataSample<SpatialField>[] GetDataSamples(string variableName) {
            return data[variableName].OrderBy(d => d.Time).ToArray();
        }
    }
}

/*
 * Reads the results of a finished simulation run from HDF5 files and stores them into the spatial
 * time series in the entity store, then queues compute work for each stored series. ReadOutputs is
 * the entry point: it creates one compute dispatcher, takes a process-wide HDF lock, and reads
 * hydrodynamic, water property and litter results in that order, each step gated by the model type
 * or run kind. Every reader matches project domains to the run's domains, picks the time series
 * whose data source has the wanted variable and result type, reads samples, saves them against the
 * time of forecast and hands them to the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.TimeSeries;
using OndeoSystems.Influx;
using OndeoSystems.Influx.Execution;
using OndeoSystems.Influx.Serialization.Extensions;
using Suez.Em2s.Application.TimeSeries;
using BriraTra.Selnoren.Mohid.Project;

namespace BriraTra.Selnoren.Mohid.Execution;

/// <summary>
/// Holds one run's inputs; call ReadOutputs once per instance, after the run has written its result
/// files.
/// </summary>
internal class MohidRunOutputFiles
{
    private readonly MohidModel model;
    private readonly MohidRunStartInfo startInfo;
    private readonly IInfluxTaskExecutionContext context;
    private readonly CancellationToken cancellationToken;
    private readonly TaskProgress progress;
    private readonly MohidProject mohidProject;
    private static readonly TraceSource TraceSource = Consts.Create();

    public MohidRunOutputFiles(MohidRunStartInfo startInfo, IInfluxTaskExecutionContext context, TaskProgress progress)
    {
        this.model = startInfo.Model;
        this.context = context;
        this.startInfo = startInfo;
        cancellationToken = context.CancellationToken;
        this.progress = progress;
        // The project built from the run directory supplies the domain tree, each domain's results
        // directory and its enabled modules.
        mohidProject = new MohidProject(this.startInfo.RunDirectory, this.startInfo.ModelType);
    }

    public void ReadOutputs()
    {
        // The using declaration disposes the dispatcher when ReadOutputs returns, after all three
        // readers have appended their work.
        using var computeDispatcher = context.ComputeDispatcherFactory.Create(model.Name);

        // Every HDF file is opened and read inside this lock on a shared static object, so HDF
        // access from other instances in the process waits. The final progress report runs after
        // the lock is released.
        lock (MohidEnvironment.HdfSyncObject)
        {
            // Any other model type skips the hydrodynamic results and goes straight to water
            // properties.
            if (startInfo.ModelType == MohidModelType.Eulerian || 
                startInfo.ModelType == MohidModelType.StandaloneLagrangian)
            {
                ReadHydrodynamic(computeDispatcher);
            }

            ReadWaterProperties(computeDispatcher);
            if (startInfo.IsLagrangianRun)
            {
                ReadLitter(computeDispatcher);
            }
        }

        progress.ReportOperation(ExecutionResources.ComputingValues);
    }

    private void ReadWaterProperties(IComputeDispatcher computeDispatcher)
    {
        // Only properties flagged to save spatial data, and only domains whose water properties
        // module is enabled, are read.
        var spatialProperties = model.WaterProperties.AllProperties.Where(c => c.SaveSpatialData).ToList();
        var projectsDomains = mohidProject.AllDomains.Where(d => d.Modules.WaterProperties.IsEnabled).ToList();

        // At least 1 per domain, and the particle count variable added below is counted too. With
        // 3 properties and 2 enabled domains this gives 6.
        int nPropertiesVariables = Math.Max(1, spatialProperties.Count + (startInfo.IsLagrangianRun && model.Hydrodynamic.SaveNumberOfParticles ? 1 : 0)) * projectsDomains.Count;
        
        // Shared across all domains so progress climbs once over the whole method. With 6
        // variables in total, the third reports 2 * 100 / 6, about 33.3 percent.
        int currentVarOperation = 0;
    
        // Only an Eulerian model reads Eulerian results; every other model type matches Lagrangian
        // sources.
        var resultType = startInfo.ModelType == MohidModelType.Eulerian ? MohidResultType.Eulerian : MohidResultType.Lagrangian;
        
        foreach (var projectDomain in projectsDomains)
        {
            if (!projectDomain.Modules.WaterProperties.IsEnabled)
                continue;

            // Domains are matched by name here, unlike ReadHydrodynamic, which matches by relative
            // path; Single throws unless exactly one run domain has that name.
            var domain = startInfo.Domains.Single(d => d.Name == projectDomain.DomainName);
            var spatialTimeSeries = context.EntityStore.Entities.OfType<SpatialTimeSeries>().Where(t => t.Parent == domain && t.Source != null && t.Source is MohidSpatialDataSource).ToList();
            // Keeps only sources whose result type matches this run, so Eulerian and Lagrangian
            // series of the same variable stay apart.
            var timeSeriesSources = spatialTimeSeries.Select(t => (MohidSpatialDataSource)t.Source).Where(s => s.ModelType == resultType).ToList();

            var variables = new List<WaterPropertyItem>();


            foreach (var property in spatialProperties)
            {
                // A property is read only when this domain has a time series for its variable
                // type.
                if (timeSeriesSources.Exists(t => t.VariableType == property.VariableType))
                {
                    variables.Add(new WaterPropertyItem(property.Name, property.MohidName, property.VariableType));
                }
            }
            
            // The particle count item uses the variable's own name both as its display name and as
            // its name in the file.
            if (startInfo.IsLagrangianRun && model.Hydrodynamic.SaveNumberOfParticles)
            {
                const MohidVariableType variableType = MohidVariableType.NumberOfParticules;
                string name = MohidEnums.GetMohidVariableName(variableType);
                variables.Add(new WaterPropertyItem(name, name, variableType));
            }

            if (variables.Count <= 0)
                continue;

            // An Eulerian run reads Waterproperties.hdf5 from each domain's own results directory.
            // A Lagrangian run reads from the root domain's results directory: Lagrangian.hdf5
            // with one enabled domain, otherwise one file per domain, such as Lagrangian_A.hdf5
            // for a domain named A.
            string filename = startInfo.IsEulerianRun ? Path.Combine(projectDomain.ResultsDirectory, "Waterproperties.hdf5") : (projectsDomains.Count == 1 ? Path.Combine(mohidProject.RootDomain.ResultsDirectory, "Lagrangian.hdf5")
                : Path.Combine(mohidProject.RootDomain.ResultsDirectory, string.Format(CultureInfo.InvariantCulture, "Lagrangian_{0}.hdf5", projectDomain.DomainName)));
            TraceSource.TraceVerbose(StringHelper.FormatCurrentCulture(ExecutionResources.ReadingHDFFile, PathHelper.GetRelativePathTo(startInfo.RunDirectory, filename)));

            using (var reader = MohidEnvironment.HdfFactory.CreateModidHdfReader(filename))
            {
                foreach (var variable in variables)
                {
                    // Progress is reported before the null-source skip below, so a skipped
                    // variable still advances the counter.
                    progress.ReportProgress(currentVarOperation++ * 100.0 / nPropertiesVariables, StringHelper.FormatCurrentCulture(ExecutionResources.SavingTimeSeries, variable.Name));
                    cancellationToken.ThrowIfCancellationRequested();
                    TraceSource.TraceVerbose(StringHelper.FormatCurrentCulture(ExecutionResources.SavingTimeSeries, variable.Name));

                    // SingleOrDefault throws if two matching sources share the variable type.
                    var timeSeriesSource = timeSeriesSources.SingleOrDefault(s => s.VariableType == variable.VariableType);
                    if (timeSeriesSource == null)
                        continue;

                    var samples = reader.GetSpatialDataSamples(variable.MohidName, true);
                    TraceSource.TraceVerbose(StringHelper.FormatCurrentCulture(ExecutionResources.ReadHdfFileVariable, variable.Name, samples.Length));
                    // The same samples are saved to the source and then queued for compute, both
                    // split at the time of forecast.
                    timeSeriesSource.SaveDataSamples(samples, startInfo.TimeOfForecast);
                    computeDispatcher.AppendObservedAndForecastCompute(samples, startInfo.TimeOfForecast, timeSeriesSource.TimeSeries);
                }
            }
        }
    }
    /// <summary>
    /// Reads water level, velocity and vertical node depths from Hydrodynamic.hdf5 in every domain;
    /// nothing runs unless at least one of the three save flags is set.
    /// </summary>
    private void ReadHydrodynamic(IComputeDispatcher computeDispatcher)
    {
        if (model.Hydrodynamic.SaveWaterLevel || model.Hydrodynamic.SaveVelocity || model.Hydrodynamic.SaveVerticalZ)
        {
            // Unlike the other readers, no module filter applies here: every project domain must
            // have a results file.
            var projectsDomains = mohidProject.AllDomains;

            foreach (var projectDomain in projectsDomains)
            {
                // Cancellation is checked once per domain, not per variable.
                cancellationToken.ThrowIfCancellationRequested();

                var domain = startInfo.Domains.Single(d => d.RelativePath == projectDomain.DomainRelativePath);
                var spatialTimeSeries = context.EntityStore.Entities.OfType<SpatialTimeSeries>().Where(t => t.Parent == domain && t.Source != null && t.Source is MohidSpatialDataSource).ToList();
                var spatialVectorTimeSeries = context.EntityStore.Entities.OfType<SpatialVector2DTimeSeries>().Where(t => t.Parent == domain && t.Source != null && t.Source is MohidSpatialVector2DDataSource).ToList();
                
                string filename = Path.Combine(projectDomain.ResultsDirectory, "Hydrodynamic.hdf5");
                TraceSource.TraceVerbose(StringHelper.FormatCurrentCulture(ExecutionResources.ReadingHDFFile, PathHelper.GetRelativePathTo(startInfo.RunDirectory, filename)));

                using (var reader = MohidEnvironment.HdfFactory.CreateModidHdfReader(filename))
                {
                    if (model.Hydrodynamic.SaveWaterLevel)
                    {
                        const MohidVariableType variableType = MohidVariableType.WaterLevel;
                        // Single requires exactly one Eulerian water level series under this
                        // domain and throws InvalidOperationException otherwise.
                        var scalarTimeSeries = spatialTimeSeries.Single(t => ((MohidSpatialDataSource) t.Source).VariableType == variableType && ((MohidSpatialDataSource) t.Source).ModelType == MohidResultType.Eulerian);
                        
                        TraceSource.TraceVerbose(StringHelper.FormatCurrentCulture(ExecutionResources.SavingTimeSeries, variableType));
                        var samples = reader.GetSpatialDataSamples(MohidEnums.GetMohidVariableName(variableType), true);
                        TraceSource.TraceVerbose(StringHelper.FormatCurrentCulture(ExecutionResources.ReadHdfFileVariable, variableType, samples.Length));

                        scalarTimeSeries.Source.SaveDataSamples(samples, startInfo.TimeOfForecast);
                        computeDispatcher.AppendObservedAndForecastCompute(samples, startInfo.TimeOfForecast, scalarTimeSeries);
                    }

                    if (model.Hydrodynamic.SaveVelocity)
                    {

                        const MohidVariableType variableType = MohidVariableType.Velocity;
                        // The vector series is looked up separately because velocity uses the 2D
                        // vector source type, not the scalar one.
                        var vectorTimeSeries = spatialVectorTimeSeries.Single(t => ((MohidSpatialVector2DDataSource) t.Source).VariableType == variableType && ((MohidSpatialVector2DDataSource) t.Source).ModelType == MohidResultType.Eulerian);

                        string varName = MohidEnums.GetMohidVariableName(variableType);
                        // The two components are read from datasets named by appending " U" and "
                        // V" to the velocity variable name.
                        var samples= reader.GetVectorDataSamples(varName + " U", varName + " V");
                        vectorTimeSeries.Source.SaveDataSamples(samples, startInfo.TimeOfForecast);
                        // Samples are split at the time of forecast with inclusive bounds on both
                        // sides, so a sample exactly at that time goes to both the observed and
                        // the forecast compute.
                        computeDispatcher.AppendObservedCompute(samples.Where(d => d.Time <= startInfo.TimeOfForecast), vectorTimeSeries);
                        computeDispatcher.AppendForecastCompute(samples.Where(d => d.Time >= startInfo.TimeOfForecast), startInfo.TimeOfForecast, vectorTimeSeries);
                    }

                    if (model.Hydrodynamic.SaveVerticalZ)
                    {
                        const MohidVariableType variableType = MohidVariableType.VerticalZ;

                        var scalarTimeSeries = spatialTimeSeries.Single(t => ((MohidSpatialDataSource)t.Source).VariableType == variableType && ((MohidSpatialDataSource)t.Source).ModelType == MohidResultType.Eulerian);

                        TraceSource.TraceVerbose(StringHelper.FormatCurrentCulture(ExecutionResources.SavingTimeSeries, variableType));
                        // Vertical depths come from a dedicated reader call rather than a lookup
                        // by variable name.
                        var samples = reader.GetVerticalNodeDepths();
                        TraceSource.TraceVerbose(StringHelper.FormatCurrentCulture(ExecutionResources.ReadHdfFileVariable, variableType, samples.Length));

                        scalarTimeSeries.Source.SaveDataSamples(samples, startInfo.TimeOfForecast);
                        computeDispatcher.AppendObservedAndForecastCompute(samples, startInfo.TimeOfForecast, scalarTimeSeries);

                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads the beached particle count from the litter files; nothing runs unless the model saves
    /// that count.
    /// </summary>
    private void ReadLitter(IComputeDispatcher computeDispatcher)
    {
        if (model.Hydrodynamic.SaveNumberOfBeachedParticles)
        {
            var spatialProperties = model.WaterProperties.AllProperties.Where(c => c.SaveSpatialData).ToList();
            // Only domains with the litter module enabled are read.
            var projectsDomains = mohidProject.AllDomains.Where(d => d.Modules.LitterOn.IsEnabled).ToList();

            foreach (var projectDomain in projectsDomains)
            {
                var domain = startInfo.Domains.Single(d => d.Name == projectDomain.DomainName);
                var spatialTimeSeries = context.EntityStore.Entities.OfType<SpatialTimeSeries>().Where(t => t.Parent == domain && t.Source != null && t.Source is MohidSpatialDataSource).ToList();
                // Only Lagrangian sources are kept, since litter results exist only for Lagrangian
                // runs.
                var timeSeriesSources = spatialTimeSeries.Select(t => (MohidSpatialDataSource)t.Source).Where(s => s.ModelType == MohidResultType.Lagrangian).ToList();

                var variables = new List<WaterPropertyItem>();

                const MohidVariableType variableType = MohidVariableType.NumberOfBeachedParticules;
                string name = MohidEnums.GetMohidVariableName(variableType);
                variables.Add(new WaterPropertyItem(name, name, variableType));

                if (variables.Count <= 0)
                    continue;

                // Files sit in the root domain's results directory: Litter.hdf5 with one litter
                // domain, otherwise Litter_ plus the domain name, such as Litter_A.hdf5.
                string filename = projectsDomains.Count == 1 ? Path.Combine(mohidProject.RootDomain.ResultsDirectory, "Litter.hdf5")
                    : Path.Combine(mohidProject.RootDomain.ResultsDirectory, string.Format(CultureInfo.InvariantCulture, "Litter_{0}.hdf5", projectDomain.DomainName));
                TraceSource.TraceVerbose(StringHelper.FormatCurrentCulture(ExecutionResources.ReadingHDFFile, PathHelper.GetRelativePathTo(startInfo.RunDirectory, filename)));

                using (var reader = MohidEnvironment.HdfFactory.CreateModidHdfReader(filename))
                {
                    foreach (var variable in variables)
                    {
                        // The percentage passed here is 0 on every call; only the message changes.
                        progress.ReportProgress(0, StringHelper.FormatCurrentCulture(ExecutionResources.SavingTimeSeries, variable.Name));
                        cancellationToken.ThrowIfCancellationRequested();
                        TraceSource.TraceVerbose(StringHelper.FormatCurrentCulture(ExecutionResources.SavingTimeSeries, variable.Name));

                        var timeSeriesSource = timeSeriesSources.SingleOrDefault(s => s.VariableType == variable.VariableType);
                        if (timeSeriesSource == null)
                            continue;

                        // The second argument is false here, whereas the water property and water
                        // level reads pass true.
                        var samples = reader.GetSpatialDataSamples(variable.MohidName, false);
                        TraceSource.TraceVerbose(StringHelper.FormatCurrentCulture(ExecutionResources.ReadHdfFileVariable, variable.Name, samples.Length));

                        timeSeriesSource.SaveDataSamples(samples, startInfo.TimeOfForecast);
                        computeDispatcher.AppendObservedAndForecastCompute(samples, startInfo.TimeOfForecast, timeSeriesSource.TimeSeries);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pairs the name used in progress and trace messages with the dataset name read from the HDF
    /// file and the variable type used to find the target source.
    /// </summary>
    private class WaterPropertyItem
    {
        public WaterPropertyItem(string name, string mohidName, MohidVariableType variableType)
        {
            Name = name;
            MohidName = mohidName;
            VariableType = variableType;
        }

        public string Name { get; private set; }
        public string MohidName { get; private set; }
        public MohidVariableType VariableType { get; private set; }
    }
}

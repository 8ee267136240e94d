using BriraTra.Selnoren.Mohid.Execution;
using OndeoSystems.ComputeManager.Client;
using OndeoSystems.ComputeManager.Node;
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.TimeSeries;
using OndeoSystems.Influx.Em2sExtensions.Hierarchies;
using OndeoSystems.Influx.Execution;
using OndeoSystems.Influx.Execution.TasksManagement;
using Suez.Em2s.Application.BuildingBlocks.Modularity;

namespace BriraTra.Selnoren.Mohid.Tests.Execution
{
    /// <summary>
    /// The sample model imported and saved (water level, velocity, vertical Z, salinity and
    /// temperature maps), its Eulerian task registered as the platform starts it, and the
    /// compute-node profile running the water-model stand-in.
    /// </summary>
    internal sealed class RunHost : IDisposable
    {
        /// <summary>The forecast time of the first run (a past whole hour).</summary>
        public static readonly DateTime FirstTime = new(2024, 3, 1, 12, 0, 0, DateTimeKind.Utc);

        public RunHost()
        {
            RemoteProcess.Profiles[string.Empty] = new ExecutableProfile("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "MohidWater.dll")}\"");
            Model.Hydrodynamic.SaveWaterLevel = true;
            Model.Hydrodynamic.SaveVelocity = true;
            Model.Hydrodynamic.SaveVerticalZ = true;
            Model.WaterProperties.Salinity.SaveSpatialData = true;
            Model.WaterProperties.Temperature.SaveSpatialData = true;
            Model.EulerianRunConfiguration.InfluxScheduler.Enable = true;
            Host.Store.SaveChanges();

            var tasks = new TaskRegistrationService();
            Host.Module.Starting(new ExecutionApplicationModuleContext(Host.Store)
                                 .AddService<ITaskRegistrationService>(tasks)
                                 .AddService<IHierarchyGroupProvider>(new HierarchyGroupProvider())
                                 .AddService<IModelExecutionRepository>(Repository));
            Task = tasks.Tasks.Single(t => t.Name == MohidResources.TaskNameEulerian.FormatCurrentCulture(Model.Name)).Task;
        }

        public TestHost Host { get; } = new();

        public MohidModelEulerian Model => Host.Model;

        public ModelExecutionRepository Repository { get; } = new();

        public ComputeDispatcherFactory Dispatchers { get; } = new();

        public ITaskWithUserOptions Task { get; }

        /// <summary>The first run of a model: a user's run with the task's default options (a cold start of all domains).</summary>
        public MohidModelExecution RunFirst(DateTime time)
        {
            var parameters = (MohidRunUserParameters)Task.GetUserRunDefaultOptions();
            parameters.TimeOfForecast = time;
            return Run(time, parameters);
        }

        /// <summary>Runs the task as the scheduler does at the time; returns the execution it recorded.</summary>
        public MohidModelExecution Run(DateTime time, TaskUserParameters parameters = null)
        {
            Task.Execute(Context(time, parameters));
            return Executions().Last();
        }

        public InfluxTaskExecutionContext Context(DateTime time, TaskUserParameters parameters = null) =>
            new(time, Repository, Dispatchers, Host.Store) { Parameters = parameters };

        /// <summary>All the model's recorded executions, by forecast time.</summary>
        public List<MohidModelExecution> Executions() =>
            Repository.GetModelExecution<MohidModelExecution>(new ModelExecutionCriteria(Model, DateTime.MinValue, DateTime.MaxValue, false)).ToList();

        /// <summary>Gives the first discharge's flow a series of hourly samples, as a user links one; returns the discharge's name.</summary>
        public string LinkFlowSeries(DateTime start, int hours)
        {
            var discharge = Model.EulerianDischarges[0];
            var series = new ScalarTimeSeries { Name = discharge.Name + " flow" };
            series.SaveDataSamples(Enumerable.Range(0, hours + 1).Select(h => new DataSample<double>(start.AddHours(h), 10 + h % 6)), start);
            Host.Store.Add(series);
            discharge.Flow.Inputs.Add(new MohidDischargeInputSeries { TimeSeries = series });
            return discharge.Name;
        }

        public void Dispose() => Host.Dispose();
    }
}

using BriraTra.Selnoren.Mohid.Execution;
using OndeoSystems.ComputeManager.Client;
using OndeoSystems.ComputeManager.Node;
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.TimeSeries;
using OndeoSystems.Influx.Execution;
using OndeoSystems.Influx.Execution.TasksManagement;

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
            Task = Host.Start(Repository).Tasks.Single(t => t.Name == MohidResources.TaskNameEulerian.FormatCurrentCulture(Model.Name)).Task;
        }

        public TestHost Host { get; } = new();

        public MohidModelEulerian Model => Host.Model;

        public ModelExecutionRepository Repository { get; } = new();

        public ComputeDispatcherFactory Dispatchers { get; } = new();

        public ITaskWithUserOptions Task { get; }

        /// <summary>
        /// A model's first run by its task: a user's run at the time with the task's default options (a cold
        /// start of all domains) and the user's changes; returns the execution it recorded.
        /// </summary>
        public MohidModelExecution RunFirst(ITaskWithUserOptions task, MohidModel model, DateTime time, Action<MohidRunUserParameters>? change = null)
        {
            var parameters = (MohidRunUserParameters)task.GetUserRunDefaultOptions();
            parameters.TimeOfForecast = time;
            change?.Invoke(parameters);
            task.Execute(Context(time, parameters));
            return Executions(model).Last();
        }

        /// <summary>The sample model's first Eulerian run.</summary>
        public MohidModelExecution RunFirst(DateTime time, Action<MohidRunUserParameters>? change = null) => RunFirst(Task, Model, time, change);

        /// <summary>Runs the task as the scheduler does at the time; returns the execution it recorded.</summary>
        public MohidModelExecution Run(DateTime time, TaskUserParameters parameters = null)
        {
            Task.Execute(Context(time, parameters));
            return Executions().Last();
        }

        public InfluxTaskExecutionContext Context(DateTime time, TaskUserParameters parameters = null) =>
            new(time, Repository, Dispatchers, Host.Store) { Parameters = parameters };

        /// <summary>All the recorded executions of the model (the sample model unless given), by forecast time.</summary>
        public List<MohidModelExecution> Executions(MohidModel? model = null) =>
            Repository.GetModelExecution<MohidModelExecution>(new ModelExecutionCriteria(model ?? Model, DateTime.MinValue, DateTime.MaxValue, false)).ToList();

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

        /// <summary>A sample at the time of a field on the grid whose cells hold the value of their column.</summary>
        public static DataSample<SpatialField> Field(SpatialGrid grid, DateTime time, Func<int, double> value)
        {
            var values = new double?[grid.Rows, grid.Columns];
            for (int row = 0; row < grid.Rows; row++)
            {
                for (int column = 0; column < grid.Columns; column++)
                {
                    values[row, column] = value(column);
                }
            }

            return new DataSample<SpatialField>(time, new SpatialField(grid, values));
        }

        public void Dispose() => Host.Dispose();
    }
}

// The host's part: loads the Mohid module the way the platform does and drives its jobs on the
// platform stand-in (stubs/Host). Usage: dotnet run --project example -- <project folder or .zip> [--time <UTC time>] [--shutdown-during-run] [--lagrangian <particle project>]
using Microsoft.Extensions.Configuration;

using OndeoSystems.Em2s.Configuration;
using OndeoSystems.Influx;
using OndeoSystems.Influx.Configuration;
using OndeoSystems.Influx.Em2sExtensions.Hierarchies;
using OndeoSystems.Influx.Execution;
using OndeoSystems.Influx.Hierarchies;

using Suez.Em2s.Application.BuildingBlocks.Modularity;
using Suez.Em2s.Configuration.Services;
using Suez.Em2s.Configuration.Services.ConfigurationTree;
using Suez.Em2s.Runtime;

using BriraTra.Selnoren.Mohid;
using BriraTra.Selnoren.Mohid.Example;

// The flag is read and then removed, so that only the project path and an optional time pair are
// left for the count check below.
bool shutdownDuringRun = args.Contains("--shutdown-during-run");
args = args.Where(a => a != "--shutdown-during-run").ToArray();
// The particle project comes back through the out variable and is handed to the Lagrangian runs
// near the end.
args = LagrangianRuns.TakeProject(args, out string? lagrangianProject);
// One argument (the project) or three (the project, --time and its value) are accepted; anything
// else prints the usage and exits with code 2.
if (args.Length is not (1 or 3))
{
    Console.WriteLine("Usage: dotnet run --project example -- <water-model project folder or .zip> [--time <UTC time of the first run>] [--shutdown-during-run] [--lagrangian <particle project folder or .zip>]");
    return 2;
}

// 1. Load the module: configuration, then each lifecycle step in the platform's order.
Print.Step("1. Load the module");
// Settings come from appsettings.json beside the built program, not from the working directory, so
// the example reads the same settings from any folder.
var configuration = new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json").Build();
// The data folders must be set before the import, since the import working directory below is
// built from DataDirectory.
InfluxEnvironment.DataDirectory = Path.Combine(AppContext.BaseDirectory, configuration["Influx:DataDirectory"]);
InfluxEnvironment.NetShareDataDirectory = Path.Combine(AppContext.BaseDirectory, configuration["Influx:NetShareDataDirectory"]);
Console.WriteLine($"Data folder: {InfluxEnvironment.DataDirectory}");
Console.WriteLine($"Mohid settings: HdfBridge={configuration["Mohid:HdfBridge"]}, MpiDomainConsolidationExecutable={configuration["Mohid:MpiDomainConsolidationExecutable"]}, remote node port {configuration["Mohid:RemoteNodePort"]}");

// The lifecycle calls run in a fixed order: Initialize, the two Setup calls, then
// InitializeRuntime. The configuration setup object is kept because the import application and the
// registration printout need it.
var module = new MohidModule();
module.Initialize(new EntityApplicationModuleInitializationContext());
var configurationSetup = new ConfigurationApplicationModuleSetup();
module.Setup(configurationSetup);
module.Setup(new ExecutionApplicationModuleSetup());
// After InitializeRuntime, the runtime's Features hold the configurator options used in step 3.
var runtime = new RuntimeInitializationContext(configuration);
module.InitializeRuntime(runtime);
Print.Registrations(configurationSetup, runtime.Features.ConfiguratorOptions);

// 2. Import the project into a new Eulerian model, then again into that model as its asset synchronisation.
Print.Step($"2. Import {args[0]}");
// A file path is read as the archive itself; any other path is taken as a folder and zipped in
// memory, so both reach the import as bytes.
byte[] archive = File.Exists(args[0]) ? File.ReadAllBytes(args[0]) : Print.Zip(args[0]);
Console.WriteLine($"Archive: {archive.Length} bytes{(File.Exists(args[0]) ? "" : ", the folder's contents zipped")}");
// The import folder is deleted on every run so that files from an earlier run do not mix into this
// import.
string workingDirectory = Path.Combine(InfluxEnvironment.DataDirectory, "Import");
if (Directory.Exists(workingDirectory))
{
    Directory.Delete(workingDirectory, true);
}

var store = new EntityStore();
var application = new ConfigurationApplication(store, configurationSetup, workingDirectory);
MohidModelEulerian model;
try
{
    // The first import must yield exactly one Eulerian model; otherwise Single throws, and that
    // exception is not among those caught below.
    Print.Changes("First import (the import service registered as \"Mohid\")", application.Import("Mohid", archive));
    model = store.GetEntities<MohidModelEulerian>().Single();
    Print.Model(model, store);
    // The same archive bytes go to the model's synchronisation, and the changes it returns are
    // applied before they are printed.
    var update = await model.SynchronizeAsync(new AssetConnectorContext { AssetConnectorFileContent = archive });
    application.Apply(update);
    Print.Changes("Second import (MohidModel.SynchronizeAsync, IMohidImportService.Update)", update);
}
catch (Exception e) when (e is IOException or InvalidDataException or NotSupportedException)
{
    // Only I/O, invalid-data and not-supported errors count as a rejected project and give exit
    // code 1; any other exception propagates.
    Console.WriteLine($"The project was rejected: {e.Message}");
    return 1;
}

// 3. The user in the configurator: output flags and schedules, then the module's forms, tree, upgrade step, validation; save.
Print.Step("3. Configure and save");
// These flags and schedules are the user's choices. They are set before the module's builders,
// upgrade step and validation run on the model.
model.Hydrodynamic.SaveWaterLevel = true;
model.Hydrodynamic.SaveVelocity = true;
model.Hydrodynamic.SaveVerticalZ = true;
model.Hydrodynamic.SaveNumberOfParticles = true;
model.WaterProperties.Salinity.SaveSpatialData = true;
model.EulerianRunConfiguration.InfluxScheduler.Enable = true;
model.LagrangianRunConfiguration.InfluxScheduler.Enable = true;
Console.WriteLine("User: saves water level, velocity, vertical Z, particles and salinity maps; enables the Eulerian and Lagrangian schedules");

var options = runtime.Features.ConfiguratorOptions;
var forms = new FormMetadataService();
// Each registered builder type is created through its parameterless constructor and configures the
// shared service. The tree builders and the auto-configurators follow the same pattern.
options.FormMetadataBuilders.ToList().ForEach(t => ((IFormMetadataBuilder)Activator.CreateInstance(t)).Configure(forms));
Print.Forms(forms);
var tree = new ConfigurationTreeService();
options.TreeBuilders.ToList().ForEach(t => ((IConfigurationTreeServiceBuilder)Activator.CreateInstance(t)).Configure(tree));
Print.Tree(tree);
// The upgrade context receives every entity in the store, not only the model.
var upgrade = new AutoConfigurationVersionContext(store.Entities);
options.AutoConfigurators.ToList().ForEach(t => ((IConfigurationVersionAutoConfigurator)Activator.CreateInstance(t)).Configure(upgrade));
Print.Upgrade(upgrade, model);
Print.Validation(model);

store.SaveChanges();
Print.Series(model, store);

// 4. Start the execution application: tasks and hierarchy group (Starting), hierarchy extender (Started).
Print.Step("4. Start");
var tasks = new TaskRegistrationService();
var groups = new HierarchyGroupProvider();
var hierarchies = new HierarchyService();
var repository = new ModelExecutionRepository();
// Starting and Started receive the same context. The printout afterwards reads the tasks, the
// groups and the built system hierarchy from these same service instances.
var execution = new ExecutionApplicationModuleContext(store)
    .AddService<ITaskRegistrationService>(tasks)
    .AddService<IHierarchyGroupProvider>(groups)
    .AddService<IHierarchyService>(hierarchies)
    .AddService<IModelExecutionRepository>(repository);
module.Starting(execution);
module.Started(execution);
Print.Start(tasks, groups, hierarchies.Build(StandardHierarchies.System));
// The forcing is set for the first run time before any run starts. The Lagrangian runs take the
// same first time.
Forcing.Set(store, model, EulerianRuns.FirstTime(args));
// The runs share the store, the model, the registered tasks and the repository. They go in order:
// Eulerian, then Lagrangian with the --lagrangian project, then a manual run.
EulerianRuns.Run(args, store, model, tasks, repository);
await LagrangianRuns.Run(lagrangianProject, EulerianRuns.FirstTime(args), application, module, store, model, tasks, repository);
ManualRun.Run(store, model, tasks, repository);
// The shutdown scenario runs last because it picks its run time as 12 hours after the latest
// Eulerian forecast already in the repository.
if (shutdownDuringRun)
{
    Recovery.Run(store, model, tasks, repository);
}

// Exit code 0 means every step finished, 1 means a rejected project and 2 means wrong arguments.
return 0;

using System.IO.Compression;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Configuration;
using OndeoSystems.Influx;
using OndeoSystems.Influx.Configuration;
using OndeoSystems.Influx.Em2sExtensions.Hierarchies;
using OndeoSystems.Influx.Execution;
using OndeoSystems.Influx.Hierarchies;
using Suez.Em2s.Application.BuildingBlocks.Modularity;
using Suez.Em2s.Runtime;
using Xunit;

namespace BriraTra.Selnoren.Mohid.Tests
{
    /// <summary>
    /// Tests that use <see cref="TestHost"/> share static state (MohidEnvironment, InfluxEnvironment.DataDirectory,
    /// the import service registry): they go in this collection, which runs them one at a time.
    /// </summary>
    [CollectionDefinition(TestHost.Collection)]
    public sealed class TestHostCollection
    {
    }

    /// <summary>
    /// Loads the module as the platform does, with a temporary data folder and the Mohid section, imports a
    /// project folder (example/SampleProject unless given) into a new Eulerian model and saves it.
    /// </summary>
    public sealed class TestHost : IDisposable
    {
        public const string Collection = "Module host";

        public TestHost(string? projectFolder = null)
        {
            InfluxEnvironment.DataDirectory = DataDirectory;
            Module.Initialize(new EntityApplicationModuleInitializationContext());
            Module.Setup(Setup);
            Module.Setup(new ExecutionApplicationModuleSetup());
            Module.InitializeRuntime(Runtime);

            Application = new ConfigurationApplication(Store, Setup, Path.Combine(DataDirectory, "Import"));
            Application.Import("Mohid", Zip(projectFolder ?? SampleProject));
            Model = Store.GetEntities<MohidModelEulerian>().Single();
            Store.SaveChanges();
        }

        public static string SampleProject { get; } = Path.GetFullPath(Path.Combine(SourceFolder(), "..", "example", "SampleProject"));

        public string DataDirectory { get; } = Directory.CreateTempSubdirectory("mohid-host-").FullName;

        public MohidModule Module { get; } = new();

        public ConfigurationApplicationModuleSetup Setup { get; } = new();

        public RuntimeInitializationContext Runtime { get; } = new(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Mohid:HdfBridge"] = "BriraTra.Selnoren.Mohid.Hdf5.dll",
            ["Mohid:MpiDomainConsolidationExecutable"] = "MohidDDC"
        }).Build());

        public EntityStore Store { get; } = new();

        public ConfigurationApplication Application { get; }

        public MohidModelEulerian Model { get; }

        public HierarchyService Hierarchies { get; } = new();

        public List<MohidDomain> Domains => Store.GetEntities<MohidDomain>().ToList();

        /// <summary>Zips the folder's contents, as a user does before uploading a project.</summary>
        public static byte[] Zip(string folder)
        {
            using var stream = new MemoryStream();
            ZipFile.CreateFromDirectory(folder, stream);
            return stream.ToArray();
        }

        /// <summary>Runs Starting and Started with the executions kept in the repository; returns the tasks registered.</summary>
        public TaskRegistrationService Start(IModelExecutionRepository? repository = null)
        {
            var tasks = new TaskRegistrationService();
            var context = new ExecutionApplicationModuleContext(Store)
                .AddService<ITaskRegistrationService>(tasks)
                .AddService<IHierarchyGroupProvider>(new HierarchyGroupProvider())
                .AddService<IHierarchyService>(Hierarchies)
                .AddService<IModelExecutionRepository>(repository ?? new ModelExecutionRepository());
            Module.Starting(context);
            Module.Started(context);
            return tasks;
        }

        public void Dispose() => Directory.Delete(DataDirectory, true);

        private static string SourceFolder([CallerFilePath] string path = "") => Path.GetDirectoryName(path);
    }
}

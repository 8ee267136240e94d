// The example's readable output (every part of the example prints through it), and the project zipping.
using System.IO.Compression;

using OndeoSystems.Em2s;
using OndeoSystems.Em2s.Configuration;
using OndeoSystems.Em2s.Execution;
using OndeoSystems.Em2s.TimeSeries;
using OndeoSystems.Influx;
using OndeoSystems.Influx.Configuration;
using OndeoSystems.Influx.Em2sExtensions.Hierarchies;
using OndeoSystems.Influx.Execution;
using OndeoSystems.Influx.SpatialDataSources;

using Suez.Em2s.Application.BuildingBlocks.Modularity;
using Suez.Em2s.Application.Configurator;
using Suez.Em2s.Configuration.Services;
using Suez.Em2s.Configuration.Services.ConfigurationTree;

using BriraTra.Selnoren.Mohid.Execution;

namespace BriraTra.Selnoren.Mohid.Example
{
    /// <summary>The example's readable output, one block per step.</summary>
    internal static class Print
    {
        /// <summary>
        /// The leading newline leaves a blank line before each step heading.
        /// </summary>
        public static void Step(string title) => Console.WriteLine($"{Environment.NewLine}== {title} ==");

        /// <summary>
        /// Reads registrations collected while the modules went through their lifecycle: static
        /// lists and the configurator options.
        /// </summary>
        public static void Registrations(ConfigurationApplicationModuleSetup setup, ConfiguratorOptions options)
        {
            Console.WriteLine("Lifecycle run: Initialize, Setup (configuration), Setup (execution), OnInitialize");
            Line("Import services", EntityApplicationModuleInitializationContextExtension.ImportServices.Select(s => $"\"{s.Key}\" -> {s.Value.Name}"));
            Line("Configuration services", setup.Services.Select(s => $"{s.Key.Name} -> {s.Value.Name}"));
            Line("Client module names", ModuleRegistrationMediator.ClientModuleNames);
            Line("Entity assemblies", options.EntityAssemblies.Select(a => a.GetName().Name));
            Line($"Object types ({options.ObjectTypes.Count})", options.ObjectTypes.Select(t => t.Name));
            Line("Form builders", options.FormMetadataBuilders.Select(t => t.Name));
            Line("Tree builders", options.TreeBuilders.Select(t => t.Name));
            Line("Upgrade steps", options.AutoConfigurators.Select(t => t.Name));
            // Prints the location of an already loaded assembly with that name, or "none" if it is
            // not loaded.
            Line("HDF5 bridge loaded", AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name == "BriraTra.Selnoren.Mohid.Hdf5").Select(a => a.Location));
        }

        /// <summary>
        /// Added and updated entries are entities described by type and name; deleted entries are
        /// only ids.
        /// </summary>
        public static void Changes(string title, AssetProviderSynchronizationResult result)
        {
            Console.WriteLine($"{title}:");
            Line("  added", result.AddedEntities.Select(Describe));
            Line("  updated", result.UpdatedEntities.Select(Describe));
            Line("  deleted", result.DeletedEntities.Select(id => id.ToString()));
        }

        public static void Model(MohidModelEulerian model, EntityStore store)
        {
            Console.WriteLine($"Model \"{model.Name}\" ({model.GetType().Name}), zipped project kept: {model.ZippedModel.Length} bytes");
            // Only domains whose ModelId matches the model are printed.
            foreach (var domain in store.GetEntities<MohidDomain>().Where(d => d.ModelId == model.Id))
            {
                // Reads the parent's name directly, so a domain without a parent would throw here.
                Console.WriteLine($"  Domain {domain.RelativePath}: parent {domain.Parent.Name}, grid {domain.Grid.Rows} x {domain.Grid.Columns} ({domain.Grid.GetType().Name})");
                Line("    active modules", domain.EulerianInfo.ActivatedModulesInfo);
                Line("    water properties", domain.EulerianInfo.ActivatedWaterProperties);
                // A one-item list, so the line prints either "no" or the Lagrangian modules.
                Line("    Lagrangian support", [domain.IsLagrangianSupported ? $"yes, modules {string.Join(", ", domain.LagrangianInfo.ActivatedModulesInfo)}" : "no"]);
            }

            Line("  Eulerian discharges", model.EulerianDischarges.Select(d => $"{d.Name} at ({d.X}, {d.Y}) {d.DischargeLevel}, flow {d.Flow.DefaultValue}, salinity {d.Salinity.Value.DefaultValue}, temperature {d.Temperature.Value.DefaultValue}, fecal coliforms {d.FecalColiforms.Value.DefaultValue}"));
            Line("  Bypasses", model.BypassDischarges.Select(d => $"{d.Name} in {d.Domain.Name}, cell ({d.BypassCellI}, {d.BypassCellJ}, {d.BypassCellK}) by ({d.BypassI}, {d.BypassJ}, {d.BypassK}) side {d.BypassSide}, flow {d.Flow.DefaultValue}"));
            Line("  Lagrangian origins", model.LagrangianDischarges.Select(d => $"{d.Name} at ({d.X}, {d.Y}) depth {d.Depth}, dilution {d.DilutionTimeMinutes} min"));
            Line("  Water property defaults", model.WaterProperties.AllProperties.Select(p => $"{p.Name} {p.DefaultValue}"));
        }

        public static void Forms(FormMetadataService forms)
        {
            foreach (var form in forms.Forms)
            {
                // Read-only wins over hidden: a field both read-only and invisible prints as
                // read-only.
                Line($"Form {form.Type.Name} (others {form.AllFieldsBehavior})", form.Fields.Select(f => f.PropertyName + (f.ReadOnly ? " (read-only)" : f.Visible ? "" : " (hidden)")));
            }
        }

        public static void Tree(ConfigurationTreeService tree)
        {
            Console.WriteLine("Configuration tree:");
            // Prints the model node recursively, two more spaces per level.
            Node(tree.GetModelsNode(), "  ");
            foreach (var hierarchy in tree.Hierarchies)
            {
                Line($"  under {hierarchy.EntityType.Name}", hierarchy.ChildTypes.Select(t => t.Name));
            }

            static void Node(ConfigurationTreeNode node, string indent)
            {
                // Container nodes also show the entity type they list and their display name.
                Console.WriteLine($"{indent}{node.Name}{(node is EntityContainerNode container ? $" (lists {container.EntityType.Name}, shown as \"{container.DisplayName}\")" : "")}");
                node.Children.ToList().ForEach(c => Node(c, indent + "  "));
            }
        }

        public static void Upgrade(AutoConfigurationVersionContext upgrade, MohidModelEulerian model)
        {
            Line("Upgrade step updated", upgrade.UpdatedEntities.Select(e => e.Name));
            // Dilution times are printed after the upgrade step so its effect on the origins
            // shows.
            Line("  dilution times", model.LagrangianDischarges.Select(d => $"{d.Name} {d.DilutionTimeMinutes} min"));
        }

        public static void Validation(MohidModelEulerian model)
        {
            // Pairs each offshore input and each discharge flow series with a label. The query is
            // lazy and is enumerated twice: once to validate, once for the labels.
            var validated = model.OffshoreInputs.AllInputs.Select(i => ($"offshore {i.Key}", (IContextualValidatableObject)i.Value))
                .Concat(model.Discharges.SelectMany(d => d.Flow.Inputs.Select(s => ($"{d.Name} flow series", (IContextualValidatableObject)s))));
            // One context gathers the errors of every input, so the printed errors are not tied to
            // a label.
            var context = new ObjectValidationContext();
            foreach (var (name, input) in validated)
            {
                input.Validate(context);
            }

            Line($"Validation of {string.Join(", ", validated.Select(v => v.Item1))}; errors", context.Errors.Select(e => e.Message));
        }

        public static void Series(MohidModelEulerian model, EntityStore store)
        {
            Console.WriteLine("Saved; result series per domain:");
            foreach (var domain in store.GetEntities<MohidDomain>().Where(d => d.ModelId == model.Id))
            {
                // Lists every time series child of each domain by name and runtime type.
                Line($"  {domain.RelativePath}", store.GetChildren<ITimeSeriesBase>(domain).Select(s => $"{((EntityBase)s).Name} ({s.GetType().Name})"));
            }
        }

        public static void Start(TaskRegistrationService tasks, HierarchyGroupProvider groups, Hierarchy hierarchy)
        {
            foreach (var (name, _, configuration) in tasks.Tasks)
            {
                // The period is printed in hours; extra triggers are only counted.
                Console.WriteLine($"Task \"{name}\": every {configuration.Scheduler.Period.TimeSpan.TotalHours} h, enabled {configuration.Scheduler.Enable}, " +
                                  $"run at startup {configuration.RunImmediatelyAfterStartup}, concurrent {configuration.AllowConcurrentExecution}, extra triggers {configuration.Triggers.Count}");
            }

            Line("Hierarchy groups", groups.Groups.Select(g => $"{g.Name} ({g.EntityType.Name})"));
            Console.WriteLine("System hierarchy:");
            // Prints the hierarchy recursively, two more spaces per level.
            hierarchy.Nodes.ToList().ForEach(n => Node(n, "  "));

            static void Node(HierarchyNode node, string indent)
            {
                Console.WriteLine($"{indent}{node.Name}");
                node.Children.ToList().ForEach(c => Node(c, indent + "  "));
            }
        }

        /// <summary>A run's execution: its times and start, how it ended, the files written under InputData.</summary>
        public static void Execution(MohidModelExecution run)
        {
            // A PreviousRunId shows the run was hot-started from that execution; without one it is
            // printed as a cold start.
            Console.WriteLine($"  Execution {run.Id}{(run.IsLagrangianRun ? " (Lagrangian)" : "")}: forecast time {run.ForecastTime:yyyy-MM-dd HH:mm}, hindcast {run.Hindcast.TotalHours} h, "
                              + $"forecast {run.Forecast.TotalHours} h, " + (run.PreviousRunId is int previous ? $"hot start from execution {previous}" : "cold start"));
            // Only the first line of the errors is shown; null errors print an empty message.
            Console.WriteLine(run.Success ? $"  Successful (job {run.JobIdentifier} on {run.ExecutionMachine})" : $"  Failed: {run.Errors?.Split(Environment.NewLine)[0]}");
            string inputData = Path.Combine(run.RunDirectory, "InputData");
            // Ordinal ordering keeps the file list the same from run to run.
            Console.WriteLine($"  Files written under InputData: {(Directory.Exists(inputData) ? string.Join(", ", Directory.GetFiles(inputData).Select(Path.GetFileName).Order(StringComparer.Ordinal)) : "none")}");
        }

        /// <summary>Zips the folder's contents (not the folder itself), as a user does before uploading a project.</summary>
        public static byte[] Zip(string folder)
        {
            // The archive is built in memory; CreateFromDirectory's default leaves the folder
            // itself out of the entry paths.
            using var stream = new MemoryStream();
            ZipFile.CreateFromDirectory(folder, stream);
            // ToArray returns the stream's bytes as a new array before the stream is disposed.
            return stream.ToArray();
        }

        private static string Describe(EntityBase entity) => $"{entity.GetType().Name} {entity.Name}";

        /// <summary>
        /// Items are materialized once so the empty check and the join see the same list; an empty
        /// list prints "none".
        /// </summary>
        private static void Line(string label, IEnumerable<string?> items)
        {
            var list = items.ToList();
            Console.WriteLine($"{label}: {(list.Count == 0 ? "none" : string.Join(", ", list))}");
        }
    }
}

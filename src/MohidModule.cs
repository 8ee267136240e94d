/*
 * Plugs the Mohid module into the application lifecycle. At runtime initialization it registers
 * Mohid object entities, the configurator form and tree builders and an auto-configurator, then
 * initializes MohidEnvironment from configuration. In client mode it registers the Mohid import
 * service, and in execution mode it records the module name. At Starting it walks every MohidModel
 * and creates a scheduled MohidTask for each enabled Eulerian or Lagrangian run configuration,
 * then registers a hierarchy group. At Started it adds a HierarchyBuilder extension to the System
 * hierarchy.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using JetBrains.Annotations;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

using OndeoSystems.Em2s;
using OndeoSystems.Em2s.Configuration;
using OndeoSystems.Em2s.Execution;
using OndeoSystems.Influx;
using OndeoSystems.Influx.Configuration;
using OndeoSystems.Influx.Em2sExtensions.Hierarchies;
using OndeoSystems.Influx.Entities;
using OndeoSystems.Influx.Execution;
using OndeoSystems.Influx.Hierarchies;
using OndeoSystems.Influx.Module;
using OndeoSystems.Influx.SpatialDataSources;

using Suez.Em2s.Application.BuildingBlocks.Modularity;
using Suez.Em2s.Application.Configurator;
using Suez.Em2s.Runtime;

using BriraTra.Selnoren.Mohid.Configuration;
using BriraTra.Selnoren.Mohid.Execution;

namespace BriraTra.Selnoren.Mohid
{
    [ExcludeFromCodeCoverage]
    [ModuleDependency(typeof(InfluxCoreModule))]
    public class MohidModule : InfluxModule
    {
        // --------------------------------------------------------------------
        // Methods
        // --------------------------------------------------------------------

        /// <summary>
        /// Configure les options d'un module donnée en mode client.
        /// </summary>
        /// <param name="context">Contexte d'initialisation.</param>
        public override void Initialize(EntityApplicationModuleInitializationContext context)
        {
            // nameof(Mohid) yields the string "Mohid", which is the key the import service is
            // registered under.
            base.Initialize(context);

            // Register import service.
            EntityApplicationModuleInitializationContextExtension.RegisterImportService<MohidImportService>(nameof(Mohid));
        }

        /// <summary>Defines the configuration for the module.</summary>
        /// <param name="setup">The configuration builder object.</param>
        [ExcludeFromCodeCoverage]
        public override void Setup([NotNull] ConfigurationApplicationModuleSetup setup)
        {
            // Maps IMohidImportService to MohidImportService in the configuration application's
            // services.
            base.Setup(setup);

            // Register the mapper for the application.
            setup.RegisterService<IMohidImportService, MohidImportService>();
        }

        /// <summary>Modifie les paramètres associés au module d'exécution des simulations.<see cref="MohidModule"/></summary>
        /// <param name="setup">Configuration du module.</param>
        public override void Setup(ExecutionApplicationModuleSetup setup)
        {
            base.Setup(setup);

#pragma warning disable CS0618 // Type ou membre est obsolète
            // The called member is marked obsolete, so the CS0618 warning is silenced only around
            // this one call.
            ModuleRegistrationMediator.RegisterClientModuleName(nameof(MohidModule));
#pragma warning restore CS0618
        }

        /// <summary>Modifie les paramètres associés au module.<see cref="MohidModule"/></summary>
        /// <param name="context">Contexte d'initialisation.</param>
        public override void Starting(IExecutionApplicationModuleStartingContext context)
        {
            base.Starting(context);

            // Getting needed services.
            ITaskRegistrationService taskRegistrationService = context.GetService<ITaskRegistrationService>();
            // Both services are resolved once and shared by every task registered in the loop
            // below.
            IModelExecutionRepository modelExecutionRepository = context.GetService<IModelExecutionRepository>();

            // Register tasks.
            foreach (var model in context.EntityStore.GetEntities<MohidModel>())
            {
                // The domains belonging to this model are picked from all MohidDomain entities in
                // the store, and the same list is passed to both the Eulerian and the Lagrangian
                // task.
                var mohidDomains = model.GetDomains(context.EntityStore.GetEntities<MohidDomain>());

                // Eulerian
                if (model is IMohidModelEulerian mohidModelEulerian)
                {
                    // The null-conditional operator combined with == true treats a missing
                    // scheduler as disabled, so no task is registered in that case.
                    if (mohidModelEulerian.EulerianRunConfiguration.InfluxScheduler?.Enable == true)
                    {
                        RegisterEulerianTask(taskRegistrationService, modelExecutionRepository, model, mohidDomains, mohidModelEulerian);
                    }
                }

                // Lagrangian
                if (model is IMohidModelLagrangian mohidModelLagrangian)
                {
                    // A model implementing both interfaces gets two tasks, one per run
                    // configuration, and each is enabled independently.
                    if (mohidModelLagrangian.LagrangianRunConfiguration.InfluxScheduler?.Enable == true)
                    {
                        RegisterLagrangianTask(taskRegistrationService, modelExecutionRepository, model, mohidDomains, mohidModelLagrangian);
                    }
                }
            }

            // Register groups
            var hierarchyGroupProvider = context.GetService<IHierarchyGroupProvider>();
            // Groups MohidModel entities under the localized "Mohid" label.
            hierarchyGroupProvider.RegisterGroup(
                LocalizableString.FromResource(typeof(MohidResources), nameof(MohidResources.Mohid)),
                typeof(MohidModel)
            );
        }

        /// <summary>Registre les extensions pour l'arbre de données.<see cref="MohidModule"/></summary>
        /// <param name="context">Contexte d'initialisation.</param>
        public override void Started(IExecutionApplicationModuleStartedContext context)
        {
            base.Started(context);

            var hierarchyService = context.GetService<IHierarchyService>();

            // HierarchyBuilder receives the entity store and is registered as an extender of the
            // standard System hierarchy.
            hierarchyService.RegisterHierarchyExtender(
                StandardHierarchies.System,
                new HierarchyBuilder(context.EntityStore)
            );
        }

        protected override void OnInitialize(RuntimeInitializationContext context)
        {
            base.OnInitialize(context);

            // Registers objects with the configurator: the entity types found in this module's
            // assembly, the explicitly listed Mohid option and data types, the form builder,
            // MohidConfigurationTreeBuilder for the tree, and
            // LagrangianDilutionTimeAutoConfigurator.
            context.Features.Configurator(options =>
            {
                // Scanning the module's own assembly registers entity types defined here without
                // each one having to be listed.
                options.RegisterObjectEntitiesFromAssembly(GetType().Assembly);

                options.RegisterObject<MohidForcingOptions>();
                options.RegisterObject<MohidDischarge>();
                options.RegisterObject<MohidEulerianDischarge>();
                options.RegisterObject<MohidEulerianDischarges>();
                options.RegisterObject<MohidLagrangianDischarges>();
                options.RegisterObject<MohidLagrangianDischarge>();
                options.RegisterObject<MohidDischargeProperty>();
                options.RegisterObject<MohidInputs>();
                options.RegisterObject<MohidOutputs>();
                options.RegisterObject<MohidRunConfiguration>();
                options.RegisterObject<MohidForcingInputDouble>();
                options.RegisterObject<MohidForcingInputVector2D>();
                options.RegisterObject<MohidWaterProperties>();
                options.RegisterObject<MohidForcingOptions>();
                options.RegisterObject<MohidWaterProperty>();
                options.RegisterObject<MohidWaterPropertyT90>();
                options.RegisterObject<MohidSpatialDataSource>();
                options.RegisterObject<MohidSpatialVector2DDataSource>();
                options.RegisterObject<MohidDischargeInput>();
                options.RegisterObject<MohidDischargeInputSeries>();
                options.RegisterObject<MohidRunOptions>();
                options.RegisterConfiguratorFormMetadataBuilder<MohidConfigurationFormBuilder>();
                options.RegisterConfiguratorTreeBuilder<MohidConfigurationTreeBuilder>();
                options.RegisterAutoConfigurator<LagrangianDilutionTimeAutoConfigurator>();
            });

            // Runs after the configurator registration. It loads settings, checks the HDF5 files
            // and creates the HDF factory, and a missing native DLL throws here and stops module
            // initialization.
            MohidEnvironment.InitializeEnvironment(context.Configuration);
        }

        /// <summary>
        /// Builds and registers the scheduled task for a Lagrangian run, following the same steps
        /// as RegisterEulerianTask except for the model type and the task name resource.
        /// </summary>
        private static void RegisterLagrangianTask(ITaskRegistrationService taskRegistrationService, IModelExecutionRepository modelExecutionRepository, MohidModel model, System.Collections.Generic.IList<MohidDomain> mohidDomains, IMohidModelLagrangian mohidModelLagrangian)
        {
            var runConfiguration = mohidModelLagrangian.LagrangianRunConfiguration;

            // IsEmbeddedLagragian selects EmbeddedLagrangian, otherwise StandaloneLagrangian, and
            // the chosen type is handed to MohidTask.
            var modelType = mohidModelLagrangian.IsEmbeddedLagragian ? MohidModelType.EmbeddedLagrangian : MohidModelType.StandaloneLagrangian;

            // Create task.
            var task = new MohidTask(model, mohidDomains, runConfiguration, modelType, modelExecutionRepository);

            // Create task configuration
            var taskConfigutaion = new TaskConfiguration(runConfiguration.InfluxScheduler)
            {
                RunImmediatelyAfterStartup = true,
                AllowConcurrentExecution = false,
                SkipNonExecutedPeriodicActions = false
            };

            // The run configuration's InfluxScheduler drives the task, which runs once right after
            // startup, never overlaps itself and does not skip missed periodic runs. When the
            // continuous schedule is enabled, an extra trigger with its Period is appended.
            if (runConfiguration.ContiniousSchedule.Enable)
                taskConfigutaion.AppendTrigger(runConfiguration.ContiniousSchedule.Period);

            // Register task
            taskRegistrationService.RegisterTask(
                MohidResources.TaskNameLagrangian.FormatCurrentCulture(model.Name),
                task,
                taskConfigutaion);
        }
        /// <summary>
        /// Same flow as RegisterLagrangianTask, always with MohidModelType.Eulerian, and named from
        /// TaskNameEulerian formatted with the model name.
        /// </summary>
        private static void RegisterEulerianTask(ITaskRegistrationService taskRegistrationService, IModelExecutionRepository modelExecutionRepository, MohidModel model, System.Collections.Generic.IList<MohidDomain> mohidDomains, IMohidModelEulerian mohidModelEulerian)
        {
            var runConfiguration = mohidModelEulerian.EulerianRunConfiguration;

            var modelType = MohidModelType.Eulerian;

            // Create task.
            var task = new MohidTask(model, mohidDomains, runConfiguration, modelType, modelExecutionRepository);

            // Create task configuration
            var taskConfigutaion = new TaskConfiguration(runConfiguration.InfluxScheduler)
            {
                RunImmediatelyAfterStartup = true,
                AllowConcurrentExecution = false,
                SkipNonExecutedPeriodicActions = false
            };

            // The continuous schedule adds a second trigger on top of the InfluxScheduler one, and
            // only when it is enabled.
            if (runConfiguration.ContiniousSchedule.Enable)
                taskConfigutaion.AppendTrigger(runConfiguration.ContiniousSchedule.Period);

            // Register task
            taskRegistrationService.RegisterTask(
                MohidResources.TaskNameEulerian.FormatCurrentCulture(model.Name),
                task,
                taskConfigutaion);
        }
    }
}

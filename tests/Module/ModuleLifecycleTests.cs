/*
 * Runs the module's Starting and Started steps through TestHost.Start and checks what they
 * register. It expects one scheduled task for each enabled run configuration, and hierarchy nodes
 * for the imported model and its domains under the models node. Start passes one shared context to
 * both steps, so the returned task list and the host's hierarchy service show the effect of both.
 */
using OndeoSystems.Em2s.Execution;
using OndeoSystems.Influx.Hierarchies;
using Xunit;

namespace BriraTra.Selnoren.Mohid.Tests.Module
{
    /// <summary>The module's lifecycle as the platform runs it: tasks at Starting, hierarchy extender at Started.</summary>
    [Collection(TestHost.Collection)]
    public sealed class ModuleLifecycleTests
    {
        /// <summary>
        /// With both schedulers enabled, each task name joins the run type to the model name. With
        /// both disabled, no task is registered.
        /// </summary>
        [Theory]
        [InlineData(true, true, new[] { "Mohid Eulerian run - Imported Mohid model", "Mohid Lagrangian run - Imported Mohid model" })]
        [InlineData(false, false, new string[0])]
        public void StartingRegistersOneTaskPerEnabledRunConfiguration(bool eulerian, bool lagrangian, string[] expectedTasks)
        {
            using var host = new TestHost();
            host.Model.EulerianRunConfiguration.InfluxScheduler.Enable = eulerian;
            host.Model.LagrangianRunConfiguration.InfluxScheduler.Enable = lagrangian;

            var tasks = host.Start();

            Assert.Equal(expectedTasks, tasks.Tasks.Select(t => t.Name));
            // Every registered task is expected to repeat every 12 hours.
            Assert.All(tasks.Tasks, t => Assert.Equal(TimeSpan.FromHours(12), t.Configuration.Scheduler.Period.TimeSpan));
        }

        [Fact]
        public void StartedHierarchyExtenderPutsTheModelAndItsDomainsUnderTheModelsNode()
        {
            using var host = new TestHost();
            host.Start();

            // The models node holds a single child for this module, and that child holds the one
            // imported model.
            var mohid = Assert.Single(host.Hierarchies.Build(StandardHierarchies.System).Find(StandardNodes.ModelsNodeId).Children);
            var model = Assert.IsType<EntityHierarchyNode>(Assert.Single(mohid.Children));
            var level1 = Assert.IsType<EntityHierarchyNode>(Assert.Single(model.Children));
            // The nesting follows the domains' parents: Level2 sits under Level1, which sits under
            // the model, and Level2 has no children.
            var level2 = Assert.IsType<EntityHierarchyNode>(Assert.Single(level1.Children));
            Assert.Equal((host.Model, "Level1", "Level2"), (model.Entity, level1.Entity.Name, level2.Entity.Name));
            Assert.Empty(level2.Children);
        }
    }
}

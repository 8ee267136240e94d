/*
 * Checks two configurator rules on the shared test host. The one registered upgrade step is
 * created by reflection and run over the store's entities. It must change only the zero dilution
 * times and report the model as updated. An offshore forcing input that has a time series must
 * also have a node depth series to pass validation.
 */
using OndeoSystems.Em2s.Configuration;
using OndeoSystems.Em2s.TimeSeries;
using Xunit;

namespace BriraTra.Selnoren.Mohid.Tests.Configuration
{
    /// <summary>The configurator's rules: the registered upgrade step and the inputs' validation.</summary>
    [Collection(TestHost.Collection)]
    public sealed class ConfiguratorTests
    {
        [Fact]
        public void UpgradeStepSetsSixtyMinutesOnlyWhereTheDilutionTimeIsZero()
        {
            using var host = new TestHost();
            // Only River is set to 0, so Outfall's 30 shows the step leaves other values alone.
            host.Model.LagrangianDischarges.Single(d => d.Name == "River").DilutionTimeMinutes = 0;
            var context = new AutoConfigurationVersionContext(host.Store.Entities);

            // Assert.Single also proves exactly one auto-configurator is registered, and the step
            // is built through its parameterless constructor.
            var step = Assert.Single(host.Runtime.Features.ConfiguratorOptions.AutoConfigurators);
            ((IConfigurationVersionAutoConfigurator)Activator.CreateInstance(step)).Configure(context);

            Assert.Equal(["Outfall 30", "River 60"], host.Model.LagrangianDischarges.Select(d => $"{d.Name} {d.DilutionTimeMinutes}"));
            Assert.Equal([host.Model], context.UpdatedEntities);
        }

        [Fact]
        public void OffshoreInputWithASeriesButNoNodeDepthSeriesFailsValidation()
        {
            var input = new MohidOffshoreForcingInputDouble { TimeSeries = new SpatialTimeSeries() };
            var context = new ObjectValidationContext();
            input.Validate(context);

            var error = Assert.Single(context.Errors);
            Assert.Equal((ObjectValidationErrorType.RequiredValueMissing, MohidResources.GridNodeDepthTimeSeriesRequired), (error.Type, error.Message));

            // A new context is needed so the earlier error is not counted again.
            input.GridNodeDepthTimeSeries = new SpatialTimeSeries();
            context = new ObjectValidationContext();
            input.Validate(context);
            Assert.Empty(context.Errors);
        }
    }
}

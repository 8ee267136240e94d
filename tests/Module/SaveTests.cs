/*
 * Checks two kinds of persistence. Saving the store creates or deletes each domain's result time
 * series to match the hydrodynamic output flags. Water properties also survive a
 * DataContractSerializer round trip with their variables set.
 */
using System.Runtime.Serialization;
using OndeoSystems.Em2s.TimeSeries;
using Xunit;

namespace BriraTra.Selnoren.Mohid.Tests.Module
{
    /// <summary>Saving a model creates and deletes each domain's result series from the output flags.</summary>
    [Collection(TestHost.Collection)]
    public sealed class SaveTests
    {
        [Fact]
        public void SavingWithAFlagOffDeletesThatSeries()
        {
            using var host = new TestHost();
            host.Model.Hydrodynamic.SaveWaterLevel = true;
            host.Model.Hydrodynamic.SaveVelocity = true;
            // The save is expected to create one series per flag in every domain: water level
            // first, then velocity.
            host.Store.SaveChanges();
            Assert.All(host.Domains, d => Assert.Equal(["Water level", "Velocity"], host.Store.GetChildren<TimeSeriesBase>(d).Select(s => s.Name)));

            // Turning off one flag and saving again should remove only that series, and it should
            // do so in every domain.
            host.Model.Hydrodynamic.SaveWaterLevel = false;
            host.Store.SaveChanges();

            Assert.All(host.Domains, d => Assert.Equal(["Velocity"], host.Store.GetChildren<TimeSeriesBase>(d).Select(s => s.Name)));
        }

        [Fact]
        public void WaterPropertiesReadBackThroughTheirDataContractKeepTheirVariables()
        {
            // DataContractSerializer does not run constructors while reading. The check therefore
            // shows that the variables are set again when the object is loaded.
            var serializer = new DataContractSerializer(typeof(MohidWaterProperties));
            using var stream = new MemoryStream();
            serializer.WriteObject(stream, new MohidWaterProperties());
            stream.Position = 0;

            var reloaded = (MohidWaterProperties)serializer.ReadObject(stream)!;

            // FecalColiforms keeps its name and is not the T90 kind, while T90FecalColiforms is.
            Assert.Equal(("fecal coliforms", false, true), (reloaded.FecalColiforms.MohidName, reloaded.FecalColiforms.IsT90, reloaded.T90FecalColiforms.IsT90));
        }
    }
}

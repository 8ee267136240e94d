/*
 * Imports the sample project archive through a TestHost and checks the resulting model: two nested
 * domains with their grids and water properties, the discharges and the bypass. Another test edits
 * the root discharges file, synchronises the model with the new archive and applies the result. It
 * checks that domain ids survive while the dropped discharge disappears. A theory feeds malformed
 * discharges files to Import and expects the error to name the file or the line. EditedSample
 * copies the sample before editing, so the shared sample folder itself is never changed.
 */
using OndeoSystems.Influx.Configuration;
using Xunit;

namespace BriraTra.Selnoren.Mohid.Tests.Module
{
    /// <summary>Importing a project archive through the import service the module registers, and again through the model's synchronisation.</summary>
    [Collection(TestHost.Collection)]
    public sealed class ImportTests
    {
        [Fact]
        public void ImportGivesTheDomainsGridsDischargesBypassAndWaterProperties()
        {
            // The constructor has already imported and saved the sample, so this test only
            // inspects the store.
            using var host = new TestHost();

            var level1 = host.Domains.Single(d => d.RelativePath == "Level1");
            // Domains are found by relative path. Level2's folder lies inside Level1's, so
            // Level2's parent is Level1, and Level1's parent is the model itself.
            var level2 = host.Domains.Single(d => d.RelativePath == "Level1/Level2");
            Assert.Equal(2, host.Domains.Count);
            Assert.Same(host.Model, level1.Parent);
            Assert.Same(level1, level2.Parent);
            // Every domain has a 6 by 8 grid and refers back to the model's id.
            Assert.All(host.Domains, d => Assert.Equal((6, 8, host.Model.Id), (d.Grid.Rows, d.Grid.Columns, d.ModelId)));
            // Only the first-level domain supports the Lagrangian run.
            Assert.Equal((true, false), (level1.IsLagrangianSupported, level2.IsLagrangianSupported));
            Assert.All(host.Domains, d => Assert.Equal(["salinity", "temperature", "fecal coliforms"], d.EulerianInfo.ActivatedWaterProperties));

            Assert.Equal(["Outfall", "River"], host.Model.EulerianDischarges.Select(d => d.Name));
            // Index 1 is River, following the name order checked just above.
            var river = host.Model.EulerianDischarges[1];
            // These are River's position and its default flow, salinity, temperature and fecal
            // coliforms, as given in the sample files.
            Assert.Equal((-8.9525, 38.6425, 12.5, 0.5, 18.0, 20000.0), (river.X, river.Y, river.Flow.DefaultValue, river.Salinity.Value.DefaultValue, river.Temperature.Value.DefaultValue, river.FecalColiforms.Value.DefaultValue));
            var bypass = Assert.Single(host.Model.BypassDischarges);
            // The bypass is tied to Level1 at cell I 3, J 2, K 1, with a flow of 1.5.
            Assert.Equal(("Lock channel", level1.Id, 3, 2, 1, 1.5), (bypass.Name, bypass.Domain.Id, bypass.BypassCellI, bypass.BypassCellJ, bypass.BypassCellK, bypass.Flow.DefaultValue));
            Assert.Equal(["Outfall", "River"], host.Model.LagrangianDischarges.Select(d => d.Name));
            Assert.NotEmpty(host.Model.ZippedModel);
        }

        [Fact]
        public async Task ReimportWithoutADischargeDeletesItAndKeepsTheDomainIds()
        {
            using var host = new TestHost();
            // The ids are captured before the re-import, so the test can show that they survive
            // it.
            var domainIds = host.Domains.Select(d => d.Id).ToList();
            string project = EditedSample(host, text =>
            {
                // The search expects a bare "\n" after the begin tag. The removal runs from the
                // begin tag through the last character of the matching end tag.
                int outfall = text.IndexOf("<begindischarge>\nNAME : Outfall", StringComparison.Ordinal);
                int end = text.IndexOf("<enddischarge>", outfall, StringComparison.Ordinal) + "<enddischarge>".Length;
                return text.Remove(outfall, end - outfall);
            });

            // The edited folder is zipped the same way as for the first import, then passed as the
            // connector's file content.
            var result = await host.Model.SynchronizeAsync(new AssetConnectorContext { AssetConnectorFileContent = TestHost.Zip(project) });
            host.Application.Apply(result);

            Assert.Equal(["River"], host.Model.EulerianDischarges.Select(d => d.Name));
            Assert.Equal(domainIds, host.Domains.Select(d => d.Id));
            // Dropping a discharge is expected to show up as an update and not as a deletion.
            // Nothing is added or deleted, and the model plus every domain are listed as updated.
            Assert.Empty(result.AddedEntities);
            Assert.Empty(result.DeletedEntities);
            // Both id lists are ordered first, so the comparison ignores order.
            Assert.Equal(domainIds.Append(host.Model.Id).Order(), result.UpdatedEntities.Select(e => e.Id).Order());
        }

        [Theory]
        [InlineData("NAME : salinity", "NAME : nitrate", "Discharges_1.dat")]
        [InlineData("<begindischarge>\nNAME : River", "<begindischarge\nNAME : River", "line 3")]
        public void ImportOfAMalformedDischargesFileIsRejectedNamingTheFileOrLine(string text, string mistake, string where)
        {
            using var host = new TestHost();
            string project = EditedSample(host, discharges => discharges.Replace(text, mistake));

            var error = Assert.Throws<NotSupportedException>(() => host.Application.Import("Mohid", TestHost.Zip(project)));

            // The location may appear in either message, so both are joined. A null inner
            // exception adds nothing to the text.
            Assert.Contains(where, error.Message + error.InnerException?.Message);
        }

        /// <summary>A copy of the sample project whose root Discharges_1.dat is edited; returns its folder.</summary>
        private static string EditedSample(TestHost host, Func<string, string> edit)
        {
            // The copy goes under the host's temporary data directory, which TestHost deletes in
            // Dispose.
            string project = Path.Combine(host.DataDirectory, "Edited");
            foreach (var file in Directory.GetFiles(TestHost.SampleProject, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(project, Path.GetRelativePath(TestHost.SampleProject, file));
                // Each target subfolder is created before copying, because File.Copy does not
                // create folders.
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }

            // Only the root domain's discharges file, under Level1/data, is edited.
            string discharges = Path.Combine(project, "Level1", "data", "Discharges_1.dat");
            File.WriteAllText(discharges, edit(File.ReadAllText(discharges)));
            return project;
        }
    }
}

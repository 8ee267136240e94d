/*
 * Exercises the reading and saving of keyword data files. Attributes are read as times, numbers,
 * booleans and strings, then changed, and the file is saved with only the changed lines rewritten.
 * Sections are found by tag or by their NAME attribute and can be created on demand, and a missing
 * file may start empty when allowed. Other tests cover the time converter with milliseconds, a
 * subdomain that fails to load, and a keyword repeated in another letter case. Each test instance
 * gets its own temporary folder, which Dispose deletes.
 */
using BriraTra.Selnoren.Mohid.Project;
using Xunit;

namespace BriraTra.Selnoren.Mohid.Tests.Project
{
    /// <summary>
    /// Reading, changing and saving the water model's "KEYWORD : value" data files.
    /// </summary>
    public sealed class MohidDataFileTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("mohid-datafile-").FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ChangedValuesAreSavedAndUntouchedLinesKept()
        {
            // The lines mix padding, a comment with a non-ASCII character, a keyword without a
            // value, an empty line and nested sections. The save is later checked to keep all of
            // them.
            string[] original =
            {
                "! Model data file (units in ºC)",
                "START                     : 2024 3 1 0 0 0",
                "END                       : 2024  3  2  0  0  0",
                "DT                        : 60.",
                "FILENAME                  : C:\\data\\Level1.hdf5",
                "OUTPUT_TIME               : 0. 3600.",
                "CONTINUOUS                : 0",
                "KEYWORD_ALONE",
                "",
                "<beginproperty>",
                "NAME                      : salinity",
                "DEFAULTVALUE              : 36.",
                "BOUNDARY_CONDITION        : 4",
                "<<begin_field>>",
                "TYPE                      : 1",
                "<<end_field>>",
                "<endproperty>",
                "<beginproperty>",
                "NAME                      : temperature",
                "DEFAULTVALUE              : 15.5",
                "<endproperty>",
                "<begin_rugosity>",
                "WAVES_FUNCTION            : 0",
                "<end_rugosity>",
            };
            var fileName = Path.Combine(folder, "Model_1.dat");
            // Latin-1 is used both here and when reading back, so the comment's non-ASCII
            // character compares the same.
            File.WriteAllLines(fileName, original, System.Text.Encoding.Latin1);

            var dataFile = new MohidDataFile(fileName);
            // 15 seconds and 250 milliseconds are expected to be saved as a seconds value of
            // 15.25.
            var start = new DateTime(2024, 3, 5, 6, 30, 15, 250);

            // END's double spaces read the same as START's single ones.
            Assert.Equal(new DateTime(2024, 3, 1), dataFile.Root.GetAttribute("START").GetTimeValue());
            Assert.Equal(new DateTime(2024, 3, 2), dataFile.Root.GetAttribute("END").GetTimeValue());
            Assert.Equal(60d, dataFile.Root.GetAttributeValue("DT", 0d));
            // CONTINUOUS 0 reads as false and overrides the default of true.
            Assert.False(dataFile.Root.GetAttributeValue("CONTINUOUS", true));
            // The field subsection inside the salinity property is reached by its tag word,
            // without the angle brackets or the begin marker.
            Assert.Equal(1, dataFile.Root.GetSectionUsingNameValueAttribute("salinity").GetSection("field").GetAttributeValue("TYPE", 0));

            dataFile.Root.WriteAttribute("START", start);
            dataFile.Root.WriteAttribute("DT", 30d);
            dataFile.Root.WriteAttribute("OUTPUT_TIME", new[] { 0d, 1800.5 });
            dataFile.Root.WriteAttribute("CONTINUOUS", true);
            // NEW_KEYWORD is not in the file, so writing it adds a line at the end.
            dataFile.Root.WriteAttribute("NEW_KEYWORD", 1, 2);
            dataFile.Root.GetSectionUsingNameValueAttribute("temperature").WriteAttribute("DEFAULTVALUE", 12.25);
            dataFile.Root.GetSection("rugosity").WriteAttribute("WAVES_FUNCTION", true);
            dataFile.Save();

            // Only changed keywords are rewritten, and they keep their padded alignment. Numbers
            // lose their trailing dot, so "60." becomes "30", true becomes 1, and the new keyword
            // comes last with single spaces around the colon.
            var expected = original.ToArray();
            expected[1] = "START                     : 2024 3 5 6 30 15.25";
            expected[3] = "DT                        : 30";
            expected[5] = "OUTPUT_TIME               : 0 1800.5";
            expected[6] = "CONTINUOUS                : 1";
            expected[19] = "DEFAULTVALUE              : 12.25";
            expected[22] = "WAVES_FUNCTION            : 1";
            expected = expected.Append("NEW_KEYWORD : 1 2").ToArray();
            // The comparison runs line by line, so comments, KEYWORD_ALONE, the empty line and
            // every section tag must survive unchanged.
            Assert.Equal(expected, File.ReadAllLines(fileName, System.Text.Encoding.Latin1));

            var reread = new MohidDataFile(fileName).Root;
            // START reads back with its milliseconds intact.
            Assert.Equal(start, reread.GetAttributeValue("START", DateTime.MinValue));
            Assert.Equal(30d, reread.GetAttribute("DT").GetDoubleValue());
            Assert.Equal(@"C:\data\Level1.hdf5", reread.GetAttribute("FILENAME").StringValue);
            // A multi-value attribute reads back as its raw text.
            Assert.Equal("0 1800.5", reread.GetAttributeValue("OUTPUT_TIME", string.Empty));
            Assert.True(reread.GetAttribute("CONTINUOUS").GetBooleanValue());
            Assert.Equal("1 2", reread.GetAttribute("NEW_KEYWORD").StringValue);
            Assert.Equal(12.25, reread.GetSectionUsingNameValueAttribute("temperature").GetAttributeValue("DEFAULTVALUE", 0d));
            Assert.Equal(36d, reread.GetSectionUsingNameValueAttribute("salinity").GetAttributeValue("DEFAULTVALUE", 0d));
            Assert.True(reread.GetSection("rugosity").GetAttributeValue("WAVES_FUNCTION", false));
        }

        [Fact]
        public void PropertySectionCreatedByNameIsFoundByThatNameAfterwards()
        {
            // The second argument lets the file be missing.
            var dataFile = new MohidDataFile(Path.Combine(folder, "WaterProperties_1.dat"), true);

            var created = dataFile.Root.GetOrCreateSectionUsingNameValueAttribute("salinity");

            // Asking for the same name again returns the same section rather than adding a second,
            // so only one section exists.
            Assert.Same(created, dataFile.Root.GetOrCreateSectionUsingNameValueAttribute("salinity"));
            Assert.Same(created, dataFile.Root.GetSectionUsingNameValueAttribute("salinity"));
            Assert.Single(dataFile.Root.Sections);
        }

        [Fact]
        public void SubdomainThatFailsToLoadIsNotListedUnderItsParent()
        {
            var project = new MohidProject(TestHost.SampleProject, MohidModelType.Eulerian);

            // Creating a subdomain from a folder that does not exist should throw. The failed
            // subdomain must then stay out of the domain list.
            Assert.Throws<NotSupportedException>(() => project.RootDomain.CreateSubDomain("Missing"));

            Assert.Equal(["Level1", "Level2"], project.AllDomains.Select(d => d.DomainName));
        }

        [Fact]
        public void MissingFileStartsEmptyWhenAllowed()
        {
            var fileName = Path.Combine(folder, "TimeSeriesLocation.dat");

            // Without the allow flag, a missing file throws.
            Assert.Throws<FileNotFoundException>(() => new MohidDataFile(fileName));

            var dataFile = new MohidDataFile(fileName, true);
            dataFile.Root.WriteAttribute("IGNORE_ON", true);
            dataFile.Root.CreateSection("TimeSerie", "<BeginTimeSerie>", "<EndTimeSerie>").WriteAttribute("NAME", "Point 1");
            dataFile.Save();

            // New content is written with single spaces around the colon and true as 1, and the
            // section is framed by the given tags.
            Assert.Equal(new[] { "IGNORE_ON : 1", "<BeginTimeSerie>", "NAME : Point 1", "<EndTimeSerie>" }, File.ReadAllLines(fileName));
            // After reloading, the section is found under the word between its begin marker and
            // closing bracket, just as with field and rugosity.
            Assert.Equal("Point 1", new MohidDataFile(fileName).Root.GetSection("TimeSerie").GetAttribute("NAME").StringValue);
        }

        [Fact]
        public void ConverterRoundTripsTimeWithMilliseconds()
        {
            var time = new DateTime(2024, 12, 31, 23, 59, 7, 123);

            var text = MohidConverter.ToMohidTime(time);

            // Milliseconds become the fraction of the seconds, and the whole seconds are not
            // padded.
            Assert.Equal("2024 12 31 23 59 7.123", text);
            Assert.Equal(time, MohidConverter.FromMohidTime(text));
        }

        [Fact]
        public void DuplicatedKeywordMakesGetAttributeThrow()
        {
            var fileName = Path.Combine(folder, "Hydrodynamic_1.dat");
            // The comment line between the two entries does not separate them, and lowercase dt
            // counts as the same keyword as DT.
            File.WriteAllLines(fileName, new[] { "DT : 60.", "! comment", "dt : 30." });

            var dataFile = new MohidDataFile(fileName);

            Assert.Throws<InvalidOperationException>(() => dataFile.Root.GetAttribute("DT"));
        }
    }
}

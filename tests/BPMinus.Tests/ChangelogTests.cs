/*
 * Checks that a changelog which passes the schema embedded in the assembly is read into a
 * Changelog whose version attributes, release flags and per-kind entry lists match the XML. It
 * also checks that dropping the CurrentTestVersion attribute makes schema validation report
 * errors. Validate runs a document through a schema-validating reader and returns the collected
 * messages. The reading test parses only after Validate has returned none.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using Xunit;

namespace BPMinus.Tests
{
    public class ChangelogTests
    {
        /// <summary>
        /// Two releases in document order: a test release with two features and one fix, then a
        /// stable release with one change. CurrentVersion names the stable release and
        /// CurrentTestVersion names the test release.
        /// </summary>
        private const string ChangelogXml =
@"<?xml version=""1.0"" encoding=""utf-8""?>
<BPMinus>
  <Changelog CurrentVersion=""1.2.0.0"" CurrentTestVersion=""1.3.0.1"">
    <Release Version=""1.3.0.1"" ReleaseDate=""2012-05-06T12:00:00Z"" IsTestVersion=""true"">
      <NewFeature>Loop saving</NewFeature>
      <NewFeature>AAC output</NewFeature>
      <Fix>Crash on empty playlist</Fix>
    </Release>
    <Release Version=""1.2.0.0"" ReleaseDate=""2012-01-02T08:30:00Z"" IsTestVersion=""false"">
      <Change>Faster waveform</Change>
    </Release>
  </Changelog>
</BPMinus>";

        /// <summary>
        /// Validates as UpdateManager does, against the schema embedded in this assembly.
        /// </summary>
        private static List<string> Validate(string xml)
        {
            // A handler is attached below, so the reader passes schema errors to it instead of
            // throwing. The list therefore gathers every message rather than stopping at the first
            // one.
            List<string> errors = new List<string>();
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.Schemas.Add(Utilities.LoadSchemaFromResource("BPMinus.Updates.ChangelogSchema.xsd"));
            readerSettings.ValidationType = ValidationType.Schema;
            // Warnings are reported as well, so a schema warning alone also makes the returned
            // list non-empty.
            readerSettings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
            readerSettings.ValidationEventHandler += (s, e) => errors.Add(e.Message);

            using (XmlReader reader = XmlReader.Create(new StringReader(xml), readerSettings))
            {
                // The body is empty because reading every node to the end is what drives
                // validation.
                while (reader.Read())
                {
                }
            }

            return errors;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AcceptedChangelogReadsIntoVersionsAndReleases(bool withoutWhitespace)
        {
            // The second case collapses whitespace between tags (">\s+<" becomes "><"), so the
            // reader must not depend on whitespace nodes between elements.
            string xml = withoutWhitespace ? Regex.Replace(ChangelogXml, @">\s+<", "><") : ChangelogXml;
            Assert.Empty(Validate(xml));

            Changelog changelog;
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                Assert.True(reader.ReadToFollowing("Changelog"));
                // ReadSubtree limits the reader to the Changelog element, so ReadXMLElement sees
                // nothing outside it.
                changelog = Changelog.ReadXMLElement(reader.ReadSubtree());
            }

            Assert.Equal("1.2.0.0", changelog.CurrentVersion);
            Assert.Equal("1.3.0.1", changelog.CurrentTestVersion);
            Assert.Equal(2, changelog.Releases.Count);

            Release test = changelog.Releases[0];
            Assert.Equal("1.3.0.1", test.Version);
            // The date is compared after ToUniversalTime because the parsed value may be held as
            // local time.
            Assert.Equal(new DateTime(2012, 5, 6, 12, 0, 0, DateTimeKind.Utc), test.ReleaseDate.ToUniversalTime());
            Assert.True(test.IsTestVersion);
            Assert.Equal(new[] { "Loop saving", "AAC output" }, test.Features);
            Assert.Empty(test.Changes);
            Assert.Equal(new[] { "Crash on empty playlist" }, test.Fixes);

            Release stable = changelog.Releases[1];
            Assert.Equal("1.2.0.0", stable.Version);
            Assert.False(stable.IsTestVersion);
            Assert.Empty(stable.Features);
            Assert.Equal(new[] { "Faster waveform" }, stable.Changes);
            Assert.Empty(stable.Fixes);
        }

        [Fact]
        public void ChangelogWithoutCurrentTestVersionIsRefused()
        {
            // Removing the attribute must make Validate return messages, so the schema has to
            // require it.
            string xml = ChangelogXml.Replace(@" CurrentTestVersion=""1.3.0.1""", "");

            Assert.NotEmpty(Validate(xml));
        }
    }
}

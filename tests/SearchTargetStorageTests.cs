/*
 * Checks that search targets survive storage: XML round trips through a file or a string, CSV
 * import, and registry-backed sticky targets and templates. XML tests write with
 * SearchTargetXmlHelper and read back with a new helper, checking BadXml and the rebuilt targets.
 * Unlicensed canned and bracketed targets are dropped on reading, and malformed input must set
 * BadXml instead of throwing. CSV tests feed text through SearchTargetCsvHelper with a notifier
 * that records messages instead of showing them. Registry tests snapshot every value they touch in
 * the constructor and write the snapshot back in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using OCL_Logging;
using OCL_Persist;
using OCL_Trapeze;
using RapidRedact.SearchTargets;
using Xunit;

namespace RapidRedact.Tests
{
    public class SearchTargetXmlTests : IDisposable
    {
        /// <summary>
        /// A fresh folder name per test instance keeps parallel or repeated runs apart. The folder
        /// is created only by the code under test.
        /// </summary>
        private readonly string tempFolder = Path.Combine(Path.GetTempPath(), "rr-targets-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Some tests never write a file, so the folder may not exist when Dispose runs.
            if (Directory.Exists(tempFolder))
                Directory.Delete(tempFolder, true);
        }

        [Fact]
        public void TargetsWrittenToAFileReadBackTheSame()
        {
            var codes = new List<ExemptionCode> { new ExemptionCode("s.22", "Personal") };
            // The ampersand has to be escaped in XML, so reading "Acme & Co" back intact checks
            // the escaping. The final false is ShowLine, asserted on read-back below.
            var plain = new PlainTextSearchTarget(Guid.NewGuid(), "Acme & Co", true, true, codes, false);
            // This six-argument form passes case sensitivity explicitly as false, and the last
            // argument sets ShowLine to true.
            var regex = new CustomRegexSearchTarget(Guid.NewGuid(), "Refs", @"Ref-\d{4}", false, null, true);
            // Neither the temp folder nor "sub" exists yet, so this test only passes if
            // WriteToFile creates the missing directories.
            string path = Path.Combine(tempFolder, "sub", "targets.xml");

            new SearchTargetXmlHelper(new List<SearchTarget> { plain, regex }).WriteToFile(path);
            var read = new SearchTargetXmlHelper(new StreamReader(path));

            Assert.False(read.BadXml);
            Assert.Equal(2, read.SearchTargets.Count);
            var plainRead = Assert.IsType<PlainTextSearchTarget>(read.SearchTargets[0]);
            Assert.Equal(plain.Id, plainRead.Id);
            Assert.Equal("Acme & Co", plainRead.PlainTextTarget);
            Assert.True(plainRead.IsCaseSensitive);
            Assert.True(plainRead.MatchWholeWord);
            Assert.False(plainRead.ShowLine);
            var code = Assert.Single(plainRead.ExemptionCodes);
            // The code and its description are compared as one tuple, so both must be stored and
            // read back.
            Assert.Equal(("s.22", "Personal"), (code.Code, code.Description));
            var regexRead = Assert.IsType<CustomRegexSearchTarget>(read.SearchTargets[1]);
            Assert.Equal((regex.Id, "Refs", @"Ref-\d{4}", false), (regexRead.Id, regexRead.Name, regexRead.RegularExpression, regexRead.IsCaseSensitive));
            Assert.Empty(regexRead.ExemptionCodes);
            // A lowercase input still matches the restored regex, which shows the case-insensitive
            // flag survived the round trip and not just the pattern text.
            Assert.Single(regexRead.Search("ref-2024"));
        }

        [Fact]
        public void WithoutLicenceCannedAndBracketedTargetsAreDroppedWithTheirCodes()
        {
            var codes = new List<ExemptionCode> { new ExemptionCode("s.47", "Business") };
            var saved = new List<SearchTarget>
            {
                new CreditCardNumSearchTarget(Guid.NewGuid(), codes, true),
                new BracketedTextSearchTarget(Guid.NewGuid(), Settings.BracketTypes.Curly, codes, true),
                new PlainTextSearchTarget(Guid.NewGuid(), "kept", false, false, null, true),
            };
            // Writing does not consult the licence: both unlicensed targets are still present in
            // the XML. The curly bracket type is written as its literal "{}" pair.
            string xml = new SearchTargetXmlHelper(saved).GetXml();
            Assert.Contains("<CannedSearchTarget", xml);
            Assert.Contains("BracketType=\"{}\"", xml);

            // Passing a string instead of a reader parses the XML text directly.
            var read = new SearchTargetXmlHelper(xml);

            Assert.False(Feature.CannedSearchTargets.Licensed);
            Assert.False(read.BadXml);
            var kept = Assert.IsType<PlainTextSearchTarget>(Assert.Single(read.SearchTargets));
            Assert.Equal("kept", kept.PlainTextTarget);
            Assert.Empty(kept.ExemptionCodes);   // codes of the dropped targets must not pass to the next one
        }

        [Fact]
        public void LegacyPhraseAndExpressionTagsAreRead()
        {
            // The old RemovePhrase and Expression tags have no counterparts among the newer
            // element names used elsewhere here.
            var read = new SearchTargetXmlHelper(
                "<RedactionTargets><RemovePhrase Phrase=\"Acme\" DisplayColor=\"FF\" />" +
                "<Expression Name=\"Refs\" Expression=\"ref-\\d+\" /></RedactionTargets>");

            Assert.False(read.BadXml);
            var phrase = Assert.IsType<PlainTextSearchTarget>(read.SearchTargets[0]);
            Assert.Equal("Acme", phrase.PlainTextTarget);
            // The legacy DisplayColor value is read as hexadecimal, so "FF" becomes 255.
            Assert.Equal(0xFF, (int)phrase.DisplayColour);
            var expression = Assert.IsType<CustomRegexSearchTarget>(read.SearchTargets[1]);
            // A legacy Expression carries no case flag, and it is read as case-insensitive, so
            // "REF-12" matches "ref-\d+".
            Assert.False(expression.IsCaseSensitive);
            Assert.Single(expression.Search("REF-12"));
        }

        [Theory]
        [InlineData("<RedactionTargets><Bogus /></RedactionTargets>")]                                  // unknown element
        [InlineData("<PlainTextTarget TargetText=\"x\" />")]                                             // target outside the list
        [InlineData("<RedactionTargets><CannedSearchTarget Name=\"No Such Numbers\" /></RedactionTargets>")] // unknown canned name
        [InlineData("<RedactionTargets><BracketedTextTarget BracketType=\"??\" /></RedactionTargets>")]    // unknown bracket type
        [InlineData("<RedactionTargets><CustomRegExTarget Name=\"n\" /></RedactionTargets>")]             // regex target without RegEx
        public void MalformedTargetXmlIsFlaggedBad(string xml)
        {
            // Every case must be reported through BadXml rather than by an exception escaping the
            // constructor.
            Assert.True(new SearchTargetXmlHelper(xml).BadXml);
        }
    }

    public class SearchTargetCsvTests
    {
        /// <summary>
        /// Overriding ShowMessage captures each notification's text, so the tests can count
        /// messages and read the last one without any user interface.
        /// </summary>
        private class RecordingNotifier : Notifier
        {
            public readonly List<string> Messages = new List<string>();

            protected override void ShowMessage(string title, string text, LogLevels level, string errorId)
            {
                Messages.Add(text);
            }
        }

        [Fact]
        public void CsvLinesBecomePlainAndRegexTargetsWithFlagsAndCodes()
        {
            var notifier = new RecordingNotifier();
            // The first line uses commas with no flags field. The second uses semicolons with
            // quoted fields, so the comma in "Acme, Inc" stays in the text. The third has flags
            // 12. A missing flags field gives a case-insensitive, part-word plain target with
            // ShowLine on. Flags 3 make it case-sensitive and whole-word. Flags 12 give a regex
            // target that is not case-sensitive and has ShowLine off.
            var csv = new SearchTargetCsvHelper(new StringReader(
                "secret,X1\n\"Acme, Inc\";\"X2\";3\nRef-\\d{4},X3,12\n"), notifier);

            Assert.False(csv.BadCsv);
            Assert.Empty(notifier.Messages);
            Assert.Equal(3, csv.SearchTargets.Count);

            var plain = Assert.IsType<PlainTextSearchTarget>(csv.SearchTargets[0]);
            Assert.Equal(("secret", false, false, true, "X1"),
                (plain.PlainTextTarget, plain.IsCaseSensitive, plain.MatchWholeWord, plain.ShowLine, plain.ExemptionCodes.Single().Code));

            var quoted = Assert.IsType<PlainTextSearchTarget>(csv.SearchTargets[1]);
            Assert.Equal(("Acme, Inc", true, true, "X2"),
                (quoted.PlainTextTarget, quoted.IsCaseSensitive, quoted.MatchWholeWord, quoted.ExemptionCodes.Single().Code));

            var regex = Assert.IsType<CustomRegexSearchTarget>(csv.SearchTargets[2]);
            Assert.Equal((false, false, "X3"), (regex.IsCaseSensitive, regex.ShowLine, regex.ExemptionCodes.Single().Code));
            Assert.Single(regex.Search("ref-2024"));
        }

        [Fact]
        public void CsvQuotedTargetMayHoldDoubledQuotes()
        {
            // Inside a quoted field a doubled quote stands for one quote character, and the outer
            // quotes are removed.
            var csv = new SearchTargetCsvHelper(new StringReader("\"He said \"\"hi\"\"\",X1\n"), new RecordingNotifier());

            Assert.Equal("He said \"hi\"", ((PlainTextSearchTarget)Assert.Single(csv.SearchTargets)).PlainTextTarget);
        }

        [Fact]
        public void CsvReadingGivesUpAfterThreeBadLines()
        {
            var notifier = new RecordingNotifier();
            // After "first,X" come three faulty lines: no separator, an empty target, and an empty
            // code. Reading stops there, so "after,X" never becomes a target even though it is
            // well formed.
            var csv = new SearchTargetCsvHelper(new StringReader(
                "first,X\nno separator here\n,X\nnocipher,\nafter,X\n"), notifier);

            Assert.True(csv.BadCsv);
            Assert.Equal("first", ((PlainTextSearchTarget)Assert.Single(csv.SearchTargets)).PlainTextTarget);
            // Four messages in all, the last of them about giving up, and BadCsv is set.
            Assert.Equal(4, notifier.Messages.Count);
            Assert.Contains("too many errors", notifier.Messages.Last());
        }
    }

    /// <summary>Sticky targets and template live in the registry; every value touched is put back afterwards.</summary>
    public class StickySearchTargetTests : IDisposable
    {
        /// <summary>
        /// The bracketed-text settings kept under this key are saved and restored with the sticky
        /// values.
        /// </summary>
        private const string SettingsKey = @"Software\Lorrovik Systems\RapidRedact\Settings";
        /// <summary>
        /// One entry per touched value. A null Value records that the value did not exist, so
        /// Dispose deletes it instead of writing it back.
        /// </summary>
        private readonly List<(string Key, string Name, object Value, RegistryValueKind Kind)> saved =
            new List<(string, string, object, RegistryValueKind)>();

        public StickySearchTargetTests()
        {
            // Snapshots are taken before any test writes, so Dispose can return the registry to
            // its state before the test.
            Save(StickySearchTargetList.RegistryKeyPath, "Default search targets");
            Save(StickyValue.RegistryKeyPath, "Current template");
            Save(StickyValue.RegistryKeyPath, "Redaction template");
            Save(SettingsKey, "RedactBracketedText");
            Save(SettingsKey, "RedactionBracketsType");
        }

        private void Save(string key, string name)
        {
            // Key paths are turned into backslash form before being opened under HKCU.
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(key.Replace('/', '\\')))
            {
                object value = k?.GetValue(name);
                // GetValueKind fails for a missing value, so an absent value is recorded with the
                // kind Unknown and never asked for its kind.
                saved.Add((key, name, value, value == null ? RegistryValueKind.Unknown : k.GetValueKind(name)));
            }
        }

        public void Dispose()
        {
            // Restoring with the recorded kind keeps, for example, a DWORD value a DWORD rather
            // than turning it into a string.
            foreach (var s in saved)
            {
                if (s.Value == null)
                    RegistryHelper.DeleteValue(s.Name, s.Key);
                else
                    using (RegistryKey k = Registry.CurrentUser.CreateSubKey(s.Key.Replace('/', '\\')))
                        k.SetValue(s.Name, s.Value, s.Kind);
            }
        }

        [Fact]
        public void StickyTargetsAreKeptInTheRegistry()
        {
            var plain = new PlainTextSearchTarget(Guid.NewGuid(), "Acme", false, true, null, true);
            var regex = new CustomRegexSearchTarget(Guid.NewGuid(), "Refs", @"Ref-\d{4}", null, true);

            SearchTargetsHelper.SetStickySearchTargets(new List<SearchTarget> { plain, regex });
            // The list is read straight from the registry value. GetStickySearchTargets would
            // return nothing here without a licence, as the next test shows.
            var stored = new StickySearchTargetList("Default search targets").Value;

            Assert.Equal(new[] { plain.Id, regex.Id }, stored.Select(t => t.Id));
            Assert.Equal("Acme", ((PlainTextSearchTarget)stored[0]).PlainTextTarget);
            // RegularExpression is read through the base type, so every stored target exposes a
            // regex.
            Assert.Equal(@"Ref-\d{4}", stored[1].RegularExpression);
        }

        [Fact]
        public void StickyTargetsAndTemplateAreWithheldWithoutLicence()
        {
            SearchTargetsHelper.SetStickySearchTargets(new List<SearchTarget>
            {
                new PlainTextSearchTarget(Guid.NewGuid(), "Acme", false, true, null, true)
            });
            SearchTargetsHelper.SetStickyTemplate(new Template(Guid.NewGuid(), "Invoices", "/tmp/invoice.tif"));

            // The values were written, but both getters hold them back because the features are
            // unlicensed.
            Assert.Empty(SearchTargetsHelper.GetStickySearchTargets());
            Assert.Null(SearchTargetsHelper.GetStickyTemplate());
        }

        [Fact]
        public void StickyCustomColoursMayBeEmpty()
        {
            using (var registry = new RegistryRestorer())
            {
                registry.Remember(StickyCustomColours.RegistryKeyPath, "Test swatch");
                var colours = new StickyCustomColours("Test swatch") { Value = new[] { 0xff0000 } };

                // Replacing a non-empty swatch with an empty array must store and read back as
                // empty, not leave the earlier colour in place.
                colours.Value = new int[0];

                Assert.Empty(colours.Value);
            }
        }

        [Fact]
        public void StickyTemplateIsKeptInTheRegistryAsXml()
        {
            var template = new Template(Guid.NewGuid(), "Invoices", "/tmp/invoice.tif");
            // A value under the old name is planted first, so the test can show that setting the
            // template removes it.
            RegistryHelper.SetString("Old", "Redaction template", StickyValue.RegistryKeyPath);

            SearchTargetsHelper.SetStickyTemplate(template);

            // The template is stored as XML under "Current template" and parsed back with
            // TemplateHelper.
            string xml = RegistryHelper.GetString("Current template", StickyValue.RegistryKeyPath, null);
            Template read = TemplateHelper.GetTemplate(xml);
            Assert.Equal((template.Id, "Invoices", "/tmp/invoice.tif"), (read.Id, read.Name, read.ExemplarPath));
            Assert.Null(RegistryHelper.GetString("Redaction template", StickyValue.RegistryKeyPath, null));

            SearchTargetsHelper.SetStickyTemplate(null);
            // Clearing the template writes an empty string rather than deleting the value, because
            // the null default passed to GetString is not what comes back.
            Assert.Equal("", RegistryHelper.GetString("Current template", StickyValue.RegistryKeyPath, null));
        }
    }
}

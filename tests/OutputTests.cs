/*
 * Checks how output items build file names and choose folders from the settings key, and how each
 * destination's folder and open-file default are kept in the sticky key. It also checks how
 * destination lists are saved to and read from a registry key, how finalize settings and
 * redacted-output definitions turn quality choices into resolution, colour and compression, and
 * how the output definitions file is saved and loaded. Each instance has a temp folder and a
 * GUID-named test key, and the key is handed to a RegistryRestorer in the constructor. Internal
 * helpers and the non-public Load method are reached by reflection. The collection attribute keeps
 * these tests from running alongside others that change the same product keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using OCL_Trapeze;
using RapidRedactShared;
using Xunit;

namespace RapidRedact.Tests
{
    /// <summary>Job 7: names and folders of the output files, destination lists in the registry, output definitions.</summary>
    [Collection("Product registry")]
    public class OutputTests : IDisposable
    {
        /// <summary>
        /// Every registry change in these tests goes through this object, and Dispose disposes it
        /// before the temp folder is deleted.
        /// </summary>
        private readonly RegistryRestorer registry = new RegistryRestorer();
        private readonly string temp = Path.Combine(Path.GetTempPath(), "RR-OutputTests-" + Guid.NewGuid().ToString("N"));
        private readonly string testKey = @"Software\RapidRedact-OutputTests-" + Guid.NewGuid().ToString("N");

        public OutputTests()
        {
            Directory.CreateDirectory(temp);
            // The GUID-named test key is handed to the restorer along with the values the tests
            // set.
            registry.RememberKey(testKey);
        }

        public void Dispose()
        {
            registry.Dispose();
            Directory.Delete(temp, true);
        }

        /// <summary>
        /// Creates a named subfolder of the temp folder and returns its path. CreateDirectory does
        /// nothing if the folder already exists.
        /// </summary>
        private string Folder(string name)
        {
            string path = Path.Combine(temp, name);
            Directory.CreateDirectory(path);
            return path;
        }

        [Fact]
        public void OutputFilesAreNamedAndPlacedInTheirOwnDefaultFolders()
        {
            // Each output kind reads its own default-folder setting, so the three files end up in
            // three folders.
            registry.Set(RegistryRestorer.SettingsKey, "DefaultFoldersRedactedOutputFolderPath", Folder("R"));
            registry.Set(RegistryRestorer.SettingsKey, "DefaultFoldersAuditCopyFolderPath", Folder("A"));
            registry.Set(RegistryRestorer.SettingsKey, "DefaultFoldersWorkingCopyFolderPath", Folder("W"));
            // With custom prefixes off, the fixed prefixes are "R - ", "A - " and "W - ", as the
            // asserts below show.
            registry.Set(RegistryRestorer.SettingsKey, "UseCustomFileNamePrefixes", 0);
            registry.Set(RegistryRestorer.SettingsKey, "DefaultTiffFileExtension", ".tif");
            // OpenFile starts true so the test can see ToDefaultFolder clear it.
            var redacted = new RedactedFile(new DestinationType(DestinationMedia.File, DocumentFormats.Pdf)) { OpenFile = true };
            var audit = new AuditCopy(new DestinationType(DestinationMedia.Email, DocumentFormats.Tiff)) { OpenFile = true };
            var working = new WorkingFile();

            // The path is the output's default folder plus prefix, base name and extension.
            // "Report" as redacted PDF gives R\R - Report.pdf. The audit copy's TIFF takes .tif
            // from DefaultTiffFileExtension, and the working file is always .rxf.
            redacted.ToDefaultFolder("Report");
            audit.ToDefaultFolder("Report");
            working.ToDefaultFolder("Report");

            Assert.Equal(Path.Combine(temp, "R", "R - Report.pdf"), redacted.Path);
            Assert.Equal(Path.Combine(temp, "A", "A - Report.tif"), audit.Path);
            Assert.Equal(Path.Combine(temp, "W", "W - Report.rxf"), working.Path);
            // Placing an item in its default folder turns off OpenFile.
            Assert.False(redacted.OpenFile || audit.OpenFile);
            // Only paths are set; no output file is written.
            Assert.False(File.Exists(redacted.Path) || File.Exists(audit.Path) || File.Exists(working.Path));
        }

        [Fact]
        public void CustomPrefixesAndTiffExtensionComeFromEachOutputsOwnSetting()
        {
            // With custom prefixes on, each output kind reads its own prefix value.
            registry.Set(RegistryRestorer.SettingsKey, "UseCustomFileNamePrefixes", 1);
            registry.Set(RegistryRestorer.SettingsKey, "CustomRedactedFileNamePrefix", "Red_");
            registry.Set(RegistryRestorer.SettingsKey, "CustomAuditFileNamePrefix", "Aud_");
            registry.Set(RegistryRestorer.SettingsKey, "CustomWorkingFileNamePrefix", "Work_");
            registry.Set(RegistryRestorer.SettingsKey, "DefaultTiffFileExtension", ".tiff");
            var tiff = new DestinationType(DestinationMedia.File, DocumentFormats.Tiff);

            // TIFF outputs take .tiff from the setting, while the working file stays .rxf.
            Assert.Equal("Red_x.tiff", new RedactedFile(tiff).MakeFileName("x"));
            Assert.Equal("Aud_x.tiff", new AuditCopy(tiff).MakeFileName("x"));
            Assert.Equal("Work_x.rxf", new WorkingFile().MakeFileName("x"));
            // A format passed to MakeFileName overrides the destination's TIFF format.
            Assert.Equal("Red_x.pdf", new RedactedFile(tiff).MakeFileName("x", DocumentFormats.Pdf));
        }

        [Fact]
        public void EachDestinationRemembersItsOwnFolderAndFallsBackToTheOneBefore()
        {
            // Each sticky value the test may change is handed to the restorer first.
            foreach (string name in new[] { "Redacted output", "Redacted output file 2",
                "Save beside original Redacted output flag 1", "Save beside original Redacted output flag 2" })
            {
                registry.Remember(RegistryRestorer.StickyKey, name);
            }
            string first = Folder("first"), second = Folder("second"), original = Folder("original");
            var pdf = new DestinationType(DestinationMedia.File, DocumentFormats.Pdf);
            var item1 = new RedactedFile(pdf);
            // Index 1 marks the second destination, whose folder is stored under "Redacted output
            // file 2", as the last assert shows.
            var item2 = new RedactedFile(pdf) { Index = 1 };
            item1.SaveBesideOriginal = false;
            item2.SaveBesideOriginal = false;
            item1.SetDefaultFolder(first);
            // Empties the second item's stored folder, so its lookup below must fall back.
            registry.Set(RegistryRestorer.StickyKey, "Redacted output file 2", "");

            // With the second item's value empty and SaveBesideOriginal off, it falls back to the
            // first item's folder and ignores the original folder offered.
            Assert.Equal(Path.Combine(first, "R - d.pdf"), item2.GetDefaultFilePath("d", original));

            // Stores the second item's own folder, which the last assert reads back from the
            // registry.
            item2.SetDefaultFolder(second);
            item2.SaveBesideOriginal = true;

            // With SaveBesideOriginal on, an original folder wins. With a null original, the
            // stored folder is used.
            Assert.Equal(Path.Combine(original, "R - d.pdf"), item2.GetDefaultFilePath("d", original));
            Assert.Equal(Path.Combine(second, "R - d.pdf"), item2.GetDefaultFilePath("d", null));
            // The second item's settings leave the first item's folder untouched.
            Assert.Equal(Path.Combine(first, "R - d.pdf"), item1.GetDefaultFilePath("d", original));
            Assert.Equal(second, RegistryRestorer.Get(RegistryRestorer.StickyKey, "Redacted output file 2"));
        }

        [Fact]
        public void OpenFileDefaultStartsFromTheOldSettingWhichIsThenRemoved()
        {
            // The new-style values are handed to the restorer and then deleted, so the defaults
            // must come from the old settings values.
            registry.Remember(RegistryRestorer.StickyKey, "Open Audit copy file 1");
            registry.Remember(RegistryRestorer.StickyKey, "Open Redacted output file 1");
            // CreateSubKey opens the key or creates it. DeleteValue with false does not throw when
            // a value is absent.
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegistryRestorer.StickyKey))
            {
                key.DeleteValue("Open Audit copy file 1", false);
                key.DeleteValue("Open Redacted output file 1", false);
            }
            registry.Set(RegistryRestorer.SettingsKey, "OpenAuditCopy", 1);
            registry.Set(RegistryRestorer.SettingsKey, "OpenRedactedOutput", 0);
            var audit = new AuditCopy(new DestinationType(DestinationMedia.File, DocumentFormats.Pdf));
            var redacted = new RedactedFile(new DestinationType(DestinationMedia.File, DocumentFormats.Pdf));

            // With no new-style values, the defaults come from OpenAuditCopy=1 and
            // OpenRedactedOutput=0.
            Assert.True(audit.GetDefaultOpenFile());
            Assert.False(redacted.GetDefaultOpenFile());

            // Setting a new default also deletes the old settings value, as the Null asserts below
            // check.
            audit.SetOpenFileDefault(false);
            redacted.SetOpenFileDefault(true);

            Assert.False(audit.GetDefaultOpenFile());
            Assert.True(redacted.GetDefaultOpenFile());
            Assert.Null(RegistryRestorer.Get(RegistryRestorer.SettingsKey, "OpenAuditCopy"));
            Assert.Null(RegistryRestorer.Get(RegistryRestorer.SettingsKey, "OpenRedactedOutput"));
        }

        [Fact]
        public void DestinationTypeListsRoundTripThroughTheRegistry()
        {
            // The helper type is found by its full name in the assembly that defines
            // DestinationType. GetTypes is chosen by its parameters: subkey name, parent key path
            // and defaults list.
            Type helper = typeof(DestinationType).Assembly.GetType("RapidRedactShared.DestinationTypeRegistryHelper");
            MethodInfo getTypes = helper.GetMethod("GetTypes", new[] { typeof(string), typeof(string), typeof(List<DestinationType>) });
            MethodInfo setTypes = helper.GetMethod("SetTypes");
            var defaults = DestinationType.MakeListOfOne(DestinationMedia.File, DocumentFormats.Pdf);
            Func<List<DestinationType>> read = () => (List<DestinationType>)getTypes.Invoke(null, new object[] { "Dests", testKey, defaults });

            // With nothing stored, the defaults list itself is returned, not a copy.
            Assert.Same(defaults, read());

            // Stores four destinations under testKey\Dests.
            setTypes.Invoke(null, new object[] { new List<DestinationType> {
                new DestinationType(DestinationMedia.Email, DocumentFormats.Tiff),
                new DestinationType(DestinationMedia.Printer),
                new DestinationType(DestinationMedia.Ecm, DocumentFormats.Pdf),
                new DestinationType(DestinationMedia.Trim, DocumentFormats.Pdf) }, "Dests", testKey });
            // An extra Destination 005 subkey holding only Format=rxf. The read below still yields
            // exactly the four stored types.
            registry.Set(testKey + @"\Dests\Destination 005", "Format", "rxf");

            Assert.Equal(new[] { "By email as TIFF", "To printer", "To ECM as PDF", "To TRIM as PDF" }, read().Select(t => t.Name));

            // Saving one destination replaces the four; none of them is read back.
            setTypes.Invoke(null, new object[] { DestinationType.MakeListOfOne(DestinationMedia.File, DocumentFormats.Tiff), "Dests", testKey });

            Assert.Equal(new[] { "To TIFF file" }, read().Select(t => t.Name));
        }

        [Fact]
        public void OutputDestinationsRoundTripAndReplaceTheOldStyleValues()
        {
            Type helper = typeof(OutputDestination).Assembly.GetType("RapidRedact.OutputDestinationRegistryHelper");
            MethodInfo get = helper.GetMethod("GetDestinations");
            MethodInfo set = helper.GetMethod("SetDestinations");
            // The defaults list is passed to both get and set; the last set stores it back.
            var defaults = OutputDestination.MakeListOfOne(OutputMedium.File, OutputFormat.Tiff);
            Func<string> read = () => string.Join("; ", ((List<OutputDestination>)get.Invoke(null,
                new object[] { "Dests", testKey, defaults, "OldMedium", "OldFormat", "OldMulti" })).Select(d => d.ToString()));

            // Only old-style values exist here; the assert shows they read as a single
            // working-copy file destination.
            registry.Set(testKey, "OldMedium", 0);
            registry.Set(testKey, "OldFormat", 11);
            Assert.Equal("To file (Working copy)", read());

            // With OldMedium changed and OldMulti filled, two destinations are read.
            registry.Set(testKey, "OldMedium", 3);
            registry.Set(testKey, "OldMulti", "0,9;1,8");
            Assert.Equal("To file (PDF); To file (TIFF)", read());   // email output is not licensed, so it reads as a file

            // Saving new-style destinations removes the old single values, and the order they were
            // given in is kept.
            set.Invoke(null, new object[] { new List<OutputDestination> { new OutputDestination(OutputMedium.File, OutputFormat.Rxf),
                new OutputDestination(OutputMedium.File, OutputFormat.Pdf) }, "Dests", testKey, "OldMedium", "OldFormat", "OldMulti" });

            Assert.Null(RegistryRestorer.Get(testKey, "OldMedium"));
            Assert.Null(RegistryRestorer.Get(testKey, "OldFormat"));
            Assert.Equal("To file (Working copy); To file (PDF)", read());

            // Writing the defaults back replaces the two saved destinations with the single TIFF
            // file.
            set.Invoke(null, new object[] { defaults, "Dests", testKey, "OldMedium", "OldFormat", "OldMulti" });

            Assert.Equal("To file (TIFF)", read());
        }

        [Theory]
        [InlineData(ColourType.BW, FinalizeQuality.Low, 200)]
        [InlineData(ColourType.BW, FinalizeQuality.High, 300)]
        [InlineData(ColourType.JPEG_Colour16M, FinalizeQuality.High, 200)]
        [InlineData(ColourType.JPEG_Colour64K, FinalizeQuality.Medium, 175)]
        public void FinalizeResolutionMapsBackToItsQuality(ColourType colour, FinalizeQuality quality, int dpi)
        {
            // The constructor derives Resolution and Dither from the colour type and quality.
            var settings = new FinalizeSettings(colour, quality);

            Assert.Equal(dpi, settings.Resolution);
            // GetQuality maps the resolution back: BW at 300 dpi gives High, and JPEG_Colour64K at
            // 175 gives Medium.
            Assert.Equal(quality, FinalizeSettings.GetQuality(colour, settings.Resolution));
            // Dither is on for every quality except Low.
            Assert.Equal(quality != FinalizeQuality.Low, settings.Dither);
        }

        [Theory]
        [InlineData(RedactedOutputColor.BlackAndWhite, RedactedOutputQuality.High, false, RedactedOutputResolution.Low, null, RedactedOutputCompression.Lossy, 300, ColourType.Selectable, CompressionMethod.Flate)]
        [InlineData(RedactedOutputColor.BlackAndWhite, RedactedOutputQuality.Medium, true, RedactedOutputResolution.Low, null, RedactedOutputCompression.Lossy, 250, ColourType.Selectable, CompressionMethod.Flate)]
        [InlineData(RedactedOutputColor.BlackAndWhite, RedactedOutputQuality.Low, false, RedactedOutputResolution.High, null, RedactedOutputCompression.Lossless, 200, ColourType.Bitonal, CompressionMethod.JpegOwn)]
        [InlineData(RedactedOutputColor.GrayScale, RedactedOutputQuality.Medium, false, RedactedOutputResolution.Low, null, RedactedOutputCompression.Lossy, 150, ColourType.Greyscale, CompressionMethod.Flate)]
        [InlineData(RedactedOutputColor.Color, RedactedOutputQuality.Custom, false, RedactedOutputResolution.Custom, 96, RedactedOutputCompression.Lossless, 96, ColourType.Color, CompressionMethod.Flate)]
        [InlineData(RedactedOutputColor.Color, RedactedOutputQuality.Custom, false, RedactedOutputResolution.Custom, null, RedactedOutputCompression.Lossy, 300, ColourType.Color, CompressionMethod.JpegOwn)]
        public void OutputDefinitionGivesColourResolutionAndCompression(RedactedOutputColor color, RedactedOutputQuality quality, bool dither,
            RedactedOutputResolution resolution, int? dpi, RedactedOutputCompression compression, int expectedDpi, ColourType expectedColour,
            CompressionMethod expectedGreyCompression)
        {
            // For black and white, the quality picks the dpi (High 300, Medium 250, Low 200),
            // whatever the Resolution field says. With Custom resolution, ResolutionDpi is used
            // (96 gives 96), and a null value gives 300.
            var definition = new RedactedOutputDefinition { Color = color, Quality = quality, Dither = dither, Resolution = resolution,
                ResolutionDpi = dpi, Compression = compression };

            Assert.Equal(expectedDpi, definition.GetResolution());
            Assert.Equal(expectedColour, definition.GetColorType());
            // GetCompressions returns a map keyed by colour type, and only the Grey8 entry is
            // checked.
            Assert.Equal(expectedGreyCompression, definition.GetCompressions()[ColourType.Grey8]);
        }

        [Fact]
        public void OutputDefinitionsFileIsSavedLoadedAndReplacedWithDefaultsWhenEmptyOrBroken()
        {
            // A definitions file in the parent of the logs directory. If it did not exist before
            // the test, finally deletes it.
            string shared = Path.Combine(Path.GetDirectoryName(OCL_Logging.Log.CurrentLogsDirectory), "redacted-output-definitions.json");
            bool sharedExisted = File.Exists(shared);
            // The static path and list are kept so finally can restore them for other tests.
            string oldPath = RedactedOutputDefinitions.ConfigFilePath;
            List<RedactedOutputDefinition> oldCurrent = RedactedOutputDefinitions.Current;
            MethodInfo load = typeof(RedactedOutputDefinitions).GetMethod("Load", BindingFlags.NonPublic | BindingFlags.Static);
            try
            {
                // The config subfolder does not exist yet, so Save has to create it.
                RedactedOutputDefinitions.ConfigFilePath = Path.Combine(temp, "config", "defs.json");
                RedactedOutputDefinitions.Current = new List<RedactedOutputDefinition> { new RedactedOutputDefinition {
                    Name = "Mine", Color = RedactedOutputColor.GrayScale, Quality = RedactedOutputQuality.Custom, ResolutionDpi = 96 } };
                RedactedOutputDefinitions.Save();
                // Cleared so that Load must rebuild the list from the file.
                RedactedOutputDefinitions.Current = null;

                load.Invoke(null, null);

                RedactedOutputDefinition mine = Assert.Single(RedactedOutputDefinitions.Current);
                Assert.Equal(("Mine", RedactedOutputColor.GrayScale, 96), (mine.Name, mine.Color, mine.ResolutionDpi));
                // The colour is written to the file as its enum name.
                Assert.Contains("\"GrayScale\"", File.ReadAllText(RedactedOutputDefinitions.ConfigFilePath));

                // An empty array is replaced by five defaults, and the file is rewritten with
                // them.
                File.WriteAllText(RedactedOutputDefinitions.ConfigFilePath, "[]");
                load.Invoke(null, null);

                Assert.Equal(5, RedactedOutputDefinitions.Current.Count);
                Assert.Contains("Black and White", File.ReadAllText(RedactedOutputDefinitions.ConfigFilePath));

                // Malformed JSON also falls back to the defaults, which begin with "Black and
                // White".
                File.WriteAllText(RedactedOutputDefinitions.ConfigFilePath, "{ not json");
                load.Invoke(null, null);

                Assert.Equal("Black and White", RedactedOutputDefinitions.Current[0].Name);
            }
            finally
            {
                // Puts back the static path and list so later tests see the settings they had
                // before.
                RedactedOutputDefinitions.ConfigFilePath = oldPath;
                RedactedOutputDefinitions.Current = oldCurrent;
                if (!sharedExisted)
                {
                    File.Delete(shared);
                }
            }
        }
    }
}

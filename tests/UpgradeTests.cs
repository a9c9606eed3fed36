/*
 * Tests UpgradeHelper against a temporary folder tree, with a fresh GUID-named folder for each
 * test instance. The constructor creates only the old Templates folder, and Dispose deletes the
 * whole tree. The checks cover three things: template migration and how it rewrites exemplar
 * paths, a plain folder move that hits a name clash, and the renaming of registry exemption-code
 * groups. The registry test runs inside a RegistryRestorer so the key can be put back afterwards.
 * The "Product registry" collection keeps these tests from running in parallel with other tests in
 * that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace RapidRedact.Tests
{
    /// <summary>Job 9: an upgrade moves the old templates and renames the old exemption code groups.</summary>
    [Collection("Product registry")]
    public class UpgradeTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every Fact gets its own
        /// folder and tests cannot see each other's files.
        /// </summary>
        private readonly string temp = Path.Combine(Path.GetTempPath(), "RR-UpgradeTests-" + Guid.NewGuid().ToString("N"));
        private readonly string oldDir;
        private readonly string newDir;

        public UpgradeTests()
        {
            // Both trees sit under temp, so the recursive delete in Dispose removes the new folder
            // as well as whatever is left of the old one.
            oldDir = Path.Combine(temp, "Rapid_Redact", "Templates");
            newDir = Path.Combine(temp, "Rapid_Redact_Team", "Templates");
            // Only the old folder is made here, so MigrateTemplates has to create newDir itself;
            // the clash test creates newDir on its own.
            Directory.CreateDirectory(oldDir);
        }

        public void Dispose()
        {
            Directory.Delete(temp, true);
        }

        [Fact]
        public void TemplatesMoveToTheNewFolderAndTheirExemplarsFollow()
        {
            File.WriteAllText(Path.Combine(oldDir, "Invoice.tif"), "exemplar");
            // This exemplar lies outside the old folder and never exists, so migration has no file
            // to move for it.
            var missing = Path.Combine(temp, "elsewhere", "Gone.tif");
            TemplateHelper.Save(new List<Template>
            {
                new Template(Guid.NewGuid(), "Invoice", Path.Combine(oldDir, "Invoice.tif")),
                new Template(Guid.NewGuid(), "Gone", missing)
            }, oldDir);

            UpgradeHelper.MigrateTemplates(oldDir, newDir);

            Assert.False(Directory.Exists(oldDir));
            List<Template> templates = TemplateHelper.GetTemplates(newDir);
            Assert.Equal(new[] { "Invoice", "Gone" }, templates.ConvertAll(t => t.Name));
            // The exemplar that lived in the old folder is expected to follow the move, with its
            // path rewritten to the same name under newDir.
            Assert.Equal(Path.Combine(newDir, "Invoice.tif"), templates[0].ExemplarPath);
            Assert.Equal("exemplar", File.ReadAllText(templates[0].ExemplarPath));
            // The exemplar path outside the old folder is kept unchanged.
            Assert.Equal(missing, templates[1].ExemplarPath);
        }

        [Fact]
        public void AFileThatCannotBeMovedKeepsTheOldFolder()
        {
            File.WriteAllText(Path.Combine(oldDir, "a.txt"), "old a");
            File.WriteAllText(Path.Combine(oldDir, "b.txt"), "old b");
            Directory.CreateDirectory(newDir);
            // The clash: b.txt already exists in the target, so Migrate can move only a.txt.
            File.WriteAllText(Path.Combine(newDir, "b.txt"), "new b");

            UpgradeHelper.Migrate(oldDir, newDir);

            Assert.Equal("old a", File.ReadAllText(Path.Combine(newDir, "a.txt")));
            Assert.Equal("new b", File.ReadAllText(Path.Combine(newDir, "b.txt")));
            // Only the clashing file remains, so the old folder is not deleted.
            Assert.Equal(new[] { Path.Combine(oldDir, "b.txt") }, Directory.GetFiles(oldDir));
        }

        [Fact]
        public void OldExemptionCodeGroupNamesAreRenamedInOrderAndShowValues()
        {
            string key = Settings.TrapezePreferencesRoot + @"\Exemption Codes";
            using (var registry = new RegistryRestorer())
            {
                // RememberKey runs before any Set so the restorer can put the key back as it was
                // when it is disposed.
                registry.RememberKey(key);
                registry.Set(key, "Order 1", "sUK Data Protection Act 1998");
                registry.Set(key, "Show 1", "sUK Data Protection Act 1998=1");
                registry.Set(key, "Order 2", "xWashington State");
                registry.Set(key, "Show 2", "xWashington State=0");
                registry.Set(key, "Order 3", "sWashington State");
                registry.Set(key, "Show 3", "sWashington State=0");

                UpgradeHelper.RenameExemptionCodes();

                // The Order and Show values are both renamed, and Show keeps its "=1" suffix; the
                // x-prefixed Washington entry stays as it was, while the s-prefixed one gains "US
                // - ".
                Assert.Equal("sUK - Data Protection Act 1998", RegistryRestorer.Get(key, "Order 1"));
                Assert.Equal("sUK - Data Protection Act 1998=1", RegistryRestorer.Get(key, "Show 1"));
                Assert.Equal("xWashington State", RegistryRestorer.Get(key, "Order 2"));
                Assert.Equal("xWashington State=0", RegistryRestorer.Get(key, "Show 2"));
                Assert.Equal("sUS - Washington State=0", RegistryRestorer.Get(key, "Show 3"));
            }
        }
    }
}

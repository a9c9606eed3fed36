/*
 * Checks how exemption-code groups are read from and written to INI files and a registry key, and
 * how the exemption-code preference bytes change when their properties are set. Each test instance
 * gets its own temporary folder and its own registry subkey, both named with a fresh GUID, and
 * Dispose deletes both. INI tests write text files and read them back through ExCodeIniHelper.
 * Registry tests call ExCodeRegHelper.SetGroups, then read with GetGroups, GetMaxGroupIndex and
 * GetGroup. Group contents are compared as flat strings built by Describe.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using RapidRedact.ExCodeGroups;
using Xunit;

namespace RapidRedact.Tests
{
    /// <summary>Exemption-code groups in INI files and in the registry, and the exemption-code preference bytes.</summary>
    public class ExCodeGroupTests : IDisposable
    {
        /// <summary>
        /// xUnit builds one instance per test, so the GUID suffix gives each test its own folder
        /// for INI files.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "RRExCodeTests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Subkey of HKEY_CURRENT_USER used by the registry tests; the GUID suffix keeps one test's
        /// stored groups out of another's.
        /// </summary>
        readonly string regPath = @"Software\RapidRedactTests_ExCodes_" + Guid.NewGuid().ToString("N");

        public ExCodeGroupTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // Recursive delete, so every INI file a test wrote goes with the folder.
            Directory.Delete(folder, true);
            // The false argument stops Dispose from throwing in a test that never created this
            // key.
            Registry.CurrentUser.DeleteSubKeyTree(regPath, false);
        }

        /// <summary>Group, leaf and sub-menu contents as text, e.g. "s22:Personal|Cabinet[s34:Cabinet docs]".</summary>
        static string Describe(IEnumerable<IExCodeGroupItem> items)
        {
            // Recursion renders a sub-menu as its name followed by its own items in brackets, and
            // a leaf as name:description. For MakeGroup's items this gives "s22:Personal
            // information|Cabinet[s34:Cabinet documents|s34A:Cabinet minutes]|s47:Business
            // affairs". The cast to ExCodeMenu is only taken when IsMenu is true.
            return string.Join("|", items.Select(i => i.IsMenu
                ? $"{i.Name}[{Describe(((ExCodeMenu)i).Items)}]"
                : $"{i.Name}:{i.Description}"));
        }

        /// <summary>
        /// The leaves sit on both sides of a sub-menu that holds two codes, so round trips check
        /// nesting and also the order of items after the sub-menu.
        /// </summary>
        static ExCodeGroup MakeGroup(string name, string description, ExCodeGroupStorage storage)
        {
            var group = new ExCodeGroup(name, description, storage);
            group.Add(new ExemptionCode("s22", "Personal information"));
            var sub = new ExCodeSubmenu("Cabinet");
            sub.Add(new ExemptionCode("s34", "Cabinet documents"));
            sub.Add(new ExemptionCode("s34A", "Cabinet minutes"));
            group.Add(sub);
            group.Add(new ExemptionCode("s47", "Business affairs"));
            return group;
        }

        [Theory]
        [InlineData("ExemptionCodes")]
        [InlineData("Exempt")]      // older files use another root section
        public void GroupsAreReadFromIniFilesInFolder(string root)
        {
            // The root lists its child sections by name in ExemptionCodes. A child with Code but
            // no Text and with its own ExemptionCodes list comes back as a sub-menu, as the
            // expected Describe string shows.
            File.WriteAllText(Path.Combine(folder, "foi.ini"), $@"
[{root}]
DisplayName=FOI
Name=Freedom of Information Act
Languages=0409,0C09
ExemptionCodes=Ex Code 1,Sub

[Ex Code 1]
Code=s22
Text=Personal information

[Sub]
Code=Cabinet
ExemptionCodes=Ex Code 2

[Ex Code 2]
Code=s34
Text=Cabinet documents
");
            // This file has no exemption-code root section, so GetGroups must skip it;
            // Assert.Single fails if it yields a group.
            File.WriteAllText(Path.Combine(folder, "other.ini"), "[Settings]\nColour=red\n");

            var group = Assert.Single(new ExCodeIniHelper(folder).GetGroups());

            // DisplayName becomes the group's Name, and the root's Name key becomes its
            // Description.
            Assert.Equal("FOI", group.Name);
            Assert.Equal("Freedom of Information Act", group.Description);
            Assert.Equal(ExCodeGroupStorage.IniFile, group.Storage);
            Assert.Equal("s22:Personal information|Cabinet[s34:Cabinet documents]", Describe(group.Items));
            // The Languages entries are parsed as hexadecimal: "0C09" gives 0x0C09.
            Assert.Equal(new[] { 0x0409, 0x0C09 }, group.Regions.Select(r => r.Code));
            // The region description is not in the file, so it is looked up from the code.
            Assert.Equal("English (United States)", group.Regions.First().Description);
        }

        [Fact]
        public void GroupWrittenToIniFileReadsBackAndRewritingDropsOldSections()
        {
            var path = Path.Combine(folder, "foi.ini");
            var group = MakeGroup("FOI", "Freedom of Information Act", ExCodeGroupStorage.IniFile);
            group.Add(new ExCodeRegion(0x0809, "English (United Kingdom)"));

            // Static write and read by path, so the read-back group is built from the file alone.
            ExCodeIniHelper.WriteToFile(group, path);
            var read = ExCodeIniHelper.ReadFromFile(path);

            Assert.Equal(("FOI", "Freedom of Information Act"), (read.Name, read.Description));
            Assert.Equal(Describe(group.Items), Describe(read.Items));
            Assert.Equal(0x0809, Assert.Single(read.Regions).Code);

            // A second, smaller group written to the same path, with one leaf and no regions,
            // checks that the first write's sections do not survive.
            var smaller = new ExCodeGroup("FOI2", "Smaller", ExCodeGroupStorage.IniFile);
            smaller.Add(new ExemptionCode("s11", "Other"));
            ExCodeIniHelper.WriteToFile(smaller, path);

            read = ExCodeIniHelper.ReadFromFile(path);
            Assert.Equal("s11:Other", Describe(read.Items));
            Assert.Empty(read.Regions);
            var text = File.ReadAllText(path);
            // The raw text is checked because a leftover section that nothing references would not
            // show through ReadFromFile.
            Assert.DoesNotContain("[Ex Code Submenu 1]", text);
            Assert.DoesNotContain("Cabinet", text);
        }

        [Theory]
        [InlineData(null, typeof(ArgumentException))]                         // no file name
        [InlineData("missing.ini", typeof(ArgumentException))]                // no such file
        [InlineData("bad.ini", typeof(Exception))]                            // region code is not hex
        public void UnreadableIniFileIsRefused(string fileName, Type expected)
        {
            // Written for every case. Only the bad.ini case reads it, and there Languages=zz
            // cannot be parsed as a hex region code.
            File.WriteAllText(Path.Combine(folder, "bad.ini"),
                "[ExemptionCodes]\nDisplayName=Bad\nLanguages=zz\nExemptionCodes=A\n[A]\nCode=x\nText=y\n");
            var path = fileName == null ? null : Path.Combine(folder, fileName);

            // ThrowsAny accepts subclasses, and IsType then requires the exact type: plain
            // Exception for the parse failure and ArgumentException for a null or missing path.
            var e = Assert.ThrowsAny<Exception>(() => ExCodeIniHelper.ReadFromFile(path));
            Assert.IsType(expected, e);
            // Only the parse failure must name the file in its message.
            if (fileName == "bad.ini")
                Assert.Contains("bad.ini", e.Message);
        }

        [Fact]
        public void RegistryGroupsAreWrittenWithOrderAndVisibilityAndReadBack()
        {
            // A hidden INI group comes first. Its position and IsVisible flag must be stored even
            // though its codes are not.
            var iniGroup = new ExCodeGroup("FOI", "Freedom of Information Act", ExCodeGroupStorage.IniFile) { IsVisible = false };
            var regGroup = MakeGroup("Local", "Local codes", ExCodeGroupStorage.Registry);
            var helper = new ExCodeRegHelper(regPath);

            // List order sets the stored indices: the INI group is 1 and the registry group is 2.
            helper.SetGroups(new List<ExCodeGroup> { iniGroup, regGroup });

            var read = Assert.Single(helper.GetGroups());     // only registry groups are stored in full
            Assert.Equal(("Local", "Local codes", ExCodeGroupStorage.Registry), (read.Name, read.Description, read.Storage));
            Assert.Equal(Describe(regGroup.Items), Describe(read.Items));

            // Keys are group descriptions, matching the entries stored by SetGroups to live group
            // objects.
            var byName = new Dictionary<string, ExCodeGroup>
            {
                { "Freedom of Information Act", new ExCodeGroup("FOI", "Freedom of Information Act", ExCodeGroupStorage.IniFile) },
                { "Local codes", read },
            };
            // Both groups take an index, including the INI group whose contents are not stored, so
            // the highest index is 2.
            Assert.Equal(2, helper.GetMaxGroupIndex());
            var first = helper.GetGroup(1, byName);
            Assert.Equal("FOI", first.Name);
            Assert.False(first.IsVisible);
            // Same instance: GetGroup returns the object from the dictionary, not a new group.
            Assert.Same(read, helper.GetGroup(2, byName));
            Assert.True(read.IsVisible);
        }

        [Fact]
        public void RewritingFewerRegistryGroupsRemovesTheLeftovers()
        {
            var helper = new ExCodeRegHelper(regPath);
            var a = new ExCodeGroup("A", "Group A", ExCodeGroupStorage.Registry);
            a.Add(new ExemptionCode("a1", "first"));
            var b = new ExCodeGroup("B", "Group B", ExCodeGroupStorage.Registry);
            b.Add(new ExemptionCode("b1", "second"));
            helper.SetGroups(new List<ExCodeGroup> { a, b });

            // The second call stores one group where two were stored, so the entry at index 2 must
            // be removed.
            helper.SetGroups(new List<ExCodeGroup> { b });

            Assert.Equal("B", Assert.Single(helper.GetGroups()).Name);
            Assert.Equal(1, helper.GetMaxGroupIndex());
            // An index beyond the stored count yields null rather than an exception.
            Assert.Null(helper.GetGroup(2, new Dictionary<string, ExCodeGroup> { { "Group B", b } }));
        }

        static T MakePrefs<T>(byte[] data)
        {
            // Calls the non-public instance constructor that takes a single byte array, passing
            // data unchanged.
            return (T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.NonPublic, null,
                new object[] { data }, null);
        }

        [Fact]
        public void RotateWithImageFlagLengthensShortPrefsAndKeepsTheirData()
        {
            // 81 bytes, four short of the 85 that setting RotateWithImage produces. Byte 8 is a
            // marker that must be copied into the longer array.
            var data = new byte[81];
            data[8] = 0x55;
            var prefs = MakePrefs<ExemptionCodePrefs>(data);
            Assert.False(prefs.RotateWithImage);

            // Setting the flag on short data lengthens RawData from 81 to 85 bytes.
            prefs.RotateWithImage = true;

            Assert.True(prefs.RotateWithImage);
            Assert.Equal(85, prefs.RawData.Length);
            // Checks fixed values at offsets 0, 80 and 81, and that the marker at offset 8 was
            // kept.
            Assert.Equal((7, 4, 1, 0x55), (prefs.RawData[0], prefs.RawData[80], prefs.RawData[81], prefs.RawData[8]));

            // Clearing the flag keeps the longer 85-byte layout.
            prefs.RotateWithImage = false;
            Assert.False(prefs.RotateWithImage);
            Assert.Equal(85, prefs.RawData.Length);
        }

        [Fact]
        public void FontSizeOutsideTrapezeRangeIsRefused()
        {
            var prefs = MakePrefs<ExemptionCodePrefs>(new byte[81]);
            // A 5-point font is outside the accepted size range, so the Font setter throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => prefs.Font = new Font(FontFamily.GenericSansSerif, 5));
        }
    }
}

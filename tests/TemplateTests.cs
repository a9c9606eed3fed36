/*
 * Tests how redaction templates are stored and read. That covers Templates.xml in a folder, a
 * legacy DocumentDefinition.ddf, older XML tag forms, and the registry-held sticky template. Each
 * test works in its own temporary folder. Registry values are snapshotted by SaveRegistryValue and
 * put back by Dispose in reverse order. Other tests check how one redaction turns its stored
 * distances into a pixel rectangle for a page resolution, and when it refuses to. The final test
 * ties the sticky template to the folder listing returned by GetAll.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Win32;
using OCL_Persist;
using OCL_Trapeze;
using Xunit;

namespace RapidRedact.Tests
{
    /// <summary>Templates.xml, legacy DocumentDefinition.ddf, template redactions and the sticky template.</summary>
    public class TemplateTests : IDisposable
    {
        /// <summary>
        /// The folder is unique per test instance, so tests that save templates never read one
        /// another's files.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "RRTemplateTests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Restore actions pile up as values are saved. Running them in reverse order means that if
        /// a value is saved twice, its earliest snapshot is the last one written back.
        /// </summary>
        readonly List<Action> restore = new List<Action>();

        public TemplateTests()
        {
            // The folder is created up front so reading an empty folder is a valid case to test.
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            foreach (var action in Enumerable.Reverse(restore))
                action();
            Directory.Delete(folder, true);
        }

        /// <summary>Remembers a registry value of HKCU so Dispose puts it back (or deletes it if it was not there).</summary>
        void SaveRegistryValue(string keyPath, string name)
        {
            object old;
            // String is only a default. When a value exists its real kind is read and used on
            // restore.
            RegistryValueKind kind = RegistryValueKind.String;
            using (var key = Registry.CurrentUser.OpenSubKey(keyPath))
            {
                old = key?.GetValue(name);
                if (old != null)
                    kind = key.GetValueKind(name);
            }
            // The lambda captures the old value and its kind at the time of the snapshot, not when
            // Dispose runs.
            restore.Add(() =>
            {
                using (var key = Registry.CurrentUser.CreateSubKey(keyPath))
                {
                    if (old == null)
                        key.DeleteValue(name, false);
                    else
                        key.SetValue(name, old, kind);
                }
            });
        }

        static TemplateRedaction Rectangle(string name, string pages)
        {
            // The arguments are left, top, right and bottom in mixed units. Right is 5 cm, which
            // the round-trip test reads back as 50 mm.
            return new TemplateRedaction(name, new Distance(10, Units.Millimetre), new Distance(20, Units.Millimetre),
                new Distance(5, Units.Centimetre), new Distance(40, Units.Millimetre), PageSet.Parse(pages));
        }

        [Fact]
        public void TemplatesXmlSavedToFolderReadsBackTheSameTemplates()
        {
            // The page set is written back in the same "2-3, 5" form it was parsed from.
            var rect = Rectangle("Address", "2-3, 5");
            rect.ShowExCodeLine = true;
            rect.Add(new ExemptionCode("s22", "Personal information"));
            // This constructor takes only a name and pages, which makes a full-page redaction with
            // no rectangle.
            var full = new TemplateRedaction("Cover", PageSet.EvenPages);
            var template = new Template(Guid.NewGuid(), "Form A", @"C:\exemplars\Form A.tif",
                new List<TemplateRedaction> { rect, full });

            TemplateHelper.Save(new List<Template> { template }, folder);
            var read = TemplateHelper.GetTemplates(folder);

            Assert.True(File.Exists(Path.Combine(folder, "Templates.xml")));
            var t = Assert.Single(read);
            Assert.Equal(template.Id, t.Id);
            Assert.Equal("Form A", t.Name);
            Assert.Equal(@"C:\exemplars\Form A.tif", t.ExemplarPath);
            Assert.Equal(2, t.Redactions.Count);

            var r = t.Redactions[0];
            Assert.False(r.IsFullPage);
            Assert.Equal("Address", r.Name);
            Assert.Equal("2-3, 5", r.Pages.ToString());
            // Distances are compared to six decimal places after converting to millimetres, so a
            // change of unit in storage would not fail the test.
            Assert.Equal(10, r.Left.ToUnit(Units.Millimetre), 6);
            Assert.Equal(20, r.Top.ToUnit(Units.Millimetre), 6);
            Assert.Equal(50, r.Right.ToUnit(Units.Millimetre), 6);
            Assert.Equal(40, r.Bottom.ToUnit(Units.Millimetre), 6);
            Assert.True(r.ShowExCodeLine);
            var code = Assert.Single(r.ExemptionCodes);
            Assert.Equal(("s22", "Personal information"), (code.Code, code.Description));

            var f = t.Redactions[1];
            Assert.True(f.IsFullPage);
            Assert.Equal("Cover", f.Name);
            Assert.Equal(PageSetTypes.Even, f.Pages.Type);
            Assert.Empty(f.ExemptionCodes);
        }

        /// <summary>
        /// Two documents hold regions given by page sets and top, left, width and height in mixed
        /// units. A region followed by a redact element with "rrhasline" should show its code line,
        /// while "allimage" marks a full-page region.
        /// </summary>
        const string Ddf = @"
document ""Invoice"" {
    region ""Signature"" pages {1, 3-4} { top = 1in, left = 0.5in, width = 2in, height = 25.4mm }
    rrredactregion elements { rrexemptioncode ""s47F""; ""Personal privacy"" rrhasline },
    region ""Whole"" allpages { allimage }
}
document ""Letter"" {
    region ""Header"" pages {2} { top = 1cm, left = 1cm, width = 5cm, height = 2cm }
    rrredactregion elements { rrexemptioncode ""s33""; ""Security"" }
}";

        [Fact]
        public void LegacyDdfInFolderIsReadAsTemplates()
        {
            File.WriteAllText(Path.Combine(folder, "DocumentDefinition.ddf"), Ddf);

            var templates = TemplateHelper.GetTemplates(folder);

            Assert.Equal(new[] { "Invoice", "Letter" }, templates.Select(t => t.Name));
            var invoice = templates[0];
            // The DDF names no exemplar file, so the path is built from the folder and the
            // document name with a .tif extension.
            Assert.Equal(Path.Combine(folder, "Invoice.tif"), invoice.ExemplarPath);
            Assert.Equal(2, invoice.Redactions.Count);

            var sig = invoice.Redactions[0];
            Assert.Equal("Signature", sig.Name);
            Assert.Equal("1, 3-4", sig.Pages.ToString());
            Assert.Equal(0.5, sig.Left.ToUnit(Units.Inch), 6);
            Assert.Equal(1, sig.Top.ToUnit(Units.Inch), 6);
            // Worked example: 0.5 in + 2 in = 2.5 in.
            Assert.Equal(2.5, sig.Right.ToUnit(Units.Inch), 6);   // left + width
            // Worked example: 1 in + 25.4 mm = 2 in.
            Assert.Equal(2, sig.Bottom.ToUnit(Units.Inch), 6);    // top + height, mixed units
            Assert.True(sig.ShowExCodeLine);
            Assert.Equal("s47F", Assert.Single(sig.ExemptionCodes).Code);

            var whole = invoice.Redactions[1];
            Assert.True(whole.IsFullPage);
            Assert.Equal(PageSetTypes.All, whole.Pages.Type);
            Assert.False(whole.ShowExCodeLine);

            var header = Assert.Single(templates[1].Redactions);
            Assert.Equal("Security", Assert.Single(header.ExemptionCodes).Description);
            // The Letter region has no "rrhasline", so its flag stays false.
            Assert.False(header.ShowExCodeLine);
        }

        [Fact]
        public void TemplatesXmlIsPreferredToDdfAndAnEmptyFolderHasNoTemplates()
        {
            // An empty folder gives an empty list rather than an error.
            Assert.Empty(TemplateHelper.GetTemplates(folder));

            File.WriteAllText(Path.Combine(folder, "DocumentDefinition.ddf"), Ddf);
            // With both files present, only the Templates.xml content is returned, not a merge of
            // the two.
            TemplateHelper.Save(new List<Template> { new Template(Guid.NewGuid(), "From XML", "x.tif") }, folder);

            Assert.Equal("From XML", Assert.Single(TemplateHelper.GetTemplates(folder)).Name);
        }

        [Fact]
        public void OldStyleXmlWithRegionTagsInchesAndDefaultsIsRead()
        {
            var id = Guid.NewGuid();
            // The old form uses Region with a Unit word, a PageRange with only First, and a
            // FullPageRegion with no Name.
            var xml = $@"<Template ID=""{id}"" Name=""Old"" ExemplarPath=""old.tif"">
  <Region Name=""Box"" Unit=""inches"" Top=""1"" Left=""2"" Right=""3"" Bottom=""4"">
    <Pages><PageRange First=""7"" /></Pages>
  </Region>
  <FullPageRegion><Pages><OddPages /></Pages></FullPageRegion>
</Template>";

            var t = TemplateHelper.GetTemplate(xml);

            Assert.Equal(id, t.Id);
            var box = t.Redactions[0];
            // The inch value is kept in its own unit, not converted when read.
            Assert.Equal(Units.Inch, box.Left.Unit);
            Assert.Equal(2, box.Left.Value);
            // A PageRange with only First covers that single page.
            Assert.True(box.AppliesToPage(7));
            Assert.False(box.AppliesToPage(8));
            var odd = t.Redactions[1];
            Assert.True(odd.IsFullPage);
            Assert.StartsWith("Region ", odd.Name);      // default name when none is given
            Assert.True(odd.AppliesToPage(3));
            Assert.False(odd.AppliesToPage(4));
        }

        [Theory]
        [InlineData(@"<Region Name=""a"" Unit=""furlong"" Top=""1"" Left=""1"" Right=""2"" Bottom=""2""><Pages><AllPages/></Pages></Region>")]
        [InlineData(@"<FullPageRegion Name=""a""><Pages></Pages></FullPageRegion>")]
        [InlineData(@"<FullPageRegion Name=""a""><Pages><AllPages/><EvenPages/></Pages></FullPageRegion>")]
        [InlineData(@"<FullPageRegion Name=""a""></FullPageRegion>")]
        public void BadRedactionXmlIsRefused(string redactionXml)
        {
            var xml = $@"<Template ID=""{Guid.NewGuid()}"" Name=""Bad"" ExemplarPath=""b.tif"">{redactionXml}</Template>";
            // ThrowsAny accepts XmlException or any subclass. The cases are an unknown unit, an
            // empty Pages, two page kinds in one Pages, and no Pages at all.
            Assert.ThrowsAny<XmlException>(() => TemplateHelper.GetTemplate(xml));
        }

        [Fact]
        public void RedactionAppliesToItsPagesAndGivesItsRectangleAtThePageResolution()
        {
            // The bottom is 25.4 mm, which is 1 in, while the other edges are given in inches.
            var r = new TemplateRedaction("Box", new Distance(1, Units.Inch), new Distance(0.5, Units.Inch),
                new Distance(2, Units.Inch), new Distance(25.4, Units.Millimetre), PageSet.Parse("2-3, 5"));

            // Pages 1 to 6 are checked, and only the listed ones apply.
            Assert.Equal(new[] { 2, 3, 5 }, Enumerable.Range(1, 6).Where(r.AppliesToPage));

            var x = new TiffDocument.ResolutionScale { unit = Units.Inch, numerator = 200, denominator = 1 };
            var y = new TiffDocument.ResolutionScale { unit = Units.Centimetre, numerator = 800, denominator = 10 };
            // At 200 per inch across, left is 1 × 200 = 200 and right is 2 × 200 = 400. At 800/10
            // = 80 per cm down, top is 1.27 cm × 80 = 101.6 and bottom is 2.54 cm × 80 = 203.2.
            // These round to 102 and 203.
            var rect = r.GetRectangle(x, y);
            Assert.Equal((200, 102, 400, 203), (rect.Left, rect.Top, rect.Right, rect.Bottom));
        }

        [Theory]
        [InlineData(true, Units.Inch)]       // full-page redaction has no rectangle
        [InlineData(false, Units.Pixels)]    // page without a resolution
        public void RectangleIsRefusedForFullPageOrPageWithoutResolution(bool fullPage, Units unit)
        {
            var r = fullPage ? new TemplateRedaction("All", PageSet.AllPages) : Rectangle("Box", "1");
            // The same scale is used for both axes. With Pixels as the unit there is no physical
            // resolution to convert distances with.
            var res = new TiffDocument.ResolutionScale { unit = unit, numerator = 300, denominator = 1 };
            Assert.Throws<TemplateException>(() => r.GetRectangle(res, res));
        }

        [Fact]
        public void StickyTemplateIsKeptInRegistryAndReplacesTheSameNamedFolderTemplate()
        {
            var stickyKey = StickyValue.RegistryKeyPath;
            // All three values this test writes are snapshotted first, so Dispose restores them.
            SaveRegistryValue(stickyKey, "Current template");
            SaveRegistryValue(stickyKey, "Redaction template");
            var settingsKey = RapidRedact.RegistryRoot + @"\Settings";
            SaveRegistryValue(settingsKey, "TemplateFolderPath");

            var inFolder = new Template(Guid.NewGuid(), "Shared", "old.tif");
            var other = new Template(Guid.NewGuid(), "Other", "other.tif");
            TemplateHelper.Save(new List<Template> { inFolder, other }, folder);
            // Pointing the settings at the temp folder makes GetAll read the templates saved just
            // above.
            using (var key = Registry.CurrentUser.CreateSubKey(settingsKey))
                key.SetValue("TemplateFolderPath", folder);

            var sticky = new Template(Guid.NewGuid(), "Shared", "new.tif", new List<TemplateRedaction> { Rectangle("Box", "1") });
            TemplateHelper.SetStickyTemplate(sticky);

            // The registry value holds the template serialised as text, which includes its Id.
            using (var key = Registry.CurrentUser.OpenSubKey(stickyKey))
                Assert.Contains(sticky.Id.ToString(), (string)key.GetValue("Current template"));

            // No licence here: the templates feature refuses to give the sticky template.
            Assert.Null(TemplateHelper.GetStickyTemplate());

            // GetAll still includes the sticky template even though GetStickyTemplate withholds
            // it. It replaces the folder template of the same name, so "Shared" now has the sticky
            // Id and its one redaction.
            var all = TemplateHelper.GetAll();
            Assert.Equal(new[] { "Other", "Shared" }, all.Select(t => t.Name));
            Assert.Equal(sticky.Id, all[1].Id);
            Assert.Single(all[1].Redactions);

            TemplateHelper.SetStickyTemplate(null);
            // Once the sticky template is cleared, the folder's own templates come back in their
            // saved order, Shared then Other. So the order seen above is not a plain sort by name.
            Assert.Equal(new[] { inFolder.Id, other.Id }, TemplateHelper.GetAll().Select(t => t.Id));
        }
    }
}

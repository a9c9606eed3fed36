/*
 * Checks that a project saved to a .redactproj file and loaded back keeps its id, title, version,
 * source, output folder, items, search targets and template. Items keep their keys and point back
 * to the loaded project. Items from each source keep their ids. A bare project loads with no
 * targets and no template. A source of Unknown is refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OCL_ECM;
using OCL_Trapeze;
using Xunit;

namespace RapidRedact.Tests
{
    /// <summary>.redactproj files: a project with its items, search targets and template, saved and loaded back.</summary>
    public class ProjectTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder, which
        /// Dispose removes.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "RRProjectTests_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        [Fact]
        public void ProjectSavedToFolderLoadsBackWithItemsTargetsAndTemplate()
        {
            var project = new Project(ProjectSourceType.FileSystem, "Matter 42", null) { RedactedCopies = @"C:\out" };
            foreach (var path in new[] { @"C:\docs\a.pdf", @"C:\docs\b.tif" })
            {
                var item = new ProjectItem(project, path);
                // Items are keyed by GetId. For a file-system item that is the path, which lines
                // below use as the key.
                project.Items.Add(item.GetId(), item);
            }
            project.Items[@"C:\docs\b.tif"].Status = ProjectItemStatus.Processed;
            project.Items[@"C:\docs\b.tif"].TotalRedactions = 7;
            project.SetRedactionTargets(new List<SearchTarget>
            {
                new PlainTextSearchTarget(Guid.NewGuid(), "secret", false, true,
                    new List<ExemptionCode> { new ExemptionCode("s22", "Personal") }, true),
            });
            // A box from (1 in, 1 in) sized 2 in by 2 in, on pages 1 and 2.
            var redaction = new TemplateRedaction("Box", new Distance(1, Units.Inch), new Distance(1, Units.Inch),
                new Distance(2, Units.Inch), new Distance(2, Units.Inch), PageSet.Parse("1-2"));
            var template = new Template(Guid.NewGuid(), "Form", "form.tif", new List<TemplateRedaction> { redaction });
            project.SetRedactionTemplate(template);

            // The "new" folder does not exist yet, so SaveToDir must create it. It returns the
            // path it wrote.
            var file = project.SaveToDir(Path.Combine(folder, "new"));
            var loaded = Project.Load(file);

            // The file is named after the project's Id with the extension ".redactProj".
            Assert.Equal(Path.Combine(folder, "new", project.Id + ".redactProj"), file);
            // A newly made project loads back as version 1.
            Assert.Equal((project.Id, "Matter 42", 1, ProjectSourceType.FileSystem, @"C:\out"),
                (loaded.Id, loaded.Title, loaded.Version, loaded.Source, loaded.RedactedCopies));
            Assert.Equal(project.Items.Keys, loaded.Items.Keys);
            // Each key still matches its item's GetId after loading.
            Assert.All(loaded.Items, pair => Assert.Equal(pair.Key, pair.Value.GetId()));
            // Items point back to the loaded project, not the one that was saved.
            Assert.All(loaded.Items.Values, i => Assert.Same(loaded, i.Project));
            var b = loaded.Items[@"C:\docs\b.tif"];
            // TotalPages was never set, so it loads back as null.
            Assert.Equal((ProjectItemStatus.Processed, 7, (int?)null), (b.Status, b.TotalRedactions, b.TotalPages));
            Assert.Equal(ProjectItemStatus.Unprocessed, loaded.Items[@"C:\docs\a.pdf"].Status);

            var target = Assert.IsType<PlainTextSearchTarget>(Assert.Single(loaded.GetRedactionTargets()));
            Assert.Equal(("secret", false, true), (target.PlainTextTarget, target.IsCaseSensitive, target.MatchWholeWord));
            Assert.Equal("s22", Assert.Single(target.ExemptionCodes).Code);

            var t = loaded.GetRedactionTemplate();
            Assert.Equal((template.Id, "Form"), (t.Id, t.Name));
            // The template's page set survives the round trip as "1-2".
            Assert.Equal("1-2", Assert.Single(t.Redactions).Pages.ToString());
        }

        [Theory]
        [InlineData(ProjectSourceType.ECM)]
        [InlineData(ProjectSourceType.ContentManager)]
        public void LoadedItemKeepsTheIdOfItsSource(ProjectSourceType source)
        {
            var project = new Project(source, "p", null);
            // ECM items take their id from the document, and content-manager items from the item's
            // Uri.
            var item = source == ProjectSourceType.ECM ? new ProjectItem(project, new EcmDocument { Id = "ecm-17", Name = "x" })
                : new ProjectItem(project, new ContentManagerItem { Uri = "9001", Title = "x" });
            project.Items.Add(item.GetId(), item);
            var file = Path.Combine(folder, "p.redactproj");
            // The folder is made here before SaveToFile writes into it.
            Directory.CreateDirectory(folder);

            project.SaveToFile(file);
            var loaded = Assert.Single(Project.Load(file).Items);

            Assert.Equal(source, loaded.Value.Source);
            Assert.Equal(loaded.Key, loaded.Value.GetId());
        }

        [Fact]
        public void ProjectWithoutTargetsOrTemplateLoadsEmptyAndUnknownSourceIsRefused()
        {
            var project = new Project(ProjectSourceType.ContentManager, "bare", null);
            var file = project.SaveToDir(folder);
            var loaded = Project.Load(file);

            // With no template set, the saved text has no RedactionTemplateXml at all.
            Assert.DoesNotContain("RedactionTemplateXml", File.ReadAllText(file));
            Assert.Empty(loaded.GetRedactionTargets());
            Assert.Null(loaded.GetRedactionTemplate());
            Assert.Equal("Content Manager", loaded.SourceName);
            // Asking SourceName of a project whose source is Unknown throws
            // IndexOutOfRangeException.
            Assert.Throws<IndexOutOfRangeException>(() => new Project(ProjectSourceType.Unknown, "x", null).SourceName);
            // Assert.Throws matches the exact type, so GetId on an Unknown-source item throws a
            // plain Exception.
            Assert.Throws<Exception>(() => new ProjectItem { Source = ProjectSourceType.Unknown }.GetId());
        }
    }
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using OCL_Trapeze;
using RapidRedact.RedactPageWorkers;
using Xunit;

namespace RapidRedact.Tests
{
    /// <summary>The library's process plumbing, notifiers, the document engine stand-in and the auto-redaction engine.</summary>
    public class EngineTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "EngineTests-" + Guid.NewGuid().ToString("N"));

        public EngineTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>A 300 dpi page image with one line of text a line.</summary>
        private string MakePage(string name, params string[] lines)
        {
            string path = Path.Combine(dir, name);
            using (var bitmap = new Bitmap(2400, 400 + 150 * lines.Length))
            {
                bitmap.SetResolution(300, 300);
                using (Graphics graphics = Graphics.FromImage(bitmap))
                using (var font = new Font(FontFamily.GenericSansSerif, 48, GraphicsUnit.Pixel))
                {
                    graphics.Clear(Color.White);
                    for (int i = 0; i < lines.Length; i++)
                        graphics.DrawString(lines[i], font, Brushes.Black, 150, 200 + 150 * i);
                }
                bitmap.Save(path, path.EndsWith(".png") ? ImageFormat.Png : ImageFormat.Tiff);
            }
            return path;
        }

        private static TrapezePlugin ShowViewer(Form form)
        {
            var plugin = new TrapezePlugin { Dock = DockStyle.Fill };
            form.Controls.Add(plugin);
            form.Show();
            return plugin;
        }

        [Fact]
        public void ProxyServedInThisProcessAnswersItsInvocation()
        {
            var reviewTool = TestReviewTool.Invocation;

            reviewTool.AddPageFile(3, 5, "/tmp/page3.tif");
            reviewTool.AllPagesSent(true);

            Assert.Contains("page 3/5 /tmp/page3.tif", TestReviewTool.Calls);
            Assert.Contains("all pages sent True", TestReviewTool.Calls);
            Assert.Equal(TestReviewTool.JobId, reviewTool.GetJobId());
        }

        [Fact]
        public void EngineErrorInTheReviewToolReachesTheCallerWithItsMessage()
        {
            var reviewTool = TestReviewTool.Invocation;
            AddPageHandler missingPage = (sender, e) => throw new TrapezeException($"Cannot open page file {e.FilePath}");
            EventInfo pages = typeof(ReviewToolProxy).GetEvent("addPageEvent", BindingFlags.NonPublic | BindingFlags.Static);
            pages.GetAddMethod(true).Invoke(null, new object[] { missingPage });
            try
            {
                var error = Assert.Throws<TrapezeException>(() => reviewTool.AddPageFile(1, 1, "/tmp/missing.tif"));
                Assert.Equal("Cannot open page file /tmp/missing.tif", error.Message);
            }
            finally
            {
                pages.GetRemoveMethod(true).Invoke(null, new object[] { missingPage });
            }
        }

        [Fact]
        public void InterProcessNotifierShowsTheMessageInTheReviewTool()
        {
            new InterProcessNotifier(TestReviewTool.Invocation).ShowWarning("Low disk", "Only 1 MB left");

            Assert.Contains("message Low disk: Only 1 MB left", TestReviewTool.Calls);
        }

        [Fact]
        public void MessageBoxNotifierShowsTheMessage()
        {
            string shown = null;
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Saved");
                if (box == null)
                    return;
                timer.Stop();
                // Mono's message box draws its text itself: it is a field of the form
                shown = string.Join("|", box.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(box)));
                box.Close();
            };
            timer.Start();

            new MessageBoxNotifier(null).ShowInfo("Saved", "The redacted file is saved");

            Assert.True(shown != null && shown.Contains("The redacted file is saved"), shown);
        }

        [Fact]
        public void MessageBoxNotifierShowsAHidableErrorUntilTheUserHidesIt()
        {
            var shown = new List<string>();
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                HideOptionForm form = Application.OpenForms.OfType<HideOptionForm>().FirstOrDefault(f => f.DialogResult == DialogResult.None);
                if (form == null)
                    return;
                shown.Add(string.Join("|", form.Controls.Cast<Control>().Select(c => c.Text)));
                form.Controls.OfType<CheckBox>().Single().Checked = true;
                form.DialogResult = DialogResult.OK;
            };
            timer.Start();
            var notifier = new MessageBoxNotifier(null);
            string errorId = Guid.NewGuid().ToString();

            notifier.ShowHidableError("Closing Review Window", new Exception("Pipe broken"), "Failed to send Shut Down", errorId);
            notifier.ShowHidableError("Closing Review Window", new Exception("Pipe broken"), "Failed to send Shut Down", errorId);
            timer.Dispose();

            Assert.Contains("Failed to send Shut Down", Assert.Single(shown));
        }

        [Fact]
        public void TrayIconNotifierShowsABalloonTip()
        {
            using (var icon = new NotifyIcon { Icon = SystemIcons.Application, Visible = true })
            {
                bool shown = false;
                icon.BalloonTipShown += (sender, e) => shown = true;

                new TrayIconNotifier(icon).ShowError("Print failed", "The printer is offline");
                Application.DoEvents();

                Assert.True(shown);
            }
        }

        [Fact]
        public void TiffPagesAreAppendedCopiedAndReadBack()
        {
            string source = MakePage("source.tif", "First page");
            string copy = Path.Combine(dir, "copy.tif");
            using (TiffDocument sourceDocument = TiffDocument.OpenExisting(source, false))
            using (TiffDocument copyDocument = TiffDocument.CreateNew(copy, true))
            {
                copyDocument.AppendPage(sourceDocument, 1, CopyTiffFlags.None, null);
                using (WinHandle dib = sourceDocument.GetDibWithoutAnnotations(1, true))
                using (var ocr = new OcrText(dib))
                    copyDocument.AppendPage(dib, CompressionMethod.Flate, ocr, default(TiffDocument.ResolutionScale));
            }

            using (TiffDocument reopened = TiffDocument.OpenExisting(copy, false))
            {
                Assert.Equal(2, reopened.PageCount);
                Assert.True(reopened.GetOcrText(1).IsEmpty);
                Assert.Equal("First page", reopened.GetOcrText(2).Text.Trim());
            }
        }

        [Fact]
        public void OcrGivesThePageTextAndTheBoxesOfACharacterRange()
        {
            string page = MakePage("ocr.png", "Invoice 12345", "John Smith");
            using (var form = new Form())
            {
                TrapezePlugin plugin = ShowViewer(form);
                plugin.Open(page, false, 0);

                OcrText ocr = plugin.GetOcrText(1);
                int john = ocr.Text.IndexOf("John", StringComparison.Ordinal);
                WinRect johnBox = ocr.GetRectangles(john, john + 3).Single();
                WinRect smithBox = ocr.GetRectangles(john + 5, john + 9).Single();
                WinRect lineBox = ocr.GetRectangles(john + 2, john + 6).Single();

                Assert.Equal("Invoice 12345\nJohn Smith", ocr.Text.Trim());
                Assert.True(johnBox.Right < smithBox.Left && Math.Abs(johnBox.Top - smithBox.Top) < 10);
                Assert.Equal(new[] { johnBox.Left, smithBox.Right }, new[] { lineBox.Left, lineBox.Right });
            }
        }

        [Fact]
        public void PdfGivesPageCountImageAndText()
        {
            string pdf = Path.Combine(dir, "letter.pdf");
            File.WriteAllText(pdf, MakePdf("Dear Sir", "Second page"), Encoding.ASCII);

            using (PDFDocument document = PDFDocument.OpenExisting(pdf, false, null))
            {
                var resolution = default(TiffDocument.ResolutionScale);
                using (WinHandle dib = document.GetDib(2, ColourType.Colour24, PDFDocument.DitherMode.NoDither, true, true, ref resolution))
                    Assert.False(dib.IsNull);

                Assert.Equal(2, document.PageCount);
                Assert.Equal("Second page", document.GetOcrText(2).Text.Trim());
            }
        }

        /// <summary>A PDF of one page a text, written by hand (pdftotext and pdftoppm mend its cross-reference table).</summary>
        private static string MakePdf(params string[] pageTexts)
        {
            int count = pageTexts.Length;
            var pdf = new StringBuilder("%PDF-1.4\n1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj\n");
            pdf.Append("2 0 obj << /Type /Pages /Count " + count + " /Kids [");
            for (int i = 0; i < count; i++)
                pdf.Append($" {4 + 2 * i} 0 R");
            pdf.Append(" ] >> endobj\n3 0 obj << /Type /Font /Subtype /Type1 /BaseFont /Helvetica >> endobj\n");
            for (int i = 0; i < count; i++)
            {
                string stream = $"BT /F1 24 Tf 72 700 Td ({pageTexts[i]}) Tj ET";
                pdf.Append($"{4 + 2 * i} 0 obj << /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Contents {5 + 2 * i} 0 R /Resources << /Font << /F1 3 0 R >> >> >> endobj\n");
                pdf.Append($"{5 + 2 * i} 0 obj << /Length {stream.Length} >> stream\n{stream}\nendstream endobj\n");
            }
            pdf.Append("trailer << /Root 1 0 R >>\n%%EOF\n");
            return pdf.ToString();
        }

        [Fact]
        public void ViewerMovesBetweenPagesAndSavesRedactionsBurntIn()
        {
            string document = Path.Combine(dir, "two pages.tif");
            using (TiffDocument source = TiffDocument.OpenExisting(MakePage("page.tif", "Top secret"), false))
            using (TiffDocument twoPages = TiffDocument.CreateNew(document, true))
            {
                twoPages.AppendPage(source, 1, CopyTiffFlags.None, null);
                twoPages.AppendPage(source, 1, CopyTiffFlags.None, null);
            }
            string saved = Path.Combine(dir, "redacted.tif");
            using (var form = new Form())
            {
                TrapezePlugin plugin = ShowViewer(form);
                plugin.Open(document, false, 0);
                plugin.Execute(Command.NextPage, true);
                plugin.Execute(Command.ZoomIn, true);
                plugin.Execute(Command.DeskewPage, true);
                OcrText ocr = plugin.GetOcrText(2);
                WinRect secret = ocr.GetRectangles(0, ocr.Text.IndexOf(' ') - 1).Single();
                plugin.InsertAnnotation(2, new RR_RectangleRedactionAnnotation(secret, "PlainText", new TrapezeExemptionCodes(), 0));

                plugin.SaveAs(saved, out bool failed);

                Assert.False(failed);
                Assert.Equal(2, plugin.PageCount);
                Assert.Equal(2, plugin.CurrentPageNum);
            }
            using (TiffDocument redacted = TiffDocument.OpenExisting(saved, false))
            using (WinHandle dib = redacted.GetDibWithoutAnnotations(2, true))
            using (var ocr = new OcrText(dib))
            {
                Assert.DoesNotContain("Top", ocr.Text);
                Assert.Contains("secret", ocr.Text);
            }
        }

        [Fact]
        public void RedactPageInsertsARedactionOverEachMatchAndTheTemplate()
        {
            string page = MakePage("letter.png", "Call 555 123 4567 today", "Regards, Jane");
            var redactions = new List<RR_RectangleRedactionAnnotation>();
            var fullPages = new List<int>();
            double dpi = 0;
            using (var form = new Form())
            {
                TrapezePlugin plugin = ShowViewer(form);
                plugin.Open(page, false, 0);
                var worker = new RedactPageWorker(plugin,
                    (sender, e) => plugin.ClearAnnotations(e.PageNum),
                    (sender, e) => fullPages.Add(e.PageNum),
                    (sender, e) =>
                    {
                        plugin.GetPageProperties(e.PageNum, out int width, out int height, out var x, out var y);
                        e.Width = width;
                        e.Height = height;
                        e.XResolution = x;
                        e.YResolution = y;
                        dpi = (double)x.numerator / x.denominator;
                    },
                    (sender, e) => e.OcrText = e.OcrTextPageNum == 1 ? plugin.GetOcrText(1).Text : "",
                    (sender, e) => e.Rectangles = plugin.GetOcrText(e.PageNum).GetRectangles(e.Start, e.End),
                    (sender, e) => redactions.Add(e.Annotation),
                    (sender, e) => { });
                var targets = new List<SearchTarget>
                {
                    new CustomRegexSearchTarget(Guid.NewGuid(), "phone", @"\d{3} \d{3} \d{4}", null, false),
                    new PlainTextSearchTarget(Guid.NewGuid(), "jane", false, true, null, false)
                };
                var template = new Template(Guid.NewGuid(), "letters", null, new List<TemplateRedaction>
                {
                    new TemplateRedaction("logo", Distance.Parse("0 in"), Distance.Parse("0 in"), Distance.Parse("1 in"),
                        Distance.Parse("0.5 in"), PageSet.AllPages),
                    new TemplateRedaction("cover", PageSet.Parse("2"))
                });

                worker.RedactPage(true, 1, 1, targets, template);
            }

            Assert.Empty(fullPages);
            Assert.Equal(3, redactions.Count);
            WinRect phone = redactions[0].Rect, name = redactions[1].Rect, logo = redactions[2].Rect;
            Assert.True(phone.Left > 200 && phone.Right > name.Right && phone.Bottom < name.Top);
            Assert.Equal(new[] { 0, 0, (int)Math.Round(dpi), (int)Math.Round(dpi / 2) }, new[] { logo.Left, logo.Top, logo.Right, logo.Bottom });
        }

        [Fact]
        public void CompletionMonitorPassesEachStatusOnce()
        {
            using (var monitor = new CompletionMonitor())
            {
                Assert.True(CompletionMonitor.SendNotification("item 7 redacted", true));

                Assert.Equal("item 7 redacted", monitor.GetNotification());
                Assert.Equal("", monitor.GetNotification());
            }
        }
    }
}

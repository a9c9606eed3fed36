/*
 * Tests for the review-tool proxy, the three notifiers and the page redaction worker, run against
 * real WinForms controls. Each test instance gets its own temp directory, made in the constructor
 * and deleted in Dispose. MakePage draws text lines into page images there, and ShowViewer hosts a
 * TrapezePlugin in a shown form for the worker tests. Results are seen through
 * TestReviewTool.Calls, through WinForms timers that find and answer dialogs while a notifier call
 * blocks, and through handlers that collect what the worker raises.
 */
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
    /// <summary>The library's process plumbing, notifiers and the auto-redaction engine.</summary>
    public class EngineTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format gives 32 hex digits without hyphens, so each test's pages go to a
        /// directory that no other test instance shares.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "EngineTests-" + Guid.NewGuid().ToString("N"));

        public EngineTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // The recursive delete also removes every page image MakePage wrote.
            Directory.Delete(dir, true);
        }

        /// <summary>A 300 dpi page image with one line of text a line.</summary>
        private string MakePage(string name, params string[] lines)
        {
            string path = Path.Combine(dir, name);
            // The width is 2400 px, which is 8 in at 300 dpi. The height grows by 150 px a line,
            // so two lines give 400 + 300 = 700 px.
            using (var bitmap = new Bitmap(2400, 400 + 150 * lines.Length))
            {
                // The 300 dpi set here is what the viewer later reports as the page resolution,
                // and the template's inch sizes are converted with it.
                bitmap.SetResolution(300, 300);
                using (Graphics graphics = Graphics.FromImage(bitmap))
                using (var font = new Font(FontFamily.GenericSansSerif, 48, GraphicsUnit.Pixel))
                {
                    // Clearing to white gives black text on a plain background for the viewer and
                    // the OCR to read.
                    graphics.Clear(Color.White);
                    // Line i is drawn at x 150 and y 200 + 150i, so two lines sit at y 200 and y
                    // 350.
                    for (int i = 0; i < lines.Length; i++)
                        graphics.DrawString(lines[i], font, Brushes.Black, 150, 200 + 150 * i);
                }
                // A name ending in ".png" is saved as PNG, and any other name is saved as TIFF.
                bitmap.Save(path, path.EndsWith(".png") ? ImageFormat.Png : ImageFormat.Tiff);
            }
            return path;
        }

        private static TrapezePlugin ShowViewer(Form form)
        {
            // The form is shown after the plugin is added, so the plugin's handle exists before
            // Open is called. The caller disposes the form.
            var plugin = new TrapezePlugin { Dock = DockStyle.Fill };
            form.Controls.Add(plugin);
            form.Show();
            return plugin;
        }

        [Fact]
        public void ProxyServedInThisProcessAnswersItsInvocation()
        {
            var reviewTool = TestReviewTool.Invocation;

            // Each proxy call is recorded in TestReviewTool.Calls as a formatted string, which the
            // asserts below match exactly.
            reviewTool.AddPageFile(3, 5, "/tmp/page3.tif");
            reviewTool.AllPagesSent(true);

            Assert.Contains("page 3/5 /tmp/page3.tif", TestReviewTool.Calls);
            Assert.Contains("all pages sent True", TestReviewTool.Calls);
            Assert.Equal(TestReviewTool.JobId, reviewTool.GetJobId());
        }

        [Fact]
        public void EngineErrorInTheReviewToolReachesTheCallerWithItsMessageAndCode()
        {
            var reviewTool = TestReviewTool.Invocation;
            // The handler fails the way an engine error would, with a message built from the
            // requested path and code 32.
            AddPageHandler missingPage = (sender, e) => throw new TrapezeException($"Cannot open page file {e.FilePath}", 32);
            // addPageEvent is a non-public static event, so it is reached and subscribed through
            // reflection.
            EventInfo pages = typeof(ReviewToolProxy).GetEvent("addPageEvent", BindingFlags.NonPublic | BindingFlags.Static);
            pages.GetAddMethod(true).Invoke(null, new object[] { missingPage });
            try
            {
                // The handler's exception must come out of AddPageFile with its message and error
                // code intact.
                var error = Assert.Throws<TrapezeException>(() => reviewTool.AddPageFile(1, 1, "/tmp/missing.tif"));
                Assert.Equal("Cannot open page file /tmp/missing.tif", error.Message);
                Assert.Equal(32, error.ErrorCode); // "file in use", as the Welcome Launcher reads it
            }
            finally
            {
                // The handler is detached in finally, so the throwing handler does not stay on the
                // static event for later tests.
                pages.GetRemoveMethod(true).Invoke(null, new object[] { missingPage });
            }
        }

        [Fact]
        public void InterProcessNotifierShowsTheMessageInTheReviewTool()
        {
            // A warning goes to the review tool as one "message title: text" call.
            new InterProcessNotifier(TestReviewTool.Invocation).ShowWarning("Low disk", "Only 1 MB left");

            Assert.Contains("message Low disk: Only 1 MB left", TestReviewTool.Calls);
        }

        [Fact]
        public void MessageBoxNotifierShowsTheMessage()
        {
            string shown = null;
            // This is a WinForms timer, so Tick runs on the UI thread inside the message box's
            // modal loop while ShowInfo is still blocked.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                // The tick returns early until a form titled "Saved" is open.
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Saved");
                if (box == null)
                    return;
                // Stopping first means the box is read and closed only once.
                timer.Stop();
                // Mono's message box draws its text itself: it is a field of the form
                shown = string.Join("|", box.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(box)));
                // Closing the box lets ShowInfo return, so the assert can run.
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
                // Only a form still waiting for an answer (DialogResult None) is taken, so a form
                // that was already answered is not counted again.
                HideOptionForm form = Application.OpenForms.OfType<HideOptionForm>().FirstOrDefault(f => f.DialogResult == DialogResult.None);
                if (form == null)
                    return;
                shown.Add(string.Join("|", form.Controls.Cast<Control>().Select(c => c.Text)));
                // Checking the single checkbox asks for this error id to be hidden, and setting OK
                // ends the dialog.
                form.Controls.OfType<CheckBox>().Single().Checked = true;
                form.DialogResult = DialogResult.OK;
            };
            timer.Start();
            var notifier = new MessageBoxNotifier(null);
            // A fresh id means no earlier hidden id can suppress the first call.
            string errorId = Guid.NewGuid().ToString();

            notifier.ShowHidableError("Closing Review Window", new Exception("Pipe broken"), "Failed to send Shut Down", errorId);
            // This second call uses the same id after the user chose to hide it, so it must show
            // no form. Assert.Single below checks that exactly one form appeared.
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
                // DoEvents pumps the pending messages so BalloonTipShown can be raised before the
                // assert.
                Application.DoEvents();

                Assert.True(shown);
            }
        }

        [Fact]
        public void RedactPageInsertsARedactionOverEachMatchAndTheTemplate()
        {
            string[] lines = { "Call 555 123 4567 today", "Regards, Jane" };
            // The same lines are drawn twice: the PNG is opened in the viewer, and the TIFF is
            // read for the page's text and character rectangles.
            string page = MakePage("letter.png", lines);
            OcrText text; // the page's text, as the Document Manager's OCR stores it
            using (TiffDocument document = TiffDocument.OpenExisting(MakePage("letter.tif", lines), false))
            using (WinHandle dib = document.GetDibWithoutAnnotations(1, true))
                text = new OcrText(dib);
            var redactions = new List<RR_RectangleRedactionAnnotation>();
            var fullPages = new List<int>();
            double dpi = 0;
            using (var form = new Form())
            {
                TrapezePlugin plugin = ShowViewer(form);
                plugin.Open(page, false, 0);
                // The handlers clear a page's annotations, record full-page redactions, report
                // page size and resolution, give OCR text only for page 1, map a character range
                // to rectangles, and collect each inserted annotation.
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
                        // The resolution is a fraction. It is kept as dpi to work out the expected
                        // template rectangle in pixels.
                        dpi = (double)x.numerator / x.denominator;
                    },
                    (sender, e) => e.OcrText = e.OcrTextPageNum == 1 ? text.Text : "",
                    (sender, e) => e.Rectangles = text.GetRectangles(e.Start, e.End),
                    (sender, e) => redactions.Add(e.Annotation),
                    (sender, e) => { });
                // The regex matches "555 123 4567" on the first line. The plain-text target is
                // expected to yield the single redaction over "Jane".
                var targets = new List<SearchTarget>
                {
                    new CustomRegexSearchTarget(Guid.NewGuid(), "phone", @"\d{3} \d{3} \d{4}", null, false),
                    new PlainTextSearchTarget(Guid.NewGuid(), "jane", false, true, null, false)
                };
                // The "logo" redaction covers 1 in by 0.5 in at the top left of every page.
                // "cover" applies only to page set "2", so it must not fire on page 1.
                var template = new Template(Guid.NewGuid(), "letters", null, new List<TemplateRedaction>
                {
                    new TemplateRedaction("logo", Distance.Parse("0 in"), Distance.Parse("0 in"), Distance.Parse("1 in"),
                        Distance.Parse("0.5 in"), PageSet.AllPages),
                    new TemplateRedaction("cover", PageSet.Parse("2"))
                });

                worker.RedactPage(true, 1, 1, targets, template);
            }

            // No full-page redaction is raised, because page 1 is outside the cover's page set.
            Assert.Empty(fullPages);
            Assert.Equal(3, redactions.Count);
            WinRect phone = redactions[0].Rect, name = redactions[1].Rect, logo = redactions[2].Rect;
            // The phone starts right of x 200 because "Call " precedes it from x 150. It lies on
            // the first line, so its bottom is above the name's top.
            Assert.True(phone.Left > 200 && phone.Right > name.Right && phone.Bottom < name.Top);
            // At 300 dpi, 1 in by 0.5 in gives the rectangle 0, 0, 300, 150.
            Assert.Equal(new[] { 0, 0, (int)Math.Round(dpi), (int)Math.Round(dpi / 2) }, new[] { logo.Left, logo.Top, logo.Right, logo.Bottom });
        }

        [Fact]
        public void PageWorkersOnTheirOwnThreadsStayRegisteredUntilTheyEndAndLetTheUiThreadRun()
        {
            var targets = new List<SearchTarget> { new PlainTextSearchTarget(Guid.NewGuid(), "today", false, true, null, false) };
            bool asked = false;
            using (var form = new Form())
            {
                TrapezePlugin plugin = ShowViewer(form);
                plugin.Open(MakePage("letter.png", "Call today"), false, 0);
                // Only the handler that sets e.Proceed records that it ran and closes the form. It
                // is reached in the last part of the test.
                Func<RedactPageWorker> newWorker = () => new RedactPageWorker(plugin, (sender, e) => { }, (sender, e) => { },
                    (sender, e) => { }, (sender, e) => e.OcrText = "", (sender, e) => e.Rectangles = new List<WinRect>(),
                    (sender, e) => { }, (sender, e) => { }, (sender, e) => { asked = true; e.Proceed = false; form.Close(); }, (sender, e) => { });

                // A second worker for a page replaces the first, which ends and leaves the second registered
                RedactPageWorker first = newWorker();
                // The first worker runs on its own thread, and the loop below waits until it has
                // registered for page 1.
                first.RedactPage(false, 1, 1, targets, null);
                while (!RedactPageWorker.PageHasWorker(1)) System.Threading.Thread.Sleep(10);
                newWorker().RedactPage(false, 1, 1, targets, null);
                // The first worker's private thread is read by reflection so the test can wait for
                // it to end.
                var firstThread = (System.Threading.Thread)typeof(RedactPageWorker).GetField("_workerThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(first);
                Assert.True(firstThread.Join(10000));
                // Page 1 is still registered after the first worker ends, now to the second
                // worker.
                Assert.True(RedactPageWorker.PageHasWorker(1));

                // Waited for on the UI thread, which the worker invokes
                var watch = System.Diagnostics.Stopwatch.StartNew();
                // If LetWorkersEnd and the UI thread block each other, AbortWorkers fires after 10
                // s. Disposing the timer at the end of the using cancels it otherwise.
                using (new System.Threading.Timer(_ => RedactPageWorker.AbortWorkers(), null, 10000, System.Threading.Timeout.Infinite))
                    RedactPageWorker.LetWorkersEnd();
                Assert.True(watch.ElapsedMilliseconds < 10000, "The worker and the UI thread waited on each other");
                Assert.False(RedactPageWorker.PageHasWorker(1));

                // The window closed while the master worker runs: it ends all the same
                newWorker().RedactAllPages(2, targets, null);
                // Pumping messages lets the handler, which runs on the UI thread, set asked and
                // close the form.
                while (!asked) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
                // The master worker must end even though the form closed under it.
                Assert.True(RedactPageWorker.WaitForWorkerEnd(0, 10000));
            }
        }
    }
}

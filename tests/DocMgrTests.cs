/*
 * Runs the Document Manager's form inside the test process, as the program does, and checks what
 * it sends to a Review Tool and a launcher that are also served here. Each call those two receive
 * is saved as a short string in a shared list. The fixture starts the form on its own thread and
 * waits for it to load. Tests create jobs through the form's remoting proxy, attach a Review Tool
 * invocation to them by reflection, then poll the list with WaitFor. Print-job tests run a
 * separate printer driver process against a listener on a private pipe and read its console
 * output. Log checks read only the text added after a length taken earlier.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using DocMgr;
using OCL_Trapeze;
using RapidRedact.Processes;
using Xunit;

namespace RapidRedact.Tests
{
    /// <summary>
    /// The Document Manager's form, created and run in the test process as Program.Main runs it, and a Review
    /// Tool and a launcher served in the test process that record what the Document Manager sends them.
    /// DocMgr's internal and private members are reached by reflection.
    /// </summary>
    public sealed class DocMgrFixture : IDisposable
    {
        /// <summary>
        /// Non-public instance members. Used both to read the form's private fields and to reach
        /// non-public constructors through Activator.CreateInstance.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Created and run on the fixture's own thread. Anything that touches its controls from a
        /// test must go through Form.Invoke.
        /// </summary>
        internal readonly MainDocMgrForm Form;
        /// <summary>
        /// A client proxy to the Document Manager proxy served by this same process. Its URI is
        /// built from the current process id.
        /// </summary>
        internal readonly DocumentManagerProxy DocMgr;
        /// <summary>
        /// Unique to each fixture run by its GUID, so runs never share files. Dispose deletes it.
        /// </summary>
        internal readonly string Folder = Path.Combine(Path.GetTempPath(), "DocMgrTests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Record adds to it from whatever thread delivers a remote call, and WaitFor reads it from
        /// the test thread. Every access takes a lock on the list itself.
        /// </summary>
        internal readonly List<string> Received = new List<string>();

        public DocMgrFixture()
        {
            Directory.CreateDirectory(Folder);
            // Running the static constructor here fixes when it runs. Otherwise it would run at
            // the first use of any Invocation member, which could come after the servers below
            // have been set up.
            RuntimeHelpers.RunClassConstructor(typeof(Invocation).TypeHandle);   // the client channel, first, as in the programs
            try
            {
                // Only the first two of the five Review Tool handlers record anything. A page is
                // saved as "AddPage 1/2 <path>", and tests cut it by position: Substring(0, 11)
                // gives "AddPage 1/2" and Substring(12) gives the path. This only holds while the
                // page number and the total each have one digit.
                ReviewToolProxy.RegisterServer((s, e) => Record($"AddPage {e.PageNum}/{e.TotalPages} {e.FilePath}"),
                                               (s, e) => Record($"AllPagesSent {e.DocumentComplete}"),
                                               (s, e) => { }, (s, e) => { }, (s, e) => { });
            }
            catch (Exception) { } // already served by another test class: the handlers are added all the same
            // Each launcher call is saved in the exact form the tests wait for, such as
            // "JobComplete 7 Success", "PrintAbort", "ShutDown True" or "RedactProject FileSystem
            // <path>".
            TestLauncher.Serve((s, e) => Record($"JobComplete {e.JobID} {e.Result}"), (s, e) => Record("PrintAbort"),
                               (s, e) => Record($"ShutDown {e.Force}"),
                               (s, e) => Record($"RedactProject {e.SourceType} {e.SourceData}"));

            // Set either by the form's Load event or by a failure. This way the wait below ends
            // even when creating or running the form throws.
            var loaded = new ManualResetEventSlim();
            MainDocMgrForm form = null;
            // Written by the form's thread and checked on the test thread once the event is set.
            // This turns an exception there into a failed assertion here.
            Exception failure = null;
            var thread = new Thread(() =>
            {
                try
                {
                    form = NewForm();
                    form.Load += (s, e) => loaded.Set();
                    // Blocks this thread in the form's message loop until the form closes. That is
                    // why the form needs a thread of its own.
                    Application.Run(form);
                }
                catch (Exception ex)
                {
                    failure = ex;
                    loaded.Set();
                }
            });
            // Windows Forms needs a single-threaded apartment, and the apartment state has to be
            // set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            // A background thread does not keep the test process alive if the form is never
            // closed.
            thread.IsBackground = true;
            thread.Start();
            // Gives the form up to 60 seconds to raise Load.
            Assert.True(loaded.Wait(60000), "The Document Manager form did not load");
            Assert.Null(failure);
            Form = form;
            // Activator.GetObject only builds the client proxy. No connection is made until the
            // first call through it. The URI follows the same pattern the Start test uses for a
            // separate DocMgr.exe process.
            DocMgr = (DocumentManagerProxy)Activator.GetObject(typeof(DocumentManagerProxy),
                $"ipc://RR_Document_Manager_{Process.GetCurrentProcess().Id}/DocumentManagement");
        }

        /// <summary>
        /// Reads a private instance field of the running form by name. If no field has that name,
        /// GetField returns null and the GetValue call throws.
        /// </summary>
        internal T Get<T>(string field) => (T)typeof(MainDocMgrForm).GetField(field, Private).GetValue(Form);

        /// <summary>A form as Program.Main makes it, with an empty command line.</summary>
        internal static MainDocMgrForm NewForm() =>
            (MainDocMgrForm)Activator.CreateInstance(typeof(MainDocMgrForm), Private, null, new[]
            {
                Activator.CreateInstance(typeof(MainDocMgrForm).Assembly.GetType("DocMgr.DocMgrCommandLine"), new object[] { new string[0] })
            }, null);

        /// <summary>
        /// Called on remoting threads, so it takes the same lock that WaitFor takes.
        /// </summary>
        internal void Record(string what)
        {
            lock (Received) Received.Add(what);
        }

        /// <summary>
        /// Polls up to 300 times, 100 ms apart (about 30 seconds). It returns every matching entry
        /// recorded since the fixture started, not only new ones. So count must include earlier
        /// matches, and tests that share a prefix filter the result by their own file paths.
        /// </summary>
        internal List<string> WaitFor(string prefix, int count = 1)
        {
            for (int i = 0; i < 300; i++)
            {
                // The lock is released before the sleep so Record can add entries in the meantime.
                lock (Received)
                {
                    List<string> found = Received.Where(r => r.StartsWith(prefix)).ToList();
                    if (found.Count >= count) return found;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException($"Nothing starting \"{prefix}\" arrived");
        }

        /// <summary>The Review Tool served in the test process, as DocMgr's jobs hold it once it has started.</summary>
        internal ReviewToolInvocation ReviewTool() =>
            (ReviewToolInvocation)Activator.CreateInstance(typeof(ReviewToolInvocation), Private, null,
                new object[] { Process.GetCurrentProcess(), Get<Notifier>("_notifier") }, null);

        /// <summary>
        /// Lets the launchers' broadcasts reach the launcher served in the test process (afresh: each broadcast
        /// points the invocation at the Welcome Launcher running, if any).
        /// </summary>
        internal void AddTestLauncher()
        {
            // The launcher invocations, keyed by process id. Assigning through the indexer
            // replaces any earlier entry for this process, so calling this again in later tests
            // does not fail on a duplicate key.
            var launchers = (IDictionary)typeof(LauncherInvocation).GetField("launchersByProcessID", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // The new invocation wraps the current process and the form's own notifier.
            launchers[Process.GetCurrentProcess().Id] = Activator.CreateInstance(typeof(LauncherInvocation), Private, null,
                new object[] { Process.GetCurrentProcess(), Get<Notifier>("_notifier") }, null);
        }

        public void Dispose()
        {
            TestLauncher.Serve(null, null, null, null);
            // Close has to run on the form's thread, so it goes through Invoke. Any failure is
            // ignored so the cleanup below still runs.
            try { Form.Invoke(new Action(Form.Close)); } catch (Exception) { }
            // The form's handlers stay with the proxy this process serves: drop them for the test classes after
            foreach (FieldInfo handlers in typeof(DocumentManagerProxy).GetFields(BindingFlags.NonPublic | BindingFlags.Static)
                         .Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)))
                handlers.SetValue(null, null);
            // Errors while deleting are ignored so Dispose itself never fails.
            try { Directory.Delete(Folder, true); } catch (Exception) { }
        }
    }

    /// <summary>
    /// xUnit shares one DocMgrFixture among every test in this class. Jobs, recorded calls, static
    /// job tables and files in its folder therefore build up from test to test. Each test tells its
    /// own results apart by file path, job id or printer job id.
    /// </summary>
    public class DocMgrTests : IClassFixture<DocMgrFixture>
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// Used by Call and Property, which reach both public and non-public instance members.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// The folder holding the DocMgr assembly. DocMgr.exe, PrinterDriver.exe and the help pages
        /// are looked for there.
        /// </summary>
        private static readonly string Bin = Path.GetDirectoryName(typeof(MainDocMgrForm).Assembly.Location);
        private static readonly Type DocMgrJob = typeof(MainDocMgrForm).Assembly.GetType("DocMgr.Jobs.DocMgrJob");
        private readonly DocMgrFixture _docMgr;

        public DocMgrTests(DocMgrFixture docMgr)
        {
            _docMgr = docMgr;
        }

        /// <summary>
        /// Looks up a job in DocMgrJob's static JobsByJobId table by the id that RedactFile,
        /// RedactRecord or RedactFileFromPrinter returned.
        /// </summary>
        private static object Job(int jobId) =>
            ((IDictionary)DocMgrJob.GetField("JobsByJobId", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[jobId];

        /// <summary>
        /// Chooses the method by the runtime types of the arguments, so no argument may be null.
        /// </summary>
        private static object Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, Any, null, args.Select(a => a.GetType()).ToArray(), null).Invoke(target, args);

        private static object Property(object target, string name) => target.GetType().GetProperty(name, Any).GetValue(target);

        /// <summary>
        /// Writes the job's private Tool field directly. Tests set it to an in-process Review Tool
        /// and reset it to null in finally, so later tests sharing the fixture never find a tool on
        /// that job.
        /// </summary>
        private static void SetTool(object job, ReviewToolInvocation tool) =>
            DocMgrJob.GetField("Tool", Private).SetValue(job, tool);

        /// <summary>What "Start job" does once the spooler has named the print job: the pending job is taken.</summary>
        private object GetNewJob(string printJobName, int printerJobId) =>
            typeof(MainDocMgrForm).Assembly.GetType("DocMgr.Jobs.RedactFromPrinterJob").GetMethod("GetNewJob").Invoke(null,
                new object[] { "notepad.exe", printJobName, 1234, 0x1000, _docMgr.Get<Notifier>("_notifier"), printerJobId, _docMgr.Get<object>("_cmd") });

        /// <summary>DocMgr's listener for the printer driver, on a pipe of its own.</summary>
        private IDisposable NewListener(string pipeName) =>
            (IDisposable)Activator.CreateInstance(typeof(MainDocMgrForm).Assembly.GetType("DocMgr.PrinterDriverListener"), new object[]
            {
                pipeName, _docMgr.Get<Notifier>("_notifier"), _docMgr.Get<object>("_cmd"), _docMgr.Get<Trapeze>("_trapeze"), _docMgr.Get<TrapezePlugin>("_trapezePlugin")
            });

        /// <summary>
        /// The module's log file. Tests note its length before acting, then read what was added
        /// after it through LogTail.
        /// </summary>
        private static readonly string LogFile = Path.Combine(OCL_Logging.Log.CurrentLogsDirectory, OCL_Logging.Log.ModuleName + ".log");

        /// <summary>
        /// The listener's private table from printer job id to job. Tests add jobs to it directly
        /// and check that it is empty once the driver has gone.
        /// </summary>
        private static IDictionary JobsByPrinterJobId(IDisposable listener) =>
            (IDictionary)listener.GetType().GetField("_jobsByPrinterJobId", Private).GetValue(listener);

        /// <summary>
        /// Draws "Page n secret" in black on a white 300×120 bitmap and saves it as page{n}.png.
        /// Calling it again with the same number overwrites the earlier file. The driver's output
        /// names these files, as in "End page page1.png".
        /// </summary>
        private string MakePage(int pageNum)
        {
            string path = Path.Combine(_docMgr.Folder, $"page{pageNum}.png");
            using (var bitmap = new Bitmap(300, 120))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                graphics.DrawString($"Page {pageNum} secret", new Font(FontFamily.GenericSansSerif, 20), Brushes.Black, 10, 40);
                bitmap.Save(path, ImageFormat.Png);
            }
            return path;
        }

        /// <summary>
        /// Builds a TIFF with pageCount pages. Each page is drawn as a PNG, saved again as a
        /// one-page TIFF, and appended to the new document.
        /// </summary>
        private string MakeTiff(string name, int pageCount)
        {
            string path = Path.Combine(_docMgr.Folder, name);
            using (TiffDocument document = TiffDocument.CreateNew(path, true))
            {
                for (int pageNum = 1; pageNum <= pageCount; pageNum++)
                {
                    string png = MakePage(pageNum);
                    // For example, page1.png becomes page1.tif, next to the PNG.
                    string pagePath = Path.ChangeExtension(png, ".tif");
                    using (var image = Image.FromFile(png)) image.Save(pagePath, ImageFormat.Tiff);
                    using (TiffDocument page = TiffDocument.OpenExisting(pagePath, false))
                        document.AppendPage(page, 1, 0, null);
                }
            }
            return path;
        }

        /// <summary>A plain PDF with one line of text a page.</summary>
        private string MakePdf(string name, params string[] pageTexts)
        {
            // Objects 1 to 3 are the catalog, the page tree and the font. Each page then adds two
            // objects: the page and its content stream. With two pages, the pages are objects 4
            // and 6, which matches the Kids entry "4 + 2 * i".
            int pageCount = pageTexts.Length;
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                $"<< /Type /Pages /Count {pageCount} /Kids [{string.Join(" ", pageTexts.Select((t, i) => $"{4 + 2 * i} 0 R"))}] >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            foreach (string text in pageTexts)
            {
                // Sets font F1 at 24 points, moves to (20, 60) and shows the text. The text goes
                // between the parentheses unchanged, so it must not contain parentheses or
                // backslashes.
                string content = $"BT /F1 24 Tf 20 60 Td ({text}) Tj ET";
                // objects.Count is read before this page is added. For the first page the count is
                // 3, so the page becomes object 4 and its contents point to object 5 (3 + 2).
                objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 300 150] /Resources << /Font << /F1 3 0 R >> >> /Contents {objects.Count + 2} 0 R >>");
                // The Length is a character count. It matches the byte count only while the text
                // is ASCII.
                objects.Add($"<< /Length {content.Length} >>\nstream\n{content}\nendstream");
            }
            var pdf = new System.Text.StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                // The offset of each object is the builder's length just before the object is
                // written. It equals the byte offset while everything is ASCII. The first object
                // starts at 9, right after the nine characters of "%PDF-1.4\n".
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            int xref = pdf.Length;
            // The table starts at object 0, the free entry with generation 65535, and has one more
            // entry than there are objects.
            pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            // Each entry is a 10-digit offset, a 5-digit generation and "n". An offset of 9 is
            // written as "0000000009 00000 n".
            foreach (int offset in offsets) pdf.Append($"{offset:D10} 00000 n \n");
            // Size counts object 0 as well. startxref gives the offset where the table begins.
            pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            string path = Path.Combine(_docMgr.Folder, name);
            File.WriteAllText(path, pdf.ToString());
            return path;
        }

        [Fact]
        public void Start_ServesTheDocumentManagerUntilAskedToShutDown()
        {
            // Runs DocMgr.exe as a separate process under mono. Its proxy is then reached through
            // a URI that contains that process's id.
            using (Process docMgr = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(Bin, "DocMgr.exe")}\"") { UseShellExecute = false }))
            {
                try
                {
                    var proxy = (DocumentManagerProxy)Activator.GetObject(typeof(DocumentManagerProxy),
                        $"ipc://RR_Document_Manager_{docMgr.Id}/DocumentManagement");
                    bool responding = false;
                    // Keeps trying for about 30 seconds, stopping early if the process exits.
                    // Calls fail until the process has started serving.
                    for (int i = 0; i < 300 && !responding && !docMgr.HasExited; i++)
                    {
                        try { proxy.DoNothing(); responding = true; } catch (Exception) { Thread.Sleep(100); }
                    }
                    Assert.True(responding, "DocMgr.exe did not serve its proxy");

                    // A second copy is expected to exit by itself within 30 seconds. The DoNothing
                    // call after it checks that the first copy is still serving.
                    using (Process second = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(Bin, "DocMgr.exe")}\"") { UseShellExecute = false }))
                    {
                        bool left = second.WaitForExit(30000);
                        // Kill the second copy if it is still running, so it does not outlive the
                        // test.
                        if (!left) second.Kill();
                        Assert.True(left, "A second DocMgr.exe did not leave it to the first");
                    }
                    proxy.DoNothing();

                    proxy.ShutDown();
                    Assert.True(docMgr.WaitForExit(30000), "DocMgr.exe did not close on ShutDown");
                }
                finally
                {
                    // Makes sure the first process does not outlive a failed assertion.
                    if (!docMgr.HasExited) docMgr.Kill();
                }
            }
        }

        [Fact]
        public void RedactFile_SendsEachTiffPageToTheReviewTool()
        {
            string tiff = MakeTiff("file.tif", 2);
            int jobId = _docMgr.DocMgr.RedactFile(DestTypes.File, tiff, false, null, false, false, null);
            object job = Job(jobId);
            // Start the Review Tool, as the pages then arrive there.
            Assert.Null(Property(job, "ToolInvocation"));    // no licence: the Review Tool is refused

            // The Review Tool's command line for this job. It starts with the job id and its
            // destinations and ends with the quoted file.
            string args = Call(job, "CommonArgs").ToString();
            Assert.StartsWith($"{jobId} /destinations \"File\"", args);
            Assert.EndsWith($" /file \"{tiff}\"", args);

            // The job has no tool of its own, so it gets the Review Tool served here. Pages it
            // sends then reach the fixture's AddPage handler.
            SetTool(job, _docMgr.ReviewTool());
            try
            {
                using (TiffDocument document = TiffDocument.OpenExisting(tiff, false))
                    Call(job, "SendTiffPages", document);

                // WaitFor returns the pages of every test so far, so only those carrying this
                // TIFF's path are kept.
                List<string> pages = _docMgr.WaitFor("AddPage", 2).Where(p => p.Contains(tiff)).ToList();
                Assert.Equal(new[] { "AddPage 1/2", "AddPage 2/2" }, pages.Select(p => p.Substring(0, 11)));
                // Each path recorded after the "AddPage n/t " prefix must be a TIFF file holding
                // just one page.
                foreach (string page in pages)
                    using (TiffDocument pageFile = TiffDocument.OpenExisting(page.Substring(12), false))
                        Assert.Equal(1, pageFile.PageCount);
                _docMgr.WaitFor("AllPagesSent True");
            }
            finally
            {
                SetTool(job, null);
            }
        }

        [Fact]
        public void RedactFile_OfficeDocumentsAreConvertibleWhateverTheCaseOfTheirExtension()
        {
            // The extension here is in capitals.
            Assert.True(PdfTronHelper.CanConvertToPdf("Minutes.DOCX"));
        }

        [Fact]
        public void RedactFile_RendersEachPdfPageWithItsText()
        {
            string pdf = MakePdf("file.pdf", "Page one secret", "Page two secret");
            int jobId = _docMgr.DocMgr.RedactFile(DestTypes.File, pdf, false, null, false, false, null);
            object job = Job(jobId);
            SetTool(job, _docMgr.ReviewTool());    // behind the refused start of the Review Tool
            try
            {
                // Rendering goes through the job's SendPdfPages with the PDF opened from disk.
                Call(job, "SendPdfPages", PDFDocument.OpenExisting(pdf, false, null));

                List<string> pages = _docMgr.WaitFor("AddPage", 2).Where(p => p.Contains(pdf)).ToList();
                Assert.Equal(new[] { "AddPage 1/2", "AddPage 2/2" }, pages.Select(p => p.Substring(0, 11)));
                // The second recorded page file must hold the second page's text, as read back
                // from its first page by GetOcrText.
                using (TiffDocument page = TiffDocument.OpenExisting(pages[1].Substring(12), false))
                    Assert.Contains("two secret", page.GetOcrText(1).Text);
            }
            finally
            {
                SetTool(job, null);
            }
        }

        [Fact]
        public void RedactRecord_GivesTheReviewToolTheOrigin()
        {
            string tiff = MakeTiff("record.tif", 1);
            // The origin contains a space. The assertion below shows that it reaches the command
            // line in quotes, just before /file.
            int jobId = _docMgr.DocMgr.RedactRecord(DestTypes.File, "DOC123 AB", tiff, false);

            string args = Call(Job(jobId), "CommonArgs").ToString();
            Assert.StartsWith($"{jobId} /destinations \"File\"", args);
            Assert.EndsWith($" /origin \"DOC123 AB\" /file \"{tiff}\"", args);
        }

        [Fact]
        public void PrintJob_PagesFromThePrinterDriverReachTheReviewTool()
        {
            // The file Report.txt is never written. Only its name reaches the pending job.
            int jobId = _docMgr.DocMgr.RedactFileFromPrinter(DestTypes.File, Path.Combine(_docMgr.Folder, "Report.txt"), false, null, false);
            object job = Job(jobId);
            SetTool(job, _docMgr.ReviewTool());
            // Log lines written from here on are the ones checked below.
            long logStart = LogTail.Length(LogFile);

            // A new GUID in the pipe name keeps this listener apart from those of other tests.
            string pipeName = "DocMgrTests" + Guid.NewGuid().ToString("N");
            try
            {
                using (IDisposable listener = NewListener(pipeName))
                {
                    JobsByPrinterJobId(listener).Add(42, job);    // where "Start job" puts the job it takes, were there a licence
                    // The driver is told the pipe, the document title and printer job 42, then the
                    // two page images to print.
                    var driver = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(Bin, "PrinterDriver.exe")}\" --pipe {pipeName} --document \"Report.txt - Notepad\" 42 \"{MakePage(1)}\" \"{MakePage(2)}\"")
                    {
                        UseShellExecute = false,
                        RedirectStandardOutput = true
                    });
                    // Standard output is read to its end before waiting for the process. Waiting
                    // first could block once the output pipe fills up.
                    string output = driver.StandardOutput.ReadToEnd();
                    if (!driver.WaitForExit(60000)) driver.Kill();

                    // The driver's output lines in order, one per step of the print. Splitting on
                    // both '\n' and '\r' and dropping empty entries handles either kind of line
                    // ending.
                    Assert.Equal(new[]
                    {
                        "Get settings: 3272 bytes", "Check settings: 1", "Set settings: 1",
                        "Start job: 0",     // the spooler named the job and the pending job was taken, but the Review Tool is refused: no licence
                        "End page page1.png: 1", "End page page2.png: 1", "End job: 1"
                    }, output.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries));
                    Assert.Empty(JobsByPrinterJobId(listener)); // ended: not aborted when the driver goes
                }
                // The job keeps the printer job id it was listed under.
                Assert.Equal(42, Property(job, "PrinterJobId"));
                Assert.Contains("Failed to start printer job: System.InvalidOperationException: Please open Sample Redaction Suite and enter a license", LogTail.Since(LogFile, logStart));

                // Printed pages are stored under a path containing "DocMgr/Report/", which tells
                // them apart from other tests' pages.
                List<string> pages = _docMgr.WaitFor("AddPage", 2).Where(p => p.Contains("DocMgr/Report/")).ToList();
                // Each printed page is sent with a total of 0. The job's PageCount reaches 2 only
                // after both pages are in.
                Assert.Equal(new[] { "AddPage 1/0", "AddPage 2/0" }, pages.Select(p => p.Substring(0, 11)));
                Assert.True(File.Exists(pages[1].Substring(12)));
                Assert.Equal(2, Property(job, "PageCount"));
            }
            finally
            {
                SetTool(job, null);
            }
        }

        [Fact]
        public void PrintJob_FromAnUnnamedApplicationStartsAndTheDriversUnendedJobIsAbortedWhenItGoes()
        {
            // Aborts are broadcast to the launchers, so the one served here must be among them.
            _docMgr.AddTestLauncher();
            int aborts;
            // WaitFor counts every "PrintAbort" recorded so far. The earlier count is taken so the
            // test can wait for exactly one more.
            lock (_docMgr.Received) aborts = _docMgr.Received.Count(r => r == "PrintAbort");
            object ended = Job(_docMgr.DocMgr.RedactFileFromPrinter(DestTypes.File, Path.Combine(_docMgr.Folder, "Ended.txt"), false, null, false));
            SetTool(ended, _docMgr.ReviewTool());
            // The second job comes from the pending job queue, as "Start job" would take it, under
            // printer job 47.
            object unended = GetNewJob("Unended.txt - Notepad", 47);
            long logStart = LogTail.Length(LogFile);

            string pipeName = "DocMgrTests" + Guid.NewGuid().ToString("N");
            try
            {
                using (IDisposable listener = NewListener(pipeName))
                {
                    JobsByPrinterJobId(listener).Add(46, ended);
                    JobsByPrinterJobId(listener).Add(47, unended);
                    // The driver gets an empty application name and ends only job 46, without
                    // sending any pages. Job 47 is never ended.
                    var driver = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(Bin, "PrinterDriver.exe")}\" --pipe {pipeName} --app \"\" --document \"Ended.txt - Notepad\" 46")
                    {
                        UseShellExecute = false,
                        RedirectStandardOutput = true
                    });
                    string output = driver.StandardOutput.ReadToEnd();
                    if (!driver.WaitForExit(60000)) driver.Kill();

                    Assert.Contains("End job: 1", output);
                    // The extra abort is for job 47, which is still open when the driver's
                    // connection goes.
                    _docMgr.WaitFor("PrintAbort", aborts + 1);
                    // Both jobs are gone from the listener: 46 was ended and 47 was aborted.
                    Assert.Empty(JobsByPrinterJobId(listener));
                }
                // The start job was read and reached the licence check
                Assert.Contains("Failed to start printer job: System.InvalidOperationException: Please open", LogTail.Since(LogFile, logStart));
            }
            finally
            {
                SetTool(ended, null);
            }
        }

        [Fact]
        public void RedactFile_WithoutAFileNameIsAnUnnamedJob()
        {
            // No file name is given for this job.
            int jobId = _docMgr.DocMgr.RedactFile(DestTypes.File, null, false, null, false, false, null);

            Assert.Equal("Unnamed", DocMgrJob.GetField("BaseFileName", Private).GetValue(Job(jobId)));
        }

        [Fact]
        public void PrintJob_EndedWithoutItsEndJobIsAbortedAndTheLaunchersAreTold()
        {
            _docMgr.AddTestLauncher();
            string source = Path.Combine(_docMgr.Folder, "Unended.txt");
            // An empty source file, so its deletion can be checked at the end.
            File.WriteAllText(source, "");
            // The last argument is true here. The assertion at the end shows that it makes the job
            // delete its source.
            _docMgr.DocMgr.RedactFileFromPrinter(DestTypes.File, source, false, null, true);
            // Takes the pending job just queued and lists it under printer job 44.
            object job = GetNewJob("Unended.txt - Notepad", 44);

            string pipeName = "DocMgrTests" + Guid.NewGuid().ToString("N");
            using (IDisposable listener = NewListener(pipeName))
            {
                JobsByPrinterJobId(listener).Add(44, job);
                // A bare pipe client that connects and is disposed at once, without sending
                // anything. To the listener, the driver has gone.
                using (var driver = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut))
                    driver.Connect(10000);  // and gone without ending the job

                _docMgr.WaitFor("PrintAbort");
                Assert.Empty(JobsByPrinterJobId(listener));
            }
            Assert.False(File.Exists(source));  // the job was to delete its source
        }

        [Fact]
        public void CancelPrinterJob_DropsThePendingJob()
        {
            int jobId = _docMgr.DocMgr.RedactRecordFromPrinter(DestTypes.File, "DOC9 XY", Path.Combine(_docMgr.Folder, "Memo.txt"), false);
            // Cancelled while it is still pending, before any printer job has taken it.
            _docMgr.DocMgr.CancelPrinterJob(jobId);

            object job = GetNewJob("Memo.txt - Notepad", 43);
            // With the pending job dropped, GetNewJob makes a job of its own with a new id.
            Assert.NotEqual(jobId, Property(job, "Id"));
        }

        [Fact]
        public void JobComplete_MarksTheJobDoneAndTellsTheLaunchersOfEachJob()
        {
            _docMgr.AddTestLauncher();
            int jobId = _docMgr.DocMgr.RedactRecord(DestTypes.File, "DOC5 CD", MakeTiff("done.tif", 1), false);
            int nextJobId = _docMgr.DocMgr.RedactRecord(DestTypes.File, "DOC6 CD", MakeTiff("next.tif", 1), false);

            // Both jobs are completed, so the launcher must be told of each one, not only the
            // first.
            _docMgr.DocMgr.JobComplete(jobId, JobResult.Success);
            _docMgr.DocMgr.JobComplete(nextJobId, JobResult.Success);

            _docMgr.WaitFor($"JobComplete {jobId} Success");
            _docMgr.WaitFor($"JobComplete {nextJobId} Success");
            // Only the first job's Completed flag is read. The second job's completion is checked
            // through its launcher message alone.
            Assert.True((bool)DocMgrJob.GetField("Completed", Private).GetValue(Job(jobId)));
        }

        [Fact]
        public void RedactProject_HandsTheProjectToTheWelcomeLauncher()
        {
            _docMgr.AddTestLauncher();
            string project = Path.Combine(_docMgr.Folder, "project.rrproj");
            // Taken before the request, so only Welcome Launcher processes started after this
            // moment are cleaned up below.
            DateTime started = DateTime.Now;

            _docMgr.DocMgr.RedactProject(ProjectSourceType.FileSystem, project);

            // The request must reach the launcher exactly once, with the source type and path
            // unchanged.
            Assert.Equal(new[] { $"RedactProject FileSystem {project}" }, _docMgr.WaitFor("RedactProject"));
            // Reads each process's command line from /proc to find the ones run from this build's
            // folder.
            foreach (Process welcomeLauncher in ProcessLauncher.GetProcessesByName("WelcomeLauncher")
                         .Where(p => p.StartTime >= started && File.ReadAllText($"/proc/{p.Id}/cmdline").Contains(Bin)))
                welcomeLauncher.Kill();     // the one DocMgr started
        }

        [Fact]
        public void ShowHelp_OpensTheHelpPage()
        {
            string opened = Path.Combine(_docMgr.Folder, "opened.txt");
            string browser = Path.Combine(_docMgr.Folder, "browser.sh");
            // A shell script that writes its first argument to opened.txt. It stands in for the
            // browser, so the page the help call opens can be read back.
            File.WriteAllText(browser, $"#!/bin/sh\necho \"$1\" > \"{opened}\"\n");
            Process.Start("chmod", $"+x \"{browser}\"").WaitForExit();
            // Set in this process, which is also where the Document Manager's form runs.
            Environment.SetEnvironmentVariable("BROWSER", browser);

            _docMgr.DocMgr.ShowHelp();

            // Polls for up to 10 seconds for the script to run.
            for (int i = 0; i < 100 && !File.Exists(opened); i++) Thread.Sleep(100);
            string page = File.ReadAllText(opened).Trim();
            // The help page is the en-US page under the help folder next to the assemblies, and it
            // must exist.
            Assert.Equal(Path.Combine(Bin, "help", "en-US", "Objective-Redact.htm"), page);
            Assert.True(File.Exists(page));
        }

        [Fact]
        public void TrayMenu_ListsTheRunningReviewTools()
        {
            int jobId = _docMgr.DocMgr.RedactRecord(DestTypes.File, "DOC7 EF", MakeTiff("menu.tif", 1), false);
            object job = Job(jobId);
            ReviewToolInvocation tool = _docMgr.ReviewTool();
            SetTool(job, tool);
            try
            {
                var menu = _docMgr.Get<ContextMenuStrip>("contextMenuStrip");
                // The menu's Opening handler builds the items. It and the read of the items both
                // run on the form's thread through Invoke.
                var items = (List<ToolStripItem>)_docMgr.Form.Invoke(new Func<List<ToolStripItem>>(() =>
                {
                    Call(_docMgr.Form, "contextMenuStrip_Opening", menu, new System.ComponentModel.CancelEventArgs());
                    return menu.Items.Cast<ToolStripItem>().ToList();
                }));

                Assert.Equal("&Open", items.First().Text);
                Assert.Equal("E&xit", items.Last().Text);
                // The one item whose Tag is this job is shown with the Review Tool's own text.
                Assert.Equal(tool.ToString(), items.Single(item => item.Tag == job).Text);
            }
            finally
            {
                SetTool(job, null);
            }
        }

        [Fact]
        public void TrayExit_ShutsDownTheLaunchersAndCloses()
        {
            _docMgr.AddTestLauncher();
            // A second form, separate from the fixture's, so closing it leaves the running one
            // alone.
            var form = DocMgrFixture.NewForm();
            typeof(MainDocMgrForm).GetField("_trapeze", Private).SetValue(form, new RapidRedactTrapeze()); // as Load makes it
            IntPtr window = form.Handle; // as Application.Run makes it: closing then raises FormClosed
            var tray = (NotifyIcon)typeof(MainDocMgrForm).GetField("notifyIcon", Private).GetValue(form);
            bool trayDisposed = false;
            // Notes when the tray icon is disposed, which closing the form should cause.
            tray.Disposed += (s, e) => trayDisposed = true;

            Call(form, "exitToolStripMenuItem_Click", form, EventArgs.Empty);

            // The launchers are told to shut down with Force set to true.
            _docMgr.WaitFor("ShutDown True");
            Assert.True(form.IsDisposed);
            Assert.False(tray.Visible);
            Assert.True(trayDisposed);
        }
    }

    /// <summary>What a program wrote to its log file since an earlier length of it.</summary>
    internal static class LogTail
    {
        /// <summary>
        /// A missing log counts as length 0, so Since then reads from the start.
        /// </summary>
        public static long Length(string logFile) => File.Exists(logFile) ? new FileInfo(logFile).Length : 0;

        /// <summary>
        /// FileShare.ReadWrite lets the file be read while the logger still has it open for
        /// writing.
        /// </summary>
        public static string Since(string logFile, long start)
        {
            using (var stream = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(start, SeekOrigin.Begin);
                return new StreamReader(stream).ReadToEnd();
            }
        }
    }
}

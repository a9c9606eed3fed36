using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.CSharp;
using OCL_Persist;
using OCL_Trapeze;
using RapidRedact.Licence_dialogs;
using RapidRedact.Processes;
using RapidRedact.SearchTargets;
using ScanReviewTool;
using Xunit;

namespace RapidRedact.Tests
{
    [CollectionDefinition("Review Tool processes", DisableParallelization = true)]
    public class ReviewToolProcessesCollection
    {
    }

    /// <summary>
    /// A stand-in Document Manager process (a program named DocMgr.exe, as the Review Tool looks for it) that
    /// serves DocumentManagerProxy and writes each "job complete" it receives to its output.
    /// </summary>
    public sealed class FakeDocMgr : IDisposable
    {
        /// <summary>
        /// Each line is flushed at once so the test reads it through the redirected pipe without
        /// waiting for a buffer. "ready" is written only after the server is registered. Sleep(-1)
        /// keeps the server up until Dispose kills it.
        /// </summary>
        private const string Source = @"
class FakeDocMgr
{
    static void Main()
    {
        RapidRedact.DocumentManagerProxy.RegisterServer(
            (sender, e) => { System.Console.WriteLine(""JobComplete "" + e.JobID + "" "" + e.Result); System.Console.Out.Flush(); },
            null, null, null, null, null, null, null, null);
        System.Console.WriteLine(""ready""); System.Console.Out.Flush();
        System.Threading.Thread.Sleep(-1);
    }
}";

        private readonly Process _process;
        public readonly BlockingCollection<string> Lines = new BlockingCollection<string>();

        public FakeDocMgr()
        {
            _process = ScanReviewToolTests.StartMono(ScanReviewToolTests.Compile("DocMgr.exe", Source), "", ScanReviewToolTests.MakeTempFolder());
            // Data is null when the stream ends; that is not a line.
            _process.OutputDataReceived += (sender, e) => { if (e.Data != null) Lines.Add(e.Data); };
            _process.BeginOutputReadLine();
            // Waits up to 30 s, and the first line must be "ready". Tests never talk to a server
            // that is not yet registered.
            Assert.True(Lines.TryTake(out string ready, 30000) && ready == "ready", "the stand-in Document Manager did not start");
        }

        public string NextLine(int timeoutMs)
        {
            // Returns null on timeout; a timeout of 0 drains lines without waiting.
            return Lines.TryTake(out string line, timeoutMs) ? line : null;
        }

        public void Dispose()
        {
            // Kill throws on a process that has already exited.
            if (!_process.HasExited) _process.Kill();
            _process.Dispose();
        }
    }

    /// <summary>
    /// The Review Tool. It checks the licence before it opens a document, and here that check refuses; the tests of
    /// its jobs begin just behind it (StartJob), and behind the feature checks that refuse here (the targets file;
    /// its ECM save is tried with the Welcome Launcher's ECM projects), by calling the form's private members.
    /// </summary>
    [Collection("Review Tool processes")]
    public class ScanReviewToolTests : IClassFixture<FakeDocMgr>, IDisposable
    {
        internal static readonly string BinFolder = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string ToolPath = Path.Combine(BinFolder, "ScanReviewTool.exe");
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private readonly FakeDocMgr _docMgr;
        private readonly RegistryRestorer _registry = new RegistryRestorer();
        private readonly string _folder = MakeTempFolder();
        private readonly string _output;

        public ScanReviewToolTests(FakeDocMgr docMgr)
        {
            _docMgr = docMgr;
            // The fixture is shared by the whole class, so a stale "JobComplete" line would
            // otherwise answer this test's NextLine.
            while (_docMgr.NextLine(0) != null) { } // what earlier tests left
            _output = Directory.CreateDirectory(Path.Combine(_folder, "output")).FullName;
            // Set goes through the restorer, so the previous value comes back on Dispose.
            _registry.Set(StickyValue.RegistryKeyPath, "Redacted output", _output); // where finalised documents go
        }

        public void Dispose()
        {
            _registry.Dispose();
        }

        [Fact]
        public void TheLicenceIsCheckedFirstAndWithoutOneNothingIsOpened()
        {
            string tiff = MakePageFile(_folder, "doc.tif", "Smith");
            var form = new MainReviewForm(new ReviewToolCommandLine(new[] { "31", "/destinations", "File", "/autofinalise", "/file", tiff }));
            TrapezePlugin viewer = form.Controls.OfType<TrapezePlugin>().Single();
            bool asked = false;
            // Runs on every idle and cancels the licence dialog once it is visible; otherwise
            // Application.Run would wait for a person. "asked" proves the dialog was shown.
            EventHandler cancel = (sender, e) =>
            {
                Form dialog = Application.OpenForms.OfType<FormEnterSubscription>().FirstOrDefault(f => f.Visible);
                if (dialog != null)
                {
                    asked = true;
                    dialog.DialogResult = DialogResult.Cancel;
                }
            };
            Application.Idle += cancel;
            try
            {
                Application.Run(form);
            }
            finally
            {
                // Removed so later message loops do not run it.
                Application.Idle -= cancel;
            }

            Assert.True(asked);
            Assert.Equal(0, viewer.PageCount);
            Assert.Empty(Directory.GetFiles(_output));
            // A refused job is still reported to the Document Manager, as cancelled.
            Assert.Equal("JobComplete 31 Cancelled", _docMgr.NextLine(30000));
        }

        [Fact]
        public void TheWindowFitsTheScreen()
        {
            var form = PrinterJob("29");
            Rectangle screen = Screen.PrimaryScreen.WorkingArea; // Xvfb's one screen

            Assert.True(form.Width <= screen.Width && form.Height <= screen.Height, $"{form.Size} is larger than {screen.Size}");
            form.Dispose();
        }

        [Fact]
        public void FileJobOpensTheDocumentAndAutoFinalisesItThenDeletesTheSource()
        {
            string tiff = MakePageFile(_folder, "doc.tif", "Smith");
            var form = new MainReviewForm(new ReviewToolCommandLine(new[] { "22", "/destinations", "All", "/autofinalise", "/defaultfolders", "/file", tiff, "/delete" }));

            // Called directly, which skips the licence check; auto-finalising then disposes the
            // form.
            Call(form, "StartJob");
            WaitFor(form, () => form.IsDisposed);

            Assert.Equal("JobComplete 22 Success", _docMgr.NextLine(30000));
            Assert.True(File.Exists(Path.Combine(_output, "R - doc.tif")), "default folders are not licensed: the document goes to the redacted output folder");
            Assert.False(File.Exists(tiff));
        }

        [Fact]
        public void PrinterJobRedactsThePagesSentWithTheTargetsAndFinalisesThem()
        {
            string targets = MakeTargetsFile(_folder, "<RedactionTargets><PlainTextTarget TargetText=\"smith\" WholeWord=\"true\" /></RedactionTargets>");
            var form = PrinterJob("23", "/autofinalise", "/targetsfile", targets);
            // Pages arrive as the Document Manager's events would deliver them: page 1 of 2, then
            // page 2 of 2.
            form.AddPage(null, new AddPageEventArgs(1, 2, MakePageFile(_folder, "page1.tif", "Jones")));
            form.AddPage(null, new AddPageEventArgs(2, 2, MakePageFile(_folder, "page2.tif", "Smith")));
            form.AllPagesSent(null, new AllPagesSentEventArgs(true));

            Call(form, "RedactDocument", Call(form, "ReadTargetsFile"), null); // behind the SearchTargets check
            WaitFor(form, () => form.IsDisposed);

            Assert.Equal("JobComplete 23 Success", _docMgr.NextLine(30000));
            using (var image = new Bitmap(Path.Combine(_output, "R - printed.tif")))
            {
                Assert.Equal(2, image.GetFrameCount(FrameDimension.Page));
                // y = 150 lies within the text line drawn at y = 125. Twenty dark pixels in a row
                // starting at x = 705 are expected only under a redaction box.
                Assert.False(IsBlack(image, TargetLeft + 5, 150), "page 1 has no target");
                image.SelectActiveFrame(FrameDimension.Page, 1);
                Assert.True(IsBlack(image, TargetLeft + 5, 150), "the target's text on page 2 is not blacked out");
                // x = 110 is inside "Invoice", which starts at x = 100.
                Assert.False(IsBlack(image, 110, 150), "text other than the target's is blacked out");
            }
        }

        [Fact]
        public void UnreadableTargetsAreShownAndTheDocumentIsNotAutoFinalised()
        {
            // A missing file and a folder must both give null and exactly one message.
            foreach (string unreadable in new[] { Path.Combine(_folder, "missing.xml"), _folder }) // a missing file; a folder
            {
                var missing = PrinterJob("24", "/autofinalise", "/targetsfile", unreadable);
                Assert.Null(Call(missing, "ReadTargetsFile"));
                Assert.Equal("Redaction Targets", Messages(missing).Single());
                missing.Dispose();
            }

            var form = PrinterJob("25", "/autofinalise", "/targetsfile", MakeTargetsFile(_folder, "<RedactionTargets><PlainTextTarget"));
            form.AddPage(null, new AddPageEventArgs(1, 1, MakePageFile(_folder, "page1.tif", "Smith")));
            Call(form, "RedactDocument", Call(form, "ReadTargetsFile"), null);
            WaitFor(form, () => FinaliseButton(form).Enabled);

            Assert.Equal("Redaction Targets", Messages(form).Single());
            Assert.False(form.IsDisposed);
            // No "JobComplete" within 2 s shows the document was not finalised.
            Assert.Null(_docMgr.NextLine(2000));
            form.Dispose();
        }

        [Fact]
        public void AnIncompleteDocumentIsToldAndNotAutoFinalised()
        {
            var form = PrinterJob("26", "/autofinalise");
            form.AddPage(null, new AddPageEventArgs(1, 2, MakePageFile(_folder, "page1.tif", "Smith")));
            Call(form, "StartJob");
            // Only page 1 of 2 was sent, and false marks the set as incomplete.
            form.AllPagesSent(null, new AllPagesSentEventArgs(false));
            WaitFor(form, () => FinaliseButton(form).Enabled);

            Assert.Equal("Document Incomplete", Messages(form).Single());
            Assert.False(form.IsDisposed);
            Assert.Empty(Directory.GetFiles(_output));
            form.Dispose();
        }

        [Fact]
        public void SearchingAgainReplacesTheTemplatesRedactions()
        {
            var form = PrinterJob("27");
            form.AddPage(null, new AddPageEventArgs(1, 1, MakePageFile(_folder, "page1.tif", "Smith")));
            var template = new Template(Guid.NewGuid(), "Cover", "cover.tif", new List<TemplateRedaction> { new TemplateRedaction("Cover", PageSet.AllPages) });
            TrapezePlugin viewer = form.Controls.OfType<TrapezePlugin>().Single();

            for (int search = 1; search <= 2; search++)
            {
                // Disabled before each search so the wait sees this search end, not the previous
                // one.
                FinaliseButton(form).Enabled = false;
                Call(form, "RedactDocument", new List<SearchTarget>(), template); // behind the Templates check
                WaitFor(form, () => FinaliseButton(form).Enabled);
            }

            // Two searches with a one-redaction template leave a single annotation, so the second
            // search replaced the first.
            Assert.Single(viewer.GetAnnotations(1));
            form.Dispose();
        }

        [Fact]
        public void CompletionMonitorPassesAStatusFromAnotherProcessOnce()
        {
            string sender = Compile("SendStatus.exe", "class SendStatus { static void Main() { RapidRedact.CompletionMonitor.SendNotification(\"ECM:A7\", true); } }");
            using (var monitor = new CompletionMonitor())
            using (Process process = StartMono(sender, "", _folder))
            {
                Assert.True(process.WaitForExit(30000));
                Assert.Equal("ECM:A7", monitor.GetNotification());
                // The second read returns "": a status is passed only once.
                Assert.Equal("", monitor.GetNotification());
            }
        }

        [Fact]
        public void NoJobIdShowsTheCommandLineError()
        {
            // A home folder of its own means the log below exists only if this run wrote it.
            string home = MakeTempFolder();
            using (Process tool = StartMono(ToolPath, "/file doc.tif", home))
            {
                try
                {
                    string logPath = Path.Combine(home, ".local", "share", "RapidRedact", "Logs", "Current", "Review Tool.log");
                    var stopwatch = Stopwatch.StartNew();
                    // Polls until the message is logged, the tool exits, or 60 s pass.
                    while (!(File.Exists(logPath) && File.ReadAllText(logPath).Contains("Please supply a job ID on the command line.")) &&
                           !tool.HasExited && stopwatch.Elapsed.TotalSeconds < 60)
                    {
                        Thread.Sleep(200);
                    }
                    Assert.Contains("Error: Notification title = Review Tool; text = The Review Tool cannot open the document.", File.ReadAllText(logPath));
                }
                finally
                {
                    if (!tool.HasExited) tool.Kill();
                }
            }
        }

        [Fact]
        public void DocMgrGetsTheJobIdAndShutsTheToolDown()
        {
            string home = MakeTempFolder();
            using (Process tool = StartMono(ToolPath, $"24 /destinations \"File\" /file \"{MakePageFile(home, "doc.tif", "Smith")}\"", home))
            {
                try
                {
                    Assert.Equal(24, FindTool(tool).GetJobId()); // while the tool asks for its licence
                }
                finally
                {
                    if (!tool.HasExited) tool.Kill();
                    // Waits until the process is gone before the in-process part starts.
                    tool.WaitForExit();
                }
            }

            var form = PrinterJob("29");
            form.ShutDown(null, new ShutDownEventArgs(false));
            WaitFor(form, () => form.IsDisposed);
            Assert.Null(_docMgr.NextLine(2000)); // the Document Manager ends the job itself
        }

        #region Helpers

        /// <summary>
        /// The name is drawn here, well to the right of "Invoice for John" (drawn from x = 100), so
        /// it can be redacted alone.
        /// </summary>
        private const int TargetLeft = 700;

        internal static string MakeTempFolder()
        {
            // A new GUID folder per call, so runs and tests never share files.
            string folder = Path.Combine(Path.GetTempPath(), "ScanReviewToolTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Compiles a small program against the shared library into a folder of its own.</summary>
        internal static string Compile(string exeName, string source)
        {
            string exePath = Path.Combine(MakeTempFolder(), exeName);
            var parameters = new CompilerParameters(new[] { "System.dll", "System.Runtime.Remoting.dll", Path.Combine(BinFolder, "RapidRedactShared.dll") }, exePath)
            {
                GenerateExecutable = true
            };
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, source);
            // Compile errors are joined into the failure message.
            Assert.False(results.Errors.HasErrors, string.Join("\n", results.Errors.Cast<CompilerError>()));
            return exePath;
        }

        /// <summary>Starts a program under Mono with its own home folder (logs, registry, documents).</summary>
        internal static Process StartMono(string exePath, string arguments, string home)
        {
            // The path is quoted because it may contain spaces.
            var startInfo = new ProcessStartInfo("mono", $"\"{exePath}\" {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = home
            };
            // HOME decides where the program keeps its logs, registry and documents. The removed
            // variables would move those places elsewhere; XDG_DATA_HOME, for example, replaces
            // ~/.local/share.
            startInfo.EnvironmentVariables["HOME"] = home;
            // Compiled programs live in their own folders, so Mono looks for RapidRedactShared.dll
            // and the other assemblies in the test's bin folder.
            startInfo.EnvironmentVariables["MONO_PATH"] = BinFolder;
            foreach (string name in new[] { "MONO_REGISTRY_PATH", "XDG_DATA_HOME", "XDG_CONFIG_HOME" })
                startInfo.EnvironmentVariables.Remove(name);
            return Process.Start(startInfo);
        }

        /// <summary>A Review Tool window for a printer job (its pages come from the Document Manager).</summary>
        private static MainReviewForm PrinterJob(string jobId, params string[] options)
        {
            var form = new MainReviewForm(new ReviewToolCommandLine(
                new[] { jobId, "/destinations", "File", "/printer", "/basefilename", "printed" }.Concat(options).ToArray()));
            // Swapped in by reflection so messages are recorded for Messages() instead of being
            // shown.
            typeof(MainReviewForm).GetField("_notifier", Any).SetValue(form, new WelcomeLauncherTests.RecordingNotifier());
            return form;
        }

        /// <summary>The titles of the messages the form showed.</summary>
        private static List<string> Messages(MainReviewForm form) =>
            ((WelcomeLauncherTests.RecordingNotifier)typeof(MainReviewForm).GetField("_notifier", Any).GetValue(form)).Messages.Select(m => m.Title).ToList();

        /// <summary>
        /// Single throws if the form holds another FlowLayoutPanel or another "Finalise" button.
        /// </summary>
        private static Button FinaliseButton(Form form) =>
            form.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == "Finalise");

        /// <summary>
        /// Matches by name and parameter count only; Single throws if two overloads take the same
        /// number of arguments.
        /// </summary>
        private static object Call(object target, string name, params object[] args) =>
            target.GetType().GetMethods(Any).Single(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(target, args);

        /// <summary>Runs the form's messages until the condition holds (a minute at most).</summary>
        private static void WaitFor(Form form, Func<bool> condition)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition() && stopwatch.Elapsed.TotalSeconds < 60)
            {
                // No Application.Run is running here, so DoEvents processes the form's messages on
                // this thread. The 20 ms sleep keeps the loop from spinning.
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // Checked again after the loop so a timeout fails with this message.
            Assert.True(condition(), "the Review Tool did not get there");
        }

        private static ReviewToolInvocation FindTool(Process tool)
        {
            var stopwatch = Stopwatch.StartNew();
            while (stopwatch.Elapsed.TotalSeconds < 30)
            {
                // Matched by process id so other running Review Tools are ignored. The loop keeps
                // trying until that tool responds, for up to 30 s.
                ReviewToolInvocation invocation = ReviewToolInvocation.GetAll(new MessageBoxNotifier(null))
                    .SingleOrDefault(t => t.ToString() == $"Review Tool in process #{tool.Id}");
                if (invocation != null && invocation.IsResponding) return invocation;
                Thread.Sleep(200);
            }
            throw new TimeoutException("the Review Tool did not answer");
        }

        /// <summary>
        /// A one-page TIFF: "Invoice for John" and, further along the same line, the given name; with the page's text,
        /// as the Document Manager's OCR stores it.
        /// </summary>
        private static string MakePageFile(string folder, string fileName, string name)
        {
            string image = Path.Combine(folder, "image-" + fileName);
            using (var page = new Bitmap(1700, 600))
            using (Graphics graphics = Graphics.FromImage(page))
            using (var font = new Font(FontFamily.GenericSansSerif, 40, GraphicsUnit.Pixel))
            {
                // At 200 dpi the 1700 × 600 bitmap is an 8.5 × 3 inch page.
                page.SetResolution(200, 200);
                graphics.Clear(Color.White);
                graphics.DrawString("Invoice for John", font, Brushes.Black, 100, 125);
                graphics.DrawString(name, font, Brushes.Black, TargetLeft, 125);
                page.Save(image, ImageFormat.Tiff);
            }
            string path = Path.Combine(folder, fileName);
            // The image is copied into a new TIFF with OCR text attached, because the searches
            // read the page's stored text.
            using (TiffDocument source = TiffDocument.OpenExisting(image, false))
            using (TiffDocument document = TiffDocument.CreateNew(path, true))
            using (WinHandle dib = source.GetDibWithoutAnnotations(1, true))
            using (var text = new OcrText(dib))
            {
                document.AppendPage(source, 1, CopyTiffFlags.None, text);
            }
            // Only the finished TIFF is kept.
            File.Delete(image);
            return path;
        }

        private static string MakeTargetsFile(string folder, string xml)
        {
            // A unique name lets one test write several targets files into the same folder.
            string path = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(path, xml);
            return path;
        }

        private static bool IsBlack(Bitmap image, int x, int y)
        {
            // The copy holds only the active frame, so SelectActiveFrame decides which page is
            // read. A brightness below 0.1 counts as black.
            using (var copy = new Bitmap(image))
                return Enumerable.Range(0, 20).All(dx => copy.GetPixel(x + dx, y).GetBrightness() < 0.1);
        }

        #endregion
    }
}

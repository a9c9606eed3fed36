using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.CSharp;
using OCL_Trapeze;
using RapidRedact.Processes;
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
            string folder = ScanReviewToolTests.MakeTempFolder();
            string exePath = Path.Combine(folder, "DocMgr.exe");
            var parameters = new CompilerParameters(new[] { "System.dll", "System.Runtime.Remoting.dll", Path.Combine(ScanReviewToolTests.BinFolder, "RapidRedactShared.dll") }, exePath)
            {
                GenerateExecutable = true
            };
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, Source);
            Assert.False(results.Errors.HasErrors, string.Join("\n", results.Errors.Cast<CompilerError>()));

            _process = ScanReviewToolTests.StartMono(exePath, "", folder);
            _process.OutputDataReceived += (sender, e) => { if (e.Data != null) Lines.Add(e.Data); };
            _process.BeginOutputReadLine();
            Assert.True(Lines.TryTake(out string ready, 30000) && ready == "ready", "the stand-in Document Manager did not start");
        }

        public string NextLine(int timeoutMs)
        {
            return Lines.TryTake(out string line, timeoutMs) ? line : null;
        }

        public void Dispose()
        {
            if (!_process.HasExited) _process.Kill();
            _process.Dispose();
        }
    }

    [Collection("Review Tool processes")]
    public class ScanReviewToolTests : IClassFixture<FakeDocMgr>
    {
        internal static readonly string BinFolder = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string ToolPath = Path.Combine(BinFolder, "ScanReviewTool.exe");

        private readonly FakeDocMgr _docMgr;

        public ScanReviewToolTests(FakeDocMgr docMgr)
        {
            _docMgr = docMgr;
            while (_docMgr.NextLine(0) != null) { } // what earlier tests left
        }

        [Fact]
        public void FileSourceShowsThePagesWithTheTargetsRedactionBoxes()
        {
            string folder = MakeTempFolder();
            string tiff = MakePageFile(folder, "doc.tif", "Smith");
            var cmd = new ReviewToolCommandLine(new[] { "21", "/destinations", "File", "/targetsfile", MakeTargetsFile(folder), "/file", tiff });

            var form = new MainReviewForm(cmd);
            TrapezePlugin viewer = form.Controls.OfType<TrapezePlugin>().Single();
            Button finaliseButton = form.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == "Finalise");
            WinRect[] boxes = null;
            var stopwatch = Stopwatch.StartNew();
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                if (!finaliseButton.Enabled && stopwatch.Elapsed.TotalSeconds < 60) return;
                timer.Stop();
                boxes = viewer.GetAnnotations(1).OfType<RR_RectangleRedactionAnnotation>().Select(a => a.Rect).ToArray();
                form.Close();
            };
            timer.Start();
            Application.Run(form);

            WinRect box = Assert.Single(boxes);
            Assert.True(box.Left >= TargetLeft - 20 && box.Left < TargetLeft + 40 && box.Top < 150 && box.Bottom > 150, $"box {box}");
            Assert.Equal("JobComplete 21 Cancelled", _docMgr.NextLine(30000));
        }

        [Fact]
        public void AutoFinaliseWritesTheRedactedFileIntoTheOutputFolderAndReportsTheJob()
        {
            string home = MakeTempFolder();
            string tiff = MakePageFile(home, "doc.tif", "Smith");
            RunTool(home, $"22 /destinations \"All\" /autofinalise /defaultfolders /targetsfile \"{MakeTargetsFile(home)}\" /file \"{tiff}\" /delete");

            Assert.Equal("JobComplete 22 Success", _docMgr.NextLine(30000));
            string output = Assert.Single(Directory.GetFiles(home, "R - doc.tif", SearchOption.AllDirectories));
            Assert.Equal("Redacted Files", Path.GetFileName(Path.GetDirectoryName(output)));
            Assert.False(File.Exists(tiff));
            using (var image = new Bitmap(output))
            {
                Assert.True(IsBlack(image, TargetLeft + 5, 150), "the target's text is not blacked out");
                Assert.False(IsBlack(image, 110, 150), "text other than the target's is blacked out");
            }
        }

        [Fact]
        public void PrinterSourceBuildsTheDocumentFromThePagesSentAndRedactsIt()
        {
            string home = MakeTempFolder();
            string targets = MakeTargetsFile(home);
            using (Process tool = StartMono(ToolPath, $"23 /destinations \"File\" /autofinalise /defaultfolders /targetsfile \"{targets}\" /printer /basefilename \"printed\"", home))
            {
                try
                {
                    ReviewToolInvocation invocation = FindTool(tool);
                    invocation.AddPageFile(1, 2, MakePageFile(home, "page1.tif", "Jones"));
                    invocation.AddPageFile(2, 2, MakePageFile(home, "page2.tif", "Smith"));
                    invocation.AllPagesSent(true);
                    Assert.True(tool.WaitForExit(90000), "the Review Tool did not finalise");
                }
                finally
                {
                    if (!tool.HasExited) tool.Kill();
                }
            }

            Assert.Equal("JobComplete 23 Success", _docMgr.NextLine(30000));
            string output = Assert.Single(Directory.GetFiles(home, "R - printed.tif", SearchOption.AllDirectories));
            using (var image = new Bitmap(output))
            {
                Assert.Equal(2, image.GetFrameCount(FrameDimension.Page));
                Assert.False(IsBlack(image, TargetLeft + 5, 150), "page 1 has no target");
                image.SelectActiveFrame(FrameDimension.Page, 1);
                Assert.True(IsBlack(image, TargetLeft + 5, 150), "the target's text on page 2 is not blacked out");
            }
        }

        [Fact]
        public void NoJobIdShowsTheCommandLineError()
        {
            string home = MakeTempFolder();
            using (Process tool = StartMono(ToolPath, "/file doc.tif", home))
            {
                try
                {
                    string logPath = Path.Combine(home, ".local", "share", "RapidRedact", "Logs", "Current", "Review Tool.log");
                    var stopwatch = Stopwatch.StartNew();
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
                    ReviewToolInvocation invocation = FindTool(tool);
                    Assert.Equal(24, invocation.GetJobId());
                    invocation.ShutDown(false);
                    Assert.True(tool.WaitForExit(30000), "the Review Tool did not shut down");
                }
                finally
                {
                    if (!tool.HasExited) tool.Kill();
                }
            }
            Assert.Null(_docMgr.NextLine(2000)); // the Document Manager ends the job itself
        }

        #region Helpers

        private const int TargetLeft = 700;

        internal static string MakeTempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ScanReviewToolTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Starts a program under Mono with its own home folder (logs, registry, documents).</summary>
        internal static Process StartMono(string exePath, string arguments, string home)
        {
            var startInfo = new ProcessStartInfo("mono", $"\"{exePath}\" {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = home
            };
            startInfo.EnvironmentVariables["HOME"] = home;
            startInfo.EnvironmentVariables["MONO_PATH"] = BinFolder;
            foreach (string name in new[] { "MONO_REGISTRY_PATH", "XDG_DATA_HOME", "XDG_CONFIG_HOME" })
                startInfo.EnvironmentVariables.Remove(name);
            return Process.Start(startInfo);
        }

        private static void RunTool(string home, string arguments)
        {
            using (Process tool = StartMono(ToolPath, arguments, home))
            {
                if (!tool.WaitForExit(90000)) tool.Kill();
            }
        }

        private static ReviewToolInvocation FindTool(Process tool)
        {
            var stopwatch = Stopwatch.StartNew();
            while (stopwatch.Elapsed.TotalSeconds < 30)
            {
                ReviewToolInvocation invocation = ReviewToolInvocation.GetAll(new MessageBoxNotifier(null))
                    .SingleOrDefault(t => t.ToString() == $"Review Tool in process #{tool.Id}");
                if (invocation != null && invocation.IsResponding) return invocation;
                Thread.Sleep(200);
            }
            throw new TimeoutException("the Review Tool did not answer");
        }

        /// <summary>A one-page TIFF: "Invoice for John" and, further along the same line, the given name.</summary>
        private static string MakePageFile(string folder, string fileName, string name)
        {
            string path = Path.Combine(folder, fileName);
            using (var page = new Bitmap(1700, 600))
            using (Graphics graphics = Graphics.FromImage(page))
            using (var font = new Font(FontFamily.GenericSansSerif, 40, GraphicsUnit.Pixel))
            {
                page.SetResolution(200, 200);
                graphics.Clear(Color.White);
                graphics.DrawString("Invoice for John", font, Brushes.Black, 100, 125);
                graphics.DrawString(name, font, Brushes.Black, TargetLeft, 125);
                page.Save(path, ImageFormat.Tiff);
            }
            return path;
        }

        private static string MakeTargetsFile(string folder)
        {
            string path = Path.Combine(folder, "targets.xml");
            File.WriteAllText(path, "<RedactionTargets><PlainTextTarget TargetText=\"smith\" WholeWord=\"true\" /></RedactionTargets>");
            return path;
        }

        private static bool IsBlack(Bitmap image, int x, int y)
        {
            using (var copy = new Bitmap(image))
                return Enumerable.Range(0, 20).All(dx => copy.GetPixel(x + dx, y).GetBrightness() < 0.1);
        }

        #endregion
    }
}

// Stand-in for the Windows printer driver (a device, not .NET code): the "Objective Redact" printer sends what an
// application prints to the Document Manager over the named pipe \\.\pipe\RapidRedactPipe<session>. This program
// sends one print job as the driver would: it asks for the settings and checks and sets them, then sends
// "Start job", one "End page" for each page image it is given (as a packed bottom-up 24-bit DIB, an empty OCR
// text block, no non-text areas and the printer job ID) and "End job". Each message is a 32-bit code, a 32-bit
// size and a data block of that size, laid out as the Document Manager's PipeMessages classes read them; the
// answer to "Get settings" is its code, the size and the settings block, every other answer is 1 (done) or 0.
// Before "Start job" the job is put in the print spooler's queue (its stand-in, stubs/WinSpool/winspool.c: a file
// $HOME/.winspool/jobs/<job ID> of the printer's and the document's names, the first page's file name if no
// --document is given), as the spooler does when an application prints; it leaves the queue when the driver ends.
//
//     PrinterDriver.exe [--pipe \\.\pipe\NAME] [--app PATH] [--document NAME] <printer job ID> <page image>...
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace PrinterDriver
{
    internal static class Program
    {
        private const int StartJob = 1, EndJob = 2, GetSettings = 7, SetSettings = 8, CheckSettings = 10, EndPage = 0x0f;
        private const int StartJobStringsOffset = 2272;
        private const int EndJobFileNameOffset = 128;

        private static int Main(string[] args)
        {
            var arguments = new List<string>(args);
            string pipeName = TakeOption(arguments, "--pipe") ?? $@"\\.\pipe\RapidRedactPipe{Process.GetCurrentProcess().SessionId}";
            string application = TakeOption(arguments, "--app") ?? @"C:\Windows\System32\notepad.exe";
            string document = TakeOption(arguments, "--document");
            if (arguments.Count < 1)
            {
                Console.Error.WriteLine(@"PrinterDriver.exe [--pipe \\.\pipe\NAME] [--app PATH] [--document NAME] <printer job ID> <page image>...");
                return 2;
            }
            int printerJobId = int.Parse(arguments[0]);
            List<string> pages = arguments.GetRange(1, arguments.Count - 1);
            string queuedJob = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".winspool", "jobs", printerJobId.ToString());
            Directory.CreateDirectory(Path.GetDirectoryName(queuedJob));
            File.WriteAllText(queuedJob, $"Objective Redact\n{document ?? (pages.Count > 0 ? Path.GetFileName(pages[0]) : "")}\n");

            try
            {
                Print(pipeName, application, printerJobId, pages);
            }
            finally
            {
                File.Delete(queuedJob);
            }
            return 0;
        }

        private static void Print(string pipeName, string application, int printerJobId, List<string> pages)
        {
            using (var pipe = new NamedPipeClientStream(".", pipeName.Replace(@"\\.\pipe\", ""), PipeDirection.InOut))
            {
                pipe.Connect(10000);

                byte[] settings = Ask(pipe, GetSettings, new byte[0]);
                Console.WriteLine($"Get settings: {settings.Length} bytes");
                Console.WriteLine($"Check settings: {Send(pipe, CheckSettings, settings)}");
                Console.WriteLine($"Set settings: {Send(pipe, SetSettings, settings)}");
                Console.WriteLine($"Start job: {Send(pipe, StartJob, MakeStartJob(printerJobId, application))}");
                foreach (string page in pages)
                {
                    Console.WriteLine($"End page {Path.GetFileName(page)}: {Send(pipe, EndPage, MakeEndPage(printerJobId, page))}");
                }
                Console.WriteLine($"End job: {Send(pipe, EndJob, MakeEndJob(printerJobId, pages.Count))}");
            }
        }

        private static string TakeOption(List<string> arguments, string name)
        {
            int index = arguments.IndexOf(name);
            if (index < 0 || index + 1 >= arguments.Count)
                return null;
            string value = arguments[index + 1];
            arguments.RemoveRange(index, 2);
            return value;
        }

        private static void Write(Stream pipe, int code, byte[] data)
        {
            var writer = new BinaryWriter(pipe);
            writer.Write(code);
            writer.Write(data.Length);
            writer.Write(data);
            writer.Flush();
        }

        /// <summary>Sends a message and reads its 1 (done) or 0 (failed) answer.</summary>
        private static uint Send(Stream pipe, int code, byte[] data)
        {
            Write(pipe, code, data);
            return new BinaryReader(pipe).ReadUInt32();
        }

        /// <summary>Sends a message whose answer is a message: code, size, data block.</summary>
        private static byte[] Ask(Stream pipe, int code, byte[] data)
        {
            Write(pipe, code, data);
            var reader = new BinaryReader(pipe);
            uint answerCode = reader.ReadUInt32();
            if (answerCode != code)
                throw new InvalidDataException($"Answer code {answerCode} to message {code}");
            int size = (int)reader.ReadUInt32();
            return reader.ReadBytes(size);
        }

        private static byte[] MakeStartJob(int printerJobId, string application)
        {
            byte[] strings = Encoding.ASCII.GetBytes($"Objective Redact\0{application}\0\0");
            var data = new byte[StartJobStringsOffset + strings.Length];
            using (var writer = new BinaryWriter(new MemoryStream(data)))
            {
                writer.Write(printerJobId);
                writer.Write(Process.GetCurrentProcess().Id);
                writer.Write(1);        // job type
                writer.Write(1);        // level
                writer.Write(0L);       // document name (the spooler's)
                writer.Write(0x1000);   // device context
                writer.Write(24);       // bits per pel
            }
            Buffer.BlockCopy(strings, 0, data, StartJobStringsOffset, strings.Length);
            return data;
        }

        private static byte[] MakeEndPage(int printerJobId, string imagePath)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                WriteDib(writer, imagePath);
                writer.Write(4);            // OCR text block: its length only, no text
                writer.Write(0);            // non-text areas
                writer.Write(printerJobId);
            }
            return stream.ToArray();
        }

        private static void WriteDib(BinaryWriter writer, string imagePath)
        {
            using (var image = new Bitmap(imagePath))
            {
                int stride = (image.Width * 3 + 3) / 4 * 4;
                writer.Write(40);
                writer.Write(image.Width);
                writer.Write(image.Height);     // bottom-up rows
                writer.Write((short)1);
                writer.Write((short)24);
                writer.Write(0);                // BI_RGB
                writer.Write(stride * image.Height);
                writer.Write((int)Math.Round(image.HorizontalResolution / 0.0254));
                writer.Write((int)Math.Round(image.VerticalResolution / 0.0254));
                writer.Write(0);
                writer.Write(0);
                var row = new byte[stride];
                for (int y = image.Height - 1; y >= 0; y--)
                {
                    for (int x = 0; x < image.Width; x++)
                    {
                        Color colour = image.GetPixel(x, y);
                        row[x * 3] = colour.B;
                        row[x * 3 + 1] = colour.G;
                        row[x * 3 + 2] = colour.R;
                    }
                    writer.Write(row);
                }
            }
        }

        private static byte[] MakeEndJob(int printerJobId, int pageCount)
        {
            byte[] fileName = Encoding.ASCII.GetBytes($"Job{printerJobId}.spl\0");
            var data = new byte[EndJobFileNameOffset + fileName.Length];
            using (var writer = new BinaryWriter(new MemoryStream(data)))
            {
                writer.Write(printerJobId);
                writer.Write(pageCount);
            }
            Buffer.BlockCopy(fileName, 0, data, EndJobFileNameOffset, fileName.Length);
            return data;
        }
    }
}

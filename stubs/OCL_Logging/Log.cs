// Stand-in for the outside logging library OCL_Logging (Log, LogTimer, LogLevels, LogOutput):
// writes one log file a module under Log.CurrentLogsDirectory.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace OCL_Logging
{
    public enum LogLevels
    {
        Spam, Verbose, Debug, Info, Medium, Nice, Warning, Error, Critical, Audit,
        Information = Info
    }

    public enum LogOutput { File, Console }

    public static class Log
    {
        private static readonly object sync = new object();
        private static readonly Dictionary<string, Stopwatch> timers = new Dictionary<string, Stopwatch>();

        public static LogLevels Level { get; set; } = LogLevels.Info;

        /// <summary>Messages at or above this level are also written to the console.</summary>
        public static LogLevels AlertLevel { get; set; } = LogLevels.Critical;

        public static string ModuleName { get; set; } = Process.GetCurrentProcess().ProcessName;

        /// <summary>The folder of this module's log files; the product keeps its data files beside it.</summary>
        public static string CurrentLogsDirectory
        {
            get
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "RapidRedact", "Logs", "Current");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void Verbose(string message, int libraryCallCount = 0) => Write(LogLevels.Verbose, message);
        public static void Verbose(string message, LogOutput output) => Write(LogLevels.Verbose, message, output);
        public static void Info(string message, int libraryCallCount = 0) => Write(LogLevels.Info, message);
        public static void Warning(string message, int libraryCallCount = 0) => Write(LogLevels.Warning, message);
        public static void Error(string message, int libraryCallCount = 0) => Write(LogLevels.Error, message);
        public static void Error(Exception exception, string message = null, int libraryCallCount = 0)
            => Write(LogLevels.Error, (message == null ? "" : message + ": ") + exception);

        /// <summary>Counts a use of a feature, written to the log.</summary>
        public static void Count(string name = null) => Write(LogLevels.Verbose, "Count: " + (name ?? new StackFrame(1).GetMethod().Name));

        public static void TimingStart(string id)
        {
            lock (sync)
                timers[id] = Stopwatch.StartNew();
        }

        public static void TimingStop(string id)
        {
            Stopwatch watch;
            lock (sync)
                if (!timers.TryGetValue(id, out watch))
                    return;
            Write(LogLevels.Verbose, $"{id}: {watch.ElapsedMilliseconds} ms");
        }

        public static void Write(LogLevels level, string message, LogOutput output = LogOutput.File)
        {
            if (level < Level && level < AlertLevel)
                return;
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{Process.GetCurrentProcess().Id}] {level}: {message}";
            if (output == LogOutput.Console || level >= AlertLevel)
                Console.Error.WriteLine(line);
            if (level < Level)
                return;
            try
            {
                lock (sync)
                    File.AppendAllText(Path.Combine(CurrentLogsDirectory, ModuleName + ".log"), line + Environment.NewLine);
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>Logs how long a block took: using (new LogTimer("name")) { ... }</summary>
    public sealed class LogTimer : IDisposable
    {
        private readonly string name;

        public LogTimer(string name)
        {
            this.name = name;
            Log.TimingStart(name);
        }

        public void Dispose() => Log.TimingStop(name);
    }
}

/*
 * Starts and finds operating-system processes for the application: it runs executables, opens or
 * prints documents with their default handlers, and opens URLs and mail links. It can also bring
 * windows to the front and find copies of a program in the current session. Relative paths are
 * resolved against the directory of the executing assembly. Show and Print share a static map from
 * document path to process, so showing an already-open document raises its window instead of
 * opening it again. On Mono, documents and URLs are opened through xdg-open, and program processes
 * are also matched by reading their command lines from /proc.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using OCL_Logging;

namespace RapidRedact.Processes
{
    /// <summary>
    /// Handles starting processes. 
    /// </summary>
    public class ProcessLauncher
    {
        /// <summary>
        /// Keyed by fully qualified document path. Show adds an entry only when Start reports a new
        /// process, Print overwrites an entry, and Show removes an entry whose process can no
        /// longer be raised. The map is static and has no locking.
        /// </summary>
        private static readonly Dictionary<string, Process> OpenDocProcesses = new Dictionary<string, Process>();
        
        /// <summary>
        /// SetLastError lets a failure code be read with Marshal.GetLastWin32Error. The callers
        /// here ignore that code and only use or discard the bool.
        /// </summary>
        [DllImport("User32.dll", SetLastError = true)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("User32.dll", SetLastError = true)]
        private static extern bool AllowSetForegroundWindow(int processId);
        

        /// <summary>
        /// Run the specified application.
        /// </summary>
        /// <returns>The process if running it succeeded</returns>
        /// <exception cref="ArgumentNullException" />
        /// <exception cref="RapidRedactException" />
        public static Process Run(string appPath, string arguments)
        {
            if (appPath == null) throw new ArgumentNullException(nameof(appPath));
            if (arguments == null) throw new ArgumentNullException(nameof(arguments));

            // Path.Combine returns appPath unchanged when it is already rooted, so only relative
            // paths are tied to the assembly directory.
            string fullyQualifiedPath = GetFullyQualifiedPath(appPath);
            try
            {
                Log.Verbose($"Process launcher: Running application \"{fullyQualifiedPath}\" {arguments}");
                             
                Process process = new Process
                {
                    StartInfo =
                    {
                        FileName = fullyQualifiedPath,
                        Arguments = arguments
                    }
                };
                process.Start();
                Log.Info("Process launcher: Ran application successfully");
                return process;
            }
            catch (Win32Exception ex)
            {
                Log.Error(ex, "ProcessLauncher failed to run application");
                // Win32 launch failures, such as a missing executable, are wrapped with only the
                // file name and the native error code. All other exceptions are logged and
                // rethrown unchanged.
                throw new RapidRedactException(
                    $"Failed to run application \"{Path.GetFileName(appPath)}\"",
                    ex.NativeErrorCode);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "ProcessLauncher failed to run application");
                throw;
            }
        }
        
        /// <summary>
        /// Show (or bring to foreground) the default viewer for the indicated file.
        /// </summary>
        /// <exception cref="ArgumentNullException" />
        /// <exception cref="RapidRedactException" />
        public static void Show(string docPath)
        {
            Show(docPath, ProcessWindowStyle.Normal);
        }

        /// <exception cref="ArgumentNullException" />
        /// <exception cref="RapidRedactException" />
        public static void Show(string docPath, ProcessWindowStyle windowStyle)
        {
            if (docPath == null) throw new ArgumentNullException(nameof(docPath));
            
            Log.Verbose($"Process launcher: Showing document \"{docPath}\"");
            string fullyQualifiedPath = GetFullyQualifiedPath(docPath);

            // A document opened earlier by Show or Print is raised rather than started again,
            // provided its process is still running.
            if (OpenDocProcesses.ContainsKey(fullyQualifiedPath))
            {
                if (SetForegroundOk(OpenDocProcesses[fullyQualifiedPath]))
                {
                    Log.Info("Process launcher: Showed document by bringing to foreground");
                    return;
                }
                else
                {
                    // The stale entry must go before the Add below, because Dictionary.Add throws
                    // on a duplicate key.
                    OpenDocProcesses.Remove(fullyQualifiedPath);
                }
            }
            
            try
            {
                Process process = new Process
                {
                    StartInfo =
                    {
                        FileName = fullyQualifiedPath,
                        Verb = "Open",
                        WindowStyle = windowStyle
                    }
                };
                // Mono cannot shell-execute a document: xdg-open opens it.
                if (Type.GetType("Mono.Runtime") != null)
                {
                    // Replaces the shell-execute start info. The path is passed with forward
                    // slashes and in quotes, so it survives spaces when xdg-open is run directly.
                    process.StartInfo = new ProcessStartInfo("xdg-open", $"\"{fullyQualifiedPath.Replace('\\', '/')}\"") { UseShellExecute = false };
                }

                // Start returns false when no new process was started, for example when the shell
                // hands the file to an already-running viewer. Such documents are not cached, so
                // the next Show launches them again.
                if (process.Start())
                {
                    OpenDocProcesses.Add(fullyQualifiedPath, process);
                }

                Log.Info("Process launcher: Showed document successfully");
            }
            catch (Win32Exception ex)
            {
                // 1155 is the Win32 code for "no application is associated with this file type",
                // so the message points the user at a missing viewer.
                if (ex.NativeErrorCode == 1155)
                {
                    throw new RapidRedactException("Do you have a program for viewing these files?", ex.NativeErrorCode);
                }
                throw new RapidRedactException("Failed to show the document.", ex.NativeErrorCode);
            }
        }

        /// <exception cref="ArgumentNullException" />
        /// <exception cref="RapidRedactException" />
        public static void Print(string docPath)
        {
            if (docPath == null) throw new ArgumentNullException(nameof(docPath));

            Log.Verbose($"Process launcher: Printing document \"{docPath}\"");
            string fullyQualifiedPath = GetFullyQualifiedPath(docPath);
            
            try
            {
                Process process = new Process
                {
                    StartInfo =
                    {
                        FileName = fullyQualifiedPath,
                        Verb = "Print",
                        WindowStyle = ProcessWindowStyle.Normal
                    }
                };

                process.Start();
                // The indexer overwrites any cached process for the same path, so a later Show of
                // this document tries to raise the printing process.
                OpenDocProcesses[fullyQualifiedPath] = process;
                Log.Info("Process launcher: Printed document successfully");
            }
            catch (Win32Exception ex)
            {
                throw new RapidRedactException("Failed to print the document.", ex.NativeErrorCode);
            }
        }

        /// <summary>
        /// Return the first existing instance of the named process or <c>null</c> if
        /// the process doesn't exist.
        /// </summary>
        public static Process GetExistingInstance(string name)
        {
            List<Process> list = GetProcessesByName(name);
            if (list.Count == 0)
            {
                return null;
            }

            // The first match comes from the base-name list, then the hosted-name list, then the
            // Mono matches.
            return list.First();
        }
        
        /// <summary>
        /// Returns the operating system process, other than this one, that is a copy
        /// of this program or <c>null</c> if there isn't one.
        /// </summary>
        public static Process GetOtherInstanceOfThisProgram()
        {
            Process currentProcess = Process.GetCurrentProcess();
            foreach (Process process in GetProcessesByName(currentProcess.ProcessName))
            {
                // Compared by Id because this process itself is among those returned for its own
                // name.
                if (process.Id != currentProcess.Id) return process;
            }
            return null;
        }

        public static List<Process> GetProcessesByName(string name)
        {
            // Restricts results to the caller's session, so copies run by other logged-on users
            // are not counted.
            int sessionId = Process.GetCurrentProcess().SessionId;
            // For example, "ScanReviewTool" and "ScanReviewTool.vshost" both produce the pair
            // ("ScanReviewTool", "ScanReviewTool.vshost"), so either form finds both kinds of
            // process.
            GetProcessNames(name, out string baseName, out string hostedName);

            List<Process> result = new List<Process>();
            foreach (Process process in Process.GetProcessesByName(baseName))
            {
                if(process.SessionId == sessionId) result.Add(process);
            }
            foreach (Process process in Process.GetProcessesByName(hostedName))
            {
                if (process.SessionId == sessionId) result.Add(process);
            }
            // Under Mono every program is a process named "mono" (or "mono-sgen"): its .exe is on its command line.
            if (Type.GetType("Mono.Runtime") != null)
            {
                foreach (Process process in Process.GetProcesses())
                {
                    // The Id check keeps a process already found by name from being added twice.
                    if (process.SessionId == sessionId && IsMonoRunning(process, baseName) && result.All(p => p.Id != process.Id)) result.Add(process);
                }
            }
            return result;
        }

        private static bool IsMonoRunning(Process process, string name)
        {
            try
            {
                if (!process.ProcessName.StartsWith("mono")) return false;
                // /proc cmdline holds NUL-separated arguments. Skipping argv[0] (the mono binary)
                // and any runtime options starting with '-' leaves the program path, for example
                // "mono\0--debug\0/opt/app/Tool.exe\0" gives "/opt/app/Tool.exe".
                string exe = File.ReadAllText($"/proc/{process.Id}/cmdline").Split('\0').Skip(1).FirstOrDefault(arg => !arg.StartsWith("-"));
                return exe != null && string.Equals(Path.GetFileName(exe), name + ".exe", StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // A process that has exited, or a cmdline file that cannot be read, counts as "not
                // this program" rather than failing the whole search.
                return false;
            }
        }

        /// <summary>
        /// Bring process to the foreground, but only if the user hasn't closed the window. Our
        /// preference is not to interfere with the user, so if they have closed it then we don't
        /// try to bring it to the foreground again. Returns whether it's okay to try to raise the
        /// process.
        /// </summary>
        public static bool SetForegroundOk(Process process)
        {
            // Returns false, without trying, for a process that has exited or whose state cannot
            // be read. Otherwise it returns true even when the Win32 calls fail without throwing,
            // because their bool results are ignored.
            if (process == null) throw new ArgumentNullException(nameof(process));

            try
            {
                if (process.HasExited) return false;
            }
            catch (Exception ex)
            {
                Log.Warning($"Failed to foreground process {process.Id}, cannot determine if it has exited: {ex.Message}");
                return false;
            }

            try
            {

                // Granting the target process foreground rights first helps SetForegroundWindow
                // succeed.
                AllowSetForegroundWindow(process.Id);
                SetForegroundWindow(process.MainWindowHandle);
                return true;
            }
            catch (Exception ex)
            {
                Log.Info($"Failed to foreground process {process}: {ex.Message}");
                return false;
            }
        }

        public static void Browse(string url, Control control)
        {
            // The wait cursor is restored in finally, but launch exceptions still propagate to the
            // caller.
            control.Cursor = Cursors.WaitCursor;
            try
            {
                // Mono cannot shell-execute a URL: xdg-open opens it, given a scheme (it takes "www.…" for a file).
                if (Type.GetType("Mono.Runtime") != null)
                {
                    string address = Uri.TryCreate(url, UriKind.Absolute, out _) ? url : "http://" + url;
                    Process.Start(new ProcessStartInfo("xdg-open", $"\"{address}\"") { UseShellExecute = false });
                }
                else
                {
                    // On Windows the URL is handed to the shell, which opens the default browser.
                    Process.Start(url);
                }
            }
            finally
            {
                control.Cursor = Cursors.Default;
            }
        }

        public static void SendMail(string emailAddress, Control control, IWin32Window owner)

        {
            control.Cursor = Cursors.WaitCursor;
            try
            {
                // The mailto: URI opens the default mail client. Unlike Browse, failures are
                // reported to the user here and not rethrown.
                Process.Start($"mailto:{emailAddress}");
            }
            catch (Exception e)
            {
                Notifier.ShowError("Create Mail", e,
                    "Failed to create email; is email configured on this computer?", owner);
            }
            finally
            {
                control.Cursor = Cursors.Default;
            }
        }

        public static bool TrySetForegroundWindow(Form form)
        {
            try
            {
                return SetForegroundWindow(form.Handle);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to set foreground window.");
                return false;
            }
        }

        private static string GetFullyQualifiedPath(string docPath)
        {
            return Path.Combine(GetAssemblyDirectory(), docPath);
        }
        
        protected static string GetAssemblyDirectory()
        {
            // This is the folder of the assembly containing this class, which can differ from the
            // process's working directory.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
        
        /// <summary>
        /// A name ending in ".vshost" gives its stripped form as the base name; any other name is
        /// the base name and gets ".vshost" appended for the hosted name.
        /// </summary>
        private static void GetProcessNames(string name, out string baseName, out string hostedName)
        {
            if (name.EndsWith(".vshost"))
            {
                baseName = name.Substring(0, name.Length - ".vshost".Length);
                hostedName = name;
            }
            else
            {
                baseName = name;
                hostedName = name + ".vshost";
            }
        }
    }
}

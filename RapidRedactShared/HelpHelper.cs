/*
 * Opens the application's help, either as a specific topic page in the user's default web browser
 * or as the localized help index. ShowHelpPage finds the browser executable through the registry,
 * then builds a file URL under the help folder next to the executing assembly. If no browser can
 * be found or no page is requested, it launches the index HTML file through ProcessLauncher
 * instead. The help folder comes from the configured language setting, and only Canadian French
 * has its own folder.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using OCL_Logging;
using RapidRedact.Processes;

namespace RapidRedact
{
    public static class HelpHelper
    {
        public static readonly string SearchableRedactedOutputPage = "Finalisation/SearchableRedactedOutput";

        /// <summary>
        /// An empty page, or any registry lookup that yields a null browser path, routes to the
        /// index. Exceptions from either route are logged with the topic name and rethrown to the
        /// caller.
        /// </summary>
        public static void ShowHelpPage(string page = "")
        {
            try
            {
                string browserPath = GetBrowserExePath();
                if (string.IsNullOrEmpty(browserPath) || string.IsNullOrEmpty(page))
                {
                    Log.Count("ShowHelp");
                    ShowHelp();
                    return;
                }

                Log.Count($"ShowHelpPage-{page}");

                string pageUrl = GetPageUrl(page);
                Process.Start(browserPath, pageUrl);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"An error occurred when attempting to show help topic: {page}");

                // ReSharper disable once PossibleIntendedRethrow
                throw;
            }
        }

        private static string GetPageUrl(string page)
        {
            var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var indexPathProper = GetIndexFolderPath();
            path = Path.Combine(path, indexPathProper);
            path = path.Replace(" ", "%20");
            return $"file:///{path}/Content/{page}.htm".Replace("\\", "/");
        }

        private static string GetIndexFolderPath()
        {
            var indexPath = "help\\en-US";
            // A setting of Default defers to the current culture. Any locale other than fr-CA,
            // whether configured or taken from the culture, falls back to en-US.
            var value = Settings.RedactLanguageLocaleCode;
            var locale = value == "Default"
                ? CultureInfo.CurrentCulture.Name
                : value;
            if (locale == "fr-CA")
            {
                indexPath = $"help\\{locale}";
            }

            return indexPath;
        }

        private static string GetIndexHtmlPath()
        {
            var index = "Objective-Redact.htm";
            var indexPath = GetIndexFolderPath();
            return $"{indexPath}\\{index}";
        }

        private static void ShowHelp()
        {
            ProcessLauncher.Show(GetIndexHtmlPath(), ProcessWindowStyle.Maximized);
        }

        private static string GetBrowserExePath()
        {
            var progIdPath = @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice";
            var progIdValue = string.Empty;

            // Note: this is only storing the default browser's ProgId
            using (RegistryKey progIdKey = Registry.CurrentUser.OpenSubKey(progIdPath))
            {
                if (progIdKey == null)
                {
                    Log.Error("Unable to get browser exe path as user choice key is null");
                    return null;
                }

                var progId = progIdKey.GetValue("Progid");
                if (progId == null)
                {
                    Log.Error("Unable to get browser exe path as ProgId is null");
                    return null;
                }

                progIdValue = progId.ToString();
            }

            // The ProgId read from the current user's http UserChoice key names a ClassesRoot key,
            // whose shell\open\command default value holds the browser command line.
            var classesRootPath = $@"{progIdValue}\shell\open\command";
            using (RegistryKey pathKey = Registry.ClassesRoot.OpenSubKey(classesRootPath))
            {
                if (pathKey == null)
                {
                    Log.Error("Unable to get browser exe path as pathKey is null");
                    return null;
                }

                try
                {
                    //trim off command line arguments, i.e. -- "C:\Program Files\Mozilla Firefox\firefox.exe" -osint -url "%1",,  0  0 
                    var path = pathKey.GetValue(null).ToString().ToLower().Replace("\"", "");
                    if (!path.EndsWith(".exe"))
                    {
                        // Keeps everything up to and including the last .exe, so c:\browser\b.exe
                        // --single-argument %1 becomes c:\browser\b.exe.
                        path = path.Substring(0, path.LastIndexOf(".exe", StringComparison.Ordinal) + 4);
                        // Constructing a FileInfo throws on a malformed path, so a bad cut ends in
                        // the catch with a null result.
                        var _ = new FileInfo(path);
                    }

                    return path;
                }
                catch
                {
                    Log.Error("Unable to get browser exe path, registry value set incorrectly or unrecognized browser");
                    return null;
                }
            }
        }
    }
}

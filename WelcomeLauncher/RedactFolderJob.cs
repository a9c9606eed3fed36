/*
 * Tracks progress of redacting the files that sit directly inside one folder. Callers read
 * NextFilePath, record that file's outcome with MarkFileRedacted, MarkFileSkipped or
 * MarkFileDeleteFailed, and repeat until it returns null. Each query rescans the folder instead of
 * caching a list. Outcomes are kept as lowercased file names in three lists. The last query
 * decides _completed, and on Dispose that flag chooses between deleting and writing the job file
 * that lives beside the documents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using OCL_Logging;

namespace WelcomeLauncher
{
    internal class RedactFolderJob : IDisposable
    {
        /// <summary>
        /// Makes Dispose run its delete-or-write step at most once; Dispose also suppresses the
        /// finalizer.
        /// </summary>
        private bool _disposed;
        private string _documentFolderPath;
        private string _jobFilePath;
        /// <summary>
        /// Set only by GetNextFilePath and GetCountOfUnredactedFiles; it stays false until one of
        /// them runs, and becomes true only when a scan finds no remaining file.
        /// </summary>
        private bool _completed;
        private List<string> _redactedFileNames;
        private List<string> _skippedFileNames;
        private List<string> _deleteFailedFileNames;

        /// <summary>
        /// The job file sits inside the document folder itself, which is why IsUnredactedFile
        /// excludes it by name.
        /// </summary>
        private const string JobFileName = "Redacted file list.dat";

        public static bool Exists(string folderPath)
        {
            return File.Exists(GetJobFilePath(folderPath));
        }

        public RedactFolderJob(string folderPath, bool resume)
        {
            // A path naming an existing file is rejected. A folder that does not exist is
            // accepted, and later queries then find no files.
            if (File.Exists(folderPath))
            {
                throw new ArgumentException(
                    string.Format(WelcomeLauncherStrings.RedactFolderJob_FolderRedactError, folderPath),
                    "folderPath");
            }

            _documentFolderPath = GetCanonicalFolderPath(folderPath);
            // Built from the path as passed, not from the canonical form.
            _jobFilePath = GetJobFilePath(folderPath);
            InitialiseFileLists(resume);
        }

        /// <summary>
        /// Appending a dummy file name and taking its directory gives a full path with no trailing
        /// separator, so IncludesFile can compare strings directly. For example, C:\Docs\ and
        /// C:\Docs\sub\.. both become C:\Docs.
        /// </summary>
        private string GetCanonicalFolderPath(string folderPath)
        {
            return Path.GetDirectoryName(Path.GetFullPath(Path.Combine(folderPath, "readme.txt")));
        }

        public string NextFilePath
        {
            get { return GetNextFilePath(); }
        }

        /// <summary>
        /// Only direct children match. For folder C:\Docs, c:\docs\a.pdf is included because case
        /// is ignored, but C:\Docs\sub\b.pdf is not.
        /// </summary>
        public bool IncludesFile(string filePath)
        {
            return string.Equals(
                Path.GetDirectoryName(Path.GetFullPath(filePath)),
                _documentFolderPath,
                StringComparison.CurrentCultureIgnoreCase);
        }

        public void MarkFileRedacted(string filePath)
        {
            if (!IncludesFile(filePath))
            {
                Log.Warning(string.Format("Did not mark file \"{0}\" redacted; not in job's folder \"{1}\"", filePath, _documentFolderPath), 1);
                return;
            }

            string fileName = Path.GetFileName(filePath);
            // Stores the name, not the path, lowercased the same way IsUnredactedFile compares.
            // Nothing checks for duplicates, so marking a file twice counts it twice.
            _redactedFileNames.Add(fileName.ToLower());
        }

        public void MarkFileSkipped(string filePath)
        {
            if (!IncludesFile(filePath))
            {
                Log.Warning(string.Format("Did not mark file \"{0}\" skipped; not in job's folder \"{1}\"", filePath, _documentFolderPath), 1);
                return;
            }

            string fileName = Path.GetFileName(filePath);
            _skippedFileNames.Add(fileName.ToLower());
        }

        public void MarkFileDeleteFailed(string filePath)
        {
            if (!IncludesFile(filePath))
            {
                Log.Warning(string.Format("Did not mark file \"{0}\" delete failed; not in job's folder \"{1}\"", filePath, _documentFolderPath), 1);
                return;
            }

            string fileName = Path.GetFileName(filePath);
            _deleteFailedFileNames.Add(fileName.ToLower());
        }

        public bool FolderExists
        {
            get { return Directory.Exists(_documentFolderPath); }
        }

        public int RemainingFileCount
        {
            // Rescans the folder on every read and, like NextFilePath, updates _completed.
            get { return GetCountOfUnredactedFiles(); }
        }

        public int RedactedFileCount
        {
            get { return _redactedFileNames.Count; }
        }

        public int SkippedFileCount
        {
            get { return _skippedFileNames.Count; }
        }

        public int NotDeletedFileCount
        {
            get { return _deleteFailedFileNames.Count; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~RedactFolderJob()
        {
            Dispose(false);
        }

        /// <summary>
        /// The Dispose and finalizer paths take the same step. If no query has run, _completed is
        /// still false, so WriteJobFile is called.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            // A finished job removes its job file; an unfinished one goes to WriteJobFile instead.
            if (_completed)
            {
                DeleteJobFile();
            }
            else
            {
                WriteJobFile();
            }

            _disposed = true;
        }

        private static string GetJobFilePath(string folderpath)
        {
            return Path.Combine(folderpath, JobFileName);
        }

        private void InitialiseFileLists(bool resume)
        {
            if (resume)
            {
                ReadJobFile();
                return;
            }

            // Without resume, any leftover job file is deleted before the lists start empty.
            DeleteJobFile();
            _redactedFileNames = new List<string>();
            _skippedFileNames = new List<string>();
            _deleteFailedFileNames = new List<string>();
        }

        private string GetNextFilePath()
        {
            // Returns the first eligible file in Directory.GetFiles order, which is not guaranteed
            // to be sorted; null means none remain and also marks the job completed.
            foreach (string filePath in DocumentFilePaths)
            {
                if (IsUnredactedFile(filePath))
                {
                    _completed = false;
                    return filePath;
                }
            }

            _completed = true;
            return null;
        }

        private int GetCountOfUnredactedFiles()
        {
            int count = 0;
            foreach (string filePath in DocumentFilePaths)
            {
                if (IsUnredactedFile(filePath))
                {
                    count++;
                }
            }

            // A count of zero marks completion; any other count clears it.
            _completed = count == 0;
            return count;
        }

        private string[] DocumentFilePaths
        {
            get
            {
                try
                {
                    // Lists top-level files only; subfolders are not searched.
                    return Directory.GetFiles(_documentFolderPath);
                }
                catch (DirectoryNotFoundException)
                {
                    // If the folder is removed mid-job, no files are found, so NextFilePath
                    // returns null and the job counts as completed. Other IO errors propagate.
                    return new string[0];
                }
            }
        }

        private bool IsUnredactedFile(string path)
        {
            // A file that was listed but has since been deleted is ignored.
            if (!File.Exists(path))
            {
                return false;
            }

            if (IsSystemFile(path))
            {
                return false;
            }

            string fileName = Path.GetFileName(path);
            // GetFileName returns null only for a null path.
            if (fileName == null)
            {
                throw new ArgumentOutOfRangeException("path", path, "Failed to get file name from path.");
            }

            // ToLower uses the current culture, matching how the Mark methods stored names.
            fileName = fileName.ToLower();

            // Delete-failed names are not checked here, so only redacted and skipped marks take a
            // file out of the queue.
            if (_redactedFileNames.Contains(fileName))
            {
                return false;
            }

            if (_skippedFileNames.Contains(fileName))
            {
                return false;
            }

            if (fileName == JobFileName.ToLower())
            {
                return false;
            }

            return true;
        }

        private static bool IsSystemFile(string path)
        {
            FileInfo fileInfo = new FileInfo(path);
            // Tests the System bit alone. For example, a Hidden|System file is excluded, but a
            // file marked only Hidden is not.
            return (fileInfo.Attributes & FileAttributes.System) == FileAttributes.System;
        }

        private void ReadJobFile()
        {
            _redactedFileNames = new List<string>();
            _skippedFileNames = new List<string>();
            _deleteFailedFileNames = new List<string>();
        }

        private void WriteJobFile()
        {
        }

        private void DeleteJobFile()
        {
            try
            {
                // File.Delete does not throw when the file is absent. Other failures are logged
                // and swallowed, so construction and Dispose carry on.
                File.Delete(_jobFilePath);
            }
            catch (Exception ex)
            {
                Log.Warning(string.Format("Failed to delete job file: {0}", ex.Message), 1);
            }
        }
    }
}

namespace WelcomeLauncher
{
    /// <summary>
    /// A redaction job that this launcher sent to the Document Manager: the job ID that the Document
    /// Manager gave it and the file it redacts, remembered until the job completes.
    /// </summary>
    public class LauncherJob
    {
        private LauncherJob(int id, string filePath, bool isDefaultFoldersJob)
        {
            ID = id;
            FilePath = filePath;
            IsDefaultFoldersJob = isDefaultFoldersJob;
        }

        public int ID { get; }

        public string FilePath { get; }

        /// <summary>True if the file is one of the default folders' input folder (redacted with the default folders).</summary>
        public bool IsDefaultFoldersJob { get; }

        /// <summary>True if the job has no file of its own (its pages come from the scanner).</summary>
        public bool IsScanJob => FilePath == null;

        public static LauncherJob MakeFileJob(int id, string filePath)
        {
            return new LauncherJob(id, filePath, false);
        }

        public static LauncherJob MakeDefaultFoldersJob(int id, string filePath)
        {
            return new LauncherJob(id, filePath, true);
        }

        /// <summary>The same job sent again (e.g. with a password) under its new job ID.</summary>
        public static LauncherJob RemakeJob(int id, LauncherJob job)
        {
            return new LauncherJob(id, job.FilePath, job.IsDefaultFoldersJob);
        }

        public override string ToString()
        {
            return string.Format("{0} job {1} \"{2}\"", IsDefaultFoldersJob ? "Default folders" : "File", ID, FilePath);
        }
    }
}

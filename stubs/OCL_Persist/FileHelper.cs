// Stand-in for the outside persistence library OCL_Persist: FileHelper (file name and deletion helpers) and
// TempFileHelper (a private folder of temporary files under the system temp folder, deleted on Dispose).
using System;
using System.IO;
using System.Linq;
using OCL_Logging;

namespace OCL_Persist
{
    public static class FileHelper
    {
        /// <summary>Characters Windows does not allow in file names; they are kept out on every platform.</summary>
        private static readonly char[] InvalidFileNameChars =
            "<>:\"/\\|?*".Concat(Enumerable.Range(0, 32).Select(i => (char)i)).ToArray();

        /// <summary>Deletes a file (even a read-only one) if it is there.</summary>
        public static void DeleteFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return;
            }
            File.SetAttributes(filePath, FileAttributes.Normal);
            File.Delete(filePath);
        }

        /// <summary>
        /// Reserves a name for a new file in the folder by creating it empty: fileName itself if free,
        /// else "name (2).ext", "name (3).ext" and so on. Creates the folder if need be.
        /// </summary>
        public static string CreateUniqueFilePath(string folderPath, string fileName)
        {
            Directory.CreateDirectory(folderPath);
            string name = Path.GetFileNameWithoutExtension(fileName);
            string extension = Path.GetExtension(fileName);
            for (int number = 1; ; number++)
            {
                string candidate = Path.Combine(folderPath, number == 1 ? fileName : $"{name} ({number}){extension}");
                try
                {
                    using (new FileStream(candidate, FileMode.CreateNew, FileAccess.Write))
                    {
                        return candidate;
                    }
                }
                catch (IOException) when (File.Exists(candidate) || Directory.Exists(candidate))
                {
                }
            }
        }

        /// <summary>Makes a file name from any text by replacing characters not allowed in file names with '_'.</summary>
        public static string GetValidFileName(string name)
        {
            string valid = new string(name.Select(c => InvalidFileNameChars.Contains(c) ? '_' : c).ToArray()).Trim();
            return valid.Length == 0 ? "_" : valid;
        }
    }

    public class TempFileHelper : IDisposable
    {
        /// <param name="folderName">The folder, relative to <see cref="RootFolderPath"/>; '\' separates folders.</param>
        public TempFileHelper(string folderName)
        {
            FolderPath = Path.Combine(RootFolderPath, folderName.Replace('\\', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(FolderPath);
        }

        public static string RootFolderPath => Path.GetTempPath();

        public string FolderPath { get; }

        /// <summary>Creates an empty file of (about) that name in the folder and gives its path.</summary>
        public string CreateFile(string fileName)
        {
            return FileHelper.CreateUniqueFilePath(FolderPath, fileName);
        }

        /// <summary>Deletes the folder and all in it; gives up, logging why, on files it can't delete.</summary>
        public void Dispose()
        {
            DeleteTempFolder(FolderPath);
        }

        /// <summary>Deletes a folder under <see cref="RootFolderPath"/> and everything in it.</summary>
        protected static void DeleteTempFolder(string folderPath)
        {
            string root = Path.GetFullPath(RootFolderPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string folder = Path.GetFullPath(folderPath);
            if (!folder.StartsWith(root, StringComparison.OrdinalIgnoreCase) || folder.Length <= root.Length)
            {
                throw new ArgumentException($"\"{folderPath}\" is not a folder under the temporary files folder.");
            }
            try
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Log.Warning($"Failed to delete temporary folder \"{folder}\": {e.Message}");
            }
        }
    }
}

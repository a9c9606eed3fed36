/*
 * Small helpers used by integrations: classifying a file extension into an initial project item
 * status, creating a scratch folder beside the shared temp root, and turning a string into a
 * usable file name. Video and audio extensions are marked Unsupported and every other extension
 * Unprocessed.
 */
using System;
using System.IO;

namespace RapidRedact
{
    public static class IntegrationsHelper
    {
        /// <summary>
        /// Leading dots are trimmed and case is lowered, so .MP4, ..mp4 and mp4 all match. An empty
        /// or unlisted extension yields Unprocessed, and a null argument throws.
        /// </summary>
        public static ProjectItemStatus GetDefaultProjectItemStatus(string extension)
        {
            extension = extension.TrimStart('.').ToLower();
            switch (extension)
            {
                case "webm":
                case "mkv":
                case "flv":
                case "vob":
                case "ogv":
                case "ogg":
                case "drc":
                case "gif":
                case "gifv":
                case "mng":
                case "avi":
                case "mts":
                case "m2ts":
                case "mov":
                case "qt":
                case "wmv":
                case "yuv":
                case "rm":
                case "rmvb":
                case "asf":
                case "amv":
                case "mp4":
                case "m4p":
                case "m4v":
                case "mpg":
                case "mp2":
                case "mpeg":
                case "mpe":
                case "mpv":
                case "m2v":
                case "svi":
                case "3gp":
                case "3g2":
                case "mxf":
                case "roq":
                case "nsv":
                case "f4v":
                case "f4p":
                case "f4a":
                case "f4b":
                    return ProjectItemStatus.Unsupported;

                case "aa":
                case "aac":
                case "aax":
                case "act":
                case "aiff":
                case "amr":
                case "ape":
                case "au":
                case "awb":
                case "dct":
                case "dss":
                case "dvf":
                case "flac":
                case "gsm":
                case "iklax":
                case "ivs":
                case "m4a":
                case "m4b":
                case "mmf":
                case "mp3":
                case "mpc":
                case "msv":
                case "nmf":
                case "nsf":
                case "oga":
                case "mogg":
                case "opus":
                case "ra":
                case "raw":
                case "sln":
                case "tta":
                case "voc":
                case "vox":
                case "wav":
                case "wma":
                case "wv":
                case "8svx":
                    return ProjectItemStatus.Unsupported;

                default:
                    return ProjectItemStatus.Unprocessed;
            }
        }

        public static string GetTempDirPath(string tag)
        {
            // The tag is joined to the root with a space rather than a path separator, so the
            // folder is a sibling of the root: root C:\Temp\Redact and tag Export give
            // C:\Temp\Redact Export. An existing folder is reused as is.
            var workingDir = $"{RapidRedactTempFileHelper.RootFolder} {tag}";
            if (!Directory.Exists(workingDir))
            {
                Directory.CreateDirectory(workingDir);
            }

            return workingDir;
        }

        public static string MakeSafeFileName(string fileName)
        {
            var invalidChars = Path.GetInvalidFileNameChars();
            var pos = fileName.IndexOfAny(invalidChars);
            // Each pass replaces every occurrence of the first invalid character found, then
            // searches again until none remain. For example, a:b?c becomes a b c, and the length
            // never changes.
            while (pos >= 0)
            {
                var c = fileName[pos];
                fileName = fileName.Replace(c, ' ');
                pos = fileName.IndexOfAny(invalidChars);
            }

            return fileName;
        }
    }
}

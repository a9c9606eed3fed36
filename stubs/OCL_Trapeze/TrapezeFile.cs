// Stand-in for OCL_Trapeze.TrapezeFile: tells a document's type from its first bytes, then its extension.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace OCL_Trapeze
{
    public static class TrapezeFile
    {
        private static readonly string[] OfficeExtensions =
        {
            ".doc", ".docx", ".docm", ".dot", ".dotx", ".xls", ".xlsx", ".xlsm", ".ppt", ".pptx", ".pptm",
            ".rtf", ".odt", ".ods", ".odp"
        };

        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".bmp", ".gif" };

        public static DocumentTypes GetDocumentType(string filePath)
        {
            byte[] head = new byte[8];
            int read;
            try
            {
                using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    read = stream.Read(head, 0, head.Length);
            }
            catch (FileNotFoundException ex)
            {
                throw new TrapezeException($"File not found: {filePath}", 2, ex);
            }
            catch (IOException ex)
            {
                throw new TrapezeException($"Cannot read {filePath}: {ex.Message}", TrapezeRRError.FileInUse, ex);
            }

            string extension = Path.GetExtension(filePath).ToLowerInvariant();
            string ascii = Encoding.ASCII.GetString(head, 0, read);

            if (read >= 4 && ((head[0] == 'I' && head[1] == 'I' && head[2] == 42 && head[3] == 0) ||
                              (head[0] == 'M' && head[1] == 'M' && head[2] == 0 && head[3] == 42)))
                return DocumentTypes.Tiff;
            if (ascii.StartsWith("%PDF"))
                return DocumentTypes.Pdf;
            if (ascii.StartsWith("{\\rtf"))
                return DocumentTypes.OfficeDocument;
            bool zipOrOle = ascii.StartsWith("PK\u0003\u0004") ||
                            (read >= 4 && head[0] == 0xD0 && head[1] == 0xCF && head[2] == 0x11 && head[3] == 0xE0);
            if (zipOrOle && OfficeExtensions.Contains(extension))
                return DocumentTypes.OfficeDocument;
            if ((read >= 4 && head[0] == 0x89 && ascii.Substring(1, 3) == "PNG") || (read >= 3 && head[0] == 0xFF && head[1] == 0xD8 && head[2] == 0xFF) ||
                (ascii.StartsWith("BM") && extension == ".bmp") || ascii.StartsWith("GIF8"))
                return DocumentTypes.Image;

            // No known signature: go by the extension.
            if (extension == ".tif" || extension == ".tiff")
                return DocumentTypes.Tiff;
            if (extension == ".pdf")
                return DocumentTypes.Pdf;
            if (OfficeExtensions.Contains(extension))
                return DocumentTypes.OfficeDocument;
            if (ImageExtensions.Contains(extension))
                return DocumentTypes.Image;
            return DocumentTypes.Unknown;
        }
    }
}

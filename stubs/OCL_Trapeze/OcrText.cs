// Stand-in for OCL_Trapeze.OcrText: the text of a page and where each word is. OCR is handed on to
// Debian's tesseract (`tesseract page.bmp stdout --dpi N tsv`; TESSERACT_LANGUAGE picks the language,
// default eng). The text is the words joined by spaces, one line of the page a line; each character of
// a word maps back to the word's box, so a character range gives rectangles (one per line it covers).
// Stored form (TIFF tag, printer-driver block): UTF-8 lines "OCLOCR 1", then "line\tleft\ttop\tright\tbottom\tword".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using OCL_Logging;

namespace OCL_Trapeze
{
    public sealed class OcrText : IDisposable
    {
        private const string Signature = "OCLOCR 1";

        internal struct Word
        {
            public int Line;      // words with the same number are on the same line
            public WinRect Box;
            public string Text;
            public int Start;     // index of the word's first character in the page text
        }

        private readonly List<Word> words = new List<Word>();

        /// <summary>Recognises the text of a page image.</summary>
        public OcrText(WinHandle hDib)
        {
            Dib dib = Dib.FromHandle(hDib);
            string imagePath = Path.Combine(Path.GetTempPath(), $"ocl-ocr-{Guid.NewGuid():N}.bmp");
            try
            {
                File.WriteAllBytes(imagePath, dib.ToBmpFile());
                int dpi = (int)Math.Round(dib.YDpi > 0 ? dib.YDpi : 300);
                string language = Environment.GetEnvironmentVariable("TESSERACT_LANGUAGE");
                if (string.IsNullOrEmpty(language))
                    language = "eng";
                string args = $"{ExternalTool.Quote(imagePath)} stdout --dpi {dpi} -l {language} tsv";
                byte[] output = ExternalTool.Run("tesseract", args, 300000);
                Build(ParseTsv(Encoding.UTF8.GetString(output)));
                Log.Verbose($"OcrText: tesseract found {words.Count} words on a {dib.Width}x{dib.Height} page");
            }
            finally
            {
                try { File.Delete(imagePath); } catch (IOException) { }
            }
        }

        /// <summary>Reads a stored block: a 4-byte length (counting itself) then the stored form.</summary>
        public OcrText(byte[] data, int index, int size)
        {
            if (size > 4 && index >= 0 && index + size <= data.Length)
                Load(Encoding.UTF8.GetString(data, index + 4, size - 4));
        }

        private OcrText()
        {
        }

        public bool IsEmpty => words.Count == 0;

        /// <summary>The page text: words joined by spaces, lines by "\n".</summary>
        public string Text { get; private set; } = "";

        /// <summary>
        /// Rectangles covering characters <paramref name="start"/> to <paramref name="end"/> (inclusive) of
        /// <see cref="Text"/>: the boxes of the words touched, one rectangle per line.
        /// </summary>
        public IEnumerable<WinRect> GetRectangles(int start, int end)
        {
            var result = new List<WinRect>();
            int line = int.MinValue;
            foreach (Word word in words)
            {
                if (word.Start > end || word.Start + word.Text.Length - 1 < start)
                    continue;
                if (result.Count > 0 && word.Line == line)
                {
                    WinRect last = result[result.Count - 1];
                    result[result.Count - 1] = new WinRect(Math.Min(last.Left, word.Box.Left), Math.Min(last.Top, word.Box.Top),
                        Math.Max(last.Right, word.Box.Right), Math.Max(last.Bottom, word.Box.Bottom));
                }
                else
                {
                    result.Add(word.Box);
                }
                line = word.Line;
            }
            return result;
        }

        public void Dispose()
        {
        }

        #region Used by the rest of the stand-in

        internal static OcrText FromWords(IEnumerable<Word> pageWords)
        {
            var text = new OcrText();
            text.Build(pageWords);
            return text;
        }

        internal static OcrText Deserialize(byte[] blob)
        {
            var text = new OcrText();
            if (blob != null)
                text.Load(Encoding.UTF8.GetString(blob));
            return text;
        }

        internal byte[] Serialize()
        {
            var stored = new StringBuilder(Signature).Append('\n');
            foreach (Word w in words)
                stored.Append(string.Join("\t", w.Line, w.Box.Left, w.Box.Top, w.Box.Right, w.Box.Bottom, w.Text)).Append('\n');
            return Encoding.UTF8.GetBytes(stored.ToString());
        }

        /// <summary>The same text without the words that touch any of <paramref name="areas"/>.</summary>
        internal OcrText Without(IEnumerable<WinRect> areas)
        {
            var areaList = areas.ToList();
            return FromWords(words.Where(w => !areaList.Any(a => a.Left < w.Box.Right && w.Box.Left < a.Right &&
                                                                 a.Top < w.Box.Bottom && w.Box.Top < a.Bottom)));
        }

        #endregion

        private void Load(string stored)
        {
            string[] lines = stored.Split('\n');
            if (lines.Length == 0 || lines[0].TrimEnd('\r', '\0') != Signature)
            {
                Log.Warning("OcrText: stored text is not in the stand-in's form, ignored");
                return;
            }
            var loaded = new List<Word>();
            foreach (string line in lines.Skip(1))
            {
                string[] f = line.TrimEnd('\r', '\0').Split(new[] { '\t' }, 6);
                if (f.Length < 6 || f[5].Length == 0)
                    continue;
                loaded.Add(new Word
                {
                    Line = int.Parse(f[0], CultureInfo.InvariantCulture),
                    Box = new WinRect(int.Parse(f[1], CultureInfo.InvariantCulture), int.Parse(f[2], CultureInfo.InvariantCulture),
                        int.Parse(f[3], CultureInfo.InvariantCulture), int.Parse(f[4], CultureInfo.InvariantCulture)),
                    Text = f[5]
                });
            }
            Build(loaded);
        }

        private void Build(IEnumerable<Word> pageWords)
        {
            var text = new StringBuilder();
            int? line = null;
            foreach (Word w in pageWords)
            {
                if (line.HasValue)
                    text.Append(w.Line == line ? ' ' : '\n');
                Word placed = w;
                placed.Start = text.Length;
                text.Append(w.Text);
                words.Add(placed);
                line = w.Line;
            }
            Text = text.ToString();
        }

        /// <summary>Level-5 rows of tesseract's TSV: level page block par line word left top width height conf text.</summary>
        private static IEnumerable<Word> ParseTsv(string tsv)
        {
            var lineNumbers = new Dictionary<string, int>();
            foreach (string row in tsv.Split('\n'))
            {
                string[] f = row.TrimEnd('\r').Split('\t');
                if (f.Length < 12 || f[0] != "5" || string.IsNullOrWhiteSpace(f[11]))
                    continue;
                string lineKey = $"{f[1]}.{f[2]}.{f[3]}.{f[4]}";
                if (!lineNumbers.TryGetValue(lineKey, out int lineNumber))
                    lineNumbers[lineKey] = lineNumber = lineNumbers.Count;
                int left = int.Parse(f[6], CultureInfo.InvariantCulture), top = int.Parse(f[7], CultureInfo.InvariantCulture);
                int width = int.Parse(f[8], CultureInfo.InvariantCulture), height = int.Parse(f[9], CultureInfo.InvariantCulture);
                yield return new Word { Line = lineNumber, Box = new WinRect(left, top, left + width, top + height), Text = f[11].Trim() };
            }
        }
    }
}

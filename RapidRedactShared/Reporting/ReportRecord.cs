using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace RapidRedact.Reporting
{
    /// <summary>
    /// One record of the reporting data: a document finalised by the Review Tool (its file, pages, redactions and
    /// date). The records are kept one a line, as JSON, in <see cref="FileName"/> in the reporting data folder.
    /// </summary>
    public class ReportRecord
    {
        public const string FileName = "ReportingData.jsonl";

        public string FilePath { get; set; }

        public int Pages { get; set; }

        public int Redactions { get; set; }

        public DateTime Date { get; set; }

        /// <summary>Adds the record to the reporting data kept in the folder.</summary>
        public void Write(string folderPath)
        {
            // Does nothing if the folder already exists.
            Directory.CreateDirectory(folderPath);
            // Appending keeps earlier records. Each record is one line of JSON, ended by a
            // newline.
            File.AppendAllText(Path.Combine(folderPath, FileName), JsonConvert.SerializeObject(this) + Environment.NewLine);
        }

        /// <summary>The records kept in the folder, oldest first (none if nothing is kept there).</summary>
        public static List<ReportRecord> ReadAll(string folderPath)
        {
            string path = Path.Combine(folderPath, FileName);
            if (!File.Exists(path))
            {
                return new List<ReportRecord>();
            }

            // Blank lines are skipped. A line that is not valid JSON makes the whole read throw
            // instead of being dropped.
            return File.ReadAllLines(path).Where(line => line.Trim().Length > 0)
                       .Select(line => JsonConvert.DeserializeObject<ReportRecord>(line)).ToList();
        }
    }
}

/*
 * Turns CSV text, read at construction, into redaction search targets. Each non-blank line holds
 * target text, a cipher and optional numeric flags, separated by commas or semicolons. Each line
 * the regex recognises becomes a plain-text or regular-expression target carrying one exemption
 * code built from the cipher. Every failure is reported through the notifier and sets BadCsv.
 * After three failing lines, reading stops but keeps the targets parsed so far, and the reader is
 * closed in every case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace RapidRedact.SearchTargets
{
    public class SearchTargetCsvHelper
    {
        private const string CsvDialogCaption = "CSV Redaction Targets";
        private const string CsvGivingUpMessage = "Giving up reading CSV file, too many errors.";
        private const string CsvUnrecognisedLineMessage = "Failed to recognise redaction target CSV line \"{0}\"";
        private const string CsvMakeTargetFailedMessage = "Failed to make redaction target from CSV line \"{0}\"";
        private const string ContainedQuote = "\"\"";
        private const string SingleQuote = "\"";
        /// <summary>
        /// Counts failing lines across the whole file, not consecutive ones, because errorCount is
        /// never reset.
        /// </summary>
        private const int ErrorsBeforeQuitting = 3;

        /// <summary>
        /// Capture group indices in CsvParser; each field has a quoted and an unquoted alternative,
        /// so one group of each pair comes back empty.
        /// </summary>
        private const int QuotedTargetGroup = 1;
        private const int UnquotedTargetGroup = 2;
        private const int QuotedCipherGroup = 3;
        private const int UnquotedCipherGroup = 4;
        private const int CipherOptionsGroup = 5;

        /// <summary>
        /// A field is either double-quoted, with "" standing for one quote, or unquoted text free
        /// of commas and semicolons with outer spaces trimmed; the optional third field is digits.
        /// Match is unanchored, so trailing extra text is ignored. For example, `"a ""b""", X1, 9`
        /// gives group 1 `a ""b""`, group 4 `X1` and group 5 `9`.
        /// </summary>
        private static readonly Regex CsvParser = new Regex("\\s*(?:\"((?:[^\"]|\"\")*)\"|((?:[^,;]*[^,;\\s])?))\\s*(?:,|;)\\s*(?:\"((?:[^\"]|\"\")*)\"|((?:[^,;]*[^,;\\s])?))\\s*(?:(?:,|;)\\s*(\\d+))?\\s*");

        private readonly Notifier _notifier;

        public SearchTargetCsvHelper(TextReader csvTextReader, Notifier notifier)
        {
            if (csvTextReader == null)
                throw new ArgumentNullException("csvTextReader");

            _notifier = notifier;
            // Holds whatever was parsed even when reading failed part way, since the list is
            // filled in place.
            SearchTargets = ReadCsv(csvTextReader);
        }

        public List<SearchTarget> SearchTargets { get; private set; }
        public bool BadCsv { get; private set; }

        private List<SearchTarget> ReadCsv(TextReader reader)
        {
            var searchTargets = new List<SearchTarget>();

            try
            {
                // Reset first; the inner overload sets it to true on any bad line.
                BadCsv = false;
                ReadCsv(reader, searchTargets);
            }
            catch (Exception ex)
            {
                // An exception from the reader ends reading, but targets already added stay in the
                // shared list.
                BadCsv = true;
                _notifier.ShowError(CsvDialogCaption, ex, "Failed to read redaction targets CSV file.");
            }
            finally
            {
                // The caller's reader is closed here, so it cannot be reused after construction.
                reader.Close();
            }

            return searchTargets;
        }

        private void ReadCsv(TextReader reader, List<SearchTarget> searchTargets)
        {
            var errorCount = 0;

            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                {
                    continue; // a blank line holds no target
                }
                if (!ReadCsvOk(line, searchTargets))
                {
                    BadCsv = true;

                    // Three bad lines end reading even with good lines between them.
                    if (++errorCount >= ErrorsBeforeQuitting)
                    {
                        _notifier.ShowError(CsvDialogCaption, CsvGivingUpMessage);
                        break;
                    }
                }
            }
        }

        private bool ReadCsvOk(string line, List<SearchTarget> searchTargets)
        {
            var match = CsvParser.Match(line);
            if (!match.Success)
            {
                var errMsg = String.Format(CsvUnrecognisedLineMessage, line);
                _notifier.ShowError(CsvDialogCaption, errMsg);
                return false;
            }

            try
            {
                var targetText = GetString(match.Groups[QuotedTargetGroup].Value, match.Groups[UnquotedTargetGroup].Value);
                var cipher = GetString(match.Groups[QuotedCipherGroup].Value, match.Groups[UnquotedCipherGroup].Value);
                // Int32.Parse throws on a digit string too large for an int; the catch below turns
                // that into a failed line.
                var flags = GetFlags(match.Groups[CipherOptionsGroup].Value);

                var searchTarget = MakeSearchTarget(targetText, cipher, flags);
                searchTargets.Add(searchTarget);
                return true;
            }
            catch (Exception ex)
            {
                var errMsg = String.Format(CsvMakeTargetFailedMessage, line);
                _notifier.ShowError(CsvDialogCaption, ex, errMsg);
                return false;
            }
        }

        static string GetString(string quotedMatch, string unquotedMatch)
        {
            // For example, quoted `say ""hi""` becomes `say "hi"`. When both groups are empty the
            // result is empty, and MakeSearchTarget rejects it.
            return unquotedMatch.Length > 0
                ? unquotedMatch
                : quotedMatch.Replace(ContainedQuote, SingleQuote);
        }

        static CipherFlags GetFlags(string numText)
        {
            // The number is a bit set: 9 means CaseSensitive plus RegularExpression. Bits outside
            // the defined values pass through the cast and are never tested.
            return numText.Length == 0 ? CipherFlags.None : (CipherFlags)Int32.Parse(numText);
        }

        private SearchTarget MakeSearchTarget(string targetText, string cipher, CipherFlags flags)
        {
            if (String.IsNullOrEmpty(targetText))
                throw new Exception("Please provide the text to be redacted.");

            if (String.IsNullOrEmpty(cipher))
                throw new Exception("Please provide a cipher.");
            
            // Flag 8 decides the target type; the WholeWord flag is read only for plain-text
            // targets.
            return !Has(flags, CipherFlags.RegularExpression)
                ? MakePlainTextTarget(targetText, cipher, flags)
                : MakeRegExTarget(targetText, cipher, flags);
        }

        private SearchTarget MakeRegExTarget(string targetText, string cipher, CipherFlags flags)
        {
            var guid        = Guid.NewGuid();
            // The same text serves as both the displayed text and the pattern.
            var regEx       = targetText;
            var text        = targetText;

            var matchCase   = Has(flags, CipherFlags.CaseSensitive);
            var showLine    = !Has(flags, CipherFlags.NoLine);

            var exCodes     = MakeExCodes(cipher);

            return new CustomRegexSearchTarget(guid, text, regEx, matchCase, exCodes, showLine);
        }

        private SearchTarget MakePlainTextTarget(string targetText, string cipher, CipherFlags flags)
        {
            var guid        = Guid.NewGuid();

            var matchCase   = Has(flags, CipherFlags.CaseSensitive);
            var wholeWord   = Has(flags, CipherFlags.WholeWord);
            var showLine    = !Has(flags, CipherFlags.NoLine);

            var exCodes     = MakeExCodes(cipher);

            return new PlainTextSearchTarget(guid, targetText, matchCase, wholeWord, exCodes, showLine);
        }

        private static List<ExemptionCode> MakeExCodes(string cipher)
        {
            var exCode  = new ExemptionCode(cipher, "");
            var exCodes = new List<ExemptionCode> { exCode };
            return exCodes;
        }

        private static bool Has(CipherFlags flags, CipherFlags values)
        {
            // True only when every bit in values is set in flags.
            return (flags & values) == values;
        }

        [Flags]
        private enum CipherFlags
        {
            None = 0,
            CaseSensitive = 1,
            WholeWord = 2,
            NoLine = 4,
            RegularExpression = 8,

            Default = None
        }
    }
}

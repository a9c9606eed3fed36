/*
 * Makes a target for a literal string. MakeRegex escapes the text, can add lookarounds for
 * whole-word matching, and sets IgnoreCase unless matching is case-sensitive. The constructor
 * keeps the raw text as the target code and a quoted copy as the name.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace RapidRedact
{
    public class PlainTextSearchTarget : SearchTarget
    {
        public static readonly string redactionSource = "PlainText";

        private readonly string _plainTextTarget;

        public static string MakeName(string targetText)
        {
            return string.Format("\"{0}\"", targetText);
        }

        private static Regex MakeRegex(string raw, bool caseSensitive, bool wholeWord)
        {
            string pattern;
            RegexOptions options;

            // This runs inside the base-constructor call, so null or empty text throws before any
            // field is set.
            if (string.IsNullOrEmpty(raw))
            {
                throw new ArgumentException("Cannot make a plain-text redaction target without target text");
            }

            // The lookarounds only forbid a word character on either side, so "cat" matches in "a
            // cat." but not in "cats". Text with non-word ends, such as "(a)", still matches where
            // \b would not.
            pattern = wholeWord ? @"(?<!\w)" + Regex.Escape(raw) + @"(?!\w)" : Regex.Escape(raw);
            options = caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase;

            return new Regex(pattern, options);
        }

        public PlainTextSearchTarget(
            System.Guid id,
            string targetText,
            bool caseSensitive,
            bool wholeWord,
            List<ExemptionCode> exemptionCodes,
            bool showLine)
            : base(id, MakeRegex(targetText, caseSensitive, wholeWord), exemptionCodes, showLine)
        {
            _plainTextTarget = targetText;
            IsCaseSensitive = caseSensitive;
            MatchWholeWord = wholeWord;
            Name = MakeName(_plainTextTarget);
            RedactionSource = redactionSource;
            TargetCode = _plainTextTarget;
        }

        public string PlainTextTarget
        {
            get
            {
                return _plainTextTarget;
            }
        }

        public bool IsCaseSensitive { get; set; }
        public bool MatchWholeWord { get; set; }
    }
}

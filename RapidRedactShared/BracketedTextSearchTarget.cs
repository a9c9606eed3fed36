/*
 * Finds text between a chosen pair of brackets and returns it as search results, without the
 * brackets themselves. A bracket type can be given as an enum value or as a two-character ID such
 * as "[]", and the two switch methods convert between these forms. The constructor builds a regex
 * from the type and passes it to the base SearchTarget, whose Search does the matching. This class
 * only makes that call depend on the feature licence.
 */
using System;

namespace RapidRedact
{
	using System.Collections.Generic;
	using System.Text.RegularExpressions;
	using OCL_Logging;

	// A search target with target code '[]' or '{}' or '()' or '<>' - for
	// text enclosed in brackets.

	public class BracketedTextSearchTarget : SearchTarget
    {
		/// <summary>
		/// Puts the bracket characters around the words, so Round gives "(bracketed text)". Like
		/// GetBracket, it throws for a type whose integer value is outside 0 to 3.
		/// </summary>
		public static string MakeName(Settings.BracketTypes bracketType) { return $"{GetOpeningBracket(bracketType)}bracketed text{GetClosingBracket(bracketType)}"; }

        public static Settings.BracketTypes GetBracketType(string bracketTypeID)
        {
            switch (bracketTypeID)
            {
                case "[]": return Settings.BracketTypes.Square;
                case "{}": return Settings.BracketTypes.Curly;
                case "()": return Settings.BracketTypes.Round;
                case "<>": return Settings.BracketTypes.Angle;
            }

            // Any other ID, including null, maps to Unknown instead of throwing, because a switch
            // on a null string falls through to here.
            return Settings.BracketTypes.Unknown;
        }

        public static string GetBracketTypeID(Settings.BracketTypes bracketType)
        {
            switch (bracketType)
            {
                case Settings.BracketTypes.Square: return "[]";
                case Settings.BracketTypes.Curly: return "{}";
                case Settings.BracketTypes.Round: return "()";
                case Settings.BracketTypes.Angle: return "<>";
            }

            // Inverse of GetBracketType; "??" marks a type that has no two-character ID.
            return "??";
        }

		private Settings.BracketTypes bracketType;

        public BracketedTextSearchTarget(Guid id, Settings.BracketTypes bracketType)
			: this(id, bracketType, null, false)
        {
        }

		public BracketedTextSearchTarget(
			Guid id, Settings.BracketTypes bracketType,
			List<ExemptionCode> exemptionCodes, bool showLine
			) : base(id, MakeRegex(bracketType), exemptionCodes, showLine)
        {
			this.bracketType = bracketType;

			// The static field below is initialised before any instance is built, so this always
			// copies "BracketedText".
			this.RedactionSource = redactionSource;

			this.Name = MakeName(bracketType);
			// Must come after the bracketType assignment above, because BracketTypeID reads that
			// field.
			this.TargetCode = this.BracketTypeID;
		}
        
        public override IEnumerable<SearchResult> Search(string text)
        {
            // The licence is checked on every search, so a licence change takes effect without
            // rebuilding the target. An unlicensed search logs and returns an empty list instead
            // of throwing.
            if (!Feature.BracketedText.Licensed)
            {
                Log.Info("Bracketed text search returns no results because \"Bracketed Text\" not licensed");
                return new List<SearchResult>();
            }

            return base.Search(text);
        }

        public Settings.BracketTypes BracketType => this.bracketType;
        public string BracketTypeID => GetBracketTypeID(this.bracketType);

        internal static SearchTarget MakeSearchTarget(
			Guid    id, string bracketTypeID,
			List<ExemptionCode> exemptionCodes, bool showLine
			)
        {
            return new BracketedTextSearchTarget(id, GetBracketType(bracketTypeID), exemptionCodes, showLine);
        }

		/// <summary>
		/// With Square the pattern is (?&lt;=\[)[^\]]+(?=\]). On "a [b] c [d]" it matches "b" and
		/// "d". An empty pair "[]" matches nothing, because at least one character is required.
		/// </summary>
		private static Regex MakeRegex(Settings.BracketTypes bracketType)
		{
			// Use lookarounds (we don't want brackets in results)

			return new Regex(
				$@"(?<=\{GetOpeningBracket(bracketType)})" +
				$@"[^\{GetClosingBracket(bracketType)}]+" +
				$@"(?=\{GetClosingBracket(bracketType)})"
				);
		}

        private static string GetOpeningBracket(Settings.BracketTypes bracketType)
        {
            return GetBracket("[{(<", bracketType);
        }

        private static string GetClosingBracket(Settings.BracketTypes bracketType)
        {
            return GetBracket("]})>", bracketType);
        }

        private static string GetBracket(string brackets, Settings.BracketTypes bracketType)
        {
            // The enum value is used as an index into the bracket string, so Square, Curly, Round
            // and Angle must have the values 0 to 3, in the same order as "[{(<" and "]})>".
            int index = (int)bracketType;

            if ((index < 0) || (index >= brackets.Length))
                throw new ArgumentOutOfRangeException("bracketType", "Unknown bracket type in bracketed text redaction target");

            return brackets.Substring(index, 1);
        }

        public static readonly string redactionSource = "BracketedText";
    }
}

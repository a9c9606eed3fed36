using System;
using System.Text.RegularExpressions;

namespace RapidRedact
{
    /// <summary>
    /// Describes the location of a search result.
    /// </summary>
    public class SearchResult
    {
        public readonly Match Match;

        public SearchResult(Match match)
        {
            Match = match;
        }

        /// <summary>
        /// Gets the index of the last character in the result.
        /// </summary>
        public int EndChar
        {
            get
            {
                // Inclusive end: a match at index 10 with length 4 gives 13. An empty match gives
                // StartChar - 1.
                return Match.Index + Match.Length - 1;
            }
        }

        /// <summary>
        /// Gets the index of the first character in the result.
        /// </summary>
        public int StartChar
        {
            get
            {
                return Match.Index;
            }
        }
    }
}

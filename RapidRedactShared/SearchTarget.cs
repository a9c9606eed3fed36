using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using System.Collections.Generic;
using OCL_Trapeze;

namespace RapidRedact
{
    /// <summary>
    /// A redaction target found by a regular expression, carrying the exemption codes applied to
    /// each match.
    /// </summary>
    public class SearchTarget
    {
        /// <summary>
        /// Leaves TargetRegex and ExemptionCodes null until they are set, so RegularExpression,
        /// Search and ClearExemptionCodes throw until then.
        /// </summary>
        public SearchTarget()
        {
            // This default constructor is needed for the Deserialze method in the API.
        }

        protected SearchTarget(
            System.Guid id, Regex targetRegex, List<ExemptionCode> exemptionCodes, bool showLine)
            :this(id, targetRegex, exemptionCodes, showLine, TrapezeColour.NoColour)
        {
        }

        protected SearchTarget(
            System.Guid id, Regex targetRegex, List<ExemptionCode> exemptionCodes, bool showLine, TrapezeColour displayColour)
        {

            this.Id = id;
            this.TargetRegex = targetRegex;
            this.displayColour = displayColour;
            this.ShowLine = showLine;
            // A null list becomes an empty one, so targets built here always have a list to add
            // to, clear or write out.
            if (exemptionCodes == null)
            {
                this.ExemptionCodes = new List<ExemptionCode>();
            }
            else
            {
                this.ExemptionCodes = exemptionCodes;
            }
        }

        // Public properties

        public System.Guid Id { get; set;}

        /// <summary>
        /// Returns the search results for this target in the specified text.
        /// </summary>
        public virtual IEnumerable<SearchResult> Search(string text)
        {
            return GetSearchResults(text);
        }

        public string RedactionSource { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Gets the regular expression for the redaction.
        /// </summary>
        public string RegularExpression
        {
            get
            {
                // Throws while TargetRegex is null.
                return TargetRegex.ToString();
            }
        }

        TrapezeColour displayColour;

        /// <summary>
        /// Not serialised to JSON, so a deserialised target has the default colour.
        /// </summary>
        [JsonIgnore]
        public virtual TrapezeColour DisplayColour
        {
            get { return this.displayColour; }
            set { this.displayColour = value; }
        }

        /// <summary>
        /// Gets or sets the exemption code for the redaction.
        /// </summary>
        /// <value>The exemption code.</value>
        public List<ExemptionCode> ExemptionCodes { get; set; }

        /// <summary>
        /// Clears the exemption codes.
        /// </summary>
        public void ClearExemptionCodes()
        {
            ExemptionCodes.Clear();
        }

        /// <summary>
        /// Gets or sets a value indicating whether redactions will have the exemption code rendered onto them.
        /// </summary>
        /// <value><c>true</c> if the redaction has the exemption code rendered onto it; otherwise, <c>false</c>.</value>
        public bool ShowLine { get; set; }

        /// <summary>
        /// Gets or sets the target code for the redaction.
        /// </summary>
        public string TargetCode {get; set; }

        /// <summary>
        /// Gets or sets the regular expression that is to be used to find matches of this redaction's target text.
        /// </summary>
        public Regex TargetRegex {get; set;}

        /// <summary>
        /// Returns a collection of SearchResults based on the matching results
        /// of applying the redaction expression to the specified text.
        /// </summary>
        protected List<SearchResult> GetSearchResults(string text)
        {
            List<SearchResult> results;

            results = new List<SearchResult>();
            // Matches are non-overlapping, left to right. For example, "aa" in "aaa" gives one
            // match, at index 0. Empty text gives an empty list.
            foreach (Match match in TargetRegex.Matches(text))
            {
                results.Add(new SearchResult(match));
            }
            return results;
        }
    }
}

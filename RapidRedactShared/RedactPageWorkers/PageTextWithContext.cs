using System;

namespace RapidRedact.RedactPageWorkers
{
    /// <summary>
    /// Locates one page's text inside a string padded with the neighbouring pages' text, so a match
    /// that crosses a page boundary can be clipped to this page.
    /// </summary>
    internal class PageTextWithContext
    {
        /// <summary>The preceding and following pages' text has been added at the beginning and end of the text
        /// region of a page when the page was constructed. This is the full text with the preceding, page, and
        /// following text concatenated together separated by spaces.</summary>
        public readonly string TextWithContext;
        /// <summary>
        /// Both offsets index into TextWithContext and are inclusive.
        /// </summary>
        private readonly int _pageStart;
        private readonly int _pageEnd;

        /// <summary>
        /// Offsets of the page text within the text with context.
        /// </summary>
        /// <param name="preamble">The end of the previous page, prepended for context.</param>
        /// <param name="pageText">The text on the page.</param>
        /// <param name="postamble">The beginning of the following page, appended for context.</param>
        public PageTextWithContext(string preamble, string pageText, string postamble)
        {
            // string.Format writes a null argument as an empty string, so both separating spaces
            // are always present.
            TextWithContext = string.Format("{0} {1} {2}", preamble, pageText, postamble);
            var preambleLength = preamble == null ? 0 : preamble.Length;
            // The +1 skips the space after the preamble; with a null preamble the page starts at
            // 1.
            _pageStart = preambleLength + 1;
            var pageTextLength = pageText == null ? 0 : pageText.Length;
            // This is the index of the page's last character, not one past it. Example: preamble
            // "ab" and page "hello" give "ab hello ...", with _pageStart 3 and _pageEnd 7.
            _pageEnd = _pageStart + pageTextLength - 1;
        }

        /// <summary>
        /// Constructor used for testing.
        /// </summary>
        /// <param name="textWithContext">The page text with context text.</param>
        /// <param name="pageStart">The offset to the start of the page text within page text with context.</param>
        /// <param name="pageEnd">The offset to the end of the page text within page text with context.</param>
        public PageTextWithContext(string textWithContext, int pageStart, int pageEnd)
        {
            // The offsets are stored unchecked and must follow the same inclusive convention as
            // the other constructor.
            TextWithContext = textWithContext;
            _pageStart = pageStart;
            _pageEnd = pageEnd;
        }

        /// <summary>
        /// Determine the start and end of the matched text within the text region of a page. In the simplest case the
        /// match start and end are both within the text region. In this case we subtract the page's start from the
        /// context start and end to determine match start and end.
        /// </summary>
        /// <remarks>However, there may also be overlap between the target and the context at the start of,
        /// end of, or both ends of the page. If the overlap is at the end of the page we keep the beginning of the target, discarding its
        /// end. If the overlap is at the start of the page we discard the start of the target and keep its end. If the
        /// context overlap is after the end of the page, we adjust end so its the end of the page prior to the subtraction,
        /// thereby keeping all of the part of the target that overlaps the page. Similarly we adjust start to the beginning
        /// of the page where it overlaps the beginning of the page. If the context doesn't overlap the page we return null.
        /// In all cases, before returning start and end, we apply a non-negative "max" to start so it won't be negative,
        /// and a "min" to end so it won't extend past the end of the page.</remarks>
        /// <param name="contextStart">Offset from the start of the page text with context to the start of the match.</param>
        /// <param name="contextEnd">Offset from the start of the page text with context to the end of the match.</param>
        public MatchedText GetMatchedText(int contextStart, int contextEnd)
        {
            // Check for no overlap between context and page -- the context is before the page or afert the page.
            if (contextStart > _pageEnd || contextEnd < _pageStart)
            {
                // No overlap; this page is not a match.
                return null;
            }

            // Convert the context character numbers to page character numbers, with zero
            // as the first character.
            var start = Math.Max(contextStart - _pageStart, 0);
            // Continuing the example, a match at context 1..5 gives start max(-2, 0) = 0 and end
            // min(2, 4) = 2, which drops the part in the preamble.
            var end = Math.Min(contextEnd - _pageStart, _pageEnd - _pageStart);
            return new MatchedText(start, end);
        }
    }
}

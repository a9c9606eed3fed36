namespace RapidRedact.RedactPageWorkers
{
    /// <summary>
    /// Offsets from the start and end of a page's text region to the part of the text that matches a target.
    /// </summary>
    /// <remarks>If the target text spills over onto the preceding or following page then this part of it will be
    /// excluded here. The matched text will be a left part extending to the end of the page, a part that extends from the start
    /// of the page to the end of the page, a part that extends from the start of the page to the right of it, or a middle
    /// part that doesn't overlap either edge of the page.</remarks>
    internal class MatchedText
    {
        /// <summary>
        /// Offset from the start of the page text region to the start of the matched text.
        /// </summary>
        public readonly int Start;

        /// <summary>
        /// Offset from the start of the page text region to the (zero-based) position just past the end of
        /// the matched text.
        /// </summary>
        public readonly int End;

        /// <summary>
        /// Values are stored as given, with no check that Start is not greater than End.
        /// </summary>
        public MatchedText(int start, int end)
        {
            Start = start;
            End = end;
        }
    }
}

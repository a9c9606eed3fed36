/*
 * Event data asking the handler to clear a page, and passing the search targets that apply to it.
 */
using System.Collections.Generic;

namespace RapidRedact.RedactPageWorkers
{
    public class ClearPageEventArgs : WorkerEventArgs
    {
        /// <summary>
        /// Holds the caller's list itself, not a copy, and exposes it only as an IEnumerable.
        /// </summary>
        private readonly List<SearchTarget> _searchTargets;

        internal ClearPageEventArgs(int generation, int pageNum, List<SearchTarget> searchTargets) : base(generation, pageNum, "Clear page")
        {
            _searchTargets = searchTargets;
        }

        public IEnumerable<SearchTarget> SearchTargets
        {
            get
            {
                return _searchTargets;
            }
        }
    }
}

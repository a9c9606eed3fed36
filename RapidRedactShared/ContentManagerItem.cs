/*
 * Plain property bag identifying a content manager record and its current version number.
 */
using System;

namespace RapidRedact
{
    public class ContentManagerItem
    {
        public string Uri { get; set; }
        public string RecordNumber { get; set; }
        public string Title { get; set; }
        public int CurrentVersionNumber { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace RapidRedact
{
	/// <summary>
	/// Represents a set of pages that should have a particular characteristic.
	/// </summary>

	public class PageSet
	{
		/// <summary>
		/// Parses a string representation of a page set by figuring how to interpret it,
		/// as <see cref="TryParse"/> does, or throwing a <see cref="TemplateException"/> if we can't
		/// figure out anything sensible to do with it.
		/// </summary>

		public static PageSet Parse(string s)
		{
			PageSet result;
			if (!TryParse(s, out result))
			{
				throw new TemplateException(String.Format("Failed to parse pages \"{0}\"", s));
			}

			return result;
		}

		/// <summary>
		/// Parses a string representation of a page set into the <paramref name="result"/> parameter.
		/// The string should be the description of the whole, even or odd page sets, or a comma-separated
		/// sequence of pages and/or page ranges.  The last option would match something like:
		/// "15, 43-48, 96, 200-204".  Returns a boolean indicating whether it was able to parse anything
		/// sensible out of <paramref name="s"/>.
		/// </summary>

		public static bool TryParse(string s, out PageSet result)
		{
			if (s == null)
			{
				throw new ArgumentNullException("s", "Please provide a list of pages.");
			}

			// Named sets match their ToString text regardless of case, e.g. "every page" yields
			// AllPages. The shared static instance is returned, not a copy.
			if (TryNamedSet(s, out result, PageSet.AllPages, PageSet.EvenPages, PageSet.OddPages))
			{
				return true;
			}

			// Each comma-separated page or range is captured in group 1. An empty string, a
			// trailing comma or two numbers with no comma between them fail the match.
			Match match = pageListRegex.Match(s);
			if (!match.Success)
			{
				result = null;
				return false;
			}

			List<PageRange> pageRanges;
			// One bad item fails the whole set, e.g. "1, 5-3", and no partial result is returned.
			if (!TryParse(match.Groups[1].Captures, out pageRanges))
			{
				result = null;
				return false;
			}

			result = new PageSet(pageRanges);
			return true;
		}

		/// <summary>
		/// Constructs a page set indicating just the page specified.
		/// </summary>

		public PageSet(int pageNum) : this(new PageRange(pageNum))
		{
		}

		/// <summary>
		/// Constructs a page set including the specified range of pages.
		/// </summary>

		public PageSet(PageRange pageRange) : this(PageSetTypes.Custom)
		{
			pageRanges.Add(pageRange);
		}

		/// <summary>
		/// Adds a range of pages to this set.  May only be invoked
		/// on page sets of <see cref="Type"/> <see cref="PageSetTypes.Custom"/>.
		/// </summary>

		public void Add(PageRange pageRange)
		{
			// Named sets are shared static instances; only Custom sets accept ranges.
			if (pageSetType != PageSetTypes.Custom)
			{
				throw new InvalidOperationException(String.Format("Failed to add \"{1}\" to \"{0}\" page set ", pageSetType, pageRange));
			}

			pageRanges.Add(pageRange);
		}

		/// <summary>
		/// Returns the ranges of pages included in this set.
		/// Use this method to avoid changing the set itself, by
		/// adding a new range.
		/// </summary>

		public IEnumerable<PageRange> PageRanges
		{
			get
			{
				// Returns a copy, so the caller can't alter this set's ranges.
				return pageRanges.ToArray();
			}
		}

		/// <summary>
		/// Reveals whether this set includes all the pages of a document, only even or only odd pages,
		/// or a list of page ranges.
		/// </summary>

		public PageSetTypes Type
		{
			get { return pageSetType; }
		}

		/// <summary>
		/// Reveals whether a particular page number is a member of this set.
		/// </summary>

		public bool IncludesPage(int pageNum)
		{
			switch (pageSetType)
			{
			case PageSetTypes.All:
				return true;

			case PageSetTypes.Even:
				return pageNum % 2 == 0;

			case PageSetTypes.Odd:
				// C# % keeps the dividend's sign, so a negative odd number gives -1 here and is
				// not counted as odd.
				return pageNum % 2 == 1;

			case PageSetTypes.Custom:
			default:
				return Includes(pageRanges, pageNum);
			}
		}

		/// <summary>
		/// Every document has all its pages.
		/// </summary>
		
		public static readonly PageSet AllPages = new PageSet(PageSetTypes.All);

		/// <summary>
		/// Every document has its odd-numbered pages.
		/// </summary>
		
		public static readonly PageSet OddPages = new PageSet(PageSetTypes.Odd);

		/// <summary>
		/// Every document has its even-numbered pages.
		/// </summary>
		
		public static readonly PageSet EvenPages = new PageSet(PageSetTypes.Even);

		/// <summary>
		/// Renders this page set as a string that's suitable for human
		/// review, indicating what pages it represents.  (This is the
		/// same style of string used as input to <see cref="Parse"/>,
		/// if this page set uses a list of pages and/or page ranges.)
		/// </summary>

		public override string ToString()
		{
			return GetDescription(pageSetType, pageRanges);
		}

		/// <summary>
		/// Determines whether this set include exactly the same page ranges as another set.
		/// </summary>

		public object IsEquivalentTo(PageSet that)
		{
			// that must not be null. Ranges are compared in order, so "1, 3" and "3, 1" are not
			// equivalent.
			if (this.pageSetType != that.pageSetType || this.pageRanges.Count != that.pageRanges.Count)
			{
				return false;
			}

			for (int i = 0; i < pageRanges.Count; ++i)
			{
				if (!this.pageRanges[i].IsEquivalentTo(that.pageRanges[i]))
				{
					return false;
				}
			}

			return true;
		}

		//--- Class Fields ---

		private List<PageRange> pageRanges = new List<PageRange>();

		//--- Constructors ---

		private PageSet(PageSetTypes pagesTypes)
		{
			this.pageSetType = pagesTypes;
		}

		/// <summary>
		/// Takes the parsed list itself, without copying.
		/// </summary>
		private PageSet(List<PageRange> pageRanges) : this(PageSetTypes.Custom)
		{
			this.pageRanges = pageRanges;
		}

		//--- Class Methods ---

		private static bool TryNamedSet(string s, out PageSet result, params PageSet[] pageSets)
		{
			foreach (PageSet ps in pageSets)
			{
				if (TryNamedSet(s, out result, ps))
				{
					return true;
				}
			}

			result = null;
			return false;
		}

		private static bool TryNamedSet(string s, out PageSet result, PageSet pageSet)
		{
			// Compares with the rendered name, so only the exact ToString text of a named set, in
			// any case, is recognized.
			if (String.Compare(s, pageSet.ToString(), true) == 0)
			{
				result = pageSet;
				return true;
			}

			result = null;
			return false;
		}

		private static bool TryParse(CaptureCollection captures, out List<PageRange> pageRanges)
		{
			pageRanges = new List<PageRange>(captures.Count);
			foreach (Capture capture in captures)
			{
				PageRange pr;
				if (!PageRange.TryParse(capture.Value, out pr))
				{
					pageRanges = null;
					return false;
				}

				pageRanges.Add(pr);
			}

			return true;
		}

		//--- Methods ---

		private bool Includes(List<PageRange> pageRanges, int pageNum)
		{
			foreach (PageRange pr in pageRanges)
			{
				if (pr.Includes(pageNum))
				{
					return true;
				}
			}

			return false;
		}

		private static string GetDescription(PageSetTypes pageSetType, List<PageRange> pageRanges)
		{
			switch (pageSetType)
			{
			case PageSetTypes.All:
				return "Every page";

			case PageSetTypes.Even:
				return "Even-numbered pages";

			case PageSetTypes.Odd:
				return "Odd-numbered pages";

			case PageSetTypes.Custom:
				return GetPageList(pageRanges);

			default:
				return "Unknown type";
			}
		}

		private static string GetPageList(List<PageRange> pageRanges)
		{
			// An empty Custom set renders as an empty string.
			if (pageRanges.Count == 0)
			{
				return String.Empty;
			}

			StringBuilder pageList = new StringBuilder(pageRanges[0].ToString());
			for (int i = 1; i < pageRanges.Count; ++i)
			{
				pageList.AppendFormat(", {0}", pageRanges[i].ToString());
			}

			return pageList.ToString();
		}

		//--- Fields ---

		private static Regex pageListRegex = new Regex(@"^(?:(?:^|,)\s*(\d+(?:\s*-\s*\d+)?)\s*)+$");

		private PageSetTypes pageSetType;
	}
}

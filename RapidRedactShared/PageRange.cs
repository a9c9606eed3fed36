using System;
using System.Text.RegularExpressions;

namespace RapidRedact
{
	/// <summary>
	/// Represents a range of pages at which a <see cref="TemplateRedaction"/> could apply.
	/// Frequently, a range consists only of a single page, so that the redaction applies only
	/// at the same page number in every document that's redacted.  Parses strings representing
	/// a single page ("14") or a range of pages ("10-13").
	/// </summary>

	public class PageRange
	{
		public static PageRange Parse(string s)
		{
			PageRange result;
			if (!TryParse(s, out result))
			{
				throw new TemplateException(String.Format("Failed to parse pages \"{0}\"", s));
			}

			return result;
		}

		/// <summary>
		/// Whitespace is allowed around the numbers and the hyphen, and any other text fails. A
		/// single "0" parses, because only the two-number form checks that first is at least 1.
		/// </summary>
		public static bool TryParse(string s, out PageRange result)
		{
			// Match either an individual page number or a range of them.

			Match match = singlePageRegex.Match(s);
			if (match.Success)
			{
				return MakePageRange(match.Groups[1].Value, out result);
			}

			match = multiPageRegex.Match(s);
			if (match.Success)
			{
				return MakePageRange(match.Groups[1].Value, match.Groups[2].Value, out result);
			}

			result = null;
			return false;
		}

		/// <summary>
		/// Constructs the specified range of pages, counting the first as 1.
		/// If the first page is less than 1 or greater than the last, throws ArgumentException.
		/// </summary>

		public PageRange(int first, int last)
		{
			if (first < 1)
			{
				throw new ArgumentException(String.Format("Page range cannot start at {0}.", first));
			}

			if (first > last)
			{
				throw new ArgumentException(String.Format("{0} - {1} is not a valid page range", first, last));
			}

			this.first = first;
			this.last = last;
		}

		/// <summary>
		/// Constructs a range consisting of only the supplied page, counting the first as 1.
		/// The <see cref="Last"/> property is equal to the page you provided.
		/// </summary>

		public PageRange(int pageNum)
		{
			// Unlike the two-argument constructor, this one has no range check, so 0 or negative
			// pages are accepted.
			first = pageNum;
			last = pageNum;
		}

		public bool Includes(int pageNum)
		{
			return pageNum >= first && pageNum <= last;
		}

		public int First
		{
			get { return first; }
		}

		public int Last
		{
			get { return last; }
		}

		/// <summary>
		/// Renders this range of pages as a string of the form you'd
		/// use to create another one of these objects.  If this range
		/// has only one page, renders it as "3", e.g.  A range that
		/// includes multiple pages looks like "1-3."
		/// </summary>

		public override string ToString()
		{
			// Uses the same forms Parse accepts, so ToString output round-trips, e.g. 3-3 renders
			// as "3".
			if (first == last)
			{
				return first.ToString();
			}
			else
			{
				return String.Format("{0}-{1}", first, last);
			}
		}

		/// <summary>
		/// Determines whether this <see cref="PageRange"/> includes exactly the
		/// same pages as the supplied <paramref name="that"/>.
		/// </summary>

		public bool IsEquivalentTo(PageRange that)
		{
			return that != null
				&& first == that.first && last == that.last;
		}

		//--- Class Methods ---

		private static bool MakePageRange(string s, out PageRange result)
		{
			int pageNum;
			if (!Int32.TryParse(s, out pageNum))
			{
				result = null;
				return false;
			}

			result = new PageRange(pageNum);
			return true;
		}

		private static bool MakePageRange(string s1, string s2, out PageRange result)
		{
			int first, last;
			// Repeats the constructor's checks so that "5-3" or "0-2" return false rather than
			// throwing. Digits beyond Int32 also return false.
			if (!Int32.TryParse(s1, out first)
			 || !Int32.TryParse(s2, out last)
			 || first < 1 || first > last)
			{
				result = null;
				return false;
			}

			result = new PageRange(first, last);
			return true;
		}

		//--- Fields ---

		private int first;
		private int last;

		private static Regex singlePageRegex = new Regex(@"^\s*(\d+)\s*$");
		private static Regex multiPageRegex = new Regex(@"^\s*(\d+)\s*-\s*(\d+)\s*$");
	}
}

/*
 * Collects page numbers into a sorted chain of ranges, adding one page at a time. Each add walks
 * the chain from its start, extending a neighbouring range by one page or inserting a new
 * single-page range. A range grown at its end is joined with the next range when the two meet. The
 * chain therefore stays ordered, with no overlapping or adjacent ranges.
 */
using OCL_Trapeze;
using System.Collections.Generic;

namespace RapidRedact
{
	public class PageNumsAsRanges
	{
		/// <summary>
		/// Ranges are kept in ascending order, with a gap of at least one page between neighbours.
		/// </summary>
		private LinkedList<PageNumRange> pageRanges;

		public PageNumsAsRanges()
		{
			pageRanges = new LinkedList<PageNumRange>(); 
		}

		public PageNumsAsRanges(IEnumerable<int> pageNums) : this()
		{
			foreach (int pageNum in pageNums)
			{
				AddPage(pageNum);
			}
		}

		/// <summary>
		/// Covers pages FirstPageNum through FirstPageNum + PageCount - 1, e.g. first 4 and count 3
		/// give 4–6; a count of 0 adds nothing.
		/// </summary>
		public PageNumsAsRanges(PagesDeletedEventArgs e) : this()
		{
			AddPages(e.FirstPageNum, e.FirstPageNum + e.PageCount - 1);
		}

		public PageNumsAsRanges(PagesInsertedEventArgs e) : this()
		{
			AddPages(e.FirstPageNum, e.FirstPageNum + e.PageCount - 1);
		}

		public void AddPage(int pageNum)
		{
			// For an empty list this is null, so the page becomes the list's only range.
			LinkedListNode<PageNumRange> firstNode = pageRanges.First;

			AddPage(pageNum, firstNode);
		}

		public PageNumRange[] PageRanges
		{
			get
			{
				PageNumRange[] returnValue;

				returnValue = new PageNumRange[pageRanges.Count];

				int i = 0;

				foreach (PageNumRange range in pageRanges)
				{
					returnValue[i++] = range;
				}

				return returnValue;
			}
		}

		/// <summary>
		/// Recurses one node per range until the page fits. Lowering First never needs a merge,
		/// because a page one past the previous range's end was already taken by that range.
		/// </summary>
		private void AddPage(int pageNum, LinkedListNode<PageNumRange> node)
		{
			// If range is nonexistent or later than page, insert before
			if (node == null)
			{
				pageRanges.AddLast(new PageNumRange(pageNum, pageNum));
				return;
			}

			int before = node.Value.First - 1;
			if (pageNum < before)
			{
				pageRanges.AddBefore(node, new PageNumRange(pageNum, pageNum));
				return;
			}
			else if (pageNum == before)
			{
				node.Value.SetFirst(pageNum);
				return;
			}

			// If range includes page, nothing to do

			int after = node.Value.Last + 1;
			if (pageNum < after)
			{
				return;
			}

			// Else it must extend the range, or be in the next range, or be later

			if (pageNum == after)
			{
				// With [1–3] and [5–6], adding 4 extends the first range to 1–4, and the merge
				// then gives 1–6.
				node.Value.SetLast(pageNum);
				MergeWithNextRangeIfTouching(node);
				return;
			}

			// The page lies beyond this range and does not touch it, so the next range is tried.
			AddPage(pageNum, node.Next);
		}

		private void AddPages(int firstPageNum, int lastPageNum)
		{
			for (int i = firstPageNum; i <= lastPageNum; i++)
			{
				AddPage(i);
			}
		}

		private void MergeWithNextRangeIfTouching(LinkedListNode<PageNumRange> node)
		{
			if (node.Next == null)
			{
				return;
			}

			PageNumRange range1 = node.Value;
			PageNumRange range2 = node.Next.Value;
			if (!range1.Touches(range2))
			{
				return;
			}

			// The merged range is inserted after the node before both originals are removed by
			// reference.
			pageRanges.AddAfter(node, new PageNumRange(range1.First, range2.Last));
			pageRanges.Remove(range1);
			pageRanges.Remove(range2);
		}
	}
}

/*
 * An inclusive span of page numbers, so 3 to 5 has a PageCount of 3; only code in this assembly
 * can move its ends.
 */
namespace RapidRedact
{
	public class PageNumRange
	{
		int first;
		public int First
		{
			get
			{
				return first;
			}
		}

		int last;
		public int Last
		{
			get
			{
				return last;
			}
		}

		public int PageCount
		{
			get
			{
				return last - first + 1;
			}
		}

		/// <summary>
		/// True when the ranges overlap or are adjacent: 3–5 touches 6–8 because 5 &gt;= 5, but it
		/// does not touch 7–8.
		/// </summary>
		public bool Touches(PageNumRange other)
		{
			return first <= other.last + 1 && last >= other.first - 1;
		}

		internal PageNumRange(int first, int last)
		{
			this.first = first;
			this.last = last;
		}

		internal void SetFirst(int newFirst)
		{
			first = newFirst;
		}

		internal void SetLast(int newLast)
		{
			last = newLast;
		}
	}
}

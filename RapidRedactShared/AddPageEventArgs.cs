/*
 * Event data for one page: its number, its file, and a total page count where zero means the total
 * is unknown.
 */
using System;

namespace RapidRedact
{
	public class AddPageEventArgs : EventArgs
	{
		public readonly int PageNum;
		public readonly int TotalPages; // 0 = not known
		public readonly string FilePath;

		public AddPageEventArgs(int pageNum, int totalPages, string filePath)
		{
			PageNum = pageNum;
			TotalPages = totalPages;
			FilePath = filePath;
		}

		public bool TotalPagesKnown
		{
			get
			{
				return TotalPages != 0;
			}
		}
	}
}

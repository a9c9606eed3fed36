/*
 * Sets a ListView's last column to the client width minus the other columns' widths, never
 * narrower than 60 pixels, and does nothing for a null list or one with no columns.
 */
using System;
using System.Windows.Forms;

namespace WelcomeLauncher
{
    public static class Utilities
    {
        /// <summary>Widens or narrows the last column so the columns fill the list's width.</summary>
        public static void AutoSizeLastColumn(ListView listView)
        {
            if (listView == null || listView.Columns.Count == 0)
            {
                return;
            }

            int othersWidth = 0;
            for (int i = 0; i < listView.Columns.Count - 1; i++)
            {
                othersWidth += listView.Columns[i].Width;
            }

            var last = listView.Columns[listView.Columns.Count - 1];
            last.Width = Math.Max(60, listView.ClientSize.Width - othersWidth);
        }
    }
}

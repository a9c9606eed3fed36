// Stand-in for the outside UI library OCL_UI: the simple themed controls OdlLabel, OdlLinkLabel,
// OdlCheckBox and OdlListView, and Utilities (list view column sizing).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace OCL_UI
{
    public class OdlLabel : Label
    {
        public OdlLabel()
        {
            BackColor = Color.Transparent;
            ForeColor = Theme.Current.MainTC;
        }
    }

    public class OdlLinkLabel : LinkLabel
    {
        public OdlLinkLabel()
        {
            BackColor = Color.Transparent;
            ForeColor = Theme.Current.MainTC;
            LinkColor = Theme.Current.BrandColor1;
            ActiveLinkColor = Theme.Current.BrandColor2;
        }
    }

    public class OdlCheckBox : CheckBox
    {
        public OdlCheckBox()
        {
            ForeColor = Theme.Current.MainTC;
        }
    }

    public class OdlListView : ListView
    {
        public OdlListView()
        {
            BackColor = Theme.Current.FieldBGC;
            ForeColor = Theme.Current.MainTC;
            FullRowSelect = true;
            HideSelection = false;
        }
    }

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

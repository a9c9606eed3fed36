// Stand-in for the outside UI library OCL_UI: the simple themed controls OdlLabel, OdlLinkLabel,
// OdlCheckBox and OdlListView.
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
}

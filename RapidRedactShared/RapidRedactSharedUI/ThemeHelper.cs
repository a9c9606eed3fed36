using System.Windows.Forms;
using OCL_UI;

namespace RapidRedactSharedUI
{
    /// <summary>Applies the current theme to menus.</summary>
    public static class ThemeHelper
    {
        /// <summary>Colours the menu and its items with the theme and removes its drop shadow.</summary>
        public static void InitializeMenu(ToolStripDropDown menu)
        {
            // Drop shadows are turned off on this menu and, through ColourItems, on every submenu
            // below it.
            menu.DropShadowEnabled = false;
            menu.BackColor = Theme.Current.FieldBGC;
            menu.ForeColor = Theme.Current.MainTC;
            ColourItems(menu.Items);
        }

        /// <summary>
        /// Recurses through submenus so nested items take the theme colours too; items that are not
        /// ToolStripMenuItem are coloured but not descended into.
        /// </summary>
        private static void ColourItems(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                item.BackColor = Theme.Current.FieldBGC;
                item.ForeColor = Theme.Current.MainTC;
                if (item is ToolStripMenuItem menuItem && menuItem.HasDropDownItems)
                {
                    menuItem.DropDown.DropShadowEnabled = false;
                    ColourItems(menuItem.DropDownItems);
                }
            }
        }
    }
}

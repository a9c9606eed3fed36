// Stand-in for the outside persistence library OCL_Persist: StickyWindow, remembers a form's position, size and
// maximised state in the registry, under <StickyValue.RegistryKeyPath>\Windows\<form name>.
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace OCL_Persist
{
    public static class StickyWindow
    {
        private const int NotSet = int.MinValue;

        public static void Store(Form form)
        {
            Rectangle bounds = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
            string keyPath = KeyPath(form);
            RegistryHelper.SetInt(bounds.Left, "Left", keyPath);
            RegistryHelper.SetInt(bounds.Top, "Top", keyPath);
            RegistryHelper.SetInt(bounds.Width, "Width", keyPath);
            RegistryHelper.SetInt(bounds.Height, "Height", keyPath);
            RegistryHelper.SetInt(form.WindowState == FormWindowState.Maximized ? 1 : 0, "Maximised", keyPath);
        }

        /// <summary>Moves the form to its stored position, if one is stored and its title bar would be on a screen.</summary>
        public static void RestoreLocation(Form form)
        {
            string keyPath = KeyPath(form);
            int left = RegistryHelper.GetInt("Left", keyPath, NotSet);
            int top = RegistryHelper.GetInt("Top", keyPath, NotSet);
            if (left == NotSet || top == NotSet)
            {
                return;
            }
            var titleBar = new Point(left + 20, top + 10);
            if (Screen.AllScreens.Any(screen => screen.WorkingArea.Contains(titleBar)))
            {
                form.StartPosition = FormStartPosition.Manual;
                form.Location = new Point(left, top);
            }
        }

        /// <summary>Gives the form its stored size and maximised state, if stored.</summary>
        public static void RestoreSize(Form form)
        {
            string keyPath = KeyPath(form);
            int width = RegistryHelper.GetInt("Width", keyPath, NotSet);
            int height = RegistryHelper.GetInt("Height", keyPath, NotSet);
            if (width > 0 && height > 0)
            {
                form.Size = new Size(width, height);
            }
            if (RegistryHelper.GetInt("Maximised", keyPath, 0) != 0)
            {
                form.WindowState = FormWindowState.Maximized;
            }
        }

        private static string KeyPath(Form form)
        {
            string name = string.IsNullOrEmpty(form.Name) ? form.GetType().Name : form.Name;
            return StickyValue.RegistryKeyPath + @"\Windows\" + name;
        }
    }
}

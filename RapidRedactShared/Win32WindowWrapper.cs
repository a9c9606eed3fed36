/*
 * Wraps a raw window handle in IWin32Window, so Windows Forms calls that take that interface can
 * use it.
 */
using System.Windows.Forms;

namespace RapidRedact
{
    public class Win32WindowWrapper : IWin32Window
    {
        private readonly System.IntPtr hWnd;

        public Win32WindowWrapper(System.IntPtr hWnd)
        {
            this.hWnd = hWnd;
        }

        public System.IntPtr Handle => hWnd;
    }
}

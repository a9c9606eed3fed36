// Stand-in for the outside UI library OCL_UI.Events: the event raised when the view shown
// in a main window changes.
using System;

namespace OCL_UI.Events
{
    public delegate void ViewChangeHandler(object sender, ViewChangeEventArgs e);

    public class ViewChangeEventArgs : EventArgs
    {
        public ViewChangeEventArgs(IOdlView view)
        {
            View = view;
        }

        /// <summary>The view now shown.</summary>
        public IOdlView View { get; }
    }
}

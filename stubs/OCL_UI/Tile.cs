// Stand-in for the outside UI library OCL_UI: Tile, a clickable themed panel (a UserControl)
// that can show a dashed border while something is dragged over it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace OCL_UI
{
    public class Tile : UserControl
    {
        private readonly List<EventHandler> _clickHandlers = new List<EventHandler>();
        private bool _showDragDropBorder;

        public Tile()
        {
            BackColor = Theme.Current.FieldBGC;
            ForeColor = Theme.Current.MainTC;
            Cursor = Cursors.Hand;
            DoubleBuffered = true;
        }

        /// <summary>True to draw the drag-and-drop border.</summary>
        public bool ShowDragDropBorder
        {
            get { return _showDragDropBorder; }
            set
            {
                _showDragDropBorder = value;
                Invalidate();
            }
        }

        /// <summary>Whether the border was drawn at the last paint.</summary>
        public bool ShowingDragDropBorder { get; private set; }

        /// <summary>Calls the handler when the tile or anything on it is clicked.</summary>
        public void AddClickEventHandler(EventHandler handler)
        {
            _clickHandlers.Add(handler);
            Click += handler;
            foreach (Control child in Controls)
            {
                child.Click += handler;
            }
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            foreach (var handler in _clickHandlers)
            {
                e.Control.Click += handler;
            }
        }

        /// <summary>Places a child control at the given top, centred across the tile between the margins;
        /// a negative width keeps the control's width.</summary>
        protected void RefreshControl(Control control, int width, int top, int leftMargin, int rightMargin)
        {
            if (width >= 0)
            {
                control.Width = width;
            }

            int x = leftMargin + (Width - leftMargin - rightMargin - control.Width) / 2;
            control.Location = new Point(x, top);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            ShowingDragDropBorder = _showDragDropBorder;
            if (!_showDragDropBorder)
            {
                return;
            }

            using (var pen = new Pen(Theme.Current.BrandColor1, 2F) { DashStyle = DashStyle.Dash })
            {
                e.Graphics.DrawRectangle(pen, 1, 1, Width - 3, Height - 3);
            }
        }
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;

namespace EvteTo.CustomControls
{
    /// <summary>
    /// A panel that ShowFloating shows as a borderless top-level window at its Location, taken in
    /// screen coordinates. Setting Visible to false hides the window; ShowFloating shows it again.
    /// </summary>
    public class PopUpControl : Panel
    {
        private Form mHost;
        private bool mWrapToControl;

        /// <summary>
        /// When set, ShowFloating sizes the popup to hold the controls put into it.
        /// </summary>
        public bool WrapToControl
        {
            get { return mWrapToControl; }
            set { mWrapToControl = value; }
        }

        public void ShowFloating()
        {
            Point location = Location;
            if (mHost == null)
            {
                mHost = new Form();
                mHost.FormBorderStyle = FormBorderStyle.None;
                mHost.ShowInTaskbar = false;
                mHost.StartPosition = FormStartPosition.Manual;
                mHost.TopMost = true;
                mHost.Controls.Add(this);
            }
            if (mWrapToControl && Controls.Count > 0)
            {
                Size size = Size.Empty;
                foreach (Control control in Controls)
                    size = new Size(Math.Max(size.Width, control.Right), Math.Max(size.Height, control.Bottom));
                ClientSize = size;
            }
            Bounds = new Rectangle(Point.Empty, Size);
            mHost.Bounds = new Rectangle(location, Size);
            Visible = true;
            mHost.Show();
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // The caller hides the popup through the panel's Visible; the window goes with it.
            if (mHost != null && mHost.Visible && !Visible)
                mHost.Hide();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && mHost != null)
            {
                Form host = mHost;
                mHost = null;
                host.Controls.Remove(this);
                host.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;

namespace EvteTo.CustomControls
{
    /// <summary>
    /// A tooltip that also tells where its tip is on the screen while it shows.
    /// </summary>
    public class ToolTipEx : ToolTip
    {
        private Control m_control;
        private Rectangle m_bounds = Rectangle.Empty;
        private int m_shownAt;

        public ToolTipEx()
        {
            Popup += new PopupEventHandler(OnPopup);
        }

        /// <summary>
        /// Screen rectangle of the tip while it shows: the tip shows from its popup until the
        /// mouse leaves its control, the AutoPopDelay passes or the tooltip is switched off.
        /// Empty otherwise.
        /// </summary>
        public Rectangle Bounds
        {
            get
            {
                if (m_control == null || m_control.IsDisposed || !Active ||
                    Environment.TickCount - m_shownAt > AutoPopDelay ||
                    !m_control.ClientRectangle.Contains(m_control.PointToClient(Control.MousePosition)))
                {
                    return Rectangle.Empty;
                }
                return m_bounds;
            }
        }

        private void OnPopup(object sender, PopupEventArgs e)
        {
            // The tip is placed below the cursor.
            Point location = Control.MousePosition;
            location.Offset(0, SystemInformation.CursorSize.Height);
            m_control = e.AssociatedControl;
            m_bounds = new Rectangle(location, e.ToolTipSize);
            m_shownAt = Environment.TickCount;
        }
    }
}

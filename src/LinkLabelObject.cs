using System.Drawing;
using System.Windows.Forms;

namespace EvteTo.CustomControls
{
    /// <summary>
    /// This wraps a LinkLabel as an ObjectEx. It keeps its own bounds, colours and visibility and
    /// forwards each change to the label.
    /// </summary>
    public class LinkLabelObject : ObjectEx
    {
        private LinkLabel m_linkLabel;

        public LinkLabelObject()
        {
        }
        public LinkLabel LinkLabel
        {
            set 
            { 
                // Bounds, BackColor, ForeColor and Visible reach the label only once it is set, so a
                // clone, which has none, keeps its values alone. A newly attached label always
                // starts hidden.
                m_linkLabel = value;
                this.HasControl = true;
                m_visible = false;
                m_linkLabel.Visible = false;
            }
            get { return m_linkLabel; }
        }

        public override Rectangle Bounds
        {
            get { return m_rc; }
            set 
            { 
                m_rc = value;
                // The label is inset by one pixel on every side. For example, bounds (10, 20, 100,
                // 30) give the label (11, 21, 98, 28).
                if (m_linkLabel != null)
                    m_linkLabel.Bounds = new Rectangle( m_rc.Left + 1, m_rc.Top + 1, m_rc.Width - 2, m_rc.Height - 2);
            }
        }
        public override Color BackColor
        {
            get { return m_backColor; }
            set 
            {
                m_backColor = value;
                if (m_linkLabel != null)
                    m_linkLabel.BackColor = m_backColor;
            }
        }
        public override Color ForeColor
        {
            get { return m_foreColor; }
            set 
            { 
                m_foreColor = value;
                if (m_linkLabel != null)
                    m_linkLabel.ForeColor = m_foreColor;
            }
        }
        public override bool Visible
        {
            get { return m_visible; }
            set 
            {
                m_visible = value;
                if (m_linkLabel != null)
                    m_linkLabel.Visible = m_visible;

                // If we are turning off the Visible attribute,
                // we need invalidate to clean up real estate
                if (Redraw && !m_rc.IsEmpty && !m_visible && (Owner != null))
                {
                    Invalidate();
                }
            }
        }
        public override void RemoveControl()
        {
            if (m_linkLabel != null)
            {
                m_linkLabel.Dispose();
                // After removal, ShowControl and the property setters still work because they
                // check for null.
                m_linkLabel = null;
            }
        }

        // this shows or hides the control associated with this object
        // it does not change the appearance of the object (object is the same 
        // to anyone looking at it)
        public override void ShowControl(bool show)
        {
            // show the associated control
            if (m_linkLabel != null)
            {
                if (show)
                {
                    m_linkLabel.Show();
                }
                else
                {
                    m_linkLabel.Hide();
                }
            }
        }
    }
}

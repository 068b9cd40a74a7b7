using System.Drawing;
using System.Windows.Forms;

namespace EvteTo.CustomControls
{
    /// <summary>
    /// Mysteriously, the Label control has its width fixed when something
    /// docks on it without being in a layout control.
    /// Discuss here: http://www.eggheadcafe.com/conversation.aspx?messageid=32009334&threadid=31978331
    /// This is our replacement.
    /// </summary>
    public class DockLabel : System.Windows.Forms.Control
    {
        private Size _lastPreferredSize = new Size(-1, -1);

        public DockLabel()
        {
            // With Opaque and AllPaintingInWmPaint the background is not erased separately, so
            // OnPaint fills the clip area itself.
            SetStyle(
                ControlStyles.UserPaint |
                ControlStyles.Opaque |
                ControlStyles.AllPaintingInWmPaint,
                true
            );
            Text = null;
            AutoSize = true;
            SetAutoSizeMode(AutoSizeMode.GrowAndShrink);
            Padding = new System.Windows.Forms.Padding(0, 0, 0, 0);
            Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.FillRectangle(
                EvteTo.CustomControls.Util.StockResources.SolidBrush(BackColor), e.ClipRectangle
            );
            // Drawn by the same engine and wrap flag that GetPreferredSize measures with.
            TextRenderer.DrawText(
                e.Graphics, Text, Font, ClientRectangle, ForeColor, TextFormatFlags.WordBreak
            );
        }

        /// <summary>
        /// Text and font changes clear the cached height so it is measured again.
        /// </summary>
        protected override void OnTextChanged(System.EventArgs e)
        {
            base.OnTextChanged(e);
            ResetLastPreferredSize();
        }

        protected override void OnFontChanged(System.EventArgs e)
        {
            base.OnFontChanged(e);
            ResetLastPreferredSize();
        }

        private void ResetLastPreferredSize()
        {
            _lastPreferredSize = new Size(-1, -1);
        }

        /// <summary>
        /// For Top or Bottom docking the height is the text wrapped at the width. Any other dock
        /// accepts the proposed size unchanged.
        /// </summary>
        public override System.Drawing.Size GetPreferredSize(System.Drawing.Size proposedSize)
        {
            if (Dock == DockStyle.Top || Dock == DockStyle.Bottom)
            {
                // The proposed width is the wrap width; the current width stands in only when no
                // width is proposed.
                int width = Size.Width;
                if (proposedSize.Width > 0)
                {
                    width = proposedSize.Width;
                }
                // Measurement is cached per width. The -1 width set by ResetLastPreferredSize
                // forces a new one.
                if (_lastPreferredSize.Width != width)
                {
                    Size textSize = TextRenderer.MeasureText(
                        Text, Font, new Size(width, 0), TextFormatFlags.WordBreak
                    );
                    _lastPreferredSize = new Size(width, textSize.Height);
                }
                // The proposed width is returned, so only the height comes from the measured text.
                return new Size(proposedSize.Width, _lastPreferredSize.Height);
            }
            else
            {
                return proposedSize;
            }
        }
    } // DockLabel
} // EvteTo.CustomControls

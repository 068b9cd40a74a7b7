using System;
using System.Drawing;
using System.Windows.Forms;
using EvteTo.CustomControls.Util;

namespace EvteTo.CustomControls
{
    /// <summary>
    /// Label that trims text which does not fit and shows it as a tooltip.
    /// </summary>
    public class LabelEx : Label
    {
        /// <summary>
        /// The label owns this tooltip and disposes it in Dispose.
        /// </summary>
        private ToolTipEx m_tooltip;
        private bool m_antiAliasedText = true;
        
        public LabelEx()
        {
            m_tooltip = new ToolTipEx();
        }
       
        // Whether to use anti-aliased text rendering
        public bool AntiAliasedText 
        {
            get { return m_antiAliasedText; }
            set { m_antiAliasedText = value; }
        }

        // tooltip text, used when control is too small to display text
        public string TooltipText 
        {
            set 
            {
                this.m_tooltip.SetToolTip(this, value);
                // An empty string switches the tooltip off. Any value set here is replaced by
                // SetToolTip on the next resize or text change.
                m_tooltip.Active = value != String.Empty;
            }
        }

        // sets property of existing tooltip
        protected void SetToolTip()
        {
            // The full text goes into the tooltip only when the measured text is wider than the
            // label. Measuring uses the same anti-alias flag as painting, so the tooltip appears
            // exactly when OnPaint trims the text.
            int textExtent = DrawA.GetTextExtent(this, this.Text, m_antiAliasedText);

            if (textExtent > this.Width)
            {
                this.m_tooltip.SetToolTip(this, this.Text);
                this.m_tooltip.Active = true;
            }
            else
            {
                this.m_tooltip.SetToolTip(this, "");
                this.m_tooltip.Active = false;
            }
        }

        // Get notified when the control resizes
        protected override void OnResize(System.EventArgs e)
        {
            base.OnResize(e);
            // Shrinking or growing the label can change whether the text overflows.
            SetToolTip();
        }
        
        //
        // Do any required custom drawing here
        //
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            // Is the string to long to display
            int textExtent = DrawA.GetTextExtent(this, Text, m_antiAliasedText);

            // string format determines how text will be painted with or 
            // without clipping
            StringFormat sf = new StringFormat();

            // Only the horizontal part of TextAlign is mapped. The vertical part leaves the
            // StringFormat unchanged.
            switch (this.TextAlign) 
            {
                case ContentAlignment.TopLeft:
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.BottomLeft:
                    sf.Alignment = StringAlignment.Near;
                    break;

                case ContentAlignment.TopCenter:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.BottomCenter:
                    sf.Alignment = StringAlignment.Center;
                    break;

                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    // Is the string to long to display
                    if (textExtent > this.Width)
                    {
                        sf.Alignment = StringAlignment.Near;
                    }
                    else
                    {
                        sf.Alignment = StringAlignment.Far;
                    }
                    break;
            }

            // turn off word wrapping if the text fits
            if (textExtent <= this.Width) 
            {
                // Text that does not fit is trimmed and drawn without this format, so NoWrap only
                // matters for the fitting case.
                sf.FormatFlags = StringFormatFlags.NoWrap;
            }

            // Should normal text or anti-aliased text be used
            if (m_antiAliasedText)
            {
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            }

            // Clear out the background to the correct color
            SolidBrush brushBack = StockResources.SolidBrush(BackColor);
            // base.OnPaint is never called, so this method paints both the background and the
            // text.
            e.Graphics.FillRectangle(brushBack, 0, 0, this.Width, this.Height);

            // Draw the text
            SolidBrush brushFore = StockResources.SolidBrush(ForeColor);
            if (textExtent > this.Width)
            {
                // trimtext concatenates ellipsis onto the end of the resulting string
                string sDisplay = Text;
                // This shortens a copy of Text to fit Width and appends an ellipsis. It is drawn
                // at the origin without the StringFormat, so TextAlign has no effect while
                // trimming.
                DrawA.TrimText(this, this.Width, m_antiAliasedText, ref sDisplay);
                e.Graphics.DrawString(sDisplay, Font, brushFore,0, 0);
            }
            else 
            {
                e.Graphics.DrawString(Text, Font, brushFore, this.ClientRectangle, sf);
            }
            sf.Dispose();
        }
        
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            // New text may overflow where the old text did not.
            SetToolTip();
        }       
        
        protected override void Dispose( bool disposing )
        {
            if (disposing)
            {
                m_tooltip.Dispose();
            }

            base.Dispose (disposing);
        }
    }
}

/*
 * Link label whose three link colors all start at one shared default color, with underlining
 * turned off. It re-exposes those colors with ShouldSerialize/Reset pairs, so the Windows Forms
 * designer writes a color only when it differs from the default. Each OnPaint also copies the
 * freshly painted pixels into a GDI bitmap. While the control is hidden, DoDraw can blit that copy
 * onto another surface. Dispose deletes the bitmap handle.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using EvteTo.CustomControls.Win32;

namespace EvteTo.CustomControls
{
	/// <summary>
	/// LinkLabelEx
	/// 
	/// This custom control exposes the hidden LinkColor properties of the base 
	/// LinkLabel class.
	/// </summary>
	public class LinkLabelEx : LinkLabel
	{
		private System.ComponentModel.Container components = null;
        private bool m_antiAliasedText;

        /// <summary>
        /// The constructor, every ShouldSerialize method and every Reset method compare against or
        /// assign this value.
        /// </summary>
        public static Color DEFAULT_COLOR = ColorTranslator.FromHtml("#0066FF");
        /// <summary>
        /// GDI bitmap handle holding the last painted image; zero until the first OnPaint, replaced
        /// on every paint, deleted in Dispose.
        /// </summary>
        private IntPtr m_bitmap = System.IntPtr.Zero;

		public LinkLabelEx()
        {
            InitializeComponent();
            this.ActiveLinkColor = DEFAULT_COLOR;
            this.LinkColor = DEFAULT_COLOR;
            this.VisitedLinkColor = DEFAULT_COLOR;
            this.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;            
		}

        public new Color LinkColor
        {
            set { base.LinkColor = value; }
            get { return base.LinkColor; }
        }

        /// <summary>
        /// The designer finds ShouldSerializeX and ResetX by name for property X; returning false
        /// keeps the default color out of generated code.
        /// </summary>
        public bool ShouldSerializeLinkColor()
        {
           return LinkColor != DEFAULT_COLOR;
        }

        public void ResetLinkColor()
        {
           LinkColor = DEFAULT_COLOR;
        }

        public new Color ActiveLinkColor
        {
            set { base.ActiveLinkColor = value; }
            get { return base.ActiveLinkColor; }
        }

        public bool ShouldSerializeActiveLinkColor()
        {
           return ActiveLinkColor != DEFAULT_COLOR;
        }

        public void ResetActiveLinkColor()
        {
           ActiveLinkColor = DEFAULT_COLOR;
        }

        public new Color VisitedLinkColor
        {
            set { base.VisitedLinkColor = value; }
            get { return base.VisitedLinkColor; }
        }

        public bool ShouldSerializeVisitedLinkColor()
        {
           return VisitedLinkColor != DEFAULT_COLOR;
        }

        public void ResetVisitedLinkColor()
        {
           VisitedLinkColor = DEFAULT_COLOR;
        }

        /// <summary>
        /// Matches the value set in the constructor, so the designer omits LinkBehavior unless it
        /// was changed.
        /// </summary>
        [DefaultValue(System.Windows.Forms.LinkBehavior.NeverUnderline)]
        new public System.Windows.Forms.LinkBehavior LinkBehavior
        {
            set { base.LinkBehavior = value; }
            get { return base.LinkBehavior; }
        }

		protected override void Dispose(bool disposing)
        {
			if (disposing)
            {
				if (components != null)
                {
					components.Dispose();
                }

                // The bitmap is an unmanaged GDI object that the garbage collector does not free,
                // so it is deleted here explicitly.
                if (m_bitmap != IntPtr.Zero)
                {
                    WinUserCall.DeleteObject(m_bitmap);
                }
			}
			base.Dispose(disposing);
		}

		#region Designer generated code
		private void InitializeComponent()
        {
			this.components = new System.ComponentModel.Container();
		}
		#endregion

        // Repaint gets delayed by a lot for LinkLabel, so draw the cached
        // bitmap directly while the control is hidden
        public void DoDraw(Graphics g)
        {
            // Draws only while hidden and after at least one paint has produced a snapshot;
            // otherwise the call does nothing.
            if (!Visible && m_bitmap != IntPtr.Zero)
            {
                IntPtr hdcScreen = g.GetHdc();
                IntPtr hdcMem = WinUserCall.CreateCompatibleDC(hdcScreen);
                IntPtr holdBitmap = WinUserCall.SelectObject(hdcMem, m_bitmap);
                // Bounds is in the parent's client coordinates, so the image lands at the label's
                // place on a surface that uses those coordinates.
                WinUserCall.BitBlt(hdcScreen, Bounds.Left, Bounds.Top, Bounds.Width, Bounds.Height, hdcMem, 0, 0, PatBltTypes.SRCCOPY);
                // The original bitmap is selected back before DeleteDC, so m_bitmap is not left
                // selected into a deleted DC and stays usable for later draws.
                WinUserCall.SelectObject(hdcMem, holdBitmap);
                WinUserCall.DeleteDC(hdcMem);
                g.ReleaseHdc(hdcScreen);
            }
        }
      

        // Whether to use anti-aliased text rendering
        [DefaultValue(false)]
        public bool AntiAliasedText
        {
            get { return m_antiAliasedText; }
            set { m_antiAliasedText = value; }
        }

        // Cache the bitmap. Do our own drawing if possible
        protected override void OnPaint(PaintEventArgs e)
        {
            // Set before base.OnPaint so the base class draws the text with this hint.
            if (m_antiAliasedText)
            {
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            }

            base.OnPaint(e);

            // The snapshot is taken after base.OnPaint, so it holds the finished link text.
            IntPtr hdcScreen = e.Graphics.GetHdc();
            IntPtr hdcMem = WinUserCall.CreateCompatibleDC(hdcScreen);

            // Only one snapshot handle is kept at a time; the old one is freed before a new one is
            // made.
            if (this.m_bitmap != IntPtr.Zero)
            {
                WinUserCall.DeleteObject(m_bitmap);
            }
            // The bitmap is compatible with the paint DC and sized to the control's Bounds, for
            // example 120 by 16 for a 120 by 16 label.
            m_bitmap = WinUserCall.CreateCompatibleBitmap(hdcScreen, Bounds.Width, Bounds.Height);
            IntPtr holdBitmap = WinUserCall.SelectObject(hdcMem, this.m_bitmap);
            // Copies from the paint DC starting at its origin, that is, from the control's
            // top-left corner.
            WinUserCall.BitBlt(hdcMem, 0, 0, Bounds.Width, Bounds.Height, hdcScreen, 0, 0, PatBltTypes.SRCCOPY);
            WinUserCall.SelectObject(hdcMem, holdBitmap);
            WinUserCall.DeleteDC(hdcMem);

            e.Graphics.ReleaseHdc(hdcScreen);
        }      
	}
}

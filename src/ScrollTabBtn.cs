/*
 * Draws a two-half scroll button from a bitmap and turns presses into ScrollTab events carrying +1
 * for the left half and -1 for the right. Hovering highlights the half under the cursor with a
 * raised border. A press clears the highlight, fires ScrollTab once and starts a 10 ms timer.
 * While the left mouse button stays down, the timer fires again after more than 200 ms and then
 * after more than 50 ms each time. Init must run before the control paints, because OnPaint draws
 * the bitmap that Init loads.
 */
using System;
using System.Resources;
using System.Drawing;
using System.Windows.Forms;
using EvteTo.CustomControls.Util;

namespace EvteTo.CustomControls
{
    /// <summary>
    /// Summary description for ScrollTabBtn.
    /// </summary>
    public class ScrollTabBtn : System.Windows.Forms.UserControl
    {
        #region private data members
        /// <summary>
        /// Delay before the first repeat; m_interval drops to 50 after that repeat and returns to
        /// this value on release.
        /// </summary>
        private const int INTERVAL = 200;
        /// <summary>
        /// +1 while the left half is pressed, -1 for the right; every ScrollTab call of one press
        /// gets the same value.
        /// </summary>
        private int m_scrollDirection;
        private int m_interval = INTERVAL;
        /// <summary>
        /// TickCount of the press or of the last repeat, from which OnScrollTimer measures the
        /// delay.
        /// </summary>
        private int m_tickCountStart;

        private Bitmap m_bitmap;
        private Timer m_timer;
        /// <summary>
        /// Half currently under the cursor; OnPaint reads it to place the border.
        /// </summary>
        private HitTestScrollBtn m_ht;
        #endregion

        #region events
        public event ScrollTabBtnEventHandler ScrollTab;
        #endregion

        #region public methods
        public ScrollTabBtn()
        {
            m_timer = new Timer();
            // The timer only polls, and the TickCount comparison in OnScrollTimer sets the repeat
            // rate, so this tick only bounds how late a repeat can come.
            m_timer.Interval = 10;
            m_timer.Tick += new EventHandler(OnScrollTimer);

            // All drawing happens in OnPaint into a back buffer, so the Invalidate and Update
            // pairs repaint without flicker.
            SetStyle(ControlStyles.UserPaint |
                ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
        }

        public void Init(System.Windows.Forms.Control parent, ResourceManager imageResources)
        {
            m_bitmap = (Bitmap)imageResources.GetObject("scrollbtn");
            // Red pixels become transparent so the fill drawn first in OnPaint shows through them.
            m_bitmap.MakeTransparent(System.Drawing.Color.Red);
            BackColor = Color.White;
            Parent = parent;
            // Brought forward once it has a parent, so it sits in front of the parent's children.
            BringToFront();
            // The control takes the bitmap's size, which HitTest and OnPaint split into halves.
            Size = new Size(m_bitmap.Width, m_bitmap.Height);
        }
        #endregion

        #region private methods

        private HitTestScrollBtn HitTest(int x, int y)
        {
            HitTestScrollBtn ht = HitTestScrollBtn.None;

            // Integer division sets the halves: for a width of 21, x 0 to 9 is Left, 10 to 19 is
            // Right and x 20 is in neither, giving None.
            Rectangle rectangle = new Rectangle(0, 0, Size.Width / 2, Size.Height);
            if (rectangle.Contains(x, y))
            {
                ht = HitTestScrollBtn.Left;
            }
            else
            {
                rectangle = new Rectangle(rectangle.Width, 0, rectangle.Width, Size.Height);
                if (rectangle.Contains(x, y))
                {
                    ht = HitTestScrollBtn.Right;
                }
            }
            return ht;
        }

        private void ResetHitTest()
        {
            m_ht = HitTestScrollBtn.None;
            Invalidate();
            // Update paints at once instead of waiting for the next paint message, so the
            // highlight is gone before any scrolling starts.
            Update();
        }

        private void Draw3DBorder(Graphics g, int x, int y, int width, int height, Border3DStyle borderStyle)
        {
            ControlPaint.DrawBorder3D(g, x, y, width, height, borderStyle);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            ResetHitTest();
            base.OnMouseLeave(e);
        }

        protected override void OnMouseMove(MouseEventArgs mevent)
        {
            // Hover is tracked only while the left button is up, so the highlight cleared on press
            // stays off until release.
            if (Control.MouseButtons != MouseButtons.Left)
            {
                m_ht = HitTest(mevent.X, mevent.Y);
                Invalidate();
                Update();
            }
            base.OnMouseMove(mevent);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // A press does nothing when no handler is attached, and the timer never starts.
            if (ScrollTab != null)
            {
                // Stamping the press time makes the first repeat wait the full 200 ms.
                m_tickCountStart = System.Environment.TickCount;
                HitTestScrollBtn ht = HitTest(e.X, e.Y);

                if (ht == HitTestScrollBtn.Left)
                {
                    ResetHitTest();
                    m_scrollDirection = 1;
                    m_timer.Start();
                }
                else if (ht == HitTestScrollBtn.Right)
                {
                    ResetHitTest();
                    m_scrollDirection = -1;
                    m_timer.Start();
                }

                // Fires once straight away when the press hits either half.
                if (ht != HitTestScrollBtn.None)
                    ScrollTab(m_scrollDirection);
            }
        }

        public void OnScrollTimer(System.Object sender, System.EventArgs e)
        {
            // Reads the live button state instead of waiting for a mouse-up, so releasing
            // anywhere, even off the control, ends the repeat.
            if (Control.MouseButtons == MouseButtons.Left)
            {
                if ((System.Environment.TickCount - m_tickCountStart) > m_interval)
                {
                    // With exact 10 ms ticks and a press at 0 ms, the first repeat fires at 210 ms
                    // and each later one about 60 ms after the last, since the gap must exceed 50.
                    m_interval = 50;
                    m_tickCountStart = System.Environment.TickCount;
                    this.ScrollTab(m_scrollDirection);
                }
            }
            else
            {
                m_timer.Stop();
                m_tickCountStart = 0;
                // Restores the long first delay for the next press.
                m_interval = INTERVAL;
            }
        }
        #endregion

        #region OnPaint

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;

            // The fill comes before the bitmap so its transparent pixels show this color.
            graphics.FillRectangle(
                StockResources.A192R123G134B156SolidBrush,
                0, 0, Width, Height);
            graphics.DrawImage(m_bitmap, 0, 0);

            if (m_ht == HitTestScrollBtn.Left)
            {
                Draw3DBorder(graphics, 0, 0, Size.Width / 2,
                    Size.Height, Border3DStyle.RaisedOuter);
            }
            else if (m_ht == HitTestScrollBtn.Right)
            {
                // The right border starts at Size.Width / 2 with the same width as the left one,
                // matching the area HitTest calls Right.
                Draw3DBorder(graphics, Size.Width / 2, 0, Size.Width / 2,
                    Size.Height, Border3DStyle.RaisedOuter);
            }
        }
        #endregion
    }
}

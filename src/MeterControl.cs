/*
 * Draws a horizontal segmented meter: a gray background with divider lines, over which a colored
 * foreground shows only up to the width that matches the current value. Both layers are bitmaps
 * built lazily in OnPaint at the current client size and cached in mBack and mFore. Size, segment,
 * threshold and color changes go through Recompose, which drops only the bitmaps the control built
 * itself, so images assigned through MeterBackgroundImage and MeterForegroundImage are drawn
 * unscaled as given and kept across changes. Value, Minimum and Maximum only invalidate, since the
 * cached layers do not depend on them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
namespace EvteTo.CustomControls {
   public class MeterControl : System.Windows.Forms.UserControl {
      private System.ComponentModel.Container components;
      long mValueMin;
      long mValueMax=100;
      long mValueCurrent=25;
      int mSegments=10;
      int mThreshold1=7;
      int mThreshold2=9;
      /// <summary>
      /// All three colors start equal, so the bands look alike until one is changed.
      /// </summary>
      Color mColor1=Color.FromArgb(43,99,152);
      Color mColor2= Color.FromArgb(43,99,152);
      Color mColor3=Color.FromArgb(43,99,152);
      /// <summary>
      /// Either a composed bitmap or one set by a caller; null makes the next paint compose a new
      /// one.
      /// </summary>
      Bitmap mBack;
      Bitmap mFore;
      Bitmap mComposedBack, mComposedFore;   // the images the control composed itself

      [Category("Appearance"), Description("Minimum represented value (default 0")]
      public long Minimum {
         get {
           return mValueMin;
         }
         set {
           mValueMin = value;
           Invalidate();
         }
      }
      [Category("Appearance"), Description("Maximum represented value (default 100")]
      public long Maximum {
         get {
           return mValueMax;
         }
         set {
           mValueMax = value;
           Invalidate();
         }
      }
      [Category("Appearance"), Description("Current value")]
      public long Value {
         get {
           return mValueCurrent;
         }
         set {
           // Only the upper bound is enforced here: with Maximum 100, setting 150 stores 100,
           // while a value below Minimum is stored and leaves the foreground undrawn.
           mValueCurrent = Math.Min(mValueMax,value);
           Invalidate();
         }
      }
      [Category("Appearance"), Description("Number of segments to display (default 10")]
      public int Segments {
         get {
           return mSegments;
         }
         set {
           mSegments = value;
           Recompose();
         }
      }
      [Category("Appearance"), Description("First segment (0-based) that should draw in Color2 (default 7)")]
      public int Threshold1 {
         get {
           return mThreshold1;
         }
         set {
           mThreshold1 = value;
           Recompose();
         }
      }
      [Category("Appearance"), Description("First segment (0-based) that should draw in Color3 (default 9)")]
      public int Threshold2 {
         get {
           return mThreshold2;
         }
         set {
           mThreshold2 = value;
           Recompose();
         }
      }
      [Category("Appearance"), Description("Color for the initial set of segments (default blueish)")]
      public Color Color1 {
         get {
           return mColor1;
         }
         set {
           mColor1 = value;
           Recompose();
         }
      }
      [Category("Appearance"), Description("Color for the second set of segments (default blueish)")]
      public Color Color2 {
         get {
           return mColor2;
         }
         set {
           mColor2 = value;
           Recompose();
         }
      }
      [Category("Appearance"), Description("Color for the final set of segments (default blueish)")]
      public Color Color3 {
         get {
           return mColor3;
         }
         set {
           mColor3 = value;
           Recompose();
         }
      }
        [Category("Appearance"), Description("The texture image for the empty section of the meter")]
        public Bitmap MeterBackgroundImage
        {
            get
            {
                return mBack;
            }
            set
            {
                // Assigning does not invalidate, so a new image shows at the next paint; assigning
                // null makes the control compose its own.
                mBack = value;
            }
        }

        [Category("Appearance"), Description("The texture image for the full section of the meter")]
        public Bitmap MeterForegroundImage
        {
            get
            {
                return mFore;
            }
            set
            {
                mFore = value;
            }
        }


      public MeterControl()
      {
         // This call is required by the Windows.Forms Designer.
         InitializeComponent();
      }
      void DrawLines(Graphics g) {
         // Lines drawn in the control's BackColor appear as gaps between segments.
         Pen p = EvteTo.CustomControls.Util.StockResources.Pen(BackColor);

         for (int i=1; i<mSegments; i++) {
           // Segment borders are integer fractions of the width: 10 segments over 200 pixels give
           // lines at 20, 40, up to 180.
           int x = i*ClientSize.Width/mSegments;
           g.DrawLine(p,x,0,x,ClientSize.Height);
         }
      }
      void DrawSegments(Graphics g, int start, int end, Color c) {
        Rectangle rc = ClientRectangle;
        // With start 0, end 6, 10 segments and width 200, x is 0 and wid is 7*200/10+1 = 141, one
        // pixel past where the next band starts at 140.
        int x = rc.Left + start*ClientSize.Width/mSegments;
        int wid = (end-start+1)*ClientSize.Width/mSegments+1;
        int y = ClientRectangle.Top;
        int hei = ClientSize.Height;
        Rectangle r1 = new Rectangle(x,y,wid,hei/2);
        Rectangle r2 = new Rectangle(x,y+hei/2,wid,hei/2);

        int r=5*c.R/8;
        int g2=5*c.G/8;
        int b=5*c.B/8;
        Color c2=Color.FromArgb(255,r,g2,b);

        SolidBrush back1 = EvteTo.CustomControls.Util.StockResources.SolidBrush(c);
        LinearGradientBrush back2 =
             new LinearGradientBrush(r2, c,c2, LinearGradientMode.Vertical);

        g.FillRectangle(back1, r1.Left, r1.Top, r1.Width, hei);
        back2.Dispose();

      }
      /// <summary>
      /// The composed images depend on the size, segments, thresholds and colours, so a change of
      /// any of them drops the images the control composed; the next paint composes them again.
      /// Images set through the properties stay.
      /// </summary>
      void Recompose() {
         if (mBack == mComposedBack) mBack = null;
         if (mFore == mComposedFore) mFore = null;
         Invalidate();
      }
      void ComposeBack() {
         // Assigning both fields lets Recompose tell this bitmap apart from one set by a caller.
         mBack = mComposedBack = new Bitmap(ClientSize.Width, ClientSize.Height);
         Graphics g = Graphics.FromImage(mBack);
         // Base background gray
         g.Clear(Color.FromArgb(210,210,210));
         DrawLines(g);
         g.Dispose();
      }
      void ComposeFore() {
         // A 32-bit ARGB bitmap keeps undrawn areas transparent, so the background shows through
         // them.
         mFore = mComposedFore = new Bitmap(ClientSize.Width, ClientSize.Height,System.Drawing.Imaging.PixelFormat.Format32bppArgb);
         Graphics g = Graphics.FromImage(mFore);
         // Base background is transparent
         if (mThreshold1>0) DrawSegments(g, 0, mThreshold1-1, mColor1);
         // Each band runs from its threshold up to the segment before the next: with thresholds 7
         // and 9 of 10 segments, segments 0 to 6 use Color1, 7 to 8 Color2 and 9 Color3. A
         // Threshold1 of 0 draws no Color1 band.
         if (mThreshold2 > mThreshold1 && mThreshold1<mSegments-1)
            DrawSegments(g, mThreshold1, mThreshold2-1, mColor2);
         if (mThreshold2<mSegments) DrawSegments(g, mThreshold2, mSegments-1, mColor3);
         DrawLines(g);
         g.Dispose();
      }
      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose( bool disposing ) {
         if( disposing ) {
           if (components != null)
              components.Dispose();
           // Only the images the control composed are its own; a caller's images stay theirs.
           if (mComposedBack != null) mComposedBack.Dispose();
           if (mComposedFore != null) mComposedFore.Dispose();
         }
         base.Dispose( disposing );
      }

      #region Designer generated code
      /// <summary>
      /// This method is required for Windows Forms designer support.
      /// Do not change the method contents inside the source code editor. The Forms designer might
      /// not be able to load this method if it was changed manually.
      /// </summary>
      private void InitializeComponent() {
         System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MeterControl));
         //
         // MeterControl
         //
         this.AccessibleDescription =((string)(resources.GetObject("$this.AccessibleDescription")));
         this.AccessibleName = ((string)(resources.GetObject("$this.AccessibleName")));
         this.AccessibleRole = System.Windows.Forms.AccessibleRole.Chart;
         this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
         this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
         this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
         this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
         this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
         this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
         this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
         this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
         this.Name = "MeterControl";
         this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
         this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));

      }
      #endregion

        protected override void OnResize(EventArgs e) {
           base.OnResize(e);
           // Composed bitmaps match the old client size, so a resize discards them.
           Recompose();
        }

        protected override void OnPaint(PaintEventArgs e) {
           bool ok;
           // The foreground needs Minimum below Maximum and Value between them; otherwise only the
           // background is painted, which also keeps the division below from using a zero range.
           if (mValueMin < mValueMax && mValueMin<=mValueCurrent && mValueCurrent<=mValueMax)
             ok = true;
           else
             ok = false;

           // Both images are composed at the client size of the first paint after a change.
           if (mBack == null) ComposeBack();
           // The background is drawn in every paint, whether or not the value is in range.
           e.Graphics.DrawImageUnscaled(mBack,ClientRectangle);

           if (ok) {
              if (mFore == null)
                 ComposeFore();
              // Fraction of the range filled: Minimum 0, Maximum 100, Value 25 and width 200 give
              // p 0.25 and x2 50.
              float p =(float)(mValueCurrent-mValueMin)/(float)(mValueMax-mValueMin);
              int x2 = (int)(p*ClientSize.Width);
              // A zero width, as when Value equals Minimum, draws no foreground.
              if (x2>0) {
                 // Clipping to the left x2 pixels exposes only the filled part of the foreground;
                 // the previous clip is restored afterwards so later drawing is unaffected.
                 Region old = e.Graphics.Clip;
                 Rectangle r = new Rectangle(0,0,x2,ClientSize.Height);
                 Region clip = new Region(r);
                 e.Graphics.Clip = clip;
                 e.Graphics.DrawImageUnscaled(mFore,0,0,x2,ClientSize.Height);
                 e.Graphics.Clip=old;
                 clip.Dispose();
                 old.Dispose();
              }
           }
        }
     }
   }

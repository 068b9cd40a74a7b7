/*
 * Draws a Windows Forms gauge for an unsigned 64-bit value between Minimum and Maximum, on a
 * linear or base-10 logarithmic scale, with triangular markers, tick marks and translucent gray
 * and red bands. Property setters check their input, and a rejected value raises BadPropertySet
 * instead of being applied. Accepted changes call StrongInvalidate, which flags a relayout, so the
 * next OnPaint runs DoRelayout before SetTransform and DoDraw. Every value change goes through
 * _SetValue, which raises ValueChanging (handlers may alter or cancel it) and then ValueChanged.
 * Mouse moves run DoHitTest to map the pointer back to a value, or snap it to a nearby marker or
 * tick, and clicks, drags and arrow keys turn that into a new value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;


namespace EvteTo.CustomControls 
{
    public class Barometer : UserControl 
    {
        #region Events

        /// <summary>
        /// Carries the name of the property whose set was refused and the value that was refused.
        /// </summary>
        public class BadPropertySetArgs : EventArgs {
            public string prop;
            public object val;
            public BadPropertySetArgs(string p, object v) {
                prop = p;
                val = v;
            }
        }

        public delegate void BadPropertySetHandler(BadPropertySetArgs args);
        /// <summary>
        /// Backing field for the explicit add/remove accessors; each rejecting setter tests it for
        /// null before raising the event.
        /// </summary>
        private BadPropertySetHandler _BadPropertySet;

        [ Category("Behavior"),
          Description("Called when a property set is being ignored.") ]
        public event BadPropertySetHandler BadPropertySet {
            add    { _BadPropertySet += value; }
            remove { _BadPropertySet -= value; }
        }

        private EventHandler _ValueChanged;

        [ Category("Behavior"),
          Description("Called when the value of the control changes.") ]
        public event EventHandler ValueChanged {
            add    { _ValueChanged += value; }
            remove { _ValueChanged -= value; }
        }

        /// <summary>
        /// Handlers may rewrite newValue, and _SetValue stores whatever newValue holds once they
        /// return; setting cancel leaves the current value unchanged.
        /// </summary>
        public class ValueChangingArgs : EventArgs {
            public UInt64 newValue;
            public bool cancel;
            public ValueChangingArgs(UInt64 v) {
                newValue = v;
                cancel = false;
            }
        }

        public delegate void ValueChangingHandler(ValueChangingArgs args);
        private ValueChangingHandler _ValueChanging;

        public event ValueChangingHandler ValueChanging {
            add    { _ValueChanging += value; }
            remove { _ValueChanging -= value; }
        }
        #endregion

        #region Properties

        /// <summary>
        /// 1L &lt;&lt; 32 is 4294967296. The gray maximum starts equal to Maximum, and
        /// DrawForeground only draws the upper gray band when mGrayMax &lt; mMax, so no upper gray
        /// band shows by default.
        /// </summary>
        protected UInt64 mMax = (UInt64)(1L << 32);
        protected UInt64 mGrayMax = (UInt64)(1L << 32);
        /// <summary>
        /// Null means no red bound; when set, the Value setter rejects values beyond it.
        /// </summary>
        protected UInt64? mRedMax = null;

        [ Category("Behavior"),
          Description("The value represented by the top or right end of the control.") ]
        public UInt64 Maximum {
            get { return mMax; }
            set { 
                // The new maximum must exceed Minimum and be a multiple of Increment. A current
                // value above it is clamped first through _SetValue, which raises the value
                // events, while mMax still holds the old maximum.
                if (value > mMin && 0 == value % mInc) {
                    if (mVal > value) {
                        _SetValue(value);
                    }
                    mMax = value;
                    StrongInvalidate();
                } else 
                    if (_BadPropertySet != null)
                        _BadPropertySet(
                            new BadPropertySetArgs("Maximum", value)
                        );
            }
        }
        
        [ Category("Behavior")]
        // The max of the region that is to be made gray; we leave no way to
        // make just the upper portion gray, nor do we allow for multiple
        // regions.
        public UInt64 GrayMaximum {
            get { return mGrayMax; }
            set { mGrayMax = value; StrongInvalidate(); }
        }

        public UInt64? RedMaximum {
            get { return mRedMax; }
            set { mRedMax = value; StrongInvalidate(); }
        }

        /// <summary>
        /// The gray minimum starts equal to Minimum, and the lower gray band needs mGrayMin &gt;
        /// mMin, so it is hidden by default.
        /// </summary>
        protected UInt64 mMin = 1;
        protected UInt64 mGrayMin = 1;
        protected UInt64? mRedMin = null;

        [ Category("Default"),
          Description("The value represented by the bottom or left end of the control.") ]
        public UInt64 Minimum {
            get { return mMin; }
            set {
                // Zero is allowed only on a linear scale, because Math.Log10(0) is negative
                // infinity and would break the logarithmic layout.
                if (value < mMax && 0 == value % mInc &&
                    (value > 0 || !mLog))
                {
                    if (mVal < value) {
                        _SetValue(value);
                    }
                    mMin = value;
                    StrongInvalidate();
                } else 
                    if (_BadPropertySet != null)
                        _BadPropertySet(
                            new BadPropertySetArgs("Minimum", value)
                        );
            }
        }
        
        // The min of the region that is to be made gray.
        [ Category("Behavior"),
          Description("The region that is invalidated for hot-add memory.") ]
        public UInt64 GrayMinimum {
            get { return mGrayMin; }
            set { mGrayMin = value; StrongInvalidate(); }
        }

        public UInt64? RedMinimum {
            get { return mRedMin; }
            set { mRedMin = value; StrongInvalidate(); }
        }


        protected UInt64 mVal = 10;

        [ Category("Default"),
          Description("The current value of the control.") ]
        public UInt64 Value {
            get { return mVal; }
            set { 
                // Range, increment and any red bounds are all enforced here; the gray bounds are
                // not. Example: Min 10, Max 100, Increment 10, RedMaximum 80: setting 90 is
                // refused and raises BadPropertySet("Value", 90).
                if (value >= mMin && value <= mMax && 0 == value % mInc &&
                    (!mRedMin.HasValue || value >= mRedMin) &&
                    (!mRedMax.HasValue || value <= mRedMax))
                {
                    _SetValue(value);
                } else 
                    if (_BadPropertySet != null)
                        _BadPropertySet(
                            new BadPropertySetArgs("Value", value)
                        );
            }
        }

        protected UInt64 mInc = 1;

        [ Category("Default"),
          Description("The value which all valid values must be multiples of.") ]
        public UInt64 Increment {
            get { return mInc; }
            set {
                // Zero is refused since every value is taken modulo the increment. Minimum is
                // rounded up, Maximum down and Value down to multiples. Example with Increment 8:
                // Min 1 becomes 1 + 8 - 1 = 8, Max 100 becomes 96, Value 10 becomes 8.
                if (value > 0) {
                    mInc = value;
                    if (mMin % mInc > 0) {
                        mMin += mInc - mMin % mInc;
                        StrongInvalidate();
                    }
                    if (mMax % mInc > 0) {
                        mMax -= mMax % mInc;
                        StrongInvalidate();
                    }
                    if (mVal % mInc > 0) {
                        _SetValue(mVal - mVal % mInc);
                    }
                    // Rounding down can drop the value below the rounded-up minimum, e.g. Value 5
                    // rounds to 0 while Min rose from 1 to 8, so it is lifted to Min.
                    if (mVal < mMin)
                        _SetValue(mMin);
                } else 
                    if (_BadPropertySet != null)
                        _BadPropertySet(
                            new BadPropertySetArgs("Increment", value)
                        );
            }
        }

        protected Color mValueColor = Color.Cyan;
        /// <summary>
        /// Starts as the shared stock brush, which must not be disposed; the setter and Dispose
        /// only dispose a brush this control created.
        /// </summary>
        protected Brush mValueBrush = Brushes.Cyan;

        [ Category("Appearance"),
          Description("The color to use for the indicator.") ]
        public Color ValueColor {
            get { return mValueColor; }
            set { 
                mValueColor = value;
                if (mValueBrush != Brushes.Cyan) mValueBrush.Dispose();
                mValueBrush = new SolidBrush(value);
                StrongInvalidate();
            }
        }

        protected bool mLog = false;

        [ Category("Appearance"),
          Description("Whether to use a logarithmic display instead of linear.") ] 
        public bool Logarithmic {
            get { return mLog; }
            set {
                // Turning the log scale on needs Maximum >= 1 and lifts Minimum and Value to at
                // least 1, since ValueToY takes their base-10 logarithm; turning it off is always
                // accepted.
                if (mMax >= 1 || !value) {
                    if (value && mMin < 1) {
                        mMin = 1;
                        if (mVal < 1) _SetValue(1);
                    }
                    mLog = value;
                    StrongInvalidate();
                } else 
                    if (_BadPropertySet != null)
                        _BadPropertySet(
                            new BadPropertySetArgs("Logarithmic", value)
                        );
            }
        }

        /// <summary>
        /// Maps a value to a marker color; Color.Transparent asks DrawMarkers to pick a palette
        /// color. Edits made through the returned collection do not call StrongInvalidate.
        /// </summary>
        protected SortedDictionary<UInt64, Color> mMarkers = 
                    new SortedDictionary<UInt64, Color>();
        
        [ Category("Default"),
          Description("The collection of values at which colored markers are drawn.") ]
        public SortedDictionary<UInt64, Color> Markers {
            get { return mMarkers;  }
        }

        /// <summary>
        /// Palette used in order for Transparent markers, skipping colors some marker already uses
        /// explicitly.
        /// </summary>
        protected static Color[] sAutoColors = {
            Color.Red, Color.Orange, Color.Yellow, Color.Green, Color.Blue,
            Color.Indigo, Color.Violet, Color.Cyan, Color.Magenta, Color.White,
            Color.LightGray, Color.DarkGray,
        };
        protected static int sNumAutoColors = sAutoColors.GetLength(0);

        /// <summary>
        /// When non-empty these replace the uniform ticks, their widest label sets the tick column
        /// width in DoRelayout, and the arrow keys snap to them.
        /// </summary>
        protected SortedDictionary<UInt64, string> mTicks = 
                   new SortedDictionary<UInt64, string>(); 

        [ Category("Default"),
          Description("The collection of values at which labelled tickmarks are drawn") ]
        public SortedDictionary<UInt64, string> Ticks {
            get { return mTicks;  }
        }

        /// <summary>
        /// Used only while Ticks is empty, and these ticks carry no label. Example: Min 0, Max 100,
        /// 10 ticks gives delta 100 / 11 = 9, so ticks at 9, 18, up to 90.
        /// </summary>
        protected UInt16 mUniformTicks = 10;

        [ Category("Default"),
          Description("The number of evenly-distributed tickmarks to show.") ]
        public UInt16 UniformTicks {
            get { return mUniformTicks; }
            set { mUniformTicks = value; StrongInvalidate(); }
        }

        protected float mGaugeWidth = 8.0f;

        /// <summary>
        /// Also sets the marker width in DoRelayout; values of zero or below are silently ignored,
        /// without BadPropertySet.
        /// </summary>
        public int GaugeWidth {
            get { return (int)mGaugeWidth; }
            set {
                if (value > 0) {
                    mGaugeWidth = value;
                    StrongInvalidate();
                }
            }
        }

        protected bool mNeedsRelayout = true;

        /// <summary>
        /// Invalidate alone would repaint with the old geometry; clearing the layout flag makes
        /// OnPaint rerun DoRelayout first.
        /// </summary>
        public void StrongInvalidate() {
            mNeedsRelayout = true;
            Invalidate();
        }

        /// <summary>
        /// Built from the system control color; OnBackColorChanged replaces it with one made from
        /// BackColor.
        /// </summary>
        protected Brush mBackBrush   = new SolidBrush(SystemColors.Control);
        protected Pen   mDisabledPen = new Pen(SystemColors.InactiveCaption);
        protected Brush mDisabledBrush = 
                    new SolidBrush(SystemColors.InactiveCaption);

        // Not intended to be visible to the user, for now.
        protected Color mTickColor = Color.Black;
        /// <summary>
        /// Stock pens and brushes are shared and are never disposed by this control.
        /// </summary>
        protected Brush mTickBrush = Brushes.Black;
        protected Pen   mTickPen   = Pens.Black;

        protected Color mGrayTickColor = SystemColors.ControlDark;
        protected Brush mGrayTickBrush = SystemBrushes.ControlDark;
        protected Pen   mGrayTickPen   = SystemPens.ControlDark;

        /// <summary>
        /// Alpha 128 makes the gray band half transparent so the gauge and markers drawn before it
        /// still show through.
        /// </summary>
        protected Color mGrayColor  = Color.FromArgb(128, Color.Gray);
        protected Brush mGrayBrush = new SolidBrush(Color.FromArgb(128, Color.Gray));

        protected Color mRedColor  = Color.FromArgb(192, Color.Pink);
        protected Brush mRedBrush = new SolidBrush(Color.FromArgb(192, Color.Pink));

        public Color GrayColor {
            get { return mGrayColor; }
        }

        public Color RedColor {
            get { return mRedColor; }
        }

        /// <summary>
        /// Used where a gray band and a red band overlap.
        /// </summary>
        protected Color mRedGrayColor  = Color.FromArgb(128, 192, 128, 128);
        protected Brush mRedGrayBrush  = new SolidBrush(Color.FromArgb(128, 192, 128, 128));

        public Color RedGrayColor {
            get { return mRedGrayColor; }
        }

        /// <summary>
        /// Set in the constructor to right-align and vertically center labels on their anchor, so
        /// each label ends at the tick column's right edge.
        /// </summary>
        protected StringFormat mLabelFormat = new StringFormat();

        /// <summary>
        /// Starting values only; DoRelayout recomputes all of these before any drawing.
        /// </summary>
        protected float mMarkWidth    = 8.0f;
        protected float mLabelWidth   = 16.0f;
        protected float mMarkHalfHeight = 3;
        protected float mTickLeft     = 8.0f;
        protected float mTickRight    = 8.0f;
        protected float mMarkLeft     = 8.0f + 8.0f;
        protected float mLabelLeft    = 8.0f + 8.0f + 8.0f;

        #endregion
#region Lifecycle

        /// <summary>
        /// The four default markers are Transparent, so with no other markers they take red,
        /// orange, yellow and green from the palette.
        /// </summary>
        public Barometer() {
            InitializeComponent();
            mLabelFormat.LineAlignment = StringAlignment.Center;
            mLabelFormat.Alignment = StringAlignment.Far;

            mMarkers.Add(20, Color.Transparent);
            mMarkers.Add(40, Color.Transparent);
            mMarkers.Add(60, Color.Transparent);
            mMarkers.Add(80, Color.Transparent);
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// Fills and outlines the marker triangle in the current world coordinates, with its tip at
        /// (x, y).
        /// </summary>
        public void DrawMarker(Graphics gr, float x, float y, Color c) {
            PointF[] triangle; 
            MarkerTriangle(x, y, out triangle);
            using (Brush br = new SolidBrush(c)) {
                gr.FillPolygon(br, triangle);
                gr.DrawPolygon(Enabled ? Pens.Black : mDisabledPen, 
                               triangle);
            }
            gr.TransformPoints(CoordinateSpace.Device, CoordinateSpace.World,
                               triangle);
        }

        /// <summary>
        /// Gives the marker triangle for a value in client pixel coordinates, outside painting,
        /// using a new Graphics with the same transform OnPaint applies; a pending relayout is run
        /// first so the geometry is current.
        /// </summary>
        public void MarkerDeviceCoords(UInt64 value, out PointF[] coords) {
            Graphics gr = this.CreateGraphics();
            if (mNeedsRelayout) {
                DoRelayout(gr);
            }

            float y = ValueToY(value);
            MarkerTriangle(mMarkLeft, y, out coords);
            // The triangle is built in world coordinates, so the paint transform must be applied
            // before converting it to device space.
            SetTransform(gr);
            gr.TransformPoints(CoordinateSpace.Device, CoordinateSpace.World,
                               coords);
            gr.Dispose();
        }

        /// <summary>
        /// Setting the current value again raises no events. The stored value is the handler's
        /// newValue, which is not checked again against Minimum, Maximum or Increment.
        /// </summary>
        protected void _SetValue(UInt64 v) {
            if (v != mVal) {
                ValueChangingArgs args = new ValueChangingArgs(v);
                if (_ValueChanging != null) {
                    _ValueChanging(args);
                    v = args.newValue;
                }
                if (!args.cancel) {
                    mVal = args.newValue;
                    StrongInvalidate();
                    if (_ValueChanged != null) _ValueChanged(this, new EventArgs());
                }
            }
        }

        #endregion
#region Protected/Virtual Members

        /// <summary>
        /// Lays the gauge out horizontally when the control is wider than tall. The vertical inset
        /// is half the height of a tall letter plus a descender, so a label centered on a tick at
        /// either end still fits.
        /// </summary>
        protected virtual void DoRelayout(Graphics gr) {
            mIsHorizontal = Width > Height;

            mInsetX = 1.0f;
            SizeF szText = gr.MeasureString("Mq", Font,
                                200, StringFormat.GenericDefault);
            mInsetY = szText.Height / 2;
            if (mInsetY < 1.0) // to accommodate not-quite-font values in designer
                mInsetY = 1.0f;

            // Linear example: Min 0, Max 100, Height 220, inset 10 gives (220 - 20) / 100 = 2
            // pixels per unit. Log example: Min 1, Max 1000 gives a range of 3, so 200 / 3, about
            // 66.7 pixels per decade.
            double range;
            if (mLog) {
                range = Math.Log10(mMax) - Math.Log10(mMin);
            } else {
                range = mMax - mMin;
            }

            mFudgedRealWidth  = Width  - 2.0f*mInsetX;
            mFudgedRealHeight = Height - 2.0f*mInsetY;

            // SetTransform rotates the horizontal layout, so there the device width becomes the
            // world length of the value axis and the height becomes its cross width.
            if (mIsHorizontal) {
                mUnitDelta    = mFudgedRealWidth  / range;
                mFudgedHeight = mFudgedRealWidth;
                mFudgedWidth  = mFudgedRealHeight;
            } else {
                mUnitDelta    = mFudgedRealHeight / range;
                mFudgedHeight = mFudgedRealHeight;
                mFudgedWidth  = mFudgedRealWidth;
            }

            mLeft        = 0.0f;
            mBottom      = 0.0f;
            mTickWidth   = 0.0f;

            // The tick column is as wide as the widest explicit tick label, and zero when there
            // are none.
            foreach (KeyValuePair<UInt64, string> pair in mTicks) {
                szText = gr.MeasureString(pair.Value, Font);
                if (szText.Width > mTickWidth)
                    mTickWidth = szText.Width;
            }

            mMarkWidth    = mGaugeWidth;
            mMarkHalfHeight = (float)(mMarkWidth / 2.0);
            mLabelWidth     = mFudgedWidth - mTickWidth - mGaugeWidth - mMarkWidth;

            // Columns across the value axis, in order: tick labels, gauge bar, markers, then the
            // remaining label area.
            mTickLeft       = mLeft;
            mTickRight      = mLeft + mTickWidth;
            mGaugeLeft      = mLeft + mTickWidth;
            mMarkLeft       = mLeft + mTickWidth + mGaugeWidth;
            mLabelLeft      = mLeft + mTickWidth + mGaugeWidth + mMarkWidth;

            // Cached so ValueToY and DoHitTest need not take the logarithm of Minimum each time.
            if (mLog)
                mLogMin = Math.Log10(mMin);

            mNeedsRelayout = false;
        }

        /// <summary>
        /// Sets up a world space where y runs from 0 at the minimum end along the value axis.
        /// Graphics.Transform returns a copy, so the matrix is changed and then assigned back.
        /// Vertical: y is flipped and shifted by the height so the minimum sits at the bottom.
        /// Horizontal: the prepended mirror and -90 degree rotation map world (x, y) to device (y,
        /// x), so values grow to the right.
        /// </summary>
        protected void SetTransform(Graphics gr) {
            Matrix m = gr.Transform;
            m.Translate(mInsetX, mInsetY);
            if (mIsHorizontal) {
                    m.Rotate(-90.0f);
                    m.Scale(-1.0f, 1.0f);
            } else {
                m.Translate(0.0f, mFudgedRealHeight);
                m.Scale(1.0f, -1.0f);
            }
            gr.Transform = m;
        }

        protected virtual void EraseBackground(Graphics gr) {
            // In world coordinates this covers the whole value axis by the cross width.
            gr.FillRectangle(mBackBrush, 0.0f, 0.0f, mFudgedWidth, mFudgedHeight);
        }

        /// <summary>
        /// Fills from the minimum end up to the current value, clamping a negative length to zero,
        /// then outlines the full length of the bar.
        /// </summary>
        protected virtual void DrawGauge(Graphics gr) {
            float y2 = ValueToY(mVal);
            float height = (y2 - mBottom > 0.0f) ? y2 - mBottom : 0.0f;
            gr.FillRectangle(mValueBrush,
                             mGaugeLeft, mBottom, mGaugeWidth, height);
            Pen p = Pens.Black;
            if (!Enabled) p = mDisabledPen;
            gr.DrawRectangle(p, mGaugeLeft, mBottom, mGaugeWidth, mFudgedHeight);
        }

        /// <summary>
        /// Ticks inside the gray range, cut further by any red bounds, use the normal pen; ticks
        /// outside it use the gray tick pen. With the default bounds every tick is normal.
        /// </summary>
        protected virtual void DrawTick(Graphics gr, UInt64 v, string label) {
            float y = ValueToY(v);
            Pen pen = mTickPen;
            Brush brush = mTickBrush;
            if (!Enabled) {
                pen = mDisabledPen;
                brush = mDisabledBrush;
            } else {
                bool inGray = v >= mGrayMin && v <= mGrayMax;
                if (mRedMin != null)
                    inGray &= v >= mRedMin;
                if (mRedMax != null)
                    inGray &= v <= mRedMax;
                if (!inGray) {
                    pen = mGrayTickPen;
                    brush = mGrayTickBrush;
                }
            }
            gr.DrawLine(pen, mGaugeLeft, y, mGaugeLeft + mGaugeWidth, y);
            // The anchor is converted to device space and the transform reset, so the label is
            // drawn upright rather than rotated or mirrored; the saved state then restores the
            // world transform.
            if (label != String.Empty) {
                PointF[] pt = new PointF[1];
                pt[0] = new PointF(mTickRight, y);
                gr.TransformPoints(CoordinateSpace.Device, CoordinateSpace.World,
                                   pt);
                GraphicsState gs = gr.Save();
                gr.ResetTransform();
                gr.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
                gr.DrawString(label, Font, brush, pt[0], mLabelFormat);
                gr.Restore(gs);
            }
        }

        /// <summary>
        /// Explicit ticks above Maximum are skipped, while ticks below Minimum are not filtered
        /// here.
        /// </summary>
        protected virtual void DrawTicks(Graphics gr) {
            if (mTicks.Count > 0) {
                foreach (KeyValuePair<UInt64, string> pair in mTicks) {
                    if (pair.Key <= mMax)
                        DrawTick(gr, pair.Key, pair.Value);
                }
            } else if (mUniformTicks > 0) {
                UInt64 delta = (mMax - mMin) / (UInt64)(mUniformTicks + 1);

                // v runs from 1, so uniform ticks never sit on Minimum itself.
                for (UInt64 v = 1; v <= mUniformTicks; ++v) {
                    DrawTick(gr, mMin + v*delta, String.Empty);
                }
            }
        }

        /// <summary>
        /// The tip touches (x, y) next to the gauge and the base lies mMarkWidth further out,
        /// spanning twice mMarkHalfHeight.
        /// </summary>
        protected virtual void MarkerTriangle(float x, float y, out PointF[] triangle) {
            triangle = new PointF[3];
            triangle[0].X = x;
            triangle[0].Y = y;
            triangle[1].X = x + mMarkWidth;
            triangle[1].Y = y + mMarkHalfHeight;
            triangle[2].X = x + mMarkWidth;
            triangle[2].Y = y - mMarkHalfHeight;
        }

        /// <summary>
        /// On the log scale 0 is treated as 1. Example: Min 1, 66.7 pixels per decade, value 100
        /// gives (2 - 0) * 66.7, about 133.3.
        /// </summary>
        protected virtual float ValueToY(UInt64 m) {
            double y;
            if (mLog) {
                if (m < 1) 
                    m = 1;
                y = Math.Log10(m) - mLogMin;
            } else {
                y = m-mMin;
            }
            return mBottom + (float)(y * mUnitDelta);
        }

        protected virtual void DrawMarker(Graphics gr, UInt64 m, Color c) {
            float y = ValueToY(m);
            DrawMarker(gr, mMarkLeft, y, c);
        }

        /// <summary>
        /// auto carries over between markers, so each Transparent marker gets the next unused
        /// palette color, and black once the palette runs out. Markers outside Minimum to Maximum
        /// are skipped and use up no color.
        /// </summary>
        protected virtual void DrawMarkers(Graphics gr) {
            int auto = 0;
            foreach (KeyValuePair<UInt64, Color> pair in mMarkers) {
                if (pair.Key >= mMin && pair.Key <= mMax) {
                    Color c = pair.Value;
                    if (c == Color.Transparent) { // special case
                        while(auto < sNumAutoColors && 
                              mMarkers.ContainsValue(sAutoColors[auto])) auto++;

                        if (auto >= sNumAutoColors) {
                            c = Color.Black;
                        } else {
                            c = sAutoColors[auto++];
                        }
                    }
                    DrawMarker(gr, pair.Key, c);
                }
            }
        }

        /// <summary>
        /// The lower bands start at -mInsetY so they also cover the margin below the axis. With
        /// RedMinimum below GrayMinimum, red-gray runs up to RedMinimum and gray from there to
        /// GrayMinimum; with RedMinimum above, red-gray runs to GrayMinimum and plain red from
        /// there to RedMinimum.
        /// </summary>
        protected void DrawForeground(Graphics gr) {
            if (mGrayMin < mMax && mGrayMin > mMin) {
                float m1 = ValueToY(mGrayMin);
                if (mRedMin != null) {
                    float y2 = ValueToY((UInt64)mRedMin);
                    if (mRedMin < mGrayMin) {
                        gr.FillRectangle(mRedGrayBrush, 0.0f, -mInsetY, Width,
                                         mInsetY + y2);
                        gr.FillRectangle(mGrayBrush, 0.0f, y2, Width, m1 - y2);
                    } else if (mRedMin > mGrayMin) {
                        gr.FillRectangle(mRedGrayBrush, 0.0f, -mInsetY, Width,
                                         mInsetY + m1);
                        gr.FillRectangle(mRedBrush, 0.0f, m1, Width, y2 - m1);
                    } else {
                        // mRedMin == mGrayMin
                        gr.FillRectangle(mRedGrayBrush, 0.0f, -mInsetY, Width,
                                         mInsetY + y2);
                    }
                } else {
                    gr.FillRectangle(mGrayBrush, 0.0f, -mInsetY, Width,
                                     mInsetY + m1);
                }
            } else if (mRedMin != null) {
                float m1 = ValueToY((UInt64)mRedMin);
                gr.FillRectangle(mRedBrush, 0.0f, -mInsetY, Width,
                                         mInsetY + m1);
            }

            // The upper bands run to the end of the value axis, which is the width when horizontal.
            float end = mIsHorizontal ? Width : Height;
            // Same layout at the top end: the overlap color runs from the outer of the two bounds
            // to the end, and the single color fills the gap between them.
            if (mGrayMax < mMax && mGrayMax > mMin) {
                float m2 = ValueToY(mGrayMax);
                if (mRedMax != null) {
                    float y3 = ValueToY((UInt64)mRedMax);
                    if (mRedMax > mGrayMax) {
                        gr.FillRectangle(mGrayBrush, 0.0f, m2, Width, y3 - m2);
                        gr.FillRectangle(mRedGrayBrush, 0.0f, y3, Width, end-y3);
                    } else if (mRedMax < mGrayMax) {
                        gr.FillRectangle(mRedBrush, 0.0f, y3, Width, m2 - y3);
                        gr.FillRectangle(mRedGrayBrush, 0.0f, m2, Width, end-m2);
                    } else {
                        // mRedMax == mGrayMax
                        gr.FillRectangle(mRedGrayBrush, 0.0f, y3, Width, end-y3);
                    }
                } else {
                    gr.FillRectangle(mGrayBrush, 0.0f, m2, Width, end-m2);
                }
            } else if (mRedMax != null) {
                float m2 = ValueToY((UInt64)mRedMax);
                gr.FillRectangle(mRedBrush, 0.0f, m2, Width, end-m2);
            }           
        }

        /// <summary>
        /// Set in DoRelayout and read by drawing and hit testing.
        /// </summary>
        protected bool mIsHorizontal;

        /// <summary>
        /// Pixels per value unit on the linear scale, or per decade on the log scale.
        /// </summary>
        protected double mUnitDelta;
        protected float  mInsetX;
        protected float  mInsetY;
        /// <summary>
        /// Client size minus the insets on both sides.
        /// </summary>
        protected float  mFudgedRealWidth;
        protected float  mFudgedRealHeight;

        /// <summary>
        /// Cross width and value-axis length in world coordinates, swapped when horizontal.
        /// </summary>
        protected float mFudgedWidth;
        protected float mFudgedHeight;

        protected float mTickWidth;

        protected double mLogMin;

        protected float mLeft;
        protected float mBottom;
        protected float mGaugeLeft;

        /// <summary>
        /// The translucent bands go over the gauge and markers, and the ticks are drawn last so the
        /// bands do not tint them.
        /// </summary>
        protected void DoDraw(Graphics gr) {
            EraseBackground(gr);

            DrawGauge(gr);
            DrawMarkers(gr);
            DrawForeground(gr);
            DrawTicks(gr);
        }

        /// <summary>
        /// Written by DoHitTest on each mouse move and read by the click and drag handlers.
        /// </summary>
        bool    mMouseOver = false;
        bool    mMouseDragging = false;
        UInt64  mValueAtCursor = 0;

        /// <summary>
        /// Maps the pointer into world space. pt[1] and pt[2] lie mInsetY pixels either side along
        /// the value axis and set the snapping window. Example: 2 pixels per unit, Min 0, world y
        /// 51 gives 25.5, truncated to 25; with an inset of 10 the window runs from 20 to 30.
        /// </summary>
        protected void DoHitTest(MouseEventArgs e) {
            Graphics gr = CreateGraphics();
            if (mNeedsRelayout) {
                DoRelayout(gr);
            }

            PointF[] pt = new PointF[3];
            pt[0] = e.Location;
            // The band runs along the value axis, which is the device x axis when horizontal.
            pt[1] = mIsHorizontal ? new PointF(e.Location.X + mInsetY, e.Location.Y) : new PointF(e.Location.X, e.Location.Y + mInsetY);
            pt[2] = mIsHorizontal ? new PointF(e.Location.X - mInsetY, e.Location.Y) : new PointF(e.Location.X, e.Location.Y - mInsetY);
            SetTransform(gr);
            gr.TransformPoints(CoordinateSpace.World, CoordinateSpace.Device, pt);

            double valLoose;
            double valTight1;
            double valTight2;
            if (mLog) {
                valLoose = Math.Pow(10, pt[0].Y / mUnitDelta + mLogMin);
                valTight1 = Math.Pow(10, pt[1].Y / mUnitDelta + mLogMin);
                valTight2 = Math.Pow(10, pt[2].Y / mUnitDelta + mLogMin);
            } else {
                valLoose = pt[0].Y / mUnitDelta + mMin;
                valTight1 = pt[1].Y / mUnitDelta + mMin;
                valTight2 = pt[2].Y / mUnitDelta + mMin;
            }
            UInt64 v = (ulong)valLoose;

            UInt64 min;
            UInt64 max;
            if (valTight1 < valTight2) {
                min = (UInt64)valTight1;
                max = (UInt64)valTight2;
            } else {
                min = (UInt64)valTight2;
                max = (UInt64)valTight1;
            }

            // Hovering counts only inside the gray range narrowed by any red bounds.
            UInt64 effectiveGrayMin = mGrayMin;
            if (mRedMin != null)
                effectiveGrayMin = Math.Max(mGrayMin, (UInt64)mRedMin);
            UInt64 effectiveGrayMax = mGrayMax;
            if (mRedMax != null)
                effectiveGrayMax = Math.Min(mGrayMax, (UInt64)mRedMax);

            mValueAtCursor = v;
            mMouseOver = v >= effectiveGrayMin && v <= effectiveGrayMax;

            // Right of the gauge, in the marker column, the pointer snaps to the nearest marker in
            // the window; over the tick labels it snaps to the nearest tick. Without a match in
            // the window, mMouseOver stays false.
            if (pt[0].X > mMarkLeft) {
                mMouseOver = false;
                bool first = true;
                UInt64 closest = 0;
                UInt64 closestDist = 0;
                foreach (KeyValuePair<UInt64, Color> pair in Markers) {
                    if (pair.Key >= min && pair.Key <= max) {
                        if (first) {
                            first = false;
                            closest = pair.Key;
                            if (pair.Key > v) {
                                closestDist = pair.Key - v;
                            } else {
                                closestDist = v - pair.Key;
                            }
                        } else {
                            UInt64 dist;
                            if (pair.Key > v) {
                                dist = pair.Key - v;
                            } else {
                                dist = v - pair.Key;
                            }
                            if (dist < closestDist) {
                                closest = pair.Key;
                                closestDist = dist;
                            }
                        }
                        // On a tie the lower key is kept, since only a strictly smaller distance
                        // replaces it.
                        mValueAtCursor = closest;
                        mMouseOver = 
                            closest >= effectiveGrayMin && closest <= effectiveGrayMax;
                        // Keys are sorted, so none after the first at or above v is nearer.
                        if (pair.Key >= v)
                            break;
                    }
                }
            } else if (mTicks.Count > 0 && pt[0].X < mGaugeLeft) {
                mMouseOver = false;
                bool first = true;
                UInt64 closest = 0;
                UInt64 closestDist = 0;
                foreach (KeyValuePair<UInt64, string> pair in Ticks) {
                    if (pair.Key >= min && pair.Key <= max) {
                        if (first) {
                            first = false;
                            closest = pair.Key;
                            if (pair.Key > v) {
                                closestDist = pair.Key - v;
                            } else {
                                closestDist = v - pair.Key;
                            }
                        } else {
                            UInt64 dist;
                            if (pair.Key > v) {
                                dist = pair.Key - v;
                            } else {
                                dist = v - pair.Key;
                            }
                            if (dist < closestDist) {
                                closest = pair.Key;
                                closestDist = dist;
                            }
                        }
                        mValueAtCursor = closest;
                        mMouseOver = 
                            closest >= effectiveGrayMin && closest <= effectiveGrayMax;
                        // Keys are sorted, so none after the first at or above v is nearer.
                        if (pair.Key >= v)
                            break;
                    }
                }
            }
            gr.Dispose();
        }

        #endregion
#region Overridden Members

        /// <summary>
        /// Relayout comes first because SetTransform uses the insets and heights it computes.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e) {
            if (mNeedsRelayout) {
                DoRelayout(e.Graphics);
            }
            SetTransform(e.Graphics);
            DoDraw(e.Graphics);
        }

        /// <summary>
        /// Uses the value from the last mouse move, rounds it down to the increment and clamps it
        /// to range, then calls _SetValue directly, so BadPropertySet is never raised here.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e) {
            if (e.Button == MouseButtons.Left) {
                UInt64 v = mValueAtCursor;
                if (mMouseOver) {
                    if (v % mInc != 0) {
                        v -= v % mInc;
                    }
                    if (v < mMin)
                        v = mMin;
                    else if (v > mMax)
                        v = mMax;
                    _SetValue(v);
                }
            }
            base.OnMouseClick (e);
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown (e);
            // OnMouseMove only changes the value while this is set.
            mMouseDragging = true;
        }

        protected override void OnMouseUp(MouseEventArgs e) {
            base.OnMouseUp (e);
            mMouseDragging = false;
        }

        /// <summary>
        /// Unlike a click, a drag sets only hover values already in range and on the increment;
        /// others are passed over without rounding.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e) {
            DoHitTest(e);
            if (mMouseOver) {
                Cursor = System.Windows.Forms.Cursors.Hand;
                if (mMouseDragging &&
                    mValueAtCursor >= mMin &&
                    mValueAtCursor <= mMax &&
                    mValueAtCursor % mInc == 0)
                        _SetValue(mValueAtCursor);
            } else {
                Cursor = System.Windows.Forms.Cursors.Default;
            }

            base.OnMouseMove (e);
        }

        protected override void OnSizeChanged(EventArgs e) {
            base.OnSizeChanged(e);
            StrongInvalidate();
        }

        protected override void OnFontChanged(EventArgs e) {
            base.OnFontChanged(e);
            StrongInvalidate();
        }

        protected override void OnBackColorChanged(EventArgs e) {
            // Only mBackBrush is rebuilt; the brush being replaced was created by this control, so
            // it is disposed.
            mBackBrush.Dispose();
            mBackBrush = new SolidBrush(this.BackColor);
            base.OnBackColorChanged (e);
        }

        /// <summary>
        /// Win32 message ids for a key press and a key press with Alt.
        /// </summary>
        private const int WM_KEYDOWN = 0x100;
        private const int WM_SYSKEYDOWN = 0x104;

        /// <summary>
        /// Up or Right adds Increment and then moves on to the first tick at or above that, e.g.
        /// Value 10, Increment 1, ticks 0, 25, 50 gives 11 and then 25. Both directions go through
        /// the Value setter, so a refused target raises BadPropertySet and the value stays put.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
            bool processed = false;
            if (msg.Msg == WM_KEYDOWN || msg.Msg == WM_SYSKEYDOWN) {
                if (keyData == Keys.Up || keyData == Keys.Right) {
                    UInt64 newVal = mVal + mInc;
                    foreach (KeyValuePair<UInt64, string> pair in Ticks) {
                        if (pair.Key >= newVal) {
                            newVal = pair.Key;
                            break;
                        }
                    }
                    Value = newVal;
                    processed = true;
                } else if (keyData == Keys.Down || keyData == Keys.Left) {
                    // The step down stops at 0 instead of wrapping. The highest tick at or below
                    // the result is taken, or Minimum if there is none, e.g. Value 30 with ticks
                    // 0, 25, 50 gives 29 and then 25; with Ticks empty this goes straight to
                    // Minimum.
                    UInt64 newVal = mVal < mInc ? 0 : mVal - mInc;
                    UInt64 bestLowerTick = mMin;
                    foreach (KeyValuePair<UInt64, string> pair in Ticks) {
                        if (pair.Key > newVal) {
                            break;
                        }
                        bestLowerTick = pair.Key;
                    }
                    newVal = bestLowerTick;
                    Value = newVal;
                    processed = true;
                }
            }
            // Any other key goes on to the base, so the parent form's shortcuts still work.
            return processed || base.ProcessCmdKey(ref msg, keyData);
        }

        #endregion

        #region Designer-generated Code
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
                // Disposes the value brush only when ValueColor created it, never the shared stock
                // brush.
                if (mValueBrush != Brushes.Cyan) mValueBrush.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Barometer));
            this.SuspendLayout();
            // 
            // Barometer
            // 
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.DoubleBuffered = true;
            resources.ApplyResources(this, "$this");
            this.MinimumSize = new System.Drawing.Size(24, 24);
            this.Name = "Barometer";
            this.ResumeLayout(false);
        }
        #endregion
        #endregion
    }
}

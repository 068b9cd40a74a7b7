/*
 * A user control that draws a pie of used against free space next to value labels and colored
 * legend swatches. Setting MaxCapacity, UsedCapacity or FreeCapacity stores the number and also
 * writes it into its label, using the Units text current at that moment. The string setters write
 * label text directly and leave the stored numbers untouched. Each paint recomputes free capacity
 * as max minus used, colors the legend swatches and draws the pie in the top-right corner.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;

namespace EvteTo.CustomControls
{
	/// <summary>
	/// Shows the total, used and free capacity of a disk with a pie chart.
	/// </summary>
	public class DiskCapacity : System.Windows.Forms.UserControl
	{
      /// <summary>
      /// Pie size and margins in pixels: a 55 by 55 circle placed 5 pixels from the right and top
      /// edges.
      /// </summary>
      private int mWCircle=55;
      private int mHCircle=55;
      private int mRightMargin=5;
      private int mTopMargin=5;
      private System.ComponentModel.Container components = null;
      private float mMaxCapacity=0;
      private float mUsedCapacity=0;
      private float mFreeCapacity=0;
      private string mUnits;
      private Color mClrFree;
      private Color mClrUsed;
      private int mXCircle;
      private int mYCircle;
      private System.Windows.Forms.Label mMaxCapacityLabel;
      private System.Windows.Forms.Label staticCapacity;
      private System.Windows.Forms.Label mUsedCapacityLabel;
      private System.Windows.Forms.Label mUsedLegend;
      private System.Windows.Forms.Label staticUsed;
      private System.Windows.Forms.Label mFreeCapacityLabel;
      private System.Windows.Forms.Label mFreeLegend;
      private System.Windows.Forms.Label staticFree;
      public float MaxCapacity
      {
         set
         {
            mMaxCapacity = value;
            FormatLabel(mMaxCapacityLabel, mMaxCapacity, mUnits);
         }
         get
         {
            return mMaxCapacity;
         }
      }
      public string MaxCapacityString
      {
         set
         {
            mMaxCapacityLabel.Text = value;
         }
      }
      public float UsedCapacity
      {
         set
         {
            mUsedCapacity = value;
            FormatLabel(mUsedCapacityLabel, mUsedCapacity, mUnits);
         }
         get
         {
            return mUsedCapacity;
         }
      }
      public string UsedCapacityString
      {
         set
         {
            mUsedCapacityLabel.Text = value;
         }
      }
      /// <summary>
      /// A value set here shows in the label, but the stored field is overwritten with max minus
      /// used at the next paint.
      /// </summary>
      public float FreeCapacity
      {
         set
         {
            mFreeCapacity = value;
            FormatLabel(mFreeCapacityLabel, mFreeCapacity, mUnits);
         }
         get
         {
            return mFreeCapacity;
         }
      }
      public string FreeCapacityString
      {
         set
         {
            mFreeCapacityLabel.Text = value;
         }
      }
      public string Units
      {
         set
         {
            // Only affects labels formatted afterwards, so set Units before the capacity values.
            mUnits = value;
         }
         get
         {
            return mUnits;
         }
      }
      public Color FreeColor
      {
         set
         {
            mClrFree = value;
         }
         get
         {
            return mClrFree;
         }
      }
      public Color UsedColor
      {
         set
         {
            mClrUsed = value;
         }
         get
         {
            return mClrUsed;
         }
      }

      public DiskCapacity()
		{
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();
         staticCapacity.Text = 
         EvteTo.CustomControls.Localization.Resource.GetString
            ("EvteTo.CustomControls.DiskCapacity.Capacity");
         staticUsed.Text = 
         EvteTo.CustomControls.Localization.Resource.GetString
            ("EvteTo.CustomControls.DiskCapacity.Used");
         staticFree.Text =
         EvteTo.CustomControls.Localization.Resource.GetString
            ("EvteTo.CustomControls.DiskCapacity.Free");
         // The vertical position is fixed here; the horizontal one depends on the control's width
         // and is computed in OnPaint.
         mYCircle = mTopMargin;
         mClrFree =Color.FromArgb(176, 196, 222);
         mClrUsed = Color.FromArgb(80, 136, 184);
      }
      private void FormatLabel(Label label, float number, string units)
      {
         // A new NumberFormatInfo is culture-independent, so the decimal separator is always a
         // period; 12.5 with units "GB" becomes "12.50 GB".
         NumberFormatInfo nfi = new NumberFormatInfo();
         nfi.NumberDecimalDigits = 2;
         label.Text = number.ToString("F", nfi);
         label.Text = label.Text + " " + units;
      }
      protected override void OnPaint( PaintEventArgs e )
      {
         base.OnPaint(e);
         SolidBrush brushUsed = null;
         SolidBrush brushFree = null;
         Pen pen = null;
         try
         {
            System.Drawing.Graphics graphics = e.Graphics;
            mFreeCapacity = mMaxCapacity - mUsedCapacity;
            mUsedLegend.BackColor = mClrUsed;
            mFreeLegend.BackColor = mClrFree;
            // Right-aligns the pie: with a width of 200, X is 200 - 55 - 5 = 140.
            mXCircle = this.Width - mWCircle - mRightMargin;
            brushUsed = new SolidBrush(mClrUsed);
            brushFree = new SolidBrush(mClrFree);
            // The negative sweep runs counterclockwise from 0 degrees, the three o'clock position.
            // With max 100 and used 25, the used slice sweeps -90 and the free slice sweeps 270,
            // so together they fill the circle.
            double sliceUsed = -1.0 * (mUsedCapacity / mMaxCapacity) * 360.0;
            double sliceFree = 360.0 + sliceUsed;
            graphics.FillPie(brushUsed, mXCircle, mYCircle, mWCircle, mHCircle, 0, (float)sliceUsed);
            graphics.FillPie(brushFree, mXCircle, mYCircle, mWCircle, mHCircle, 0, (float)sliceFree);
            // Outlines the free slice in the background color, leaving a thin line between the two
            // slices.
            pen = new Pen(BackColor, 1.0F);
            graphics.DrawPie(pen, mXCircle, mYCircle, mWCircle, mHCircle, 0, (float)sliceFree);
         }
         catch (System.Exception)
         {

         }
         finally
         {
            // Runs whether or not drawing threw, so the brushes and pen are always released after
            // each paint.
            if (brushUsed != null)
            {
               brushUsed.Dispose();
               brushUsed = null;
            }
            if (brushFree != null)
            {
               brushFree.Dispose();
               brushFree = null;
            }
            if (pen != null)
            {
               pen.Dispose();
               pen = null;
            }
         }
      }
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The component container is released only on the explicit dispose path, not during
			// finalization.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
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
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DiskCapacity));
         this.mMaxCapacityLabel = new System.Windows.Forms.Label();
         this.staticCapacity = new System.Windows.Forms.Label();
         this.mUsedCapacityLabel = new System.Windows.Forms.Label();
         this.mUsedLegend = new System.Windows.Forms.Label();
         this.staticUsed = new System.Windows.Forms.Label();
         this.mFreeCapacityLabel = new System.Windows.Forms.Label();
         this.mFreeLegend = new System.Windows.Forms.Label();
         this.staticFree = new System.Windows.Forms.Label();
         this.SuspendLayout();
         // 
         // mMaxCapacityLabel
         // 
         resources.ApplyResources(this.mMaxCapacityLabel, "mMaxCapacityLabel");
         this.mMaxCapacityLabel.Name = "mMaxCapacityLabel";
         // 
         // staticCapacity
         // 
         resources.ApplyResources(this.staticCapacity, "staticCapacity");
         this.staticCapacity.Name = "staticCapacity";
         // 
         // mUsedCapacityLabel
         // 
         resources.ApplyResources(this.mUsedCapacityLabel, "mUsedCapacityLabel");
         this.mUsedCapacityLabel.Name = "mUsedCapacityLabel";
         // 
         // mUsedLegend
         // 
         this.mUsedLegend.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
         resources.ApplyResources(this.mUsedLegend, "mUsedLegend");
         this.mUsedLegend.Name = "mUsedLegend";
         // 
         // staticUsed
         // 
         resources.ApplyResources(this.staticUsed, "staticUsed");
         this.staticUsed.Name = "staticUsed";
         // 
         // mFreeCapacityLabel
         // 
         resources.ApplyResources(this.mFreeCapacityLabel, "mFreeCapacityLabel");
         this.mFreeCapacityLabel.Name = "mFreeCapacityLabel";
         // 
         // mFreeLegend
         // 
         this.mFreeLegend.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
         resources.ApplyResources(this.mFreeLegend, "mFreeLegend");
         this.mFreeLegend.Name = "mFreeLegend";
         // 
         // staticFree
         // 
         resources.ApplyResources(this.staticFree, "staticFree");
         this.staticFree.Name = "staticFree";
         // 
         // DiskCapacity
         // 
         this.BackColor = System.Drawing.Color.White;
         this.Controls.Add(this.mFreeCapacityLabel);
         this.Controls.Add(this.mUsedCapacityLabel);
         this.Controls.Add(this.staticFree);
         this.Controls.Add(this.mFreeLegend);
         this.Controls.Add(this.staticUsed);
         this.Controls.Add(this.mUsedLegend);
         this.Controls.Add(this.staticCapacity);
         this.Controls.Add(this.mMaxCapacityLabel);
         resources.ApplyResources(this, "$this");
         this.Name = "DiskCapacity";
         this.ResumeLayout(false);
         this.PerformLayout();

		}
		#endregion
   }
}

/*
 * Lets the user enter a disk size as a number plus an MB, GB or TB unit, and keeps it in mValue as
 * a byte count between mMin and mMax. Reading Value turns the box and unit back into bytes through
 * InterpretValue, which rounds and clamps. Setting Value goes the other way through DisplayValue,
 * which picks the unit by size. SetUpdnRange rescales the box's bounds to the chosen unit whenever
 * the unit or the byte range changes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms; 

namespace EvteTo.CustomControls
{
	public class DiskCapControl : System.Windows.Forms.UserControl
	{
		private NumericUpdownEx nudex;		
		private System.Windows.Forms.ComboBox cmb;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public event EventHandler ValueChanged;
		/// <summary>
		/// Raised when a value is clamped to the byte range, or when the box corrects its own
		/// entry.
		/// </summary>
		public event EventHandler ValueAutocorrected;

		protected long mValue	= 4 * 1024 * (long)1024 * 1024;   // stored internally as bytes -- default to 4G
		/// <summary>
		/// Default bounds are 1 MB and 4096 GB; the (long) casts keep the products from overflowing
		/// int.
		/// </summary>
		protected long mMin		= 1024 * 1024;
		protected long mMax		= 4096 * 1024 * (long)1024 * 1024;

		/// <summary>
		/// Only the byte bounds and the box's range change here; mValue is left alone until the
		/// next Value read rebuilds it from the box.
		/// </summary>
		public void SetRange( long min, long max )
		{
			if ( min > max )
			{
				throw new Exception("DiskCapControl: Minimum > Maximum in SetRange("+min.ToString() +"," + max.ToString() + ")");
			}
			this.mMin = min;
			this.mMax = max;
			SetUpdnRange();
		}

		public long Value
		{
			get
			{				
				// Re-reads the box on every call, and unlike ValueString may raise
				// ValueAutocorrected when it clamps.
				InterpretValue(true);
				return mValue;
			}
			set
			{
				if ( value < this.mMin || value > this.mMax  )
				{
					throw new Exception("DiskCapControl: Value " + value.ToString() + " is out of range (" + 
						this.mMin.ToString() +"," + this.mMax.ToString() + ")");
				}
				this.mValue = value;		
					
				DisplayValue();
			}
		}

		public long Minimum
		{
			get
			{
				return this.mMin;
			}
			set
			{
				if ( value > this.mMax )
				{
					throw new Exception("DiskCapControl: New Minimum " + value.ToString() + " is larger than Maximum (" + 
						this.mMax.ToString() +")");
				}

				// The stored value is pulled up to stay within the new bounds; Maximum does the
				// same downward.
				if ( value > this.mValue)
				{
					this.mValue = value;
				}

				this.mMin = value;
				SetUpdnRange();
			}
		}

		public long Maximum
		{
			get
			{
				return this.mMax;
			}
			set
			{
				if ( value < this.mMin )
				{
					throw new Exception("DiskCapControl: New Maximum " + value.ToString() + " is smaller than Minimum (" + 
						this.mMin.ToString() +")");
				}

				if ( value < this.mValue)
				{
					this.mValue = value;
				}

				this.mMax = value;
				SetUpdnRange();
			}
		}

		public string ValueString
		{
			get
			{
				decimal capacity;
				string  displayFormat;
				
				// The box and unit are re-read first, as Value does, so the text shows what the
				// user entered last.
				InterpretValue(false);
				// 1099511627776 is 1024^4 bytes; the largest unit that keeps the number at least 1
				// is used, e.g. 1610612736 bytes gives 1.5 with the GB text.
				if (this.mValue >= 1099511627776)
				{
					capacity = (decimal)this.mValue / 1099511627776;
					displayFormat = sTBDisplay;
				}
				else if (this.mValue >= 1024 * 1024 * 1024)
				{
					capacity = (decimal)this.mValue / (1024 * 1024 * 1024);
					displayFormat = sGBDisplay;
				}
				else
				{
					capacity = (decimal)this.mValue / (1024 * 1024);
					displayFormat = sMBDisplay;
				}
				return string.Format(displayFormat, capacity.ToString("g4"));
			}
		}

		public void SelectText()
		{
			this.nudex.Select(0, this.nudex.Text.Length);
		}

		/// <summary>
		/// The values are combo box indexes, so the items must stay in MB, GB, TB order.
		/// </summary>
		protected enum UnitsItems
		{
			Mb = 0,
			Gb = 1,
			Tb = 2,
		}
		/// <summary>
		/// Static, so the first constructor loads them for every instance.
		/// </summary>
		protected static string sGBDisplay;
		protected static string sMBDisplay;
		protected static string sTBDisplay;		

		public DiskCapControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// localization stuff
			if (sMBDisplay == null)
				sMBDisplay = MeltaZaStrings.EvteTo_CustomControls_DiskCapControl_MBDisplay; 				
			if (sGBDisplay == null)
				sGBDisplay = MeltaZaStrings.EvteTo_CustomControls_DiskCapControl_GBDisplay; 
			if (sTBDisplay == null)
				sTBDisplay = MeltaZaStrings.EvteTo_CustomControls_DiskCapControl_TBDisplay; 

			// Selecting GB raises OnUnitsChanged, which sizes the box's range before 4 is written,
			// matching the 4 GB default in mValue.
			cmb.SelectedIndex = (int) UnitsItems.Gb;			

			nudex.Value = 4;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DiskCapControl));
            this.cmb = new System.Windows.Forms.ComboBox();
            this.nudex = new EvteTo.CustomControls.NumericUpdownEx();
            ((System.ComponentModel.ISupportInitialize)(this.nudex)).BeginInit();
            this.SuspendLayout();
            // 
            // cmb
            // 
            resources.ApplyResources(this.cmb, "cmb");
            this.cmb.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmb.Items.AddRange(new object[] {
            resources.GetString("cmb.Items"),
            resources.GetString("cmb.Items1"),
            resources.GetString("cmb.Items2")});
            this.cmb.Name = "cmb";
            this.cmb.SelectedIndexChanged += new System.EventHandler(this.OnUnitsChanged);
            // 
            // nudex
            // 
            resources.ApplyResources(this.nudex, "nudex");
            this.nudex.DecimalPlaces = 8;
            this.nudex.Maximum = new decimal(new int[] {
            4096,
            0,
            0,
            0});
            this.nudex.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.nudex.Name = "nudex";
            this.nudex.ValidateOnTextChanged = false;
            this.nudex.Value = new decimal(new int[] {
            1024,
            0,
            0,
            0});
            this.nudex.ValueChanged += new System.EventHandler(this.OnNumberChanged);
            this.nudex.ValueAutocorrected += new EvteTo.CustomControls.StringEventHandler(this.OnUpdnPegged);
            // 
            // DiskCapControl
            // 
            this.Controls.Add(this.cmb);
            this.Controls.Add(this.nudex);
            resources.ApplyResources(this, "$this");
            this.Name = "DiskCapControl";
            ((System.ComponentModel.ISupportInitialize)(this.nudex)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		private void OnUnitsChanged(object sender, EventArgs e)
		{			
			// change the min/max range
			SetUpdnRange();

			OnValueChanged();
		}

		/// <summary>
		/// The box fixed an entry without raising ValueChanged, so the event is forwarded and the
		/// corrected number is re-read and shown.
		/// </summary>
		private void OnUpdnPegged(object sender, StringEventArgs e)
		{
			if ( this.ValueAutocorrected != null )
			{
				this.ValueAutocorrected( this, new EventArgs() );
			}

			// interp again to atone for the validation that didn't fire our events
			InterpretValue(false);

			DisplayValue();
		}		

		private void OnNumberChanged(object sender, EventArgs e)
		{			
			OnValueChanged();
		}

		bool _doNotFireValueChanged;
		private void SuspendNumberChangedFiring()
		{
			_doNotFireValueChanged = true;
		}

		private void ResumeNumberChangedFiring()
		{
			_doNotFireValueChanged = false;
		}

		private void OnValueChanged()
		{
			if (_doNotFireValueChanged)
				return;

			if ( this.ValueChanged != null )
			{
				this.ValueChanged( this, new EventArgs() );
			}
		}

		// figure out what the user entered and what the corresponding value is
		protected void InterpretValue(bool firePegged)
		{
			// Example: 2.5 with GB gives 2.5 * 1073741824 = 2684354560 bytes; an unselected index
			// (-1) falls to the default case and is read as GB.
			decimal d = nudex.Value;
			switch ( cmb.SelectedIndex )
			{
				case ((int) UnitsItems.Mb):
					d *= 1024 * 1024;
					break;
				case ((int) UnitsItems.Gb):
					d *= 1024 * 1024 * 1024;
					break;
				case ((int) UnitsItems.Tb):
					d *= (decimal) 1024 * 1024 * 1024 * 1024;
					break;
				default:
					d *= 1024 * 1024 * 1024;
					break;
			}			
			// close enough for jazz - can't use floor as that's affected by mysterious binary
			// bit diffs
			this.mValue = (long)(d + (decimal).5);  
			if ( this.mValue > this.mMax )
			{
				this.mValue = this.mMax;

				if (firePegged && (this.ValueAutocorrected != null) )
				{
					this.ValueAutocorrected( this, new EventArgs() );
				}
			}
			else if ( this.mValue < this.mMin )
			{
				this.mValue = this.mMin;

				if (firePegged && (this.ValueAutocorrected != null) )
				{
					this.ValueAutocorrected( this, new EventArgs() );
				}
			}
		}

		// goes to the nud in our native base unit
		protected void SetUpdnRange()
		{			
			decimal min;
			decimal max;
			decimal increment;

			if ( cmb.SelectedIndex == (int) UnitsItems.Mb )
			{
				min = (decimal)this.mMin / (1024*1024);
				max = (decimal)this.mMax / (1024*1024);
				increment = 100;
			}
			else if ( cmb.SelectedIndex == (int) UnitsItems.Gb )
			{
				min = (decimal)this.mMin / (1024*1024*1024);
				max = (decimal)this.mMax / (1024*1024*1024);
				increment = 1;
			}
			else
			{
				// The (long) factor keeps 1024^4 from overflowing int.
				min = (decimal)this.mMin / (1024*1024*1024* (long) 1024);
				max = (decimal)this.mMax / (1024*1024*1024* (long) 1024);
				increment = 1;
			}

			// With the default 1 MB minimum, TB gives about 0.00000095 and GB about 0.00098, both
			// raised to .001; MB gives 1.
			if ( min > 0 && min < (decimal).001 )
			{
				min = (decimal).001;  // little minimum
			}
			
			if (max < min)
			{
				max = min;  // bounds check
			}
			
			// do the funky bounds-setting           

			decimal curMin = nudex.Minimum;
			decimal curMax = nudex.Maximum;
			decimal curVal = nudex.Value;
			
			// The order keeps the box's Value inside its bounds at every step: when the new range
			// lies wholly above or below the old one, the far bound moves first, then Value, then
			// the near bound.
			if ( min > curMax )
			{
				// raise the max first so the new min fits
				nudex.Maximum = max;
				nudex.Value = min;
				nudex.Minimum = min;
			}
			else if ( max < curMin )
			{
				nudex.Minimum = min;
				nudex.Value = max;
				nudex.Maximum = max;
			}
			else
			{
				if (curVal < min)
				{
					nudex.Value = min;
				}
				nudex.Minimum = min;
				if (curVal > max)
				{
					nudex.Value = max;
				}
				nudex.Maximum = max;
			}                       
			
			nudex.Increment = increment;
		}

		protected void DisplayValue()
		{
			// A changed unit raises OnUnitsChanged, which rescales the range before Value is
			// written; suspending makes both changes end in one ValueChanged.
			SuspendNumberChangedFiring();
			if (this.mValue >= 1099511627776)
			{
				cmb.SelectedIndex = (int) UnitsItems.Tb;
				this.nudex.Value = (decimal)this.mValue / 1099511627776;
			}
			else if (this.mValue >= 1024 * 1024 * 1024)
			{
				cmb.SelectedIndex = (int) UnitsItems.Gb;
				this.nudex.Value  = (decimal)this.mValue / (1024 * 1024 * 1024);
			}
			else
			{
				cmb.SelectedIndex = (int) UnitsItems.Mb;
				this.nudex.Value  = (decimal)this.mValue / (1024 * 1024);
			}
			ResumeNumberChangedFiring();
			OnValueChanged();
		}
	}
}

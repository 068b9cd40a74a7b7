/*
 * Lets the user pick a memory size in MB through three linked inputs: a logarithmic Barometer
 * gauge, a NumericUpDown with an MB/GB/TB unit combo, and clickable preset labels with Alt
 * mnemonics. Every public property setter stores its value and calls Relayout. Relayout rebuilds
 * markers, ticks and presets, recomputes the restricted range (the gray hot-add or min/max bounds
 * narrowed by the red policy bounds) and pushes mValueMB back into all inputs through
 * SetControlValues. User edits flow the other way: each input's handler converts its value to MB,
 * writes mValueMB and calls SetControlValues, which raises ValueChanged. The shared SettingUp flag
 * is set while code writes into the child controls, so their change events don't feed back into
 * mValueMB.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using EvteTo.CustomControls.Localization;

namespace EvteTo.CustomControls {
   ///<summary>
   /// Control for choosing a memory size.
   ///</summary>
   public partial class MemoryControl : UserControl {
      // Internal variables: control display limits
      protected ulong mMinMB = 4;
      /// <summary>
      /// Upper display limit in MB. The default, FORMAT_TB, is 1 TB, so SetUpMemoryUnits offers all
      /// three units.
      /// </summary>
      protected ulong mMaxMB = FORMAT_TB;
      protected ulong mValueMB = 512;
      /// <summary>
      /// OnUpDownValueChanged and OnUnitsChanged update this on every call, even while SettingUp is
      /// set, so any write into the up-down that changes its value refreshes it. SetControlValues
      /// compares against it to tell an increase from a decrease in HotAdd mode, and
      /// ConvertUpDownValueToNewUnit converts from it.
      /// </summary>
      private ulong mValueMBOld = 512;

      // Guest-specific limits
      protected ulong mGosMin = 128;
      protected ulong mGosMax = 4096;
      protected ulong mGosRec = 256;
      protected ulong? mPerfRec = null;
      /// <summary>
      /// Hot-add limits. Null means no hot-add bound: SetUpMinMax then falls back to mMinMB/mMaxMB
      /// for the gray range, and Relayout hides the hot-add label.
      /// </summary>
      protected ulong? mHotCurrentMB = null;
      protected ulong? mHotMaxMB = null;
      protected ulong? mHotMinMB = null;

      // Display choices
      protected Color cPerfRec = Color.Blue;
      /// <summary>
      /// Marker colors. AddPreset takes a preset's color from the barometer marker at the same MB
      /// value, so a preset shares its marker's color whenever both sit at that value.
      /// </summary>
      protected Color cGosMax = Color.Coral;
      protected Color cGosRec = Color.LimeGreen;
      protected Color cGosMin = Color.Goldenrod;
      /// <summary>
      /// Chooses between guest-OS markers and presets (Normal) and hot-add markers, presets and
      /// snapping rules (HotAdd). It starts as Normal, the first enum member.
      /// </summary>
      protected MemoryControl.DisplayModes mDisplayMode;

      ///<summary>
      ///Creates a new instance of the MemoryControl class.
      ///</summary>
      public MemoryControl() {

         // Creates the child controls and wires the designer event handlers; every line below
         // depends on them.
         InitializeComponent();

         // The preset lists must exist before Relayout runs, because SortPresets clears and
         // refills them.
         mClickPresets = new List<ClickPreset>();
         mMnemonicPresets = new List<MnemonicPreset>();

         // Reverts any non-digit text typed or pasted into the up-down.
         mUpDownMemory.TextChanged += OnNumericControlTextChanged;
         this.Validating += OnControlValidating;
         
         //Setting the first tick
         mBarometer.Ticks.Add(FORMAT_GB, String.Format(Resource.GetString("EvteTo.CustomControls.NewMemory.MemoryFormatGB"), 1)); //$NON-NLS-1$ //$NON-NLS-2$
         // The legend labels reuse the barometer's GrayColor and RedColor, so the hot-add and
         // policy messages match those colors on the gauge.
         mLblHot.BackColor = mBarometer.GrayColor;
         mLblRed.BackColor = mBarometer.RedColor;
         Relayout();
         SetControlValues(true);
      }

      /// <summary>
      /// Pushes mValueMB into the barometer and the up-down, then raises ValueChanged. In HotAdd
      /// mode a value below mRestrictedMinMB + Increment is snapped first, with the direction taken
      /// from mValueMBOld. With restricted min 512 and Increment 4, a new value of 514 becomes 516
      /// if the old value was 512, becomes 512 if it was 520, and stays if it equals the old value.
      /// allowUnitChange lets SetUpNumericUpDown pick the unit from the value.
      /// </summary>
      protected void SetControlValues(bool allowUnitChange) {
         SettingUp = true;
         //If its a hot add limitation and the current memory is less then the restricted min, then the value must jump to restricted min.
         //Or return value must be rounded to next increment. For ex: If User has 518MB of memory and RestrictedMin value is 512, then user
         //can't reduce the value. But if user get increased a value to 518MB that would seems fine.
         if (mDisplayMode == DisplayModes.HotAdd && mValueMB < (mRestrictedMinMB + Increment)) {
            if (mValueMB > mValueMBOld) {
               mValueMB = mRestrictedMinMB + Increment;
            } else if (mValueMB < mValueMBOld) {
               mValueMB = mRestrictedMinMB;
            }
         }
         // Writes only when the value differs. Any ValueChanged the barometer raises here is
         // ignored by OnBarometerValueChanged, since SettingUp is true.
         if (mBarometer.Value != mValueMB) {
            mBarometer.Value = mValueMB;
         }

         SetUpNumericUpDown(allowUnitChange);

         // Raised on every call while SettingUp is still true, even when the value did not change.
         if (ValueChanged != null) {
            ValueChanged(new EventArgs());
         }

         SettingUp = false;
      }

      /// <summary>
      /// Computes the range the user may actually pick. The gray bounds are the hot-add limits when
      /// set, else MinMB/MaxMB, and the red policy bounds narrow them further. Example: gray
      /// 4..4096 with PolicyMaxMB 2048 and no policy minimum gives a restricted range of 4..2048.
      /// </summary>
      protected void SetUpMinMax() {
         SettingUp = true;

         mBarometer.GrayMaximum = mHotMaxMB ?? mMaxMB;
         mBarometer.GrayMinimum = mHotMinMB ?? mMinMB;

         mRestrictedMaxMB = mBarometer.RedMaximum == null ? mBarometer.GrayMaximum : Math.Min(mBarometer.RedMaximum.Value, mBarometer.GrayMaximum);
         mRestrictedMinMB = mBarometer.RedMinimum == null ? mBarometer.GrayMinimum : Math.Max(mBarometer.RedMinimum.Value, mBarometer.GrayMinimum);
         // An empty range, where min is at or above max, leaves no selectable value, so every
         // child control is disabled. A range with values enables them again.
         if (mRestrictedMinMB >= mRestrictedMaxMB) {
            DisableAllControls();
         } else {
            // Controls holds this UserControl's direct children. InitializeComponent adds only the
            // group box, so its enabled state governs every input inside it.
            foreach (Control ctrl in Controls) {
               ctrl.Enabled = true;
            }
         }

         SettingUp = false;
      }

      private void DisableAllControls() {
         foreach (Control ctrl in Controls) {   
            ctrl.Enabled = false;
         }
      }

      /// <summary>
      /// Rebuilds the unit list from mMaxMB: MB always, GB when the maximum reaches 1024 MB, TB
      /// when it reaches 1048576 MB. Items are added in MemoryUnits order, so a combo index equals
      /// the enum value. The selection is the largest unit not above mValueMB; for example, 1536 MB
      /// selects GB.
      /// </summary>
      protected void SetUpMemoryUnits(){
         SettingUp = true;
         mCmbUnits.Items.Clear();
         mCmbUnits.Items.Add(Resource.GetString("EvteTo.CustomControls.NewMemory.SuffixMB")); //$NON-NLS-1$
         if (mMaxMB >= FORMAT_GB) {
            mCmbUnits.Items.Add(Resource.GetString("EvteTo.CustomControls.NewMemory.SuffixGB")); //$NON-NLS-1$
         }
         if (mMaxMB >= FORMAT_TB) {
            mCmbUnits.Items.Add(Resource.GetString("EvteTo.CustomControls.NewMemory.SuffixTB")); //$NON-NLS-1$
         }

         if (mValueMB >= FORMAT_TB) {
            mCmbUnits.SelectedIndex = (int) MemoryUnits.TB;
         } else if (mValueMB >= FORMAT_GB) {
            mCmbUnits.SelectedIndex = (int) MemoryUnits.GB;
         } else {
            mCmbUnits.SelectedIndex = (int) MemoryUnits.MB;
         }
         SettingUp = false;
      }

      /// <summary>
      /// Shows mValueMB in the up-down in the selected or chosen unit. With allowUnitChange, the
      /// unit is the largest one that divides the value exactly: 2048 MB shows as 2 GB, while 1536
      /// MB stays 1536 MB. In GB or TB, the value and maximum are integer-divided and min and
      /// increment become 1, so 1536 MB shown with GB selected becomes 1. In MB mode the minimum is
      /// mMinMB, not the restricted minimum.
      /// </summary>
      protected void SetUpNumericUpDown(bool allowUnitChange){
         SettingUp = true;
         ulong val = mValueMB;
         ulong min = mMinMB;
         ulong max = mMaxMB;
         ulong inc = mBarometer.Increment;
         if (allowUnitChange) {
            if (val % FORMAT_TB == 0) {
               mCmbUnits.SelectedIndex = (int) MemoryUnits.TB;
               max /= FORMAT_TB;
               min = inc = 1;
               val /= FORMAT_TB;
            } else if (val % FORMAT_GB == 0) {
               mCmbUnits.SelectedIndex = (int) MemoryUnits.GB;
               max /= FORMAT_GB;
               min = inc = 1;
               val /= FORMAT_GB;
            } else {
               mCmbUnits.SelectedIndex = (int) MemoryUnits.MB;
            }
         } else {
            if (mCmbUnits.SelectedIndex == (int) MemoryUnits.TB) {
               max /= FORMAT_TB;
               min = inc = 1;
               val /= FORMAT_TB;
            } else if (mCmbUnits.SelectedIndex == (int)MemoryUnits.GB) {
               max /= FORMAT_GB;
               min = inc = 1;
               val /= FORMAT_GB;
            }
         }

         // Clamps to the unit-scaled min and max; see GetConstrainedValue for the case where max
         // is below min.
         val = GetConstrainedValue(val, min, max);

         mUpDownMemory.Increment = inc;
         mUpDownMemory.Value = val;
         // Text is written explicitly as well, replacing whatever the user typed.
         mUpDownMemory.Text = val.ToString();
         SettingUp = false;
      }

      #region Misc helper functions

      /// <summary>
      /// Clamps val into min..max. If max is below min there is no valid range, and mValueMB is
      /// returned instead, regardless of val.
      /// </summary>
      private ulong GetConstrainedValue(ulong val, ulong min, ulong max)
      {
         ulong returnValue = mValueMB;

         if (max >= min) {
            returnValue = (val > max) ? max : ((val < min) ? min : val);
         }
         return returnValue;
      }

      //This will round off the given value to nearest multiple of increment
      private ulong RoundOff(ulong value , ulong increment) {
         // Ties go up, and an increment of 0 leaves the value as is. With increment 4, 517 is 1
         // above 516 and 3 below 520, so it becomes 516; 518 is 2 from each and becomes 520.
         ulong roundedvalue = value;
         if( increment != 0) {
            ulong multiple = value / increment;
            ulong remainder = value % increment;

            if (remainder != 0) {
               ulong upValue = (multiple + 1) * increment;
               ulong doValue = multiple * increment;
               roundedvalue = (upValue - value) > (value - doValue) ? doValue : upValue;
            }
         }
         return roundedvalue;
      }

      /// <summary>
      /// Adds a tick label at v unless v is below lowest or a tick already exists there, so the
      /// first label added for a value wins.
      /// </summary>
      protected void AddTick(ulong lowest, ulong v, string l) {
         if (v >= lowest &&
             ! mBarometer.Ticks.ContainsKey(v)) {
            mBarometer.Ticks.Add(v, l);
         }
      }

      /// <summary>
      /// Writes the preset label text and returns its mnemonic. The value is shown in the largest
      /// unit that divides it exactly (3072 MB gives 3 plus the GB suffix), and format receives
      /// that string as {0} and a newline as {1}. The key is the character after the first '&amp;'
      /// in the result; with no '&amp;', or one at the very end, the key is '\0'.
      /// </summary>
      protected MnemonicPreset FormatLink(Label ll, string format, ulong val) {
         string suffix;
         ulong subval;
         MnemonicPreset mp = new MnemonicPreset();

         if (val % FORMAT_TB == 0) {
            suffix = Resource.GetString("EvteTo.CustomControls.NewMemory.SuffixTB"); //$NON-NLS-1$
            subval = val / FORMAT_TB;
         } else if (val % FORMAT_GB == 0) {
            suffix = Resource.GetString("EvteTo.CustomControls.NewMemory.SuffixGB"); //$NON-NLS-1$
            subval = val / FORMAT_GB;
         } else {
            suffix = Resource.GetString("EvteTo.CustomControls.NewMemory.SuffixMB"); //$NON-NLS-1$
            subval = val;
         }

         string n = subval.ToString("#0") + suffix; //$NON-NLS-1$
         string l = String.Format(format, n, Environment.NewLine);
         ll.Text = l;
         int ampidx = l.IndexOf('&');
         if (ampidx >= 0 && ampidx < (l.Length - 1)) {
            mp.Key = l[ampidx + 1];
            mp.Value = val;
         } else {
            mp.Key = '\0';
            mp.Value = val;
         }
         return mp;
      }

      /// <summary>
      /// Keeps the first color for a value, so when two limits coincide the marker added earlier in
      /// DrawMarkers wins.
      /// </summary>
      protected void AddMarker(ulong k, Color c) {
         if (! mBarometer.Markers.ContainsKey(k)) {
            mBarometer.Markers.Add(k, c);
         }
      }

      #endregion

      /// <summary>
      /// Rebuilds everything from the stored fields, and the order matters. DrawMarkers must
      /// precede SortPresets because AddPreset reads marker colors, and SortPresets must precede
      /// RedistributePresetLabels, which shows the sorted list. SetUpMinMax must precede
      /// SetControlValues because HotAdd snapping uses the restricted range. SettingUp is a plain
      /// bool, so each nested method that sets it also clears it when it ends.
      /// </summary>
      protected void Relayout() {
         SettingUp = true;
         mBarometer.Minimum = mMinMB;
         mBarometer.Maximum = mMaxMB;
         mBarometer.Value = mValueMB;
         DrawMarkers();
         DrawTicks(mMinMB);
         mBarometer.Invalidate();
         SortPresets();
         RedistributePresetLabels();
         SetUpMinMax();
         SetUpMemoryUnits();
         SetControlValues(true);
         // These overwrite any value set through ShowPolicyText or ShowHotAddText, so after every
         // Relayout those labels show only whether policy or hot-add limits exist.
         ShowPolicyText = PolicyMaxMB != null || PolicyMinMB != null;
         ShowHotAddText = HotMaxMB != null || HotMinMB != null;
         SettingUp = false;
         this.Invalidate(this.ClientRectangle, true);
      }

      /// <summary>
      /// Normal mode marks the guest-OS minimum, recommended and maximum; HotAdd marks only the
      /// hot-add limits that are set. The performance recommendation is marked in both modes when
      /// present.
      /// </summary>
      private void DrawMarkers() {
         mBarometer.Markers.Clear();
         if (mDisplayMode == DisplayModes.Normal) {
            AddMarker(mGosMin, cGosMin);
            AddMarker(mGosRec, cGosRec);
            AddMarker(mGosMax, cGosMax);
         } else if (mDisplayMode == DisplayModes.HotAdd) {
            if (mHotMaxMB != null) {
               AddMarker(mHotMaxMB.Value, cGosMax);
            }
            if (mHotMinMB != null) {
               AddMarker(mHotMinMB.Value, cGosMin);
            }
         }
         if (mPerfRec != null) {
            AddMarker(mPerfRec.Value, cPerfRec);
         }
      }

      /// <summary>
      /// Rebuilds the scale labels: mMinMB, powers of two from 8 to 512 MB, powers of two from 1 to
      /// 512 GB, and mMaxMB when it can be written as MB below 1 GB, as whole GB below 1 TB, or as
      /// whole TB. Anything under lowestTick is skipped. A maximum of 1536 MB matches none of the
      /// three cases and gets no tick of its own.
      /// </summary>
      private void DrawTicks(ulong lowestTick) {
         mBarometer.Ticks.Clear();
         AddTick(lowestTick, mMinMB, String.Format(Resource.GetString("EvteTo.CustomControls.NewMemory.MemoryFormatMB"), mMinMB)); //$NON-NLS-1$
         for (ulong mb = 8; mb <= 512; mb *= 2) {
            AddTick(lowestTick, mb, String.Format(Resource.GetString("EvteTo.CustomControls.NewMemory.MemoryFormatMB"), mb)); //$NON-NLS-1$
         }
         for (ulong gb = 1; gb <= 512; gb *= 2) {
            AddTick(lowestTick, gb * FORMAT_GB, String.Format(Resource.GetString("EvteTo.CustomControls.NewMemory.MemoryFormatGB"), gb)); //$NON-NLS-1$
         }

         if (mMaxMB < FORMAT_GB) {
            AddTick(lowestTick, mMaxMB, String.Format(Resource.GetString("EvteTo.CustomControls.NewMemory.MemoryFormatMB"), mMaxMB)); //$NON-NLS-1$
         } else if (mMaxMB < FORMAT_TB && mMaxMB % FORMAT_GB == 0) {
            AddTick(lowestTick, mMaxMB, String.Format(Resource.GetString("EvteTo.CustomControls.NewMemory.MemoryFormatGB"), mMaxMB / FORMAT_GB)); //$NON-NLS-1$
         } else if (mMaxMB % FORMAT_TB == 0) {
            AddTick(lowestTick, mMaxMB, String.Format(Resource.GetString("EvteTo.CustomControls.NewMemory.MemoryFormatTB"), mMaxMB / FORMAT_TB)); //$NON-NLS-1$
         }
      }

      /// <summary>
      /// Current state of the control.
      /// </summary>
      [Category("Behavior"),
       Description("Specifies the current state of this control.")]
       public MemoryControl.DisplayModes DisplayMode {
         get { return this.mDisplayMode; }
         // Changing the mode makes Relayout redraw the markers and rebuild the presets for that
         // mode.
         set {
            this.mDisplayMode = value;
            this.Relayout();
         }
      }

      ///<summary>
      /// Called when something unexpected happens internally.
      ///</summary>
      [Category("Behavior"),
       Description("Called when something unexpected happens internally.")]
      public event InternalErrorHandler InternalError;

      /// <summary>
      /// Carries the text passed to InternalError; OnBarometerWhine is the only place in this class
      /// that raises it.
      /// </summary>
      public class InternalErrorArgs : EventArgs {
         public string problem;
         public InternalErrorArgs(string p) { this.problem = p; }
      }

      public delegate void InternalErrorHandler(InternalErrorArgs args);

      /// <summary>
      /// A callback that notifies other code that the value has changed.
      /// </summary>
      [Category("Behavior"),
       Description("Called when the current memory value is changed.")]
      public event ValueChangedEventHandler ValueChanged;
      /// <summary>
      /// Handlers receive only the EventArgs, with no sender.
      /// </summary>
      public delegate void ValueChangedEventHandler(EventArgs e);

      #region Properties

      /// <summary>
      /// The minimum possible amout of memory.
      /// </summary>
      [Category("Behavior"),
       Description("Minimum value for the memory setting."),
       ]
      public ulong MinMB {
         // Taken as given; Relayout pushes it into the barometer, the ticks and the restricted
         // range.
         get { return mMinMB; }
         set {
            mMinMB = value;
            Relayout();
         }
      }

      /// <summary>
      /// The maximum possible amout of memory.
      /// </summary>
      [Category("Behavior"),
       Description("Maximum value for the memory setting."),
       ]
      public ulong MaxMB {
         // Besides the range and ticks, this decides which units the combo offers.
         get { return mMaxMB; }
         set {
            mMaxMB = value;
            Relayout();
         }
      }

      /// <summary>
      /// The current value of memory. Should be between MinMB and MaxMB, and
      /// be a multiple of Increment.
      /// </summary>
      [Category("Behavior"),
       Description("Current value for the memory setting."),
       ]
      public ulong ValueMB {
         // Stored unclamped. In Normal mode only the up-down display is clamped, while HotAdd mode
         // may snap it in SetControlValues; Relayout then raises ValueChanged.
         get { return mValueMB; }
         set {
            mValueMB = value;
            Relayout();
         }
      }

      /// <summary>
      /// The step that the memory value should be a multiple of.
      /// </summary>
      [Category("Behavior"),
       Description("The Value property should be multiple of this value."),
       ]
      public ulong Increment {
         // Stored on the barometer. DoChangeNumericValue and the HotAdd drag path round to it,
         // while GB and TB display use a step of 1 instead.
         get { return mBarometer.Increment; }
         set {
            mBarometer.Increment = value;
            Relayout();
         }
      }

      /// <summary>
      /// Whether the Linux guest label should be displayed.
      /// </summary>
      [Category("Behavior"),
       Description("Determines if the Linux guest label is visible."),
       ]
      public bool ShowLinuxText {
         // Bound directly to the label's visibility; Relayout does not change it.
         get { return mLblLinuxSpecial.Visible; }
         set { mLblLinuxSpecial.Visible = value; }
      }

      #region Guest Limits

      /// <summary>
      /// Minimum affordable memory for the guest OS choice.
      /// </summary>
      [Category("Behavior"),
       Description("Minimum required memory from this guest OS."),
       ]
      public ulong GosMinMB {
         // Guest-OS limits drive only markers and presets; SetUpMinMax ignores them, so they don't
         // constrain the selectable range.
         get { return mGosMin; }
         set {
            mGosMin = value;
            Relayout();
         }
      }

      /// <summary>
      /// Maximum affordable memory for the guest OS choice.
      /// </summary>
      [Category("Behavior"),
       Description("The maximum possible amount of memory for this guest OS."),
       ]
      public ulong GosMaxMB {
         get { return mGosMax; }
         set {
            mGosMax = value;
            Relayout();
         }
      }

      ///<summary>
      /// Recommended memory size line drawn.
      ///</summary>
      [Category("Behavior"),
       Description("Recommended memory setting for this guest OS."),
       ]
      public ulong GosRecMB {
         get { return mGosRec; }
         set {
            mGosRec = value;
            Relayout();
         }
      }

      ///<summary>
      /// Recommended memory size for best performance.
      ///</summary>
      [Category("Behavior"),
       Description("Recommended memory for best performance of the guest OS."),
       ]
      public ulong? PerfRecMB {
         // Null removes the performance marker and preset; when set, it is marked and offered as a
         // preset in both modes.
         get { return mPerfRec; }
         set {
            mPerfRec = value;
            Relayout();
         }
      }

      ///<summary>
      /// Get/set HotMem state
      ///</summary>
      [Category("Behavior"),
       Description("Specifies the current value for hot pluggable memory."),
       ]
      public ulong? HotCurrentMB {
         get { return mHotCurrentMB; }
         set {
            mHotCurrentMB = value;
            Relayout();
         }
      }

      ///<summary>
      /// Get/set HotMem max
      ///</summary>
      [Category("Behavior"),
       Description("Specifies the maximum value for hot pluggable memory."),
       ]
         public ulong? HotMaxMB {
         // When set, it replaces MaxMB as the gray maximum in SetUpMinMax, whatever the display
         // mode.
         get { return mHotMaxMB; }
         set {
            mHotMaxMB = value;
            Relayout();
         }
      }

      ///<summary>
      /// Get/set HotMem min
      ///</summary>
      [Category("Behavior"),
       Description("Specifies the minimum value for hot pluggable memory."),
       ]
      public ulong? HotMinMB {
         // When set, it replaces MinMB as the gray minimum in SetUpMinMax, whatever the display
         // mode.
         get { return mHotMinMB; }
         set {
            mHotMinMB = value;
            Relayout();
         }
      }

      ///<summary>
      /// Minimum allowed by policy management.
      ///</summary>
      [Category("Behavior"),
       Description("Minimum restricted by policy management."),
       ]
      public ulong? PolicyMinMB {
         // Null means no policy minimum; a value raises mRestrictedMinMB to at least this.
         get { return mBarometer.RedMinimum; }
         set {
            mBarometer.RedMinimum = value;
            Relayout();
         }
      }

      ///<summary>
      /// Maximum allowed by policy management.
      ///</summary>
      [Category("Behavior"),
       Description("Maximum restricted by policy management."),
       ]
      public ulong? PolicyMaxMB {
         // Null means no policy maximum; a value lowers mRestrictedMaxMB to at most this.
         get { return mBarometer.RedMaximum; }
         set {
            mBarometer.RedMaximum = value;
            Relayout();
         }
      }

      ///<summary>
      /// Whether the mouse near-miss message should be displayed because of admission policy restrictions.
      ///</summary>
      [Category("Behavior"),
       Description("Determines if the policy restriction label is visible"),
       ]
      public bool ShowPolicyText {
         // Relayout resets this to whether either policy limit is set.
         get { return mLblRed.Visible; }
         set { mLblRed.Visible = value; }
      }

      ///<summary>
      /// Whether the message about hot add restrictions should be displayed.
      ///</summary>
      [Category("Behavior"),
       Description("Determines if the hot add restriction label is visible"),
       ]
      public bool ShowHotAddText {
         get { return mLblHot.Visible; }
         set { mLblHot.Visible = value; }
      }
      #endregion

      #endregion

      /// <summary>
      /// A clickable preset: its MB value, the label shown in mFlowPresets and the marker color
      /// drawn beside it.
      /// </summary>
      protected struct ClickPreset {
         public ulong Value;
         public Label Label;
         public Color Color;
      }
      /// <summary>
      /// An Alt-key shortcut to a preset value, built by FormatLink.
      /// </summary>
      protected struct MnemonicPreset {
         public char Key;
         public ulong Value;
      }

      protected List<ClickPreset> mClickPresets;
      protected List<MnemonicPreset> mMnemonicPresets;

      /// <summary>
      /// Draws a colored marker 16 pixels left of the preset panel, vertically centred on each
      /// preset label. Label positions are relative to the panel, so the panel's top is added.
      /// </summary>
      protected void DrawPresetMarkers(Graphics g) {
         int x = mFlowPresets.Left - 16;
         foreach (ClickPreset cp in mClickPresets) {
            Label l = cp.Label;
            int y = mFlowPresets.Top + l.Top + l.Height / 2;
            mBarometer.DrawMarker(g, x, y, cp.Color);
         }
      }

      private void OnPaint(object sender, PaintEventArgs e) {
         Graphics g = e.Graphics;
         // Saving and restoring the state keeps the scale transform from affecting later painting
         // with this Graphics.
         System.Drawing.Drawing2D.GraphicsState state = g.Save();

         // Transform the graphics object to scale correctly
         g.ScaleTransform((float)(1.0 / this.AutoScaleFactor.Width), (float)(1.0 / this.AutoScaleFactor.Height));

         DrawPresetMarkers(g);

         g.Restore(state);
      }

      /// <summary>
      /// Creates a preset label and its mnemonic, and inserts the preset so mClickPresets stays
      /// sorted by ascending value; a value equal to an existing one goes after it. Mnemonics keep
      /// insertion order instead, so OnKeyDown picks the first preset added with a matching key.
      /// </summary>
      private void AddPreset(ulong v, Color c, string s) {
         ClickPreset cp = new ClickPreset();
         MnemonicPreset mp = new MnemonicPreset();

         cp.Value = v;
         // Uses the color of the marker DrawMarkers placed at this value, if any, else the given
         // color.
         cp.Color = GetClickColor(v, c);
         cp.Label = new Label();
         cp.Label.AutoSize = true;
         cp.Label.Cursor = Cursors.Hand;
         cp.Label.Padding = new System.Windows.Forms.Padding(0, 0, 0, 8);
         cp.Label.Click += OnPresetClicked;
         cp.Label.KeyDown += OnKeyDown;
         mp = FormatLink(cp.Label, Resource.GetString(s), v);
         mMnemonicPresets.Add(mp);
         int pos = 0;
         foreach (ClickPreset p in mClickPresets) {
            if (cp.Value < p.Value) {
               break;
            }
            ++pos;
         }
         mClickPresets.Insert(pos, cp);
      }

      /// <summary>
      /// Rebuilds both preset lists for the current mode. In HotAdd it adds only the hot-add limits
      /// and performance recommendation that are set. In Normal it adds the guest-OS minimum,
      /// recommended and maximum, plus the performance recommendation when set.
      /// </summary>
      private void SortPresets() {
         mClickPresets.Clear();
         mMnemonicPresets.Clear();

         if (mDisplayMode == DisplayModes.HotAdd) {
            if (HotMinMB != null) {
               AddPreset(HotMinMB.Value, cGosMin, "EvteTo.CustomControls.MemoryControl.HotAddCurr");
            }
            if (PerfRecMB != null) {
               AddPreset(PerfRecMB.Value, cPerfRec, "EvteTo.CustomControls.MemoryControl.HotAddPerf");
            }
            if (HotMaxMB != null) {
               AddPreset(HotMaxMB.Value, cGosMax, "EvteTo.CustomControls.MemoryControl.HotAddMax");
            }
         } else { 
            AddPreset(mGosMin, cGosMin, "EvteTo.CustomControls.NewMemory.MinRecPreset");
            AddPreset(mGosRec, cGosRec, "EvteTo.CustomControls.NewMemory.GosRecPreset");
            AddPreset(mGosMax, cGosMax, "EvteTo.CustomControls.NewMemory.MaxRecPreset");

            if (PerfRecMB != null) {
               AddPreset(PerfRecMB.Value, cGosMax, "EvteTo.CustomControls.MemoryControl.HotAddPerf");
            }
         }
      }

      private Color GetClickColor(ulong key, Color defaultColor) {
         Color cl = defaultColor;
         if (mBarometer.Markers.ContainsKey(key)) {
            cl = mBarometer.Markers[key];
         }
         return cl;
      }

      private void RedistributePresetLabels() {
         // The old preset labels are no longer in mClickPresets, so they are disposed here.
         Control[] old = new Control[mFlowPresets.Controls.Count];
         mFlowPresets.Controls.CopyTo(old, 0);
         mFlowPresets.Controls.Clear();
         foreach (Control c in old) {
            c.Dispose();
         }
         // Labels are added from the highest value to the lowest, so the panel receives them
         // highest first.
         int count = mClickPresets.Count;
         for (int i = count - 1; i >= 0; --i) {
            ClickPreset cp = mClickPresets[i];
            mFlowPresets.Controls.Add(cp.Label);
         }
      }

      /// <summary>
      /// Only HotAdd mode intervenes. A target equal to the current value passes untouched, and one
      /// outside the restricted range is replaced by the current value and cancelled. Whatever
      /// remains is rounded to Increment; for example, a drag to 1027 with Increment 4 becomes
      /// 1028.
      /// </summary>
      private void OnBarometerValueChanging(Barometer.ValueChangingArgs args) {
         if (mDisplayMode == DisplayModes.HotAdd) {
            if (args.newValue == this.mValueMB) {
               return;
            }
            //If its a hot add limitation and the current memory is greater than restricted max then the user should be resricted 
            //to decrement the value further.
            if (args.newValue < mRestrictedMinMB || args.newValue > mRestrictedMaxMB) {
               args.newValue = mValueMB;
               args.cancel = true;
            }
            args.newValue = RoundOff(args.newValue, Increment);
         }
      }

      /// <summary>
      /// Ignored while SettingUp, so writes made by SetControlValues don't loop back. A user change
      /// copies the gauge value into mValueMB and lets the up-down pick a unit.
      /// </summary>
      private void OnBarometerValueChanged(object sender, EventArgs e) {
         if (!SettingUp) {
            mValueMB = mBarometer.Value;
            ClearMemoryMessage();
            SetControlValues(true);
         }
      }

      /// <summary>
      /// A user edit in the up-down is converted to MB and committed, then redisplayed without
      /// changing the unit.
      /// </summary>
      private void OnUpDownValueChanged(object sender, EventArgs e) {
         if (!SettingUp) {
            DoChangeNumericValue();
            SetControlValues(false);
         }
         mValueMBOld = mValueMB;
      }

      /// <summary>
      /// Reinterprets the previous MB value in the newly chosen unit, then commits it like an
      /// up-down edit.
      /// </summary>
      private void OnUnitsChanged(object sender, EventArgs e) {
         if (!SettingUp) {
            ConvertUpDownValueToNewUnit();
            DoChangeNumericValue();
            SetControlValues(false);
         }
         mValueMBOld = mValueMB;
      }

      /// <summary>
      /// Integer division truncates, and the result is clamped to the up-down's own limits.
      /// Switching 1536 MB to GB shows 1; switching it to TB gives 0, which is raised to the
      /// up-down minimum.
      /// </summary>
      private void ConvertUpDownValueToNewUnit() {
         ulong newVal = mValueMBOld;
         if (mCmbUnits.SelectedIndex == (int)MemoryControl.MemoryUnits.TB) {
            newVal = (mValueMBOld / FORMAT_TB);
         } else if (mCmbUnits.SelectedIndex == (int)MemoryControl.MemoryUnits.GB) {
            newVal = (mValueMBOld / FORMAT_GB);
         }

         if (newVal < mUpDownMemory.Minimum) {
            newVal = (ulong)mUpDownMemory.Minimum;
         } else if (newVal > mUpDownMemory.Maximum) {
            newVal = (ulong)mUpDownMemory.Maximum;
         }
         // Assigning a different Value raises the up-down's ValueChanged, so OnUpDownValueChanged
         // may run from here before the caller continues.
         mUpDownMemory.Value = newVal;
      }

      /// <summary>
      /// Converts the up-down value to MB using the selected unit, rounds it to Increment and
      /// clamps it to the restricted range. If the committed value differs from what is displayed,
      /// the up-down is rewritten. Example in GB with a restricted maximum of 2048: typing 3 gives
      /// 3072 MB, which is clamped to 2048; since 3 differs from 2, the box shows 2 and the message
      /// reports the maximum.
      /// </summary>
      private void DoChangeNumericValue() {
         SettingUp = true;
         decimal val = mUpDownMemory.Value;
         ulong factor = 1;
         ulong actualVal = (ulong)val;
         if (mCmbUnits.SelectedIndex == (int) MemoryUnits.TB) {
            actualVal = (actualVal * FORMAT_TB);
            factor = FORMAT_TB;
         } else if (mCmbUnits.SelectedIndex == (int) MemoryUnits.GB) {
            actualVal = (actualVal * FORMAT_GB);
            factor = FORMAT_GB;
         }

         mValueMB = GetConstrainedValue(RoundOff(actualVal, Increment), mRestrictedMinMB, mRestrictedMaxMB);
         // Decimal division keeps fractions, so 1536 MB compares as 1.5 against a whole-number GB
         // entry.
         if (val != (mValueMB / (decimal) factor)) {
            ClearMemoryMessage();
            SetUpNumericUpDown(false);
         }
         ShowAnyMemoryMessageInline(actualVal, mValueMB, Increment);
         SettingUp = false;
      }

      // Get memory size formatted in user friendly string
      // Reuses existing UI string from tick marks
      // Example: user enetered value is 512 MB, then the formatted string would be 0.5GB
      private string GetConvertedMemorySize(ulong sizeMB) {
         // Uses the tick label for an exact MB value when one exists, else the number followed by
         // the MB suffix. For example, 2048 finds the 2 GB tick label, while 1500 has no tick and
         // becomes 1500 plus the suffix.
         string memSizeStr = string.Empty;
         if (!this.mBarometer.Ticks.TryGetValue(sizeMB, out memSizeStr)) {
            memSizeStr = sizeMB + Resource.GetString("EvteTo.CustomControls.NewMemory.SuffixMB");
         }
         return memSizeStr.Trim();
      }


      // Display any inline memory message below memory slider
      // The various scenarios are: 
      //  min/max value exceeded: value will be capped to min/max and an indicator will be displayed in memory message
      //  value not on the right increment: will round up to the next increment and show indicator in memory message
      private void ShowAnyMemoryMessageInline(ulong unconstrainedValue, ulong actualValue, ulong increment) {
         // The checks run in order, so a value over the maximum reports the maximum even if it is
         // also off the increment. The rounded case reports the committed MB value.
         string memoryMessage = string.Empty;
         if (unconstrainedValue > mRestrictedMaxMB) {
            memoryMessage = string.Format(Resource.GetString("EvteTo.CustomControls.MemoryControl.GOSMemorySizeMoreThanMax"), GetConvertedMemorySize(mRestrictedMaxMB));
         } else if (unconstrainedValue < mRestrictedMinMB) {
            memoryMessage = string.Format(Resource.GetString("EvteTo.CustomControls.MemoryControl.GOSMemorySizeLessThanMin"), GetConvertedMemorySize(mRestrictedMinMB));
         } else if (unconstrainedValue % increment != 0) {
            memoryMessage = string.Format(Resource.GetString("EvteTo.CustomControls.MemoryControl.GOSMemorySizeRoundedOff"), actualValue);
         }

         if (!string.IsNullOrEmpty(memoryMessage)) {
            this.mLblMemoryMessage.Text = memoryMessage;
            this.mLblMemoryMessage.Visible = true;
            // display memory message icon only valid user input in drop down and text box
            // hide memory icon when it is not valid , user is typing in numeric up down text box
            this.mIcnMemoryMessage.Visible = true;
         } else {
            ClearMemoryMessage();
         }
      }

      /// <summary>
      /// Hides the message text and its icon together.
      /// </summary>
      private void ClearMemoryMessage() {
         this.mLblMemoryMessage.Text = string.Empty;
         this.mLblMemoryMessage.Visible = false;
         this.mIcnMemoryMessage.Visible = false;
      }
      #region Event handlers

      /// <summary>
      /// A preset outside the restricted range is ignored. Otherwise it becomes the value, focus
      /// moves to the gauge, and the up-down picks the unit that divides the value exactly.
      /// </summary>
      private void OnPresetClicked(object sender, EventArgs e) {
         Label l = sender as Label;
         if (l != null) {
            foreach (ClickPreset p in mClickPresets) {
               if (l == p.Label) {
                  if (p.Value < mRestrictedMinMB || p.Value > mRestrictedMaxMB) {
                     break;
                  }
                  mBarometer.Focus();
                  mValueMB = p.Value;
                  ClearMemoryMessage();
                  SetControlValues(true);
                  break;
               }
            }
         }
      }

      /// <summary>
      /// Alt plus a letter matches a mnemonic through its upper-case character, since letter Keys
      /// codes equal upper-case character codes. The key is marked handled even when the preset is
      /// out of range and is not applied.
      /// </summary>
      private void OnKeyDown(object sender, KeyEventArgs e) {
         Keys c = e.KeyCode;

         if (e.Alt) {
            foreach (MnemonicPreset p in mMnemonicPresets) {
               if (c == (Keys) Char.ToUpper(p.Key)) {
                  e.Handled = true;
                  if (p.Value < mRestrictedMinMB || p.Value > mRestrictedMaxMB) {
                     break;
                  }
                  mBarometer.Focus();
                  mValueMB = p.Value;
                  ClearMemoryMessage();
                  SetControlValues(true);
                  break;
               }
            }
         }
      }

      //This should never happen, but it facilitates an internal review of bad code.
      //It is not always within tolerance that a simple assert will do the trick.
      private void OnBarometerWhine(Barometer.BadPropertySetArgs args) {
         // Raised only when someone has subscribed; the message names the barometer property and
         // the rejected value.
         if (InternalError != null) {
            string p = String.Format("Barometer reports bad property " + "set of '{0}' to '{1}'", args.prop, args.val.ToString()); //$NON-NLS-1$ //$NON-NLS-2$
            InternalError(new InternalErrorArgs(p));
         }
      }

      /// <summary>
      /// The selectable range computed by SetUpMinMax; presets, mnemonics, HotAdd drags and typed
      /// values are checked or clamped against it.
      /// </summary>
      protected ulong mRestrictedMinMB;
      protected ulong mRestrictedMaxMB;

      /// <summary>
      /// Matches digits only, including an empty string, so clearing the box while typing is
      /// allowed and left to OnNumericControlValidating.
      /// </summary>
      private static readonly Regex REG_EX_DECIMAL_DIGITS = new Regex(@"^\d*$");

      /// <summary>
      /// Set while code writes into child controls, so their change handlers skip committing. It is
      /// a plain bool, not a counter.
      /// </summary>
      protected bool SettingUp;
     

      /// <summary>
      /// Pasted or otherwise non-digit text is replaced by the current Value.
      /// </summary>
      private void OnNumericControlTextChanged(object sender, EventArgs e) {
         if (!SettingUp) {
            Match m = REG_EX_DECIMAL_DIGITS.Match(mUpDownMemory.Text);
            if (!m.Success) {
               mUpDownMemory.Text = mUpDownMemory.Value.ToString();
            }
         }
      }

      /// <summary>
      /// Blocks every typed character except digits and control characters such as Backspace.
      /// </summary>
      private void OnNumericControlKeyPress(object sender, KeyPressEventArgs e) {
         e.Handled = !(char.IsDigit(e.KeyChar) || char.IsControl(e.KeyChar));
      }

      /// <summary>
      /// Empty text fails validation, which keeps focus in the box, and the current Value is
      /// written back.
      /// </summary>
      private void OnNumericControlValidating(object sender, CancelEventArgs e) {
         if (mUpDownMemory.Text == string.Empty) {
            e.Cancel = true;
            mUpDownMemory.Text = mUpDownMemory.Value.ToString();
         }
      }
      /// <summary>
      /// When the whole control validates, any typed value not yet committed is committed and shown
      /// in the current unit.
      /// </summary>
      private void OnControlValidating(object sender, System.ComponentModel.CancelEventArgs cae) {

         DoChangeNumericValue();
         SetControlValues(false);
         
      }

      public enum DisplayModes {
         Normal, HotAdd
      }

      /// <summary>
      /// The order must match the combo items added in SetUpMemoryUnits, since combo indexes are
      /// cast to and from these values.
      /// </summary>
      private enum MemoryUnits {
         MB, GB, TB
      }

      private const ulong FORMAT_TB = 1048576; //1 TB in MB
      private const ulong FORMAT_GB = 1024; ////1 GB in MB


      #endregion

   }
}

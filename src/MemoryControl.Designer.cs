namespace EvteTo.CustomControls {
   partial class MemoryControl {
      ///<summary>
      /// Required designer variable.
      ///</summary>
      private System.ComponentModel.IContainer components = null;

      protected System.Windows.Forms.GroupBox grpBoxMemoryConfig;

      protected Barometer mBarometer;
      protected System.Windows.Forms.ComboBox mCmbUnits;
      protected System.Windows.Forms.Label mStaticSize;
      protected System.Windows.Forms.Label mLblLinuxSpecial;
      protected System.Windows.Forms.NumericUpDown mUpDownMemory;
      private System.Windows.Forms.Label mLblRed;
      private System.Windows.Forms.Label mLblHot;
      private System.Windows.Forms.FlowLayoutPanel mFlowPresets;
      private System.Windows.Forms.Label mLblMemoryMessage;
      private System.Windows.Forms.PictureBox mIcnMemoryMessage;

      ///<summary>
      /// Clean up any resources being used.
      ///</summary>
      protected override void Dispose(bool disposing) {
         if (disposing && (components != null)) {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      #region Component Designer generated code

      ///<summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      ///</summary>
      private void InitializeComponent() {
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MemoryControl));
         this.grpBoxMemoryConfig = new System.Windows.Forms.GroupBox();
         this.mIcnMemoryMessage = new System.Windows.Forms.PictureBox();
         this.mLblMemoryMessage = new System.Windows.Forms.Label();
         this.mFlowPresets = new System.Windows.Forms.FlowLayoutPanel();
         this.mLblRed = new System.Windows.Forms.Label();
         this.mLblHot = new System.Windows.Forms.Label();
         this.mUpDownMemory = new System.Windows.Forms.NumericUpDown();
         this.mLblLinuxSpecial = new System.Windows.Forms.Label();
         this.mCmbUnits = new System.Windows.Forms.ComboBox();
         this.mStaticSize = new System.Windows.Forms.Label();
         this.mBarometer = new Barometer();
         this.grpBoxMemoryConfig.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this.mIcnMemoryMessage)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.mUpDownMemory)).BeginInit();
         this.SuspendLayout();
         // 
         // grpBoxMemoryConfig
         // 
         resources.ApplyResources(this.grpBoxMemoryConfig, "grpBoxMemoryConfig");
         this.grpBoxMemoryConfig.BackColor = System.Drawing.Color.Transparent;
         this.grpBoxMemoryConfig.Controls.Add(this.mIcnMemoryMessage);
         this.grpBoxMemoryConfig.Controls.Add(this.mLblMemoryMessage);
         this.grpBoxMemoryConfig.Controls.Add(this.mFlowPresets);
         this.grpBoxMemoryConfig.Controls.Add(this.mLblRed);
         this.grpBoxMemoryConfig.Controls.Add(this.mLblHot);
         this.grpBoxMemoryConfig.Controls.Add(this.mUpDownMemory);
         this.grpBoxMemoryConfig.Controls.Add(this.mLblLinuxSpecial);
         this.grpBoxMemoryConfig.Controls.Add(this.mCmbUnits);
         this.grpBoxMemoryConfig.Controls.Add(this.mStaticSize);
         this.grpBoxMemoryConfig.Controls.Add(this.mBarometer);
         this.grpBoxMemoryConfig.Name = "grpBoxMemoryConfig";
         this.grpBoxMemoryConfig.TabStop = false;
         // 
         // mIcnMemoryMessage
         // 
         resources.ApplyResources(this.mIcnMemoryMessage, "mIcnMemoryMessage");
         this.mIcnMemoryMessage.Name = "mIcnMemoryMessage";
         this.mIcnMemoryMessage.TabStop = false;
         // 
         // mLblMemoryMessage
         // 
         resources.ApplyResources(this.mLblMemoryMessage, "mLblMemoryMessage");
         this.mLblMemoryMessage.Name = "mLblMemoryMessage";
         // 
         // mFlowPresets
         // 
         resources.ApplyResources(this.mFlowPresets, "mFlowPresets");
         this.mFlowPresets.Name = "mFlowPresets";
         // 
         // mLblRed
         // 
         resources.ApplyResources(this.mLblRed, "mLblRed");
         this.mLblRed.Name = "mLblRed";
         // 
         // mLblHot
         // 
         resources.ApplyResources(this.mLblHot, "mLblHot");
         this.mLblHot.Name = "mLblHot";
         // 
         // mUpDownMemory
         // 
         resources.ApplyResources(this.mUpDownMemory, "mUpDownMemory");
         this.mUpDownMemory.Maximum = new decimal(new int[] {
            1073741824,
            0,
            0,
            0});
         this.mUpDownMemory.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
         this.mUpDownMemory.Name = "mUpDownMemory";
         this.mUpDownMemory.Value = new decimal(new int[] {
            4,
            0,
            0,
            0});
         this.mUpDownMemory.ValueChanged += new System.EventHandler(this.OnUpDownValueChanged);
         this.mUpDownMemory.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericControlKeyPress);
         this.mUpDownMemory.Validating += new System.ComponentModel.CancelEventHandler(this.OnNumericControlValidating);
         this.mUpDownMemory.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
         // 
         // mLblLinuxSpecial
         // 
         resources.ApplyResources(this.mLblLinuxSpecial, "mLblLinuxSpecial");
         this.mLblLinuxSpecial.Name = "mLblLinuxSpecial";
         // 
         // mCmbUnits
         // 
         this.mCmbUnits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         this.mCmbUnits.Items.AddRange(new object[] {
            resources.GetString("mCmbUnits.Items"),
            resources.GetString("mCmbUnits.Items1"),
            resources.GetString("mCmbUnits.Items2")});
         resources.ApplyResources(this.mCmbUnits, "mCmbUnits");
         this.mCmbUnits.Name = "mCmbUnits";
         this.mCmbUnits.SelectedIndexChanged += new System.EventHandler(this.OnUnitsChanged);
         this.mCmbUnits.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
         // 
         // mStaticSize
         // 
         resources.ApplyResources(this.mStaticSize, "mStaticSize");
         this.mStaticSize.Name = "mStaticSize";
         // 
         // mBarometer
         // 
         resources.ApplyResources(this.mBarometer, "mBarometer");
         this.mBarometer.Cursor = System.Windows.Forms.Cursors.Hand;
         this.mBarometer.GaugeWidth = 8;
         this.mBarometer.GrayMaximum = ((ulong)(4294967296));
         this.mBarometer.GrayMinimum = ((ulong)(1));
         this.mBarometer.Increment = ((ulong)(1));
         this.mBarometer.Logarithmic = true;
         this.mBarometer.Maximum = ((ulong)(1048576));
         this.mBarometer.Minimum = ((ulong)(4));
         this.mBarometer.MinimumSize = new System.Drawing.Size(24, 24);
         this.mBarometer.Name = "mBarometer";
         this.mBarometer.RedMaximum = null;
         this.mBarometer.RedMinimum = null;
         this.mBarometer.UniformTicks = ((ushort)(20));
         this.mBarometer.Value = ((ulong)(4096));
         this.mBarometer.ValueColor = System.Drawing.Color.Cyan;
         this.mBarometer.BadPropertySet += new Barometer.BadPropertySetHandler(this.OnBarometerWhine);
         this.mBarometer.ValueChanging += new Barometer.ValueChangingHandler(this.OnBarometerValueChanging);
         this.mBarometer.ValueChanged += new System.EventHandler(this.OnBarometerValueChanged);
         this.mBarometer.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
         // 
         // MemoryControl
         // 
         resources.ApplyResources(this, "$this");
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.Controls.Add(this.grpBoxMemoryConfig);
         this.Name = "MemoryControl";
         this.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaint);
         this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
         this.grpBoxMemoryConfig.ResumeLayout(false);
         this.grpBoxMemoryConfig.PerformLayout();
         ((System.ComponentModel.ISupportInitialize)(this.mIcnMemoryMessage)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.mUpDownMemory)).EndInit();
         this.ResumeLayout(false);

      }
      #endregion
   }
}

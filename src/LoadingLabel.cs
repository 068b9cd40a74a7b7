using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EvteTo.CustomControls
{
	public class LoadingLabel : System.Windows.Forms.UserControl
	{
		//stores the string that we start with
		string mBaseLabel = string.Empty;

		//used to display a timer to let the user know that we are hard at work
		bool mLoading = false;

		//timer for animating a loading bar...let us know we are not locked up...and how long it is taking
		System.Windows.Forms.Timer mLoadingTimer;
		int mProgress = 0;
		private System.Windows.Forms.Label mLoadingLbl;
		private System.ComponentModel.IContainer components = null;

		ContentAlignment mTextAlignment = ContentAlignment.MiddleCenter;
		[Category("Appearance"),
		Description("Determines the position of the text within the loading label")]
		public ContentAlignment TextAlignment {
			get {
				return mTextAlignment;
			}
			set {
				mTextAlignment = value;
				mLoadingLbl.TextAlign = value;
			}
		}
			
		

		public LoadingLabel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Captures the designer-applied text once, so later text changes to the inner label
			// are overwritten on each tick.
			mBaseLabel = mLoadingLbl.Text;
			mLoadingLbl.Text = mBaseLabel + "...";

		}

		#region Loading Timer

		public bool Loading {
			get {
				return mLoading;
			}
			set {
				mLoading = value;

				if (mLoading) {
					// first check to see if there is a timer
					if (mLoadingTimer == null) {
						mLoadingTimer = new System.Windows.Forms.Timer();
						mLoadingTimer.Interval = 500;
						mLoadingTimer.Tick += new System.EventHandler(OnLoadingTimer);
					}
					// Reuses a single timer across repeated loading cycles; starting an already
					// running timer has no extra effect.
					mLoadingTimer.Start();												
				}
				else {
					StopLoadingTimer();
				}

				//make sure the label is hidden when done
				Visible = value;
			}
		}

		private void StopLoadingTimer() {
			// Reset happens only while the timer runs, so stopping twice leaves the text
			// untouched.
			if (mLoadingTimer != null && mLoadingTimer.Enabled) {
				mProgress = 0;
				mLoadingLbl.Text = mBaseLabel + "...";
				mLoadingTimer.Stop();
			}
		}

		private void OnLoadingTimer(object sender, EventArgs e) {
			string progressDot = string.Empty;

			// Cycles through four frames every 500 ms: one, two, three dots, then blanks, so a
			// full cycle takes 2 seconds. The padding keeps the text width constant.
			switch(mProgress) {
				case 0:
					mProgress = 1;
					progressDot = ".  ";
					break;
				case 1:
					mProgress = 2;
					progressDot = ".. ";
					break;
				case 2:
					mProgress = 3;
					progressDot = "...";
					break;
				default:
					progressDot = "   ";
					mProgress = 0;
					break;
			}
			mLoadingLbl.Text = mBaseLabel + progressDot;
		} 

		#endregion


		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing ) {
				// Stop before disposing so no tick fires against a disposed label.
				StopLoadingTimer();
				if (mLoadingTimer !=null) {
					mLoadingTimer.Dispose();
				}
			}

			if( disposing && (components != null) ) {
				components.Dispose();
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoadingLabel));
			this.mLoadingLbl = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// mLoadingLbl
			// 
			resources.ApplyResources(this.mLoadingLbl, "mLoadingLbl");
			this.mLoadingLbl.Name = "mLoadingLbl";
			// 
			// LoadingLabel
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.mLoadingLbl);
			this.ForeColor = System.Drawing.SystemColors.ControlText;
			this.Name = "LoadingLabel";
			this.ResumeLayout(false);

		}
		#endregion
	}
}

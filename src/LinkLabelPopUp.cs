/*
 * Link label that opens a floating PopUpControl near the mouse when clicked, with an optional
 * control placed inside. The popup is built on the first click with a non-empty LinkArea. At that
 * moment it takes its back color, wrap flag, border style and contents from the four properties.
 * Later changes to those properties do not reach a popup that already exists. Further clicks
 * toggle the same popup between shown and hidden, and the label disposes it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using EvteTo.CustomControls.Win32;

namespace EvteTo.CustomControls
{

    public class LinkLabelPopUp : System.Windows.Forms.LinkLabel
    {
        #region Private Variables

        private PopUpControl mPopUp;

        private Color mPanelBackColor = Color.WhiteSmoke;

        /// <summary>
        /// Added to the popup's Controls only once, when the popup is first created.
        /// </summary>
        private System.Windows.Forms.Control mControlToBePutIntoPopUp;
        private bool mPopUpWrapsToControls;
        private BorderStyle mBorderStyleForPopUp;

        private System.ComponentModel.IContainer components;

        #endregion

        #region Public Properties

        public Color PanelBackColor
        {
            set { mPanelBackColor = value; }
            get { return mPanelBackColor; }
        }

        public System.Windows.Forms.Control ControlToBePutIntoPopUp
        {
            set { mControlToBePutIntoPopUp = value; }
            get { return mControlToBePutIntoPopUp; }
        }

        public bool PopUpWrapsToControls
        {
            set { mPopUpWrapsToControls = value; }
            get { return mPopUpWrapsToControls; }
        }

        public BorderStyle BorderStyleForPopUp
        {
            set { mBorderStyleForPopUp = value; }
            get { return mBorderStyleForPopUp; }
        }

        #endregion

        //
        // Constructor
        //
        public LinkLabelPopUp()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The label is added to the container before initialization, so the container disposes it
        /// together with its other components.
        /// </summary>
        public LinkLabelPopUp(System.ComponentModel.IContainer container)
        {
            //
            // Required for Windows.Forms Class Composition Designer support
            //
            container.Add(this);

            InitializeComponent();
        }

        //
        // Method to Override
        //
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);

            // An empty LinkArea means there is no link to act on, so the click does nothing beyond
            // the base handling.
            if(this.LinkArea.Length == 0)
                return;

            if(mPopUp == null)
            {
                // Service popup
                mPopUp = new PopUpControl();

                mPopUp.AutoScroll = true;
                mPopUp.BackColor = this.mPanelBackColor;
                mPopUp.WrapToControl = this.mPopUpWrapsToControls;
                mPopUp.BorderStyle = this.BorderStyleForPopUp;

                // put a control in too
                if(this.mControlToBePutIntoPopUp != null)
                    mPopUp.Controls.Add(this.mControlToBePutIntoPopUp);
                
                // Cursor.Position is in screen coordinates; the first opening sits 10 pixels below
                // the pointer, for example at (400, 310) for a click at (400, 300).
                mPopUp.Location = new Point(
                    Cursor.Position.X,
                    Cursor.Position.Y + 10);

                mPopUp.ShowFloating();
            }
            else
            {
                // the second time the link label is clicked, it should disapper
                if(!mPopUp.Visible)
                {
                    // When reopened, the popup is placed exactly at the pointer, without the
                    // 10-pixel offset used on first creation.
                    mPopUp.Location =
                        Cursor.Position;

                    mPopUp.ShowFloating();
                }
                else
                {
                    // The popup is hidden rather than disposed, so the same instance and its
                    // contained control are reused on the next click.
                    mPopUp.Visible = false;
                }
            }
        }
      
        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                    components.Dispose();
                // The popup is created and owned by this label, so it is disposed with it.
                if(mPopUp != null)
                    mPopUp.Dispose();
            }
            base.Dispose( disposing );
        }
    }
}

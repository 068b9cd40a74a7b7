using System;
using System.Drawing;
using System.Windows.Forms;

namespace EvteTo.CustomControls
{
    /// <summary>
    /// A menu item that carries an integer Id (for example the index of the column it stands for)
    /// and raises ItemSelected when MenuStripEx reports it as the selected item.
    /// </summary>
    public class ToolStripMenuItemEx : ToolStripMenuItem
    {
        private int mId;

        public event EventHandler ItemSelected;

        public ToolStripMenuItemEx()
        {
        }

        public ToolStripMenuItemEx(string text)
            : base(text)
        {
        }

        public ToolStripMenuItemEx(string text, Image image, EventHandler onClick)
            : base(text, image, onClick)
        {
        }

        public ToolStripMenuItemEx(string text, Image image, EventHandler onClick, int id)
            : base(text, image, onClick)
        {
            mId = id;
        }

        public int Id
        {
            get { return mId; }
            set { mId = value; }
        }

        /// <summary>
        /// Raises ItemSelected, as a menu item's Select event is raised when the user moves onto it.
        /// </summary>
        public void PerformSelect()
        {
            if (ItemSelected != null)
                ItemSelected(this, EventArgs.Empty);
        }
    }
}

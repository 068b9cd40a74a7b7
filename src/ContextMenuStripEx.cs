using System;
using System.Windows.Forms;

namespace EvteTo.CustomControls
{
    /// <summary>
    /// A context menu strip that records itself as the open context menu, so that MenuStripEx can
    /// look up "ContextMenu|..." paths in it.
    /// </summary>
    public class ContextMenuStripEx : ContextMenuStrip
    {
        private static ContextMenuStrip sCurrentContextMenu;

        public ContextMenuStripEx()
        {
        }

        /// <summary>
        /// The context menu open now, or null when none is open.
        /// </summary>
        public static ContextMenuStrip CurrentContextMenu
        {
            get { return sCurrentContextMenu; }
        }

        protected override void OnOpened(EventArgs e)
        {
            sCurrentContextMenu = this;
            base.OnOpened(e);
        }

        protected override void OnClosed(ToolStripDropDownClosedEventArgs e)
        {
            if (sCurrentContextMenu == this)
                sCurrentContextMenu = null;
            base.OnClosed(e);
        }
    }
}

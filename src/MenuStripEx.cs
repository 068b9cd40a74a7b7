/*
 * Extends the menu strip with a flat color table, a selection-change event raised from rendering,
 * and lookups of menu items by a '|'-separated text path. The renderer's background callback
 * compares each selected item with the last one reported; on a change it notifies subscribers and
 * then the item itself if it is a ToolStripMenuItemEx. Path lookups split the path, pick either
 * this strip's items or the current context menu's items, and walk down drop-downs, applying a
 * callback to each matched item.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace EvteTo.CustomControls
{
    public class MenuStripEx : MenuStrip
    {
        /// <summary>
        /// Test applied to every item matched along a path; a false result stops the walk at that
        /// item.
        /// </summary>
        delegate bool TraverserCallback(ToolStripItem mi);

        public delegate void SelectedItemChangedEventHandler(object sender, ToolStripItem item);

        public event SelectedItemChangedEventHandler SelectedItemChanged;

        /// <summary>
        /// Last item reported as selected, compared with each selected item being painted so that
        /// repainting the same item raises nothing.
        /// </summary>
        private ToolStripItem _previousSelectedItem;

        public MenuStripEx()
        {
            Renderer = new ToolStripProfessionalRenderer(new CustomProfessionalColors());
            // The handler is attached to this renderer instance, so selection tracking depends on
            // Renderer not being replaced afterwards.
            Renderer.RenderMenuItemBackground += Renderer_RenderMenuItemBackground;
        }

        void Renderer_RenderMenuItemBackground(object sender, ToolStripItemRenderEventArgs e)
        {
            // Selection is detected while backgrounds are painted: only a selected item that
            // differs from the last reported one raises the event.
            if (e.Item.Selected && e.Item != _previousSelectedItem)
            {
                _previousSelectedItem = e.Item;
                OnSelectedItemChanged(e.Item);
            }
        }

        protected virtual void OnSelectedItemChanged(ToolStripItem item)
        {
            if (SelectedItemChanged != null)
            {
                SelectedItemChanged(this, item);
            }

            // Subscribers are notified first; only ToolStripMenuItemEx items also get
            // PerformSelect.
            if (item is ToolStripMenuItemEx)
                (item as ToolStripMenuItemEx).PerformSelect();
        }

        protected override void WndProc(ref Message m)
        {
            // The base handling runs first; for message 0x21 its result is then overwritten with
            // 1.
            base.WndProc(ref m);
            if (m.Msg == 0x21)
                m.Result = new IntPtr(0x1);
        }

        /// <summary>
        /// Accepts every matched item, so MenuItemExists is true when each path segment finds a
        /// match.
        /// </summary>
        bool MenuItemExistsCallback(ToolStripItem mi)
        {
            return true;
        }

        /// <summary>
        /// Each item along the path must be enabled, not only the last: for "File|Save", a disabled
        /// File gives false even if Save is enabled.
        /// </summary>
        bool MenuItemEnabledCallback(ToolStripItem mi)
        {
            return mi.Enabled;
        }

        public bool MenuItemExists(string path)
        {
            return DoMenuItemTraverser(path, MenuItemExistsCallback);
        }

        public bool IsMenuItemEnabled(string path)
        {
            return DoMenuItemTraverser(path, MenuItemEnabledCallback);
        }

        private bool DoMenuItemTraverser(string path, TraverserCallback callback)
        {
            if (path == null)
                return false;
            // Outer separators are dropped, so "|File|Recent|" becomes "File|Recent" and splits
            // into "File" and "Recent"; an empty path yields one empty token.
            path = path.Trim(new char[] { '|' });

            string[] toks = path.Split(new char[] { '|' });
            ToolStripItemCollection currentItems = null;

            // A first token of "ContextMenu" redirects the lookup to the current context menu and
            // is removed; "ContextMenu" alone names no item and returns false.
            if (toks[0] == "ContextMenu")
            {
                if (toks.Length == 1)
                    return false;

                string[] newToks = new string[toks.Length - 1];
                Array.Copy(toks, 1, newToks, 0, newToks.Length);

                toks = newToks;
                // With no current context menu the collection stays null and the traversal returns
                // false.
                if (ContextMenuStripEx.CurrentContextMenu != null)
                    currentItems = ContextMenuStripEx.CurrentContextMenu.Items;
            }
            else
            {
                currentItems = Items;
            }
            return MenuItemTraverser(currentItems, toks, callback);
        }

        bool MenuItemTraverser(ToolStripItemCollection items, string[] path, TraverserCallback callback)
        {
            if (items == null)
                return false;

            if (path == null || path.Length == 0)
                return false;

            for (int i = 0; i < items.Count; ++i)
            {
                // Ampersands are removed before an exact, case-sensitive comparison, so "&Open"
                // matches "Open"; only the first item with matching text is followed.
                if (items[i].Text.Replace("&", "") == path[0])
                {
                    if (path.Length == 1)
                    {
                        return callback(items[i]);
                    }

                    if (callback(items[i]))
                    {
                        string[] newPath = new string[path.Length - 1];
                        Array.Copy(path, 1, newPath, 0, newPath.Length);
                        // Items that are not ToolStripMenuItem become null here and the overload
                        // below returns false, so a path cannot continue past them.
                        return MenuItemTraverser(items[i] as ToolStripMenuItem, newPath, callback);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Steps into a menu item's drop-down; a null item or missing drop-down ends the walk with
        /// false.
        /// </summary>
        bool MenuItemTraverser(ToolStripMenuItem currentItem, string[] path, TraverserCallback callback)
        {
            ToolStripDropDown subItems = currentItem != null ? currentItem.DropDown : null;
            if (subItems == null)
                return false;
            return MenuItemTraverser(subItems.Items, path, callback);
        }
    }

    /// <summary>
    ///  Test class to show what we can do if we subclass RenderProfessionalColors.
    /// </summary>
    class CustomProfessionalColors : ProfessionalColorTable
    {
        /// <summary>
        /// Returning the begin color as the end color makes the strip's gradient one flat color.
        /// </summary>
        public override Color MenuStripGradientEnd
        {
            get { return MenuStripGradientBegin; }
        }
    }
}

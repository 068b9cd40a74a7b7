/*
 * Subclasses the native header window of a ListViewEx through NativeWindow, paints it, and relays
 * header gestures back to the owning list view. WndProc handles several jobs: it forces the header
 * height and moves it below a visible filter control, paints the empty area right of the columns,
 * follows button-down, move and button-up to detect column resizing and to save the layout, turns
 * divider double-clicks into column stretching, and shows a show/hide column menu. BeginDrag and
 * BeginTrack are set from outside, and WM_MOUSEMOVE consumes them. Most other public members read
 * or write one entry of the list view's m_columns after a bounds check, returning a fixed default
 * otherwise. DoDraw paints one header item from custom-draw data: background, separator, sort
 * arrow, image and text.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using EvteTo.CustomControls.Win32;
using EvteTo.CustomControls.Util;
using EvteTo.CustomControls.Localization;

namespace EvteTo.CustomControls
{
    public class HeaderControl : NativeWindow
    {
        /// <summary>
        /// Width in pixels of the sort arrow. DoDraw reserves this plus 8 pixels beside the text
        /// for it, and DrawArrow uses half of it as the arrow's half-width.
        /// </summary>
        private int m_arrowWidth = 10;
        /// <summary>
        /// Set through BeginDrag. While it is true DoDraw paints nothing, and the next WM_MOUSEMOVE
        /// clears it.
        /// </summary>
        private bool m_beginDrag = false;
        /// <summary>
        /// Set through BeginTrack. WM_MOUSEMOVE turns it into m_tracking only once the cursor has
        /// left the position recorded at button-down.
        /// </summary>
        private bool m_beginTrack = false;
        /// <summary>
        /// True from the first real mouse move of a resize until button-up. While it is true, each
        /// move and the final button-up call HeaderLayoutChanged(-1).
        /// </summary>
        private bool m_tracking = false;
        /// <summary>
        /// Screen position of the cursor at the last unblocked WM_LBUTTONDOWN. It is reset to
        /// Point.Empty when tracking begins.
        /// </summary>
        private Point m_prevMousePosition = Point.Empty;
        /// <summary>
        /// Fallback font, created lazily by GetItemFont only when no list view is attached, and
        /// disposed in OnHandleDestroyed.
        /// </summary>
        private Font m_itemFont = null;
        /// <summary>
        /// Owning list view. It supplies column data, flags and save callbacks to nearly every
        /// member.
        /// </summary>
        private ListViewEx m_listView = null;

        /// <summary>
        /// Keeps the owning list view and hooks its HandleDestroyed event, so that font cleanup,
        /// the optional layout save and the handle release all run when the list view's window goes
        /// away.
        /// </summary>
        public HeaderControl(ListViewEx listView)
        {
            m_listView = listView;
            m_listView.HandleDestroyed += OnHandleDestroyed;
        }

        /// <summary>
        /// Runs when the list view's handle is destroyed. It disposes the fallback font, saves the
        /// header layout if the list view asks for that, and then detaches from the header window.
        /// </summary>
        protected void OnHandleDestroyed(object sender, EventArgs e)
        {
            // Dispose it in the same thread.
            if (m_itemFont != null)
            {
                m_itemFont.Dispose();
                m_itemFont = null;
            }

            // Must put it before ReleaseHandle()
            if (m_listView.SavePropWhenDestroyed)
            {
                // ReleaseHandle sets this object's Handle to zero. After that, members such as
                // GetOrderArray or GetItemRect could no longer reach the header window, which is
                // why the save must happen first.
                m_listView.SaveHeaderProp();
            }

            ReleaseHandle();
        }

        /// <summary>
        /// Intercepts header window messages. Cases ending in return never reach the native header
        /// procedure; cases ending in break, and all other messages, are passed to base.WndProc at
        /// the end.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                // Paints only the area right of the last column and returns without calling base,
                // so the default erase never runs and the columns themselves are left to custom
                // draw.
                case WinUserCall.WM_ERASEBKGND:
                    {
                        DoDrawBackground();
                        return;
                    }
                // For set header height.
                case WinUserCall.WM_WINDOWPOSCHANGING:
                    {
                        // Copies the pending WINDOWPOS out of lParam so that height, position and
                        // flags can be changed before the window manager applies them.
                        WINDOWPOS winPos = (WINDOWPOS)m.GetLParam(typeof(WINDOWPOS));
                        // Every size change is replaced by the list view's HeaderControlHeight,
                        // whatever height the caller asked for.
                        winPos.cy = m_listView.HeaderControlHeight;

                        // To fix the height.
                        if (winPos.cy == 0)
                        {
                            uint bit = 0xFFFFFFBF;
                            winPos.flags = winPos.flags & bit;
                            bit = 128;
                            winPos.flags = winPos.flags | bit;
                        }
                        else
                        {
                            uint bit = 64;
                            winPos.flags = winPos.flags | bit;
                            bit = 0xFFFFFF7F;
                            winPos.flags = winPos.flags & bit;
                        }

                        if (winPos.cy != 0)
                        {
                            // When a filter control is visible, the header moves down by the
                            // filter's height and shrinks by the same amount. Example: a height of
                            // 40 with a 20-pixel filter gives y = 20 and cy = 20.
                            if (m_listView.FilterControl != null && !m_listView.FilterControlHidden)
                            {
                                winPos.y = m_listView.FilterControl.Height;
                                winPos.cy = winPos.cy - m_listView.FilterControl.Height;
                            }
                        }

                        // Writes the changed structure back into lParam, so the native handler and
                        // the window manager see the new values.
                        Marshal.StructureToPtr(winPos, m.LParam, true);

                        break;
                    }
                // For drag header.
                case WinUserCall.WM_LBUTTONDOWN:
                    {
                        // While the list view is loading, the click is swallowed without calling
                        // base, so no native drag or resize can start.
                        if (m_listView.Loading)
                        {
                            return;
                        }

                        // Remembered so that WM_MOUSEMOVE can tell a real drag from a click that
                        // produced no movement.
                        m_prevMousePosition = Control.MousePosition;
                        break;
                    }
                case WinUserCall.WM_LBUTTONUP:
                    {
                        // Lets the native header finish its drag or resize first, so that the
                        // saved layout reflects the completed gesture.
                        base.WndProc(ref m);
                        if (m_listView.SavePropWhenModified)
                        {
                            // EndDrag and EndTrack are cleared before saving so that a gesture
                            // saves the layout only once. Both are cleared even if only one was
                            // set.
                            if (m_listView.EndDrag || m_listView.EndTrack)
                            {
                                m_listView.EndDrag = false;
                                m_listView.EndTrack = false;
                                m_listView.SaveHeaderProp();
                            }
                        }

                        if (m_tracking)
                        {
                            // Reports the final state of the resize, then leaves tracking mode.
                            m_listView.HeaderLayoutChanged(-1);
                            m_tracking = false;
                        }

                        return;
                    }
                case WinUserCall.WM_MOUSEMOVE:
                    {
                        // Any mouse move ends the suppression of item painting that BeginDrag
                        // started.
                        if (m_beginDrag)
                        {
                            m_beginDrag = false;
                        }

                        // The x or y offset may be 1.
                        if (m_beginTrack && m_prevMousePosition.Equals(Control.MousePosition) != true)
                        {
                            // Tracking starts only once the cursor has moved from the button-down
                            // position. Clearing m_beginTrack and the saved point makes this run
                            // once per gesture.
                            m_beginTrack = false;
                            m_prevMousePosition = Point.Empty;
                            m_listView.Tracking();
                            m_tracking = true;
                        }

                        if (m_tracking)
                        {
                            // Reports the layout change on every move while a resize is in
                            // progress, and also on the move that starts it.
                            m_listView.HeaderLayoutChanged(-1);
                        }

                        break;
                    }
                // For StretchColumn.
                case WinUserCall.WM_LBUTTONDBLCLK:
                    {
                        // CursorOnDivider returns the column index only when the cursor is exactly
                        // on a divider. Double-clicks elsewhere do nothing.
                        int divider = CursorOnDivider();
                        if (divider != -1)
                        {
                            // The message always returns without calling base, so the native
                            // header never handles a double-click, whether or not it lands on a
                            // divider.
                            m_listView.StretchColumnEx(divider, m_listView.SavePropWhenModified);
                        }

                        return;
                    }
                case WinUserCall.WM_CONTEXTMENU:
                    {
                        // Replaces the native context menu handling. DoContextMenu itself decides
                        // whether any menu appears.
                        DoContextMenu();
                        return;
                    }
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// Adds to a caller's menu a "view columns" entry, whose drop-down is the same show/hide
        /// list as the header menu, and an export entry. It adds nothing when there is no list view
        /// or column list.
        /// </summary>
        public void AddColumnContextMenu(ContextMenuStrip cms)
        {
            if (m_listView != null && m_listView.m_columns != null)
            {
                // ViewColumns.
                ToolStripMenuItemEx viewColumnsItem = new ToolStripMenuItemEx(Resource.GetString("EvteTo.CustomControls.ListViewEx.ViewColumn"));
                cms.Items.Add(viewColumnsItem);

                ContextMenuStrip columnsMenu = CreateColumnsContextMenu();
                viewColumnsItem.DropDown = columnsMenu;

                // ExportList.
                ToolStripMenuItemEx exportListItem = new ToolStripMenuItemEx(Resource.GetString("EvteTo.CustomControls.ListViewEx.ExportList"), null, MenuExportListOnClick);
                // Exporting is offered but disabled when the list has no rows.
                if (m_listView.Items.Count == 0)
                {
                    exportListItem.Enabled = false;
                }
                cms.Items.Add(exportListItem);
            }
        }

        /// <summary>
        /// Shows the show/hide column menu at the cursor, converted to list view client
        /// coordinates. Nothing is shown while loading, when the list view disallows the menu, or
        /// when there is no column list.
        /// </summary>
        public void DoContextMenu()
        {
            if (m_listView != null && m_listView.Loading == false && m_listView.CanShowHeaderContextMenu && m_listView.m_columns != null)
            {
                ContextMenuStrip cms = CreateColumnsContextMenu();
                cms.Show(m_listView, m_listView.PointToClient(Cursor.Position));
            }
        }

        /// <summary>
        /// Builds one checkable item per column whose CanShowHide is true, in on-screen order, not
        /// creation order. Each item carries its column index as its Id, and HeaderMenuOnClick
        /// reads it back.
        /// </summary>
        private ContextMenuStrip CreateColumnsContextMenu()
        {
            ContextMenuStrip cms = new ContextMenuStripEx();
            cms.ShowCheckMargin = true;
            cms.ShowImageMargin = false;
            EventHandler handler = HeaderMenuOnClick;

            // GetOrderArray fills this with column indexes in display order. Example: after the
            // user moves column 2 to the front, orderArray might be {2, 0, 1}.
            int[] orderArray = new int[m_listView.m_columns.Count];
            GetOrderArray(orderArray);
            for (int j = 0; j < m_listView.m_columns.Count; j++)
            {
                int i = orderArray[j];
                if (m_listView.m_columns[i].CanShowHide)
                {
                    string text = Util.StringA.DoubleAmpersand(m_listView.m_columns[i].Text);
                    Image img = null;
                    // A column with no header text is listed under a localized "Image" label, and
                    // its header image is shown in the menu.
                    if (text.Length == 0)
                    {
                        text = Resource.GetString("EvteTo.CustomControls.ListViewEx.Image");
                        img = m_listView.m_columns[i].HeaderImage;
                    }

                    ToolStripMenuItemEx menuItem = new ToolStripMenuItemEx(text, null, handler, i);
                    if (img != null)
                    {
                        // Have image in header.
                        cms.ShowImageMargin = true;
                        menuItem.Image = img;
                        menuItem.ImageAlign = ContentAlignment.MiddleCenter;
                    }

                    // if not then item is always unchecked.
                    if (!m_listView.m_columns[i].Hidden)
                    {
                        menuItem.Checked = true;
                    }

                    cms.Items.Add(menuItem);
                }
            }

            return cms;
        }

        /// <summary>
        /// Toggles the column stored in the clicked item's Id. Showing it restores its width from
        /// WidthEx; hiding it sets its width to 0. Either way the layout is saved if requested, the
        /// header is repainted and HeaderLayoutChanged receives the column index.
        /// </summary>
        public void HeaderMenuOnClick(System.Object sender, System.EventArgs e)
        {
            ToolStripMenuItemEx menuItem = (ToolStripMenuItemEx)sender;
            int idx = menuItem.Id;
            if (m_listView.m_columns[idx].Hidden)
            {
                menuItem.Checked = true;
                m_listView.m_columns[idx].Hidden = false;
                // WidthEx holds the width the column had before it was hidden. The WidthEx(int)
                // method keeps it up to date.
                m_listView.m_columns[idx].Width = m_listView.m_columns[idx].WidthEx;
                if (m_listView.SavePropWhenModified)
                {
                    m_listView.SaveHeaderProp();
                }
                // The final argument 1 asks for the background to be erased as well, which runs
                // the WM_ERASEBKGND painting above.
                WinUserCall.InvalidateRect(Handle, IntPtr.Zero, 1);

                if (m_listView.m_columns[idx].ColumnStyle == ColumnStyle.Control)
                {
                    // Needed when exit edit mode.
                    m_listView.Invalidate();
                    m_listView.Update();
                }

                m_listView.HeaderLayoutChanged(idx);
            }
            else
            {
                // The last visible column cannot be hidden. Example: with three columns of which
                // two are hidden, the count is 1, so clicking the remaining column changes nothing
                // and its item stays checked.
                if (VisibleColumnsCount() > 1)
                {
                    menuItem.Checked = false;
                    m_listView.m_columns[idx].Hidden = true;
                    m_listView.m_columns[idx].Width = 0;
                    if (m_listView.SavePropWhenModified)
                    {
                        m_listView.SaveHeaderProp();
                    }
                    WinUserCall.InvalidateRect(Handle, IntPtr.Zero, 1);

                    if (m_listView.m_columns[idx].ColumnStyle == ColumnStyle.Control)
                    {
                        // Needed when exit edit mode.
                        m_listView.Invalidate();
                        m_listView.Update();
                    }

                    m_listView.HeaderLayoutChanged(idx);
                }
            }
        }

        // Indicates the number of not-hidden columns.
        public int VisibleColumnsCount()
        {
            // Counts columns whose Hidden is false. HeaderMenuOnClick uses this to keep at least
            // one column visible.
            int ret = 0;
            for (int i = 0; i < m_listView.m_columns.Count; i++)
            {
                if (!m_listView.m_columns[i].Hidden)
                {
                    ret = ret + 1;
                }
            }

            return ret;
        }

        /// <summary>
        /// Handler for the export item built in AddColumnContextMenu. It hands the work to the list
        /// view.
        /// </summary>
        public void MenuExportListOnClick(object sender, EventArgs e)
        {
            m_listView.OnExportList();
        }

        // Get/Set methods.
        public bool BeginDrag
        {
            // Set from outside when a column drag starts. DoDraw skips painting until the next
            // mouse move clears it.
            set { m_beginDrag = value; }
            get { return m_beginDrag; }
        }

        public bool BeginTrack
        {
            // Set from outside when a resize starts. WM_MOUSEMOVE confirms it once the cursor
            // moves.
            set { m_beginTrack = value; }
            get { return m_beginTrack; }
        }
        public bool Tracking
        {
            // True between the first real mouse move of a resize and button-up.
            get { return m_tracking; }
        }

        /// <summary>
        /// Reads the header's current client height, or asks the window to take a new height while
        /// keeping its width, position and Z order.
        /// </summary>
        public int HeaderControlHeight
        {
            set
            {
                Rectangle rc = GetClientRect();
                uint flags = WinUserCall.SWP_NOMOVE | 0x0004; // SWP_NOZORDER
                if (value == 0)
                {
                    // A height of 0 also hides the window, which matches the flags set in the
                    // WM_WINDOWPOSCHANGING case.
                    flags = flags | 0x0080; // SWP_HIDEWINDOW
                }
                // The resulting WM_WINDOWPOSCHANGING replaces this height with the list view's
                // HeaderControlHeight, so a value only holds if it matches that.
                WinUserCall.SetWindowPos(Handle, IntPtr.Zero, 0, 0, rc.Width, value, flags);
                WinUserCall.InvalidateRect(Handle, IntPtr.Zero, 1);
            }
            get
            {
                return GetClientRect().Height;
            }
        }

        /// <summary>
        /// Sets a column's width in the column list. Out-of-range indexes are ignored.
        /// </summary>
        public void Width(int index, int width)
        {
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >=0 && index < count)
                {
                    m_listView.m_columns[index].Width = width;
                }
            }
        }

        /// <summary>
        /// Returns the stored width, or -1 when the index is out of range or there is no column
        /// list.
        /// </summary>
        public int Width(int index)
        {
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    return m_listView.m_columns[index].Width;
                }
            }

            return -1;
        }

        /// <summary>
        /// Copies the current width into WidthEx, the width HeaderMenuOnClick restores when the
        /// column is shown again.
        /// </summary>
        public void WidthEx(int index)
        {
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    m_listView.m_columns[index].WidthEx = m_listView.m_columns[index].Width;
                }
            }
        }

        /// <summary>
        /// Returns the saved restore width, or 0 when the index is out of range.
        /// </summary>
        public int GetWidthEx(int index)
        {
            int ret = 0;
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    ret = m_listView.m_columns[index].WidthEx;
                }
            }

            return ret;
        }

        /// <summary>
        /// The Can* queries below return true for an unknown index, so out-of-range columns are
        /// treated as permitted.
        /// </summary>
        public bool CanResize(int index)
        {
            bool ret = true;
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    ret = m_listView.m_columns[index].CanResize;
                }
            }

            return ret;
        }

        public bool CanDrag(int index)
        {
            bool ret = true;
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    ret = m_listView.m_columns[index].CanDrag;
                }
            }

            return ret;
        }

        public bool CanSort(int index)
        {
            bool ret = true;
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    ret = m_listView.m_columns[index].CanSort;
                }
            }

            return ret;
        }

        public bool CanEdit(int index)
        {
            bool ret = true;
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    ret = m_listView.m_columns[index].CanEdit;
                }
            }

            return ret;
        }

        /// <summary>
        /// Also returns true when the index is out of range.
        /// </summary>
        public bool AllowDuplicateText(int index)
        {
            bool ret = true;
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    ret = m_listView.m_columns[index].AllowDuplicateText;
                }
            }

            return ret;
        }

        /// <summary>
        /// Stores the sort direction. DoDraw reads it back through GetSortOrder to decide whether
        /// to draw an arrow.
        /// </summary>
        public void SetSortOrder(int index, SortOrder sortOrder)
        {
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    m_listView.m_columns[index].SortOrder = sortOrder;
                }
            }
        }

        /// <summary>
        /// Returns SortOrder.None when out of range, so no arrow is drawn for an unknown column.
        /// </summary>
        public SortOrder GetSortOrder(int index)
        {
            SortOrder ret = SortOrder.None;
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    ret = m_listView.m_columns[index].SortOrder;
                }
            }

            return ret;
        }

        /// <summary>
        /// Defaults to ColumnStyle.None. DoDraw compares it with Checkbox to suppress the arrow and
        /// to offset the image.
        /// </summary>
        public ColumnStyle GetColumnStyle(int index)
        {
            ColumnStyle ret = ColumnStyle.None;
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    ret = m_listView.m_columns[index].ColumnStyle;
                }
            }

            return ret;
        }

        /// <summary>
        /// Defaults to HeaderDrawStyle.ListViewEx for an unknown index.
        /// </summary>
        public HeaderDrawStyle GetColumnDrawStyle(int index)
        {
            HeaderDrawStyle ret = HeaderDrawStyle.ListViewEx;
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    ret = m_listView.m_columns[index].ColumnDrawStyle;
                }
            }

            return ret;
        }

        /// <summary>
        /// Sets only the flag. Unlike HeaderMenuOnClick, it neither changes the width nor repaints.
        /// </summary>
        public void Hidden(int index, bool hidden)
        {
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    m_listView.m_columns[index].Hidden = hidden;
                }
            }
        }

        /// <summary>
        /// An out-of-range index counts as visible (false).
        /// </summary>
        public bool Hidden(int index)
        {
            bool ret = false;
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    ret = m_listView.m_columns[index].Hidden;
                }
            }

            return ret;
        }

        /// <summary>
        /// Defaults to false when the index is out of range. The same default applies to the
        /// boolean queries that follow, except where noted.
        /// </summary>
        public bool GetSelected(int index)
        {
            bool ret = false;
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    ret = m_listView.m_columns[index].Selected;
                }
            }

            return ret;
        }

        public void SetSelected(int index, bool selected)
        {
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    m_listView.m_columns[index].Selected = selected;
                }
            }
        }

        /// <summary>
        /// Defaults to TextBoxType.TextBox for an unknown index.
        /// </summary>
        public TextBoxType GetTextBoxType(int index)
        {
            TextBoxType ret = TextBoxType.TextBox;
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    ret = m_listView.m_columns[index].TextBoxType;
                }
            }

            return ret;
        }

        public bool ValidateValue(int index)
        {
            bool ret = false;
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    ret = m_listView.m_columns[index].ValidateValue;
                }
            }

            return ret;
        }

        public bool Disabled(int index)
        {
            bool ret = false;
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    ret = m_listView.m_columns[index].Disabled;
                }
            }

            return ret;
        }

        public bool HasMultiLineText(int index)
        {
            bool ret = false;
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    ret = m_listView.m_columns[index].HasMultiLineText;
                }
            }

            return ret;
        }

        public bool HasRadioButton(int index)
        {
            bool ret = false;
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    ret = m_listView.m_columns[index].HasRadioButton;
                }
            }

            return ret;
        }

        public bool CanEditMultiSelect(int index)
        {
            bool ret = false;
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    ret = m_listView.m_columns[index].CanEditMultiSelect;
                }
            }

            return ret;
        }

        public bool IntegralHeight(int index)
        {
            bool ret = false;
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    ret = m_listView.m_columns[index].IntegralHeight;
                }
            }

            return ret;
        }

        // For Custom Draw.
        public bool TextWrap(int index)
        {
            bool ret = false;
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    ret = m_listView.m_columns[index].TextWrap;
                }
            }

            return ret;
        }

        /// <summary>
        /// Defaults to true, so an unknown column is treated as hideable.
        /// </summary>
        public bool CanShowHide(int index)
        {
            bool ret = true;
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    ret = m_listView.m_columns[index].CanShowHide;
                }
            }

            return ret;
        }

        /// <summary>
        /// Converts the Win32 RECT (left, top, right, bottom) into a Rectangle with width and
        /// height. The client origin is normally 0,0.
        /// </summary>
        public Rectangle GetClientRect()
        {
            RECT rc = new RECT();
            WinUserCall.GetClientRect(Handle, ref rc);
            return new Rectangle(rc.left, rc.top, rc.right - rc.left, rc.bottom - rc.top);
        }

        /// <summary>
        /// HDM_GETITEMRECT takes a column index, not a display position, and returns the item's
        /// bounds in header client coordinates.
        /// </summary>
        public Rectangle GetItemRect(int index)
        {
            RECT rc = new RECT();
            WinUserCall.SendMessage(Handle, WinUserCall.HDM_GETITEMRECT, index, ref rc);
            return new Rectangle(rc.left, rc.top, rc.right - rc.left, rc.bottom - rc.top);
        }

        /// <summary>
        /// Same query as GetItemRect, but keeps the raw RECT for callers that pass it back to
        /// Win32.
        /// </summary>
        public RECT GetItemRECT(int index)
        {
            RECT rc = new RECT();
            WinUserCall.SendMessage(Handle, WinUserCall.HDM_GETITEMRECT, index, ref rc);
            return rc;
        }

        /// <summary>
        /// Scans from the highest column index down and returns the bounds of the first column that
        /// is not hidden. This is the last one by index, not necessarily the rightmost on screen.
        /// Returns Rectangle.Empty if all columns are hidden.
        /// </summary>
        public Rectangle GetLastItemRect()
        {
            for (int index = m_listView.Columns.Count - 1; index >= 0; index--)
            {
                if (!m_listView.m_columns[index].Hidden)
                {
                    return GetItemRect(index);
                }
            }

            return Rectangle.Empty;
        }

        /// <summary>
        /// Hit-tests the current cursor position against the header. Returns the column whose
        /// divider is under the cursor, or -1.
        /// </summary>
        public int CursorOnDivider()
        {
            POINT pt = new POINT();
            HD_HITTESTINFO hitTestInfo = new HD_HITTESTINFO();

            pt.x = Control.MousePosition.X;
            pt.y = Control.MousePosition.Y;
            // Control.MousePosition is in screen coordinates, but HDM_HITTEST expects header
            // client coordinates.
            WinUserCall.ScreenToClient(Handle, ref pt);

            hitTestInfo.pt.x = pt.x;
            hitTestInfo.pt.y = pt.y;
            hitTestInfo.flags = HeaderControlHitTestFlags.HHT_NOWHERE;
            hitTestInfo.iItem = -1;

            WinUserCall.SendMessage(Handle, HeaderControlMessages.HDM_HITTEST, 0, ref hitTestInfo);

            // Only an exact HHT_ONDIVIDER result counts. Any other flag value, including
            // combinations, gives -1.
            if (hitTestInfo.flags == HeaderControlHitTestFlags.HHT_ONDIVIDER)
            {
                return hitTestInfo.iItem;
            }

            return -1;
        }

        /// <summary>
        /// Maps a display position to a column index. Example: with display order {2, 0, 1},
        /// OrderToIndex(0) returns 2.
        /// </summary>
        public int OrderToIndex(int order)
        {
            return WinUserCall.SendMessage(Handle, HeaderControlMessages.HDM_ORDERTOINDEX, order, 0);
        }

        /// <summary>
        /// The array length is passed as the item count, so the caller must size the array with one
        /// slot per column.
        /// </summary>
        public void SetOrderArray(int[] orderArray)
        {
            WinUserCall.SendMessage(Handle, HeaderControlMessages.HDM_SETORDERARRAY, orderArray.GetLength(0), orderArray);
        }

        public void GetOrderArray(int[] orderArray)
        {
            // Fills the caller's array with column indexes in display order. Its length should
            // equal the number of columns.
            WinUserCall.SendMessage(Handle, HeaderControlMessages.HDM_GETORDERARRAY, orderArray.GetLength(0), orderArray);
        }

        /// <summary>
        /// Reverse of OrderToIndex: tries each position in turn, sending one message each time.
        /// Returns -1 if no position maps to the index.
        /// </summary>
        public int IndexToOrder(int index)
        {
            for (int order = 0; order < m_listView.Columns.Count; order++)
            {
                if (index == OrderToIndex(order))
                {
                    return order;
                }
            }

            return -1;
        }

        // index is the original index.
        protected void GetItemText(int index, ref string text)
        {
            // Outside design mode, text is only set for an in-range index. Otherwise the caller's
            // initial value is kept; DoDraw starts from string.Empty and then draws nothing.
            if (m_listView != null)
            {
                if (m_listView.InDesignMode)
                {
                    if (m_listView.m_columns != null)
                    {
                        text = m_listView.m_columns[index].Text;
                    }
                    else
                    {
                        // In design mode the column list may not exist yet, so the standard
                        // Columns collection supplies the text.
                        text = m_listView.Columns[index].Text;
                    }
                }
                else
                {
                    int count = m_listView.m_columns.Count;
                    if (index >= 0 && index < count)
                    {
                        text = m_listView.m_columns[index].Text;
                    }
                }
            }
        }

        /// <summary>
        /// Like GetItemText, but reads TextEx, the second caption that DoDraw draws vertically in
        /// matrix view. There is no fallback when m_columns is null.
        /// </summary>
        protected void GetItemTextEx(int index, ref string text)
        {
            if (m_listView != null)
            {
                if (m_listView.InDesignMode)
                {
                    if (m_listView.m_columns != null)
                    {
                        text = m_listView.m_columns[index].TextEx;
                    }
                }
                else
                {
                    int count = m_listView.m_columns.Count;
                    if (index >= 0 && index < count)
                    {
                        text = m_listView.m_columns[index].TextEx;
                    }
                }
            }
        }

        /// <summary>
        /// Font resolution: the column's own font, otherwise the list view's font, otherwise the
        /// lazily created fallback that this object owns.
        /// </summary>
        public Font GetItemFont(int index)
        {
            if (m_listView != null)
            {
                if (m_listView.m_columns != null)
                {
                    int count = m_listView.m_columns.Count;
                    if (index >= 0 && index < count)
                    {
                        if (m_listView.m_columns[index].Font != null)
                        {
                            return m_listView.m_columns[index].Font;
                        }
                    }
                }

                return m_listView.Font;
            }

            if (m_itemFont == null)
            {
                m_itemFont = new Font("Tahoma", 8.25f);
            }

            return m_itemFont;
        }

        /// <summary>
        /// Returns a new Bitmap copied from the header image, or null. The caller owns the copy and
        /// must dispose it.
        /// </summary>
        protected Bitmap GetItemImage(int index)
        {
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    if (m_listView.m_columns[index].HeaderImage != null)
                    {
                        return new Bitmap(m_listView.m_columns[index].HeaderImage);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same as GetItemImage, but copies the column image. The caller disposes the result.
        /// </summary>
        protected Bitmap GetColumnImage(int index)
        {
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    if (m_listView.m_columns[index].ColumnImage != null)
                    {
                        return new Bitmap(m_listView.m_columns[index].ColumnImage);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the column's header image list only when it has a header image, otherwise null.
        /// DoDraw draws a header image only when this is non-null.
        /// </summary>
        public ImageList GetHdrColumnImageList(int index)
        {
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    if (m_listView.m_columns[index].HeaderImage != null)
                    {
                        return m_listView.m_columns[index].GetHdrColumnImageList();
                    }
                }
            }

            return null;
        }

        public ImageList GetColumnImageList(int index)
        {
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    if (m_listView.m_columns[index].ColumnImage != null)
                    {
                        return m_listView.m_columns[index].GetColumnImageList();
                    }
                }
            }

            return null;
        }

        public ImageList GetColumnImageListEx(int index)
        {
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    if (m_listView.m_columns[index].ColumnImageEx != null)
                    {
                        return m_listView.m_columns[index].GetColumnImageListEx();
                    }
                }
            }

            return null;
        }

        public ImageList GetCollapseExpandImageList(int index)
        {
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    if (m_listView.m_columns[index].CollapseExpandImage != null)
                    {
                        return m_listView.m_columns[index].GetCollapseExpandImageList();
                    }
                }
            }

            return null;
        }

        public ImageList GetCheckBoxImageList(int index)
        {
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    if (m_listView.m_columns[index].CheckBoxImage != null)
                    {
                        return m_listView.m_columns[index].GetCheckBoxImageList();
                    }
                }
            }

            return null;
        }

        public ImageList GetRadioButtonImageList(int index)
        {
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    if (m_listView.m_columns[index].RadioButtonImage != null)
                    {
                        return m_listView.m_columns[index].GetRadioButtonImageList();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Image counts return 0 when the column has no such image or the index is out of range,
        /// matching the image list getters above.
        /// </summary>
        public int GetColumnImageCount(int index)
        {
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    if (m_listView.m_columns[index].ColumnImage != null)
                    {
                        return m_listView.m_columns[index].ColumnImageCount;
                    }
                }
            }

            return 0;
        }

        public int GetColumnImageCountEx(int index)
        {
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    if (m_listView.m_columns[index].ColumnImageEx != null)
                    {
                        return m_listView.m_columns[index].ColumnImageCountEx;
                    }
                }
            }

            return 0;
        }

        public int GetCollapseExpandImageCount(int index)
        {
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    if (m_listView.m_columns[index].CollapseExpandImage != null)
                    {
                        return m_listView.m_columns[index].CollapseExpandImageCount;
                    }
                }
            }

            return 0;
        }

        public int GetCheckBoxImageCount(int index)
        {
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    if (m_listView.m_columns[index].CheckBoxImage != null)
                    {
                        return m_listView.m_columns[index].CheckBoxImageCount;
                    }
                }
            }

            return 0;
        }

        public int GetRadioButtonImageCount(int index)
        {
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    if (m_listView.m_columns[index].RadioButtonImage != null)
                    {
                        return m_listView.m_columns[index].RadioButtonImageCount;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Index into the list from GetHdrColumnImageList. DoDraw uses it directly, and 0 is the
        /// default for an unknown column.
        /// </summary>
        public int GetHdrImageIndex(int index)
        {
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    return m_listView.m_columns[index].HdrImageIndex;
                }
            }

            return 0;
        }

        /// <summary>
        /// Defaults to true. DoDraw then switches the Graphics to anti-aliased text and passes the
        /// flag to the text drawing helpers.
        /// </summary>
        public bool AntiAliasedText(int index)
        {
            bool ret = true;
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    ret = m_listView.m_columns[index].AntiAliasedText;
                }
            }

            return ret;
        }

        public object Tag(int index)
        {
            object ret = null;
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    ret = m_listView.m_columns[index].Tag;
                }
            }

            return ret;
        }

        /// <summary>
        /// Maps the column's HorizontalAlignment onto a StringAlignment: Right becomes Far, Center
        /// stays Center, and Left, or an unknown index, becomes Near.
        /// </summary>
        public StringAlignment GetStringAlignment(int index)
        {
            StringAlignment strAlign = StringAlignment.Near;
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    HorizontalAlignment horAlign = m_listView.m_columns[index].TextAlign;
                    if (horAlign == HorizontalAlignment.Right)
                    {
                        strAlign = StringAlignment.Far;
                    }
                    else if (horAlign == HorizontalAlignment.Center)
                    {
                        strAlign = StringAlignment.Center;
                    }
                }
            }

            return strAlign;
        }

        /// <summary>
        /// Defaults to 4 pixels when the index is out of range.
        /// </summary>
        public int ImageOffset(int index)
        {
            int ret = 4;
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    ret = m_listView.m_columns[index].ImageOffset;
                }
            }

            return ret;
        }

        public Color LinkColor(int index)
        {
            Color ret = Color.Blue;
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    ret = m_listView.m_columns[index].LinkColor;
                }
            }

            return ret;
        }

        /// <summary>
        /// Defaults to HoverUnderline for an unknown index.
        /// </summary>
        public LinkBehavior LinkBehavior(int index)
        {
            LinkBehavior ret = EvteTo.CustomControls.LinkBehavior.HoverUnderline;
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    ret = m_listView.m_columns[index].LinkBehavior;
                }
            }

            return ret;
        }

        // Column with CheckBox.
        public CheckBoxState GetCheckBoxState(int index)
        {
            // Returns the header checkbox state, or UnChecked for an unknown index.
            CheckBoxState ret = CheckBoxState.UnChecked;
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    ret = m_listView.m_columns[index].CheckBoxState;
                }
            }

            return ret;
        }

        public void SetCheckBoxState(int index, CheckBoxState state)
        {
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count; ;
                if (index >= 0 && index < count)
                {
                    m_listView.m_columns[index].CheckBoxState = state;
                }
            }
        }

        /// <summary>
        /// Returns the column's TagEx, or null when the index is out of range.
        /// </summary>
        public ObjectEx GetTagEx(int index)
        {
            if (m_listView != null && m_listView.m_columns != null)
            {
                int count = m_listView.m_columns.Count;
                if (index >= 0 && index < count)
                {
                    return m_listView.m_columns[index].TagEx;
                }
            }

            return null;
        }

        // HitTest in visual order.
        public int DoHitTest()
        {
            for (int order = 0; order < m_listView.m_columns.Count; order++)
            {
                POINT pt;
                pt.x = Control.MousePosition.X;
                pt.y = Control.MousePosition.Y;
                WinUserCall.ScreenToClient(Handle, ref pt);
                int index = OrderToIndex(order);
                Rectangle rc = GetItemRect(index);
                if (rc.Contains(pt.x, pt.y))
                {
                    return index;
                }
            }

            return -1;
        }

        public void DoDrawBackground()
        {
            // A device context is taken directly, because WM_ERASEBKGND is handled here without
            // using the DC passed in the message.
            IntPtr hdc = WinUserCall.GetDC(Handle);
            if (hdc == IntPtr.Zero)
            {
                return;
            }

            using (Graphics g = Graphics.FromHdc(hdc))
            {
                Rectangle rc = GetClientRect();
                int lastCol = -1;

                if (m_listView != null)
                {
                    if (m_listView.InDesignMode)
                    {
                        if (m_listView.m_columns.Count > 0)
                        {
                            // Design mode counts the column list, while run time counts the
                            // standard Columns collection. Either way lastCol is a display
                            // position, not a column index.
                            lastCol = m_listView.m_columns.Count - 1;
                        }
                    }
                    else
                    {
                        if (m_listView.Columns.Count > 0)
                        {
                            lastCol = m_listView.Columns.Count - 1;
                        }
                    }

                    if (lastCol != -1)
                    {
                        // The column shown last on screen marks where the empty area starts.
                        // Example: client width 500 and a last column ending at 420 give a strip
                        // at x = 420 with width 80.
                        int index = OrderToIndex(lastCol);
                        Rectangle lastItemRect = GetItemRect(index);
                        rc = new Rectangle(lastItemRect.Right, rc.Top, rc.Right - lastItemRect.Right, rc.Height);
                    }
                }

                // When the columns fill or overflow the header, the width is 0 or negative and
                // nothing is painted.
                if (rc.Width > 0)
                {
                    // Draw background.
                    DoDrawBackground(g, rc, lastCol, false);
                }
            }

            WinUserCall.ReleaseDC(Handle, hdc);
        }

        /// <summary>
        /// Paints a background in the list view's header style. The ListViewEx style uses a
        /// vertical gradient, flat grey when the list view is disabled, with a grey border and a
        /// white highlight line just inside the top. The Flat style paints white with a light grey
        /// border.
        /// </summary>
        public void DoDrawBackground(Graphics g, Rectangle rc, int col, bool drawingColumn)
        {
            switch (m_listView.HeaderDrawStyle)
            {
                case HeaderDrawStyle.ListViewEx:
                    {
                        Color startColor;
                        Color endColor;
                        if (m_listView != null && !m_listView.Enabled)
                        {
                            startColor = SystemColors.Control;
                            endColor = SystemColors.Control;
                        }
                        else
                        {
                            // When enabled, the gradient runs from grey 192 at the top to white at
                            // the bottom, across the height of rc.
                            startColor = Color.FromArgb(192, 192, 192);
                            endColor = Color.White;
                        }

                        using (System.Drawing.Drawing2D.LinearGradientBrush brush = new System.Drawing.Drawing2D.LinearGradientBrush(rc, startColor, endColor, System.Drawing.Drawing2D.LinearGradientMode.Vertical))
                        {
                            g.FillRectangle(brush, rc);
                        }
                        // Width and height are reduced by 1 because DrawRectangle includes the
                        // right and bottom edges.
                        g.DrawRectangle(StockResources.Gray192Pen, rc.Left, rc.Top, rc.Width - 1, rc.Height - 1);
                        g.DrawLine(Pens.White, new Point(rc.Left + 1, rc.Top + 1), new Point(rc.Right - 1, rc.Top + 1));
                        break;
                    }
                case HeaderDrawStyle.Flat:
                    {
                        g.FillRectangle(Brushes.White, rc);
                        g.DrawRectangle(Pens.LightGray, rc.Left, rc.Top, rc.Width - 1, rc.Height - 1);
                        // Column highlighting only applies to real items. col is the column index,
                        // compared with the list view's selected sub-item and inline-edit hint
                        // columns.
                        if (drawingColumn)
                        {
                            if (col == m_listView.SubitemSelectionIndex)
                            {
                                // Inflate by -1 vertically keeps the top and bottom border lines
                                // visible around the highlight.
                                g.FillRectangle(StockResources.SolidBrush(Color.LightSteelBlue), Rectangle.Inflate(rc, 0, -1));
                            }
                            else if (col == m_listView.InlineEditHintIndex)
                            {
                                g.FillRectangle(StockResources.SolidBrush(Color.LightSteelBlue), Rectangle.Inflate(rc, 0, -1));
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Paints one header item from custom-draw data, in this order: background, separator, sort
        /// arrow, image, then text. dwItemSpec is the column index, and rc is in header client
        /// coordinates.
        /// </summary>
        public void DoDraw(NMCUSTOMDRAW nmcd)
        {
            // While a column is being dragged, item painting is skipped until the next mouse move
            // clears m_beginDrag.
            if (m_beginDrag)
            {
                return;
            }

            int index = (int)nmcd.dwItemSpec;
            Rectangle rc = new Rectangle(nmcd.rc.left, nmcd.rc.top, nmcd.rc.right - nmcd.rc.left, nmcd.rc.bottom - nmcd.rc.top);
            // Hidden columns have zero width, so they are skipped before a device context is
            // acquired.
            if (rc.Width < 1)
            {
                return;
            }

            IntPtr hdc = WinUserCall.GetDC(Handle);
            if (hdc == IntPtr.Zero)
            {
                return;
            }

            using (Graphics g = Graphics.FromHdc(hdc))
            {
                // Draw background.
                DoDrawBackground(g, rc, index, true);
                if (m_listView != null && m_listView.HeaderDrawStyle != HeaderDrawStyle.Flat)
                {
                    // With AutoSizeLastCol, the column with the highest index gets no separator
                    // line at its right edge.
                    if (!(m_listView.AutoSizeLastCol && index == m_listView.m_columns.Count - 1))
                    {
                        // On the rightmost column, don't need to draw the separator at all.
                        g.DrawLine(StockResources.ControlDarkPen, new Point(rc.Right - 1, rc.Top + 1),
                            new Point(rc.Right - 1, rc.Bottom - 2));
                    }
                }

                // Get the sortOrder.
                int textOffset = 0;
                StringAlignment strAlign = GetStringAlignment(index);
                int left = rc.Left;
                Rectangle arrowRect = Rectangle.Empty;
                SortOrder sortOrder = SortOrder.None;

                // Checkbox columns never show a sort arrow, whatever their sort order.
                if (GetColumnStyle(index) != ColumnStyle.Checkbox)
                {
                    sortOrder = GetSortOrder(index);
                    if (CanSort(index) && sortOrder != SortOrder.None)
                    {
                        // textOffset reserves the arrow width plus 8 pixels. Example: with the
                        // arrow width of 10 that is 18, so near-aligned text stops 18 pixels
                        // before the right edge.
                        textOffset = m_arrowWidth + 8;
                        if (strAlign == StringAlignment.Near)
                        {
                            // Near-aligned columns put the arrow at the right end. Example: an
                            // item spanning x = 100 to 200 gets an arrow from 182 to 192.
                            arrowRect = new Rectangle(rc.Right - m_arrowWidth - 8, rc.Top, m_arrowWidth, rc.Height);
                        }
                        else
                        {
                            // Centered and far-aligned columns put the arrow at the left instead,
                            // and content then starts after it. Example: for x = 100 to 200 the
                            // arrow spans 104 to 114, and left becomes 114.
                            arrowRect = new Rectangle(rc.Left + 4, rc.Top, m_arrowWidth, rc.Height);
                            left = arrowRect.Right;
                        }

                        // The arrow is only drawn when the item is wider than the arrow plus 8
                        // pixels. Its space is still reserved either way.
                        if (arrowRect.Width + 8 < rc.Width)
                        {
                            DrawArrow(g, arrowRect, sortOrder);
                        }
                    }
                }

                // Draw image.
                Rectangle imageRect = Rectangle.Empty;
                ImageList imageList = GetHdrColumnImageList(index);
                if (imageList != null)
                {
                    Image img = imageList.Images[GetHdrImageIndex(index)];
                    int checkboxOffset = 0;
                    if (GetColumnStyle(index) == ColumnStyle.Checkbox)
                    {
                        // Checkbox columns move the image one pixel down.
                        checkboxOffset = 1;
                    }
                    // arrowRect.Right is 0 only while arrowRect is still Rectangle.Empty, meaning
                    // no arrow. In that case the image always goes at the left edge.
                    if (strAlign == StringAlignment.Near || arrowRect.Right == 0)
                    {
                        imageRect = new Rectangle(rc.Left + 4, rc.Top + (rc.Height - img.Height) / 2 + checkboxOffset, img.Width, img.Height);
                        // The image is drawn only if no arrow exists or the image ends before the
                        // arrow begins, so the two never overlap.
                        if ((arrowRect.Left == 0) || (imageRect.Right < arrowRect.Left))
                        {
                            g.DrawImage(img, imageRect);
                        }
                    }
                    else
                    {
                        // When the arrow sits at the left, the image goes 8 pixels after it and is
                        // drawn only if it ends inside the item.
                        imageRect = new Rectangle(arrowRect.Right + 8, rc.Top + (rc.Height - img.Height) / 2 + checkboxOffset, img.Width, img.Height);
                        if (imageRect.Right < rc.Right)
                        {
                            g.DrawImage(img, imageRect);
                        }
                    }

                    // The text starts after the image's slot even when the image was too wide to
                    // draw.
                    left = imageRect.Right;
                }

                // Draw text.
                string text = string.Empty;
                GetItemText(index, ref text);
                if (text != string.Empty)
                {
                    StringFormat format = new StringFormat();
                    format.Alignment = strAlign;
                    format.FormatFlags = StringFormatFlags.NoWrap;

                    if (AntiAliasedText(index))
                    {
                        g.TextRenderingHint = TextRenderingHint.AntiAlias;
                    }
                    Font itemFont = GetItemFont(index);
                    Color itemForeColor;
                    if (m_listView != null && !m_listView.Enabled)
                    {
                        itemForeColor = SystemColors.GrayText;
                    }
                    else
                    {
                        itemForeColor = SystemColors.ControlText;
                    }
                    // Measured without wrapping. The size sets the text height used for vertical
                    // centering, and in matrix view it places the rotated text.
                    SizeF itemSize = g.MeasureString(text, itemFont, new PointF(0, 0), format);
                    if (m_listView.MatrixView)
                    {
                        string textEx = string.Empty;
                        GetItemTextEx(index, ref textEx);
                        // Matrix view with a second caption: the main text is centered
                        // horizontally along the bottom, and TextEx is drawn vertically near the
                        // right edge.
                        if (textEx != "")
                        {
                            // Horizontal centering, clamped at 0. Example: an item 100 wide with
                            // text 40 wide gives left1 = 30.
                            int left1 = (rc.Width - (int)itemSize.Width) / 2;
                            if (left1 < 0)
                            {
                                left1 = 0;
                            }
                            // Places the baseline area 3 pixels above the bottom (minus 4, plus
                            // 1).
                            int top1 = rc.Bottom - (int)itemSize.Height - 4 + 1;
                            Rectangle newRect = new Rectangle(rc.Left + left1, top1, (int)itemSize.Width + 1, (int)itemSize.Height);
                            DrawA.DrawString(g, itemFont, text, newRect, itemForeColor, AntiAliasedText(index), format);

                            SizeF itemSizeEx = g.MeasureString(textEx, itemFont, new PointF(0, 0), format);
                            // For vertical text the measured height becomes the horizontal extent,
                            // so this places the rotated caption about 3 pixels inside the right
                            // edge.
                            left1 = rc.Right - (int)itemSizeEx.Height - 4 + 1;
                            // Likewise, the measured width becomes the vertical extent, which is
                            // used to center the caption top to bottom, clamped at 0.
                            top1 = (rc.Height - (int)itemSizeEx.Width) / 2;
                            if (top1 < 0)
                            {
                                top1 = 0;
                            }
                            newRect = new Rectangle(left1, top1, rc.Width, rc.Height);
                            DrawA.DrawStringVertical(m_listView, g, itemFont, textEx, newRect, itemForeColor, AntiAliasedText(index), format, top1);
                        }
                        else
                        {
                            // Matrix view without TextEx: the whole caption is drawn vertically,
                            // centered across the item using its measured height as the horizontal
                            // size.
                            int left1 = (rc.Width - (int)itemSize.Height) / 2;
                            if (left1 < 0)
                            {
                                left1 = 0;
                            }
                            Rectangle newRect = new Rectangle(left + left1, rc.Top, rc.Width, rc.Height);
                            DrawA.DrawStringVertical(m_listView, g, itemFont, text, newRect, itemForeColor, AntiAliasedText(index), format, 4);
                        }
                    }
                    else
                    {
                        int width;
                        // Near-aligned text gets a 4-pixel left margin and stops short of the
                        // right-hand arrow slot. Otherwise the arrow is already left of left, so
                        // only a 4-pixel right margin is kept.
                        if (strAlign == StringAlignment.Near)
                        {
                            left = left + 4;
                            width = rc.Right - left - textOffset;
                        }
                        else
                        {
                            width = rc.Right - left - 4;
                        }

                        // Vertically centers a box one text line high inside the item.
                        Rectangle newRect = new Rectangle(left, rc.Top + (int)((rc.Height - itemSize.Height) / 2), width, (int)itemSize.Height);
                        DrawA.DrawString(g, itemFont, text, newRect, itemForeColor, AntiAliasedText(index), format);
                    }
                    format.Dispose();
                }
            }

            WinUserCall.ReleaseDC(Handle, hdc);
        }

        /// <summary>
        /// Draws the sort arrow as a 10-pixel-wide triangle centered in rc, with dark and white
        /// edges for a raised look. y is measured from 0 rather than from rc.Top. Example: a height
        /// of 24 with half-width 5 gives a top at y = 9 and a bottom at y = 14.
        /// </summary>
        protected void DrawArrow(Graphics g, Rectangle rc, SortOrder sortOrder)
        {
            int halfArrowWidth = m_arrowWidth / 2;
            if (sortOrder == SortOrder.Ascending)
            {
                // Ascending: apex at top center, dark left edge, then a white right edge and a
                // white base 5 pixels lower.
                int x = rc.Left + rc.Width / 2;
                int y = (rc.Height - halfArrowWidth) / 2;

                g.DrawLine(StockResources.ControlDarkDarkPen, new Point(x - halfArrowWidth, y + halfArrowWidth), new Point(x, y));
                g.DrawLine(Pens.White, new Point(x + halfArrowWidth, y + halfArrowWidth), new Point(x, y));
                g.DrawLine(Pens.White, new Point(x - halfArrowWidth, y + halfArrowWidth), new Point(x + halfArrowWidth, y + halfArrowWidth));
            }
            else
            {
                // Descending: the wide edge is at the top from x1 to x3, and the point (x, y3)
                // lies 5 pixels below it.
                int x = rc.Left + rc.Width / 2;
                int x1 = x - halfArrowWidth;
                int y1 = (rc.Height - halfArrowWidth) / 2;
                int x2 = x + halfArrowWidth;
                int y2 = (rc.Height - halfArrowWidth) / 2;
                int x3 = x + halfArrowWidth;
                int y3 = y2 + halfArrowWidth;

                g.DrawLine(StockResources.ControlDarkDarkPen, x1, y1, x, y3);
                g.DrawLine(Pens.White, x2, y2, x, y3);
                g.DrawLine(StockResources.ControlDarkDarkPen, x1, y1, x3, y2);
            }
        }
    }
}

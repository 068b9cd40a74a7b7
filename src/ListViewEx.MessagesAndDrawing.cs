/*
 * Handles the list's window messages and draws its rows, cells, header tooltips and inline
 * editors. WndProc decides which messages reach the native list view, then sends clicks, keys,
 * scrolling and header notifications to the DoXxx handlers, which update shared state such as the
 * hovered object, the marked cell, the context-menu row and the open editor. Rows are drawn in two
 * ways: by OnPaint when the control paints itself, or by DoPaint over the native paint. Either way
 * DoPaintItems walks the visible rows in column display order and calls DoDrawSubItem or
 * DoDrawIntegralSubItem for each cell. Editing runs from EditSubItem through OnEditorEndEdit to a
 * posted message that raises AfterEndEdit once the editor is gone.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Collections;
using EvteTo.CustomControls.Util;

namespace EvteTo.CustomControls {
   public partial class ListViewEx : ListView, VimListView {
      /// <summary>
      /// Gives the header a tooltip tool for each visible column that has tooltip text, plus one
      /// tool covering the header to the right of those columns. Each tool's rectangle comes from
      /// the header item's current bounds, so this runs again after every HDN_ITEMCHANGEDW, when
      /// columns are resized or moved.
      /// </summary>
      private void DoSetHeaderToolTip() {
         // A header height of zero means there is no header strip to attach tools to, so nothing
         // is added.
         if (m_headerControlHeight == 0) return;

         // The header handle must exist before TOOLINFO.hWnd is set from it.
         CreateHeaderControl();

         // One TOOLINFO is reused for every tool. Only uID, text and rect change between the
         // AddToolToHeaderToolTip calls.
         Win32.TOOLINFO ti = new Win32.TOOLINFO();

         // The tooltip control reads cbSize to know which layout of the structure it was given.
         ti.cbSize = Marshal.SizeOf(typeof(Win32.TOOLINFO));
         // With TTF_SUBCLASS the tooltip subclasses the header window, so it gets the header's
         // mouse messages on its own and no relaying is needed.
         ti.uFlags = Win32.User32.TTF_SUBCLASS;
         ti.hWnd = m_hHeaderControl;

         // Tracks the right edge of the last column that got a tool, and is later the left edge of
         // the trailing tool. It stays 0 when no column has a tooltip, so the trailing tool then
         // covers the whole header width.
         int nOffset = 0;
         for (int i = 0; i < ColumnsEx.Count; i++) {
            // Hidden columns and columns with null or empty tooltip text get no tool. Their ids
            // are skipped, which is harmless because tool ids only have to be unique, not
            // contiguous.
            if (!String.IsNullOrEmpty(ColumnsEx[i].ToolTip) && !ColumnsEx[i].Hidden) {
               // The tool id is the column index, so each tool is tied to its column.
               ti.uID = i;
               ti.pszText = ColumnsEx[i].ToolTip;
               ti.rect = m_headerControl.GetItemRECT(i);
               AddToolToHeaderToolTip(ti);
               nOffset = ti.rect.right;
            }
         }

         // The trailing tool reaches from the right edge of the last tooltipped column to the
         // control's width, over the full header height, and has empty text.
         ti.rect = new Win32.RECT() {
            left = nOffset,
            top = 0,
            right = this.Width,
            bottom = m_headerControl.HeaderControlHeight
         };
         // Using the column count as the id keeps this tool from clashing with any column's id,
         // since column ids run from 0 to Count - 1.
         ti.uID = ColumnsEx.Count;
         ti.pszText = String.Empty;
         AddToolToHeaderToolTip(ti);
      }

      /// <summary>
      /// The structure is copied into unmanaged memory because the message takes a pointer. The
      /// block and the copy of its text are freed right after the call, since SendMessage returns
      /// only once the tooltip has handled it.
      /// </summary>
      private void AddToolToHeaderToolTip(Win32.TOOLINFO ti) {
         IntPtr hglobal = Marshal.AllocHGlobal(ti.cbSize);
         // The last argument is false because the freshly allocated block holds no earlier
         // structure whose fields would need freeing.
         Marshal.StructureToPtr(ti, hglobal, false);
         // TTM_ADDTOOLW
         Win32.WinUserCall.SendMessage(m_headerToolTipHandle, 0x0432, 0, hglobal);
         Marshal.DestroyStructure(hglobal, typeof(Win32.TOOLINFO));
         Marshal.FreeHGlobal(hglobal);
      }

      /// <summary>
      /// Messages listed in the exclusion test below never reach base.WndProc automatically. Each
      /// of them is either handled fully here or passed to the base class from its own case or
      /// helper, and only under that case's conditions. All other messages go to the native list
      /// first and are then looked at in the switch.
      /// </summary>
      protected override void WndProc(ref Message m) {
         Win32.NMHDR hdr;

         // OCM_NOTIFY
         if (m.Msg == 0x204E) {
            // Drag notifications for a row index outside 0..Items.Count-1 are swallowed by the
            // return, so no begin-drag handling runs, neither native nor in the base class. For
            // example, with 5 rows an iItem of 5 or -1 is dropped.
            hdr = (Win32.NMHDR)m.GetLParam(typeof(Win32.NMHDR));
            if (hdr.code == Win32.User32.LVN_BEGINDRAG || hdr.code == Win32.User32.LVN_BEGINRDRAG) {
               Win32.NMLISTVIEW lv = (Win32.NMLISTVIEW)m.GetLParam(
                                       typeof(Win32.NMLISTVIEW));
               if (lv.iItem >= Items.Count || lv.iItem < 0) return;
            }
         }

         // 0x000F WM_PAINT, 0x0204 WM_RBUTTONDOWN, 0x0100 WM_KEYDOWN, 0x0115 WM_VSCROLL, 0x1030 LVM_SORTITEMS
         if (m.Msg != Win32.WinUserCall.WM_CONTEXTMENU && m.Msg != Win32.WinUserCall.WM_LBUTTONDOWN &&
             m.Msg != Win32.WinUserCall.WM_ERASEBKGND && m.Msg != 0x000F &&
             m.Msg != 0x0204 && m.Msg != 0x0100 &&
             m.Msg != 0x0115 && m.Msg != Win32.WinUserCall.WM_MOUSEMOVE &&
             m.Msg != Win32.WinUserCall.WM_LBUTTONDBLCLK && m.Msg != 0x1030)
            base.WndProc(ref m);

         // By the time this switch runs, every message not in the exclusion list has already been
         // handled by base.WndProc. The cases for those messages only add behavior after the
         // native handling.
         switch (m.Msg) {
         // Any resize closes an open editor first, because its bounds were computed for the old
         // layout.
         case 0x0005: // WM_SIZE
            RemoveTextBox();
            // The new client width is the low word of lParam and the height is the high word. For
            // example, lParam 0x012C00C8 gives cx = 200 and cy = 300.
            int cx = m.LParam.ToInt32() & 0xFFFF;
            int cy = (int)(((uint)m.LParam.ToInt32() & 0xFFFF0000) >> 16);
            // m_dx and m_dy hold the change since the previous WM_SIZE. Going from 180x300 to
            // 200x300 gives m_dx = 20 and m_dy = 0. The very first resize measures against
            // whatever the previous fields started at.
            m_dx = cx - m_cxPrev;
            m_dy = cy - m_cyPrev;
            m_cxPrev = cx;
            m_cyPrev = cy;
            break;
         case 0x000F: // WM_PAINT
            // When double buffering or owner draw is on, the base class paints and OnPaint draws
            // the rows. Otherwise DoPaint lets the native control paint first and then draws the
            // cells over it.
            if (m_doubleBuffer || OwnerDraw)
               base.WndProc(ref m);
            else
               DoPaint(ref m);
            // The loading text or empty-list message is drawn after the rows, so it sits on top of
            // whatever was painted.
            DoDrawBackground();
            break;
         case Win32.WinUserCall.WM_ERASEBKGND:
            // While a single row is being updated, the message is turned into message 0 (WM_NULL)
            // before base handling. The native erase is skipped, which avoids a blank flash under
            // the row being redrawn.
            if (m_updatingItem) m.Msg = 0x0000;
            base.WndProc(ref m);
            break;
         case 0x0100: // WM_KEYDOWN
         case 0x0115: // WM_VSCROLL
         case 0x020A: // WM_MOUSEWHEEL
            // DoProcessKeydown returns false when it used the key itself. The break then also
            // leaves any combo editor open. Unused keys have already been passed to the native
            // list inside DoProcessKeydown.
            if (m.Msg == 0x0100 && !DoProcessKeydown(ref m))
               break;
            // Any key other than F2 or Return closes an open combo editor. Scroll and wheel messages
            // always close it too.
            if (m_comboBox != null && (int)m.WParam != (int)Keys.F2 && (int)m.WParam != (int)Keys.Return)
               RemoveTextBox();
            // The vertical scroll is forwarded to the native list inside DoProcessVScroll, which
            // also refreshes embedded objects and the in-view indices.
            if (m.Msg == 0x0115 && !DoProcessVScroll(ref m))
               break;
            // The wheel message was already given to the native list above, because it is not in
            // the exclusion list. Here the embedded objects and the in-view row indices are
            // brought up to date with the new scroll position, and the control is repainted.
            if (m.Msg == 0x020A) {
               // WM_MOUSEWHEEL
               ShowHideObjects();
               SetInViewItemsIndices(false);
               this.Invalidate();
            }
            break;
         case 0x0101: // WM_KEYUP
            // Only navigation keys change which rows are in view, so only they refresh the in-view
            // indices. This happens on key-up, after the native list has moved the focus.
            if ((int)m.WParam == (int)Keys.Down || (int)m.WParam == (int)Keys.Up ||
                (int)m.WParam == (int)Keys.PageDown || (int)m.WParam == (int)Keys.PageUp ||
                (int)m.WParam == (int)Keys.Home || (int)m.WParam == (int)Keys.End)
               SetInViewItemsIndices(false);
            break;
         case 0x0020: // WM_SETCURSOR
            // For WM_SETCURSOR, the low word of lParam is the hit-test code and the high word is
            // the mouse message that caused it.
            int loword = m.LParam.ToInt32() & 0xFFFF;
            int hiword = m.LParam.ToInt32() >> 16;
            // Hit-test codes 6 and 7 are the standard HTHSCROLL and HTVSCROLL. A left press on
            // either scroll bar closes the editor and marks the control as scrolling.
            if ((loword == 0x0006 || loword == 0x0007) && hiword == Win32.WinUserCall.WM_LBUTTONDOWN) {
               RemoveTextBox();
               m_scrolling = true;
            } else
               m_scrolling = false;

            // Scrolling
            if (loword == 0x0006 && hiword == Win32.WinUserCall.WM_LBUTTONDOWN) {
               // On the horizontal scroll bar only, the embedded objects are hidden while the
               // position changes. SetObjectProp does not make objects visible again while
               // m_horzPosChanging is set.
               m_horzPosChanging = true;
               ShowObjects(false);
            }
            break;
         case 0x0114: // WM_HSCROLL
            // wParam 8 is SB_ENDSCROLL. Once horizontal scrolling ends, the flag is cleared, the
            // objects are shown in their new places and the list is repainted.
            if (m.WParam.ToInt32() == 0x0008) {
               m_horzPosChanging = false;
               ShowHideObjects();
               this.Invalidate();
            }
            break;
         case Win32.WinUserCall.WM_CONTEXTMENU:
            // The editor closes before any menu opens. The list's own menu is used only when no
            // ContextMenu or ContextMenuStrip is assigned; otherwise the standard handling shows
            // the assigned menu.
            RemoveTextBox();
            if (ContextMenu == null && ContextMenuStrip == null)
               DoContextMenuEx(m.LParam);
            else
               base.WndProc(ref m);
            break;
         case 0x0210: // WM_PARENTNOTIFY
            DoParentNotify(ref m);
            break;
         case Win32.WinUserCall.WM_MOUSEMOVE:
            DoMouseMove(ref m);
            // The native list sees the mouse move only when nothing of this control is hovered and
            // the tooltip has no bounds. This keeps native hover tracking from fighting the custom
            // hover state.
            if (m_mouseOverObj == null && m_mouseOverSubItem == null) {
               Rectangle rc = m_tooltip.Bounds;
               if (rc.IsEmpty) base.WndProc(ref m);
            }
            break;
         case Win32.WinUserCall.WM_LBUTTONDOWN:
            // A left click with item selection off is dropped. With an editor open,
            // RemoveTextBox(ref m) commits it and the click does nothing more. The native list
            // never gets this message, so DoLButtonDown does all the selecting.
            if (!m_enableItemSelection || RemoveTextBox(ref m))
               break;
            else
               DoLButtonDown(ref m);
            break;
         case Win32.WinUserCall.WM_LBUTTONDBLCLK:
            // While loading, double-clicks are ignored. A double-click on empty space is returned
            // without any handling unless m_removeSelectionOnClick is set.
            if (m_loading) break;
            if (!CanRemoveSelectionOnClick(ref m)) return;
            base.WndProc(ref m);
            DoLButtonDblClick(ref m);
            ListViewItem finditem = GetSelectedItem();
            // The ellipsis editor opens here and not in DoLButtonDblClick, which skips ellipsis
            // columns, so it is opened only once per double-click.
            if (EllipsisTextBoxButtonActive(finditem, m_colIndex))
               this.OnEllipsisTextBoxButtonClick(this, null);
            break;
         case 0x0204: // WM_RBUTTONDOWN
            if (!m_enableItemSelection || RemoveTextBox(ref m)) break;
            DoRButtonDown(ref m);
            break;
         case 0x202C: // OCM_MEASUREITEM
            // Row height is set only without double buffering. The height is written back into the
            // caller's MEASUREITEMSTRUCT through lParam, which is how the owner-draw list learns
            // its row height.
            if (m_doubleBuffer) break;
            Win32.MEASUREITEMSTRUCT mis =
               (Win32.MEASUREITEMSTRUCT)m.GetLParam(typeof(Win32.MEASUREITEMSTRUCT));
            mis.itemHeight = (uint)m_itemHeight;
            Marshal.StructureToPtr(mis, m.LParam, true);
            break;
         case 0x004E: // WM_NOTIFY
            // The same lParam is read twice: once as the common header for the code, and once as
            // the header notification that carries the item index and HDITEM pointer.
            Win32.NMHDR nmhdr = (Win32.NMHDR)m.GetLParam(typeof(Win32.NMHDR));
            Win32.NMHEADERW nmh = (Win32.NMHEADERW)m.GetLParam(typeof(Win32.NMHEADERW));
            switch (nmhdr.code) {            
            case Win32.User32.HDN_ITEMCHANGEDW:
               DoSetHeaderToolTip();
               break;
            case Win32.User32.HDN_ITEMDBLCLICKW:
            case Win32.User32.HDN_ITEMDBLCLICKA:
               break;
            case Win32.User32.HDN_DIVIDERDBLCLICKW:
            case Win32.User32.HDN_DIVIDERDBLCLICKA:
               break;
            case Win32.User32.HDN_BEGINTRACKW:
            case Win32.User32.HDN_BEGINTRACKA:
               // Setting Result to 1 on HDN_BEGINTRACK stops the header from starting the resize.
               // This happens for columns that cannot be resized or cannot be shown or hidden.
               if (!m_headerControl.CanResize(nmh.iItem) ||
                   !m_headerControl.CanShowHide(nmh.iItem)) {
                  m.Result = new IntPtr(1);
               } else
                  m_headerControl.BeginTrack = true;
               break;
            case Win32.User32.HDN_ENDTRACKW:
            case Win32.User32.HDN_ENDTRACKA:  
               m_horzPosChanging = false;
               m_headerControl.BeginTrack = false;

               // The HDITEM holds the width the user dragged to, and cxy = 0 means the column was
               // collapsed.
               Win32.HDITEM hdi = (Win32.HDITEM)Marshal.PtrToStructure(
                                  nmh.pitem, typeof(Win32.HDITEM));
               // The last visible column may not be collapsed. Its width is restored from the
               // stored extended width and written back into the notification, so the header keeps
               // that width.
               if (m_headerControl.VisibleColumnsCount() == 1 && hdi.cxy == 0) {
                  hdi.cxy = m_headerControl.GetWidthEx(nmh.iItem);
                  m_headerControl.Width(nmh.iItem, hdi.cxy);
                  Marshal.StructureToPtr(hdi, nmh.pitem, true);
               }

               // Dragging a column to zero width hides it, and any other width shows it. The last
               // column is then resized to fill the remaining space.
               m_headerControl.WidthEx(nmh.iItem);
               m_headerControl.Hidden(nmh.iItem, hdi.cxy == 0);

               ShowHideObjects();
               DoAutoSizeLastCol();
               // With save-on-modify, m_endTrack records that the column layout changed.
               if (m_savePropWhenModified) m_endTrack = true;
               this.Invalidate();
               break;
            case Win32.User32.HDN_BEGINDRAG:
               m_headerControl.BeginDrag = true;
               break;
            case Win32.User32.HDN_ENDDRAG:
               m_horzPosChanging = false;
               m_headerControl.BeginDrag = false;
               // Returning nonzero from HDN_ENDDRAG makes the header leave its items in place,
               // which cancels the move for columns that cannot be dragged.
               if (!m_headerControl.CanDrag(nmh.iItem))
                  m.Result = new IntPtr(1);
               DoAutoSizeLastCol();
               if (m_savePropWhenModified && m_headerControl.CanDrag(nmh.iItem))
                  m_endDrag = true;
               break;
            case Win32.User32.HDN_GETDISPINFO:
               break;  
            case Win32.User32.NM_CUSTOMDRAW:
               NotifyHeaderControlCustomDraw(ref m);
               break;
            case Win32.User32.HDN_ITEMCLICKW:
            case Win32.User32.HDN_ITEMCLICKA:
               // The Ctrl state is read at the time of the click, not from the message.
               bool holdingCtrl = Convert.ToBoolean(
                                  ModifierKeys & Keys.Control);
               // In a checkbox column, Ctrl+click sorts and a plain click toggles the column's
               // check boxes, but only when there are rows. In any other column a plain click
               // sorts, and Ctrl+click never sorts.
               if (m_headerControl.GetColumnStyle(nmh.iItem) ==
                   ColumnStyle.Checkbox) {
                  if (holdingCtrl) {
                     if (m_headerControl.CanSort(nmh.iItem))
                        DoSort(nmh.iItem);
                  } else {
                     if (Items.Count > 0)
                        DoCheckboxColumnClicked(nmh.iItem);
                  }
               } else {
                  if (m_headerControl.CanSort(nmh.iItem) && !holdingCtrl)
                     DoSort(nmh.iItem);
               }

               // With column selection on, Ctrl+click also toggles the column's marked state and
               // clears the cells marked in it, so the whole-column mark and single-cell marks
               // never mix.
               if (m_canSelectColumn && holdingCtrl) {
                  ColumnHeaderEx column = m_columns[nmh.iItem];
                  column.Selected = !column.Selected;
                  column.ClearSelectedListViewItemIndices();
                  InvalidateColumn(nmh.iItem);
               }
               break;
            default:
               break;
            }
            break;
         case 0x8002:  // OF_MESSAGE
            DoDisplayMessage();
            break;
         case 0x8004:  // OF_LINKLABELCLICKED
            // lParam carries a GCHandle to the clicked link. It is turned back into the object and
            // then freed, so the handle is used exactly once here.
            GCHandle gch = (GCHandle)m.LParam;
            OnLinkLabelClicked((LinkObject)gch.Target);
            gch.Free();
            break;
         case 0x800A: // OF_ENDEDIT
            // Only the follow-up code 0x800C posted by OnEditorEndEdit raises AfterEndEdit.
            if (m.WParam.ToInt32() == 0x800C)
               DoAfterEndEdit();
            break;
         case 0x1030: // LVM_SORTITEMS
            // With delayed sorting, the native sort request is dropped.
            if (!m_delaySorting) base.WndProc(ref m);
            break;
         default:
            break;
         }
      }

      /// <summary>
      /// Answers the header's NM_CUSTOMDRAW so that the header control draws every header item
      /// itself and then adds its background after painting. Notifications from other windows keep
      /// CDRF_DODEFAULT.
      /// </summary>
      protected void NotifyHeaderControlCustomDraw(ref Message m) {
         // Initialize the return value to zero.
         m.Result = (IntPtr)Win32.User32.CDRF_DODEFAULT;

         // Get a pointer to the NMCUSTOMDRAW structureto.
         Win32.NMCUSTOMDRAW nmcd = (Win32.NMCUSTOMDRAW)
                                   m.GetLParam(typeof(Win32.NMCUSTOMDRAW));
         // Custom-draw notifications from other child windows also arrive here. They are left to
         // default drawing.
         if (nmcd.hdr.hwndFrom != m_hHeaderControl)
            return;

         switch (nmcd.dwDrawStage) {
         // Start of custom drawing cycle
         case Win32.User32.CDDS_PREPAINT :
            // Tell the control to notify for drawing each item and after painting
            m.Result = (IntPtr)(Win32.User32.CDRF_NOTIFYITEMDRAW | Win32.User32.CDRF_NOTIFYPOSTPAINT);
            break;
         // Start of item pre-paint stage
         case Win32.User32.CDDS_ITEMPREPAINT:
            // Draw item
            m_headerControl.DoDraw(nmcd);
            // Tell the control to skip its default drawing
            m.Result = (IntPtr)(Win32.User32.CDRF_SKIPDEFAULT);
            break;
         // Start of post-paint stage
         case Win32.User32.CDDS_POSTPAINT:
            // Do draw some extra stuff
            m_headerControl.DoDrawBackground();
            break;
         default:
            break;
         }
      }

      /// <summary>
      /// Draws the row band of an integral row, which is an extra display row that belongs to a
      /// parent row and is painted as part of it.
      /// </summary>
      protected void DoDrawIntegralItemBackground(Graphics g,
                                                  ListViewItem item,
                                                  Rectangle rcItem,
                                                  ItemInfo itemInfo,
                                                  int offsetItem) {
         Color cb = item.BackColor;
         // Selected counts the row as selected when the row it belongs to is selected, so the
         // whole band is highlighted together.
         bool selected = Selected(item.Index);

         SortOrder order = SortOrder.None;
         // Only the sort order is used. The index of the sorted column that this returns is not
         // needed here.
         GetSortedColumn(ref order);

         if (selected) {
            // A selected band is solid light steel blue while the list has focus or an editor is
            // open, and the same color at alpha 64 otherwise.
            if (this.Focused || InEditMode())
               cb = Color.LightSteelBlue;
            else
               cb = Color.FromArgb(64, Color.LightSteelBlue);
         }

         // When a column is sorted and the band is not selected, nothing is filled here. The
         // sorted-column background is drawn per cell in DoDrawIntegralSubItem instead.
         if (selected || order == SortOrder.None)
            DoDrawBackground(g, rcItem, cb, selected, order, offsetItem);

         if (selected) {
            // The border goes around the whole integral rectangle, not just this display row, and
            // is half transparent when the list has no focus.
            Rectangle rcBorder = GetIntegralItemRect(item);
            Color bc = Color.SteelBlue;
            if (!this.Focused) bc = Color.FromArgb(127, bc);
            DoDrawBorder(g, rcBorder, bc, offsetItem);
         }
      }

      /// <summary>
      /// Draws one cell of an integral row. The cell's object and its marks come from the parent
      /// row's subitem, so an object spanning several display rows is drawn at the parent's cell.
      /// </summary>
      protected void DoDrawIntegralSubItem(Graphics g,
                                           ListViewItem item,
                                           Rectangle rcSubItem,
                                           int col,
                                           int colIndex,
                                           ItemInfo itemInfo) {
         // Hidden columns draw nothing.
         if (m_headerControl.Hidden(col)) return;

         bool selected = Selected(item.Index);
         SortOrder order = m_headerControl.GetSortOrder(col);

         // The sorted-column tint is drawn only on unselected cells. Selected cells keep the band
         // color from DoDrawIntegralItemBackground.
         if (!selected && order != SortOrder.None)
            DoDrawSortedColumnBackground(g, rcSubItem);

         ListViewItem parent = itemInfo.IntegralItemParent;
         ObjectEx obj = GetObject(parent.SubItems[col]);

         // Column and cell marks show only on display rows that are not themselves selected.
         if (!item.Selected) {

            bool isHeaderSelected = m_canSelectColumn &&
                                    m_headerControl.GetSelected(col);


            // A cell is marked when its whole column is selected, or when the parent row's index
            // is in the column's marked-cell list.
            if (isHeaderSelected ||
                (m_canSelectSubItem &&
                 m_columns[col].SelectedListViewItemIndicesContains(
                    parent.Index))) {
               Color cb;
               if (this.Focused) {
                  cb = Color.LightSteelBlue;
               } else {
                  cb = Color.FromArgb(64, Color.LightSteelBlue);
               }

               int marginLeft = 0;
               // In the tree column the mark starts after the object's text offset, which leaves
               // the indent and expand button unshaded.
               if (obj != null && m_collapseExpandColumn != null) {
                  int ci = m_headerControl.OrderToIndex(m_collapseExpandColumn.Index);
                  if (ci == col) marginLeft = obj.OffsetText;
               }

               DoDrawBackground(g, rcSubItem, cb, true, SortOrder.None,
                                marginLeft);

               Color bc = Color.SteelBlue;
               if (!this.Focused) bc = Color.FromArgb(127, bc);

               bool firstRowSelected;
               bool lastRowSelected;
               // A marked column closes its frame at the list's first and last rows. A marked cell
               // has no top line here, and its bottom line is drawn only on the parent's last
               // integral row. For example, a parent at index 4 with 2 integral rows closes on row
               // 6.
               if (isHeaderSelected) {
                  firstRowSelected = item.Index == 0;
                  lastRowSelected = item.Index == Items.Count - 1;
               } else {
                  firstRowSelected = false;
                  lastRowSelected = false;

                  ItemInfo iteminfo = parent.Tag as ItemInfo;
                  if (iteminfo != null) {
                     lastRowSelected = (parent.Index + iteminfo.IntegralChildItemCount)
                                      == item.Index;
                  }
               }

               DoDrawSelectedColumnBorder(g, rcSubItem, bc,
                                          marginLeft, firstRowSelected,
                                          lastRowSelected);
            }
         }

         // Objects are placed and drawn only when they have linked formatted objects. Their bounds
         // are the parent row's cell.
         if (obj != null && obj.LinkedFormattedObjectsCount > 0) {
            Rectangle rc = GetSubItemRect(parent.Index, col);
            // When column 0 is shown at another display position, its rectangle is rebuilt from
            // the header item's left and width, shifted by the row's left edge.
            if (col == 0 && colIndex != col) {
               Rectangle rc1 = m_headerControl.GetItemRect(col);
               rc = new Rectangle(rc1.Left+rc.Left, rc.Top, rc1.Width, rc.Height);
            }
            SetObjectProp(obj, rc, parent.Index, col);
            DoDrawObject(g, obj, col, parent);
         }
      }

      /// <summary>
      /// Draws one cell of a normal row: background, selection and sort colors, hover and edit
      /// hints, the object or text, grid lines and the ellipsis button. The order of the steps
      /// below decides what is painted on top, and the inline edit hint and ellipsis button come
      /// last.
      /// </summary>
      protected virtual void DoDrawSubItem(Graphics g,
                                           ListViewItem item,
                                           Rectangle rcItem,
                                           ListViewItem.ListViewSubItem subItem,
                                           Rectangle rcSubItem,
                                           int col,
                                           int offsetItem) {
         ObjectEx obj = GetObject(subItem);

         // A zero-size cell is not drawn, but its object still gets its row, column and bounds, so
         // hit tests stay consistent.
         if (rcSubItem.Width == 0 || rcSubItem.Height == 0) {
            if (obj != null) SetObjectProp(obj, rcSubItem, item.Index, col);
            return;
         }

         ItemInfo itemInfo = item.Tag as ItemInfo;

         int integralHeight = 0;
         // In list mode the row rectangle grows by the row's integral height, so the row border
         // encloses its extra lines. Matrix view keeps single-height rows.
         if (!m_matrixView) {
            integralHeight = GetItemIntegralHeight(item, itemInfo);
            if (integralHeight > 0) rcItem.Height += integralHeight;
         }

         bool columnSelected = m_canSelectColumn && m_headerControl.GetSelected(col);
         bool subItemSelected = m_canSelectSubItem && m_columns[col].SelectedListViewItemIndicesContains(item.Index);
         // A cell counts as selected when its row is selected, its column is marked or the cell
         // itself is marked.
         bool selected = Selected(item.Index) || columnSelected || subItemSelected;

         int marginLeft = 0;
         if (m_collapseExpandColumn != null && obj != null) {
            // The text offset is applied to the tree column only for text objects in a selected
            // cell, or on the context-menu row, so the shading starts after the indent.
            if (selected && (obj is TextObject) || ShowingContextMenuItem(item)) {
               int ci = m_headerControl.OrderToIndex(m_collapseExpandColumn.Index);
               if (ci == col) marginLeft = obj.OffsetText;
            }
         }

         Color bkcolor = subItem.BackColor;
         SortOrder order = m_headerControl.GetSortOrder(col);

         if (selected && !m_matrixView) {
            if (this.Focused || InEditMode())
               bkcolor = Color.LightSteelBlue;
            else
               bkcolor = Color.FromArgb(64, Color.LightSteelBlue);

            // While a single row is being updated, the selected cell is first cleared with the
            // list's background color.
            if (m_updatingItem && m_itemIndex != -1)
               DoDrawBackground(g, rcSubItem, BackColor, true, SortOrder.None,
                                marginLeft);
         } else if (m_enableShowInView && m_enableShowInViewColor &&
             m_showInViewColor && order == SortOrder.None &&
             itemInfo != null) {
            // With the in-view coloring on (toggled by Ctrl+I) and no column sorted, rows are
            // light coral when in view and indian red when not.
            if (itemInfo.InView)
               bkcolor = Color.LightCoral; // Red
            else
               bkcolor = Color.IndianRed; // Dark red
         }

         // The row under an open context menu is always shown in the selection color.
         if (ShowingContextMenuItem(item))
            bkcolor = Color.LightSteelBlue;

         int objMarginLeft = 0;
         // The edit hint is inset by the text offset when the mouse is over this cell's object in
         // the hinted column.
         if (m_inlineEditHintIndex != -1 &&
             m_inlineEditHintIndex == col &&
             obj != null && m_mouseOverObj == obj)
            objMarginLeft = obj.OffsetText;

         // While the hover state is being reset, the edit and flat-column hints are drawn first,
         // before the background, so later steps paint over them.
         if (m_resettingMouseOver) {
            if (col == m_inlineEditHintIndex) {
               if ((m_mouseOverObj != null && m_mouseOverObj == obj) ||
                   m_mouseOverSubItem == subItem) {
                  if (m_matrixView) {
                     DoDrawSubitemHint(g,
                        Rectangle.Inflate(rcSubItem, -1, 0),
                        bkcolor, selected);
                  } else {
                     DoDrawInlineEditHint(g, item,
                        Rectangle.Inflate(rcSubItem, -1, -1), col,
                        objMarginLeft, bkcolor, selected);
                  }
               }
            }

            if (m_matrixView && col == m_flatColumnIndex && obj != null &&
                m_mouseOverObj != null &&
                m_mouseOverObj.LinkedObjectsContain(obj)) {
               DoDrawFlatColumnHint(g, item, bkcolor, selected);
            }
         }

         Color txtcolor = SystemColors.ControlText;
         if (itemInfo != null &&
             itemInfo.Style == ItemStyle.UseItemFont) {
            txtcolor = item.ForeColor;
         }

         // A row can only narrow the control's enabled state, never widen it. A disabled control
         // keeps every row gray even if its ItemInfo says enabled.
         bool enabled = this.Enabled;
         if (itemInfo != null) {
            if (enabled) enabled = itemInfo.Enabled;
         }

         // While a context menu is showing, the normal background is skipped. The context-menu row
         // is painted further below instead.
         if (this.Enabled && !m_showingContextMenu) {
            // Flat-drawn columns always have a white background. Matrix view draws no background
            // here.
            if (m_headerControl.GetColumnDrawStyle(col) ==
                EvteTo.CustomControls.HeaderDrawStyle.Flat) {
               DoDrawBackground(g, rcSubItem, Color.White, selected,
                                order, marginLeft);
            } else if (!m_matrixView) {
               DoDrawBackground(g, rcSubItem, bkcolor, selected,
                                order, marginLeft);

               if (selected) {
                  Color bc = Color.SteelBlue;
                  if (!this.Focused) bc = Color.FromArgb(127, bc);

                  // A cell marked by column or by cell selection on an unselected row gets the
                  // open-sided frame. A selected row gets a full border around the row.
                  if (!item.Selected && (columnSelected || subItemSelected)) {

                     bool firstRowSelected;
                     bool lastRowSelected;
                     if (columnSelected) {
                        firstRowSelected = item.Index == 0;
                        lastRowSelected = item.Index == this.Items.Count - 1;
                     } else {
                        // A single marked cell is closed at the top. It is closed at the bottom
                        // only when the row has no integral lines, because otherwise the frame
                        // continues into the integral rows drawn by DoDrawIntegralSubItem.
                        firstRowSelected = true;
                        lastRowSelected = integralHeight == 0;
                     }

                     DoDrawSelectedColumnBorder(g, rcSubItem, bc,
                                                marginLeft, firstRowSelected,
                                                lastRowSelected);

                  } else {
                     DoDrawBorder(g, rcItem, bc, offsetItem);
                  }
               }
            }

            // The flat-column hint is drawn here when the hovered object links to this cell's
            // object, unless it was already drawn in the reset pass above.
            if (!m_resettingMouseOver &&
                col == m_flatColumnIndex && obj != null &&
                m_mouseOverObj != null &&
                m_mouseOverObj.LinkedObjectsContain(obj)) {
               DoDrawFlatColumnHint(g, item, bkcolor, selected);
            }
         }

         // The context-menu row is filled and framed after everything else so far, which overrides
         // the normal selection drawing.
         if (ShowingContextMenuItem(item)) {
            DoDrawBackground(g, rcSubItem, bkcolor, selected, order,
                             marginLeft);
            DoDrawBorder(g, rcItem, Color.SteelBlue, offsetItem);
         }

         // Draw subitem hint if editable
         if (m_matrixView && !m_showingContextMenu) {
            // In matrix view, the focused, selected row shows the flat-column hint and the
            // current-cell frame. They are skipped while an edit hint is shown for another object,
            // but drawn during a hover reset.
            if (m_enableSubitemSelection &&
                col == m_flatColumnIndex &&
                item.Focused && this.Focused &&
                selected) {
               if (m_inlineEditHintIndex == -1 ||
                   (m_mouseOverObj != null &&
                    m_mouseOverObj != obj || m_resettingMouseOver)) {
                  DoDrawFlatColumnHint(g, item, Color.LightSteelBlue);
               }
            }

            if (m_enableSubitemSelection &&
                col == m_colIndex && item.Focused && this.Focused) {
               if (selected) {
                  if (m_inlineEditHintIndex == -1 ||
                      (m_mouseOverObj != null &&
                       m_mouseOverObj != obj || m_resettingMouseOver)) {
                     DoDrawSubitemHint(g,
                        Rectangle.Inflate(rcSubItem, -1, 0),
                        Color.LightSteelBlue, selected);
                  }
               }
            }

            // The matrix-view hover frame is drawn on the cell whose object is under the mouse in
            // the hinted column.
            if (col == m_inlineEditHintIndex && !m_resettingMouseOver) {
               if ((m_mouseOverObj != null && m_mouseOverObj == obj)) {
                  DoDrawSubitemHint(g,
                     Rectangle.Inflate(rcSubItem, -1, 0),
                     bkcolor, selected);
               }
            }
         }

         // The object takes the cell colors just worked out: the sorted-column color on unselected
         // sorted cells, and gray text when the object or row is disabled.
         if (obj != null) {
            if (!selected && order != SortOrder.None)
               obj.BackColor = m_sortedColumnBackColor;
            else
               obj.BackColor = bkcolor;

            if (obj.Disabled || !enabled)
               obj.ForeColor = SystemColors.GrayText;
            else
               obj.ForeColor = txtcolor;

            // Bounds are set before drawing so that the object's own hit tests and offsets match
            // this paint.
            SetObjectProp(obj, rcSubItem, item.Index, col);
            DoDrawObject(g, obj, col, item);
         } else {
            // Cells without an object draw their text only in text-like column styles. Other
            // styles draw nothing.
            ColumnStyle columnStyle = m_headerControl.GetColumnStyle(col);
            switch (columnStyle) {
            case ColumnStyle.Text:
            case ColumnStyle.SimpleText:
            case ColumnStyle.TimeText:
            case ColumnStyle.StorageText:
            case ColumnStyle.Numeric:
            case ColumnStyle.NumericText:
            case ColumnStyle.Date:
               if (m_headerControl.Disabled(col) || !enabled)
                  txtcolor = SystemColors.GrayText;
               DoDrawString(g, subItem.Text, rcSubItem, columnStyle, txtcolor,
                            col, item);
               break;
            default:
               break;
            }
         }

         // In list mode the current cell of the focused, selected row gets a blue frame, unless an
         // edit hint is shown for another object or cell.
         if (!m_matrixView && !m_showingContextMenu) {
            if (m_enableSubitemSelection && col == m_colIndex && item.Focused &&
                this.Focused) {
               if (selected) {
                  if (m_inlineEditHintIndex == -1 ||
                     (m_mouseOverObj != null &&
                      m_mouseOverObj != obj ||
                      (m_mouseOverSubItem != null &&
                       m_mouseOverSubItem != subItem) ||
                      m_resettingMouseOver)) {
                     DoDrawBorder(g, Rectangle.Inflate(rcSubItem, -1, -1),
                                  Color.Blue, marginLeft);
                  }
               }
            }
         }

         // Grid lines are drawn only under objects, and in list mode only on unselected cells.
         if (m_drawGrid) {
            if (obj != null && (!selected || m_matrixView)) {
               DoDrawGrid(g, rcSubItem, Color.LightGray,
                          item, col, obj);
            }
         }

         // Draw inline edit hint on top of the other objects
         if (!m_matrixView && col == m_inlineEditHintIndex && !m_resettingMouseOver) {
            if ((m_mouseOverObj != null && m_mouseOverObj == obj) ||
                m_mouseOverSubItem == subItem) {
               DoDrawInlineEditHint(g, item,
                  Rectangle.Inflate(rcSubItem, -1, -1), col,
                  objMarginLeft, bkcolor, selected);
            }
         }

         // The ellipsis button is created for the current cell of the focused, selected row when
         // the column is an editable ellipsis column and the cell is enabled.
         if (ColumnsEx[col].TextBoxType == TextBoxType.EllipsisTextBox &&
             ColumnsEx[col].CanEdit &&
             col == m_colIndex) {
            if (enabled && (obj == null || !obj.Disabled)
                && item.Focused && selected
                && m_enableSubitemSelection && this.Focused) {
               CreateEllipsisTextBoxButton(rcSubItem);
            }
         }
      }

      /// <summary>
      /// Updates an object's row, column and bounds only when the rectangle actually changed, then
      /// makes the object visible unless a horizontal scroll is in progress.
      /// </summary>
      private void SetObjectProp(ObjectEx obj, Rectangle rc, int row, int col) {
         if (obj.Bounds.Left != rc.Left ||
              obj.Bounds.Top != rc.Top ||
              obj.Bounds.Width != rc.Width ||
              obj.Bounds.Height != rc.Height) {
            obj.Row = row;
            obj.Col = col;
            obj.Bounds = new Rectangle(rc.Left, rc.Top, rc.Width, rc.Height);
         }

         // During a horizontal scroll objects stay hidden. WM_HSCROLL with SB_ENDSCROLL and
         // HDN_ENDTRACK clear the flag, and the next paint shows them.
         if (!m_horzPosChanging && !obj.Visible)
            obj.Visible = true;
      }

      /// <summary>
      /// Makes the cell under (x, y) the current cell when cell selection is on. Rows treated as
      /// extended items never get a current cell, and the row is repainted only when a column was
      /// hit.
      /// </summary>
      private void ShowSubitemSelection(ListViewItem item, int x, int y) {
         if (m_enableSubitemSelection) {
            m_colIndex = -1;
            if (!IsExtendedItem(item)) {
               Rectangle rc = new Rectangle(0, 0, 0, 0);
               m_colIndex = DoHitTest(item, x, y, ref rc);
               if (m_colIndex != -1) this.Invalidate(item.Bounds);
            }
         }
      }

      /// <summary>
      /// Ends the context-menu highlight by repainting both the previously selected row and the
      /// menu row at once. This runs only while a highlight is showing.
      /// </summary>
      private void InvalidateContextMenuItem() {
         if (m_showingContextMenu) {
            m_showingContextMenu = false;
            if (m_prevSelectedItem != null)
               this.Invalidate(m_prevSelectedItem.Bounds);
            this.Invalidate(m_contextMenuItem.Bounds);
            this.Update();
         }
      }

      public void OnContexMenuClosed(object sender, ToolStripDropDownClosedEventArgs e) {
         InvalidateContextMenuItem();
      }

      // Contex menu
      private bool ShowingContextMenuItem(ListViewItem item) {
         // True only for the row the open context menu was opened on.
         return m_showingContextMenu && m_contextMenuItem != null &&
                item == m_contextMenuItem;
      }

      /// <summary>
      /// Shows the context menu for a WM_CONTEXTMENU message. The row under the point is
      /// highlighted as the menu row without changing the real selection, and ShowingContextMenu
      /// can take over.
      /// </summary>
      private void DoContextMenuEx(IntPtr param) {
         if (m_loading || !m_enableContextMenu)
            return;

         if (!this.Focused) this.Focus();

         // Hover hints are cleared first, so they do not stay drawn under the menu.
         ResetMouseOverObject();
         ResetMouseOverSubItem();

         m_contextMenuItem = null;
         m_showingContextMenu = false;
         m_prevSelectedItem = null;

         Point pt = Point.Empty;
         // lParam holds the point in screen coordinates, x in the low word and y in the high word.
         pt.X = Win32.WinUserCall.LOWORDER(param.ToInt32());
         pt.Y = Win32.WinUserCall.HIGHORDER(param.ToInt32());
         // The message carries a screen point; the row lookup below needs a client point.
         if (pt.X != -1 && pt.Y != -1) pt = this.PointToClient(pt);

         // Clicks on the header strip are ignored. Integral rows are mapped to the row they belong
         // to, so the menu always refers to the parent row.
         if (pt.X != -1 && pt.Y != -1 && pt.Y > m_headerControlHeight) {
            ListViewItem item = DoGetItemAt(pt.X, pt.Y);
            if (item != null) {
               if (IsIntegralItem(item))
                  item = GetIntegralItemParent(item);

               // When a marked column or cell has its own menu, that menu is shown and nothing
               // else happens.
               if (DoShowSelectedColumnContexMenu(item, pt)) return;

               m_contextMenuItem = item;
               m_prevSelectedItem = GetSelectedItem();
               // The highlight is needed only when the menu row differs from the selected row. The
               // selected row is repainted too, so it draws unhighlighted while the menu row shows
               // the selection color.
               if (item != m_prevSelectedItem) {
                  m_showingContextMenu = true;
                  if (m_prevSelectedItem != null) {
                     this.Invalidate(m_prevSelectedItem.Bounds);
                  }
                  this.Invalidate(m_contextMenuItem.Bounds);
                  this.Update();
               }
            } else {
               // On empty space the menu is shown with no row, at the cursor in client
               // coordinates.
               DoShowingContextMenu(null,
                  this.PointToClient(Cursor.Position));
            }
         }

         bool handled = false;

         if (m_contextMenuItem != null) {
            // The cell clicked on becomes the current cell, then the menu event gets a point of
            // (0, 0) because the row is identified by the item.
            ShowSubitemSelection(m_contextMenuItem, pt.X, pt.Y);

            pt.X = 0;
            pt.Y = 0;
            handled = DoShowingContextMenu(m_contextMenuItem, pt);
         }

         // Invalidate context menu items when contex menu is not top-leve
         if (!m_topLevelContextMenu || handled)
            InvalidateContextMenuItem();
      }

      /// <summary>
      /// With UserPaint on, the list draws the rows itself: the visible rows, and in each the
      /// columns in display order.
      /// </summary>
      protected override void OnPaint(PaintEventArgs e) {
         // The whole clip area is filled with the back color before the rows are drawn, so rows
         // that draw nothing leave a plain background.
         base.OnPaint(e);
         e.Graphics.FillRectangle(StockResources.SolidBrush(BackColor), e.ClipRectangle);
         DoPaintItems(e.Graphics, e.ClipRectangle);
      }

      /// <summary>
      /// Without double buffering the native control paints first and the cells are drawn over it.
      /// </summary>
      private void DoPaint(ref Message m) {
         // The native list paints and validates first. The cells are then drawn over the full
         // client area with a new Graphics, because the paint clip is no longer available.
         base.WndProc(ref m);
         using (Graphics g = CreateGraphics()) {
            DoPaintItems(g, ClientRectangle);
         }
      }

      /// <summary>
      /// Draws the visible rows in details view, top row first, stopping at the first row below the
      /// client area. Nothing is drawn while columns are being copied, without a header, in other
      /// views, or with no rows or columns.
      /// </summary>
      private void DoPaintItems(Graphics g, Rectangle clip) {
         SyncColumns();
         if (m_copyingColumns || m_headerControl == null || View != View.Details || Items.Count == 0 || m_columns.Count == 0)
            return;

         // order maps a display position to a column index. For example, if columns 0, 1 and 2
         // have DisplayIndex 2, 0 and 1, order becomes [1, 2, 0], so column 1 is drawn first.
         int[] order = new int[m_columns.Count];
         for (int i = 0; i < order.Length; i++)
            order[i] = i;
         Array.Sort(order, delegate(int a, int b) { return m_columns[a].DisplayIndex.CompareTo(m_columns[b].DisplayIndex); });

         int top = TopItem != null ? TopItem.Index : 0;
         for (int i = top; i < Items.Count; i++) {
            ListViewItem item = Items[i];
            Rectangle rcItem = item.Bounds;
            if (rcItem.Top > ClientRectangle.Bottom)
               break;
            ItemInfo itemInfo = item.Tag as ItemInfo;
            // Integral rows are drawn without the clip test. The display position pos is passed so
            // DoDrawIntegralSubItem can tell when column 0 has been moved.
            if (IsIntegralItem(item)) {
               DoDrawIntegralItemBackground(g, item, rcItem, itemInfo, 0);
               for (int pos = 0; pos < order.Length; pos++)
                  DoDrawIntegralSubItem(g, item, GetSubItemRect(i, order[pos]), order[pos], pos, itemInfo);
               continue;
            }
            // The clip test uses the row together with its integral lines, so a row whose extra
            // lines reach into the clip is still redrawn.
            Rectangle rcFull = rcItem;
            rcFull.Height += GetItemIntegralHeight(item, itemInfo);
            if (!rcFull.IntersectsWith(clip))
               continue;
            for (int pos = 0; pos < order.Length; pos++) {
               int col = order[pos];
               // Rows with fewer subitems than columns leave the missing cells blank.
               if (col < item.SubItems.Count)
                  DoDrawSubItem(g, item, rcItem, item.SubItems[col], GetSubItemRect(i, col), col, 0);
            }
         }
      }

      /// <summary>
      /// Draws the loading text, or the display message of an empty list, over the rows.
      /// </summary>
      private void DoDrawBackground() {
         // Nothing is drawn before the handle exists or while disposing, because CreateGraphics
         // needs a live window.
         if (!IsHandleCreated || m_disposing)
            return;
         string text;
         Font font;
         // While loading, the display message is followed by the progress text and uses the
         // loading font. Once loaded, the message shows only when the list is empty and the
         // message is not empty.
         if (m_loading) {
            text = m_displayMessage + m_loadingProgress;
            font = m_loadingFont;
         } else if (Items.Count == 0 && m_displayMessage.Length > 0) {
            text = m_displayMessage;
            font = Font;
         } else {
            return;
         }
         if (font == null)
            font = Font;

         // The text is centered in the client area below m_gapTop, and the height never goes
         // negative.
         Rectangle rc = new Rectangle(0, m_gapTop, ClientSize.Width, Math.Max(0, ClientSize.Height - m_gapTop));
         StringFormat format = new StringFormat();
         format.Alignment = StringAlignment.Center;
         format.LineAlignment = StringAlignment.Center;
         using (Graphics g = CreateGraphics()) {
            g.DrawString(text, font, StockResources.SolidBrush(SystemColors.GrayText), rc, format);
         }
         format.Dispose();
      }

      /// <summary>
      /// Hands the column's drawing settings to the object in a SubitemInfo and lets it draw.
      /// </summary>
      private void DoDrawObject(Graphics g, ObjectEx obj, int col, ListViewItem item) {
         // Builds a fresh SubitemInfo with this cell's column and row settings each time, so the
         // object never draws with another cell's values.
         ItemInfo itemInfo = item.Tag as ItemInfo;
         SubitemInfo si = new SubitemInfo();
         si.m_antiAliasedText = m_antiAliasedText && m_headerControl.AntiAliasedText(col);
         si.m_centerDraw = m_centerDraw;
         // A radio button is shown when either the column or the row asks for one.
         si.m_hasRadioButton = m_headerControl.HasRadioButton(col) || (itemInfo != null && itemInfo.HasRadioButton);
         si.m_showLines = m_showLines;
         si.m_lastChild = itemInfo != null && itemInfo.LastChildItem;
         // A row with no ItemInfo counts as a root row.
         si.m_root = itemInfo == null || itemInfo.ParentItem == null;
         si.m_hasExpandableSibling = HasExpandableSibling(item);
         si.m_imageOffset = m_headerControl.ImageOffset(col);
         si.m_font = GetSubItemFont(item, col);
         si.m_linkColor = m_useDefaultLinkColor ? Color.FromArgb(0, 102, 255) : m_headerControl.LinkColor(col);
         si.m_imageList = m_headerControl.GetColumnImageList(col);
         // Without a column image list, the list's small image list is used unless its Tag is
         // "dummy". It applies to every column when m_defaultImageColumn is -1, and otherwise only
         // to that column.
         if (si.m_imageList == null && SmallImageList != null && !"dummy".Equals(SmallImageList.Tag) &&
             (m_defaultImageColumn == -1 || m_defaultImageColumn == col))
            si.m_imageList = SmallImageList;
         si.m_imageListEx = m_headerControl.GetColumnImageListEx(col);
         si.m_collapseExpandImageList = m_headerControl.GetCollapseExpandImageList(col);
         si.m_checkBoxImageList = m_headerControl.GetCheckBoxImageList(col);
         si.m_radioButtonImageList = m_headerControl.GetRadioButtonImageList(col);
         si.m_stringAlignment = m_headerControl.GetStringAlignment(col);
         si.m_linkBehavior = m_headerControl.LinkBehavior(col);

         // Check boxes outside a Checkbox-style column take the column's check box images, and
         // image objects that are not check boxes take the radio button images when the column has
         // them.
         if (obj is CheckBoxObject && si.m_checkBoxImageList != null && m_columns[col].ColumnStyle != ColumnStyle.Checkbox)
            si.m_imageList = si.m_checkBoxImageList;
         else if (obj is ImageObject && !(obj is CheckBoxObject) && si.m_radioButtonImageList != null)
            si.m_imageList = si.m_radioButtonImageList;
         // The collapse/expand part runs before CalcOffsets because DoDrawCollapseExpand sets the
         // object's text offset, which the offsets depend on.
         if (IsCollapseExpandColumn(col))
            DoDrawCollapseExpand(g, obj, item, si.m_collapseExpandImageList);

         obj.CalcOffsets(si);
         obj.DoDraw(g, itemInfo, si);
      }

      /// <summary>
      /// True when a sibling of the row (or, for a top row, another top row) has child rows, so
      /// the row is indented like its expandable siblings.
      /// </summary>
      private bool HasExpandableSibling(ListViewItem item) {
         // Scanning stops at the first sibling with children. The row itself is among the group,
         // so a row with children is true by itself.
         foreach (ListViewItem sibling in GroupItems(item)) {
            ItemInfo siblingInfo = sibling.Tag as ItemInfo;
            if (siblingInfo != null && siblingInfo.ChildItemCount > 0)
               return true;
         }
         return false;
      }

      /// <summary>
      /// The rows of a row's group, the row among them: its parent's child rows, or for a top row
      /// the top rows of the list.
      /// </summary>
      private IEnumerable GroupItems(ListViewItem item) {
         // An iterator: rows are produced as the caller asks for them, so HasExpandableSibling can
         // stop early without scanning the whole group.
         ItemInfo itemInfo = item.Tag as ItemInfo;
         ItemInfo parentInfo = itemInfo != null && itemInfo.ParentItem != null ? itemInfo.ParentItem.Tag as ItemInfo : null;
         if (parentInfo != null) {
            foreach (ListViewItem child in parentInfo.ChildItems)
               yield return child;
            yield break;
         }
         // For a top-level row the group is every row without a parent, including rows whose Tag
         // is not an ItemInfo. This scans the whole list.
         foreach (ListViewItem row in Items) {
            ItemInfo rowInfo = row.Tag as ItemInfo;
            if (rowInfo == null || rowInfo.ParentItem == null)
               yield return row;
         }
      }

      /// <summary>
      /// Fills a cell; an unselected cell of the sorted column takes the sorted-column color.
      /// </summary>
      private void DoDrawBackground(Graphics g, Rectangle rc, Color color, bool selected,
                                    SortOrder order, int marginLeft) {
         // marginLeft trims the left side. For example, rc left 100, width 80 and margin 20 fill
         // from x = 120 with width 60. A margin as wide as the cell fills nothing.
         Rectangle rcFill = new Rectangle(rc.Left + marginLeft, rc.Top, rc.Width - marginLeft, rc.Height);
         if (rcFill.Width <= 0)
            return;
         if (!selected && order != SortOrder.None)
            color = m_sortedColumnBackColor;
         // An empty color, such as an unset subitem back color, falls back to the list's back
         // color.
         if (color.IsEmpty)
            color = BackColor;
         g.FillRectangle(StockResources.SolidBrush(color), rcFill);
      }

      private void DoDrawBorder(Graphics g, Rectangle rc, Color color, int offset) {
         // Width and height are reduced by 1 because GDI+ DrawRectangle covers one pixel more than
         // the given size. The offset moves only the left edge in.
         g.DrawRectangle(StockResources.Pen(color), rc.Left + offset, rc.Top, rc.Width - offset - 1, rc.Height - 1);
      }

      /// <summary>
      /// A marked column or cell is framed left and right; the top line closes the first row and
      /// the bottom line the last.
      /// </summary>
      private void DoDrawSelectedColumnBorder(Graphics g, Rectangle rc, Color color, int marginLeft,
                                              bool firstRowSelected, bool lastRowSelected) {
         // The sides are always drawn. The top and bottom lines are added only where the marked
         // run starts and ends, so a marked column reads as one frame across rows.
         Pen pen = StockResources.Pen(color);
         int left = rc.Left + marginLeft;
         int right = rc.Right - 1;
         int bottom = rc.Bottom - 1;
         g.DrawLine(pen, left, rc.Top, left, bottom);
         g.DrawLine(pen, right, rc.Top, right, bottom);
         if (firstRowSelected)
            g.DrawLine(pen, left, rc.Top, right, rc.Top);
         if (lastRowSelected)
            g.DrawLine(pen, left, bottom, right, bottom);
      }

      private void DoDrawSortedColumnBackground(Graphics g, Rectangle rc) {
         g.FillRectangle(StockResources.SolidBrush(m_sortedColumnBackColor), rc);
      }

      /// <summary>
      /// A cell's font: the category font on a category row, else the column's font unless the
      /// row uses its item font, else the subitem's own.
      /// </summary>
      private Font GetSubItemFont(ListViewItem item, int col) {
         ItemInfo itemInfo = item.Tag as ItemInfo;
         // The category font wins on category rows. A column font is ignored on rows styled
         // UseItemFont, and the subitem's own font is the fallback.
         if (IsCategoryItem(item) && m_categoryFont != null)
            return m_categoryFont;
         if (m_columns[col].Font != null && !(itemInfo != null && itemInfo.Style == ItemStyle.UseItemFont))
            return m_columns[col].Font;
         return item.SubItems[col].Font;
      }

      private void DoDrawString(Graphics g, string text, Rectangle rc, ColumnStyle columnStyle,
                                Color color, int col, ListViewItem item) {
         // Empty or null text draws nothing.
         if (String.IsNullOrEmpty(text))
            return;
         if (columnStyle == ColumnStyle.Date)
            Util.StringA.FormatDate(ref text);

         Font font = GetSubItemFont(item, col);

         StringFormat format = new StringFormat();
         // In matrix view the first column is right-aligned. Other columns follow the header
         // alignment. The text stays on one line and is cut with an ellipsis.
         format.Alignment = m_matrixView && col == 0 ? StringAlignment.Far : m_headerControl.GetStringAlignment(col);
         format.LineAlignment = StringAlignment.Center;
         format.FormatFlags = StringFormatFlags.NoWrap;
         format.Trimming = StringTrimming.EllipsisCharacter;
         // 4 pixels of padding on each side. A cell narrower than 8 pixels gets a zero-width text
         // area.
         Rectangle rcText = new Rectangle(rc.Left + 4, rc.Top, Math.Max(0, rc.Width - 8), rc.Height);
         DrawA.DrawString(g, font, text, rcText, color, m_antiAliasedText && m_headerControl.AntiAliasedText(col), format);
         format.Dispose();
      }

      /// <summary>
      /// Matrix view: the cell under the mouse or the selected cell is framed.
      /// </summary>
      private void DoDrawSubitemHint(Graphics g, Rectangle rc, Color color, bool selected) {
         // Selected cells are framed in steel blue. Others use a darker shade of the cell color,
         // or of the list color when the cell color is empty.
         Color frame = selected ? Color.SteelBlue : ControlPaint.Dark(color.IsEmpty ? BackColor : color);
         g.DrawRectangle(StockResources.Pen(frame), rc.Left, rc.Top, rc.Width - 1, rc.Height - 1);
      }

      /// <summary>
      /// Shows that a cell can be edited: a frame, with a drop-down arrow for the combo box
      /// editors and "..." for the ellipsis editor. BeforeInlineEditHint can cancel the hint and
      /// BeforeInlineEditHintType can change the editor kind it shows.
      /// </summary>
      private void DoDrawInlineEditHint(Graphics g, ListViewItem item, Rectangle rc, int col,
                                        int marginLeft, Color color, bool selected) {
         // Both event argument objects are created once and reused on every paint. Their fields
         // are reset before each raise, so a Cancel left over from an earlier cell cannot carry
         // over.
         if (m_beforeInlineEditHintEventArgs == null)
            m_beforeInlineEditHintEventArgs = new BeforeInlineEditHintEventArgs();
         m_beforeInlineEditHintEventArgs.Item = item;
         m_beforeInlineEditHintEventArgs.ColumnIndex = col;
         m_beforeInlineEditHintEventArgs.Cancel = false;
         if (BeforeInlineEditHint != null)
            BeforeInlineEditHint(this, m_beforeInlineEditHintEventArgs);
         if (m_beforeInlineEditHintEventArgs.Cancel)
            return;

         if (m_beforeInlineEditHintTypeEventArgs == null)
            m_beforeInlineEditHintTypeEventArgs = new BeforeInlineEditHintTypeEventArgs();
         m_beforeInlineEditHintTypeEventArgs.Item = item;
         m_beforeInlineEditHintTypeEventArgs.ColumnIndex = col;
         // The hint kind starts as the column's editor type and may be changed by the handler. The
         // switch below uses the changed value.
         m_beforeInlineEditHintTypeEventArgs.TextBoxType = m_columns[col].TextBoxType;
         if (BeforeInlineEditHintType != null)
            BeforeInlineEditHintType(this, m_beforeInlineEditHintTypeEventArgs);

         Rectangle rcHint = new Rectangle(rc.Left + marginLeft, rc.Top, rc.Width - marginLeft, rc.Height);
         // Cells 2 pixels wide or less are too narrow for a frame and get no hint.
         if (rcHint.Width <= 2)
            return;
         Pen pen = StockResources.Pen(selected ? Color.SteelBlue : SystemColors.ControlDark);
         g.DrawRectangle(pen, rcHint.Left, rcHint.Top, rcHint.Width - 1, rcHint.Height - 1);

         switch (m_beforeInlineEditHintTypeEventArgs.TextBoxType) {
         case TextBoxType.ComboBox:
         case TextBoxType.TextComboBox:
         case TextBoxType.AutoSuggestComboBox: {
               // The arrow is a small downward triangle 8 pixels in from the right edge. For
               // rcHint with right 200, top 10 and height 20, x = 192 and y = 19, giving the
               // points (189,19), (196,19) and (192,23).
               int x = rcHint.Right - 8;
               int y = rcHint.Top + rcHint.Height / 2 - 1;
               g.FillPolygon(StockResources.SolidBrush(SystemColors.ControlText),
                  new Point[] { new Point(x - 3, y), new Point(x + 4, y), new Point(x, y + 4) });
            }
            break;
         case TextBoxType.EllipsisTextBox:
            // "..." is drawn in a strip ELLIPSIS_BUTTON_WIDTH wide at the right end of the cell,
            // where the ellipsis button will sit.
            g.DrawString("...", Font, StockResources.SolidBrush(SystemColors.ControlText),
               new RectangleF(rcHint.Right - ELLIPSIS_BUTTON_WIDTH, rcHint.Top, ELLIPSIS_BUTTON_WIDTH, rcHint.Height));
            break;
         }
      }

      /// <summary>
      /// Matrix view: the row's cell in the flat column is highlighted.
      /// </summary>
      private void DoDrawFlatColumnHint(Graphics g, ListViewItem item, Color color, bool selected) {
         // A flat-column index outside the column range draws nothing.
         if (m_flatColumnIndex < 0 || m_flatColumnIndex >= m_columns.Count)
            return;
         Rectangle rc = GetSubItemRect(item.Index, m_flatColumnIndex);
         // The fill uses alpha 96, so the cell's own content shows through.
         g.FillRectangle(StockResources.SolidBrush(Color.FromArgb(96, color)), rc);
         if (selected)
            g.DrawRectangle(StockResources.Pen(Color.SteelBlue), rc.Left, rc.Top, rc.Width - 1, rc.Height - 1);
      }

      private void DoDrawFlatColumnHint(Graphics g, ListViewItem item, Color color) {
         DoDrawFlatColumnHint(g, item, color, true);
      }

      /// <summary>
      /// Grid lines on the right and bottom of a cell, below all of a wrapped object's lines.
      /// </summary>
      private void DoDrawGrid(Graphics g, Rectangle rc, Color color, ListViewItem item, int col, ObjectEx obj) {
         // The bottom line sits below all of a wrapped object's extra lines, so the grid encloses
         // the whole object.
         int bottom = rc.Bottom - 1 + (obj != null ? obj.GetObjectIntegralHeight() : 0);
         Pen pen = StockResources.Pen(color);
         g.DrawLine(pen, rc.Right - 1, rc.Top, rc.Right - 1, bottom);
         g.DrawLine(pen, rc.Left, bottom, rc.Right - 1, bottom);
      }

      /// <summary>
      /// The cell's rectangle in client coordinates; column 0 gives only its own cell, not the row.
      /// </summary>
      public Rectangle GetSubItemRect(int row, int col) {
         // The left edge is the row's left plus the widths of all columns shown before this one.
         // For example, with widths 50, 80 and 60 and DisplayIndex 0, 2 and 1, column 1 starts 50
         // + 60 = 110 pixels in.
         Rectangle rcItem = Items[row].Bounds;
         int left = rcItem.Left;
         ColumnHeader column = Columns[col];
         foreach (ColumnHeader other in Columns) {
            if (other.DisplayIndex < column.DisplayIndex)
               left += other.Width;
         }
         return new Rectangle(left, rcItem.Top, column.Width, rcItem.Height);
      }

      public void InvalidateColumn(int col) {
         if (Items.Count == 0 || col < 0 || col >= Columns.Count)
            return;
         // The column's x range is taken from the top row's cell and invalidated over the full
         // client height, so every visible row of the column repaints.
         Rectangle rc = GetSubItemRect(TopItem != null ? TopItem.Index : 0, col);
         this.Invalidate(new Rectangle(rc.Left, 0, rc.Width, ClientSize.Height));
      }

      /// <summary>
      /// A row counts as selected when it or the row its integral row belongs to is selected.
      /// </summary>
      private bool Selected(int index) {
         // row is an index into Items and must be in range.
         ListViewItem item = Items[index];
         return item.Selected || CheckIntegralItem(item).Selected;
      }

      public bool InEditMode() {
         return m_textBox != null || m_comboBox != null;
      }

      /// <summary>
      /// Returns the sorted column and its order, or -1 with SortOrder.None.
      /// </summary>
      private int GetSortedColumn(ref SortOrder order) {
         // The first column with a sort order is taken to be the sorted column.
         for (int i = 0; i < m_columns.Count; i++) {
            if (m_columns[i].SortOrder != SortOrder.None) {
               order = m_columns[i].SortOrder;
               return i;
            }
         }
         order = SortOrder.None;
         return -1;
      }

      private static Point PointFromLParam(IntPtr lParam) {
         // The low word is x and the high word is y, in client coordinates for the mouse messages
         // this is used with.
         int value = lParam.ToInt32();
         return new Point(Win32.WinUserCall.LOWORDER(value), Win32.WinUserCall.HIGHORDER(value));
      }

      private ListViewItem DoGetItemAt(int x, int y) {
         return GetItemAt(x, y);
      }

      private ListViewItem GetSelectedItem() {
         if (SelectedIndices.Count == 0)
            return null;
         // Only the first selected index is used, mapped from an integral row to the row it
         // belongs to.
         return CheckIntegralItem(Items[SelectedIndices[0]]);
      }

      /// <summary>
      /// The number of selected rows, integral rows not counted.
      /// </summary>
      private int MultipleItemsSelection() {
         // Counts only real rows, so a row selected together with its integral lines counts once.
         int count = 0;
         foreach (int index in SelectedIndices) {
            if (!IsIntegralItem(Items[index]))
               count++;
         }
         return count;
      }

      private void RemoveSelections(ListViewItem keep = null) {
         // Walks backward because deselecting removes entries from SelectedIndices. The i < Count
         // check guards against the collection shrinking by more than one in a step. A row equal
         // to keep, directly or through its integral line, stays selected.
         for (int i = SelectedIndices.Count - 1; i >= 0; i--) {
            if (i < SelectedIndices.Count && CheckIntegralItem(Items[SelectedIndices[i]]) != keep)
               Items[SelectedIndices[i]].Selected = false;
         }
      }

      /// <summary>
      /// Selects a row as a click does, raising BeforeSelect (cancelable) and AfterSelect. Shift
      /// extends the selection, Ctrl toggles the row, in a multi-select list.
      /// </summary>
      private bool DoSelectItem(ListViewItem item) {
         ListViewItem itemOld = GetSelectedItem();
         // Clicking the row that is already the only selection does nothing and raises no events,
         // unless m_alwaysFireBeforeAfterSelectEvent is set.
         if (item.Selected && item == itemOld && SelectedIndices.Count == 1 && !m_alwaysFireBeforeAfterSelectEvent)
            return true;

         ListViewCancelEventArgs ce = new ListViewCancelEventArgs();
         ce.ItemOld = itemOld;
         ce.ItemNew = item;
         if (BeforeSelect != null)
            BeforeSelect(this, ce);
         if (ce.Cancel)
            return false;

         Keys modifiers = ModifierKeys;
         // Shift selects the range between the focused row and the clicked row. For example,
         // focused row 3 and clicked row 7 leave rows 3 to 7 selected and everything else cleared.
         if (MultiSelect && (modifiers & Keys.Shift) != 0 && FocusedItem != null) {
            int from = Math.Min(FocusedItem.Index, item.Index);
            int to = Math.Max(FocusedItem.Index, item.Index);
            RemoveSelections();
            for (int i = from; i <= to; i++)
               Items[i].Selected = true;
         } else if (MultiSelect && (modifiers & Keys.Control) != 0) {
            item.Selected = !item.Selected;
         } else {
            // A plain click clears every other selection while keeping this row, so it is not
            // deselected and then reselected.
            RemoveSelections(item);
            item.Selected = true;
         }
         // The clicked row always takes focus, which makes it the anchor for the next Shift+click.
         item.Focused = true;
         m_clickedItem = item;

         ListViewEventArgs e = new ListViewEventArgs();
         e.Item = item;
         if (AfterSelect != null)
            AfterSelect(this, e);
         return true;
      }

      /// <summary>
      /// Keys the list handles itself; the others go to the native control. Returns false when the
      /// key was used here.
      /// </summary>
      private bool DoProcessKeydown(ref Message m) {
         // The key code is in the low word of wParam.
         Keys key = (Keys)(m.WParam.ToInt32() & 0xFFFF);
         bool ctrl = (ModifierKeys & Keys.Control) != 0;
         ListViewItem item = GetSelectedItem();
         // Without a selection, the focused row is used, mapped from an integral row to the row it
         // belongs to.
         if (item == null)
            item = FocusedItem != null ? CheckIntegralItem(FocusedItem) : null;

         switch (key) {
         case Keys.F2:
            if (item != null && m_enableRename) {
               // F2 edits the default inline-edit column when one is set, otherwise the current
               // cell. With neither set, the key goes to the native list.
               int col = m_defaultInlineEditColumnIndex != -1 ? m_defaultInlineEditColumnIndex : m_colIndex;
               if (col != -1) {
                  EditSubItem(item, col);
                  return false;
               }
            }
            break;
         case Keys.Space:
            if (item != null) {
               // Space toggles a check box in the default image column or the current cell, but
               // only when that cell holds a CheckBoxObject.
               int col = m_defaultImageColumnIndex != -1 ? m_defaultImageColumnIndex : m_colIndex;
               if (col != -1 && col < item.SubItems.Count && GetObject(item.SubItems[col]) is CheckBoxObject) {
                  DoCheckBoxClicked(item, col);
                  return false;
               }
            }
            break;
         case Keys.Delete:
            if (m_enableDelete && SelectedItems.Count > 0 && !m_loading) {
               // The selection is copied first because removing rows changes SelectedItems while
               // it is being walked. Integral rows and rows already removed from this list are
               // skipped.
               ListViewItem[] items = new ListViewItem[SelectedItems.Count];
               SelectedItems.CopyTo(items, 0);
               foreach (ListViewItem selected in items) {
                  if (!IsIntegralItem(selected) && selected.ListView == this)
                     RemoveItem(selected, true);
               }
               return false;
            }
            break;
         case Keys.C:
            if (ctrl) {
               DoClipboardCopy();
               return false;
            }
            break;
         case Keys.I:
            if (ctrl && m_enableShowInViewColor) {
               m_showInViewColor = !m_showInViewColor;
               this.Invalidate();
               return false;
            }
            break;
         case Keys.Add:
         case Keys.Oemplus:
         case Keys.Right:
         case Keys.Subtract:
         case Keys.OemMinus:
         case Keys.Left:
            if (item != null && !ctrl) {
               ItemInfo itemInfo = item.Tag as ItemInfo;
               // Plus and Right expand, and Minus and Left collapse. The key is used only when it
               // would change a row with children. Otherwise it falls through, so the native list
               // can still move the focus.
               bool expand = key == Keys.Add || key == Keys.Oemplus || key == Keys.Right;
               if (itemInfo != null && itemInfo.ChildItemCount > 0 && itemInfo.Expanded != expand) {
                  SetItemExpandState(item, expand);
                  return false;
               }
            }
            break;
         }

         // Keys not used here reach the native list, and true tells WndProc to go on with its
         // keydown handling.
         base.WndProc(ref m);
         return true;
      }

      private bool DoProcessVScroll(ref Message m) {
         // The native list scrolls first, so the objects and in-view indices are updated for the
         // new position. It always returns true.
         base.WndProc(ref m);
         ShowHideObjects();
         SetInViewItemsIndices(false);
         return true;
      }

      /// <summary>
      /// Tracks the object and cell under the mouse: links get their hover state, and an editable
      /// cell shows the inline edit hint.
      /// </summary>
      private void DoMouseMove(ref Message m) {
         // Hover is not tracked while loading or while the mouse is over a sizing area.
         if (m_loading || m_hitTestSizing != Win32.HitTestSizing.None)
            return;

         Point pt = PointFromLParam(m.LParam);
         ListViewItem item = DoGetItemAt(pt.X, pt.Y);
         int col = -1;
         ObjectEx obj = null;
         ListViewItem.ListViewSubItem subItem = null;
         if (item != null) {
            // Hover works on the row an integral line belongs to, so the object and edit hint
            // follow the parent row.
            item = CheckIntegralItem(item);
            Rectangle rc = Rectangle.Empty;
            col = DoHitTest(item, pt.X, pt.Y, ref rc);
            if (col != -1) {
               subItem = item.SubItems[col];
               obj = GetObject(subItem);
            }
         }

         // Leaving an object or cell clears its hover state before anything new is recorded.
         if (obj != m_mouseOverObj)
            ResetMouseOverObject();
         if (subItem != m_mouseOverSubItem)
            ResetMouseOverSubItem();
         if (obj == null && subItem == null)
            return;

         // The object becomes hovered only when it reports a hit part under the mouse.
         if (obj != null && obj.OnMouseMove(pt.X, pt.Y) != ObjectHitTest.NoWhere)
            m_mouseOverObj = obj;

         // The edit hint is set only once per cell, because m_mouseOverSubItem stays set until the
         // mouse leaves it, so the row is not repainted on every move.
         if (m_mouseOverSubItem == null && CanEditSubItem(item, col)) {
            m_mouseOverSubItem = subItem;
            m_inlineEditHintIndex = col;
            if (obj != null)
               m_mouseOverObj = obj;
            this.Invalidate(item.Bounds);
         }

         // Objects with their own tooltip text set it on the list's tooltip. Otherwise any
         // leftover text is cleared, which hides the tooltip.
         if (obj != null && obj.UsesCustomToolTip) {
            if (m_tooltip.GetToolTip(this) != obj.CustomToolTipText)
               m_tooltip.SetToolTip(this, obj.CustomToolTipText);
         } else if (m_tooltip.GetToolTip(this).Length > 0) {
            m_tooltip.SetToolTip(this, string.Empty);
         }
      }

      /// <summary>
      /// A click selects the row (with Before/AfterSelect) and acts on the object under it:
      /// expand button, check box, radio button, image or link. Ctrl+click on a cell of an
      /// unselected row marks the cell.
      /// </summary>
      private void DoLButtonDown(ref Message m) {
         // Clicks are ignored while loading. The list takes focus first, so selection colors are
         // drawn as focused.
         if (m_loading)
            return;
         if (!this.Focused)
            this.Focus();

         Point pt = PointFromLParam(m.LParam);
         ListViewItem item = DoGetItemAt(pt.X, pt.Y);
         if (item == null) {
            // A click on empty space clears the current cell, and also the selection when
            // m_removeSelectionOnClick is set.
            if (m_removeSelectionOnClick)
               RemoveSelections();
            m_colIndex = -1;
            return;
         }
         item = CheckIntegralItem(item);

         Rectangle rc = Rectangle.Empty;
         int col = DoHitTest(item, pt.X, pt.Y, ref rc);
         bool ctrl = (ModifierKeys & Keys.Control) != 0;
         // Ctrl+click marks or unmarks one cell, only in rows that are not selected and are not
         // extended items. The row is repainted and not selected.
         if (ctrl && col != -1 && m_canSelectSubItem && !item.Selected && !IsExtendedItem(item)) {
            m_columns[col].ToggleSelectedListViewItemIndex(item.Index);
            this.Invalidate(GetIntegralItemRect(item));
            return;
         }

         // A click on the expand button area of a row with children toggles it before the object
         // sees the click.
         if (col != -1 && IsCollapseExpandColumn(col) &&
             GetCollapseExpandRect(item, GetSubItemRect(item.Index, col)).Contains(pt)) {
            ItemInfo itemInfo = item.Tag as ItemInfo;
            if (itemInfo != null && itemInfo.ChildItemCount > 0) {
               SetItemExpandState(item, !itemInfo.Expanded);
               return;
            }
         }

         ObjectEx obj = col != -1 ? GetObject(item.SubItems[col]) : null;
         // On an enabled row, the object's hit result decides the action, and each of these cases
         // ends the click without selecting the row. Any other result falls through to selection.
         if (obj != null && ItemEnabled(item)) {
            switch (obj.OnLButtonDown(pt.X, pt.Y)) {
            case ObjectHitTest.OnCollapseExpand:
               SetItemExpandState(item, !GetItemExpandState(item));
               return;
            case ObjectHitTest.OnCheckBox:
            case ObjectHitTest.OnCheckBoxEx:
               DoCheckBoxClicked(item, col);
               return;
            case ObjectHitTest.OnRadioButton:
               DoRadioButtonClicked(item, col);
               return;
            case ObjectHitTest.OnImage:
               // In a radio button column, a click on the image picks the radio button.
               if (m_headerControl.HasRadioButton(col)) {
                  DoRadioButtonClicked(item, col);
                  return;
               }
               obj.OnLButtonUp(pt.X, pt.Y);
               OnImageClicked(obj as ImageObject);
               if (ImageClicked != null)
                  ImageClicked(obj);
               this.Invalidate(GetSubItemRect(item.Index, col));
               return;
            case ObjectHitTest.OnLink:
               return;
            }
         }

         // Category rows are never selected. The current cell is set only when the selection was
         // not cancelled.
         if (!IsCategoryItem(item) && DoSelectItem(item))
            ShowSubitemSelection(item, pt.X, pt.Y);
      }

      private bool CanRemoveSelectionOnClick(ref Message m) {
         Point pt = PointFromLParam(m.LParam);
         // False only for a click on empty space without m_removeSelectionOnClick, which makes
         // WndProc drop the double-click.
         return m_removeSelectionOnClick || DoGetItemAt(pt.X, pt.Y) != null;
      }

      /// <summary>
      /// A double-click toggles a row with child rows, or starts editing an editable cell.
      /// </summary>
      private void DoLButtonDblClick(ref Message m) {
         Point pt = PointFromLParam(m.LParam);
         ListViewItem item = DoGetItemAt(pt.X, pt.Y);
         if (item == null)
            return;
         item = CheckIntegralItem(item);
         Rectangle rc = Rectangle.Empty;
         int col = DoHitTest(item, pt.X, pt.Y, ref rc);
         ObjectEx obj = col != -1 ? GetObject(item.SubItems[col]) : null;
         // The object's own expand hit wins, then a row with children toggles when the
         // double-click is outside any cell or in the tree column.
         if (obj != null && obj.OnLButtonDblClick(pt.X, pt.Y) == ObjectHitTest.OnCollapseExpand) {
            SetItemExpandState(item, !GetItemExpandState(item));
            return;
         }
         ItemInfo itemInfo = item.Tag as ItemInfo;
         if (itemInfo != null && itemInfo.ChildItemCount > 0 &&
             (col == -1 || IsCollapseExpandColumn(col))) {
            SetItemExpandState(item, !itemInfo.Expanded);
            return;
         }
         // Any other editable cell opens its editor. Ellipsis cells are skipped because WndProc
         // opens them after this returns.
         if (col != -1 && m_columns[col].TextBoxType != TextBoxType.EllipsisTextBox && CanEditSubItem(item, col))
            EditSubItem(item, col);
      }

      private void DoRButtonDown(ref Message m) {
         // Right-click changes the selection only when that option is on and the row is not
         // already selected, so right-clicking inside a multiple selection keeps it.
         if (m_loading || !m_changeSelectionOnRightClick)
            return;
         Point pt = PointFromLParam(m.LParam);
         ListViewItem item = DoGetItemAt(pt.X, pt.Y);
         if (item == null)
            return;
         item = CheckIntegralItem(item);
         if (!item.Selected && !IsCategoryItem(item) && DoSelectItem(item))
            ShowSubitemSelection(item, pt.X, pt.Y);
      }

      /// <summary>
      /// A click on a control embedded in a cell selects the cell's row.
      /// </summary>
      private void DoParentNotify(ref Message m) {
         // For WM_PARENTNOTIFY, the low word of wParam is the child's event and lParam is the
         // point in this list's client coordinates. Only left and right button presses are acted
         // on.
         int msg = m.WParam.ToInt32() & 0xFFFF;
         if (msg != Win32.WinUserCall.WM_LBUTTONDOWN && msg != 0x0204)  // WM_RBUTTONDOWN
            return;
         Point pt = PointFromLParam(m.LParam);
         ListViewItem item = DoGetItemAt(pt.X, pt.Y);
         if (item != null) {
            item = CheckIntegralItem(item);
            if (!item.Selected && !IsCategoryItem(item))
               DoSelectItem(item);
         }
      }

      /// <summary>
      /// Raises ShowingContextMenu; a handler takes over by setting Cancel. Otherwise the list's
      /// own menu is shown. Returns true when the handler took over.
      /// </summary>
      private bool DoShowingContextMenu(ListViewItem item, Point pt) {
         // When a handler sets Cancel, the list's own menu is not shown and true is returned.
         ContextMenuEventArgs e = new ContextMenuEventArgs();
         e.Item = item;
         e.Location = pt;
         if (ShowingContextMenu != null) {
            ShowingContextMenu(this, e);
            if (e.Cancel)
               return true;
         }

         // A new menu is built on every call. Its Closed handler ends the context-menu row
         // highlight, and it opens at the cursor rather than at pt.
         ContextMenuStrip cms = new ContextMenuStripEx();
         AddDefaultContextMenu(cms);
         OnBeforeShowingContextMenu(cms);
         cms.Closed += new ToolStripDropDownClosedEventHandler(OnContexMenuClosed);
         cms.Show(this, PointToClient(Cursor.Position));
         return false;
      }

      /// <summary>
      /// Checks a radio button and unchecks the others of its group: the rows with the same
      /// parent. Before/AfterRadioButtonStateChanged are raised; Before can cancel.
      /// </summary>
      private void DoRadioButtonClicked(ListViewItem item, int col) {
         ObjectEx obj = GetObject(item.SubItems[col]);
         // Disabled radio buttons and ones already checked ignore the click, so no events are
         // raised.
         if (obj == null || obj.Disabled || obj.ImageIndex == (int)RadioButtonState.Checked)
            return;

         RadioButtonStateChangedEventArgs e = new RadioButtonStateChangedEventArgs();
         e.Object = obj;
         e.Item = item;
         e.State = RadioButtonState.Checked;
         // The protected handler runs before the public event, and either can set Cancel.
         OnBeforeRadioButtonStateChanged(this, e);
         if (BeforeRadioButtonStateChanged != null)
            BeforeRadioButtonStateChanged(this, e);
         if (e.Cancel)
            return;

         CheckRadioButton(item, col);
         OnAfterRadioButtonStateChanged(this, e);
         if (AfterRadioButtonStateChanged != null)
            AfterRadioButtonStateChanged(this, e);
         this.Invalidate();
      }

      /// <summary>
      /// A radio button's state is its object's image index in the column's radio button strip.
      /// Checking one unchecks its group, with their child rows, and with PropagateCheckboxStates
      /// checks the parent row's radio button in its own group.
      /// </summary>
      private void CheckRadioButton(ListViewItem item, int col) {
         // Checks this row's radio button, then unchecks every other row of its group together
         // with their child rows. With propagation on it goes up through the parents, so a chain
         // from a child to the top ends with one checked button per level.
         ObjectEx obj = col < item.SubItems.Count ? GetObject(item.SubItems[col]) : null;
         if (obj == null || obj.Disabled)
            return;
         obj.ImageIndex = (int)RadioButtonState.Checked;
         // The cached copy of the subitem is refreshed after each state change.
         UpdateCachedSubItem(item, col);

         ItemInfo itemInfo = item.Tag as ItemInfo;
         ListViewItem parent = itemInfo != null ? itemInfo.ParentItem : null;
         foreach (ListViewItem sibling in GroupItems(item)) {
            if (sibling != item)
               UncheckRadioButtons(sibling, col);
         }
         if (parent != null && m_propagateCheckboxStates)
            CheckRadioButton(parent, col);
      }

      private void UncheckRadioButtons(ListViewItem item, int col) {
         ObjectEx obj = col < item.SubItems.Count ? GetObject(item.SubItems[col]) : null;
         // Each affected row's cache is refreshed only when the state really changes. Child rows
         // are walked only with propagation on.
         if (obj != null && !obj.Disabled && obj.ImageIndex != (int)RadioButtonState.UnChecked) {
            obj.ImageIndex = (int)RadioButtonState.UnChecked;
            UpdateCachedSubItem(item, col);
         }
         ItemInfo itemInfo = item.Tag as ItemInfo;
         if (itemInfo != null && itemInfo.ChildItemCount > 0 && m_propagateCheckboxStates) {
            foreach (ListViewItem child in itemInfo.ChildItems)
               UncheckRadioButtons(child, col);
         }
      }

      private static int GetItemLevel(ListViewItem item) {
         // The depth is the number of parent links up to a top row. A top row is 0 and its child
         // is 1.
         int level = 0;
         ItemInfo itemInfo = item.Tag as ItemInfo;
         while (itemInfo != null && itemInfo.ParentItem != null) {
            level++;
            itemInfo = itemInfo.ParentItem.Tag as ItemInfo;
         }
         return level;
      }

      private bool IsCollapseExpandColumn(int col) {
         return m_collapseExpandColumn != null && m_collapseExpandColumn.Index == col;
      }

      /// <summary>
      /// The expand button of a row in the tree column, indented by the row's depth.
      /// </summary>
      private Rectangle GetCollapseExpandRect(ListViewItem item, Rectangle rcCell) {
         // A row at depth 2 has its button at rcCell.Left + 2 * TREE_INDENT, one indent wide and
         // as tall as the cell.
         return new Rectangle(rcCell.Left + GetItemLevel(item) * TREE_INDENT, rcCell.Top, TREE_INDENT, rcCell.Height);
      }

      /// <summary>
      /// Indents the tree cell's object by the row's depth and draws the expand button of a row
      /// with child rows from the column's collapse/expand strip: the first image for a collapsed
      /// row, the second for an expanded one.
      /// </summary>
      private void DoDrawCollapseExpand(Graphics g, ObjectEx obj, ListViewItem item, ImageList images) {
         Rectangle rcButton = GetCollapseExpandRect(item, obj.Bounds);
         // The text offset is set even for rows without children, so their text lines up with
         // siblings that have a button.
         obj.OffsetText = rcButton.Right - obj.Bounds.Left;
         ItemInfo itemInfo = item.Tag as ItemInfo;
         // No button is drawn without children, without an image list, or when the list has fewer
         // than two images.
         if (itemInfo == null || itemInfo.ChildItemCount == 0 || images == null || images.Images.Count < 2)
            return;

         Size size = images.ImageSize;
         g.DrawImage(images.Images[itemInfo.Expanded ? 1 : 0], rcButton.Left + (rcButton.Width - size.Width) / 2,
                     rcButton.Top + (rcButton.Height - size.Height) / 2, size.Width, size.Height);
      }

      private bool CanEditSubItem(ListViewItem item, int col) {
         // Out-of-range columns, and rows with too few subitems, can never be edited.
         if (item == null || col < 0 || col >= m_columns.Count || col >= item.SubItems.Count)
            return false;
         ObjectEx obj = GetObject(item.SubItems[col]);
         // Editing needs an editable, enabled, visible column with an editor type, an enabled row
         // that is not an extended item, and no disabled object or embedded control in the cell.
         return m_columns[col].CanEdit && m_columns[col].TextBoxType != TextBoxType.None &&
                !m_columns[col].Disabled && !m_columns[col].Hidden && ItemEnabled(item) && !IsExtendedItem(item) &&
                (obj == null || (!obj.Disabled && !obj.HasControl));
      }

      /// <summary>
      /// Opens the column's editor over a cell. BeginEdit can cancel, and can hand the combo box
      /// its choices in UserData. The ellipsis column raises EllipsisTextBoxEdit instead.
      /// </summary>
      private void EditSubItem(ListViewItem item, int col) {
         if (!CanEditSubItem(item, col) || m_loading)
            return;
         // Any open editor is closed before a new one opens. The row is then checked again,
         // because it may no longer belong to this list.
         RemoveTextBox();
         if (item.ListView != this)
            return;
         // The ellipsis editor is opened through the button click handler with m_colIndex set to
         // this column for the call, and the current cell is restored afterwards.
         if (m_columns[col].TextBoxType == TextBoxType.EllipsisTextBox) {
            int colIndex = m_colIndex;
            m_colIndex = col;
            OnEllipsisTextBoxButtonClick(this, EventArgs.Empty);
            m_colIndex = colIndex;
            return;
         }

         m_labelEditEventArgsEx = new LabelEditEventArgsEx();
         m_labelEditEventArgsEx.Item = item;
         m_labelEditEventArgsEx.SubItem = item.SubItems[col];
         // The label starts as the cell text. BeginEdit can change it, attach a tag and choices,
         // or cancel.
         m_labelEditEventArgsEx.Label = GetSubItemText(item, col);
         m_labelEditEventArgsEx.Tag = m_headerControl.Tag(col);
         if (BeginEdit != null)
            BeginEdit(this, m_labelEditEventArgsEx);
         if (m_labelEditEventArgsEx.CancelEdit)
            return;

         m_textBoxItem = item;
         m_textBoxSubItem = item.SubItems[col];
         m_textBoxIndex = col;
         m_textBoxTag = m_labelEditEventArgsEx.Tag;
         // The row is scrolled into view before the cell rectangle is read, so the editor lands on
         // the visible cell.
         item.EnsureVisible();
         Rectangle rc = GetSubItemRect(item.Index, col);
         ObjectEx obj = GetObject(item.SubItems[col]);
         // In the tree column the editor starts after the indent and expand button.
         if (obj != null && obj.OffsetText > 0)
            rc = new Rectangle(rc.Left + obj.OffsetText, rc.Top, rc.Width - obj.OffsetText, rc.Height);

         Control editor;
         TextBoxType type = m_columns[col].TextBoxType;
         if (type == TextBoxType.TextBox) {
            m_textBox = new TextBoxEx(new TextBoxExEndEdit(OnEditorEndEdit));
            m_textBox.MaxLength = m_maxLengthInlineEditing;
            m_textBox.Multiline = m_columns[col].HasMultiLineText;
            m_textBox.Text = m_labelEditEventArgsEx.Label;
            editor = m_textBox;
         } else {
            m_comboBox = new ComboBoxEx(new ComboBoxExEndEdit(OnEditorEndEdit));
            m_comboBox.DropDownStyle = type == TextBoxType.ComboBox ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown;
            IEnumerable choices = m_labelEditEventArgsEx.UserData as IEnumerable;
            // A string is IEnumerable of its characters, so a string in UserData is not used as a
            // choice list.
            if (choices != null && !(choices is string)) {
               foreach (object choice in choices)
                  m_comboBox.Items.Add(choice);
            }
            if (type == TextBoxType.AutoSuggestComboBox || m_comboBoxAutoSuggest) {
               m_comboBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
               m_comboBox.AutoCompleteSource = AutoCompleteSource.ListItems;
            }
            m_comboBox.SelectedIndexChanged += new EventHandler(OnComboBoxSelectedIndexChanged);
            m_comboBox.SelectionChangeCommitted += new EventHandler(OnComboBoxSelectionChangeCommitted);
            int index = m_comboBox.FindStringExact(m_labelEditEventArgsEx.Label);
            // A drop-down list can only show a text that is among its items, so the current label
            // is added when it is missing.
            if (index == -1 && m_comboBox.DropDownStyle == ComboBoxStyle.DropDownList)
               index = m_comboBox.Items.Add(m_labelEditEventArgsEx.Label);
            if (index != -1)
               m_comboBox.SelectedIndex = index;
            else if (m_comboBox.DropDownStyle != ComboBoxStyle.DropDownList)
               m_comboBox.Text = m_labelEditEventArgsEx.Label;
            editor = m_comboBox;
         }
         // The editor takes the cell's font, is placed over the cell and gets focus, which ends
         // edit mode only through OnEditorEndEdit or RemoveTextBox.
         editor.Font = item.SubItems[col].Font;
         editor.Bounds = rc;
         this.Controls.Add(editor);
         editor.Focus();
      }

      private void OnComboBoxSelectedIndexChanged(object sender, EventArgs e) {
         if (CBSelectedIndexChanged != null)
            CBSelectedIndexChanged(this);
      }

      private void OnComboBoxSelectionChangeCommitted(object sender, EventArgs e) {
         // Reports the committed choice with the row, subitem and tag of the open edit. The label
         // is the selected item's text, or the typed text when nothing is selected.
         if (CBSelectedChangedCommited != null && m_comboBox != null) {
            CBSelectedChangedCommitedEventArgsEx args = new CBSelectedChangedCommitedEventArgsEx();
            args.Item = m_textBoxItem;
            args.SubItem = m_textBoxSubItem;
            args.Tag = m_textBoxTag;
            args.Label = m_comboBox.SelectedItem != null ? m_comboBox.SelectedItem.ToString() : m_comboBox.Text;
            CBSelectedChangedCommited(this, args);
         }
      }

      /// <summary>
      /// The editor ends with Escape (cancel), or Return, Tab or focus loss (commit). A commit is
      /// checked by ValidateEditValue when the column asks for it, and then by EndEdit; either can
      /// refuse with CancelEdit, which keeps the editor open. Returns true when the editor closed.
      /// </summary>
      private bool OnEditorEndEdit(string text, Keys keyData) {
         // Called by the editor when it ends. With no open edit it just reports the editor as
         // closed.
         if (!InEditMode() || m_textBoxItem == null)
            return true;
         m_textBoxKeyData = keyData;
         if (keyData == Keys.Escape) {
            m_escapeEdit = true;
            RemoveTextBox();
            return true;
         }
         m_escapeEdit = false;

         // Handlers see the typed text in Label and may replace it, and CancelEdit is cleared
         // first so an earlier refusal does not stick.
         m_labelEditEventArgsEx.Label = text;
         m_labelEditEventArgsEx.CancelEdit = false;
         if (m_columns[m_textBoxIndex].ValidateValue && ValidateEditValue != null) {
            ValidateEditValue(this, m_labelEditEventArgsEx);
            if (m_labelEditEventArgsEx.CancelEdit)
               return false;
         }
         if (EndEdit != null) {
            EndEdit(this, m_labelEditEventArgsEx);
            if (m_labelEditEventArgsEx.CancelEdit)
               return false;
         }

         // The row, column and label are copied before RemoveTextBox, because it clears the edit
         // fields.
         ListViewItem item = m_textBoxItem;
         int col = m_textBoxIndex;
         string label = m_labelEditEventArgsEx.Label;
         RemoveTextBox();
         // The cell changes only when the text is different and, unless the column allows
         // duplicates, no other row in the column already has it. Otherwise the edit is dropped
         // without notice.
         if (label != GetSubItemText(item, col) &&
             (m_headerControl.AllowDuplicateText(col) || !ColumnContainsText(col, label)))
            SetSubItemText(item, col, label);

         // OF_ENDEDIT with 0x800C runs the follow-up once the editor is gone.
         Win32.WinUserCall.PostMessage(Handle, 0x800A, 0x800C, IntPtr.Zero);
         return true;
      }

      private bool ColumnContainsText(int col, string text) {
         // Extended-item rows are not counted as holding the text.
         foreach (ListViewItem item in Items) {
            if (!IsExtendedItem(item) && GetSubItemText(item, col) == text)
               return true;
         }
         return false;
      }

      private void DoAfterEndEdit() {
         if (AfterEndEdit != null && m_labelEditEventArgsEx != null)
            AfterEndEdit(this, m_labelEditEventArgsEx);
      }

      /// <summary>
      /// Closes the editor without applying its text.
      /// </summary>
      private void RemoveTextBox() {
         // The fields are cleared before the editor is removed and disposed, so an end-edit the
         // editor raises while going away finds no open edit and returns at once.
         if (m_textBox == null && m_comboBox == null)
            return;
         Control editor = m_textBox != null ? (Control)m_textBox : m_comboBox;
         bool focused = editor.ContainsFocus;
         m_textBox = null;
         m_comboBox = null;
         m_textBoxItem = null;
         m_textBoxSubItem = null;
         m_textBoxIndex = -1;
         this.Controls.Remove(editor);
         editor.Dispose();
         // Focus goes back to the list only when the editor had it, and not while the list is
         // being disposed.
         if (focused && !m_disposing)
            this.Focus();
      }

      /// <summary>
      /// A click while editing commits the editor. Returns true when an editor was open, so the
      /// click does nothing else.
      /// </summary>
      private bool RemoveTextBox(ref Message m) {
         if (!InEditMode())
            return false;
         // The click commits the current text with no key. A refusal from a handler keeps the
         // editor open but still swallows the click.
         string text = m_textBox != null ? m_textBox.Text : m_comboBox.Text;
         if (!OnEditorEndEdit(text, Keys.None))
            return true;
         RemoveTextBox();
         return true;
      }

      /// <summary>
      /// A derived list maps a stored value to the text its column shows; by itself the text stays
      /// as it is.
      /// </summary>
      protected virtual void GetEditDisplayText(object columnTag, ref string text) {
      }

      protected object GetColumnHeaderTag(int index) {
         return m_headerControl.Tag(index);
      }
   }
}

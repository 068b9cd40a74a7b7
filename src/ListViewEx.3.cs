using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;

namespace EvteTo.CustomControls {
   public partial class ListViewEx : ListView, VimListView {
      /// <summary>
      /// Adds one header tooltip per visible column that has tooltip text, then one catch-all tool
      /// covering the space to the right of the last such column. Does nothing while the header
      /// height is still zero.
      /// </summary>
      private void DoSetHeaderToolTip() {
         if (m_headerControlHeight == 0) return;

         CreateHeaderControl();

         Win32.TOOLINFO ti = new Win32.TOOLINFO();

         ti.cbSize = Marshal.SizeOf(typeof(Win32.TOOLINFO));
         ti.uFlags = Win32.User32.TTF_SUBCLASS;
         ti.hWnd = m_hHeaderControl;

         // Holds the right edge of the last column that got a tooltip, so the trailing tool starts
         // where that column ends. It stays 0 if no column qualifies.
         int nOffset = 0;
         for (int i = 0; i < ColumnsEx.Count; i++) {
            if (!String.IsNullOrEmpty(ColumnsEx[i].ToolTip) && !ColumnsEx[i].Hidden) {
               // The tool id is the column index, so ids stay unique and match the column they
               // describe.
               ti.uID = i;
               ti.pszText = ColumnsEx[i].ToolTip;
               ti.rect = m_headerControl.GetItemRECT(i);
               AddToolToHeaderToolTip(ti);
               nOffset = ti.rect.right;
            }
         }

         ti.rect = new Win32.RECT() {
            left = nOffset,
            top = 0,
            right = this.Width,
            bottom = m_headerControl.HeaderControlHeight
         };
         // Count is one past the last column index, so this id never clashes with a column tool.
         // The empty text shows nothing over the area past the columns.
         ti.uID = ColumnsEx.Count;
         ti.pszText = String.Empty;
         AddToolToHeaderToolTip(ti);
      }

      /// <summary>
      /// The structure is copied into unmanaged memory because the message takes a pointer. The
      /// block is freed right after the call, since SendMessage returns only once the tooltip has
      /// handled it.
      /// </summary>
      private void AddToolToHeaderToolTip(Win32.TOOLINFO ti) {
         IntPtr hglobal = Marshal.AllocHGlobal(ti.cbSize);
         Marshal.StructureToPtr(ti, hglobal, false);
         // TTM_ADDTOOLW
         Win32.WinUserCall.SendMessage(m_headerToolTipHandle, 0x0432, 0, hglobal);
         Marshal.FreeHGlobal(hglobal);
      }

      /// <summary>
      /// Some messages are passed to the base handler before the switch, and others only from
      /// inside it. Adding a message to the exclusion list below means its case must call
      /// base.WndProc itself, or the control never sees it.
      /// </summary>
      protected override void WndProc(ref Message m) {
         Win32.NMHDR hdr;

         // OCM_NOTIFY
         if (m.Msg == 0x204E) {
            hdr = (Win32.NMHDR)m.GetLParam(typeof(Win32.NMHDR));
            if (hdr.code == Win32.User32.LVN_BEGINDRAG || hdr.code == Win32.User32.LVN_BEGINRDRAG) {
               Win32.NMLISTVIEW lv = (Win32.NMLISTVIEW)m.GetLParam(
                                       typeof(Win32.NMLISTVIEW));
               // A drag notification whose item index is outside the item collection is swallowed
               // here, so the base control never starts a drag on a row that does not exist.
               if (lv.iItem >= Items.Count || lv.iItem < 0) return;
            }
         }

         // WM_MOUSEMOVE,  WM_PAINT
         if (m.Msg != 0x007B && m.Msg != 0x0201 &&
             m.Msg != 0x0014 && m.Msg != 0x000F &&
             m.Msg != 0x0204 && m.Msg != 0x0100 &&
             m.Msg != 0x0115 && m.Msg != 0x0200 &&
             m.Msg != 0x0203 && m.Msg != 0x1030)
            base.WndProc(ref m);

         switch (m.Msg) {
         // Records how much the client area grew or shrank since the last size message. For
         // example, going from 300 to 340 pixels wide sets m_dx to 40. Any open inline editor is
         // closed first, because its position would now be out of date.
         case 0x0005: // WM_SIZE
            RemoveTextBox();
            // The low word of lParam is the new client width.
            int cx = m.LParam.ToInt32() & 0xFFFF;
            // The high word is the new client height. It is masked as unsigned so a set top bit
            // cannot make the shift negative.
            int cy = (int)(((uint)m.LParam.ToInt32() & 0xFFFF0000) >> 16);
            m_dx = cx - m_cxPrev;
            m_dy = cy - m_cyPrev;
            m_cxPrev = cx;
            m_cyPrev = cy;
            break;
         case 0x000F: // WM_PAINT
            // Without double buffering or owner drawing, the control paints rows itself through
            // DoPaint. Either way, the extra background is drawn afterwards so it sits on top.
            if (m_doubleBuffer || OwnerDraw)
               base.WndProc(ref m);
            else
               DoPaint(ref m);
            DoDrawBackground();
            break;
         case 0x0014: // WM_ERASEBKGND
            // While an item is being updated, the erase message becomes a no-op, so the background
            // is not cleared between repaints and the row does not flicker.
            if (m_updatingItem) m.Msg = 0x0000;
            base.WndProc(ref m);
            break;
         case 0x0100: // WM_KEYDOWN
         case 0x0115: // WM_VSCROLL
         case 0x020A: // WM_MOUSEWHEEL
            // If key handling returns false, the key is consumed and the editor and scroll checks
            // below are skipped.
            if (m.Msg == 0x0100 && !DoProcessKeydown(ref m))
               break;
            // Any key other than 113 or 13 closes an open combo editor. Scroll and wheel messages
            // always close it too.
            if (m_comboBox != null && (int)m.WParam != 113 && (int)m.WParam != 13)
               RemoveTextBox();
            if (m.Msg == 0x0115 && !DoProcessVScroll(ref m))
               break;
            // A wheel turn changes which rows are in view, so the embedded objects and the in-view
            // indices are refreshed before the repaint.
            if (m.Msg == 0x020A) {
               // WM_MOUSEWHEEL
               ShowHideObjects();
               SetInViewItemsIndices(false);
               this.Invalidate();
            }
            break;
         case 0x0101: // WM_KEYUP
            // Only navigation keys, such as the arrows, Page Up/Down and Home/End, can change
            // which rows are visible, so only they recompute the in-view indices.
            if ((int)m.WParam == 40 || (int)m.WParam == 38 ||
                (int)m.WParam == 34 || (int)m.WParam == 33 ||
                (int)m.WParam == 36 || (int)m.WParam == 35)
               SetInViewItemsIndices(false);
            break;
         case 0x0020: // WM_SETCURSOR
            int loword = m.LParam.ToInt32() & 0xFFFF;
            int hiword = m.LParam.ToInt32() >> 16;
            // A left button press on a scroll bar hit-test area means a scroll is starting. The
            // inline editor is closed because it would not follow the scroll.
            if ((loword == 0x0006 || loword == 0x0007) && hiword == 0x0201) { // WM_LBUTTONDOWN
               RemoveTextBox();
               m_scrolling = true;
            } else
               m_scrolling = false;

            // Scrolling
            if (loword == 0x0006 && hiword == 0x0201) {
               m_horzPosChanging = true;
               ShowObjects(false);
            }
            break;
         case 0x0114: // WM_HSCROLL
            // Code 8 ends the horizontal scroll. Objects are shown again at the new offset.
            if (m.WParam.ToInt32() == 0x0008) {
               m_horzPosChanging = false;
               ShowHideObjects();
               this.Invalidate();
            }
            break;
         case 0x007B: // WM_CONTEXTMENU
            RemoveTextBox();
            // The built-in menu is used only when no menu is attached to the control; an attached
            // menu takes precedence.
            if (ContextMenu == null && ContextMenuStrip == null)
               DoContextMenu(m.LParam);
            else
               base.WndProc(ref m);
            break;
         case 0x0210: // WM_PARENTNOTIFY
            DoParentNotify(ref m);
            break;
         case 0x0200: // WM_MOUSEMOVE
            DoMouseMove(ref m);
            // The mouse-move message goes to the base control only when nothing is under the
            // cursor and no tooltip is showing, so hover handling does not fight the tooltip.
            if (m_mouseOverObj == null && m_mouseOverSubItem == null) {
               Rectangle rc = m_tooltip.Bounds;
               if (rc.IsEmpty) base.WndProc(ref m);
            }
            break;
         case 0x0201: // WM_LBUTTONDOWN
            // A click that only closes an open editor does not also change the selection.
            if (!m_enableItemSelection || RemoveTextBox(ref m))
               break;
            else
               DoLButtonDown(ref m);
            break;
         case 0x0203: // WM_LBUTTONDBLCLK
            if (m_loading) break;
            // Returning without calling the base handler drops the double-click entirely.
            if (!CanRemoveSelectionOnClick(ref m)) return;
            base.WndProc(ref m);
            DoLButtonDblClick(ref m);
            ListViewItem finditem = GetSelectedItem();
            if (EllipsisTextBoxButtonActive(finditem, m_colIndex))
               this.OnEllipsisTextBoxButtonClick(this, null);
            break;
         case 0x0204: // WM_RBUTTONDOWN
            if (!m_enableItemSelection || RemoveTextBox(ref m)) break;
            DoRButtonDown(ref m);
            break;
         case 0x202C: // OCM_MEASUREITEM
            // The row height is forced here only when the control draws rows itself, without
            // double buffering.
            if (m_doubleBuffer) break;
            Win32.MEASUREITEMSTRUCT mis =
               (Win32.MEASUREITEMSTRUCT)m.GetLParam(typeof(Win32.MEASUREITEMSTRUCT));
            mis.itemHeight = (uint)m_itemHeight;
            Marshal.StructureToPtr(mis, m.LParam, true);
            break;
         case 0x004E: // WM_NOTIFY
            Win32.NMHDR nmhdr = (Win32.NMHDR)m.GetLParam(typeof(Win32.NMHDR));
            // Both structures are read from the same pointer. The NMHEADERW fields are meaningful
            // only for header notifications.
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
               // Returning 1 cancels the resize when the column may not be resized or
               // shown/hidden.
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

               Win32.HDITEM hdi = (Win32.HDITEM)Marshal.PtrToStructure(
                                  nmh.pitem, typeof(Win32.HDITEM));
               // Dragging the only visible column down to zero width is undone by restoring its
               // stored width, so at least one column always stays visible.
               if (m_headerControl.VisibleColumnsCount() == 1 && hdi.cxy == 0) {
                  hdi.cxy = m_headerControl.GetWidthEx(nmh.iItem);
                  m_headerControl.Width(nmh.iItem, hdi.cxy);
                  Marshal.StructureToPtr(hdi, nmh.pitem, true);
               }

               m_headerControl.WidthEx(nmh.iItem);
               // Tracking a column down to zero width marks it hidden. Any other width shows it.
               m_headerControl.Hidden(nmh.iItem, hdi.cxy == 0 ? true : false);

               ShowHideObjects();
               DoAutoSizeLastCol();
               // These flags note that the layout changed so column properties can be saved later.
               if (m_savePropWhenModified) m_endTrack = true;
               this.Invalidate();
               break;
            case Win32.User32.HDN_BEGINDRAG:
               m_headerControl.BeginDrag = true;
               break;
            case Win32.User32.HDN_ENDDRAG:
               m_horzPosChanging = false;
               m_headerControl.BeginDrag = false;
               // Returning 1 cancels the drop for a column that may not be moved.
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
               bool holdingCtrl = Convert.ToBoolean(
                                  ModifierKeys & Keys.Control);
               // On a checkbox column, Ctrl+click sorts and a plain click toggles the checks, but
               // only when there are rows. On any other column, a plain click sorts.
               if (m_headerControl.GetColumnStyle((int)nmh.iItem) ==
                   ColumnStyle.Checkbox) {
                  if (holdingCtrl) {
                     if (m_headerControl.CanSort((int)nmh.iItem))
                        DoSort((int)nmh.iItem);
                  } else {
                     if (Items.Count > 0)
                        DoCheckboxColumnClicked((int)nmh.iItem);
                  }
               } else {
                  if (m_headerControl.CanSort((int)nmh.iItem) && !holdingCtrl)
                     DoSort((int)nmh.iItem);
               }

               // Ctrl+click also toggles column selection and clears any per-cell selections in
               // that column.
               if (m_canSelectColumn && holdingCtrl) {
                  ColumnHeaderEx column = m_columns[(int)nmh.iItem];
                  column.Selected = !column.Selected;
                  column.ClearSelectedListViewItemIndices();
                  InvalidateColumn((int)nmh.iItem);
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
            // The handle was allocated by the sender. It is freed once the target has been used,
            // so each posted message must carry a fresh handle.
            GCHandle gch = (GCHandle)m.LParam;
            OnLinkLabelClicked((LinkObject)gch.Target);
            gch.Free();
            break;
         case 0x800A: // OF_ENDEDIT
            // The end-edit follow-up runs only when wParam carries 0x800C.
            if (m.WParam.ToInt32() == 0x800C)
               DoAfterEndEdit();
            break;
         case 0x1030: // LVM_SORTITEMS
            // Sorting can be put off; while it is, the sort message is dropped.
            if (!m_delaySorting) base.WndProc(ref m);
            break;
         default:
            break;
         }
      }

      protected void NotifyHeaderControlCustomDraw(ref Message m) {
         // Initialize the return value to zero.
         m.Result = (IntPtr)Win32.User32.CDRF_DODEFAULT;

         // Get a pointer to the NMCUSTOMDRAW structureto.
         Win32.NMCUSTOMDRAW nmcd = (Win32.NMCUSTOMDRAW)
                                   m.GetLParam(typeof(Win32.NMCUSTOMDRAW));
         // Custom-draw notifications from controls other than this header get the default result.
         if ((IntPtr)nmcd.hdr.hwndFrom != m_hHeaderControl)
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
      /// Draws the row background and the selection border for a nested child row. When the row is
      /// unselected and a column is sorted, the background is left for the per-cell drawing.
      /// </summary>
      protected void DoDrawIntegralItemBackground(Graphics g,
                                                  ListViewItem item,
                                                  Rectangle rcItem,
                                                  ItemInfo itemInfo,
                                                  int offsetItem) {
         Color cb = item.BackColor;
         bool selected = Selected(item.Index);

         SortOrder order = SortOrder.None;
         GetSortedColumn(ref order);

         if (selected) {
            if (this.Focused || InEditMode())
               cb = Color.LightSteelBlue;
            else
               cb = Color.FromArgb(64, Color.LightSteelBlue);
         }

         if (selected || order == SortOrder.None)
            DoDrawBackground(g, rcItem, cb, selected, order, offsetItem);

         if (selected) {
            Rectangle rcBorder = GetIntegralItemRect(item);
            Color bc = Color.SteelBlue;
            if (!this.Focused) bc = Color.FromArgb(127, bc);
            DoDrawBorder(g, rcBorder, bc, offsetItem);
         }
      }

      protected void DoDrawIntegralSubItem(Graphics g,
                                           ListViewItem item,
                                           Rectangle rcSubItem,
                                           int col,
                                           int colIndex,
                                           ItemInfo itemInfo) {
         if (m_headerControl.Hidden(col)) return;

         bool selected = Selected(item.Index);
         SortOrder order = m_headerControl.GetSortOrder(col);

         if (!selected && order != SortOrder.None)
            DoDrawSortedColumnBackground(g, rcSubItem);

         // Cell objects and selection state come from the parent row, because the nested row
         // shares the parent's cells.
         ListViewItem parent = itemInfo.IntegralItemParent;
         ObjectEx obj = GetObject(parent.SubItems[col]);

         if (!item.Selected) {

            bool isHeaderSelected = m_canSelectColumn &&
                                    m_headerControl.GetSelected(col);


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
               if (isHeaderSelected) {
                  firstRowSelected = item.Index == 0;
                  lastRowSelected = item.Index == Items.Count - 1;
               } else {
                  firstRowSelected = false;
                  lastRowSelected = false;

                  ItemInfo iteminfo = parent.Tag as ItemInfo;
                  if (iteminfo != null) {
                     // The selection frame closes at the bottom only on the parent's last nested
                     // row. For example, a parent at index 5 with 2 children closes at index 7.
                     lastRowSelected = (parent.Index + iteminfo.IntegralChildItemCount)
                                      == item.Index;
                  }
               }

               DoDrawSelectedColumnBorder(g, rcSubItem, bc,
                                          marginLeft, firstRowSelected,
                                          lastRowSelected);
            }
         }

         if (obj != null && obj.LinkedFormattedObjectsCount > 0) {
            Rectangle rc = GetSubItemRect(parent.Index, col);
            // When column 0 is drawn at another display position, the rectangle is rebuilt from
            // the header item's left edge and width.
            if (col == 0 && colIndex != col) {
               Rectangle rc1 = m_headerControl.GetItemRect(col);
               rc = new Rectangle(rc1.Left+rc.Left, rc.Top, rc1.Width, rc.Height);
            }
            SetObjectProp(obj, rc, parent.Index, col);
            DoDrawObject(g, obj, col, parent);
         }
      }

      protected virtual void DoDrawSubItem(Graphics g,
                                           ListViewItem item,
                                           Rectangle rcItem,
                                           ListViewItem.ListViewSubItem subItem,
                                           Rectangle rcSubItem,
                                           int col,
                                           int offsetItem) {
         ObjectEx obj = GetObject(subItem);

         // A zero-size cell still gets its object's position updated, so hit testing stays correct
         // even though nothing is drawn.
         if (rcSubItem.Width == 0 || rcSubItem.Height == 0) {
            if (obj != null) SetObjectProp(obj, rcSubItem, item.Index, col);
            return;
         }

         ItemInfo itemInfo = item.Tag as ItemInfo;

         int integralHeight = 0;
         if (!m_matrixView) {
            integralHeight = GetItemIntegralHeight(item, itemInfo);
            // In normal view the row rectangle is stretched to cover its nested rows, so the row
            // border encloses them.
            if (integralHeight > 0) rcItem.Height += integralHeight;
         }

         bool columnSelected = m_canSelectColumn && m_headerControl.GetSelected(col);
         bool isslctd = m_canSelectSubItem && m_columns[col].SelectedListViewItemIndicesContains(item.Index);
         bool selected = Selected(item.Index) || columnSelected || isslctd;

         int marginLeft = 0;
         if (m_collapseExpandColumn != null && obj != null) {
            // The && binds tighter than ||, so a row showing the context menu always gets the text
            // indent in the collapse/expand column.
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

            // During an item update the cell is first cleared to the control background, so old
            // pixels do not show through the translucent fill.
            if (m_updatingItem && m_itemIndex != -1)
               DoDrawBackground(g, rcSubItem, BackColor, true, SortOrder.None,
                                marginLeft);
         } else if (m_enableShowInView && m_enableShowInViewColor &&
             m_showInViewColor && order == SortOrder.None &&
             itemInfo != null) {
            if (itemInfo.InView)
               bkcolor = Color.LightCoral; // Red
            else
               bkcolor = Color.IndianRed; // Dark red
         }

         if (ShowingContextMenuItem(item))
            bkcolor = Color.LightSteelBlue;

         int objMarginLeft = 0;
         if (m_inlineEditHintIndex != -1 &&
             m_inlineEditHintIndex == col &&
             obj != null && m_mouseOverObj == obj)
            objMarginLeft = obj.OffsetText;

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

         bool enabled = this.Enabled;
         if (itemInfo != null) {
            if (enabled) enabled = itemInfo.Enabled;
         }

         // Row fills, borders and flat-column hints are skipped while the context menu is shown or
         // the control is disabled; the context menu row is drawn below instead.
         if (this.Enabled && !m_showingContextMenu) {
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

                  if (!item.Selected && (columnSelected || isslctd)) {

                     bool firstRowSelected;
                     bool lastRowSelected;
                     if (columnSelected) {
                        firstRowSelected = item.Index == 0;
                        lastRowSelected = item.Index == this.Items.Count - 1;
                     } else {
                        firstRowSelected = true;
                        // A single selected cell closes at the bottom only when the row has no
                        // nested rows under it.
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

            if (!m_resettingMouseOver &&
                col == m_flatColumnIndex && obj != null &&
                m_mouseOverObj != null &&
                m_mouseOverObj.LinkedObjectsContain(obj)) {
               DoDrawFlatColumnHint(g, item, bkcolor, selected);
            }
         }

         if (ShowingContextMenuItem(item)) {
            DoDrawBackground(g, rcSubItem, bkcolor, selected, order,
                             marginLeft);
            DoDrawBorder(g, rcItem, Color.SteelBlue, offsetItem);
         }

         // Draw subitem hint if editable
         if (m_matrixView && !m_showingContextMenu) {
            if (m_enableSubitemSelection &&
                col == m_flatColumnIndex &&
                item.Focused && this.Focused &&
                selected) {
               // The hint is drawn only when no inline-edit hint is active or the mouse is over
               // another object.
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

            if (col == m_inlineEditHintIndex && !m_resettingMouseOver) {
               if ((m_mouseOverObj != null && m_mouseOverObj == obj)) {
                  DoDrawSubitemHint(g,
                     Rectangle.Inflate(rcSubItem, -1, 0),
                     bkcolor, selected);
               }
            }
         }

         if (obj != null) {
            // Sorted-column cells that are not selected take the sorted background, so objects
            // blend with that column.
            if (!selected && order != SortOrder.None)
               obj.BackColor = m_sortedColumnBackColor;
            else
               obj.BackColor = bkcolor;

            if (obj.Disabled || !enabled)
               obj.ForeColor = SystemColors.GrayText;
            else
               obj.ForeColor = txtcolor;

            SetObjectProp(obj, rcSubItem, item.Index, col);
            DoDrawObject(g, obj, col, item);
         } else {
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

         if (m_drawGrid) {
            // Grid lines are drawn only under objects, and only where no selection fill would hide
            // them, except in matrix view.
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
      /// Row and column are reassigned only when the bounds change. Visibility is restored except
      /// during a horizontal scroll, when objects stay hidden until it ends.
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

         if (!m_horzPosChanging && !obj.Visible)
            obj.Visible = true;
      }

      private void ShowSubitemSelection(ListViewItem item, int x, int y) {
         if (m_enableSubitemSelection) {
            // Resets to -1 first, so an extended item or a miss leaves no column selected.
            m_colIndex = -1;
            if (!IsExtendedItem(item)) {
               Rectangle rc = new Rectangle(0, 0, 0, 0);
               m_colIndex = DoHitTest(item, x, y, ref rc);
               if (m_colIndex != -1) this.Invalidate(item.Bounds);
            }
         }
      }

      /// <summary>
      /// Clears the context-menu highlight and repaints both the highlighted row and the previously
      /// selected row right away.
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
         return m_showingContextMenu && m_contextMenuItem != null &&
                item == m_contextMenuItem;
      }

      /// <summary>
      /// Highlights the row under the menu point without changing the selection, then asks for the
      /// menu. A point of -1,-1 means the keyboard opened it; that, or a point on the header, skips
      /// the row lookup.
      /// </summary>
      private void DoContextMenuEx(IntPtr param) {
         if (m_loading || !m_enableContextMenu)
            return;

         if (!this.Focused) this.Focus();

         ResetMouseOverObject();
         ResetMouseOverSubItem();

         m_contextMenuItem = null;
         m_showingContextMenu = false;
         m_prevSelectedItem = null;

         Point pt = Point.Empty;
         pt.X = Win32.WinUserCall.LOWORDER(param.ToInt32());
         pt.Y = Win32.WinUserCall.HIGHORDER(param.ToInt32());

         if (pt.X != -1 && pt.Y != -1 && pt.Y > m_headerControlHeight) {
            ListViewItem item = (ListViewItem)DoGetItemAt(pt.X, pt.Y);
            if (item != null) {
               // A nested row is swapped for its parent, so the menu acts on the whole group.
               if (IsIntegralItem(item))
                  item = GetIntegralItemParent(item);

               if (DoShowSelectedColumnContexMenu(item, pt)) return;

               m_contextMenuItem = item;
               m_prevSelectedItem = GetSelectedItem();
               // The highlight is needed only when the clicked row differs from the selected one.
               if (item != m_prevSelectedItem) {
                  m_showingContextMenu = true;
                  if (m_prevSelectedItem != null) {
                     this.Invalidate(m_prevSelectedItem.Bounds);
                  }
                  this.Invalidate(m_contextMenuItem.Bounds);
                  this.Update();
               }
            } else {
               DoShowingContextMenu(null,
                  this.PointToClient(Cursor.Position));
            }
         }

         bool handled = false;

         if (m_contextMenuItem != null) {
            ShowSubitemSelection(m_contextMenuItem, pt.X, pt.Y);

            // Once a row was found, the menu request is passed a zero point instead of the click
            // position.
            pt.X = 0;
            pt.Y = 0;
            handled = DoShowingContextMenu(m_contextMenuItem, pt);
         }

         // Invalidate context menu items when contex menu is not top-leve
         if (!m_topLevelContextMenu || handled)
            InvalidateContextMenuItem();
      }
   }
}

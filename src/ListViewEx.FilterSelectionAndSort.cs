/*
 * Adds filtering, context menus, clipboard copying, selection tracking and column sorting to an
 * extended list view. A filter either removes non-matching rows in place, or keeps every row in
 * m_cachedItems and refills the list with clones of the matching ones. While rows are added,
 * sorting is held back, and afterwards it is applied again; per-column cell marks follow their
 * rows through each sort. A copy turns the selected rows into temporary cell marks, builds an
 * export list through GetExportList while m_copyingToClipboard is set, removes those marks and
 * joins the cell texts row by row.
 */
namespace EvteTo.CustomControls {
    using System;
    using System.Windows.Forms;
    using System.ComponentModel;
    using System.Drawing;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;
    using EvteTo.CustomControls.Win32;
    using EvteTo.CustomControls.Localization;

    public partial class ListViewEx : ListView, VimListView {

        /// <summary>
        /// Refills the list from m_cachedItems with every category row and every row whose filter
        /// columns contain the text, keeping the cache's order. Sorting stays off while rows are
        /// added and is applied again at the end.
        /// </summary>
        private void AddItemsFromCache(int[] arrIndex, string text) {
            // With sorting held back, each Items.Add appends, so parents still come before their
            // children when RelinkItems runs.
            DisableSorting();

            bool isCat;
            ListViewItem clone;

            foreach (ListViewItem item in m_cachedItems) {
                isCat = IsCategoryItem(item);
                // A category row passes whether or not it matches, so group headings stay visible
                // even when none of their rows match.
                if (isCat || ItemContainsString(item, arrIndex, text)) {
                    // Runs on the cached row before Clone, so the clone is taken from the row as
                    // it is after the clearing.
                    ClearIntegralChildItems(item);

                    // The clone goes into Items and the cached row stays in the cache, so a later
                    // filter starts again from the full set of cached rows.
                    clone = (ListViewItem)item.Clone();
                    CopyItemInfoSubItems(item, clone);

                    Items.Add(clone);
                    if (!isCat) {
                        // Category rows are added without this notification; only rows that passed
                        // the text test get it.
                        ItemAddedFromCache(clone);
                    }
                }
            }
            // Links can only be redirected once every clone is in Items, so this runs after the
            // loop and before the sort.
            RelinkItems();
            EnableSorting(-1);
        }

        /// <summary>
        /// Puts every cached row back, matching or not, and then takes the children of collapsed
        /// rows out again. It does nothing when no cache was ever made.
        /// </summary>
        public void AddAllItemsFromCache() {
            if (m_cachedItems != null) {
                DisableSorting();

                bool isCat;
                ListViewItem clone;

                foreach (ListViewItem item in m_cachedItems) {
                    isCat = IsCategoryItem(item);

                    // Same order as in AddItemsFromCache: the cached row is cleared first and then
                    // cloned.
                    ClearIntegralChildItems(item);

                    clone = (ListViewItem)item.Clone();
                    CopyItemInfoSubItems(item, clone);

                    Items.Add(clone);
                    if (!isCat) {
                        ItemAddedFromCache(clone);
                    }
                }
                // Relinking has to come before the collapse pass, because RemoveChildItems follows
                // the ItemInfo child links, which must point at the rows now in the list.
                RelinkItems();
                // The rows under a collapsed row leave the list again, as the collapse took them out.
                foreach (ListViewItem item in m_cachedItems) {
                    ItemInfo itemInfo = item.Tag as ItemInfo;
                    if (itemInfo != null && !itemInfo.Expanded && itemInfo.ChildItemCount > 0) {
                        RemoveChildItems(item);
                    }
                }
                // -1 reapplies the sorter that DisableSorting set aside, if there was one, so the
                // restored list keeps its previous sort.
                EnableSorting(-1);
            }
        }

        /// <summary>
        /// Rows from the cache are copies sharing their ItemInfo with the rows they replace; the
        /// tree links of each ItemInfo are pointed at the rows now in the list.
        /// </summary>
        private void RelinkItems() {
            // Maps each ItemInfo to the first row in Items that carries it. A second row with the
            // same ItemInfo is ignored, and rows without an ItemInfo take no part.
            Dictionary<ItemInfo, ListViewItem> rows = new Dictionary<ItemInfo, ListViewItem>();
            foreach (ListViewItem item in Items) {
                ItemInfo itemInfo = item.Tag as ItemInfo;
                if (itemInfo != null && !rows.ContainsKey(itemInfo)) {
                    rows.Add(itemInfo, item);
                }
            }
            ListViewItem row;
            foreach (ItemInfo itemInfo in rows.Keys) {
                // The old parent row is reached through its ItemInfo. The link is replaced only
                // when that ItemInfo has a row in the list; otherwise it is left pointing at the
                // old row.
                ItemInfo parentInfo = itemInfo.ParentItem != null ? itemInfo.ParentItem.Tag as ItemInfo : null;
                if (parentInfo != null && rows.TryGetValue(parentInfo, out row)) {
                    itemInfo.ParentItem = row;
                }
                // Child links are replaced slot by slot, so the children keep their order. For
                // example, if parent P and child C were cloned to P' and C', P's ItemInfo ends up
                // with C' in C's slot, and C's ItemInfo with P' as its parent.
                for (int i = 0; i < itemInfo.ChildItemCount; i++) {
                    ItemInfo childInfo = ((ListViewItem)itemInfo.ChildItems[i]).Tag as ItemInfo;
                    if (childInfo != null && rows.TryGetValue(childInfo, out row)) {
                        itemInfo.ChildItems[i] = row;
                    }
                }
            }
        }

        /// <summary>
        /// Filters the list by text in the given columns, or in every column when none are given.
        /// Redraw is off and m_filtering is set for the whole pass, and FilteringCompleted is
        /// raised at the end.
        /// </summary>
        public virtual void DoFilter(EvteTo.CustomControls.ColumnHeaderCollection columns, string text) {
            SetRedraw(0);
            m_filtering = true;

            // Column objects are turned into indexes once, so every row test below uses plain
            // index lookups.
            int[] arrIndex = CreateFilterColumnsIndex(columns);

            if (m_cacheFilteredItems) {
                // The cache is made or reused here; an empty cache means the current rows have not
                // been taken into it yet.
                CreateCachedItems();
                if (m_cachedItems.Count == 0) {
                    bool validItem = false;
                    bool catFound = false;
                    ListViewItem cachedItem;
                    bool isCat;

                    // GetItemsToExport also returns the hidden children of collapsed rows, so the
                    // cache holds the whole tree and not just the visible rows.
                    foreach (ListViewItem item in GetItemsToExport()) {
                        // Integral rows are not cached; they hang off their owner rows rather than
                        // standing as rows of their own.
                        if (!IsIntegralItem(item)) {
                            ClearIntegralChildItems(item);

                            isCat = IsCategoryItem(item);
                            if (isCat && !catFound) {
                                catFound = true;
                            }

                            cachedItem = AddCachedItem(item);
                            AddCachedItemID(cachedItem, cachedItem.Tag as ItemInfo);

                            // Only records whether any row matches; the real selection is made
                            // again by AddItemsFromCache from the cache.
                            if (!validItem && ItemContainsString(item, arrIndex, text)) {
                                validItem = true;
                            }
                        }
                    }

                    // RemoveItems runs only after the loop has cached the rows of Items.
                    RemoveItems(false);

                    // With no matching row and no category row, the refill would add nothing, so
                    // it is skipped and the list stays empty.
                    if (validItem || catFound) {
                        AddItemsFromCache(arrIndex, text);
                    }
                } else {
                    // The cache already holds every row, so the list is cleared and refilled from
                    // it, not from the rows left by an earlier filter.
                    RemoveItems(false);
                    AddItemsFromCache(arrIndex, text);
                }
            } else {
                ListViewItem item;

                // Walks backwards so that removing row i does not shift the rows still to be
                // checked. This path removes rows with no cache, so rows taken out here come back
                // only through a reload.
                for (int i = Items.Count - 1; i >= 0; i--) {
                    item = Items[i];
                    if (!ItemContainsString(item, arrIndex, text)) {
                        RemoveItem(item, false);
                    }
                }
            }
            // The flag and redraw are restored before the completion event, so handlers see the
            // finished list drawn normally.
            m_filtering = false;
            SetRedraw(1);

            DoFilteringComplete();
        }

        /// <summary>
        /// The virtual hook runs before the public event, so a subclass sees the filtered list
        /// first.
        /// </summary>
        private void DoFilteringComplete() {
            OnFilteringCompleted();
            if (FilteringCompleted != null) {
                FilteringCompleted(this, EventArgs.Empty);
            }
        }

        protected virtual void OnFilteringCompleted() {

        }

        /// <summary>
        /// Tests a single row against the filter without changing the list.
        /// </summary>
        public virtual bool DoFilter(ListViewItem item, EvteTo.CustomControls.ColumnHeaderCollection columns, string text) {
            int[] arrIndex = CreateFilterColumnsIndex(columns);

            return ItemContainsString(item, arrIndex, text);
        }

        /// <summary>
        /// Reports Escape and Return as handled only while an edit is in progress; every other key,
        /// and these two keys outside edit mode, return false.
        /// </summary>
        public bool DoProcessKey(Keys keyData) {
            if (keyData == Keys.Escape || keyData == Keys.Return) {
                if (InEditMode()) {
                    return true;
                }
            }
            return false;
        }

        public void AddColumnContextMenu(ContextMenuStrip cms) {
            m_headerControl.AddColumnContextMenu(cms);
        }

        /// <summary>
        /// The items carry DefaultMenuIds (Refresh, ShowHideFilterControl), on which
        /// DefaultMenuOnClick switches.
        /// </summary>
        public void AddDefaultContextMenu(ContextMenuStrip cms) {
            // One handler serves both items; DefaultMenuOnClick tells them apart by the Id passed
            // to each item.
            EventHandler eventHandler = new EventHandler(DefaultMenuOnClick);

            ToolStripMenuItemEx item = new ToolStripMenuItemEx(Resource.GetString("EvteTo.CustomControls.ListViewEx.Refresh"), null, eventHandler, (int)DefaultMenuIds.Refresh);

            cms.Items.Add(item);
            cms.Items.Add(new ToolStripSeparator());

            m_headerControl.AddColumnContextMenu(cms);

            // The show/hide item is added only when there is a filter control that may be hidden.
            // Its label follows the control's visibility when the menu is built.
            if (m_hasFilterControl && m_filterControl.CanHide) {
                cms.Items.Add(new ToolStripSeparator());

                string text;
                if (m_filterControl.Visible) {
                    text = Resource.GetString("ListViewEx.HideFiltering");
                } else {
                    text = Resource.GetString("ListViewEx.ShowFiltering");
                }
                item = new ToolStripMenuItemEx(text, null, eventHandler, (int)DefaultMenuIds.ShowHideFilterControl);

                cms.Items.Add(item);
            }
        }

        /// <summary>
        /// The sender must be a ToolStripMenuItemEx; an Id outside the two cases does nothing.
        /// </summary>
        private void DefaultMenuOnClick(object sender, EventArgs e) {
            ToolStripMenuItemEx menuitem = (ToolStripMenuItemEx)sender;
            switch (menuitem.Id) {
                case (int)DefaultMenuIds.Refresh:
                    DoRefreshInternal();
                    break;
                case (int)DefaultMenuIds.ShowHideFilterControl:
                    OnHideFilterControl();
                    break;
            }
        }

        /// <summary>
        /// Called with the shared arguments just before the BeforeAddClipboardContextMenu event;
        /// its body is empty.
        /// </summary>
        public void OnBeforeAddingClipboardContextMenu(AddClipboardContextMenuEventArgs e) {

        }

        /// <summary>
        /// Reuses one arguments object and resets it on every call to the defaults: append at the
        /// end, separator before Copy, none after. Hook and event handlers may change these values
        /// before the Copy item is placed.
        /// </summary>
        private void DoBeforeAddingClipboardContextMenu(ContextMenuStrip cms) {
            if (m_addClipboardContextMenuEventArgs == null) {
                m_addClipboardContextMenuEventArgs = new AddClipboardContextMenuEventArgs();
            }
            m_addClipboardContextMenuEventArgs.ContextMenuStrip = cms;
            m_addClipboardContextMenuEventArgs.InsertAfterMenuItem = null;
            m_addClipboardContextMenuEventArgs.InsertSeparatorBeforeMenuItem = true;
            m_addClipboardContextMenuEventArgs.InsertSeparatorAfterMenuItem = false;

            OnBeforeAddingClipboardContextMenu(m_addClipboardContextMenuEventArgs);
            if (BeforeAddClipboardContextMenu != null) {
                BeforeAddClipboardContextMenu(this, m_addClipboardContextMenuEventArgs);
            }

            // The placement is read back from the arguments, so whatever the handlers set decides
            // where Copy and its separators go.
            AddClipboardContextMenu(cms, m_addClipboardContextMenuEventArgs.InsertAfterMenuItem, m_addClipboardContextMenuEventArgs.InsertSeparatorBeforeMenuItem, m_addClipboardContextMenuEventArgs.InsertSeparatorAfterMenuItem);
        }

        /// <summary>
        /// Adds the Copy item each time the menu opens. The handlers are attached for one showing
        /// and taken off again in OnMenuStripClosed.
        /// </summary>
        public void OnBeforeShowingContextMenu(ContextMenuStrip menu) {
            menu.Opening += new CancelEventHandler(OnMenuStripOpening);
            menu.Closed += new ToolStripDropDownClosedEventHandler(OnMenuStripClosed);
        }
        private void OnMenuStripOpening(object sender, CancelEventArgs e) {
            DoBeforeAddingClipboardContextMenu(sender as ContextMenuStrip);
        }

        private void OnMenuStripClosed(object sender, ToolStripDropDownClosedEventArgs e) {
            ContextMenuStrip cms = sender as ContextMenuStrip;
            // Removing a new delegate works because delegates with the same target and method
            // compare equal, so the ones added in OnBeforeShowingContextMenu are the ones removed.
            cms.Opening -= new CancelEventHandler(OnMenuStripOpening);
            cms.Closed -= new ToolStripDropDownClosedEventHandler(OnMenuStripClosed);
        }

        /// <summary>
        /// For a right-click on a row that is not selected, shows a menu holding only Copy if the
        /// clicked cell belongs to a wholly selected column or is marked on this row. Returns false
        /// so the caller can fall back to its usual menu.
        /// </summary>
        private bool DoShowSelectedColumnContexMenu(ListViewItem item, Point pt) {
            // A selected row is left to the usual menu path, which also adds Copy.
            if (item.Selected) {
                return false;
            }
            Rectangle rcItem = new Rectangle(0, 0, 0, 0);
            // DoHitTest gives the column under the point, or -1 when the point falls in no cell.
            int colIndex = DoHitTest(item, pt.X, pt.Y, ref rcItem);
            if (colIndex != -1 && m_enableClipboardCopying) {
                if (m_columns[colIndex].Selected || m_columns[colIndex].SelectedListViewItemIndicesContains(item.Index)) {
                    ContextMenuStrip menu = new ContextMenuStripEx();
                    AddClipboardContextMenu(menu, null, false, false);
                    // Built for this showing only: disposed once closed and Copy's handler ran.
                    menu.Closed += delegate { menu.BeginInvoke(new MethodInvoker(menu.Dispose)); };
                    menu.Show(this, pt);
                    return true;
                } 
            }
            return false;
        }

        /// <summary>
        /// Inserts Copy (Ctrl+C) with optional separators around it. For example, with items [A, B,
        /// C] and insertAfterMenuItem B, index is 2: a separator goes to 2, Copy to 3 and the
        /// trailing separator to 4.
        /// </summary>
        public void AddClipboardContextMenu(ContextMenuStrip cms, ToolStripMenuItem insertAfterMenuItem, bool insertSeparatorBeforeMenuItem, bool insertSeparatorAfterMenuItem) {
            if (!m_enableClipboardCopying) {
                return;
            }

            EventHandler eventHandler = new EventHandler(ClipboardMenuOnClick);

            ToolStripMenuItemEx item = new ToolStripMenuItemEx(Resource.GetString("EvteTo.CustomControls.ClipboardCopy"), null, eventHandler, (int)ClipboardMenuIds.Copy);
            item.ShortcutKeys = Keys.Control | Keys.C;

            int index = -1;
            if (insertAfterMenuItem != null && cms.Items.Count > 0) {
                // An item that is not in the strip gives IndexOf -1, so index becomes 0 and Copy
                // goes to the top.
                index = cms.Items.IndexOf(insertAfterMenuItem) + 1;
            }
            // With no anchor item, or an empty strip, Copy is appended at the end.
            if (index == -1) {
                index = cms.Items.Count;
            }
            if (insertSeparatorBeforeMenuItem) {
                cms.Items.Insert(index++, new ToolStripSeparator());
            }
            cms.Items.Insert(index++, item);
            if (insertSeparatorAfterMenuItem) {
                cms.Items.Insert(index, new ToolStripSeparator());
            }
        }

        /// <summary>
        /// Copy is the only case; any other Id is ignored.
        /// </summary>
        private void ClipboardMenuOnClick(object sender, EventArgs e) {
            ToolStripMenuItemEx menuitem = (ToolStripMenuItemEx)sender;
            switch (menuitem.Id) {
                case (int)ClipboardMenuIds.Copy:
                    DoClipboardCopy();
                    break;
            }
        }

        /// <summary>
        /// Clears whole-column selection and every cell mark, and repaints only the columns that
        /// had either.
        /// </summary>
        private void RemoveSelectedColumnsSubItems() {
            SetRedraw(0);
            bool invalidate;

            foreach (ColumnHeaderEx columnHeader in m_columns) {
                invalidate = false;
                if (columnHeader.Selected) {
                    columnHeader.Selected = false;
                    invalidate = true;
                }
                if (columnHeader.SelectedListViewItemIndicesCount > 0) {
                    columnHeader.ClearSelectedListViewItemIndices();
                    invalidate = true;
                }
                if (invalidate) {
                    InvalidateColumn(columnHeader.Index);
                }
            }
            SetRedraw(1);
        }

        /// <summary>
        /// Takes the cell marks off their row indices before rows move; PutMarkedRows puts them
        /// back on the same rows' new indices.
        /// </summary>
        private List<ListViewItem>[] TakeMarkedRows() {
            // The array is indexed by column position, one list of rows per column; the index
            // lists are emptied because they will be out of date once rows move.
            List<ListViewItem>[] rows = new List<ListViewItem>[m_columns.Count];
            for (int i = 0; i < rows.Length; i++) {
                rows[i] = new List<ListViewItem>();
                for (int x = 0; x < m_columns[i].SelectedListViewItemIndicesCount; x++) {
                    // Each stored index is resolved to its row now, while the indices still match
                    // the current order.
                    rows[i].Add(Items[m_columns[i].SelectedListViewItemIndices[x]]);
                }
                m_columns[i].ClearSelectedListViewItemIndices();
            }
            return rows;
        }

        /// <summary>
        /// Rows no longer in the list lose their marks. The index is looked up in Items, as under
        /// Mono a row's Index can lag behind rows inserted or removed before it.
        /// </summary>
        private void PutMarkedRows(List<ListViewItem>[] rows) {
            // Goes column by column, so each list is put back on the column it was taken from.
            for (int i = 0; i < rows.Length; i++) {
                foreach (ListViewItem item in rows[i]) {
                    // A row removed from the list in the meantime has no index here and is
                    // dropped.
                    if (item.ListView == this) {
                        m_columns[i].AddSelectedListViewItemIndex(Items.IndexOf(item));
                    }
                }
            }
        }

        /// <summary>
        /// Removes the marks that AddSelectedListViewItemIndices put on selected rows and on the
        /// context-menu row, after the export list has been read.
        /// </summary>
        private void RemoveSelectedListViewItemIndices() {
            int x, index;
            ListViewItem item;

            foreach (ColumnHeaderEx columnHeader in m_columns) {
                // Walks each column's marks backwards, since removing one shifts the marks after
                // it.
                for (x = columnHeader.SelectedListViewItemIndicesCount - 1; x >= 0; x--) {
                    index = columnHeader.SelectedListViewItemIndices[x];
                    item = Items[index];
                    if (item.Selected || item == m_contextMenuItem) {
                        columnHeader.RemoveSelectedListViewItemIndex(index);
                    }
                }
            }
        }

        private bool ColumnsSelected() {
            foreach (ColumnHeaderEx columnHeader in m_columns) {
                if (columnHeader.Selected) {
                    return true;
                }
            }
            return false;
        }
        private bool SubItemsSelected() {
            foreach (ColumnHeaderEx columnHeader in m_columns) {
                if (columnHeader.SelectedListViewItemIndicesCount > 0) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// True when the column is selected as a whole or has at least one marked cell.
        /// </summary>
        private bool ColumnOrSubItemsSelected(ColumnHeaderEx columnHeader) {
            if (columnHeader.Selected || columnHeader.SelectedListViewItemIndicesCount > 0) {
                return true;
            }
            return false;
        }
        private bool ColumnsOrSubItemsSelected() {
            foreach (ColumnHeaderEx columnHeader in m_columns) {
                if (ColumnOrSubItemsSelected(columnHeader)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Collects every row that has a mark in any column, each row once, sorted by list index so
        /// the copy runs top to bottom.
        /// </summary>
        private List<ListViewItem> FromSelectedListViewItemIndices() {
            List<ListViewItem> items = new List<ListViewItem>();
            ListViewItem item;
            foreach (ColumnHeaderEx columnHeader in m_columns) {
                if (columnHeader.SelectedListViewItemIndicesCount > 0) {
                    foreach (int index in columnHeader.SelectedListViewItemIndices) {
                        item = Items[index];
                        // The Contains check removes duplicates: a row marked in three columns is
                        // listed once.
                        if (!items.Contains(item)) {
                            items.Add(item);
                        }
                    }
                }
            }
            items.Sort(new SelectedListViewItemIndicesComparer());
            return items;
        }

        /// <summary>
        /// Marks the row's cell in each column that is not selected as a whole; a wholly selected
        /// column already exports every row.
        /// </summary>
        private void AddSelectedListViewItemIndices(ListViewItem item) {
            foreach (ColumnHeaderEx columnHeader in m_columns) {
                if (!columnHeader.Selected) {
                    // Prevents a second mark for the same row in a column.
                    if (!columnHeader.SelectedListViewItemIndicesContains(item.Index)) {
                        columnHeader.AddSelectedListViewItemIndex(item.Index);
                    }
                }
            }
        }

        /// <summary>
        /// Turns selected rows into cell marks, and also the row under the context menu, so a
        /// right-click copy takes in that row even when it is not selected.
        /// </summary>
        private void AddSelectedListViewItemIndices() {
            foreach (ListViewItem item in SelectedItems) {
                AddSelectedListViewItemIndices(item);
            }
            if (m_contextMenuItem != null && !SelectedItems.Contains(m_contextMenuItem)) {
                AddSelectedListViewItemIndices(m_contextMenuItem);
            }

        }

        /// <summary>
        /// Copies the selected rows and cells as text, one cell per line with a blank line between
        /// rows. Returns early when copying is disabled or nothing is selected, marked or under the
        /// context menu.
        /// </summary>
        private void DoClipboardCopy() {
            if (!m_enableClipboardCopying) {
                return;
            }
            if (SelectedItems.Count == 0 && !ColumnsOrSubItemsSelected() && m_contextMenuItem == null) {
                return;
            }
            // The marks added here are temporary; RemoveSelectedListViewItemIndices takes them off
            // after the export list is built.
            AddSelectedListViewItemIndices();

            int itemIndex = -1;

            // GetItemsToExport and GetExportList both read m_copyingToClipboard, so it must be set
            // while GetExportList runs: it drops the header entries and limits the rows and cells
            // to what is selected.
            m_copyingToClipboard = true;
            int countColumn = 0;
            ArrayList exportList = GetExportList(ref countColumn);
            RemoveSelectedListViewItemIndices();
            m_copyingToClipboard = false;

            StringBuilder sb = new StringBuilder();
            ExportObject exportObject;
            ObjectEx obj;

            // For example, row 3 with cells "a" and "b" and row 5 with cell "c" give "a", "b", an
            // empty line and "c", each line ending in a newline.
            for (int x = 0; x < exportList.Count; x++) {
                exportObject = (ExportObject)exportList[x];
                // A change of row index starts a new block; there is no blank line before the
                // first row.
                if (itemIndex != -1 && itemIndex != exportObject.m_item.Index) {
                    sb.AppendLine();
                }
                if (itemIndex != exportObject.m_item.Index) {
                    itemIndex = exportObject.m_item.Index;
                }
                // Cells that are empty after trimming add no line.
                string s = exportObject.m_text.Trim();
                if (s.Length > 0) {
                    // For a row with integral children, the cell's linked formatted objects supply
                    // the lines, each contributing the first entry of its TextList.
                    if (HasIntegralChildItems(exportObject.m_item)) {
                        obj = GetObject(exportObject.m_item.SubItems[exportObject.m_columnIndex]);
                        if (obj != null && obj.LinkedFormattedObjectsCount > 0) {
                            foreach (ObjectEx linkedObject in obj.LinkedFormattedObjects) {
                                sb.AppendLine(linkedObject.TextList[0]);
                            }
                        } else {
                            sb.AppendLine(s);
                        }
                    } else {
                        sb.AppendLine(s);
                    }
                }
            }

            // When nothing was gathered, the clipboard is left as it was.
            if (sb.Length > 0) {
                try {
                    Clipboard.SetText(sb.ToString(), TextDataFormat.UnicodeText);
                } catch (Exception ex) {
                    MessageBox.Show(ex.Message, Resource.GetString("EvteTo.CustomControls.Error"));
                }
            }
        }

        /// <summary>
        /// Returns the ItemInfo.Tag of each selected row in SelectedIndices order, skipping
        /// extended rows and rows without an ItemInfo. Returns null, not an empty list, when
        /// nothing is selected.
        /// </summary>
        public ArrayList GetSelection() {
            ArrayList selection = null;
            if (this.SelectedIndices.Count > 0) {
                selection = new ArrayList(this.SelectedIndices.Count);
                for (int x = 0; x < this.SelectedIndices.Count; x++) {
                    ListViewItem item = this.Items[this.SelectedIndices[x]];
                    if (!IsExtendedItem(item)) {
                        ItemInfo itemInfo = item.Tag as ItemInfo;
                        if (itemInfo != null) {
                            selection.Add(itemInfo.Tag);
                        }
                    }
                }
            }
            return selection;
        }

        /// <summary>
        /// Same as GetSelection, but returns the ItemInfo objects themselves; also null when
        /// nothing is selected.
        /// </summary>
        public ArrayList GetSelectionItemInfo() {
            ArrayList selection = null;
            if (this.SelectedIndices.Count > 0) {
                selection = new ArrayList(this.SelectedIndices.Count);
                for (int x = 0; x < this.SelectedIndices.Count; x++) {
                    ListViewItem item = this.Items[this.SelectedIndices[x]];
                    if (!IsExtendedItem(item)) {
                        ItemInfo itemInfo = item.Tag as ItemInfo;
                        if (itemInfo != null) {
                            selection.Add(itemInfo);
                        }
                    }
                }
            }
            return selection;
        }

        /// <summary>
        /// Finds the column whose cell on this row contains the point, or -1. On success rcSubItem
        /// holds that cell's hit rectangle. j counts sub-items and matches column indexes.
        /// </summary>
        public int DoHitTest(ListViewItem item, int x, int y, ref Rectangle rcSubItem) {
            int j = 0;
            int itemIntegralHeight = GetItemIntegralHeight(item, item.Tag as ItemInfo);
            ObjectEx obj;

            foreach (ListViewItem.ListViewSubItem subItem in item.SubItems) {
                // Hidden columns of zero width cannot be hit; j still advances so it stays in step
                // with the column index.
                if (m_headerControl.Hidden(j) && m_headerControl.Width(j) == 0) {
                    j++;
                    continue;
                }
                // A cell drawn through an ObjectEx is tested against its text rectangle; a cell
                // whose object has empty bounds keeps an empty rectangle and cannot be hit.
                obj = GetObject(subItem);
                if (obj != null) {
                    Rectangle rc = obj.Bounds;
                    if (!rc.IsEmpty) {
                        rcSubItem = obj.GetTextRectangle();
                    }
                } else {
                    rcSubItem = this.GetSubItemRect(item.Index, j);
                    // Plain cells start m_offsetText pixels in. For example, Left 100 and Width 80
                    // with an offset of 4 become Left 104 and Width 76.
                    if (m_offsetText != -1) {
                        rcSubItem = new Rectangle(rcSubItem.Left + m_offsetText, rcSubItem.Top, rcSubItem.Width - m_offsetText, rcSubItem.Height);
                    }
                }
                // The top is pinned to the row's top, and the height grows by the integral height,
                // so clicks on the extra lines below the row still count for this cell.
                rcSubItem.Y = item.Bounds.Top;
                if (itemIntegralHeight > 0) {
                    rcSubItem = new Rectangle(rcSubItem.Left, rcSubItem.Top, rcSubItem.Width, rcSubItem.Height + itemIntegralHeight);

                }
                if (rcSubItem.Contains(x, y)) {
                    return j;
                }
                j++;
                // Cleared before the next cell, so a miss leaves no rectangle from an earlier
                // cell.
                rcSubItem = Rectangle.Empty;
            }
            return -1;
        }

        /// <summary>
        /// Focus changes update m_firstRowWasSelected, and OnSelectedIndexChanged compares the
        /// first row's selection against this flag.
        /// </summary>
        protected override void OnLostFocus(EventArgs e) {
            base.OnLostFocus(e);
            if (Items.Count > 0 && Items[0].Selected && m_firstRowWasSelected) {
                m_firstRowWasSelected = false;
            }
        }

        protected override void OnGotFocus(EventArgs e) {
            base.OnGotFocus(e);
            if (Items.Count > 0 && Items[0].Selected && !m_firstRowWasSelected) {
                m_firstRowWasSelected = true;
            }
        }

        /// <summary>
        /// When the first row's selection differs from m_firstRowWasSelected, the flag is updated
        /// and only that row's bounds are repainted.
        /// </summary>
        protected override void OnSelectedIndexChanged(EventArgs e) {
            base.OnSelectedIndexChanged(e);

            if (Items.Count > 0) {
                bool invalidate = false;
                if (Items[0].Selected && !m_firstRowWasSelected) {
                    invalidate = true;
                    m_firstRowWasSelected = true;
                } else if (!Items[0].Selected && m_firstRowWasSelected) {
                    invalidate = true;
                    m_firstRowWasSelected = false;
                }
                if (invalidate) {
                    this.Invalidate(Items[0].Bounds);
                }
            }

            // The ellipsis button is removed when there is no current column, the column is not an
            // editable ellipsis text box, sub-item selection is off, or a selected row or cell is
            // disabled.
            if (m_ellipsisTextBoxButton != null) {
                if (m_colIndex == -1 || ColumnsEx[m_colIndex].TextBoxType != TextBoxType.EllipsisTextBox || !ColumnsEx[m_colIndex].CanEdit || !m_enableSubitemSelection || !SelectedSubItemsObjectsEnabled(m_colIndex)) {
                    RemoveEllipsisTextBoxButton();
                }
            }
        }
        /// <summary>
        /// False when any selected row that is not extended is disabled, or its cell in this column
        /// holds a disabled object. True with no selection.
        /// </summary>
        private bool SelectedSubItemsObjectsEnabled(int columnIndex) {
            bool enabled = true;
            ObjectEx obj;
            foreach (ListViewItem item in SelectedItems) {
                if (!IsExtendedItem(item)) {
                    if (!ItemEnabled(item)) {
                        enabled = false;
                        break;
                    }

                    obj = GetObject(item.SubItems[columnIndex]);
                    if (obj != null && obj.Disabled) {
                        enabled = false;
                        break;
                    }                    
                }
            }
            return enabled;
        }

        /// <summary>
        /// Reuses one arguments object: the virtual hook runs first, then ItemSelectionChangedEx,
        /// both with the same instance.
        /// </summary>
        private void DoItemSelectionChanged(ListViewItem item, bool isSelected) {
            if (m_itemSelectionChangedEventArgs == null) {
                m_itemSelectionChangedEventArgs = new ItemSelectionChangedEventArgs();
            }
            m_itemSelectionChangedEventArgs.Item = item;
            m_itemSelectionChangedEventArgs.IsSelected = isSelected;
            OnItemSelectionChangedEx(m_itemSelectionChangedEventArgs);
            if (ItemSelectionChangedEx != null) {
                ItemSelectionChangedEx(m_itemSelectionChangedEventArgs);
            }
        }

        protected override void OnItemSelectionChanged(ListViewItemSelectionChangedEventArgs e) {
            base.OnItemSelectionChanged(e);
            // Selection changes made while integral rows are being selected, and rows no longer in
            // the list (Index -1), are ignored.
            if (m_integralItemSelectionChanging || e.Item.Index == -1) {
                return;
            }
            // A Shift range made without the left mouse button, such as with the keyboard, raises
            // one notification with a null row instead of one per row.
            if (Convert.ToBoolean(Control.ModifierKeys & Keys.Shift) && Control.MouseButtons != MouseButtons.Left) {
                DoItemSelectionChanged(null, false);
                return;
            }
            // Rows with integral children and extended rows raise no notification, but their
            // integral rows are still brought into the same selection state.
            if (!HasIntegralChildItems(e.Item) && !IsExtendedItem(e.Item)) {
                DoItemSelectionChanged(e.Item, e.IsSelected);
            }
            DoSelectIntegralItems(e.Item, e.IsSelected);
        }

        [Category("Extended Properties"), DefaultValue(false), Description("Support single item selection for TextWrap columns.")]
        public bool SingleSelect { get { return m_singleSelect; } set { m_singleSelect = value; } }

        /// <summary>
        /// Builds the shared arguments from the current selection. With exactly one selection the
        /// row passes through CheckIntegralItem; otherwise Item is null and IsSelected false. The
        /// same object is reused by later selection events.
        /// </summary>
        public ItemSelectionChangedEventArgs ItemSelectionChangedEventArgs {
            get {
                if (m_itemSelectionChangedEventArgs == null) {
                    m_itemSelectionChangedEventArgs = new ItemSelectionChangedEventArgs();
                }
                if (MultipleItemsSelection() == 1) {
                    ListViewItem item = Items[SelectedIndices[0]];
                    item = CheckIntegralItem(item); 
                    m_itemSelectionChangedEventArgs.Item = item;
                    m_itemSelectionChangedEventArgs.IsSelected = item.Selected;
                } else {
                    m_itemSelectionChangedEventArgs.Item = null;
                    m_itemSelectionChangedEventArgs.IsSelected = false;
                }
                return m_itemSelectionChangedEventArgs;
            }
        }

        protected virtual void OnItemSelectionChangedEx(ItemSelectionChangedEventArgs e) {
        }

        protected virtual void OnLinkLabelClicked(LinkObject linkObject) {
        }
        protected virtual void OnImageClicked(ImageObject imageObject) {
        }
        protected virtual void OnCheckBoxClicked(CheckBoxObject checkBoxObject) {
        }
        protected virtual void OnEllipsisTextBoxEdit(object sender, EllipsisTextBoxEditEventArgs e) {
        }
        protected virtual void OnFilterControlCreated(object sender) {
        }

        /// <summary>
        /// Selects the first row whose tag matches, after clearing the other selections, and
        /// scrolls it into view. When no row matches, the selection is left as it is.
        /// </summary>
        public virtual void SelectItem(object tag) {
            for (int i=0; i<Items.Count; i++) {
                ListViewItem item = Items[i];
                if (CompareTag(item, tag)) {
                    RemoveSelections();
                    item.Selected = true;
                    EnsureVisible(item.Index);
                    return;
                }
            }
        }
        protected virtual bool CompareTag(ListViewItem item, object tag) {
            ItemInfo itemInfo = item.Tag as ItemInfo;

            // == on object compares references, so a boxed value matches only the very same box.
            return itemInfo != null && itemInfo.Tag == tag;
        }

        public bool DefaultShowFiltering {
            get { return m_defaultShowFiltering; }
            set {
                m_defaultShowFiltering = value;
            }
        }

        public bool CacheFilteredItems {
            get { return m_cacheFilteredItems; }
            set { m_cacheFilteredItems = value; }
        }
        /// <summary>
        /// Every set raises LoadingChanged, even when the value is unchanged; while the control is
        /// being disposed nothing more happens after that.
        /// </summary>
        public bool Loading {
            get {
                return m_loading;
            } 
            set {
                m_loading = value;

                if (LoadingChanged != null) {
                    LoadingChanged(m_loading);
                }

                if (m_disposing) {
                    return;
                }
                if (m_loading) {
                    if (m_loadingTimer == null) {
                        // Double-buffered user painting is switched on only for the loading
                        // period, unless m_doubleBuffer already keeps it on.
                        if (!m_doubleBuffer) {
                            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
                        }
                        m_loadingTimer = new System.Windows.Forms.Timer();
                        // The timer is made on the first load and reused afterwards, ticking every
                        // 500 ms while loading.
                        m_loadingTimer.Interval = 500;
                        m_loadingTimer.Tick += new System.EventHandler(OnLoadingTimer);
                    }
                    m_loadingTimer.Start();
                } else {
                    if (!m_doubleBuffer) {
                        this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, false);
                    }
                    StopLoadingTimer();
                    this.Invalidate();
                    // Invalidate only queues a repaint; with an empty list Update paints at once.
                    if (this.Items.Count == 0) {
                        this.Update();
                    }
                }
            }
        }

        [Browsable(false)]
        public EvteTo.CustomControls.ColumnHeaderCollection DefaultFilterColumns { get { return m_defaultFilterColumns; } set { m_defaultFilterColumns = value; } }

        /// <summary>
        /// Returns the first text line of a TextObject cell, or "" when the cell holds none.
        /// </summary>
        public string GetColumnText(ListViewItem item, int index) {
            TextObject obj = GetObject(item.SubItems[index]) as TextObject;
            if (obj != null) {
                return obj.TextList[0];
            }
            return "";
        }

        public string GetColumnLinkLabelText(ListViewItem item, int index) {
            TextObject obj = GetObject(item.SubItems[index]) as TextObject;
            if (obj != null) {
                return obj.LinkLabelText;
            }
            return "";
        }

        /// <summary>
        /// Returns the first text line of a ProgressObject cell, or "" when the cell holds none.
        /// </summary>
        public string GetColumnProgressText(ListViewItem item, int index) {
            ProgressObject obj = GetObject(item.SubItems[index]) as ProgressObject;
            if (obj != null) {
                return obj.TextList[0];
            }
            return "";
        }

        /// <summary>
        /// Stores the sizing state. For end-column or header sizing with show-in-view on, it
        /// recomputes the page size and the in-view rows when the visible row count has changed.
        /// </summary>
        public void SetHitTestSizing(HitTestSizing hitTest) {
            m_hitTestSizing = hitTest;
            if (m_enableShowInView) {
                if (m_hitTestSizing == HitTestSizing.EndColumn || m_hitTestSizing == HitTestSizing.Header) {
                    if (m_visibleCount != CountVisibleRows) {
                        SetPageSize();
                        SetInViewItemsIndices(true);
                    }
                }
            }
            // Rows with integral height are invalidated for end-column, body and header sizing.
            if (m_hitTestSizing == HitTestSizing.EndColumn || m_hitTestSizing == HitTestSizing.Body || m_hitTestSizing == HitTestSizing.Header) {
                InvalidateIntegralHeightItems();
            }
        }

        public virtual void OnExportList() {
        }

        /// <summary>
        /// Appends descendants depth-first, each parent before its own children, skipping integral
        /// children and everything under them. For example, A with children [B, integral I, C] and
        /// B with child D yields B, D, C.
        /// </summary>
        private void GetChildItems(ListViewItem item, List<ListViewItem> childItems) {
            ItemInfo itemInfo = item.Tag as ItemInfo;
            if (itemInfo != null && itemInfo.ChildItemCount > 0) {
                foreach (ListViewItem child in itemInfo.ChildItems) {
                    if (!IsIntegralItem(child)) {
                        childItems.Add(child);
                        GetChildItems(child, childItems);
                    }
                }
            }
        }

        /// <summary>
        /// Lists the rows to export. When copying: every row if a column is wholly selected,
        /// otherwise the marked rows in index order, otherwise none. Otherwise: every row, plus the
        /// hidden descendants of collapsed rows right after their parent when a collapse/expand
        /// column exists. Integral rows are left out.
        /// </summary>
        private List<ListViewItem> GetItemsToExport() {
            List<ListViewItem> items = new List<ListViewItem>();

            bool collapseExpandColumnFound = CollapseExpandColumnFound();
            System.Collections.IEnumerator listViewItems = null;
            if (m_copyingToClipboard) {
                if (ColumnsSelected()) {
                    listViewItems = Items.GetEnumerator();                
                } else if (SubItemsSelected()) {
                    List<ListViewItem> list = FromSelectedListViewItemIndices();                    
                    if (list != null) {
                        listViewItems = list.GetEnumerator();                
                    }
                }
            } else {
                listViewItems = Items.GetEnumerator();                
            }
            if (listViewItems != null) {
                while (listViewItems.MoveNext()) {
                    ListViewItem item = listViewItems.Current as ListViewItem;
                    if (!IsIntegralItem(item)) {
                        items.Add(item);
                        // Children of collapsed rows are not added when copying, so only rows in
                        // the list are copied.
                        if (!m_copyingToClipboard) {
                            if (collapseExpandColumnFound && !GetItemExpandState(item)) {
                                GetChildItems(item, items);
                            }
                        }
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Builds a flat list: first one header entry per visible column in display order (not when
        /// copying; countColumn counts these), then one entry per row and visible column. When
        /// copying, a cell is included only if its column is selected and either has no marks or
        /// has this row marked.
        /// </summary>
        public ArrayList GetExportList(ref int countColumn) {
            countColumn = 0;
            ArrayList exportList = new ArrayList();
            int[] orderArray = new int[m_columns.Count];
            bool[] meterColumns = new bool[m_columns.Count];
            // orderArray holds column indexes in display order, so the export follows the column
            // order on screen rather than creation order.
            m_headerControl.GetOrderArray(orderArray);
            int i;
            if (!m_copyingToClipboard) {
                for (i = 0; i < orderArray.Length; i++) {
                    int index = orderArray[i];
                    if (!m_columns[index].Hidden) {
                        ExportObject exportObject = new ExportObject();
                        exportObject.m_text = m_columns[index].Text;
                        exportObject.m_columnIndex = index;
                        exportObject.m_columnStyle = m_headerControl.GetColumnStyle(index);
                        // A meter column whose header contains '%' exports its cells as
                        // percentages. When copying, the header loop does not run, so meter cells
                        // are copied as plain numbers.
                        if (exportObject.m_columnStyle == ColumnStyle.Meter && exportObject.m_text.IndexOf('%') != -1) {
                            meterColumns[index] = true;
                        }
                        exportList.Add(exportObject);
                        countColumn++;
                    }
                }
            }
            foreach (ListViewItem item in GetItemsToExport()) {
                for (i = 0; i < orderArray.Length; i++) {
                    int index = orderArray[i];
                    if (!m_columns[index].Hidden) {
                        if (!m_copyingToClipboard || ColumnOrSubItemsSelected(m_columns[index]) && (m_columns[index].SelectedListViewItemIndicesCount <= 0 || m_columns[index].SelectedListViewItemIndicesContains(item.Index))) {
                            ExportObject exportObject = new ExportObject();
                            exportObject.m_columnIndex = index;
                            ColumnStyle columnStyle = m_headerControl.GetColumnStyle(index);
                            exportObject.m_columnStyle = columnStyle;
                            exportObject.m_item = item;
                            ListViewItem.ListViewSubItem subItem = item.SubItems[index];
                            ObjectEx obj = GetObject(subItem);
                            if (obj != null) {
                                if (columnStyle == ColumnStyle.Image || columnStyle == ColumnStyle.Checkbox) {
                                    exportObject.m_imageIndex = obj.ImageIndex;
                                } else if (columnStyle == ColumnStyle.Meter) {
                                    // Negative levels are exported as 0. For example, level 42
                                    // under a header "Load %" becomes "42%", and under a header
                                    // without '%' it becomes "42" with the Numeric style.
                                    int level = ((MeterObject)obj).Level;
                                    if (level < 0) {
                                        level = 0;
                                    }
                                    exportObject.m_text = level.ToString();

                                    if (meterColumns[index]) {
                                        exportObject.m_text += '%';
                                    } else {
                                        exportObject.m_columnStyle = ColumnStyle.Numeric;
                                    }

                                } else if (columnStyle == ColumnStyle.progress) {
                                    // A progress cell with a negative level exports its text;
                                    // otherwise the level as a percentage, such as "75%".
                                    int level = ((ProgressObject)obj).Level;
                                    if (level<0) {
                                        exportObject.m_text = obj.TextList[0];
                                    } else {
                                        exportObject.m_text = level.ToString() + "%";
                                    }
                                } else {
                                    if (obj.TextList[0] == null) {
                                        exportObject.m_text = "";
                                    } else {
                                        // For a multi-line object, MultiLineIndex picks the line
                                        // to export; otherwise the first line.
                                        if (obj.MultiLineIndex != -1) {
                                            exportObject.m_text = obj.TextList[obj.MultiLineIndex];
                                        } else {
                                            exportObject.m_text = obj.TextList[0];
                                        }
                                    }
                                }
                            } else {
                                // Cells without an ObjectEx use the sub-item text, with null
                                // turned into "".
                                if (subItem.Text == null) {
                                    exportObject.m_text = "";
                                } else {
                                    exportObject.m_text = subItem.Text;
                                }
                            }

                            // The column tag may rewrite the text into its display form, so
                            // edit-type columns export what the user sees.
                            GetEditDisplayText(GetColumnHeaderTag(index), ref exportObject.m_text);

                            exportList.Add(exportObject);
                        }
                    }                
                }
            }
            return exportList;
        }
        /// <summary>
        /// The cell must hold a TextObject. Both the object's first line and the sub-item text
        /// change only when the text differs. Returns the object.
        /// </summary>
        public TextObject UpdateTextSubitem(ListViewItem item, int subitemIndex, string newText) {
            TextObject txtObj = GetObject(item.SubItems[subitemIndex]) as TextObject;
            if (txtObj.TextList[0] != newText) {
                txtObj.TextList[0] = newText;
                item.SubItems[subitemIndex].Text = newText;
            }
            return txtObj;
        }

        /// <summary>
        /// Assigns only when the text differs.
        /// </summary>
        public void UpdateSimpleTextSubitem(ListViewItem item, int subitemIndex, string newText) {
            if (item.SubItems[subitemIndex].Text != newText) {
                item.SubItems[subitemIndex].Text = newText;
            }
        }

        /// <summary>
        /// Sorts by a sortable column: ascending first, then toggling; the other columns lose
        /// their sort order.
        /// </summary>
        private void DoSort(int col) {
            if (col < 0 || col >= m_columns.Count || !m_headerControl.CanSort(col)) {
                return;
            }
            // Only Ascending turns into Descending; None and Descending both turn into Ascending.
            SortOrder order = m_columns[col].SortOrder == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
            foreach (ColumnHeaderEx column in m_columns) {
                column.SortOrder = SortOrder.None;
            }
            m_columns[col].SortOrder = order;
            RemoveTextBox();

            // While sorting is held back, the sorter is stored and applied later by
            // EnableSorting(-1); the last stored sorter wins.
            IComparer sorter = new ListViewExComparer(this, col, order);
            if (m_delaySorting) {
                m_delayedSorter = sorter;
            } else {
                // Marks are taken off before the sort and put back after it, so each mark stays on
                // its row and not on a row index.
                List<ListViewItem>[] marked = TakeMarkedRows();
                ListViewItemSorter = sorter;
                Sort();
                PutMarkedRows(marked);
            }
            // The header is repainted so it shows the new sort order.
            WinUserCall.InvalidateRect(m_hHeaderControl, IntPtr.Zero, 1);
            if (m_savePropWhenModified) {
                SaveProp();
            }
            this.Invalidate();
        }

        /// <summary>
        /// Rows added from now on keep the order they are added in, until EnableSorting.
        /// </summary>
        public void DisableSorting() {
            // A set ListViewItemSorter makes the list sort on every add; it is set aside in
            // m_delayedSorter and the list is left unsorted until EnableSorting.
            m_delaySorting = true;
            if (ListViewItemSorter != null) {
                m_delayedSorter = ListViewItemSorter;
                ListViewItemSorter = null;
            }
        }

        /// <summary>
        /// Sorts again: by the given column, or with -1 by the sort that was in effect.
        /// </summary>
        public void EnableSorting(int col) {
            // A column index drops the stored sorter and goes through DoSort, which toggles, so a
            // column that was sorted ascending ends up descending.
            m_delaySorting = false;
            if (col != -1) {
                m_delayedSorter = null;
                DoSort(col);
            } else if (m_delayedSorter != null) {
                List<ListViewItem>[] marked = TakeMarkedRows();
                ListViewItemSorter = m_delayedSorter;
                m_delayedSorter = null;
                Sort();
                PutMarkedRows(marked);
            }
        }

        /// <summary>
        /// Compares rows by a column in the column's style. Tree rows stay under their parent and
        /// integral rows under their owner: rows are compared through their ancestors.
        /// </summary>
        private class ListViewExComparer : IComparer {
            private ListViewEx m_listView;
            private int m_col;
            private SortOrder m_order;
            private ColumnStyle m_style;

            /// <summary>
            /// The column style is read once, when the comparer is created.
            /// </summary>
            public ListViewExComparer(ListViewEx listView, int col, SortOrder order) {
                m_listView = listView;
                m_col = col;
                m_order = order;
                m_style = listView.m_columns[col].ColumnStyle;
            }

            /// <summary>
            /// Builds the chain from the top ancestor down to the row, taking IntegralItemParent
            /// before ParentItem, so an integral row is placed under its owner.
            /// </summary>
            private static List<ListViewItem> Path(ListViewItem item) {
                List<ListViewItem> path = new List<ListViewItem>();
                while (item != null) {
                    path.Insert(0, item);
                    ItemInfo itemInfo = item.Tag as ItemInfo;
                    item = itemInfo == null ? null : (itemInfo.IntegralItemParent != null ? itemInfo.IntegralItemParent : itemInfo.ParentItem);
                }
                return path;
            }

            /// <summary>
            /// Compares the first ancestors where the two chains part. For example, child A1 of A
            /// against row B compares A with B, so children stay with their parent.
            /// </summary>
            public int Compare(object x, object y) {
                List<ListViewItem> px = Path((ListViewItem)x);
                List<ListViewItem> py = Path((ListViewItem)y);
                int n = Math.Min(px.Count, py.Count);
                for (int i = 0; i < n; i++) {
                    if (px[i] != py[i]) {
                        if (m_listView.IsIntegralItem(px[i]) && m_listView.IsIntegralItem(py[i])) {
                            // Two integral rows under the same owner keep the order of the owner's
                            // IntegralChildItems, whatever the sort direction.
                            ItemInfo owner = (ItemInfo)px[i - 1].Tag;
                            return owner.IntegralChildItems.IndexOf(px[i]).CompareTo(owner.IntegralChildItems.IndexOf(py[i]));
                        }
                        // An integral row comes before a non-integral sibling, so integral rows
                        // stay right under their owner.
                        if (m_listView.IsIntegralItem(px[i])) {
                            return -1;
                        }
                        if (m_listView.IsIntegralItem(py[i])) {
                            return 1;
                        }
                        // Only the cell comparison is reversed for a descending sort; the
                        // placement of tree and integral rows is not.
                        int result = CompareCells(px[i], py[i]);
                        return m_order == SortOrder.Descending ? -result : result;
                    }
                }
                // When one chain is the start of the other, the shorter one, the ancestor, comes
                // first: A always comes before A1.
                return px.Count.CompareTo(py.Count);
            }

            private int CompareCells(ListViewItem x, ListViewItem y) {
                // A row with too few sub-items for the column is ordered by its sub-item count
                // instead.
                if (m_col >= x.SubItems.Count || m_col >= y.SubItems.Count) {
                    return x.SubItems.Count.CompareTo(y.SubItems.Count);
                }
                ObjectEx ox = m_listView.GetObject(x.SubItems[m_col]);
                ObjectEx oy = m_listView.GetObject(y.SubItems[m_col]);
                string tx = m_listView.GetSubItemText(x, m_col);
                string ty = m_listView.GetSubItemText(y, m_col);
                // Meter, progress, image and checkbox columns use their objects' values when both
                // cells hold suitable objects; otherwise the comparison falls through to the text
                // comparison at the end.
                switch (m_style) {
                    case ColumnStyle.Meter:
                        if (ox is MeterObject && oy is MeterObject) {
                            return ((MeterObject)ox).Level.CompareTo(((MeterObject)oy).Level);
                        }
                        break;
                    case ColumnStyle.progress:
                        if (ox is ProgressObject && oy is ProgressObject) {
                            return ((ProgressObject)ox).Level.CompareTo(((ProgressObject)oy).Level);
                        }
                        break;
                    case ColumnStyle.Image:
                    case ColumnStyle.Checkbox:
                        if (ox != null && oy != null) {
                            return ox.ImageIndex.CompareTo(oy.ImageIndex);
                        }
                        break;
                    case ColumnStyle.Numeric:
                    case ColumnStyle.NumericText:
                    case ColumnStyle.StorageText:
                    case ColumnStyle.Date: {
                            double dx, dy;
                            // For example, "1,024 KB" reads as 1024 and "12.5 MB" as 12.5, so 12.5
                            // sorts first. When either text has no leading number, the texts are
                            // compared instead.
                            if (LeadingNumber(tx, out dx) && LeadingNumber(ty, out dy)) {
                                return dx.CompareTo(dy);
                            }
                        }
                        break;
                }
                return String.Compare(tx, ty, StringComparison.CurrentCultureIgnoreCase);
            }

            /// <summary>
            /// Reads the longest run of digits, '.', ',' and a '-' in first place after trimming.
            /// Commas are removed and the run is parsed with the invariant culture, so '.' is the
            /// decimal point. An empty run does not parse.
            /// </summary>
            private static bool LeadingNumber(string text, out double value) {
                int end = 0;
                text = text.Trim();
                while (end < text.Length && (Char.IsDigit(text[end]) || text[end] == '.' || text[end] == ',' || (end == 0 && text[end] == '-'))) {
                    end++;
                }
                return Double.TryParse(text.Substring(0, end).Replace(",", ""), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);
            }
        }

        /// <summary>
        /// The column indexes of the filter columns; without columns, every column.
        /// </summary>
        private int[] CreateFilterColumnsIndex(EvteTo.CustomControls.ColumnHeaderCollection columns) {
            // Without filter columns, the filter searches every column.
            if (columns == null || columns.Count == 0) {
                int[] all = new int[m_columns.Count];
                for (int i = 0; i < all.Length; i++) {
                    all[i] = i;
                }
                return all;
            }
            List<int> indexes = new List<int>(columns.Count);
            foreach (ColumnHeaderEx column in columns) {
                // Given columns that are not in this list are skipped; the rest keep the order
                // they were given in.
                int index = ((IList)m_columns).IndexOf(column);
                if (index != -1) {
                    indexes.Add(index);
                }
            }
            return indexes.ToArray();
        }

        /// <summary>
        /// True when one of the columns shows the text, ignoring case.
        /// </summary>
        private bool ItemContainsString(ListViewItem item, int[] arrIndex, string text) {
            foreach (int index in arrIndex) {
                string cellText = GetSubItemText(item, index);
                // Date cells go through Util.StringA.FormatDate before matching, so the filter
                // text is compared with the formatted form.
                if (m_headerControl.GetColumnStyle(index) == ColumnStyle.Date) {
                    Util.StringA.FormatDate(ref cellText);
                }
                // Matching ignores case, so "abc" matches "xABCy". An empty filter text matches
                // every non-null cell, as IndexOf returns 0 for an empty string.
                if (cellText != null && cellText.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Clears the filter: the cached rows come back; without a cache the list is reloaded.
        /// </summary>
        public void DoResetItems() {
            if (m_cachedItems != null && m_cachedItems.Count > 0) {
                SetRedraw(0);
                m_filtering = true;
                // The list is cleared first, so AddAllItemsFromCache does not add rows that are
                // already there.
                RemoveItems(false);
                AddAllItemsFromCache();
                m_filtering = false;
                SetRedraw(1);
            } else {
                // With no cache there is nothing to restore from, so the owner is asked to reload.
                DoRefreshInternal();
            }
            // Raised in both branches, so listeners hear about every reset.
            DoFilteringComplete();
        }

        /// <summary>
        /// Asks the owner to reload the list through DoRefreshList.
        /// </summary>
        private void DoRefreshInternal() {
            // An open edit box is closed before the reload.
            RemoveTextBox();
            if (DoRefreshList != null) {
                DoRefreshList(this);
            }
        }

        /// <summary>
        /// Raises DisplayMsg with the display message; a handler can change it before it is shown.
        /// </summary>
        private void DoDisplayMessage() {
            // Reuses one arguments object, filled with the current message each time.
            if (m_displayMessageEventArgs == null) {
                m_displayMessageEventArgs = new DisplayMessageEventArgs();
            }
            m_displayMessageEventArgs.Message = m_displayMessage;
            if (DisplayMsg != null) {
                DisplayMsg(this, m_displayMessageEventArgs);
            }
            // A handler that sets the message to null leaves an empty message; the repaint shows
            // whatever was kept.
            m_displayMessage = m_displayMessageEventArgs.Message != null ? m_displayMessageEventArgs.Message : string.Empty;
            this.Invalidate();
        }
    }

    /// <summary>
    /// Orders rows by their index in the list.
    /// </summary>
    public class SelectedListViewItemIndicesComparer : IComparer<ListViewItem> {
        public int Compare(ListViewItem x, ListViewItem y) {
            // A row that is no longer in a list has Index -1 and sorts first.
            return x.Index.CompareTo(y.Index);
        }
    }
}

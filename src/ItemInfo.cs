/*
 * Holds per-item tree bookkeeping for a list view, plus the event-argument classes its events
 * carry. An ItemInfo belongs to one ListViewItem and records that item's flags, its parent and
 * ordered lists of child ListViewItems. It also keeps two separate child lists, hidden and
 * integral, each with its own parent reference. Every child's Tag must itself be an ItemInfo,
 * because the last-child flag is written through that Tag after each add, insert or remove. The
 * remaining classes are plain holders that carry the item, subitem, label, state, cursor location
 * or index ranges for the control's events.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;

namespace EvteTo.CustomControls {
    #region Object Definitions
    /// <summary>
    /// Children are other ListViewItems; their Tags must hold ItemInfo objects, or SetLastChildItem
    /// throws when the child list changes.
    /// </summary>
    public class ItemInfo {
        bool  m_expanded;
        bool  m_inView;
        bool  m_hasRadioButton;
        /// <summary>
        /// Items start enabled, while every other flag starts false.
        /// </summary>
        bool  m_enabled = true;
        bool  m_lastChildItem;
        bool  m_hasTriStateRBChildItems;
        object m_id;
        object m_tag;
        ItemStyle  m_style;
        ListViewItem m_parentItem = null;
        /// <summary>
        /// Stays null until the first AddChildItem or InsertChildItem, which creates it with room
        /// for 10; the same lazy creation applies to the hidden and integral lists.
        /// </summary>
        ArrayList m_childItems = null;
        /// <summary>
        /// Hidden children are tracked apart from m_childItems, and this parent reference is
        /// cleared once the last hidden child is removed.
        /// </summary>
        ListViewItem m_hiddenItemParent = null;
        ArrayList m_hiddenChildItems = null;
        /// <summary>
        /// The integral list drives m_expanded: adding an integral child sets it true, and emptying
        /// the list sets it false.
        /// </summary>
        ListViewItem m_integralItemParent = null;
        ArrayList m_integralChildItems = null;

        public ItemInfo()
        {
        }

        public ItemInfo(object tag) : this()
        {
            m_tag = tag;
        }

        public bool Expanded {
            get {
                return m_expanded;
            }
            set {
                m_expanded = value;
            }
        }

        public bool InView {
            get {
                return m_inView;
            }
            set {
                m_inView = value;
            }
        }

        public bool HasRadioButton {
            get {
                return m_hasRadioButton;
            }
            set {
                m_hasRadioButton = value;
            }
        }

        public bool Enabled {
            get {
                return m_enabled;
            }
            set {
                m_enabled = value;
            }
        }

        public bool LastChildItem {
            get {
                return m_lastChildItem;
            }
            set {
                m_lastChildItem = value;
            }
        }

        public bool HasTriStateRBChildItems {
            get {
                return m_hasTriStateRBChildItems;
            }
            set {
                m_hasTriStateRBChildItems = value;
            }
        }

        public object ID {
            get {
                return m_id;
            }
            set {
                m_id = value;
            }
        }

        public object Tag {
            get {
                return m_tag;
            }
            set {
                m_tag = value;
            }
        }

        public ItemStyle Style {
            get {
                return m_style;
            }
            set {
                m_style = value;
            }
        }

        public ListViewItem ParentItem {
            get {
                return m_parentItem;
            }
            set {
                m_parentItem = value;
            }
        }

        /// <summary>
        /// Returns the live list, or null before any child was added; changes made directly to it
        /// skip ResetLastChildItem.
        /// </summary>
        public ArrayList ChildItems {
            get {
                return m_childItems;
            }
        }

        /// <summary>
        /// Null-safe count that reports 0 when the list was never created.
        /// </summary>
        public int ChildItemCount {
            get {
                if (m_childItems != null)
                    return m_childItems.Count;
                return 0;
            }
        }

        /// <summary>
        /// The child's Tag must be an ItemInfo; any other Tag makes ii null and the assignment
        /// throws NullReferenceException.
        /// </summary>
        void SetLastChildItem(ListViewItem item, bool lastChildItem)
        {
            ItemInfo ii = item.Tag as ItemInfo;
            ii.LastChildItem = lastChildItem;
        }

        /// <summary>
        /// Clears the flag on every child, then sets it on the final entry, so exactly one child,
        /// the last in list order, ends up marked. With no children, no flags are touched.
        /// </summary>
        public void ResetLastChildItem()
        {
            if (this.ChildItemCount > 0) {
                foreach (ListViewItem item in m_childItems) {
                    SetLastChildItem(item, false);
                }
                SetLastChildItem((m_childItems[m_childItems.Count-1] as ListViewItem), true);
            }
        }

        /// <summary>
        /// insertIndex is a list view position (ListViewItem.Index), not a position in
        /// m_childItems, and children are kept in view order. An item already in the list is
        /// ignored, and the current child count is returned in every case.
        /// </summary>
        public int AddChildItem(ListViewItem item, int insertIndex)
        {
            if (m_childItems == null)
                m_childItems = new ArrayList(10);
            if (m_childItems.Contains(item) == false) {
                int lowIndex = -1;
                int highIndex = -1;
                if (this.ChildItemCount > 0) {
                    // Index is -1 for an item that is not in a ListView. If the first child is not
                    // in a view and a specific position is requested, the method returns without
                    // adding.
                    lowIndex = (m_childItems[0] as ListViewItem).Index;
                    if ((insertIndex != -1) && (lowIndex == -1))
                        return this.ChildItemCount;
                    if (m_childItems.Count > 1)
                         highIndex = (m_childItems[m_childItems.Count-1] as ListViewItem).Index;
                    else highIndex = lowIndex;
                }
                // Example: with children at view indices 5, 6 and 7, insertIndex 9 or -1 appends,
                // insertIndex 3 inserts at the front, and insertIndex 6 goes to the search below.
                if ((this.ChildItemCount == 0) || (insertIndex == -1) || (insertIndex > highIndex))
                    m_childItems.Add(item);
                else if (insertIndex < lowIndex)
                    m_childItems.Insert(0, item);
                else {
                    // When the parent item is not in a view, a position between the first and last
                    // child cannot be resolved, so nothing is added.
                    if ((m_parentItem != null) && (m_parentItem.Index == -1))
                        return this.ChildItemCount;
                    int i = 0;
                    // Finds the child that currently sits at insertIndex and places the new item
                    // before it. Example: with children at 5 and 8, insertIndex 6 matches nothing,
                    // so i ends at 2 and the item is appended.
                    for ( ; i < m_childItems.Count; i++) {
                        ListViewItem siblingItem = m_childItems[i] as ListViewItem;
                        if (siblingItem.Index == insertIndex)
                            break;
                    }
                    m_childItems.Insert(i, item);
                }
                this.ResetLastChildItem();
            }
            return this.ChildItemCount;
        }

        /// <summary>
        /// Unlike AddChildItem, insertIndex here is a position in m_childItems. Example: with 3
        /// children, 1 inserts at position 1, 3 inserts at the end and 4 is added at the end. -1
        /// appends, while any other negative value inserts at the front.
        /// </summary>
        public int InsertChildItem(ListViewItem item, int insertIndex)
        {
            if (m_childItems == null)
                m_childItems = new ArrayList(10);
            if (m_childItems.Contains(item) == false) {
                if ((this.ChildItemCount == 0) || (insertIndex == -1) || (insertIndex > m_childItems.Count))
                    m_childItems.Add(item);
                else if (insertIndex < 0)
                    m_childItems.Insert(0, item);
                else {
                    m_childItems.Insert(insertIndex, item);
                }
                this.ResetLastChildItem();
            }
            return this.ChildItemCount;
        }

        /// <summary>
        /// Re-marks the new last child after a removal. If the list becomes empty, no flag is
        /// reset, including the removed item's own flag.
        /// </summary>
        public int RemoveChildItem(ListViewItem item)
        {
            if ((m_childItems != null) && (m_childItems.Contains(item))) {
                m_childItems.Remove(item);
                this.ResetLastChildItem();
            }
            return this.ChildItemCount;
        }

        /// <summary>
        /// Empties the list but keeps the object, and does not touch any LastChildItem flag.
        /// </summary>
        public void RemoveChildItems()
        {
            if (m_childItems != null)
                m_childItems.Clear();
        }

        /// <summary>
        /// Returns the child just before item, or the second child when item is first. Example: for
        /// children A, B, C, B gives A and A gives B. An item not in the list gets IndexOf -1, so
        /// index -2 falls back to 1. The method returns null with fewer than two children.
        /// </summary>
        public ListViewItem GetASiblingItem(ListViewItem item)
        {
            if (this.ChildItemCount > 1) {
                int index = m_childItems.IndexOf(item) - 1;
                if (index < 0)
                    index = 1;
                return m_childItems[index] as ListViewItem;
            }
            return null;
        }

        /// <summary>
        /// Returns null when item is the last child or the only child. An item not in the list gets
        /// IndexOf -1, so the first child is returned.
        /// </summary>
        public ListViewItem GetNextSiblingItem(ListViewItem item)
        {
            if (this.ChildItemCount > 1) {
                int index = m_childItems.IndexOf(item);
                if ((index + 1) < m_childItems.Count)
                    return m_childItems[index+1] as ListViewItem;
            }
            return null;
        }

        /// <summary>
        /// Last in list order, which matches the child flagged by ResetLastChildItem.
        /// </summary>
        public ListViewItem GetLastChildItem()
        {
            if (this.ChildItemCount > 0) {
                return m_childItems[m_childItems.Count-1] as ListViewItem;
            }
            return null;
        }

        public ListViewItem HiddenItemParent {
            get {
                return m_hiddenItemParent;
            }
            set {
                m_hiddenItemParent = value;
            }
        }

        public ArrayList HiddenChildItems {
            get {
                return m_hiddenChildItems;
            }
        }

        public int HiddenChildItemCount {
            get {
                if (m_hiddenChildItems != null)
                    return m_hiddenChildItems.Count;
                return 0;
            }
        }

        /// <summary>
        /// Duplicates are ignored. HiddenItemParent is not set here and has to be assigned
        /// separately.
        /// </summary>
        public int AddHiddenChildItem(ListViewItem item)
        {
            if (m_hiddenChildItems == null)
                m_hiddenChildItems = new ArrayList(10);
            if (m_hiddenChildItems.Contains(item) == false) {
                m_hiddenChildItems.Add(item);
            }
            return this.HiddenChildItemCount;
        }

        /// <summary>
        /// The parent reference is cleared whenever the count is 0, even if item was not in the
        /// list or the list was never created.
        /// </summary>
        public int RemoveHiddenChildItem(ListViewItem item)
        {
            if ((m_hiddenChildItems != null) && (m_hiddenChildItems.Contains(item))) {
                m_hiddenChildItems.Remove(item);
            }
            int cnt = this.HiddenChildItemCount;
            if (cnt == 0)
                m_hiddenItemParent = null;
            return cnt;
        }

        public ListViewItem IntegralItemParent {
            get {
                return m_integralItemParent;
            }
            set {
                m_integralItemParent = value;
            }
        }

        public ArrayList IntegralChildItems {
            get {
                return m_integralChildItems;
            }
        }

        public int IntegralChildItemCount {
            get {
                if (m_integralChildItems != null)
                    return m_integralChildItems.Count;
                return 0;
            }
        }

        /// <summary>
        /// Any successful call leaves at least one integral child, so it always marks this item
        /// expanded.
        /// </summary>
        public int AddIntegralChildItem(ListViewItem item)
        {
            if (m_integralChildItems == null)
                m_integralChildItems = new ArrayList(10);
            if (m_integralChildItems.Contains(item) == false) {
                m_integralChildItems.Add(item);
            }
            int cnt = this.IntegralChildItemCount;
            if (cnt > 0) {
                m_expanded = true;
            }
            return cnt;
        }

        /// <summary>
        /// m_expanded is cleared whenever the count is 0. Calling this on an item with no integral
        /// list therefore collapses it.
        /// </summary>
        public int RemoveIntegralChildItem(ListViewItem item)
        {
            if ((m_integralChildItems != null) && (m_integralChildItems.Contains(item))) {
                m_integralChildItems.Remove(item);
            }
            int cnt = this.IntegralChildItemCount;
            if (cnt == 0) {
                m_expanded = false;
            }
            return cnt;
        }
    }

    /// <summary>
    /// Public fields with defaults of empty text and -1 for both the column and image indexes.
    /// </summary>
    public class ExportObject
    {
        public string        m_text = string.Empty;
        public int           m_columnIndex = -1;
        public int           m_imageIndex = -1;
        public ColumnStyle   m_columnStyle;
        public ListViewItem  m_item;
    }

    public class ListViewEventArgs  : EventArgs {
		private ListViewItem m_item;

		public ListViewItem Item {
			// Get current list view item.
			get { return m_item; }
			// Set current list view item.
			set { m_item = value; }
		}
	}

	/*****************************************************************************
	 * ListViewCancelEventArgs defines properties and methods to contain the 
	 * event information about events which can cancel.
	 *****************************************************************************/
	public class ListViewCancelEventArgs  : CancelEventArgs {
		private ListViewItem m_itemOld;
		private ListViewItem m_itemNew;

		public ListViewItem ItemOld {
			// Get the original list view item.
			get { return m_itemOld; }
			// Set the original list view item.
			set { m_itemOld = value; }
		}

		public ListViewItem ItemNew {
			// Get the new list view item.
			get { return m_itemNew; }
			// Set the new list view item.
			set { m_itemNew = value; }
		}
	}

    /// <summary>
    /// Label starts as an empty string, and the item and subitem fields start null.
    /// </summary>
    public class CBSelectedChangedCommitedEventArgsEx : EventArgs {
        private string   m_label = "";
        private object   m_tag;
        private ListViewItem    m_item;
        private ListViewItem.ListViewSubItem m_subItem;
        public CBSelectedChangedCommitedEventArgsEx()
        {
        }

        public object Tag {
            get {
                return m_tag;
            }
            set {
                m_tag = value;
            }
        }
        public string Label {
            get {
                return m_label;
            }
            set {
                m_label = value;
            }
        }
		public ListViewItem Item {
			get { return m_item; }
			set { m_item = value; }
		}
		public ListViewItem.ListViewSubItem SubItem {
			get { return m_subItem; }
			set { m_subItem = value; }
		}
    }

    /// <summary>
    /// CancelEdit starts false and Label starts as an empty string, while Tag and UserData are
    /// untyped object slots.
    /// </summary>
    public class LabelEditEventArgsEx : EventArgs {
        private bool     m_cancelEdit = false;
        private string   m_label = "";
        private object   m_tag;
        private object   m_userData;
        private ListViewItem    m_item;
        private ListViewItem.ListViewSubItem m_subItem;
        public LabelEditEventArgsEx()
        {
        }
        public bool CancelEdit {
            get {
                return m_cancelEdit;
            }
            set {
                m_cancelEdit = value;
            }
        }

        public object Tag {
            get {
                return m_tag;
            }
            set {
                m_tag = value;
            }
        }

        public object UserData {
            get {
                return m_userData;
            }
            set {
                m_userData = value;
            }
        }

        public string Label {
            get {
                return m_label;
            }
            set {
                m_label = value;
            }
        }
		public ListViewItem Item {
			get { return m_item; }
			set { m_item = value; }
		}
		public ListViewItem.ListViewSubItem SubItem {
			get { return m_subItem; }
			set { m_subItem = value; }
		}
    }
    public class ContextMenuEventArgs : EventArgs {
		// Whether the ListView control event handler has canceled the 
		// event or not.
		private bool m_cancel;
		// The location of the cursor in the ListView control.
        private Point m_pt;
		// The item to which this event refers.
		private ListViewItem m_item;

		public bool Cancel {
			get { return m_cancel; }
			set { m_cancel = value;}
		}

		public ListViewItem Item {
			get { return m_item; }
			set { m_item = value; }
		}

        public Point Location {
            get { return m_pt; }
            set { m_pt = value; }
        }

    }

    /// <summary>
    /// Carries two start/end index pairs, named In and Out, with a ForceChange flag that defaults
    /// to false.
    /// </summary>
    public class InViewItemsChangedEventArgs : EventArgs {
        int  m_startIndexIn;
        int  m_endIndexIn;
        int  m_startIndexOut;
        int  m_endIndexOut;
        bool  m_forceChange = false;

        public int  StartIndexIn {
            get {
                return m_startIndexIn;
            }
            set {
                m_startIndexIn = value;
            }
        }

        public int  EndIndexIn {
            get {
                return m_endIndexIn;
            }
            set {
                m_endIndexIn = value;
            }
        }

        public int  StartIndexOut {
            get {
                return m_startIndexOut;
            }
            set {
                m_startIndexOut = value;
            }
        }

        public int  EndIndexOut {
            get {
                return m_endIndexOut;
            }
            set {
                m_endIndexOut = value;
            }
        }
        public bool  ForceChange {
            get {
                return m_forceChange;
            }
            set {
                m_forceChange = value;
            }
        }
    }

    /// <summary>
    /// Extends CancelEventArgs, so it also carries the inherited Cancel flag next to the text
    /// object and item.
    /// </summary>
    public class TLViewCancelEventArgs : CancelEventArgs {
        ObjectEx  m_textObject;
        ListViewItem m_item;

        public ObjectEx TextObject {
            get {
                return m_textObject;
            }
            set {
                m_textObject = value;
            }
        }

        public ListViewItem Item {
            get {
                return m_item;
            }
            set {
                m_item = value;
            }
        }
    }

    /// <summary>
    /// Extends CancelEventArgs, so its Cancel flag travels with the new CheckBoxState, the object
    /// and the item.
    /// </summary>
    public class CheckBoxStateChangedEventArgs : CancelEventArgs {
        ObjectEx      m_object;
        ListViewItem  m_item;
        CheckBoxState m_state;

		public ObjectEx Object {
			get { return m_object; }
			set { m_object = value;}
		}

		public ListViewItem Item {
			get { return m_item; }
			set { m_item = value;}
		}

		public CheckBoxState State {
			get { return m_state; }
			set { m_state = value;}
		}

    }

    /// <summary>
    /// Has the same shape as CheckBoxStateChangedEventArgs but carries a RadioButtonState.
    /// </summary>
    public class RadioButtonStateChangedEventArgs : CancelEventArgs {
        ObjectEx      m_object;
        ListViewItem  m_item;
        RadioButtonState  m_state;

		public ObjectEx Object {
			get { return m_object; }
			set { m_object = value;}
		}

		public ListViewItem Item {
			get { return m_item; }
			set { m_item = value;}
		}

		public RadioButtonState State {
			get { return m_state; }
			set { m_state = value;}
		}

    }
    #endregion
}

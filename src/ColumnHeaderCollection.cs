using System;
using System.Collections;
using System.Windows.Forms;

namespace EvteTo.CustomControls {
    /// <summary>
    /// Storage for the ColumnHeaderCollection
    /// </summary>
    public class ColumnHeaderCollection : CollectionBase {

        /// <summary>
        /// finds a specific item from a specific index
        /// </summary>
        public ColumnHeaderEx this[System.Int32 index] {
            get {
                // The "as" cast yields null rather than throwing when the stored item is not a
                // ColumnHeaderEx.
                return List[index] as ColumnHeaderEx;
            }
            set {
                List[index] = value;
            }
        }

        /// <summary>
        /// Adds a new ColumnHeader to the collection
        /// </summary>
        public System.Int32 Add(ColumnHeaderEx columnHeader) {
            // Returns the zero-based position the header was stored at; null is accepted by the
            // underlying list.
            return List.Add(columnHeader);
        }

        /// <summary>
        /// Inserts a ColumnHeader to a specific index
        /// </summary>
        public void Insert(System.Int32 index,
                   ColumnHeaderEx columnHeader) {
            // Index may equal Count to append; anything beyond throws.
            List.Insert(index, columnHeader);
        }

        /// <summary>
        /// Raised when a column is added, replaced or removed, so that the list view keeps its Columns in step
        /// </summary>
        public event EventHandler Changed;

        protected override void OnInsertComplete(int index, object value) {
            OnChanged();
        }

        protected override void OnRemoveComplete(int index, object value) {
            OnChanged();
        }

        protected override void OnSetComplete(int index, object oldValue, object newValue) {
            OnChanged();
        }

        protected override void OnClearComplete() {
            OnChanged();
        }

        private void OnChanged() {
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }
    }
}

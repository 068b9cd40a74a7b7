/*
 * Declares grid helper types: an insert position holding an index and a left value, internal mouse
 * input states that start at Idle, and delegates for column visibility and group header check
 * changes.
 */
namespace EvteTo.CustomControls.GridViewEx
{
    using System.Windows.Forms;
    using EvteTo.CustomControls.GridViewEx.Data;

    internal struct ColumnInsertPosition
    {
        public int Index;
        public int Left;
    }

    public delegate void ColumnVisibleChangedEventHandler(DataGridViewColumn column);

    internal enum GridViewExMouseInputState
    {
        Idle = 0,
        MouseDownInHeaderCell = 1,
        MovingColumn = 2,
        ResizingColumn = 3,
    }

    public delegate void GroupHeaderCheckedChangedEventHandler(object sender, GroupHeaderCheckedChangedEventArgs e);
}

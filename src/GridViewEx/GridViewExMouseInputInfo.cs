using System;
using System.Drawing;
using System.Windows.Forms;

namespace EvteTo.CustomControls.GridViewEx
{
   /// <summary>
   /// The state of the grid's header mouse handling and the data of each state. Classes, so the
   /// grid changes them through locals.
   /// </summary>
   internal class GridViewExMouseInputInfo
   {
      public GridViewExMouseInputState MouseInputState = GridViewExMouseInputState.Idle;
      public readonly GridViewExMouseDownInHeaderCellInfo MouseDownInHeaderCellInfo = new GridViewExMouseDownInHeaderCellInfo();
      public readonly GridViewExColumnResizingInfo ColumnResizingInfo = new GridViewExColumnResizingInfo();
      public readonly GridViewExColumnMovingInfo ColumnMovingInfo = new GridViewExColumnMovingInfo();
   }

   /// <summary>
   /// Where the mouse went down in a header cell, and that cell's column.
   /// </summary>
   internal class GridViewExMouseDownInHeaderCellInfo
   {
      public Point MouseDownPosition;
      public DataGridViewColumn CurrentColumn;
   }

   /// <summary>
   /// The column being resized and the mouse x, width and scroll offset when the resize began.
   /// </summary>
   internal class GridViewExColumnResizingInfo
   {
      public DataGridViewColumn ResizingColumn;
      public int OriginalMouseX;
      public int OriginalColumnWidth;
      public int OriginalHorizontalScrollingOffset;
   }

   /// <summary>
   /// The column being moved, its ghost rectangle at the start and now, the insert marker and the
   /// insert position.
   /// </summary>
   internal class GridViewExColumnMovingInfo
   {
      public DataGridViewColumn MovingColumn;
      public Point OriginalMousePosition;
      public Rectangle OriginalMovingColumnRectangle;
      public Rectangle CurrentMovingColumnRectangle;
      public Rectangle CurrentMarkerRectangle;
      public ColumnInsertPosition InsertPosition;
   }

   /// <summary>
   /// The group header row whose check box changed.
   /// </summary>
   public class GroupHeaderCheckedChangedEventArgs : EventArgs
   {
      private readonly int mRowIndex;

      public GroupHeaderCheckedChangedEventArgs(int rowIndex)
      {
         mRowIndex = rowIndex;
      }

      public int RowIndex
      {
         get { return mRowIndex; }
      }
   }
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace EvteTo.CustomControls.GridViewEx.ContextMenu
{
   /// <summary>
   /// One item of a GridViewEx context menu, from which the context menu manager builds a menu
   /// item each time the menu shows. A Text of "-" makes a separator; ChildItems make a sub-menu.
   /// </summary>
   public class MenuCommand
   {
      private string mText;
      private Image mImage;
      private bool mEnabled = true;
      private bool mVisible = true;
      private bool mCheckOnClick;
      private CheckState mCheckState = CheckState.Unchecked;
      private bool mCloseMenuOnClick = true;
      private readonly List<MenuCommand> mChildItems = new List<MenuCommand>();

      /// <summary>
      /// Raised when the command's menu item is clicked.
      /// </summary>
      public event EventHandler Execute;

      public MenuCommand(string text, Image image)
      {
         mText = text;
         mImage = image;
      }

      public string Text
      {
         get { return mText; }
         set { mText = value; }
      }

      public Image Image
      {
         get { return mImage; }
         set { mImage = value; }
      }

      public bool Enabled
      {
         get { return mEnabled; }
         set { mEnabled = value; }
      }

      public bool Visible
      {
         get { return mVisible; }
         set { mVisible = value; }
      }

      public bool CheckOnClick
      {
         get { return mCheckOnClick; }
         set { mCheckOnClick = value; }
      }

      public CheckState CheckState
      {
         get { return mCheckState; }
         set { mCheckState = value; }
      }

      /// <summary>
      /// When false, a click on the command leaves its menu open.
      /// </summary>
      public bool CloseMenuOnClick
      {
         get { return mCloseMenuOnClick; }
         set { mCloseMenuOnClick = value; }
      }

      public List<MenuCommand> ChildItems
      {
         get { return mChildItems; }
      }

      /// <summary>
      /// Called when the command is put into a menu, with the drop-down that holds it; a derived
      /// command overrides it to follow the menu.
      /// </summary>
      public virtual void OnAddedToMenu(ToolStripDropDown menu)
      {
      }

      /// <summary>
      /// Called when the menu that held the command is rebuilt for another request.
      /// </summary>
      public virtual void OnRemovedFromMenu()
      {
      }

      public void PerformExecute()
      {
         OnExecute(EventArgs.Empty);
      }

      protected virtual void OnExecute(EventArgs e)
      {
         if (Execute != null)
         {
            Execute(this, e);
         }
      }
   }

   /// <summary>
   /// Shows or hides one column of a GridViewEx: its text is the column's HeaderText and it is
   /// checked while the column is visible.
   /// </summary>
   public class ColumnVisibilityMenuCommand : MenuCommand
   {
      private readonly DataGridViewColumn mColumn;

      public ColumnVisibilityMenuCommand(DataGridViewColumn column) : base(column.HeaderText, null)
      {
         mColumn = column;
         UpdateCheckState();
      }

      protected override void OnExecute(EventArgs e)
      {
         GridViewEx grid = mColumn.DataGridView as GridViewEx;
         if (grid != null)
         {
            grid.ToggleColumnVisibility(mColumn);
         }
         UpdateCheckState();
         base.OnExecute(e);
      }

      private void UpdateCheckState()
      {
         CheckState = mColumn.Visible ? CheckState.Checked : CheckState.Unchecked;
      }
   }

   /// <summary>
   /// A context menu request of a GridViewEx: where the mouse was and what lies there.
   /// </summary>
   public class GridViewExContextMenuDisplayEventArgs : EventArgs
   {
      private readonly GridViewEx mGrid;
      private readonly int mColumnIndex;
      private readonly int mRowIndex;
      private readonly object mDataBoundItem;
      private readonly Point mHitLocation;
      private readonly Rectangle mColumnHeaderBounds;

      public GridViewExContextMenuDisplayEventArgs(GridViewEx grid, int columnIndex, int rowIndex,
         object dataBoundItem, Point hitLocation, Rectangle columnHeaderBounds)
      {
         mGrid = grid;
         mColumnIndex = columnIndex;
         mRowIndex = rowIndex;
         mDataBoundItem = dataBoundItem;
         mHitLocation = hitLocation;
         mColumnHeaderBounds = columnHeaderBounds;
      }

      public GridViewEx Grid
      {
         get { return mGrid; }
      }

      public int ColumnIndex
      {
         get { return mColumnIndex; }
      }

      public int RowIndex
      {
         get { return mRowIndex; }
      }

      public object DataBoundItem
      {
         get { return mDataBoundItem; }
      }

      /// <summary>
      /// The mouse position in the grid's client coordinates.
      /// </summary>
      public Point HitLocation
      {
         get { return mHitLocation; }
      }

      /// <summary>
      /// The column header strip in client coordinates; empty while headers are hidden.
      /// </summary>
      public Rectangle ColumnHeaderBounds
      {
         get { return mColumnHeaderBounds; }
      }
   }
}

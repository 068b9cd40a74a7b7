/*
 * Checks GridViewEx behaviour through TestGrid: full-row selection and the sort-column tint. It
 * also checks header-click sorting that keeps the selected item, and group rows that expand,
 * collapse and carry check boxes. Further tests cover which selected items are reported, per-cell
 * mouse state, column cloning, three-state check boxes, and the adapter from a typed data editor
 * to IDataEditor. Most tests act as a user would, with points from At and key presses from Key,
 * then read the bound rows or the grid's state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using EvteTo.CustomControls.GridViewEx;
using EvteTo.CustomControls.GridViewEx.Columns;
using EvteTo.CustomControls.GridViewEx.Controls.Editors;
using EvteTo.CustomControls.GridViewEx.Visuals;
using Xunit;

namespace EvteTo.CustomControls.Tests
{
   public class GridViewExTests
   {
      [Fact]
      public void SelectsFullRowsAndTintsTheSortColumn()
      {
         using (TestGrid grid = new TestGrid(GroupRows.Plain("b", "a")))
         {
            grid.Rows[0].Cells[1].Selected = true;
            // Selecting one cell selects its whole row.
            Assert.True(grid.Rows[0].Selected);

            grid.SortColumnBackgroundColor = Color.Red;
            grid.Down(grid.At(0, -1));
            grid.Up(grid.At(0, -1));
            // The header click sorted by Name; clearing the selection keeps the selection colour
            // off the pixels read below.
            grid.ClearSelection();
            Bitmap bitmap = new Bitmap(grid.Width, grid.Height);
            grid.DrawToBitmap(bitmap, new Rectangle(Point.Empty, grid.Size));
            Point name = grid.At(0, 1), kind = grid.At(1, 1);
            // 30 pixels right of the centre is still inside the 80-pixel column but clear of the
            // one-letter text; only the sorted Name column is tinted.
            Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(name.X + 30, name.Y).ToArgb());
            Assert.NotEqual(Color.Red.ToArgb(), bitmap.GetPixel(kind.X + 30, kind.Y).ToArgb());
         }
      }

      [Fact]
      public void SortsByHeaderClickKeepingTheSelection()
      {
         GroupRows rows = GroupRows.Plain("b", "c", "a");
         using (TestGrid grid = new TestGrid(rows))
         {
            GridRow b = rows[0];
            grid.CurrentCell = grid.Rows[0].Cells[0];
            int changes = 0;
            grid.SelectionChanged += delegate { changes++; };

            grid.Down(grid.At(0, -1));
            grid.Up(grid.At(0, -1));

            // The grid sorts the bound list itself, through GroupRows.ApplySortCore.
            Assert.Equal(new[] { "a", "b", "c" }, new[] { rows[0].Name, rows[1].Name, rows[2].Name });
            // b moved from index 0 to 1, yet it is still the selected item, and SelectionChanged
            // fired only once.
            Assert.Equal(new object[] { b }, grid.GetSelectedItems());
            Assert.Equal(1, changes);
            Assert.Equal(SortOrder.Ascending, grid.Columns[0].HeaderCell.SortGlyphDirection);

            grid.Down(grid.At(0, -1));
            grid.Up(grid.At(0, -1));
            // A second click on the same header reverses the order.
            Assert.Equal("c", rows[0].Name);
            Assert.Equal(SortOrder.Descending, grid.Columns[0].HeaderCell.SortGlyphDirection);
         }
      }

      [Fact]
      public void HeaderClickOnAPlainListLeavesItUnsorted()
      {
         // A List<T> offers the grid no sorting, so the order stays and no glyph is shown.
         List<GridRow> rows = new List<GridRow> { new GridRow("b", "kb"), new GridRow("a", "ka") };
         using (TestGrid grid = new TestGrid(rows))
         {
            grid.Down(grid.At(0, -1));
            grid.Up(grid.At(0, -1));
            Assert.Equal("b", rows[0].Name);
            Assert.Equal(SortOrder.None, grid.Columns[0].HeaderCell.SortGlyphDirection);
         }
      }

      [Fact]
      public void GroupsExpandAndCollapseByButtonDoubleClickAndKeys()
      {
         GroupRows rows = new GroupRows().Group("G1", "a", "b").Group("G2", "c");
         using (TestGrid grid = new TestGrid(rows))
         {
            grid.EnableGroupCollapsing = true;
            grid.Refresh();
            // The button bounds are read after Refresh, once the header row has been painted.
            Rectangle button = rows[0].Header.ExpandCollapseButtonBounds;
            grid.ClickAt(new Point(button.X + button.Width / 2, button.Y + button.Height / 2));
            Assert.False(rows[0].Expanded);

            // A double-click on the header row, here on its Kind cell, toggles the group back.
            grid.DoubleClickAt(grid.At(1, 0));
            Assert.True(rows[0].Expanded);

            grid.CurrentCell = grid.Rows[0].Cells[0];
            // On a header row, Left collapses and Right expands.
            grid.Key(Keys.Left);
            Assert.False(rows[0].Expanded);
            grid.Key(Keys.Right);
            Assert.True(rows[0].Expanded);
         }
      }

      [Fact]
      public void GroupCheckBoxesToggleByClickAndSpace()
      {
         GroupRows rows = new GroupRows().Group("G1", "a");
         using (TestGrid grid = new TestGrid(rows))
         {
            grid.ShowGroupCheckBoxes = true;
            grid.Refresh();
            int changedRow = -1;
            grid.GroupHeaderCheckedChanged += (sender, e) => changedRow = e.RowIndex;
            // As with the expand button, these bounds come from the painted header.
            Rectangle box = rows[0].Header.CheckBox.Bounds;

            grid.ClickAt(new Point(box.X + box.Width / 2, box.Y + box.Height / 2));
            Assert.Equal(CheckState.Checked, rows[0].Header.CheckBox.CheckState);
            Assert.Equal(0, changedRow);

            grid.CurrentCell = grid.Rows[0].Cells[0];
            // Space on the current header row toggles the box back.
            grid.Key(Keys.Space);
            Assert.Equal(CheckState.Unchecked, rows[0].Header.CheckBox.CheckState);
         }
      }

      private class RecordingCheckBox : CheckBoxElement
      {
         public string Changed;
         /// <summary>
         /// Overriding the notification hook records which property the toggle reports.
         /// </summary>
         protected override void OnPropertyChanged(string propertyName) { Changed = propertyName; }
      }

      [Fact]
      public void CheckBoxToggleReportsTheCheckStateChange()
      {
         RecordingCheckBox box = new RecordingCheckBox();
         box.ToggleCheckState();
         Assert.Equal(CheckState.Checked, box.CheckState);
         Assert.Equal("CheckState", box.Changed);
      }

      [Fact]
      public void GroupCheckBoxSetFromCodeRepaintsItsRow()
      {
         GroupRows rows = new GroupRows().Group("G1", "a").Group("G2", "b");
         using (TestGrid grid = new TestGrid(rows))
         {
            grid.ShowGroupCheckBoxes = true;
            grid.Refresh();
            List<Rectangle> invalidated = new List<Rectangle>();
            grid.Invalidated += (sender, e) => invalidated.Add(e.InvalidRect);
            // rows[2] is the header of G2 (G1 = 0, a = 1, G2 = 2, b = 3); setting its box from
            // code invalidates that row's rectangle and nothing else.
            rows[2].Header.CheckBox.CheckState = CheckState.Checked;
            Assert.Equal(new[] { grid.GetRowDisplayRectangle(2, true) }, invalidated);
         }
      }

      [Fact]
      public void ScrolledDoubleClickOnTheCheckBoxLeavesTheGroup()
      {
         GroupRows rows = new GroupRows().Group("G1", "a");
         using (TestGrid grid = new TestGrid(rows))
         {
            grid.Columns[1].Width = 600;
            grid.EnableGroupCollapsing = true;
            grid.ShowGroupCheckBoxes = true;
            grid.Refresh();
            Rectangle box = rows[0].Header.CheckBox.Bounds;
            // Scrolling by the box centre less 3 brings that centre to client x = 3, so onBox hits
            // the box in the scrolled view.
            grid.HorizontalScrollingOffset = box.X + box.Width / 2 - 3;
            grid.Refresh();
            Point onBox = new Point(3, box.Y + box.Height / 2);

            grid.ClickAt(onBox);
            grid.DoubleClickAt(onBox);
            // The click checks the box; the double-click on it neither collapses the group nor
            // unchecks the box.
            Assert.True(rows[0].Expanded);
            Assert.Equal(CheckState.Checked, rows[0].Header.CheckBox.CheckState);
         }
      }

      [Fact]
      public void SelectedItemsForDragLeaveOutGroupHeaders()
      {
         GroupRows rows = new GroupRows().Group("G1", "a", "b");
         using (TestGrid grid = new TestGrid(rows))
         {
            grid.Rows[0].Selected = true;
            grid.Rows[2].Selected = true;
            // Rows 0 and 2 are G1's header and b; only b is reported.
            Assert.Equal(new object[] { rows[2] }, grid.GetSelectedItems());
         }
      }

      private class HandlingCell : GridViewExCellBase
      {
         public bool HandledOnUp;

         public override Type FormattedValueType
         {
            get { return typeof(string); }
         }

         protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle,
            DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
         {
            graphics.DrawString((string)formattedValue, cellStyle.Font, Brushes.Black, cellBounds);
         }

         protected override void OnMouseDown(DataGridViewCellMouseEventArgs e)
         {
            // MouseDownHandled is a base-cell member; the test checks that the value set here is
            // still true when the mouse comes up.
            MouseDownHandled = true;
         }

         protected override void OnMouseUp(DataGridViewCellMouseEventArgs e)
         {
            HandledOnUp = MouseDownHandled;
         }
      }

      [Fact]
      public void CellKeepsItsMouseDownHandled()
      {
         using (TestGrid grid = new TestGrid(GroupRows.Plain("a"), new TextColumn("Kind") { CellTemplate = new HandlingCell() }))
         {
            // Column 2 is the extra column built from HandlingCell.
            Point p = grid.At(2, 0);
            grid.Down(p);
            grid.Up(p);
            Assert.True(((HandlingCell)grid.Rows[0].Cells[2]).HandledOnUp);
         }
      }

      [Fact]
      public void ColumnCloneKeepsDefaultImageAndOwnsItsAppearance()
      {
         TextColumn column = new TextColumn("Name");
         column.DefaultImage = new Bitmap(4, 4);
         TextColumn clone = (TextColumn)column.Clone();
         clone.HeaderTextPosition = EvteTo.CustomControls.GridViewEx.Painters.PaintPosition.Right;

         // The clone shares the same DefaultImage but has its own header text position, so
         // changing it leaves the original at Left.
         Assert.Same(column.DefaultImage, clone.DefaultImage);
         Assert.Equal(EvteTo.CustomControls.GridViewEx.Painters.PaintPosition.Left, column.HeaderTextPosition);
      }

      private class ClickableCheckBoxCell : GridViewExCheckBoxCell
      {
         /// <summary>
         /// Raises the content click without a real mouse event.
         /// </summary>
         public void ClickContent() { OnContentClick(new DataGridViewCellEventArgs(ColumnIndex, RowIndex)); }
      }

      [Fact]
      public void ThreeStateCheckBoxClickSkipsIndeterminate()
      {
         DataGridViewCheckBoxColumn column = new DataGridViewCheckBoxColumn();
         column.CellTemplate = new ClickableCheckBoxCell();
         column.ThreeState = true;
         column.DataPropertyName = "Mark";
         GroupRows rows = GroupRows.Plain("a");
         rows[0].Mark = CheckState.Checked;
         using (TestGrid grid = new TestGrid(rows, column))
         {
            ClickableCheckBoxCell cell = (ClickableCheckBoxCell)grid.Rows[0].Cells[2];
            grid.CurrentCell = cell;
            cell.ClickContent();
            // Starting from Checked, one click goes straight to Unchecked rather than through
            // Indeterminate.
            Assert.Equal(CheckState.Unchecked, rows[0].Mark);
         }
      }

      private class Editor<T> : IGenericDataEditor<T>
      {
         public T Data;
         public event DataChangedEventHandler DataChanged;
         public Control Control { get { return null; } }
         public bool Readonly { get; set; }
         public void SetData(T data) { Data = data; }
         public T GetData() { return Data; }
         /// <summary>
         /// Raises DataChanged as the editor would after a user edit.
         /// </summary>
         public void Change() { DataChanged(); }
      }

      [Fact]
      public void DataEditorAdapterConvertsValuesAndForwardsChanges()
      {
         Editor<int> editor = new Editor<int>();
         IDataEditor adapter = new IGenericDataEditorToDataEditor<int>(editor);
         int changes = 0;
         adapter.DataChanged += () => changes++;

         adapter.SetData("42");
         // The string "42" is converted to the int 42 before it reaches the editor.
         Assert.Equal(42, adapter.GetData());
         adapter.SetData(null);
         // Null becomes the int default, 0.
         Assert.Equal(0, editor.Data);
         adapter.SetData(new object());
         // A value that cannot be converted leaves the editor at 0.
         Assert.Equal(0, editor.Data);
         editor.Change();
         Assert.Equal(1, changes);

         Editor<int?> nullable = new Editor<int?>();
         new IGenericDataEditorToDataEditor<int?>(nullable).SetData(7);
         Assert.Equal(7, nullable.Data);
         Editor<DayOfWeek> day = new Editor<DayOfWeek>();
         new IGenericDataEditorToDataEditor<DayOfWeek>(day).SetData(2);
         // 2 converts to DayOfWeek.Tuesday, since that enum counts from Sunday = 0.
         Assert.Equal(DayOfWeek.Tuesday, day.Data);
      }
   }
}

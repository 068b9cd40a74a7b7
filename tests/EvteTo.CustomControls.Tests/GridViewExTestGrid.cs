/*
 * Fixtures for the GridViewEx tests. GroupRows is a sortable BindingList of GridRow that also
 * serves as a group data source: a row with a Header opens a group that runs to the next header.
 * Collapsing only clears that row's Expanded flag and leaves every row in the list. TestGrid
 * always places Name and Kind as columns 0 and 1, before any extra columns. It binds the rows,
 * shows itself on its own form and offers helpers that call the protected mouse and key handlers
 * directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using EvteTo.CustomControls.GridViewEx;
using EvteTo.CustomControls.GridViewEx.Columns;
using EvteTo.CustomControls.GridViewEx.Data;
using EvteTo.CustomControls.GridViewEx.Visuals;

namespace EvteTo.CustomControls.Tests
{
   /// <summary>A row of the test lists; a row with a Header is a group header.</summary>
   public class GridRow
   {
      public GridRow(string name, string kind)
      {
         Name = name;
         Kind = kind;
      }

      public string Name { get; set; }
      public string Kind { get; set; }
      public CheckState Mark { get; set; }
      internal GroupHeaderElement Header;
      internal bool Expanded = true;
   }

   /// <summary>
   /// A sortable list in which header rows lead the rows below them, as a caller's group data
   /// source; expanding and collapsing only flip the group's flag.
   /// </summary>
   public class GroupRows : BindingList<GridRow>, IGroupDataSource
   {
      public static GroupRows Plain(params string[] names)
      {
         GroupRows rows = new GroupRows();
         // Kind is "k" plus the name, so Plain("a") gives the row (a, ka).
         foreach (string name in names)
            rows.Add(new GridRow(name, "k" + name));
         return rows;
      }

      public GroupRows Group(string name, params string[] rows)
      {
         Add(new GridRow(name, "") { Header = new GroupHeaderElement(name) });
         foreach (string row in rows)
            Add(new GridRow(row, "k" + row));
         // Returns this so calls chain: Group("G1", "a", "b").Group("G2", "c") gives G1 = 0, a =
         // 1, b = 2, G2 = 3, c = 4.
         return this;
      }

      public bool IsIndexOfGroupHeader(int index) { return this[index].Header != null; }
      /// <summary>
      /// Any row that is not a header counts, including rows ahead of the first header.
      /// </summary>
      public bool IsItemInGroup(int index) { return this[index].Header == null; }
      public GroupHeaderElement GetGroupHeaderElement(int index) { return this[index].Header; }
      public bool IsGroupExpanded(int index) { return this[index].Expanded; }
      public void CollapseGroup(int index) { this[index].Expanded = false; }
      public void ExpandGroup(int index) { this[index].Expanded = true; }
      public void CollapseOrExpandGroup(int index) { this[index].Expanded = !this[index].Expanded; }

      public int GetGroupChildrenCount(int index)
      {
         int count = 0;
         // Counts the following rows up to the next header or the end; in the example above, index
         // 0 gives 2 and index 3 gives 1.
         while (index + count + 1 < Count && this[index + count + 1].Header == null)
            count++;
         return count;
      }

      /// <summary>
      /// BindingList reports no sorting by default; true lets the grid sort this list through
      /// ApplySortCore.
      /// </summary>
      protected override bool SupportsSortingCore { get { return true; } }

      protected override void ApplySortCore(PropertyDescriptor property, ListSortDirection direction)
      {
         List<GridRow> rows = new List<GridRow>(Items);
         // Header rows are sorted together with the other rows, and the property values must be
         // strings for the cast.
         rows.Sort((a, b) => (direction == ListSortDirection.Ascending ? 1 : -1)
            * string.Compare((string)property.GetValue(a), (string)property.GetValue(b)));
         // Items is the wrapped list, so clearing and refilling it raises no per-item events;
         // ResetBindings then tells the grid to reload once.
         Items.Clear();
         rows.ForEach(Items.Add);
         ResetBindings();
      }
   }

   public class TextColumn : GridViewExColumnBase
   {
      public TextColumn(string property)
      {
         CellTemplate = new DataGridViewTextBoxCell();
         DataPropertyName = property;
         HeaderText = property;
         Width = 80;
      }
   }

   /// <summary>A GridViewEx on a shown form, with the mouse and keys a user would use.</summary>
   public class TestGrid : GridViewEx.GridViewEx
   {
      private Form mForm = new Form();

      public TestGrid(IList<GridRow> rows, params DataGridViewColumn[] more)
      {
         Columns.Add(new TextColumn("Name"));
         Columns.Add(new TextColumn("Kind"));
         Columns.AddRange(more);
         DataSource = rows;
         Size = new Size(300, 200);
         mForm.Controls.Add(this);
         // The form is shown and its messages pumped, so the grid has a handle and a layout before
         // tests ask for cell rectangles.
         mForm.Show();
         Application.DoEvents();
         Refresh();
      }

      public void Down(Point p, MouseButtons button = MouseButtons.Left) { OnMouseDown(new MouseEventArgs(button, 1, p.X, p.Y, 0)); }
      public void Up(Point p, MouseButtons button = MouseButtons.Left) { OnMouseUp(new MouseEventArgs(button, 1, p.X, p.Y, 0)); }
      public void ClickAt(Point p) { OnMouseClick(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0)); }
      public void DoubleClickAt(Point p) { OnMouseDoubleClick(new MouseEventArgs(MouseButtons.Left, 2, p.X, p.Y, 0)); }
      /// <summary>
      /// A key press is a down followed by an up, as the grid would see from a keyboard.
      /// </summary>
      public void Key(Keys key) { OnKeyDown(new KeyEventArgs(key)); OnKeyUp(new KeyEventArgs(key)); }

      /// <summary>The centre of a cell, or of a column header for row -1.</summary>
      public Point At(int column, int row)
      {
         Rectangle r = GetCellDisplayRectangle(column, row, false);
         // For example, a rectangle at (10, 30) sized 80 × 22 gives the point (50, 41).
         return new Point(r.X + r.Width / 2, r.Y + r.Height / 2);
      }

      protected override void Dispose(bool disposing)
      {
         Form form = mForm;
         // mForm is cleared before the grid is disposed, so a second Dispose call finds null and
         // leaves the form alone.
         mForm = null;
         base.Dispose(disposing);
         if (disposing && form != null)
            form.Dispose();
      }
   }
}

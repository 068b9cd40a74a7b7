/*
 * Shows a GridViewEx bound to GroupedList, a BindingList that flattens its groups into one header
 * row per group, each followed by that group's items while it is expanded. Every change to the
 * groups goes through Rebuild: adding a group, collapsing or expanding one, filtering and sorting.
 * Rebuild works out the wanted row order and edits the bound list one row at a time. The group
 * queries of IGroupDataSource take row indexes into this flattened list, so an index is only good
 * until the next Rebuild. The columns paint GridItem properties through UniversalPainter. A
 * context menu manager and a FilterController are attached to the grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using EvteTo.CustomControls.GridViewEx;
using EvteTo.CustomControls.GridViewEx.Columns;
using EvteTo.CustomControls.GridViewEx.ContextMenu;
using EvteTo.CustomControls.GridViewEx.Controls;
using EvteTo.CustomControls.GridViewEx.Data;
using EvteTo.CustomControls.GridViewEx.Painters;
using EvteTo.CustomControls.GridViewEx.Visuals;

namespace Example
{
   public partial class MainForm
   {
      private void AddGridViewEx()
      {
         GroupedList list = new GroupedList();
         // Each MakeIcon call makes a new bitmap, and all items of one group share the same icon.
         Image doc = MakeIcon(Color.SteelBlue), pic = MakeIcon(Color.SeaGreen);
         // With every group expanded and no filter set, the three AddGroup calls leave 8 rows.
         // These are the Documents header and its 3 items, the Pictures header and its 2 items,
         // and the Archives header alone.
         list.AddGroup("Documents",
            new GridItem("report.doc", doc, "Word", "Draft"), new GridItem("notes.txt", doc, "Text", "Final"),
            new GridItem("budget.xls", doc, "Excel", "Review"));
         list.AddGroup("Pictures",
            new GridItem("beach.jpg", pic, "JPEG", "Final"), new GridItem("logo.png", pic, "PNG", "Draft"));
         list.AddGroup("Archives");

         GridViewEx grid = new GridViewEx();
         // Name, Kind and State bind by DataPropertyName to the GridItem properties of the same
         // names; header rows have null Kind and State.
         grid.Columns.Add(new PaintedColumn("Name", "Name", 150, MakeIcon(Color.DarkOrange)));
         grid.Columns.Add(new PaintedColumn("Kind", "Kind", 80, null));
         PaintedColumn state = new PaintedColumn("State", "State", 80, MakeIcon(Color.Firebrick));
         // Only the State column puts its header image on the right.
         state.HeaderImagePosition = PaintPosition.Right;
         grid.Columns.Add(state);
         DataGridViewCheckBoxColumn mark = new DataGridViewCheckBoxColumn();
         mark.CellTemplate = new GridViewExCheckBoxCell();
         // Three states fit GridItem.Mark, which is a CheckState and is bound through
         // DataPropertyName "Mark".
         mark.ThreeState = true;
         mark.DataPropertyName = "Mark";
         mark.HeaderText = "Mark";
         mark.Width = 50;
         grid.Columns.Add(mark);

         grid.EnableGroupCollapsing = true;
         grid.ShowGroupCheckBoxes = true;
         grid.GroupIndent = 12;
         grid.AllowDrop = true;
         grid.MultipleDrag = true;
         grid.DataSource = list;
         grid.GroupHeaderCheckedChanged += delegate(object sender, GroupHeaderCheckedChangedEventArgs e)
         {
            // Header rows and item rows both point back at their group, so e.RowIndex finds the
            // group's header element from either kind of row.
            ShowStatus("Group " + list[e.RowIndex].Group.Header.Text + " check box: " + list[e.RowIndex].Group.Header.CheckBox.CheckState);
         };
         grid.ColumnVisibleChanged += delegate(DataGridViewColumn column)
         {
            ShowStatus("Column " + column.HeaderText + (column.Visible ? " shown" : " hidden"));
         };
         grid.DragEnter += delegate(object sender, DragEventArgs e) { e.Effect = DragDropEffects.Copy; };
         grid.DragDrop += delegate(object sender, DragEventArgs e)
         {
            // The dropped data is read as an object array, and only its length is reported.
            ShowStatus("Dropped " + ((object[])e.Data.GetData(typeof(object[]))).Length + " item(s)");
         };

         // Commands are filed in three lists of the manager: for a selection, for no selection,
         // and defaults.
         GridViewExContextMenuManager menu = new GridViewExContextMenuManager();
         MenuCommand open = new MenuCommand("Open", MakeIcon(Color.SteelBlue));
         open.Execute += delegate { ShowStatus("Open " + grid.GetSelectedItems().Length + " item(s)"); };
         MenuCommand flags = new MenuCommand("Flags", null);
         MenuCommand urgent = new MenuCommand("Urgent", null);
         urgent.CheckOnClick = true;
         urgent.Execute += delegate { ShowStatus("Urgent: " + urgent.CheckState); };
         // Urgent is a child of Flags, so it appears in Flags' submenu and toggles its own check
         // state on click.
         flags.ChildItems.Add(urgent);
         menu.SelectionCommands.Add(open);
         menu.SelectionCommands.Add(flags);
         MenuCommand refresh = new MenuCommand("Refresh", null);
         // ResetBindings raises a list reset on the BindingList without running Rebuild.
         refresh.Execute += delegate { list.ResetBindings(); ShowStatus("Refreshed"); };
         menu.NoSelectionCommands.Add(refresh);
         MenuCommand about = new MenuCommand("About", null);
         about.Execute += delegate { ShowStatus("GridViewEx example"); };
         menu.DefaultCommands.Add(about);
         menu.MenuDisplayed += delegate(object sender, MenuEventArgs e) { ShowStatus("Menu shown"); };
         grid.ContextMenuManager = menu;

         FilterController filter = new FilterController(grid, list);
         // Three columns can be filtered, and the first two of them start out selected for
         // filtering.
         filter.SetFilterableColumns(new DataGridViewColumn[] { grid.Columns[0], grid.Columns[1], grid.Columns[2] });
         filter.SelectColumnsForFiltering(new DataGridViewColumn[] { grid.Columns[0], grid.Columns[1] });
         filter.FilterVisible = true;

         AddBox("GridViewEx", grid, 520, 290);
      }

      /// <summary>
      /// Draws a 10 by 10 circle inset by one pixel in a 12 by 12 bitmap. The Graphics and the
      /// brush are disposed here, and the bitmap goes to the caller.
      /// </summary>
      private static Image MakeIcon(Color color)
      {
         Bitmap bitmap = new Bitmap(12, 12);
         using (Graphics g = Graphics.FromImage(bitmap))
         using (Brush brush = new SolidBrush(color))
         {
            g.FillEllipse(brush, 1, 1, 10, 10);
         }
         return bitmap;
      }

      /// <summary>A grid column whose cells paint their value through UniversalPainter.</summary>
      private class PaintedColumn : GridViewExColumnBase
      {
         public PaintedColumn(string property, string header, int width, Image headerImage)
         {
            // Every cell of the column is a PaintedCell, and the column is read-only.
            CellTemplate = new PaintedCell();
            DataPropertyName = property;
            HeaderText = header;
            Width = width;
            HeaderImage = headerImage;
            ReadOnly = true;
         }
      }

      private class PaintedCell : GridViewExCellBase
      {
         public override Type FormattedValueType
         {
            // Declaring object lets GetFormattedValue pass the raw value, a TextWithImage or a
            // string, unchanged to the painter.
            get { return typeof(object); }
         }

         protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle,
            TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
         {
            return value;
         }

         protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates cellState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
         {
            // Group header rows get no value painted in these cells.
            if (!IsGroupHeaderCell)
            {
               // ApplyPadding shrinks the cell bounds by the style's padding before the value is
               // painted.
               UniversalPainter.Instance.Paint(graphics, ApplyPadding(cellStyle.Padding, cellBounds), value);
            }
         }
      }

      private class GridGroup
      {
         /// <summary>
         /// HeaderItem is the row that stands for the group; Items holds every item of the group
         /// whatever the filter, and a new group starts expanded.
         /// </summary>
         public GridItem HeaderItem;
         public GroupHeaderElement Header;
         public List<GridItem> Items = new List<GridItem>();
         public bool Expanded = true;
      }

      private class GridItem
      {
         /// <summary>
         /// A header item is built with null icon, kind and state, so only its Name carries the
         /// group's name.
         /// </summary>
         public GridItem(string name, Image icon, string kind, string state)
         {
            Name = new TextWithImage() { Text = name, Image = icon };
            Kind = kind;
            State = state;
         }

         public TextWithImage Name { get; set; }
         public string Kind { get; set; }
         public string State { get; set; }
         public CheckState Mark { get; set; }
         /// <summary>
         /// Group is a field, not a property, so TypeDescriptor does not list it: no column binds
         /// to it and the filter cannot match on it.
         /// </summary>
         internal GridGroup Group;
      }

      /// <summary>
      /// The caller's grouped list: each group's header item followed by its items while it is
      /// expanded, the items sorted and filtered as asked.
      /// </summary>
      private class GroupedList : BindingList<GridItem>, IGroupDataSource, IStringPropertyFilter
      {
         private readonly List<GridGroup> mGroups = new List<GridGroup>();
         /// <summary>
         /// A null sort property means the items keep the order in which they were added.
         /// </summary>
         private PropertyDescriptor mSortProperty;
         private ListSortDirection mSortDirection;
         private string[] mFilterProperties = new string[0];
         /// <summary>
         /// An empty filter text lets every item through, whatever mFilterProperties holds.
         /// </summary>
         private string mFilterText = "";

         public void AddGroup(string name, params GridItem[] items)
         {
            GridGroup group = new GridGroup();
            // The header item points at its own group; IsIndexOfGroupHeader tells header rows from
            // item rows by that link.
            group.HeaderItem = new GridItem(name, null, null, null);
            group.HeaderItem.Group = group;
            group.Header = new GroupHeaderElement(name);
            foreach (GridItem item in items)
            {
               // Each item gets its back-link to the group before the list is rebuilt, because
               // Rebuild and the group queries read that link.
               item.Group = group;
               group.Items.Add(item);
            }
            mGroups.Add(group);
            Rebuild();
         }

         /// <summary>
         /// Brings the list to the wanted rows by removing and inserting single rows, so the grid
         /// keeps its rows and current cell.
         /// </summary>
         private void Rebuild()
         {
            // The wanted list always holds a group's header. It holds the group's items only while
            // the group is expanded, and then only the items that pass Matches, sorted by the text
            // of the sort property.
            List<GridItem> wanted = new List<GridItem>();
            foreach (GridGroup group in mGroups)
            {
               wanted.Add(group.HeaderItem);
               if (!group.Expanded)
                  continue;
               List<GridItem> items = group.Items.FindAll(Matches);
               if (mSortProperty != null)
               {
                  items.Sort(delegate(GridItem a, GridItem b)
                  {
                     // string.Compare compares culture-aware; descending flips the sign. For
                     // example "beach.jpg" against "logo.png" gives a negative result, so beach
                     // comes first ascending and last descending.
                     int result = string.Compare(Text(mSortProperty.GetValue(a)), Text(mSortProperty.GetValue(b)));
                     return mSortDirection == ListSortDirection.Ascending ? result : -result;
                  });
               }
               wanted.AddRange(items);
            }
            // Rows no longer wanted are removed from the end backwards, so that removing one does
            // not shift the rows still to be checked.
            for (int i = Count - 1; i >= 0; i--)
            {
               if (!wanted.Contains(this[i]))
                  RemoveAt(i);
            }
            // The second pass walks the positions in order. A row already right is kept. Otherwise
            // the wanted item is removed from wherever it sits and inserted at its position. For
            // [H, a, b] and wanted [H, b, a], at position 1 b is moved ahead of a, and position 2
            // then matches.
            for (int i = 0; i < wanted.Count; i++)
            {
               if (i < Count && this[i] == wanted[i])
                  continue;
               // GridItem does not override Equals, so Contains and Remove match by reference.
               // Remove does nothing for an item not yet in the list, as for a group just
               // expanded.
               Remove(wanted[i]);
               Insert(i, wanted[i]);
            }
         }

         private bool Matches(GridItem item)
         {
            // With a filter set, an item passes when any of the named properties contains the
            // text, ignoring case. Names that are not properties of GridItem are skipped, so
            // filter "DOC" on Name passes "report.doc".
            if (mFilterText.Length == 0)
               return true;
            foreach (string name in mFilterProperties)
            {
               PropertyDescriptor property = TypeDescriptor.GetProperties(item)[name];
               if (property != null && Text(property.GetValue(item)).IndexOf(mFilterText, StringComparison.OrdinalIgnoreCase) >= 0)
                  return true;
            }
            return false;
         }

         private static string Text(object value)
         {
            TextWithImage textWithImage = value as TextWithImage;
            // A TextWithImage compares by its Text; anything else goes through Convert.ToString,
            // which gives an empty string for null.
            return textWithImage != null ? textWithImage.Text : Convert.ToString(value);
         }

         public bool IsIndexOfGroupHeader(int index)
         {
            // Indexes outside the list are neither headers nor items, so both queries return false
            // for them.
            return index >= 0 && index < Count && this[index].Group.HeaderItem == this[index];
         }

         public bool IsItemInGroup(int index)
         {
            return index >= 0 && index < Count && !IsIndexOfGroupHeader(index);
         }

         public int GetGroupChildrenCount(int groupHeaderIndex)
         {
            // Counts the group's items that pass the filter, even while the group is collapsed;
            // collapsed Documents still reports 3.
            return this[groupHeaderIndex].Group.Items.FindAll(Matches).Count;
         }

         public GroupHeaderElement GetGroupHeaderElement(int groupHeaderIndex)
         {
            // Item rows link to their group too, so any row index of a group resolves to the same
            // header element.
            return this[groupHeaderIndex].Group.Header;
         }

         public bool IsGroupExpanded(int groupHeaderIndex)
         {
            return this[groupHeaderIndex].Group.Expanded;
         }

         /// <summary>
         /// Collapsing, expanding and toggling each set the flag and rebuild at once, so the
         /// indexes the grid held before are stale afterwards.
         /// </summary>
         public void CollapseGroup(int groupHeaderIndex)
         {
            this[groupHeaderIndex].Group.Expanded = false;
            Rebuild();
         }

         public void ExpandGroup(int groupHeaderIndex)
         {
            this[groupHeaderIndex].Group.Expanded = true;
            Rebuild();
         }

         public void CollapseOrExpandGroup(int groupHeaderIndex)
         {
            GridGroup group = this[groupHeaderIndex].Group;
            group.Expanded = !group.Expanded;
            Rebuild();
         }

         public void SetFilter(string[] propertyNames, string text)
         {
            // The property names and text are kept for later rebuilds, so items added afterwards
            // are filtered too.
            mFilterProperties = propertyNames;
            mFilterText = text;
            Rebuild();
         }

         protected override bool SupportsSortingCore
         {
            get { return true; }
         }

         protected override bool IsSortedCore
         {
            get { return mSortProperty != null; }
         }

         protected override PropertyDescriptor SortPropertyCore
         {
            get { return mSortProperty; }
         }

         protected override ListSortDirection SortDirectionCore
         {
            get { return mSortDirection; }
         }

         protected override void ApplySortCore(PropertyDescriptor property, ListSortDirection direction)
         {
            // The sort applies within each group; the groups keep the order in which they were
            // added.
            mSortProperty = property;
            mSortDirection = direction;
            Rebuild();
         }

         protected override void RemoveSortCore()
         {
            // Without a sort property, Rebuild puts each group's items back in the order of its
            // Items list.
            mSortProperty = null;
            Rebuild();
         }
      }
   }
}

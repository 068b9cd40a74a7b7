/*
 * Tests GridViewExContextMenuManager through right-clicks on a TestGrid. The manager picks the
 * selection, no-selection or header command list by where the click lands and whether rows are
 * selected. It then adds its default commands and a Columns submenu, and tells each command when
 * it joins or leaves a menu. RightClick listens to MenuDisplayed for one right-button down-and-up
 * pair only, then closes what was shown, so each call starts fresh.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using EvteTo.CustomControls.GridViewEx.ContextMenu;
using Xunit;

namespace EvteTo.CustomControls.Tests
{
   public class GridViewExMenuTests
   {
      /// <summary>
      /// Records whether the manager's latest menu holds this command, through the add and remove
      /// callbacks.
      /// </summary>
      private class TrackedCommand : MenuCommand
      {
         public bool InMenu;
         public TrackedCommand(string text) : base(text, null) { }
         public override void OnAddedToMenu(ToolStripDropDown menu) { InMenu = true; }
         public override void OnRemovedFromMenu() { InMenu = false; }
      }

      private static ContextMenuStrip RightClick(TestGrid grid, GridViewExContextMenuManager menu, Point p)
      {
         ContextMenuStrip shown = null;
         MenuEventHandler handler = (sender, e) => shown = (ContextMenuStrip)e.Menu;
         menu.MenuDisplayed += handler;
         grid.Down(p, MouseButtons.Right);
         grid.Up(p, MouseButtons.Right);
         menu.MenuDisplayed -= handler;
         if (shown != null)
            shown.Close();
         // Null when the click showed no menu, as when the menu visibility is None.
         return shown;
      }

      private static string[] Texts(ToolStripItemCollection items)
      {
         List<string> texts = new List<string>();
         // A separator item has empty text, so it appears as "" in the returned array.
         foreach (ToolStripItem item in items)
            texts.Add(item.Text);
         return texts.ToArray();
      }

      [Fact]
      public void SelectionMenuRunsCommandsAndHidesColumns()
      {
         using (TestGrid grid = new TestGrid(GroupRows.Plain("a", "b")))
         {
            GridViewExContextMenuManager menu = new GridViewExContextMenuManager();
            int opened = 0;
            MenuCommand open = new MenuCommand("Open", null);
            open.Execute += delegate { opened++; };
            MenuCommand flags = new MenuCommand("Flags", null);
            MenuCommand urgent = new MenuCommand("Urgent", null);
            urgent.CheckOnClick = true;
            flags.ChildItems.Add(urgent);
            menu.SelectionCommands.Add(open);
            menu.SelectionCommands.Add(flags);
            menu.DefaultCommands.Add(new MenuCommand("About", null));
            grid.ContextMenuManager = menu;
            grid.AllowAllColumnsHide = true; // Mono counts no visible columns
            DataGridViewColumn changed = null;
            grid.ColumnVisibleChanged += column => changed = column;
            grid.CurrentCell = grid.Rows[0].Cells[0];

            ContextMenuStrip shown = RightClick(grid, menu, grid.At(0, 0));

            // Selection commands come first in their own order, then default commands, then a
            // separator and the Columns submenu.
            Assert.Equal(new[] { "Open", "Flags", "About", "", "Columns" }, Texts(shown.Items));
            shown.Items[0].PerformClick();
            Assert.Equal(1, opened);
            ((ToolStripMenuItem)shown.Items[1]).DropDownItems[0].PerformClick();
            // Urgent is the first drop-down item of Flags; with CheckOnClick set, that one click
            // turned it from Unchecked to Checked.
            Assert.Equal(CheckState.Checked, urgent.CheckState);

            // Columns is item 4; its second entry stands for Kind, column 1, and is checked while
            // that column is visible.
            ToolStripMenuItem kind = (ToolStripMenuItem)((ToolStripMenuItem)shown.Items[4]).DropDownItems[1];
            Assert.True(kind.Checked);
            kind.PerformClick();
            Assert.False(grid.Columns[1].Visible);
            Assert.Same(grid.Columns[1], changed);
            Assert.False(kind.Checked);
         }
      }

      [Fact]
      public void NoSelectionAndHeaderMenusFollowTheirVisibility()
      {
         using (TestGrid grid = new TestGrid(GroupRows.Plain("a")))
         {
            GridViewExContextMenuManager menu = new GridViewExContextMenuManager();
            menu.NoSelectionCommands.Add(new MenuCommand("Refresh", null));
            menu.DefaultCommands.Add(new MenuCommand("About", null));
            menu.DefaultCommandsVisibility = ContextMenuVisibility.Selection;
            grid.ContextMenuManager = menu;
            grid.ClearSelection();

            // The point (40, 150) lies below the single row and nothing is selected, so the
            // no-selection list shows. About is left out because default commands are shown only
            // with a selection.
            Assert.Equal(new[] { "Refresh", "", "Columns" }, Texts(RightClick(grid, menu, new Point(40, 150)).Items));
            // A header right-click lists one entry per column and none of the commands.
            Assert.Equal(new[] { "Name", "Kind" }, Texts(RightClick(grid, menu, grid.At(0, -1)).Items));

            menu.MenuVisibility = ContextMenuVisibility.None;
            Assert.Null(RightClick(grid, menu, grid.At(0, -1)));
         }
      }

      [Fact]
      public void ANewMenuRemovesTheCommandsOfThePreviousOne()
      {
         using (TestGrid grid = new TestGrid(GroupRows.Plain("a")))
         {
            GridViewExContextMenuManager menu = new GridViewExContextMenuManager();
            // Keeps the Columns submenu out, so the tracked commands make up the whole menu.
            menu.ColumnCommandsVisibility = ColumnCommandsVisibility.None;
            TrackedCommand first = new TrackedCommand("First"), second = new TrackedCommand("Second"), child = new TrackedCommand("Child");
            first.ChildItems.Add(child);
            grid.ContextMenuManager = menu;
            grid.CurrentCell = grid.Rows[0].Cells[0];

            menu.SelectionCommands.Add(first);
            RightClick(grid, menu, grid.At(0, 0));
            Assert.True(first.InMenu && child.InMenu);

            menu.SelectionCommands.Clear();
            menu.SelectionCommands.Add(second);
            RightClick(grid, menu, grid.At(0, 0));
            // Building the second menu reported removal to the first command and to its child as
            // well.
            Assert.False(first.InMenu || child.InMenu);
            Assert.True(second.InMenu);
         }
      }
   }
}

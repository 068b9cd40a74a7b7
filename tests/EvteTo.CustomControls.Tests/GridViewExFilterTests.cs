/*
 * Tests FilterController, which puts a filter bar beside a grid. It forwards the typed text, with
 * the DataPropertyName of each chosen and visible column, to an IStringPropertyFilter. Recorder
 * keeps the last pair it was sent, and Find digs the bar and its parts out of the control tree.
 * The later tests check two things: the grid is wrapped in a Panel even when it gets its parent
 * after the bar is shown, and that Panel takes the colour of the grid's parent.
 */
using System.Drawing;
using System.Windows.Forms;
using EvteTo.CustomControls.GridViewEx.ContextMenu;
using EvteTo.CustomControls.GridViewEx.Controls;
using EvteTo.CustomControls.GridViewEx.Data;
using Xunit;

namespace EvteTo.CustomControls.Tests
{
   public class GridViewExFilterTests
   {
      private class Recorder : IStringPropertyFilter
      {
         public string[] Names;
         public string Text;

         public void SetFilter(string[] propertyNames, string text)
         {
            Names = propertyNames;
            Text = text;
         }
      }

      /// <summary>
      /// Depth-first search that checks each child before that child's descendants and returns the
      /// first control of type T, or null when the tree has none.
      /// </summary>
      private static T Find<T>(Control parent) where T : Control
      {
         foreach (Control child in parent.Controls)
         {
            T found = child as T ?? Find<T>(child);
            if (found != null)
               return found;
         }
         return null;
      }

      [Fact]
      public void FilterBarPassesTheTextAndChosenColumns()
      {
         using (TestGrid grid = new TestGrid(GroupRows.Plain("a")))
         {
            Recorder filter = new Recorder();
            FilterController controller = new FilterController(grid, filter);
            controller.SetFilterableColumns(new DataGridViewColumn[] { grid.Columns[0], grid.Columns[1] });
            controller.SelectColumnsForFiltering(new DataGridViewColumn[] { grid.Columns[0] });
            controller.FilterVisible = true;
            // Showing the filter moves the grid into a Panel, so the bar is searched for under the
            // grid's new parent.
            GridViewExPropertyFilterControl bar = Find<GridViewExPropertyFilterControl>(grid.Parent);

            Find<TextBox>(bar).Text = "ab";
            Assert.Equal(new[] { "Name" }, filter.Names);
            Assert.Equal("ab", filter.Text);
            Assert.Equal("(Name) Item", Find<LabelEx>(bar).Text);

            controller.SelectColumnsForFiltering(new DataGridViewColumn[] { grid.Columns[1] });
            // Selecting a second column adds to the first, so the names now cover both Name and
            // Kind.
            Assert.Equal(new[] { "Name", "Kind" }, filter.Names);
            Assert.Equal("(Name) Items", Find<LabelEx>(bar).Text);   // the designer's text has no {1}

            grid.AllowAllColumnsHide = true; // Mono counts no visible columns
            new ColumnVisibilityMenuCommand(grid.Columns[0]).PerformExecute();
            // Hiding column 0 through its menu command drops Name from the names sent to the
            // filter.
            Assert.Equal(new[] { "Kind" }, filter.Names);

            bar.Clear();
            Assert.Equal("", filter.Text);
         }
      }

      [Fact]
      public void GridThatGetsItsParentLaterIsWrapped()
      {
         using (Form form = new Form())
         {
            GridViewEx.GridViewEx grid = new GridViewEx.GridViewEx();
            new FilterController(grid, null).FilterVisible = true;
            form.Controls.Add(grid);
            Assert.IsType<Panel>(grid.Parent);
            Assert.Same(form, grid.Parent.Parent);
            Assert.NotNull(Find<GridViewExPropertyFilterControl>(grid.Parent));
         }
      }

      [Fact]
      public void FilterPanelTakesTheColourOfTheGridsParent()
      {
         using (Form form = new Form())
         {
            GridViewEx.GridViewEx grid = new GridViewEx.GridViewEx();
            form.Controls.Add(grid);
            new FilterController(grid, null);
            form.BackColor = Color.Green;
            Assert.Equal(Color.Green, grid.Parent.BackColor);
         }
      }
   }
}

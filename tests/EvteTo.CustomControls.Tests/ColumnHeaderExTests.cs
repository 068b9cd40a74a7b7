using System.Drawing;
using EvteTo.CustomControls;
using Xunit;

namespace EvteTo.CustomControls.Tests
{
   public class ColumnHeaderExTests
   {
      [Fact]
      public void CheckboxColumnCutsItsStripsAndKeepsTheHeaderFrameInRange()
      {
         ColumnHeaderEx column = new ColumnHeaderEx();
         column.ColumnStyle = ColumnStyle.Checkbox;
         // A checkbox column is fixed at 22 pixels and cannot be resized.
         Assert.Equal(22, column.Width);
         Assert.False(column.CanResize);
         Assert.Equal(5, column.GetColumnImageList().Images.Count);
         Assert.Equal(new Size(16, 16), column.GetColumnImageList().ImageSize);
         // There are three header frames, so HdrImageIndex must stay between 0 and 2 for every
         // state.
         int frames = column.GetHdrColumnImageList().Images.Count;
         Assert.Equal(3, frames);

         // TriState maps to the last frame, and the two disabled states map to 1 and 0.
         column.CheckBoxState = CheckBoxState.TriState;
         Assert.Equal(2, column.HdrImageIndex);
         column.CheckBoxState = CheckBoxState.CheckedDisabled;
         Assert.Equal(1, column.HdrImageIndex);
         column.CheckBoxState = CheckBoxState.Disabled;
         Assert.Equal(0, column.HdrImageIndex);
      }

      [Fact]
      public void TreeCheckBoxAndRadioStripsAndTheirRules()
      {
         ColumnHeaderEx column = new ColumnHeaderEx();
         column.TextWrap = true;
         column.CanCollapseExpand = true;
         column.HasCheckBox = true;
         column.HasRadioButton = true;
         // Once wrap, collapse/expand, checkbox and radio are all set, drag and sort are off.
         // Setting CanDrag back on is ignored.
         Assert.False(column.CanDrag);
         Assert.False(column.CanSort);
         column.CanDrag = true;
         Assert.False(column.CanDrag);
         Assert.Equal(2, column.GetCollapseExpandImageList().Images.Count);
         Assert.Equal(5, column.GetCheckBoxImageList().Images.Count);
         Assert.Equal(6, column.GetRadioButtonImageList().Images.Count);
      }

      [Fact]
      public void HiddenColumnKeepsItsWidthAndText()
      {
         ColumnHeaderEx column = new ColumnHeaderEx();
         column.Text = "Name";
         column.Width = 100;
         // As the header's "hide column" menu does it.
         column.Hidden = true;
         // WidthEx keeps the width from before Hidden was set, so the column can be restored after
         // its width is zeroed.
         column.Width = 0;
         Assert.Equal(100, column.WidthEx);
         column.Hidden = false;
         column.Width = column.WidthEx;
         Assert.Equal(100, column.Width);
         Assert.Equal("Name", column.Text);
      }

      [Fact]
      public void SelectedCellsAreHeldOnceAndToggle()
      {
         ColumnHeaderEx column = new ColumnHeaderEx();
         Assert.False(column.SelectedListViewItemIndicesContains(3));
         // Adding an index that is already held leaves the count at 1.
         Assert.Equal(1, column.AddSelectedListViewItemIndex(3));
         Assert.Equal(1, column.AddSelectedListViewItemIndex(3));
         // Toggle adds a missing index or removes a held one, and returns the new count.
         Assert.Equal(2, column.ToggleSelectedListViewItemIndex(5));
         Assert.Equal(1, column.ToggleSelectedListViewItemIndex(3));
         // Removing an absent index changes nothing.
         Assert.Equal(1, column.RemoveSelectedListViewItemIndex(7));
         column.ClearSelectedListViewItemIndices();
         Assert.Equal(0, column.SelectedListViewItemIndicesCount);
      }
   }
}

/*
 * Checkbox cell that commits every click and double-click straight away. In three-state mode, a
 * click that leaves the cell Indeterminate turns it Unchecked, and a double-click turns it
 * Checked.
 */
using System.Windows.Forms;

namespace EvteTo.CustomControls.GridViewEx.Columns
{
    public class GridViewExCheckBoxCell : DataGridViewCheckBoxCell
    {
        protected override void OnContentClick(DataGridViewCellEventArgs e)
        {
            base.OnContentClick(e);

            // special case for some weird default behavior that was screwing up
            if ((ThreeState)
                && (EditingCellFormattedValue is CheckState))
            {
                CheckState val = (CheckState)EditingCellFormattedValue;
                if (val == CheckState.Indeterminate)
                {
                    EditingCellFormattedValue = CheckState.Unchecked;
                }
            }

            // EndEdit commits the value now instead of when the cell loses focus, so the grid sees
            // each toggle immediately.
            this.DataGridView.EndEdit();
        }

        protected override void OnContentDoubleClick(DataGridViewCellEventArgs e)
        {
            base.OnContentDoubleClick(e);

            // more special case for weird default behavior
            if ((ThreeState)
                && (EditingCellFormattedValue is CheckState))
            {
                CheckState val = (CheckState)EditingCellFormattedValue;
                if (val == CheckState.Indeterminate)
                {
                    EditingCellFormattedValue = CheckState.Checked;
                }
            }

            this.DataGridView.EndEdit();
        }
    }
}

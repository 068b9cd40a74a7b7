/*
 * Base for grid cells that reach back to their owning grid: it casts the grid to GridViewEx and
 * its data source to IGroupDataSource with as, giving null when either is another type. The
 * mouse-handled flags live on the grid, so every cell shares them and can mark an event as dealt
 * with.
 */
using System.Windows.Forms;
using EvteTo.CustomControls.GridViewEx.Data;
using EvteTo.CustomControls.GridViewEx.Painters;
using System.Drawing;

namespace EvteTo.CustomControls.GridViewEx.Columns
{
    public abstract class GridViewExCellBase : DataGridViewCell
    {
        protected IGroupDataSource GroupDataSource
        {
            get { return this.DataGridView.DataSource as IGroupDataSource; }
        }

        protected GridViewEx GridViewEx
        {
            get { return this.DataGridView as GridViewEx; }
        }

        /// <summary>
        /// These properties use the grid without a null check, so they need the cell to sit in a
        /// GridViewEx.
        /// </summary>
        protected bool MouseDownHandled
        {
            get { return this.GridViewEx.MouseDownHandled; }
            set { this.GridViewEx.MouseDownHandled = value; }
        }

        protected bool MouseClickHandled
        {
            get { return this.GridViewEx.MouseClickHandled; }
            set { this.GridViewEx.MouseClickHandled = value; }
        }

        protected bool MouseUpHandled
        {
            get { return this.GridViewEx.MouseUpHandled; }
            set { this.GridViewEx.MouseUpHandled = value; }
        }

        protected bool IsGroupHeaderCell
        {
            get
            {
                bool result = false;

                if (GridViewEx != null)
                    result = GridViewEx.IsCellGroupHeaderCell(this.RowIndex);

                return result;
            }
        }

        /// <summary>
        /// Shrinks the rectangle by the padding; e.g. width 10 with left 3 and right 4 gives X+3
        /// and width 3, while width 5 gives width 0 with X unchanged.
        /// </summary>
        protected static Rectangle ApplyPadding(Padding padding, Rectangle cellBounds)
        {
            if (cellBounds.Width >= padding.Horizontal)
            {
                cellBounds.X += padding.Left;
                cellBounds.Width -= padding.Horizontal;
            }
            else
            {
                cellBounds.Width = 0;
            }

            if (cellBounds.Height >= padding.Vertical)
            {
                cellBounds.Y += padding.Top;
                cellBounds.Height -= padding.Vertical;
            }
            else
            {
                cellBounds.Height = 0;
            }

            return cellBounds;
        }
    }
}

/*
 * Extends DataGridView with fixed full-row selection, custom-painted row backgrounds, borders and
 * sort-column tint, group header rows supplied by an IGroupDataSource, and its own mouse-driven
 * column resizing and reordering in place of the built-in ones. Mouse work runs as a small state
 * machine in mMouseInputInfo: a left press on a header becomes MouseDownInHeaderCell, moving past
 * a threshold turns it into MovingColumn, mouse up either sorts or commits the move, and Escape,
 * leaving the control or losing capture cancels it. Painting relies on event order: OnRowPrePaint
 * tags rows that sit inside a group, OnCellPainting reads that tag to indent or suppress cells,
 * OnRowPostPaint draws the group headers, and OnPaint adds overlays last. Sorting is wrapped in
 * SuspendSelectionChanged and ResumeSelectionChanged, which record selected rows by bound item and
 * reapply them after the rows are reordered.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Collections;
using EvteTo.CustomControls.GridViewEx.ContextMenu;
using EvteTo.CustomControls.GridViewEx.Data;
using EvteTo.CustomControls.GridViewEx.Painters;
using EvteTo.CustomControls.GridViewEx.Columns;
using EvteTo.CustomControls.GridViewEx.Visuals;
using System.Collections.Generic;
namespace EvteTo.CustomControls.GridViewEx
{
public class GridViewEx : DataGridView
{
   #region Fields
   /// <summary>
   /// Maps each selected row's DataBoundItem to true; KeepSelection fills it and RestoreSelection
   /// reads and then clears it. Rows are keyed by item rather than by index, so they can be found
   /// again after a sort reorders them.
   /// </summary>
   private Dictionary<object, bool> mItemToSelectedMap;
   /// <summary>
   /// While true, OnSelectionChanged drops the event. The lock does not count nesting: a second
   /// suspend returns early, and one resume unlocks.
   /// </summary>
   private bool mSelectionChangeLocked;
   /// <summary>
   /// Item of the current row as KeepSelection saw it. RestoreSelection compares it by reference to
   /// find the row that becomes current again.
   /// </summary>
   private object mLastCurrentRowDataBoundItem;
   /// <summary>
   /// Column of the current cell saved with the item above, reused when the current cell is put
   /// back.
   /// </summary>
   private int mLastCurrentCellColIndex;
   /// <summary>
   /// Passed to DoDragDrop as the allowed effects when BeginDragAndDrop starts a drag.
   /// </summary>
   private DragDropEffects mDragDropEffects;
   private bool mAllowColumnReorder;
   private bool mAllowColumnResize;
   /// <summary>
   /// True between OnEnter and OnLeave; picks the active or inactive brushes and pens, and the
   /// selected-cell border is only drawn while it is set.
   /// </summary>
   private bool mIsActive;
   /// <summary>
   /// Set on mouse enter and on every mouse move, cleared on mouse leave.
   /// </summary>
   internal bool mIsMouseOver;
   /// <summary>
   /// Extra left padding in pixels that OnCellPainting adds to the first visible column of rows
   /// inside a group.
   /// </summary>
   private int mGroupIndent;
   /// <summary>
   /// Paints the header strip to the right of the last visible column; created once in the
   /// constructor.
   /// </summary>
   private readonly ICellPainter<int> mRemainingHeaderPainter;
   /// <summary>
   /// Zero means group header rows keep the normal row height, because OnRowHeightInfoNeeded
   /// returns before changing it.
   /// </summary>
   private int mGroupHeaderHeight;
   private bool mEnableGroupCollapsing;
   private bool mAutoUpdateExpandCollapseButtonVisibility;
   private bool mShowGroupCheckBoxes;
   /// <summary>
   /// Reset at the start of OnMouseDown. If code in the assembly sets it through MouseDownHandled
   /// while base.OnMouseDown runs, the resize and header-press steps that follow are skipped.
   /// </summary>
   private bool mMouseDownHandled;
   /// <summary>
   /// Reset at the start of OnMouseClick and set when a click ends a column move or resize.
   /// </summary>
   private bool mMouseClickHandled;
   private bool mMouseUpHandled;
   private bool mMultipleDrag;
   /// <summary>
   /// When false, RestoreSelection reapplies row selection but leaves the current cell where it is.
   /// </summary>
   private bool mKeepCurrentCellInView;
   private bool mAllowAllColumnsHide;
   /// <summary>
   /// Receives right-click requests; when null, ProcessRightMouseButtonUp does nothing.
   /// </summary>
   private IGridViewExContextMenuManager mContextMenuManager;
   #endregion

   /// <summary>
   /// Zero keeps group headers at the row template height. The setter invalidates the control and
   /// its children, and only when the value really changes.
   /// </summary>
   [Description("Gets or sets the user defined height for a group header. Default equals to the height of standard row.")]
   [DefaultValue(0)]
   public int GroupHeaderHeight
   {
       get
       {
           return mGroupHeaderHeight;
       }
       set
       {
           if (mGroupHeaderHeight == value)
               return;
           mGroupHeaderHeight = value;
           this.Invalidate(true);
       }
   }
   /// <summary>
   /// Read by BeginDragAndDrop: when false, a drag starts only while at most one row is selected.
   /// </summary>
   [Description("Indicates whether the user is allowed to drag mote than one item from the DataGridView. The option will take efect only if the AllowDrop property is true")]
   [DefaultValue(false)]
   public bool MultipleDrag
   {
       get
       {
           return mMultipleDrag;
       }
       set
       {
           mMultipleDrag = value;
       }
   }
   /// <summary>
   /// When false, OnRowPostPaint hides each group header row that has no children at the moment it
   /// is painted.
   /// </summary>
   [DefaultValue(true)]
   [Description("Determines whether GridViewEx will show headers for empty groups.")]
   public bool ShowEmptyGroups
   {
       get
       {
           return mShowEmptyGroups;
       }
       set
       {
           mShowEmptyGroups = value;
       }
   }
   #region Public Methods
   /// <summary>
   /// Returns false when DataSource does not implement IGroupDataSource, and for negative indexes
   /// such as the column header row (-1), before the data source is asked.
   /// </summary>
   public bool IsCellGroupHeaderCell(int rowIndex)
   {
       IGroupDataSource dataSource = DataSource as IGroupDataSource;

       if (dataSource != null)
       {
           if (rowIndex < 0)
               return false;

           if (dataSource.IsIndexOfGroupHeader(rowIndex))
               return true;
       }
       return false;

   }
   #endregion

   #region Protected Properties
   protected bool IsActive
   {
       get
       {
           return mIsActive;
       }
   }
   /// <summary>
   /// Null when DataSource does not implement IGroupDataSource; every group feature checks for null
   /// and then does nothing.
   /// </summary>
   protected IGroupDataSource GroupDataSource
   {
       get
       {
           return DataSource as IGroupDataSource;
       }
   }
   #endregion
   #region Non-public Properties
   /// <summary>
   /// Exposes mMouseDownHandled to the assembly so a MouseDown handler can stop the grid's own
   /// press handling.
   /// </summary>
   internal bool MouseDownHandled
   {
       get
       {
           return mMouseDownHandled;
       }
       set
       {
           mMouseDownHandled = value;
       }
   }
   internal bool MouseClickHandled
   {
       get
       {
           return mMouseClickHandled;
       }
       set
       {
           mMouseClickHandled = value;
       }
   }
   internal bool MouseUpHandled
   {
       get
       {
           return mMouseUpHandled;
       }
       set
       {
           mMouseUpHandled = value;
       }
   }
   #endregion
   #region Private Properties
   /// <summary>
   /// Replaced in OnHandleCreated; restored when a resize ends and when the mouse leaves a cell
   /// while no mouse operation is running.
   /// </summary>
   private Cursor originalCursor = Cursors.Default;
   /// <summary>
   /// Holds the input state plus separate records for a header press, a column resize and a column
   /// move.
   /// </summary>
   private readonly GridViewExMouseInputInfo mMouseInputInfo = new GridViewExMouseInputInfo();
   private const string APPEARANCE_CATEGORY_NAME = "Custom Appearance";
   /// <summary>
   /// Sentinel placed in Row.Tag by OnRowPrePaint for rows inside a group and compared by reference
   /// in OnCellPainting. Every painted row has its Tag overwritten, so Row.Tag cannot carry other
   /// data in this grid.
   /// </summary>
   private readonly object mGroupChildTag = new object();
   /// <summary>
   /// Distance in pixels from a column header edge within which the column can be resized.
   /// </summary>
   private static readonly int RESIZING_CURSOR_OFFSET = 5;
   private bool mShowEmptyGroups = true;
   /// <summary>
   /// Minimum distance in pixels the mouse must go after mouse down to start a column move.
   /// Used to prevent incorrect moving of columns if the user clicks on the column and releases the mouse button.
   /// </summary>
   private const int MINIMUM_DISTANCE_TO_START_COLUMN_MOVING = 3;
   /// <summary>
   /// Each appearance brush or pen below may be null, which means that part is not painted; the
   /// matching property setters dispose the old object before replacing it.
   /// </summary>
   private SolidBrush mRowBackgroundActiveBrush = new SolidBrush(Color.FromKnownColor(KnownColor.Window));
   private SolidBrush mRowBackgroundDisabledBrush = new SolidBrush(Color.FromKnownColor(KnownColor.Control));
   private SolidBrush mRowBackgroundInactiveBrush = new SolidBrush(Color.FromKnownColor(KnownColor.Window));
   private Pen mRowSelectedBorderActivePen = new Pen(Color.FromArgb(70, 130, 180));
   private Pen mRowSelectedBorderInactivePen = new Pen(Color.FromArgb(76, 134, 183));
   private Pen mSelectedCellBorderPen = new Pen(Color.FromArgb(0, 0, 255));
   private SolidBrush mSelectedRowBackgroundActiveBrush = new SolidBrush(Color.FromArgb(176, 196, 222));
   private SolidBrush mSelectedRowBackgroundInactiveBrush = new SolidBrush(Color.FromArgb(235, 240, 247));
   private SolidBrush mSortColumnBackgroundBrush = new SolidBrush(Color.FromArgb(245, 245, 245));
   /// <summary>
   /// Backing delegates for the two events below; invoked directly by RaiseColumnVisibleChanged and
   /// ToggleGroupHeaderCheckState.
   /// </summary>
   private ColumnVisibleChangedEventHandler mColumnVisibleChanged;
   private GroupHeaderCheckedChangedEventHandler mGroupHeaderCheckedChanged;
   /// <summary>
   /// Explicit accessors marked Synchronized lock on the instance while Delegate.Combine or
   /// Delegate.Remove rebuilds the handler list.
   /// </summary>
   public event ColumnVisibleChangedEventHandler ColumnVisibleChanged
   {
       [MethodImpl (MethodImplOptions.Synchronized)]
       add
       {
           mColumnVisibleChanged = (ColumnVisibleChangedEventHandler) Delegate.Combine(mColumnVisibleChanged, value);
       }

       [MethodImpl (MethodImplOptions.Synchronized)]
       remove
       {
           mColumnVisibleChanged = (ColumnVisibleChangedEventHandler) Delegate.Remove(mColumnVisibleChanged, value);
       }
   }

   public event GroupHeaderCheckedChangedEventHandler GroupHeaderCheckedChanged
   {
       [MethodImpl (MethodImplOptions.Synchronized)]
       add
       {
           mGroupHeaderCheckedChanged = (GroupHeaderCheckedChangedEventHandler) Delegate.Combine(mGroupHeaderCheckedChanged, value);
       }

       [MethodImpl (MethodImplOptions.Synchronized)]
       remove
       {
           mGroupHeaderCheckedChanged = (GroupHeaderCheckedChangedEventHandler) Delegate.Remove(mGroupHeaderCheckedChanged, value);
       }
   }
   #endregion

   #region Public Properties

   /// <summary>
   /// Reading gives Color.Transparent when no brush is held. Only the known color Color.Transparent
   /// stores null, because Color equality also compares the known-color identity; a zero-alpha ARGB
   /// color still creates a brush. OnRowPrePaint uses this brush for unselected rows while the
   /// control has focus.
   /// </summary>
   [Category(APPEARANCE_CATEGORY_NAME)]
   [Description("The background color of the row when the control is active.")]
   public Color RowBackgroundColorActive
   {
       get
       {
           if (mRowBackgroundActiveBrush == null)
           {
               return Color.Transparent;
           }
           else
           {
               return mRowBackgroundActiveBrush.Color;
           }
       }
       set
       {
           if (mRowBackgroundActiveBrush != null)
               mRowBackgroundActiveBrush.Dispose();
           if (value == Color.Transparent)
           {
               mRowBackgroundActiveBrush = null;
           }
           else
           {
               mRowBackgroundActiveBrush = new SolidBrush(value);
           }
           this.Invalidate();
       }
   }

   /// <summary>
   /// Used by OnRowPrePaint for unselected rows while the control is enabled but not focused;
   /// Transparent skips the fill.
   /// </summary>
   [Category(APPEARANCE_CATEGORY_NAME)]
   [Description("The background color of the row when the control is inactive.")]
   public Color RowBackgroundColorInactive
   {
       get
       {
           if (mRowBackgroundInactiveBrush == null)
           {
               return Color.Transparent;
           }
           else
           {
               return mRowBackgroundInactiveBrush.Color;
           }
       }
       set
       {
           if (mRowBackgroundInactiveBrush != null)
               mRowBackgroundInactiveBrush.Dispose();
           if (value == Color.Transparent)
           {
               mRowBackgroundInactiveBrush = null;
           }
           else
           {
               mRowBackgroundInactiveBrush = new SolidBrush(value);
           }
           this.Invalidate();
       }
   }

   /// <summary>
   /// Used for every row, selected or not, while the control is disabled; Transparent leaves
   /// disabled rows unfilled.
   /// </summary>
   [Category(APPEARANCE_CATEGORY_NAME)]
   [Description("The background color of the row when the control is disabled.")]
   public Color RowBackgroundColorDisabled
   {
       get
       {
           if (mRowBackgroundDisabledBrush == null)
           {
               return Color.Transparent;
           }
           else
           {
               return mRowBackgroundDisabledBrush.Color;
           }
       }
       set
       {
           if (mRowBackgroundDisabledBrush != null)
               mRowBackgroundDisabledBrush.Dispose();
           if (value == Color.Transparent)
           {
               mRowBackgroundDisabledBrush = null;
           }
           else
           {
               mRowBackgroundDisabledBrush = new SolidBrush(value);
           }
           this.Invalidate();
       }
   }

   /// <summary>
   /// Fill for selected rows while the grid has focus; the old brush is disposed before the new one
   /// is stored.
   /// </summary>
   [Category(APPEARANCE_CATEGORY_NAME)]
   [Description("The background color of the row when the row is selected and thecontrol is active.")]
   public Color SelectedRowBackgroundColorActive
   {
       get
       {
           if (mSelectedRowBackgroundActiveBrush == null)
           {
               return Color.Transparent;
           }
           else
           {
               return mSelectedRowBackgroundActiveBrush.Color;
           }
       }
       set
       {
           if (mSelectedRowBackgroundActiveBrush != null)
               mSelectedRowBackgroundActiveBrush.Dispose();
           if (value == Color.Transparent)
           {
               mSelectedRowBackgroundActiveBrush = null;
           }
           else
           {
               mSelectedRowBackgroundActiveBrush = new SolidBrush(value);
           }
           this.Invalidate();
       }
   }

   /// <summary>
   /// Fill for selected rows once focus has left the grid.
   /// </summary>
   [Category(APPEARANCE_CATEGORY_NAME)]
   [Description("The background color of the row when the row is selected and thecontrol is inactive.")]
   public Color SelectedRowBackgroundColorInactive
   {
       get
       {
           if (mSelectedRowBackgroundInactiveBrush == null)
           {
               return Color.Transparent;
           }
           else
           {
               return mSelectedRowBackgroundInactiveBrush.Color;
           }
       }
       set
       {
           if (mSelectedRowBackgroundInactiveBrush != null)
               mSelectedRowBackgroundInactiveBrush.Dispose();
           if (value == Color.Transparent)
           {
               mSelectedRowBackgroundInactiveBrush = null;
           }
           else
           {
               mSelectedRowBackgroundInactiveBrush = new SolidBrush(value);
           }
           this.Invalidate();
       }
   }

   /// <summary>
   /// One-pixel outline drawn by OnRowPrePaint around selected rows while the grid has focus;
   /// Transparent removes the outline.
   /// </summary>
   [Category(APPEARANCE_CATEGORY_NAME)]
   [Description("The border coolor of the row when the row is selected and thecontrol is active.")]
   public Color RowSelectedBorderColorActive
   {
       get
       {
           if (mRowSelectedBorderActivePen == null)
           {
               return Color.Transparent;
           }
           else
           {
               return mRowSelectedBorderActivePen.Color;
           }
       }
       set
       {
           if (mRowSelectedBorderActivePen != null)
               mRowSelectedBorderActivePen.Dispose();
           if (value == Color.Transparent)
           {
               mRowSelectedBorderActivePen = null;
           }
           else
           {
               mRowSelectedBorderActivePen = new Pen(value);
           }
           this.Invalidate();
       }
   }

   /// <summary>
   /// Outline for selected rows while the grid is enabled but not focused.
   /// </summary>
   [Category(APPEARANCE_CATEGORY_NAME)]
   [Description("The border color of the row when the row is selected and thecontrol is inactive.")]
   public Color RowSelectedBorderColorInactive
   {
       get
       {
           if (mRowSelectedBorderInactivePen == null)
           {
               return Color.Transparent;
           }
           else
           {
               return mRowSelectedBorderInactivePen.Color;
           }
       }
       set
       {
           if (mRowSelectedBorderInactivePen != null)
               mRowSelectedBorderInactivePen.Dispose();
           if (value == Color.Transparent)
           {
               mRowSelectedBorderInactivePen = null;
           }
           else
           {
               mRowSelectedBorderInactivePen = new Pen(value);
           }
           this.Invalidate();
       }
   }

   /// <summary>
   /// Outline drawn inside the current cell of a selected, non-header row, and only while the grid
   /// has focus.
   /// </summary>
   [Category(APPEARANCE_CATEGORY_NAME)]
   [Description("The border color of the cell when the cell is selected.")]
   public Color SelectedCellBorderColor
   {
       get
       {
           if (mSelectedCellBorderPen == null)
           {
               return Color.Transparent;
           }
           else
           {
               return mSelectedCellBorderPen.Color;
           }
       }
       set
       {
           if (mSelectedCellBorderPen != null)
               mSelectedCellBorderPen.Dispose();
           if (value == Color.Transparent)
           {
               mSelectedCellBorderPen = null;
           }
           else
           {
               mSelectedCellBorderPen = new Pen(value);
           }
           this.Invalidate();
       }
   }

   /// <summary>
   /// Tints the sorted column's cells in unselected rows and, through OnPaint, the empty area below
   /// the last row. Transparent turns off both.
   /// </summary>
   [Category(APPEARANCE_CATEGORY_NAME)]
   [Description("The background color of the column that is sorted.")]
   public Color SortColumnBackgroundColor
   {
       get
       {
           if (mSortColumnBackgroundBrush == null)
           {
               return Color.Transparent;
           }
           else
           {
               return mSortColumnBackgroundBrush.Color;
           }
       }
       set
       {
           if (mSortColumnBackgroundBrush != null)
               mSortColumnBackgroundBrush.Dispose();
           if (value == Color.Transparent)
           {
               mSortColumnBackgroundBrush = null;
           }
           else
           {
               mSortColumnBackgroundBrush = new SolidBrush(value);
           }
           this.Invalidate();
       }
   }


   /// <summary>
   /// Repaints only when the indent changes; applied as padding in OnCellPainting.
   /// </summary>
   [DefaultValue(0)]
   public int GroupIndent
   {
       get
       {
           return mGroupIndent;
       }
       set
       {
           if (mGroupIndent == value)
               return;
           mGroupIndent = value;
           this.Invalidate();
       }
   }

   /// <summary>
   /// Applied to each header's check box in DrawGroupHeader; it also gates toggling a check box
   /// with the Space key.
   /// </summary>
   [Description("Determines whether CheckBoxes will be displayed next to a Group Header.")]
   [DefaultValue(false)]
   public bool ShowGroupCheckBoxes
   {
       get
       {
           return mShowGroupCheckBoxes;
       }
       set
       {
           if (mShowGroupCheckBoxes == value)
               return;
           mShowGroupCheckBoxes = value;
           this.Invalidate();
       }
   }

   /// <summary>
   /// Read by RestoreSelection, which runs after every header-click sort.
   /// </summary>
   [DefaultValue(true)]
   [Description("Determines whether the current cell will be scrolled into view upon sort operation.")]
   public bool KeepCurrentCellInView
   {
       get
       {
           return mKeepCurrentCellInView;
       }
       set
       {
           mKeepCurrentCellInView = value;
       }
   }

   /// <summary>
   /// When false, ToggleColumnVisibility refuses to hide the only visible column.
   /// </summary>
   [DefaultValue(false)]
   [Description("Determines whether the user may hide the last visible column.")]
   public bool AllowAllColumnsHide
   {
       get
       {
           return mAllowAllColumnsHide;
       }
       set
       {
           mAllowAllColumnsHide = value;
       }
   }

   /// <summary>
   /// A GridViewExContextMenuManager is created by default; setting null turns off right-click
   /// requests.
   /// </summary>
   [Description("Gets or sets the context menu manager for the grid.")]
   [TypeConverter(typeof (ExpandableObjectConverter))]
   [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
   public IGridViewExContextMenuManager ContextMenuManager
   {
       get
       {
           return mContextMenuManager;
       }
       set
       {
           mContextMenuManager = value;
       }
   }

   /// <summary>
   /// Defaults to All in InitializeDefaultValues, matching the DefaultValue attribute.
   /// </summary>
   [Description("Gets or sets the allowed drag-and-drop effects when a drag operation is started.")]
   [DefaultValue(DragDropEffects.All)]
   public DragDropEffects AllowedDragDropEffects
   {
       get
       {
           return mDragDropEffects;
       }
       set
       {
           mDragDropEffects = value;
       }
   }

   /// <summary>
   /// Gates resize detection in GetColumnToResize, the resize cursor, live resizing during a drag
   /// and header-edge double-click autosizing.
   /// </summary>
   [DefaultValue(true)]
   [Description("Determines whether the user may resize the column.")]
   public bool AllowColumnResize
   {
       get
       {
           return mAllowColumnResize;
       }
       set
       {
           mAllowColumnResize = value;
       }
   }

   /// <summary>
   /// Checked by CanBeginColumnMoving before a header drag becomes a column move.
   /// </summary>
   [DefaultValue(true)]
   [Description("Determines whether the user may reorder the column.")]
   public bool AllowColumnReorder
   {
       get
       {
           return mAllowColumnReorder;
       }
       set
       {
           mAllowColumnReorder = value;
       }
   }

   /// <summary>
   /// Hides the base property: reads always give false and writes are ignored, so built-in
   /// reordering stays off and AllowColumnReorder controls the grid's own reordering. Through a
   /// DataGridView reference the base property is still reachable.
   /// </summary>
   [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   [Browsable(false)]
   public new bool AllowUserToOrderColumns
   {
       get
       {
           return false;
       }
       set
       {

       }
   }

   /// <summary>
   /// Same hiding as above; AllowColumnResize controls the grid's own resizing.
   /// </summary>
   [Browsable(false)]
   [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   public new bool AllowUserToResizeColumns
   {
       get
       {
           return false;
       }
       set
       {
           
       }
   }

   /// <summary>
   /// When true, DrawGroupHeader sets each header's expand/collapse button visibility from its
   /// child count and EnableGroupCollapsing on every paint.
   /// </summary>
   [DefaultValue(true)]
   [Description("Determines whether each group header's ExpandCollapse button visibility will be updated depending on the state of the group.")]
   public bool AutoUpdateExpandCollapseButtonVisibility
   {
       get
       {
           return mAutoUpdateExpandCollapseButtonVisibility;
       }
       set
       {
           if (mAutoUpdateExpandCollapseButtonVisibility == value)
               return;
           mAutoUpdateExpandCollapseButtonVisibility = value;
           this.Invalidate();
       }
   }
   /// <summary>
   /// Any value other than FullRowSelect throws; FullRowSelect is accepted and does nothing,
   /// because the constructor already set it on the base.
   /// </summary>
   [Browsable(false)]
   [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   public new DataGridViewSelectionMode SelectionMode
   {
       get
       {
           return base.SelectionMode;
       }
       set
       {
           if (value != DataGridViewSelectionMode.FullRowSelect)
               throw new ArgumentException(
                   "This property should not be used. It is set by default to FullRowSelect and can not be changed");
       }
   }
   /// <summary>
   /// The assigned value is ignored and the base is forced back to DisableResizing.
   /// </summary>
   [Browsable(false)]
   [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   public new DataGridViewColumnHeadersHeightSizeMode ColumnHeadersHeightSizeMode
   {
       get
       {
           return base.ColumnHeadersHeightSizeMode;
       }
       set
       {
           if (base.ColumnHeadersHeightSizeMode != DataGridViewColumnHeadersHeightSizeMode.DisableResizing)
               base.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
       }
   }

   /// <summary>
   /// Gates the expand/collapse button click, the header double-click, the Left/Right arrow keys
   /// and the automatic button visibility.
   /// </summary>
   [DefaultValue(false)]
   [Description("Enables or disables collapsing of groups.")]
   public bool EnableGroupCollapsing
   {
       get
       {
           return mEnableGroupCollapsing;
       }
       set
       {
           mEnableGroupCollapsing = value;
       }
   }

   #endregion
   #region Instantiation
   /// <summary>
   /// With AllPaintingInWmPaint and OptimizedDoubleBuffer, base painting and the overlays added in
   /// OnPaint go into one back buffer before being shown. ResizeRedraw repaints the whole control
   /// on resize, which the header filler and the below-row tint need because they stretch to the
   /// client edges.
   /// </summary>
   public GridViewEx()
   {
       SetStyle(ControlStyles.AllPaintingInWmPaint, true);
       SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
       SetStyle(ControlStyles.UserPaint, true);
       SetStyle(ControlStyles.ResizeRedraw, true);
       InitializeDefaultValues();
       mRemainingHeaderPainter = CreateDefaultRemainingHeaderPainter();
       mItemToSelectedMap = new Dictionary<object, bool>();
   } 

   /// <summary>
   /// Writes base properties directly where GridViewEx hides them, and sets the fields behind
   /// DefaultValue(true) properties so they match their attributes.
   /// </summary>
   private void InitializeDefaultValues()
   {
       // Headers and rows both start at 17 pixels, which is the height a group header keeps while
       // GroupHeaderHeight is 0.
       ColumnHeadersHeight = 17;
       RowTemplate.Height = 17;
       base.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
       base.SelectionMode = DataGridViewSelectionMode.FullRowSelect;

       AllowUserToAddRows = false;
       AllowUserToDeleteRows = false;
       AllowUserToResizeRows = false;
       base.AllowUserToResizeColumns = false;
       base.AllowUserToOrderColumns = false;
       AutoGenerateColumns = false;
       BackgroundColor = Color.White;
       BorderStyle = BorderStyle.Fixed3D;
       CellBorderStyle = DataGridViewCellBorderStyle.None;
       RowHeadersVisible = false;
       DefaultCellStyle.SelectionForeColor = Color.Black;
       ColumnHeadersDefaultCellStyle.BackColor = Color.Transparent;
       DefaultCellStyle.Font = new Font("Arial", 8.0F);

       mAutoUpdateExpandCollapseButtonVisibility = true;
       mAllowColumnReorder = true;
       mAllowColumnResize = true;
       mDragDropEffects = DragDropEffects.All;
       mKeepCurrentCellInView = true;
       mContextMenuManager = new GridViewExContextMenuManager();
   }

   /// <summary>
   /// Combines a 3D border painter and a gradient background painter into one painter for the area
   /// past the last column header.
   /// </summary>
   public static ICellPainter<int> CreateDefaultRemainingHeaderPainter()
   {
       CompositeCellPainter<int> painter = new CompositeCellPainter<int>();

       painter.Add(new Border3DCellPainter<int>());
       painter.Add(new GradientBackgroundCellPainter<int>());

       return painter;
   }

   /// <summary>
   /// The cursor is captured when the handle is created, so a Cursor assigned before that counts as
   /// the one to restore.
   /// </summary>
   protected override void OnHandleCreated(EventArgs e)
   {
       originalCursor = Cursor;

       base.OnHandleCreated(e);
   }
   #endregion

   #region Public API
   public void SuspendSelectionChanged()
   {
       this.SuspendSelectionChanged(true); // Keep current selection by default.
   }
   /// <summary>
   /// Returns early when already locked so that a second call cannot overwrite the saved selection.
   /// With keepCurrent false nothing is recorded, and a later restore deselects every row.
   /// </summary>
   public void SuspendSelectionChanged(bool keepCurrent)
   {
       if (mSelectionChangeLocked)
       {
           return;
       }

       if (keepCurrent)
       {
           KeepSelection();
       }

       mSelectionChangeLocked = true;
   }

   public void ResumeSelectionChanged()
   {
       this.ResumeSelectionChanged(true); // Restore current selection by default.
   }
   /// <summary>
   /// Selection is restored while still locked, so the row.Selected changes made by
   /// RestoreSelection raise no events. Then exactly one SelectionChanged is raised, whether or not
   /// anything changed.
   /// </summary>
   public void ResumeSelectionChanged(bool restoreSelection)
   {
       if (!mSelectionChangeLocked)
       {
           return;
       }

       if (restoreSelection)
       {
           RestoreSelection();
       }

       mSelectionChangeLocked = false;

       OnSelectionChanged(EventArgs.Empty);
   }

   /// <summary>
   /// Rows without a DataBoundItem are skipped, so an unbound grid records nothing. The current
   /// cell is recorded only when the current row is one of the selected rows, and an item bound to
   /// two rows is stored once.
   /// </summary>
   public void KeepSelection()
   {
       mItemToSelectedMap.Clear();

       DataGridViewRow row = this.CurrentRow;
       foreach (DataGridViewRow selectedRow in this.SelectedRows)
       {
           if (selectedRow.DataBoundItem != null)
           {
               if (selectedRow == row)
               {
                   mLastCurrentRowDataBoundItem = selectedRow.DataBoundItem;
                   mLastCurrentCellColIndex = this.CurrentCell.ColumnIndex;
               }

               if (!mItemToSelectedMap.ContainsKey(selectedRow.DataBoundItem))
               {
                   mItemToSelectedMap.Add(selectedRow.DataBoundItem, true);
               }
           }
       }
   }

   /// <summary>
   /// Deselects every row, then reselects rows whose item is a key in the map; the dictionary
   /// matches items with their Equals and GetHashCode, while the current row is found by reference
   /// equality.
   /// </summary>
   public void RestoreSelection()
   {
       DataGridViewRow lastCurrentRow = null;
       foreach (DataGridViewRow row in this.Rows)
       {
           row.Selected = false;
           if (row.DataBoundItem != null)
           {
               if (mItemToSelectedMap.ContainsKey(row.DataBoundItem))
               {
                   row.Selected = mItemToSelectedMap[row.DataBoundItem];
               }

               if (row.DataBoundItem == mLastCurrentRowDataBoundItem)
               {
                   lastCurrentRow = row;
               }
           }
       }

       if (lastCurrentRow != null && mKeepCurrentCellInView)
       {
           // Arguments are column, row, then false for setting the anchor cell, validating the
           // current cell and treating the change as a mouse click.
           this.SetCurrentCellAddressCore(mLastCurrentCellColIndex, lastCurrentRow.Index, false, false, false);
       }

       // Clearing here means a second restore without a new KeepSelection deselects all rows.
       mItemToSelectedMap.Clear();
   }
   #endregion Public

   #region Non-public API

   /// <summary>
   /// Dropping the call here keeps the base from raising SelectionChanged while the lock is held.
   /// </summary>
   protected override void OnSelectionChanged(EventArgs e)
   {
       if (mSelectionChangeLocked)
       {
           return;
       }

       base.OnSelectionChanged(e);
   }

   /// <summary>
   /// Background, SelectionBackground, ContentBackground and Focus are removed from PaintParts, so
   /// the fill drawn here acts as the row background. It is drawn after base.OnRowPrePaint, which
   /// only raises the event, and before the cells paint their content on top.
   /// </summary>
   protected override void OnRowPrePaint(DataGridViewRowPrePaintEventArgs e)
   {
       e.PaintParts = DataGridViewPaintParts.Border | DataGridViewPaintParts.ContentForeground |
                      DataGridViewPaintParts.ErrorIcon;

       base.OnRowPrePaint(e);

       // The fill covers only the visible columns, shifted by the scroll position. With columns of
       // 100 and 150 and a horizontal offset of 30, a row at X 0 is filled from X -30 with width
       // 250; the strip past the last column is left to the grid background.
       int width = this.Columns.GetColumnsWidth(DataGridViewElementStates.Visible);
       Rectangle bounds = e.RowBounds;
       bounds.X -= this.HorizontalScrollingOffset;
       bounds.Width = width;

       bool selected = Rows[e.RowIndex].Selected;

       Brush backBrush = null;

       // Disabled uses the disabled brush whether or not the row is selected; enabled picks
       // between four brushes by focus and selection.
       if (this.Enabled)
       {
           if (IsActive)
           {
               if (selected)
                   backBrush = mSelectedRowBackgroundActiveBrush;
               else
                   backBrush = mRowBackgroundActiveBrush;
           }
           else
           {
               if (selected)
                   backBrush = mSelectedRowBackgroundInactiveBrush;
               else
                   backBrush = mRowBackgroundInactiveBrush;
           }
       }
       else
       {
           backBrush = mRowBackgroundDisabledBrush;
       }

       Pen borderPen = null;

       // Only selected rows on an enabled grid get an outline, and its pen follows focus.
       if (this.Enabled)
       {
           if (selected)
           {
               borderPen = IsActive ? mRowSelectedBorderActivePen : mRowSelectedBorderInactivePen;
           }
       }
       // Tag is cleared and then set again on every paint, so OnCellPainting, which runs next for
       // the same row, sees the group membership as of this paint.
       if (e.RowIndex >= 0)
       {
           Rows[e.RowIndex].Tag = null;
           IGroupDataSource groupDataSource = GroupDataSource;
           if (groupDataSource != null)
           {
               if (groupDataSource.IsItemInGroup(e.RowIndex))
               {
                   Rows[e.RowIndex].Tag = mGroupChildTag;
               }
           }
       }

       if (backBrush != null)
           e.Graphics.FillRectangle(backBrush, bounds);

       if (borderPen != null)
       {
           // DrawRectangle with a one-pixel pen covers width + 1 pixels, so subtracting 1 keeps
           // the right and bottom edges inside the row.
           Rectangle rect = new Rectangle(bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
           e.Graphics.DrawRectangle(borderPen, rect);
       }
   }

   /// <summary>
   /// Runs after the cells have painted. With a group data source, each header row is either
   /// hidden, when it is empty and ShowEmptyGroups is false, or drawn over by DrawGroupHeader; that
   /// method returns at once for other rows.
   /// </summary>
   protected override void OnRowPostPaint(DataGridViewRowPostPaintEventArgs e)
   {
       base.OnRowPostPaint(e);

       if (GroupDataSource != null)
       {
           if (!ShowEmptyGroups && GroupDataSource.IsIndexOfGroupHeader(e.RowIndex) && GroupDataSource.GetGroupChildrenCount(e.RowIndex) <= 0)
           {
               // Binding is suspended around the Visible change, because a bound grid can refuse
               // to hide the row at the currency manager's position. A row hidden here is not
               // painted again.
               CurrencyManager manager = (CurrencyManager)BindingContext[this.DataSource];
               manager.SuspendBinding();
               Rows[e.RowIndex].Visible = false;
               manager.ResumeBinding();
           }
           else
           {
               DrawGroupHeader(e.RowIndex, e.RowBounds, e.Graphics, GroupDataSource);
           }
       }
   }

   /// <summary>
   /// With a group data source, cells of rows not tagged as group children, including group header
   /// rows, are marked Handled so the base skips their content. Tagged rows get the indent added to
   /// the left padding of the first visible column, for example padding 2 with GroupIndent 16
   /// becomes 18.
   /// </summary>
   protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
   {
       IGroupDataSource groupDataSource = GroupDataSource;
       
       if (groupDataSource != null)
       {
           if (e.RowIndex >= 0)
           {
               if (Rows[e.RowIndex].Tag == mGroupChildTag)
               {
                   DataGridViewColumn column = Columns.GetFirstColumn(DataGridViewElementStates.Visible);
                   if (column != null)
                   {
                       if (e.ColumnIndex == column.Index)
                       {
                           Padding padding = e.CellStyle.Padding;
                           padding.Left += mGroupIndent;
                           e.CellStyle.Padding = padding;
                       }
                   }
               }
               else
               {
                   e.Handled = true;
               }
           }
       }
       
       // Everything below draws before the base cell painting, which runs after this method
       // returns unless Handled is set, so the tint and border end up beneath the cell text.
       base.OnCellPainting(e);

       // The column header row (-1) and the row header column (-1) get no tint or border.
       if (e.RowIndex < 0 || e.ColumnIndex < 0)
           return;

       bool paintSortColumnHighlight;
       bool paintSelectedCellBorder;

       DataGridViewRow row = Rows[e.RowIndex];
       DataGridViewCell cell = row.Cells[e.ColumnIndex];
       DataGridViewColumn cellColumn = Columns[e.ColumnIndex];
       
       // Selected rows never get the sort tint. The border goes only on the current cell while the
       // grid has focus, and never on a group header row.
       if (row.Selected)
       {
           paintSortColumnHighlight = false;
           paintSelectedCellBorder = IsActive && CurrentCell == cell;

           if (paintSelectedCellBorder)
           {
               if (GroupDataSource != null && GroupDataSource.IsIndexOfGroupHeader(e.RowIndex))
               {
                   paintSelectedCellBorder = false;
               }
           }
       }
       else
       {
           paintSelectedCellBorder = false;
           paintSortColumnHighlight = SortedColumn == cellColumn;
       }

       if (paintSortColumnHighlight && mSortColumnBackgroundBrush != null)
       {
           e.Graphics.FillRectangle(mSortColumnBackgroundBrush, e.CellBounds);
       }

       if (paintSelectedCellBorder && mSelectedCellBorderPen != null)
       {
           Rectangle rect;
           // The border is inset by one pixel on each side: a cell at (0,0,100,17) gets
           // (1,1,97,14), covering x 1..98 and y 1..15 once the pen's extra pixel is added.
           rect = new Rectangle(e.CellBounds.X + 1, e.CellBounds.Y + 1, e.CellBounds.Width - 3,
                                 e.CellBounds.Height - 3);
           e.Graphics.DrawRectangle(mSelectedCellBorderPen, rect);
       }
   }

   /// <summary>
   /// Overlays are painted after base.OnPaint: first the header filler, then the tint below the
   /// sorted column, and last the ghost of a column being moved so it stays on top.
   /// </summary>
   protected override void OnPaint(PaintEventArgs e)
   {
       base.OnPaint(e);

       Rectangle clientAreaWithoutBorder = GetClientAreaWithoutBorder();
       if (ColumnHeadersVisible)
           PaintHeaderToTheEnd(e.Graphics, clientAreaWithoutBorder);

       // The sort-column tint continues below the last row down to the bottom of the client area;
       // hidden column headers take no height.
       PaintHighlightBelowSortedColumn(e.Graphics, clientAreaWithoutBorder, ColumnHeadersVisible ? ColumnHeadersHeight : 0);
       PaintMovingColumn(e.Graphics);
   }

   /// <summary>
   /// The filler starts where the visible columns end. With columns totalling 250, an area starting
   /// at X 2 and no scroll it starts at 252, and a right edge of 402 gives width 150. When the
   /// columns overflow the client area the width is zero or less and nothing is painted; the height
   /// is capped at the client height.
   /// </summary>
   private void PaintHeaderToTheEnd(Graphics g, Rectangle clientAreaWithoutBorder)
   {
       if (this.Columns.Count <= 0)
           return;

       int headerWidth = this.Columns.GetColumnsWidth(DataGridViewElementStates.Visible);
       int X = headerWidth + clientAreaWithoutBorder.X - HorizontalScrollingOffset;
       int height = Math.Min(ColumnHeadersHeight, clientAreaWithoutBorder.Height);
       Rectangle remainingArea = new Rectangle(X, clientAreaWithoutBorder.Y, clientAreaWithoutBorder.Right - X, height);

       if (remainingArea.Width > 0)
           mRemainingHeaderPainter.Paint(g, remainingArea, 0);
   }

   /// <summary>
   /// The sorted column's left edge is found by adding the widths of all visible columns before it:
   /// widths 80 and 120 from an area starting at X 2 give 202, minus the horizontal scroll. The top
   /// is the header bottom plus the height of all visible rows, minus the vertical scroll. When the
   /// rows reach the bottom the height is zero or less, and the width is clipped at the right edge.
   /// </summary>
   private void PaintHighlightBelowSortedColumn(Graphics g, Rectangle clientAreaWithoutBorder, int headerHeight)
   {
       if (mSortColumnBackgroundBrush != null && SortedColumn != null && SortedColumn.Visible)
       {
           int columnX = clientAreaWithoutBorder.X;
           int columnY = clientAreaWithoutBorder.Y + headerHeight;
           DataGridViewColumn currentColumn = SortedColumn;
           for (DataGridViewColumn prevVisible = GetPreviousVisibleColumn(currentColumn);
                prevVisible != null;
                prevVisible = GetPreviousVisibleColumn(prevVisible))
           {
               columnX += prevVisible.Width;
           }

           columnY += Rows.GetRowsHeight(DataGridViewElementStates.Visible);
           columnY -= VerticalScrollingOffset;
           columnX -= HorizontalScrollingOffset;

           int columnWidth = Math.Min(clientAreaWithoutBorder.Right - columnX, currentColumn.Width);
           int columnHeight = clientAreaWithoutBorder.Bottom - columnY;

           if (columnWidth > 0 && columnHeight > 0)
           {
               g.FillRectangle(mSortColumnBackgroundBrush, columnX, columnY, columnWidth, columnHeight);
           }
       }
   }

   /// <summary>
   /// Order matters: the flag is reset before base.OnMouseDown so a handler can set it, and any
   /// leftover non-Idle state is forced back to Idle and repainted so a stale ghost disappears. The
   /// resize check runs before the header check, so a press within five pixels of a header edge
   /// resizes instead of starting a sort or move.
   /// </summary>
   protected override void OnMouseDown(MouseEventArgs e)
   {
       mMouseDownHandled = false;
       base.OnMouseDown(e);
       HitTestInfo hitTestInfo = HitTest(e.X, e.Y);
       if (mMouseInputInfo.MouseInputState != GridViewExMouseInputState.Idle)
       {
           mMouseInputInfo.MouseInputState = GridViewExMouseInputState.Idle;
           this.Invalidate();
       }

       if (!mMouseDownHandled)
       {
           // ColumnX is the column's left edge in client coordinates, so this is the horizontal
           // offset inside the header cell.
           int cursorXinCell = e.X - hitTestInfo.ColumnX;
           DataGridViewColumn toResize = GetColumnToResize(hitTestInfo.RowIndex, hitTestInfo.ColumnIndex, cursorXinCell);
           if (toResize != null)
           {
               BeginColumnResizing(toResize);
               mMouseDownHandled = true;
           }
       }

       if (!mMouseDownHandled)
       {
           // Only a left press on a real column header records a pending press; the upper bound
           // guards against an index outside the column collection.
           if (hitTestInfo.ColumnIndex >= 0
               && hitTestInfo.ColumnIndex < this.Columns.Count
               && hitTestInfo.RowIndex == -1
               && e.Button == MouseButtons.Left)
           {
               // Clicking on a column header.
               mMouseInputInfo.MouseInputState = GridViewExMouseInputState.MouseDownInHeaderCell;
               mMouseInputInfo.MouseDownInHeaderCellInfo.MouseDownPosition = new Point(e.X, e.Y);
               mMouseInputInfo.MouseDownInHeaderCellInfo.CurrentColumn = Columns[hitTestInfo.ColumnIndex];

               mMouseDownHandled = true;
           }
       }
   }

   /// <summary>
   /// MouseUp finishes whatever the state machine is doing. A header press sorts only when released
   /// over the same column header, and the state goes back to Idle either way, so pressing on one
   /// header and releasing on another does nothing.
   /// </summary>
   protected override void OnMouseUp(MouseEventArgs e)
   {
       base.OnMouseUp(e);

       HitTestInfo hitTestInfo = HitTest(e.X, e.Y);

       switch (mMouseInputInfo.MouseInputState)
       {
           case GridViewExMouseInputState.Idle:
               if (e.Button == MouseButtons.Right)
               {
                   this.ProcessRightMouseButtonUp(hitTestInfo, new Point(e.X, e.Y));
               }
               break;

           case GridViewExMouseInputState.MouseDownInHeaderCell:

               if (mMouseInputInfo.MouseDownInHeaderCellInfo.CurrentColumn.Index == hitTestInfo.ColumnIndex
                   && hitTestInfo.RowIndex == -1)
               {
                   // Clicking on a column header.
                   this.ProcessSort(mMouseInputInfo.MouseDownInHeaderCellInfo.CurrentColumn);
               }

               mMouseInputInfo.MouseInputState = GridViewExMouseInputState.Idle;

               break;

           case GridViewExMouseInputState.MovingColumn:
               // true commits the new column order; cancelling paths call EndColumnMoving(false)
               // instead.
               this.EndColumnMoving(true);
               break;

           case GridViewExMouseInputState.ResizingColumn:
               this.EndColumnResizing();
               break;
       }
   }

   /// <summary>
   /// Requests a context menu only for clicks inside the bordered client area. The bound item is
   /// null for the header row and empty space.
   /// </summary>
   private void ProcessRightMouseButtonUp(HitTestInfo hitTestInfo, Point location)
   {
       if (mContextMenuManager == null)
       {
           return;
       }

       Rectangle clientAreaWithoutBorder = GetClientAreaWithoutBorder();
       if (clientAreaWithoutBorder.Contains(location))
       {
           object dataBoundItem = null;
           if (hitTestInfo.RowIndex >= 0)
           {
               dataBoundItem = Rows[hitTestInfo.RowIndex].DataBoundItem;
           }

           Rectangle columnHeaderBounds = Rectangle.Empty;
           if (this.ColumnHeadersVisible)
           {
               // The header strip spans the client width at header height; when row headers are
               // shown it is narrowed by their width.
               columnHeaderBounds = new Rectangle(clientAreaWithoutBorder.X, clientAreaWithoutBorder.Y, 
                   clientAreaWithoutBorder.Width, this.ColumnHeadersHeight);
           }
           if (this.RowHeadersVisible)
           {
               columnHeaderBounds.X += this.RowHeadersWidth;
               columnHeaderBounds.Width -= this.RowHeadersWidth;
           }

           GridViewExContextMenuDisplayEventArgs eventArgs = new GridViewExContextMenuDisplayEventArgs(
               this, 
               hitTestInfo.ColumnIndex, 
               hitTestInfo.RowIndex, 
               dataBoundItem, 
               location,
               columnHeaderBounds);
           
           mContextMenuManager.OnContextMenuRequest(eventArgs);
       }
   }

   /// <summary>
   /// Mouse moves drive the state machine. When a pending header press passes the threshold, the
   /// move begins and is performed at once so the ghost appears under the cursor. While moving or
   /// resizing, the drag-and-drop check after base.OnMouseMove is skipped.
   /// </summary>
   protected override void OnMouseMove(MouseEventArgs e)
   {
       mIsMouseOver = true;

       bool suppressBaseOnMouseMove = false;

       HitTestInfo hitTestInfo = this.HitTest(e.X, e.Y);
       switch (mMouseInputInfo.MouseInputState)
       {
           case GridViewExMouseInputState.Idle:
               if (mAllowColumnResize)
                   UpdateCursorForResizing(hitTestInfo, e);
               break;

           case GridViewExMouseInputState.MouseDownInHeaderCell:
               if (CanBeginColumnMoving(e))
               {
                   this.BeginColumnMoving(e);
                   this.PerformColumnMoving(e);
                   suppressBaseOnMouseMove = true;
               }
               break;

           case GridViewExMouseInputState.MovingColumn:
               this.PerformColumnMoving(e);
               suppressBaseOnMouseMove = true;
               break;

           case GridViewExMouseInputState.ResizingColumn:
               if (mAllowColumnResize)
               {
                   this.PerformColumnResizing();
                   suppressBaseOnMouseMove = true;
               }
               break;
       }

       base.OnMouseMove(e);

       // Drag-and-drop is tried on every left-button move while AllowDrop is set; BeginDragAndDrop
       // rejects positions that are not data cells, so a header press never starts a drag.
       if (!suppressBaseOnMouseMove)
       {
           if (this.AllowDrop)
           {
               if (e.Button == MouseButtons.Left)
                   BeginDragAndDrop(e);
           }
       }
   }

   protected override void OnMouseEnter(EventArgs e)
   {
       mIsMouseOver = true;

       base.OnMouseEnter(e);
   }

   protected override void OnMouseLeave(EventArgs e)
   {
       mIsMouseOver = false;

       base.OnMouseLeave(e);
   }


   /// <summary>
   /// A click that ends a column move or resize is marked handled. Any click on a group header row
   /// is consumed by ProcessGroupHeaderMouseClick, so the base click processing is skipped.
   /// </summary>
   protected override void OnMouseClick(MouseEventArgs e)
   {
       mMouseClickHandled = false;
       if (mMouseInputInfo.MouseInputState == GridViewExMouseInputState.MovingColumn ||
           mMouseInputInfo.MouseInputState == GridViewExMouseInputState.ResizingColumn)
           mMouseClickHandled = true;

       if (!ProcessGroupHeaderMouseClick(e))
       {
           base.OnMouseClick(e);
       }

       // If the click was marked handled, including by code setting MouseClickHandled during
       // base.OnMouseClick, a still-pending header press is dropped back to Idle.
       if (mMouseClickHandled && mMouseInputInfo.MouseInputState == GridViewExMouseInputState.MouseDownInHeaderCell)
       {
           mMouseInputInfo.MouseInputState = GridViewExMouseInputState.Idle;
       }
   }

   /// <summary>
   /// A double-click on a header edge autosizes the column and stops there; otherwise it may
   /// collapse or expand a group.
   /// </summary>
   protected override void OnMouseDoubleClick(MouseEventArgs e)
   {
       base.OnMouseDoubleClick(e);
       if (CheckColumnHeaderDividerClick(e))
           return;

       ProcessGroupHeaderMouseDoubleClick(e);
   }

   /// <summary>
   /// Near a header edge, the column is set to its preferred AllCells width with a fixed height,
   /// capped at MaxWidth for GridViewExColumnBase columns: preferred 320 with MaxWidth 200 gives
   /// 200. Near the left edge GetColumnToResize picks the previous visible column, so that column
   /// is autosized instead.
   /// </summary>
   private bool CheckColumnHeaderDividerClick(MouseEventArgs e)
   {
       HitTestInfo hitTestInfo = HitTest(e.X, e.Y);
       bool handled = false;
       if (hitTestInfo.Type == DataGridViewHitTestType.ColumnHeader)
       {
           DataGridViewColumn resizingColumn = GetColumnToResize(-1, hitTestInfo.ColumnIndex, e.X - hitTestInfo.ColumnX);
           if (resizingColumn != null)
           {
               int preferredWidth = resizingColumn.GetPreferredWidth(DataGridViewAutoSizeColumnMode.AllCells, true);
               GridViewExColumnBase gridviewExColumn = resizingColumn as GridViewExColumnBase;
               if (gridviewExColumn != null)
               {
                   if (gridviewExColumn.MaxWidth != null)
                   {
                       if (preferredWidth > gridviewExColumn.MaxWidth.Value)
                       {
                           preferredWidth = gridviewExColumn.MaxWidth.Value;
                       }
                   }
               }
               resizingColumn.Width = preferredWidth;
               handled = true;
           }
       }
       return handled;
   }
   /// <summary>
   /// A right-click on a row that is not selected moves the current cell there before the context
   /// menu is requested on mouse up; a right-click on an already selected row leaves the selection
   /// as it is.
   /// </summary>
   protected override void OnCellMouseDown(DataGridViewCellMouseEventArgs e)
   {
       base.OnCellMouseDown(e);
       if (e.ColumnIndex >= 0 &&
           e.RowIndex >= 0 &&
           e.Button == MouseButtons.Right &&
           !Rows[e.RowIndex].Selected)
       {
           CurrentCell = Rows[e.RowIndex].Cells[e.ColumnIndex];
       }
   }

   /// <summary>
   /// The cursor is restored only when no mouse operation is running, so the resize cursor stays
   /// while a column edge is dragged across cells.
   /// </summary>
   protected override void OnCellMouseLeave(DataGridViewCellEventArgs e)
   {
       base.OnCellMouseLeave(e);

       if (mMouseInputInfo.MouseInputState == GridViewExMouseInputState.Idle
           && this.Cursor != this.originalCursor)
       {
           this.Cursor = this.originalCursor;
       }
   }

   /// <summary>
   /// Uses the current mouse position: it must be over a data cell that is not a group header and
   /// that belongs to a selected row. Several selected rows need MultipleDrag. DoDragDrop runs its
   /// own loop and returns only when the drag ends.
   /// </summary>
   private void BeginDragAndDrop(MouseEventArgs e)
   {
       HitTestInfo hitTestInfo = this.HitTest(e.X, e.Y);
       if (hitTestInfo.Type != DataGridViewHitTestType.Cell)
           return;

       if (IsCellGroupHeaderCell(hitTestInfo.RowIndex))
           return;

       if (SelectedRows.Count > 1 && !mMultipleDrag)
           return;

       DataGridViewRow clickedRow = Rows[hitTestInfo.RowIndex];
       if (this.SelectedRows.Contains(clickedRow))
           this.DoDragDrop(GetSelectedItems(), mDragDropEffects);
   }

   

   /// <summary>
   /// GridViewExColumnBase columns use their Sortable flag; other columns must have SortMode
   /// Programmatic. ListBindingHelper resolves DataSource together with DataMember to the list
   /// actually shown.
   /// </summary>
   private void ProcessSort(DataGridViewColumn clickedColumn)
   {
       GridViewExColumnBase gridviewExColumn = clickedColumn as GridViewExColumnBase;
       bool columnSortable;
       if (gridviewExColumn != null)
       {
           columnSortable = gridviewExColumn.Sortable;
       }
       else
       {
           columnSortable = clickedColumn.SortMode == DataGridViewColumnSortMode.Programmatic;
       }
       IBindingList bindingList = ListBindingHelper.GetList(this.DataSource, this.DataMember) as IBindingList;
       // Only an unbound grid, or one bound to a list that supports sorting (a DataTable through
       // its view), can sort; then the decision is left to the column flag.
       bool dataSourceSortable = bindingList != null ? bindingList.SupportsSorting : this.DataSource == null;
       // The direction toggles: an Ascending glyph gives Descending, and None or Descending gives
       // Ascending. Three clicks on a fresh column therefore give ascending, descending,
       // ascending. Selection is suspended so rows stay selected by bound item and a single
       // SelectionChanged follows the sort.
       bool isSortable = columnSortable & dataSourceSortable;
       if (!isSortable)
           return;

       SuspendSelectionChanged();
       if (clickedColumn.HeaderCell.SortGlyphDirection == SortOrder.Ascending)
       {
           this.Sort(clickedColumn, ListSortDirection.Descending);
           clickedColumn.HeaderCell.SortGlyphDirection = SortOrder.Descending;
       }
       else
       {
           this.Sort(clickedColumn, ListSortDirection.Ascending);
           clickedColumn.HeaderCell.SortGlyphDirection = SortOrder.Ascending;
       }

       // Only the clicked column keeps a sort glyph.
       foreach (DataGridViewColumn col in this.Columns)
       {
           if (col != clickedColumn)
           {
               col.HeaderCell.SortGlyphDirection = SortOrder.None;
           }
       }
       ResumeSelectionChanged();
   }

   /// <summary>
   /// The starting mouse X comes from Cursor.Position in client coordinates, saved with the column
   /// width and scroll offset so PerformColumnResizing can work from differences.
   /// </summary>
   private void BeginColumnResizing(DataGridViewColumn toResizeColumn)
   {
       GridViewExColumnResizingInfo info = mMouseInputInfo.ColumnResizingInfo;

       mMouseInputInfo.MouseInputState = GridViewExMouseInputState.ResizingColumn;
       info.ResizingColumn = toResizeColumn;
       info.OriginalMouseX = this.PointToClient(Cursor.Position).X;
       info.OriginalColumnWidth = toResizeColumn.Width;
       info.OriginalHorizontalScrollingOffset = HorizontalScrollingOffset;
   }

   /// <summary>
   /// new width = old width + mouse travel + change in scroll offset. Width 100 pressed at X 300
   /// and moved to 340 gives 140; moving to 200 gives 0, which is raised to MinimumWidth. If the
   /// grid scrolled 20 further right during the drag, 20 more is added so the edge stays under the
   /// mouse.
   /// </summary>
   private void PerformColumnResizing()
   {
       GridViewExColumnResizingInfo info = mMouseInputInfo.ColumnResizingInfo;

       int newWidth = info.OriginalColumnWidth + (this.PointToClient(Cursor.Position).X - info.OriginalMouseX +
                                                  HorizontalScrollingOffset - info.OriginalHorizontalScrollingOffset);
       if (newWidth < info.ResizingColumn.MinimumWidth)
       {
           newWidth = info.ResizingColumn.MinimumWidth;
       }

       info.ResizingColumn.Width = newWidth;
   }

   /// <summary>
   /// Widths are applied live while dragging, so ending only restores the cursor and the state.
   /// </summary>
   private void EndColumnResizing()
   {
       this.Cursor = originalCursor;
       mMouseInputInfo.MouseInputState = GridViewExMouseInputState.Idle;
   }

   /// <summary>
   /// Away from an edge, the cursor is reset only if it is the resize cursor, so a cursor set by
   /// other code is left alone.
   /// </summary>
   private void UpdateCursorForResizing(HitTestInfo hitTestInfo, MouseEventArgs e)
   {
       DataGridViewColumn columnToResize = this.GetColumnToResize(hitTestInfo.RowIndex, hitTestInfo.ColumnIndex, e.X - hitTestInfo.ColumnX);
       if (columnToResize != null)
       {
           this.Cursor = Cursors.SizeWE;
       }
       else
       {
           if (this.Cursor == Cursors.SizeWE)
           {
               this.Cursor = originalCursor;
           }
       }
   }

   /// <summary>
   /// Within five pixels of a header's right edge the column itself is chosen; within its first
   /// five pixels the previous visible column is chosen, because that edge belongs to it. For a
   /// 100-pixel header, X 96 selects this column (95 &lt;= 96), X 3 selects the previous one, and X
   /// 50 selects none. The left edge of the first column selects none.
   /// </summary>
   private DataGridViewColumn GetColumnToResize(int cellRowIndex, int cellColumnIndex, int cursorXinCell)
   {
       DataGridViewColumn resultingColumn = null;

       // Only the header row (index -1) starts a resize, and only while AllowColumnResize is set;
       // data cells never do.
       if (mAllowColumnResize && cellRowIndex == -1 && cellColumnIndex >= 0)
       {
           DataGridViewColumn cellColumn = this.Columns[cellColumnIndex];
           DataGridViewHeaderCell cellHeader = cellColumn.HeaderCell;

           if (cellHeader.Size.Width - RESIZING_CURSOR_OFFSET <= cursorXinCell)
           {
               resultingColumn = cellColumn;
           }
           else if (cursorXinCell < RESIZING_CURSOR_OFFSET)
           {
               resultingColumn = this.GetPreviousVisibleColumn(cellColumn);
           }
       }

       // The veto is applied after the choice, so it is the chosen column's ResizableEx that
       // counts, which can be the previous column.
       GridViewExColumnBase gridviewExColumn = resultingColumn as GridViewExColumnBase;
       if (gridviewExColumn != null && !gridviewExColumn.ResizableEx)
       {
           resultingColumn = null; // do not permit the column width adjustment is is Resinzable Ex is false
       }
       return resultingColumn;
   }

   /// <summary>
   /// GetCellDisplayRectangle returns only the displayed part of a header that is partly scrolled
   /// out. The full size is restored; for the first displayed column the hidden part lies on the
   /// left, so X moves left by it: a 120-wide header showing 70 moves 50 left.
   /// </summary>
   private Rectangle GetColumnHeaderRectangle(DataGridViewColumn column)
   {
       Size columnHeaderSize = column.HeaderCell.Size;
       Rectangle rectangle = GetCellDisplayRectangle(column.Index, -1, false);
       if (rectangle.Size != columnHeaderSize)
       {
           if (column == Columns.GetFirstColumn(DataGridViewElementStates.Displayed))
           {
               rectangle.X = rectangle.X - (columnHeaderSize.Width - rectangle.Width);
           }
           rectangle.Size = columnHeaderSize;
       }
       return rectangle;
   }

   /// <summary>
   /// The mouse X is stored minus the scroll offset. The ghost starts at the header rectangle
   /// shifted by the distance already moved since the press, so it sits under the cursor when the
   /// threshold is crossed. No insert marker exists yet.
   /// </summary>
   private void BeginColumnMoving(MouseEventArgs e)
   {
       mMouseInputInfo.MouseInputState = GridViewExMouseInputState.MovingColumn;
       Point mousePosition = new Point(e.X - HorizontalScrollingOffset, e.Y);
       mMouseInputInfo.ColumnMovingInfo.OriginalMousePosition = mousePosition;
       mMouseInputInfo.ColumnMovingInfo.MovingColumn = mMouseInputInfo.MouseDownInHeaderCellInfo.CurrentColumn;
       Rectangle columnHeaderRectangle = GetColumnHeaderRectangle(mMouseInputInfo.ColumnMovingInfo.MovingColumn);
       columnHeaderRectangle.X = columnHeaderRectangle.X + (e.X - mMouseInputInfo.MouseDownInHeaderCellInfo.MouseDownPosition.X);
       mMouseInputInfo.ColumnMovingInfo.OriginalMovingColumnRectangle = columnHeaderRectangle;
       mMouseInputInfo.ColumnMovingInfo.CurrentMovingColumnRectangle = columnHeaderRectangle;
       mMouseInputInfo.ColumnMovingInfo.CurrentMarkerRectangle = Rectangle.Empty;
   }

   /// <summary>
   /// The ghost X is the start X plus mouse travel, adjusted for any change in scroll offset since
   /// the move began. The union of the old and new ghost and marker rectangles is invalidated, so
   /// both the old and the new positions repaint. The marker is two pixels wide.
   /// </summary>
   private void PerformColumnMoving(MouseEventArgs e)
   {
       GridViewExColumnMovingInfo info = mMouseInputInfo.ColumnMovingInfo;
       int offset = HorizontalScrollingOffset;
       int newX = info.OriginalMovingColumnRectangle.X + (e.X - info.OriginalMousePosition.X) - offset;
       Rectangle newRectangle = new Rectangle(newX, info.OriginalMovingColumnRectangle.Y, info.OriginalMovingColumnRectangle.Width, info.OriginalMovingColumnRectangle.Height);
       Rectangle invalidRectangle = Rectangle.Union(newRectangle, info.CurrentMovingColumnRectangle);
       info.CurrentMovingColumnRectangle = newRectangle;

       if (info.CurrentMarkerRectangle.Width > 0 && info.CurrentMarkerRectangle.Height > 0)
           invalidRectangle = Rectangle.Union(invalidRectangle, info.CurrentMarkerRectangle);

       int mouseX = e.X + offset;
       ColumnInsertPosition insertPosition = DetermineColumnToInsert(mouseX);
       Rectangle insertPositionMarker = new Rectangle(insertPosition.Left, newRectangle.Y, 2, newRectangle.Height);
       info.CurrentMarkerRectangle = insertPositionMarker;
       info.InsertPosition = insertPosition;
       invalidRectangle = Rectangle.Union(invalidRectangle, insertPositionMarker);
       Invalidate(invalidRectangle);
   }
   /// <summary>
   /// Walks visible columns from the first non-frozen one, adding up their widths. In a column's
   /// left half it inserts before that column, in its right half after it, and it stops at the
   /// column under the mouse; past the last column the last "after" result stands. With widths 100
   /// and 80 starting at 0, X 130 gives the second column's DisplayIndex at Left 100, and X 150
   /// gives that index + 1 at Left 180.
   /// </summary>
   private ColumnInsertPosition DetermineColumnToInsert(int mouseX)
   {
       ColumnInsertPosition result = default (ColumnInsertPosition);
       int offset = HorizontalScrollingOffset;
       DataGridViewColumn currentColumn = this.Columns.GetFirstColumn(DataGridViewElementStates.Visible, DataGridViewElementStates.Frozen);
       Rectangle columnHeaderRectangle = GetCellDisplayRectangle(currentColumn.Index, -1, false);
       int columnStartX = columnHeaderRectangle.X;

       while (currentColumn != null)
       {
           if (mouseX <= columnStartX + currentColumn.Width / 2)
           {
               result.Left = columnStartX;
               result.Index = currentColumn.DisplayIndex;
           }
           else
           {
               result.Index = currentColumn.DisplayIndex + 1;
               result.Left = columnStartX + currentColumn.Width;
           }

           if (mouseX < columnStartX + currentColumn.Width)
               break;

           columnStartX += currentColumn.Width;

           currentColumn = this.Columns.GetNextColumn(currentColumn, DataGridViewElementStates.Visible,
                                                      DataGridViewElementStates.None);
       }

       // The marker X is shifted by the scroll offset and kept from falling left of the first
       // non-frozen column.
       result.Left = Math.Max(columnHeaderRectangle.X, result.Left - offset);

       return result;
   }

   /// <summary>
   /// DisplayIndex is changed one step at a time, so each assignment shifts one neighbour. Moving
   /// left from 4 to an insert index of 1 assigns 3, 2, then 1. Dropping right next to itself
   /// (insert index = position + 1) changes nothing.
   /// </summary>
   private void EndColumnMoving(bool commit)
   {
       if (commit)
       {
           int insertIndex = mMouseInputInfo.ColumnMovingInfo.InsertPosition.Index;
           int movingPosition = mMouseInputInfo.ColumnMovingInfo.MovingColumn.DisplayIndex;
       
           if (insertIndex != movingPosition)
           {
               if (insertIndex < movingPosition)
               {
                   for (int displayIndex = movingPosition - 1; displayIndex >= insertIndex; displayIndex--)
                   {
                       mMouseInputInfo.ColumnMovingInfo.MovingColumn.DisplayIndex = displayIndex;
                   }
               }
               else
               {
                   // When moving right, the loop stops before insertIndex because that index
                   // counts the moving column's own slot. Going from 2 to an insert index of 5
                   // assigns 3, then 4, which places the column just before the column that was at
                   // 5.
                   for (int displayIndex = movingPosition + 1; displayIndex < insertIndex; displayIndex++)
                   {
                       mMouseInputInfo.ColumnMovingInfo.MovingColumn.DisplayIndex = displayIndex;
                   }
               }
           }
       }

       // A full-width strip at the ghost's height is repainted whether or not the move was
       // committed, which erases the ghost and the marker.
       Rectangle invalidationRectangle = mMouseInputInfo.ColumnMovingInfo.CurrentMovingColumnRectangle;
       invalidationRectangle.X = 0;
       invalidationRectangle.Width = Size.Width;
       Invalidate(invalidationRectangle);

        mMouseInputInfo.MouseInputState = GridViewExMouseInputState.Idle;
   }

   /// <summary>
   /// The ghost is black at alpha 128 so the header underneath shows through. The two-pixel marker
   /// is drawn as lines at X and X + 1, ending at Bottom - 1 so it stays inside the rectangle.
   /// </summary>
   private void PaintMovingColumn(Graphics g)
   {
       if (mMouseInputInfo.MouseInputState != GridViewExMouseInputState.MovingColumn) return;
       using (SolidBrush ghostBrush = new SolidBrush(Color.FromArgb(128, Color.Black)))
           g.FillRectangle(ghostBrush, mMouseInputInfo.ColumnMovingInfo.CurrentMovingColumnRectangle);
       if (mMouseInputInfo.ColumnMovingInfo.CurrentMarkerRectangle.Width > 0)
       {
           g.DrawLine(Pens.Blue,
               mMouseInputInfo.ColumnMovingInfo.CurrentMarkerRectangle.X,
               mMouseInputInfo.ColumnMovingInfo.CurrentMarkerRectangle.Y,
               mMouseInputInfo.ColumnMovingInfo.CurrentMarkerRectangle.X,
               mMouseInputInfo.ColumnMovingInfo.CurrentMarkerRectangle.Bottom - 1);

           g.DrawLine(Pens.Blue,
               mMouseInputInfo.ColumnMovingInfo.CurrentMarkerRectangle.X + 1,
               mMouseInputInfo.ColumnMovingInfo.CurrentMarkerRectangle.Y,
               mMouseInputInfo.ColumnMovingInfo.CurrentMarkerRectangle.X + 1,
               mMouseInputInfo.ColumnMovingInfo.CurrentMarkerRectangle.Bottom - 1);
       }
   }

   /// <summary>
   /// A move needs reordering enabled, a column that is not frozen and more than one visible
   /// column. Only horizontal travel counts, and it must exceed 3 pixels, so the mouse has to move
   /// 4.
   /// </summary>
   private bool CanBeginColumnMoving(MouseEventArgs e)
   {
       if (!mAllowColumnReorder)
           return false;

       if (mMouseInputInfo.MouseDownInHeaderCellInfo.CurrentColumn.Frozen)
           return false;

       if (Columns.GetColumnCount(DataGridViewElementStates.Visible) == 1)
           return false;

       int difX = mMouseInputInfo.MouseDownInHeaderCellInfo.MouseDownPosition.X - e.X;
       return (Math.Abs(difX) > MINIMUM_DISTANCE_TO_START_COLUMN_MOVING);
   }

   /// <summary>
   /// The graphics are shifted left by the scroll offset while the header paints, so header element
   /// bounds are kept in unscrolled coordinates and the shift is undone at the end. The width is
   /// the larger of the total column width and the control width, so the header spans the view even
   /// when the columns are narrow.
   /// </summary>
   private void DrawGroupHeader(int rowIndex, Rectangle bounds, Graphics graphics, IGroupDataSource groupDataSource)
   {
       if (!groupDataSource.IsIndexOfGroupHeader(rowIndex))
           return;

       GroupHeaderElement header = groupDataSource.GetGroupHeaderElement(rowIndex);
       int offset = HorizontalScrollingOffset;

       graphics.TranslateTransform(-offset, 0);

       int columnsWidth = this.Columns.GetColumnsWidth(DataGridViewElementStates.Visible);
       bounds.Width = Math.Max(columnsWidth, this.Width);

       // A change the header asks to show later, such as its check box set from code, repaints its
       // row; the settings made here are painted now, so they do not ask for another paint.
       header.Invalidated -= OnGroupHeaderInvalidated;
       // The button is shown only for groups with children while collapsing is enabled, and the
       // expanded state is read only for a visible button.
       if (mAutoUpdateExpandCollapseButtonVisibility)
           header.ExpandCollapseButtonVisible = groupDataSource.GetGroupChildrenCount(rowIndex) > 0 && mEnableGroupCollapsing;

       header.CheckBox.Visible = mShowGroupCheckBoxes;

       if (header.ExpandCollapseButtonVisible)
           header.ExpandCollapseButtonExpanded = groupDataSource.IsGroupExpanded(rowIndex);
       header.Invalidated += OnGroupHeaderInvalidated;
       header.Bounds = bounds;
       // The shared string format is disposed right after the paint.
       PaintContext paintContext = new PaintContext(graphics);
       header.Paint(paintContext);
       paintContext.SharedStringFormat.Dispose();

       graphics.TranslateTransform(offset, 0);
   }

   /// <summary>
   /// Finds the sending header by reference across all rows, at a cost proportional to the row
   /// count, and repaints every row that uses it.
   /// </summary>
   private void OnGroupHeaderInvalidated(object sender, EventArgs e)
   {
       IGroupDataSource groupDataSource = GroupDataSource;
       for (int i = 0; groupDataSource != null && i < RowCount; i++)
       {
           if (groupDataSource.IsIndexOfGroupHeader(i) && groupDataSource.GetGroupHeaderElement(i) == sender)
               InvalidateRow(i);
       }
   }

   /// <summary>
   /// When GroupHeaderHeight is non-zero, group header rows get that height; other rows keep what
   /// the base gave them.
   /// </summary>
   protected override void OnRowHeightInfoNeeded(DataGridViewRowHeightInfoNeededEventArgs e)
   {
       base.OnRowHeightInfoNeeded(e);

       IGroupDataSource groupDataSource = GroupDataSource;
       if (groupDataSource == null)
           return;

       if(mGroupHeaderHeight == 0)
           return;

       if (e.RowIndex >= 0 && groupDataSource.IsIndexOfGroupHeader(e.RowIndex))
       {
           e.Height = mGroupHeaderHeight;
       }
   }

   /// <summary>
   /// Runs after the base and its BeginEdit handlers; if they already cancelled, nothing is done,
   /// otherwise edits on group header rows are cancelled.
   /// </summary>
   protected override void OnCellBeginEdit(DataGridViewCellCancelEventArgs e)
   {
       base.OnCellBeginEdit(e);

       if (e.Cancel)
           return;

       IGroupDataSource dataSource = GroupDataSource;
       if (dataSource != null)
       {
           if (dataSource.IsIndexOfGroupHeader(e.RowIndex))
           {
               e.Cancel = true;
           }
       }
   }

   private void CollapseExpandGroup(int rowIndex)
   {
       IGroupDataSource groupDataSource = GroupDataSource;

       if (groupDataSource != null &&
           mEnableGroupCollapsing)
       {
           groupDataSource.CollapseOrExpandGroup(rowIndex);
       }
   }

   /// <summary>
   /// Returns true for any click on a group header row, even outside the button and check box,
   /// which makes OnMouseClick skip the base click. Header bounds are stored unscrolled, so they
   /// are shifted left by the scroll offset before the test. The button takes priority over the
   /// check box, and a button hit while collapsing is disabled does nothing but still counts as
   /// handled.
   /// </summary>
   private bool ProcessGroupHeaderMouseClick(MouseEventArgs e)
   {
       HitTestInfo hitTestInfo = this.HitTest(e.X, e.Y);
       if (hitTestInfo.RowIndex < 0)
           return false;

       IGroupDataSource groupDataSource = GroupDataSource;

       if (groupDataSource == null)
           return false;

       if (!groupDataSource.IsIndexOfGroupHeader(hitTestInfo.RowIndex))
           return false;

       Point clickPoint = new Point(e.X, e.Y);
       GroupHeaderElement header = groupDataSource.GetGroupHeaderElement(hitTestInfo.RowIndex);
           
       Rectangle expandCollapseButtonBounds = header.ExpandCollapseButtonBounds;
       expandCollapseButtonBounds.Offset(-HorizontalScrollingOffset, 0);
       if (expandCollapseButtonBounds.Contains(clickPoint))
       {
           if (mEnableGroupCollapsing)
           {
               groupDataSource.CollapseOrExpandGroup(hitTestInfo.RowIndex);
           }
       }
       else
       {
           Rectangle checkBoxBounds = header.CheckBox.Bounds;
           checkBoxBounds.Offset(-HorizontalScrollingOffset, 0);
           if (checkBoxBounds.Contains(clickPoint))
           {
               this.ToggleGroupHeaderCheckState(header, hitTestInfo.RowIndex);
           }
       }
       
       return true;
   }

   /// <summary>
   /// The row is repainted before GroupHeaderCheckedChanged is raised with the row index, so
   /// handlers see the new state already painted.
   /// </summary>
   private void ToggleGroupHeaderCheckState(GroupHeaderElement header, int rowIndex)
   {
       header.CheckBox.ToggleCheckState();
       this.InvalidateRow(rowIndex);
       
       if (mGroupHeaderCheckedChanged != null)
       {
           GroupHeaderCheckedChangedEventArgs eventArgs = new GroupHeaderCheckedChangedEventArgs(rowIndex);
           mGroupHeaderCheckedChanged(this, eventArgs);
       }
   }

   /// <summary>
   /// Needs collapsing enabled, a group source and a hit on a real row and column. The click point
   /// is shifted into the header's unscrolled coordinates, and only a hit test of Content toggles
   /// the group.
   /// </summary>
   private void ProcessGroupHeaderMouseDoubleClick(MouseEventArgs e)
   {
       if (!mEnableGroupCollapsing)
           return;

       IGroupDataSource groupDataSource = GroupDataSource;
       if (groupDataSource == null)
           return;

       HitTestInfo hitTestInfo = this.HitTest(e.X, e.Y);
       if (hitTestInfo.ColumnIndex == -1 || hitTestInfo.RowIndex == -1)
           return;

       if (GroupDataSource.IsIndexOfGroupHeader(hitTestInfo.RowIndex))
       {
           GroupHeaderElement header = groupDataSource.GetGroupHeaderElement(hitTestInfo.RowIndex);

           Point clickPoint = new Point(e.X + HorizontalScrollingOffset, e.Y);
           if (header.HitTest(clickPoint) == GroupHeaderHitTestInfo.Content)
           {
               CollapseExpandGroup(hitTestInfo.RowIndex);
           }
       }
   }

   /// <summary>
   /// A full repaint follows so rows switch to the active brushes and pens.
   /// </summary>
   protected override void OnEnter(EventArgs e)
   {
       mIsActive = true;

       base.OnEnter(e);
       Invalidate();
   }

   /// <summary>
   /// Any running column move or resize is cancelled before focus is marked lost.
   /// </summary>
   protected override void OnLeave(EventArgs e)
   {
       EndRunningMouseOperations();

       mIsActive = false;

       base.OnLeave(e);
       Invalidate();
   }

   /// <summary>
   /// Losing capture while focus is outside the control cancels a running move or resize.
   /// </summary>
   protected override void OnMouseCaptureChanged(EventArgs e)
   {
       base.OnMouseCaptureChanged(e);
       if (!Capture && !ContainsFocus)
       {
           EndRunningMouseOperations();
       }
   }

   /// <summary>
   /// Escape is consumed only when it actually cancelled a move or resize. F2 on a group header row
   /// is dropped so no edit starts. Left and Right are consumed only when they changed a group's
   /// state; otherwise the base moves the current cell.
   /// </summary>
   protected override void OnKeyDown(KeyEventArgs e)
   {
       if (e.KeyCode == Keys.Escape &&
           EndRunningMouseOperations())
       {
           return;
       }
       if (e.KeyCode == Keys.F2 && IsCurrentCellGroupHeader())
       {
           return;
       }

       if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
       {
           if (TryExpandCollapseGroup(e.KeyCode))
           {
               return;
           }
       }

       base.OnKeyDown(e);
   }

   /// <summary>
   /// Space toggles the current header's check box after the base has handled the key.
   /// </summary>
   protected override void OnKeyUp(KeyEventArgs e)
   {
       base.OnKeyUp(e);

       if(e.KeyCode == Keys.Space)
       {
           this.TryToggleGroupHeaderCheckState();
       }
   }

   /// <summary>
   /// Needs check boxes shown, a group source and a current cell on a group header row; the result
   /// is not used by OnKeyUp.
   /// </summary>
   private bool TryToggleGroupHeaderCheckState()
   {
       if (!mShowGroupCheckBoxes)
           return false;

       IGroupDataSource groupDataSource = GroupDataSource;
       if (groupDataSource == null)
           return false;

       DataGridViewCell currCell = CurrentCell;
       if (currCell == null || currCell.RowIndex < 0 || !groupDataSource.IsIndexOfGroupHeader(currCell.RowIndex))
           return false;

       GroupHeaderElement header = groupDataSource.GetGroupHeaderElement(currCell.RowIndex);
       this.ToggleGroupHeaderCheckState(header, currCell.RowIndex);

       return true;
   }

   /// <summary>
   /// A move is cancelled without reordering. A resize keeps the width it reached, because widths
   /// are applied live. A pending header press is left as it is and gives false.
   /// </summary>
   private bool EndRunningMouseOperations()
   {
       bool result = false;
       switch (mMouseInputInfo.MouseInputState)
       {
           case GridViewExMouseInputState.MovingColumn:
               EndColumnMoving(false);
               result = true;
               break;
           case GridViewExMouseInputState.ResizingColumn:
               EndColumnResizing();
               result = true;
               break;
       }
       return result;
   }

   private bool IsCurrentCellGroupHeader()
   {
       IGroupDataSource groupDataSource = GroupDataSource;
       if (groupDataSource == null)
           return false;

       DataGridViewCell currCell = CurrentCell;
       if (currCell == null || currCell.RowIndex < 0)
           return false;

       return groupDataSource.IsIndexOfGroupHeader(currCell.RowIndex);
   }

   /// <summary>
   /// Uses the first entry of SelectedRows, not the current cell. Left collapses an expanded group
   /// and Right expands a collapsed one; a group already in that state returns false so the key
   /// falls through to the base.
   /// </summary>
   private bool TryExpandCollapseGroup(Keys keyCode)
   {
       if (!mEnableGroupCollapsing)
           return false;

       IGroupDataSource groupDataSource = GroupDataSource;
       if (groupDataSource == null)
           return false;

       if (SelectedRows.Count == 0)
           return false;

       int index = SelectedRows[0].Index;

       if (!groupDataSource.IsIndexOfGroupHeader(index))
           return false;

       bool handledKeyDown = false;
       switch (keyCode)
       {
           case Keys.Left:
               if (groupDataSource.IsGroupExpanded(index))
               {
                   groupDataSource.CollapseGroup(index);
                   handledKeyDown = true;
               }
               break;
           case Keys.Right:
               if (!groupDataSource.IsGroupExpanded(index))
               {
                   groupDataSource.ExpandGroup(index);
                   handledKeyDown = true;
               }
               break;
       }
       return handledKeyDown;
   }

   /// <summary>
   /// FixedSingle takes 1 pixel per side and Fixed3D takes 1 with visual styles or 2 without: a
   /// 300x200 grid with a classic 3D border gives (2,2,296,196). With no border the client
   /// rectangle is used as is.
   /// </summary>
   private Rectangle GetClientAreaWithoutBorder()
   {
       switch (BorderStyle)
       {
           case BorderStyle.None:
               return ClientRectangle;
           case BorderStyle.FixedSingle:
               return new Rectangle(1, 1, Width - 2, Height - 2);
           default:
               if (Application.RenderWithVisualStyles)
               {
                   return new Rectangle(1, 1, Width - 2, Height - 2);
               }
               else
               {
                   return new Rectangle(2, 2, Width - 4, Height - 4);
               }
       }
   }

   /// <summary>
   /// Previous in display order among visible columns; null for the first one.
   /// </summary>
   private DataGridViewColumn GetPreviousVisibleColumn(DataGridViewColumn column)
   {
       return Columns.GetPreviousColumn(column, DataGridViewElementStates.Visible, DataGridViewElementStates.None);
   }

   /// <summary>
   /// Showing always succeeds; hiding only when CanHideColumn allows it. The event fires only on a
   /// real change: with one visible column and AllowAllColumnsHide false, the column stays visible
   /// and nothing is raised.
   /// </summary>
   protected internal virtual void ToggleColumnVisibility(DataGridViewColumn column)
   {
       bool oldIsVisible = column.Visible;
       if (column.Visible)
       {
           if (CanHideColumn())
           {
               column.Visible = false;
           }
       }
       else
       {
           column.Visible = true;
       }
       
       if(oldIsVisible != column.Visible)
       {
           RaiseColumnVisibleChanged(column);
       }
   }

   /// <summary>
   /// Handlers receive the column only, without a sender.
   /// </summary>
   protected virtual void RaiseColumnVisibleChanged(DataGridViewColumn column)
   {
       if (mColumnVisibleChanged != null)
       {
           mColumnVisibleChanged(column);
       }
   }

   /// <summary>
   /// Any column can be hidden while more than one is visible; the last one only when
   /// AllowAllColumnsHide is true.
   /// </summary>
   private bool CanHideColumn()
   {
       int visibleColumns = Columns.GetColumnCount(DataGridViewElementStates.Visible);
       if (visibleColumns > 1)
           return true;

       return mAllowAllColumnsHide;
   }

   /// <summary>
   /// DataSource itself must implement IList, and DataMember is not used; a source such as a
   /// DataTable, which exposes its list through IListSource, yields an empty array. Items are read
   /// at each selected row's index, treating row index as list index, in SelectedRows order, with
   /// group header rows left out.
   /// </summary>
   public object[] GetSelectedItems()
   {
       IList dataSource = this.DataSource as IList;
       if (dataSource == null)
       {
           return new object[0];
       }
       else
       {
           IGroupDataSource groupData = this.DataSource as IGroupDataSource;

           List<object> itemList = new List<object>();
           foreach (DataGridViewRow selectedRow in this.SelectedRows)
           {
               if (groupData != null)
               {
                   if (!groupData.IsIndexOfGroupHeader(selectedRow.Index))
                   {
                       itemList.Add(dataSource[selectedRow.Index]);
                   }
               }
               else
               {
                   itemList.Add(dataSource[selectedRow.Index]);
               }
           }
           return itemList.ToArray();
       }
   }

   #endregion
}
}

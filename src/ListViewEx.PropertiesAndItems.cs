using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

using EvteTo.CustomControls.Win32;

namespace EvteTo.CustomControls
{
   // implement this interface - it provides a BeginInvoke external event that is fired
   // whenever we enter or leave the BeginUpdate/EndUpdate block. This allows the VIMClient
   // to initiate view-data queries coherently and at the right time.
   public delegate bool VimListView_BeginInvoke(List<KeyValuePair<object, ListViewItem>> items, EvteTo.CustomControls.Win32.User32.CallbackDelegate d, params object[] o);

   public interface VimListView
   {
      event VimListView_BeginInvoke VimListView_BeginInvoke;
      object GetItemID(object tag);
      ItemInfo CreateItemInfo(object tag);

      void OnAddItemsFinished();
   }

#region ListViewEx : class
   /// <summary>
   /// This class extends the Microsoft ListView class. It is supposed to be a drop-in replacement
   /// for a ListView. It also features a frozen header and a tree view.
   /// ColumnEx properties are derived from the Table header control. 
   /// </summary>
   public partial class ListViewEx : ListView, VimListView
	{
      #region virtual void OnAddItemsFinished() : public
      public virtual void OnAddItemsFinished()
      {
      }
      #endregion

#region Properties

#region Public properties

      /// <summary>
      /// Returns extended column collection
      /// </summary>
      [Category("Extended Properties"), Description("Colection of header columns with extended properties."),
      DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
      Editor(typeof(System.ComponentModel.Design.CollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
      public EvteTo.CustomControls.ColumnHeaderCollection ColumnsEx
      
      {
         get
         {
            // In the designer the extended columns are copied again on each read, so the
            // collection editor shows the current columns.
            if (DesignMode)
               CopyColumns();
            else
               SyncColumns();

            return m_columns;
         }
      }

      /// <summary>
      /// Controls header height. Increase this height to increase the height of the header
      /// control. The result is independent of the font height.
      /// </summary>
      [Category("Extended Properties")]
      [Description("Header Control Height. Do not use this to set the height - use header control integral insted.")]
      public int HeaderControlHeight 
      {
         get 
         {
            return m_headerControlHeight;
         }
         set 
         {
            m_headerControlHeight = value;
            // The list content starts two pixels below the header; every height change moves this
            // gap with it.
            m_gapTop = m_headerControlHeight + 2;

            // The height can be set before the header control exists; the value is stored and only
            // passed on once the control is there.
            if (m_headerControl != null)
            {
               m_headerControl.HeaderControlHeight = value;
            }
         }
      }

      /// <summary>
      /// Resize the list vertically
      /// </summary>
      [Category("Extended Properties"), Description("Resizing List Vertically.")]
      public bool AutoResizeVertical 
      {
         get 
         {
            return m_autoResizeVertical;
         }
         set 
         {   
            m_autoResizeVertical = value;
         }
      }

      /// <summary>
      /// Controls antialias text. The results are best with ClearType fonts.
      /// The antialias text is only used for fonts without special attributes.
      /// </summary>
      [Category("Extended Properties"), Description("AntiAliased Text.")]
      public bool AntiAliasedText
      {
         get {return m_antiAliasedText;}
         set {m_antiAliasedText = value;}
      }

      /// <summary>
      /// Controls drawing header with the header font. The header font is set independently
      /// of the list font.
      /// </summary>
      [Category("Extended Properties"), Description("Use Header Font.")]
      public bool UseHeaderFont
      {
         get {return m_useHeaderFont;}
         set {m_useHeaderFont = value;}
      }

      /// <summary>
      /// Controls the behavior of AddItem method. The default setting is on and
      /// the item is inserted into the user specified position and not appended to the end.
      /// </summary>
      [Category("Extended Properties"), Description("Insert Items Instead Of Add.")]
      public bool InsertItems
      {
         get {return m_insertItems;}
         set {m_insertItems = value;}
      }

      /// <summary>
      /// Set this if you want the last column be automatically sized to fill the
      /// remaining protion of the view. This is similar to the option in Windows
      /// Explorer in small or list view.
      /// </summary>
      [Category("Extended Properties"), Description("Auto size to the width of the last column heading.")]
      public bool AutoSizeLastCol
      {
         get {return m_autoSizeLastCol;}
         set {m_autoSizeLastCol = value;}
      }

      /// <summary>
      /// Set this if you want all columnms to be automatically sized to fill the
      /// remaining protion of the view.
      /// </summary>
      [Category("Extended Properties"), Description("Auto size to the width of the list view - same as AutoSizeLastCol. Default is false.")]
      public bool AutoSizeColumn
      {
         get {return m_autoSizeColumn;}
         set {m_autoSizeColumn = value;}
      }

      /// <summary>
      /// Returns true if the control is in the designer mode
      /// </summary>
      [Category("Extended Properties"), Description("In Design Mode.")]
      public bool InDesignMode
      {
         get {return DesignMode;}
      }
      
      /// <summary>
      /// Controls column header look. The three possible values are HeaderDrawStyleStandard,
      /// HeaderDrawStyleButton, and HeaderDrawStyleVisualStyle.
      /// </summary>
      [Category("Extended Properties"), Description("Controls the look of the list header.")]
      public HeaderDrawStyle HeaderDrawStyle 
      {
         get 
         {
            return m_headerDrawStyle;
         }
         set 
         {
            m_headerDrawStyle = value;
         }
      }
      #endregion
      #region Runtime properties

      public int ItemHeight 
      {
         get 
         {
            return m_itemHeight;
         }
         set 
         {
            m_itemHeight = value;
         }
      }

      public bool DoubleBuffer
      {
         get 
         {
            return m_doubleBuffer;
         }
         set 
         {
            m_doubleBuffer = value;
         }
      }

      public bool CenterDraw
      {
         get 
         {
            return m_centerDraw;
         }
         set 
         {
            m_centerDraw = value;
         }
      }

      public bool DrawGrid
      {
         get 
         {
            return m_drawGrid;
         }
         set 
         {
            m_drawGrid = value;
         }
      }

      [Browsable(false)]
      public bool RemovingItems 
      {
         get 
         {
            return m_removingItems;
         }
         set 
         {
            m_removingItems = value;
         }
      }

      [Browsable(false)]
      public int HScrollBarHeight 
      {
         get 
         {
            // Zero is returned when the bar is hidden, so callers can subtract the value from the
            // client size without checking first.
            if (HScrollBarVisible())
            {
               return WinUserCall.GetSystemMetrics(WinUserConstants.SM_CYHSCROLL);
            }
            
            return 0;
         }
      }

      [Browsable(false)]
      public int VScrollBarWidth 
      {
         get 
         {
            if (VScrollBarVisible())
            {
               return WinUserCall.GetSystemMetrics(WinUserConstants.SM_CXVSCROLL);
            }

            return 0;
         }
      }

      [Browsable(false)]
      public ItemInfo RootItemInfo
      {
         get {return m_rootItemInfo;}
      }

      [Browsable(false)]
      public ItemInfo RootHiddenItemInfo
      {
         get {return m_rootHiddenItemInfo;}
      }
      [Browsable(false)]
      public ColumnHeaderEx CollapseExpandColumn
      {
         get {return m_collapseExpandColumn;}
         set {m_collapseExpandColumn = value;}
      }
      #endregion
#endregion

#region Methods
#region Public methods
      public void DoUpdatingItem(int index)
      {
         // Redraw updates happen only while set-redraw is enabled. m_updatingItem is true only
         // during the synchronous Update call, which lets paint code tell a single-item refresh
         // from a full repaint.
         if (m_enableSetRedraw)
         {
            m_updatingItem = true;
            m_itemIndex = index;
            Update();
            m_updatingItem = false;
         }
      }

      public void Tracking()
      {
         // This flag marks a horizontal scroll in progress; the embedded controls are hidden until
         // tracking ends.
         m_horzPosChanging = true;
         ShowObjects(false);
      }
      
      public void EnableItemSelection(bool val)
      {
         m_enableItemSelection = val;
      }
      /// <summary>
      /// Controls Design properties for circular referencing. This property is turned
      /// false when the reference is detected, otherwise it is true. The extended properties
      /// are never serialized if DesignProp is false and are not restored. This is an internal
      /// property that should never be modified by the user.
      /// </summary>
      [Category("Extended Properties"), Description("Design Prop.")]
      public bool DesignProp
      {
         get {return m_designProp;}
         set {m_designProp = value;}
      }

      [Category("Extended Properties"),
      Description("Save Prop When Destroyed.")]
      public bool SavePropWhenDestroyed
      {
         get {return m_savePropWhenDestroyed;}
         set {m_savePropWhenDestroyed = value;}
      }

      [Category("Extended Properties"), Description("Save Prop When Modified.")]
      public bool SavePropWhenModified
      {
         get {return m_savePropWhenModified;}
         set {m_savePropWhenModified = value;}
      }

      /// <summary>
      /// Enable direct item deleting in the UI (DEL key or the right-click menu).
      /// Default is false.
      /// </summary>
      [Category("Extended Properties")]
      [Description("Enable direct item delete UI. Default is false.")]
      public bool EnableDelete
      {
         get {return m_enableDelete;}
         set {m_enableDelete = value;}
      }

      /// <summary>
      /// Enable direct item renaming (labelEdit) (F2 key or the right-click menu).
      /// Default is true.
      /// </summary>
      [Category("Extended Properties")]
      [Description("Enable direct item rename (label edit) UI. Default is true.")]
      public bool EnableRename
      {
         get {return m_enableRename;}
         set {m_enableRename = value;}
      }

      /// <summary>
      /// Enable item dragging and dropping i.e. doing a callback to OnDragDrop with the 
      /// item details. Default is true.
      /// </summary>
      [Category("Extended Properties")]
      [Description("Enable item drag and drop. Default is true.")]
      public bool EnableDrag
      {
         get {return m_enableDrag;}
         set {m_enableDrag = value;}
      }

      /// <summary>
      /// Disable right-click item context menus.
      /// Default is true.
      /// </summary>
      [Category("Extended Properties")]
      [Description("Enable tree control item context menus. Default is true.")]
      public bool EnableContextMenu
      {
         get {return m_enableContextMenu;}
         set {m_enableContextMenu = value;}
      }

      [Category("Extended Properties"), Description("End Drag.")]
      public bool EndDrag
      {
         get {return m_endDrag;}
         set {m_endDrag = value;}
      }

      [Category("Extended Properties"), Description("End Track.")]
      public bool EndTrack
      {
         get {return m_endTrack;}
         set {m_endTrack = value;}
      }

      [Category("Extended Properties"), Description("Enable Set Redraw.")]
      public bool EnableSetRedraw
      {
         get {return m_enableSetRedraw;}
         set {m_enableSetRedraw = value;}
      }

      [Category("Extended Properties"), Description("Escape Edit.")]
      public bool EscapeEdit
      {
         get {return m_escapeEdit;}
         set {m_escapeEdit = value;}
      }

      [Category("Extended Properties"), Description("Integral Height. Not used anymore")]
      public bool IntegralHeight
      {
         get {return m_integralHeight;}
         set {m_integralHeight = value;}
      }

      [Category("Extended Properties"), Description("Display Message.")]
      public string DisplayMessage
      {
         get {return m_displayMessage;}
         set {m_displayMessage = value;}
      }

      [Category("Extended Properties"), Description("Category Font.")]
      public Font CategoryFont
      {
         get {return m_categoryFont;}
         set {m_categoryFont = value;}
      }

      /// <summary>
      /// Convenience method for making the listview selection-only - i.e. set the EnableDelete, EnbaleRename, EnableDrag, and EnableContextMenu properties to the opposite of the argument.
      /// </summary>
      [Description("Convenience method to make the control selection-only. Sets EnableDelete, EnableRename, EnableDrag, and EnableContextMenu to the opposite of the argument.")]
      public void SetSelectionOnlyMode(bool selonly)
      {
         // One flag drives all four: true turns off delete, rename, drag and context menus, false
         // turns them all back on.
         m_enableDelete = m_enableRename = m_enableDrag = m_enableContextMenu = !selonly;
      }

      /// <summary>
      /// Control selectiong of a subitem.
      /// To find out the selected sub item, use the
      /// public properties provided:
      /// 1. SubItemSelectionIndex. The subitem index that is selected.
      /// 2. SubItemSelectionText. The text in that subitem
      /// </summary>
      [Category("Extended Properties"), Description("Enable Subitem Selection.")]
      public bool EnableSubitemSelection
      {
         get {return m_enableSubitemSelection;}
         set {m_enableSubitemSelection = value;}
      }

      /// <summary>
      /// When SubItemSelection is true, this property
      /// gives out the subitem index
      /// that is selected. The subitem selection index does not imply selection.
      /// You have to check if the item is selected. SubItemSelectionIndex is also
      /// the index of the subitem on which the mouse is hovering over. Look at the
      /// IncrementalToolTip property.
      /// </summary>
      [Category("Extended Properties"), Description("Subitem Selection Index.")]
      public int SubitemSelectionIndex 
      {
         get {return m_colIndex;}
         set {m_colIndex = value;}
      }

      /// <summary>
      /// Controls the maximum length of in-place editing text box.
      /// </summary>
      [Category("Extended Properties"), Description("Maximun length for inline editing. Default is 80.")]
      public int MaxLengthInlineEditing
      {
         get {return m_maxLengthInlineEditing;}
         set {m_maxLengthInlineEditing = value;}
      }

      /// <summary>
      /// The subitem index on which the inline edit hint is drawn. This property
      /// is not containted. It is set in the OnDrawSubItem or OnDrawItem events.
      /// It is reset initially to -1 in OnMouseMove event. If this property is -1,
      /// it means that the inline edit hint is not displayed.
      /// </summary>
      [Category("Extended Properties"), Description("Mouse Over Subitem Selection Index.")]
      public int InlineEditHintIndex 
      {
         get {return m_inlineEditHintIndex;}
      }

      /// <summary>
      /// When SmallImageList is added to the ListViewEx, the images are
      /// drawn in the first column. Set this property to draw images in
      /// a different column - set it to -1 to instruct the control to draw
      /// images for all columns.
      /// </summary>
      [Category("Extended Properties"), Description("The column that uses the SmallImageList. -1 means all. Default is 0 - the first column.")]
      public int DefaultImageColumn 
      {
         get {return m_defaultImageColumn;}
         set {m_defaultImageColumn = value;}
      }

      /// <summary>
      /// The column index which is used to toggle other images using the spacebar.
      /// If you don't set this property, you need to set the EnableSubitemSelection property
      /// to true and select the subitem to toggle the images using the spacebar.
      /// The various images can be set from OnDrawColumn.
      /// </summary>
      [Category("Extended Properties"), Description("The column index that is used to toggle images/checkboxes using the spacebar. If not set, EnableSubitemSelection has to be true and the subitem selected for spacebar to work. Default is -1.")]
      public int DefaultImageColumnIndex 
      {
         get {return m_defaultImageColumnIndex;}
         set {m_defaultImageColumnIndex = value;}
      }

      /// <summary>
      /// The column index which is used to switch to inline editing using the F2.
      /// If you don't set this property, you need to set the EnableSubitemSelection property
      /// to true and select the subitem to switch to inline editing using the F2.
      /// </summary>
      [Category("Extended Properties"), Description("The column index that is used to switch to inline editing using the F2. If not set, EnableSubitemSelection has to be true and the subitem selected for F2 to work. Default is -1.")]
      public int DefaultInlineEditColumnIndex 
      {
         get {return m_defaultInlineEditColumnIndex;}
         set {m_defaultInlineEditColumnIndex = value;}
      }

      /// <summary>
      /// Controls header height by changing header font height.
      /// </summary>
      [Category("Extended Properties"), Description("Header Control Height. The default font height of 8.25 times HeaderControlIntegral sets the height of the header control. Default is 1.")]
      public int HeaderControlIntegral
      {
         get 
         {
            return m_headerControlIntegral;
         }
         set 
         {
            m_headerControlIntegral = value;

            if (m_headerControl != null)
            {
               if (m_headerFont != null)
                  m_headerFont.Dispose();

               float height;
               // Integral 0 or a zero header height falls back to a 1-point base font; otherwise
               // the size is 8.25 points per integral step, e.g. integral 2 gives 16.5 points.
               if (m_headerControlIntegral > 0 && m_headerControlHeight != 0)
                  height = 8.25f * m_headerControlIntegral;
               else
                  height = 1.0f;

               // set the height of the header text box if need be
               if (m_hasFilterControl && (m_filterControl == null || (m_filterControl != null && m_filterControl.Visible)))
               {
                  int EXTRA_BORDER = 2;   // need some margins when we resize the header control
                  // With no integral or no header height the base is only 1 point, so the margin
                  // doubles to 4. Example: 1 + 16.5 + 4 = 21.5 points, against 8.25 + 16.5 + 2 =
                  // 26.75 for integral 1.
                  if (m_headerControlIntegral == 0 || m_headerControlHeight == 0)
                     EXTRA_BORDER *= 2;

                  height += 16.5f + EXTRA_BORDER;
               }

               // The previous header font was disposed above, so this field always holds a single
               // live font after the setter runs.
               m_headerFont = new Font("Tahoma", height, GraphicsUnit.Point);

               // only change the header font - don't change m_font
               IntPtr hFont = m_headerFont.ToHfont();

               // WM_SETFONT goes only to the header window, so the list rows keep their own font.
               WinUserCall.SendMessage(m_headerControl.Handle, WinUserConstants.WM_SETFONT, hFont, 0);
               // The header keeps only the handle, not a copy, so the handle lives until the next
               // font replaces it or the list is disposed.
               if (m_headerHFont != IntPtr.Zero)
                  WinUserCall.DeleteObject(m_headerHFont);
               m_headerHFont = hFont;

               // The filter box is built after the new font is applied, so its layout uses the
               // final header size.
               if (m_hasFilterControl) 
               {
                  CreateFilterControl();
               }

               // This goes through the HeaderControlHeight property, not the field, so m_gapTop
               // and the header control's own height are updated too. Three pixels are added above
               // the font height.
               if (m_headerControlIntegral > 0 && m_headerControlHeight != 0)
                  HeaderControlHeight = m_headerFont.Height + 3;
               else
                  HeaderControlHeight = 0;
            }
         }
      }

      [Browsable(false)]
      public bool IsDisposing
      {
         get { return m_disposing; }
      }
      /// <summary>
      /// If true, the control invokes the InViewItemsChanged() method whenever
      /// the list of visible columns and rows are changed - scroll, keyboard,
      /// resize, etc. This sensitivity may lead to problems if any items are
      /// changed within the InViewItemsChanged() call. So make sure you don't
      /// make any item modifications within that callback.
      /// 
      /// Default is false.
      /// </summary>
      [Category("Extended Properties"), Description("Enable in-view items. If true, InViewItemsChanged is called whenever viewable items are changed - scrolling, keyboard, resizing, etc. Default is false.")]
      public bool EnableShowInView 
      {
         get {return m_enableShowInView;}
         set {m_enableShowInView = value;}
      }

      [Category("Extended Properties"), Description("Enable showing in-view colors. Use Ctrl+I to toggle. Default is false.")]
      public bool EnableShowInViewColor
      {
         get {return m_enableShowInViewColor;}
         set {m_enableShowInViewColor = value;}
      }

      [Category("Extended Properties"), Description("Initial expand-state of items in tree-list view. Default is true.")]
      public bool InitialExpandState
      {
         get {return m_initialExpandState;}
         set {m_initialExpandState = value;}
      }

      /// <summary>
      /// If true, items in the ListViewEx contains embedded controls such as a ComboBox
      /// and a CheckBox. Inline editing is disabled if the in-place control is found in
      /// the metric object.
      /// </summary>
      [Category("Extended Properties"), Description("If true, the list has embedded controls. Default is false.")]
      public bool HasEmbeddedControls
      {
         get {return m_hasEmbeddedControls;}
         set {m_hasEmbeddedControls = value;}
      }

      /// <summary>
      /// If enabled, when multiple items are selected and clicking on a checkbox toggles
      /// the checkbox states of all the selected items.
      /// Default is false.
      /// </summary>
      [Category("Extended Properties"), Description("If true and multiple items selected, checking/unchecking checkboxes will be applied to all the selected items. Default is false.")]
      public bool ApplyMultiSelectionChanges
      {
         get {return m_applyMultiSelectionChanges;}
         set {m_applyMultiSelectionChanges = value;}
      }

      /// <summary>
      /// If false, the item is not selected on right-click - i.e. the item remains selected.
      /// Default is true.
      /// </summary>
      [Category("Extended Properties"), Description("If false, item remains unselected. Default is true.")]
      public bool ChangeSelectionOnRightClick
      {
         get {return m_changeSelectionOnRightClick;}
         set {m_changeSelectionOnRightClick = value;}
      }

      /// <summary>
      /// If true, lines are drawn in the tree-list view connecting the various items.
      /// Default is false.
      /// </summary>
      [Category("Extended Properties"), Description("If true, lines are drawn between items in tree-list view. Default is false.")]
      public bool ShowLines
      {
         get{return m_showLines;}
         set{m_showLines = value;}
      }

      /// <summary>
      /// If false, the initial expand state is ignored while populating the tree-list view.
      /// Default is true.
      /// </summary>
      [Category("Extended Properties"), Description("If false, the initial expand state is ignored while populating the tree-list view. Default is true.")]
      public bool UseInitialExpandState
      {
         get {return m_useInitialExpandState;}
         set {m_useInitialExpandState = value;}
      }

      /// <summary>
      /// If false, the checkbox states of the parent and children items in a tree-list view
      /// aren't changed on clicking the upper-tri state of the parent in the hierarchy
      /// or a child checkbox.
      /// </summary>
      [Category("Extended Properties"), Description("If false, the checkbox state of parent/child items in a tree-list view won't change. Default is true.")]
      public bool PropagateCheckboxStates
      {
         get {return m_propagateCheckboxStates;}
         set {m_propagateCheckboxStates = value;}
      }
      /// <summary>
      /// If true, columns are flat and font is drawn vertically - the first column
      /// is drawn the same except the text is align right.
      /// Default is false
      /// </summary>
      [Category("Extended Properties"), Description("Matrix view. If true, columns are displayed flat and text is displayed vertically - the first column's subitems drawn the same except the text drawn horizontally and aligned right. Default is false.")]
      public bool MatrixView 
      {
         get {return m_matrixView;}
         set {m_matrixView = value;}
      }

      /// <summary>
      /// If true, a filter control is embedded at the top of the header
      /// </summary>
      [Category("Extended Properties"), Description("If true, filter control is embedded at the top. Default is false.")]
      public bool HasFilterControl 
      {
         get {return m_hasFilterControl;}
         set {m_hasFilterControl = value;}
      }

      /// <summary>
      /// If true, the ComboBox inplace editor shows a suggestion list that contains
      /// those of its items that are superstrings of the text being typed by the user.
      /// Otherwise, the ComboBox will not show any suggestion list but will just select
      /// the item which its text begins with the text being typed by the user.
      /// </summary>
      [Category("Extended Properties"), Description("If true, the ComboBox inplace editor will show a suggestion list with those of its items that are superstrings of the text being typed by the user.")]
      public bool ComboBoxAutoSuggest
      {
         get { return m_comboBoxAutoSuggest; }
         set { m_comboBoxAutoSuggest = value; }
      }

      /// <summary>
      /// If false, right click on the header will not show the context menu.
      /// Default is true.
      /// </summary>
      [Category("Extended Properties"), Description("If false, right click will not show the header context menu. Default is true.")]
      public bool CanShowHeaderContextMenu
      {
         get { return m_canShowHeaderContextMenu; }
         set { m_canShowHeaderContextMenu = value; }
      }

      /// <summary>
      /// If false, selection will not go away if user clicks outside the items.
      /// Default is true.
      /// </summary>
      [Category("Extended Properties"), Description("If false, selection will not go away if clicked outside the items. Default is true.")]
      public bool RemoveSelectionOnClick
      {
         get { return m_removeSelectionOnClick; }
         set { m_removeSelectionOnClick = value; }
      }

      /// <summary>
      /// If the context menu used by the caller is a top level control (i.e. ToolStrip),
      /// the menu's Closed event handler needs to point to OnContexMenuClosed.
      /// Used when ChangeSelectionOnRightClick is false.
      /// Default is true.
      /// </summary>
      [Category("Extended Properties"), Description("If the context menu used by the caller is a top level control (i.e. tool strip), the menu's Closed event handler needs to point to OnContexMenuClosed. Used when ChangeSelectionOnRightClick is false. Default is true.")]
      public bool TopLevelContextMenu
      {
         get { return m_topLevelContextMenu; }
         set { m_topLevelContextMenu = value; }
      }

      /// <summary>
      /// If false, copying to clipboard is disabled.
      /// Default is true.
      /// </summary>
      [Category("Extended Properties"), Description("If false, copying to clipboard is disabled. Default is true.")]
      public bool EnableClipboardCopying
      {
         get { return m_enableClipboardCopying; }
         set { m_enableClipboardCopying = value; }
      }

      /// <summary>
      /// If false, Ctrl+Click won't select any column.
      /// Default is true.
      /// </summary>
      [Category("Extended Properties"), Description("If false, Ctrl+Click will not select columns. Default is true.")]
      public bool CanSelectColumn
      {
         get { return m_canSelectColumn; }
         set { m_canSelectColumn = value; }
      }

      /// <summary>
      /// If false, Ctrl+Click won't select any subitem.
      /// Default is true.
      /// </summary>
      [Category("Extended Properties"), Description("If false, Ctrl+Click will not select subitems. Default is true.")]
      public bool CanSelectSubItem
      {
         get { return m_canSelectSubItem; }
         set { m_canSelectSubItem = value; }
      }

      /// <summary>
      /// If true, the before and after select evets will be fired even if the item that
      /// is clicked on is already selected.
      /// Default is false.
      /// </summary>
      [Category("Extended Properties"), Description("If true, the before and after select evets will be fired even if the item that is clicked on is already selected. Default is false.")]
      public bool AlwaysFireBeforeAfterSelectEvent
      {
         get { return m_alwaysFireBeforeAfterSelectEvent; }
         set { m_alwaysFireBeforeAfterSelectEvent = value; }
      }

      /// <summary>
      /// If false, control uses LinkColor property of the column. Otherwise RGB(0,102,255) is used
      /// for links.
      /// Default is true.
      /// </summary>
      [Category("Extended Properties"), Description("If false, uses the LinkColor property of the column - otherwise RGB(0,102,255) is used for links. Default is true.")]
      public bool UseDefaultLinkColor
      {
         get { return m_useDefaultLinkColor; }
         set { m_useDefaultLinkColor = value; }
      }
      #region Protected Properties

      [Browsable(false)]
      protected bool PopulatingListComplete
      {
         get { return m_populatingListComplete; }
         set { m_populatingListComplete = value; }
      }
      #endregion
      #region Public properites
      [Browsable(false)]
      public ListViewItem ContextMenuItem
      {
         get { return m_contextMenuItem; }
      }
      #endregion
      /// <summary>
      /// Get the filter control
      /// </summary>
      [Browsable(false)]
        public FilterControl FilterControl
        {
            get { return m_filterControl; }
        }

        [Browsable(false)]
        public bool FilterControlHidden
        {
            get { return m_filterControlHidden; }
        }
        #endregion
      #endregion

      //*************************************************************************
      // Methods for the ellipsis button embedded inside a textbox
      //
      //*************************************************************************
      #region private void CreateEllipsisTextBoxButton(Rectangle rcSubItem)
      private void CreateEllipsisTextBoxButton(Rectangle rcSubItem)
      {
         // The button is created once and reused; later calls only move and resize it over the
         // current subitem.
         if (m_ellipsisTextBoxButton == null)
         {
            m_ellipsisTextBoxButton = new Button();
            m_ellipsisTextBoxButton.Click += new EventHandler(OnEllipsisTextBoxButtonClick);
            m_ellipsisTextBoxButton.BackColor = SystemColors.Control;
            m_ellipsisTextBoxButton.ForeColor = SystemColors.ControlText;
            m_ellipsisTextBoxButton.UseCompatibleTextRendering = true;
            m_ellipsisTextBoxButton.Text = "...";
            m_ellipsisTextBoxButton.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            m_ellipsisTextBoxButton.Font = new System.Drawing.Font(ELLIPSIS_FONT_NAME, ELLIPSIS_FONT_SIZE);
            m_ellipsisTextBoxButton.Parent = this;
         }

         // Now set bounds based on current set of subitems.
         //
         m_ellipsisTextBoxButton.Size = new Size(ELLIPSIS_BUTTON_WIDTH, rcSubItem.Height);
         // The button sits flush with the right edge of the subitem, ELLIPSIS_BUTTON_WIDTH wide
         // and as tall as the row.
         m_ellipsisTextBoxButton.Location = new Point(rcSubItem.Right - m_ellipsisTextBoxButton.Width, rcSubItem.Top);
      }
      #endregion

      /// <summary>
      /// Add helper caller method to duplicate removal of item sub item objects
      /// </summary>
      #region RemoveObjects(ListViewItem item)
      private void RemoveObjects(ListViewItem item)
      {
         // For each subitem that has an object: a cached object only hides its control so the
         // cached copy can show it again later, while an uncached one loses its control. The
         // object is then detached from the subitem in both cases.
         ObjectEx obj;
         foreach (ListViewItem.ListViewSubItem subItem in item.SubItems)
         {
            obj = GetObject(subItem);
            if (obj != null)
            {
               if (obj.HasControl)
               {
                  if (obj.Cached)
                     obj.ShowControl(false);
                  else
                     obj.RemoveControl();
               }

               RemoveObject(subItem);
            }
         }
      }
      #endregion
      
      #region Caching Methods
      /// <summary>
      /// Create ArrayList that manages cached items.
      /// </summary>
      #region CreateCachedItems()
      private void CreateCachedItems()
      {
         // Both collections are created together and only once, sized from the current item count.
         // Code elsewhere relies on them being either both null or both present.
         if (m_cachedItems == null)
         {
            m_cachedItems = new ArrayList(Items.Count);
            m_cachedItemIDs = new HybridDictionary(Items.Count);
         }
      }
      #endregion
      #region RemoveCachedIDs()
      protected void RemoveCachedIDs()
      {
         if (m_cachedItemIDs != null && m_cachedItemIDs.Count > 0)
         {
            m_cachedItemIDs.Clear();
         }
      }
      #endregion
      #region public void RemoveCachedItems()
      public void RemoveCachedItems()
      {
         // The id map is cleared only when the item list is not empty. If ids were added without
         // items, they remain.
         if (m_cachedItems != null && m_cachedItems.Count > 0)
         {
            // remove cachedItem ids
            RemoveCachedIDs();
            m_cachedItems.Clear();
         }
      }
      #endregion

      /// <summary>
      /// By default there is no id, so items are never put into the id cache unless a derived class
      /// overrides this.
      /// </summary>
      public virtual Object GetItemID(Object tag)
      {
         return null;
      }

      public virtual ItemInfo CreateItemInfo(Object tag)
      {
         // The id is read from the tag once, here. If the tag changes later the stored id stays
         // stale.
         ItemInfo itemInfo = new ItemInfo(tag);
         itemInfo.ID = GetItemID(tag);

         return itemInfo;
      }

      #region private ListViewItem GetCachedItem(ListViewItem item)
      private ListViewItem GetCachedItem(ListViewItem item)
      {
         // Only items whose Tag is an ItemInfo with a non-null id can be found. The id map is used
         // without a null check, so the cache must exist before this is called.
         ItemInfo itemInfo = item.Tag as ItemInfo;

         if (itemInfo != null)
         {
            if (itemInfo.ID != null && m_cachedItemIDs.Contains(itemInfo.ID))
               return (ListViewItem)m_cachedItemIDs[itemInfo.ID];
         }
         return null;
      }
      #endregion
      #region GetCachedItem(Object id)
      protected ListViewItem GetCachedItem(Object id)
      {
         // Returns null on an empty or missing cache as well as on an unknown id.
         if (m_cachedItemIDs != null && m_cachedItemIDs.Count > 0 && m_cachedItemIDs.Contains(id))
         {
            return (ListViewItem)m_cachedItemIDs[id];
         }
         return null;
      }
      #endregion
      #region GetCachedItems()
      protected IEnumerable GetCachedItems()
      {
         if (m_cachedItemIDs != null)
         {
            return m_cachedItemIDs.Values;
         }
         // An empty array lets callers loop over the result without a null check.
         return new ListViewItem[0];
      }
      #endregion
      #region private void CopyItemInfoSubItems(ListViewItem itemSrc, ListViewItem itemTgt)
      private void CopyItemInfoSubItems(ListViewItem itemSrc, ListViewItem itemTgt)
      {
         // Clone shares the subitem objects, so each extended subitem is replaced in the target by
         // its own copy at the same index to keep the columns lined up.
         for (int i=0; i<itemSrc.SubItems.Count; i++)
         {
            ListViewItem.ListViewSubItem subItem = itemSrc.SubItems[i];

            if (subItem is ListViewSubItemEx)
            {
               ListViewSubItemEx subItemEx = new ListViewSubItemEx(subItem as ListViewSubItemEx);
               itemTgt.SubItems.RemoveAt(i);
               itemTgt.SubItems.Insert(i, subItemEx);
               subItem = subItemEx;
            }

            // The object is marked cached and also registered for the clone's subitem, so it is
            // shared by the live item and the cached item. This flag is what makes RemoveObjects
            // hide the control instead of removing it.
            ObjectEx obj = GetObject(subItem);
            if (obj != null)
            {
               obj.Cached = true;
               AddObject(itemTgt.SubItems[i], obj);
            }
         }
      }
      #endregion
      #region private void AddCachedItemID(ListViewItem item, ItemInfo itemInfo)
      private void AddCachedItemID(ListViewItem item, ItemInfo itemInfo)
      {
         if (m_cachedItemIDs != null && itemInfo != null)
         {
            // Duplicate ids are ignored: the first item cached under an id keeps the slot.
            if (itemInfo.ID != null && !m_cachedItemIDs.Contains(itemInfo.ID))
               m_cachedItemIDs.Add(itemInfo.ID, item);
         }
      }
      #endregion
      #region private void RemoveCachedItemID(ListViewItem item, ItemInfo itemInfo)
      private void RemoveCachedItemID(ListViewItem item, ItemInfo itemInfo)
      {
         if (m_cachedItemIDs != null && itemInfo != null)
         {
            if (itemInfo.ID != null && m_cachedItemIDs.Contains(itemInfo.ID))
               m_cachedItemIDs.Remove(itemInfo.ID);
         }
      }
      #endregion
      #region private ListViewItem AddCachedItem(ListViewItem item)
      private ListViewItem AddCachedItem(ListViewItem item)
      {
         // Clone copies only the shallow item, so the subitem objects must be separated
         // afterwards. m_cachedItems must already exist.
         ListViewItem cachedItem = (ListViewItem)(item.Clone());
         // Needed since ListViewSubItems objects are not cloned
         CopyItemInfoSubItems(item, cachedItem);
         m_cachedItems.Add(cachedItem);
         return cachedItem;
      }
      #endregion
      #region protected void RemoveCachedItem(ListViewItem item)
      protected void RemoveCachedItem(ListViewItem item)
      {
         // Flags are cleared before RemoveObjects, so the shared controls are really removed
         // rather than just hidden.
         if (m_cachedItems != null && m_cachedItems.Count > 0)
         {
            ListViewItem cachedItem = GetCachedItem(item);
            if (cachedItem != null)
            {
               // Keep object cached property up to date
               ObjectEx obj;
               foreach (ListViewItem.ListViewSubItem subItem in cachedItem.SubItems)
               {
                  obj = GetObject(subItem);
                  if (obj != null)
                  {
                     obj.Cached = false;
                  }
               }
               RemoveObjects(cachedItem);
               cachedItem.SubItems.Clear();
               m_cachedItems.Remove(cachedItem);
               // The id entry is removed last, using the cached item's own tag.
               RemoveCachedItemID(cachedItem, cachedItem.Tag as ItemInfo);
            }
         }
      }
      #endregion
      #region protected void UpdateCachedItem(ListViewItem item)
      protected void UpdateCachedItem(ListViewItem item)
      {
         if (m_cachedItems != null && m_cachedItems.Count > 0)
         {
            // If the item passed in is the cached instance itself there is nothing to copy.
            ListViewItem cachedItem = GetCachedItem(item);
            // Check we're not updating a cached item against itself
            if (cachedItem == item)
               return;

            // Check for changes on existing cached item
            if (cachedItem != null)
            {
               // Updates are skipped when the two items have different numbers of subitems, so the
               // column indexes cannot be mixed up.
               if (cachedItem.SubItems.Count == item.SubItems.Count)
               {
                  for (int i=0; i<item.SubItems.Count; i++)
                  {
                     UpdateCachedSubItemInternal(item, cachedItem, i);
                  }
               }
            }
            // New cache item
            else
            {
               cachedItem = AddCachedItem(item);
               AddCachedItemID(cachedItem, cachedItem.Tag as ItemInfo);
            }
         }
      }
      #endregion
      #region protected void UpdateCachedSubItem(ListViewItem item, int subItemIndex)
      /// <summary>
      /// This method only stores data in the cached items if a subitem value changes.
      /// If the item has been removed from the general items, the cache for that subitem
      /// is not updated. Any changes to controls should be applied using the ObjectEx's
      /// control containt or owner draw overrides.
      /// </summary>
      protected void UpdateCachedSubItem(ListViewItem item, int subItemIndex)
      {
         // Nothing happens until the cache holds at least one item; the first item has to be added
         // through DoAddCachedItem.
         if (m_cachedItems != null && m_cachedItems.Count > 0)
         {
            ListViewItem cachedItem = GetCachedItem(item);
            // Check we're not updating a cached item against itself
            if (cachedItem == item)
               return;
            // Check for changes on existing cached item
            if (cachedItem != null)
            {
               if (cachedItem.SubItems.Count == item.SubItems.Count)
               {
                  UpdateCachedSubItemInternal(item, cachedItem, subItemIndex); 
               }
            }
            // New cache item
            else
            {
               cachedItem = AddCachedItem(item);
               AddCachedItemID(cachedItem, cachedItem.Tag as ItemInfo);
            }
         }
      }
      #endregion
      #region private void UpdateCachedSubItemInternal(ListViewItem item, ListViewItem cachedItem, int subItemIndex)
      private void UpdateCachedSubItemInternal(ListViewItem item, ListViewItem cachedItem, int subItemIndex)
      {
         // Only the cached value that matches the column style is copied. Image and checkbox
         // columns are left alone, and a style not listed does nothing.
         ColumnStyle columnStyle = m_headerControl.GetColumnStyle(subItemIndex);
         switch (columnStyle)
         {
            case ColumnStyle.Text:
            case ColumnStyle.SimpleText:
            case ColumnStyle.TimeText:
            case ColumnStyle.StorageText:
            case ColumnStyle.Numeric:
            case ColumnStyle.NumericText:
            case ColumnStyle.Date:
            case ColumnStyle.progress:
               cachedItem.SubItems[subItemIndex].Text = item.SubItems[subItemIndex].Text;
               break;
            case ColumnStyle.Meter:
            {
               // A meter copies only its level. If either side has no meter object the update is
               // skipped.
               MeterObject meterObj = GetObject(item.SubItems[subItemIndex]) as MeterObject;
               if (meterObj == null)
                  break;
               MeterObject meterCachedObj = GetObject(cachedItem.SubItems[subItemIndex]) as MeterObject;
               if (meterCachedObj == null)
                  break;
               meterCachedObj.Level = meterObj.Level;
            }
               break;
            case ColumnStyle.Control:
            {
               ObjectEx obj = GetObject(item.SubItems[subItemIndex]);
               if (obj == null)
                  break;
               ObjectEx cachedObj = GetObject(cachedItem.SubItems[subItemIndex]);
               if (cachedObj == null)
                  break;
               // The cached text list is replaced entry by entry, not swapped for the same list
               // object, so the two objects never share one list.
               cachedObj.TextList.Clear();
               foreach (string text in obj.TextList)
                  cachedObj.TextList.Add(text);
            }
               break;
            case ColumnStyle.Image:
               break;
            case ColumnStyle.Checkbox:
               break;
         }
      }
      #endregion
      #region public void DoAddCachedItem(ListViewItem item)
      public void DoAddCachedItem(ListViewItem item)
      {
         // Unlike CreateCachedItems, this creates the cache with default capacity when no cache
         // exists yet.
         if (m_cachedItems == null)
         {
            m_cachedItems = new ArrayList();
            m_cachedItemIDs = new HybridDictionary();
         }

         ListViewItem cachedItem = AddCachedItem(item);
         AddCachedItemID(cachedItem, cachedItem.Tag as ItemInfo);
      }
      #endregion
      #region virtual protected void ItemAddedFromCache(ListViewItem item)
      /// <summary>
      /// Derived classes can override to modify newly added items before insert into the list.
      /// </summary>
      /// <param name="item"></param>
      virtual protected void ItemAddedFromCache(ListViewItem item)
      {
      }
      #endregion
      #endregion

      /// <summary>
      /// Internal ItemCollapsed event handler.
      /// </summary>
      /// <param name="item">The item that was collapsed.</param>
      #region virtual protected void OnAfterCollapse(object sender, TLViewCancelEventArgs e)
      virtual protected void OnAfterCollapse(object sender, TLViewCancelEventArgs e)
      {
      }
      #endregion
      #region virtual protected void OnBeforeCollapse(object sender, TLViewCancelEventArgs e)
      virtual protected void OnBeforeCollapse(object sender, TLViewCancelEventArgs e)
      {
      }
      #endregion
      #region virtual protected void OnAfterExpand(object sender, TLViewCancelEventArgs e)
      /// <summary>
      /// Internal ItemExpanded event handler.
      /// </summary>
      /// <param name="item">The item that was expanded.</param>
      virtual protected void OnAfterExpand(object sender, TLViewCancelEventArgs e)
      {
      }
      #endregion
      #region virtual protected void OnBeforeExpand(object sender, TLViewCancelEventArgs e)
      virtual protected void OnBeforeExpand(object sender, TLViewCancelEventArgs e)
      {
      }
      #endregion

      /// <summary>
      /// Handle the custom event when all children are removed
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      #region virtual protected void OnChildItemsRemoved(object sender, TLViewCancelEventArgs e)
      virtual protected void OnChildItemsRemoved(object sender, TLViewCancelEventArgs e)
      {
      }
      #endregion

      #region virtual protected void OnAfterCheckBoxStateChanged(object sender, CheckBoxStateChangedEventArgs e)
      virtual protected void OnAfterCheckBoxStateChanged(object sender, CheckBoxStateChangedEventArgs e)
      {
      }
      #endregion
      #region virtual protected void OnBeforeCheckBoxStateChanged(object sender, CheckBoxStateChangedEventArgs e)
      virtual protected void OnBeforeCheckBoxStateChanged(object sender, CheckBoxStateChangedEventArgs e)
      {
      }
      #endregion

      /// <summary>
      /// Internal checkbox state event handler for the RadioButton object
      /// </summary>
      /// <param name="value"></param>
      #region virtual protected void OnAfterRadioButtonStateChanged(object sender, RadioButtonStateChangedEventArgs e)
      virtual protected void OnAfterRadioButtonStateChanged(object sender, RadioButtonStateChangedEventArgs e)
      {
      }
      #endregion
      #region virtual protected void OnBeforeRadioButtonStateChanged(object sender, RadioButtonStateChangedEventArgs e)
      virtual protected void OnBeforeRadioButtonStateChanged(object sender, RadioButtonStateChangedEventArgs e)
      {
      }
      #endregion

      /// <summary>
      /// Need to handle the event of the header CheckBoxObject control
      /// </summary>
      #region virtual protected void OnAfterHdrCheckBoxStateChanged(object sender, CheckBoxStateChangedEventArgs e)
      virtual protected void OnAfterHdrCheckBoxStateChanged(object sender, CheckBoxStateChangedEventArgs e)
      {
      }
      #endregion
      #region virtual protected void OnBeforeHdrCheckBoxStateChanged(object sender, CheckBoxStateChangedEventArgs e)
      virtual protected void OnBeforeHdrCheckBoxStateChanged(object sender, CheckBoxStateChangedEventArgs e)
      {
      }
      #endregion

      //*************************************************************************
      // Header layout and saved properties
      //*************************************************************************
      /// <summary>
      /// The column layout as "width,order,hidden" per column, separated by ';'. A hidden column
      /// keeps the width it is shown again with.
      /// </summary>
      #region public string HeaderColumnsWidthProp
      [Category("Extended Properties"), Description("Column widths, order and hidden state.")]
      public string HeaderColumnsWidthProp
      {
         get { return m_headerColumnsWidthProp; }
         set { m_headerColumnsWidthProp = value; }
      }
      #endregion

      #region public int CountVisibleRows
      [Browsable(false)]
      public int CountVisibleRows
      {
         get
         {
            int rowHeight = Items.Count > 0 ? GetItemRect(0).Height : m_itemHeight;
            int top = (Items.Count > 0 && TopItem != null) ? TopItem.Bounds.Top : m_headerControlHeight;
            if (rowHeight <= 0)
               return 0;
            return Math.Max(0, (ClientSize.Height - HScrollBarHeight - top) / rowHeight);
         }
      }
      #endregion

      /// <summary>
      /// The registry subkey is the form and control name, taken once so that saving on dispose
      /// uses the same key as loading did. Without a control name nothing is stored.
      /// </summary>
      #region private string PropSubkey
      private string PropSubkey
      {
         get
         {
            if (m_propSubkey == null && !String.IsNullOrEmpty(Name))
            {
               Form form = FindForm();
               m_propSubkey = (form != null ? form.Name + "." : string.Empty) + Name;
            }
            return m_propSubkey;
         }
      }
      #endregion

      #region private void CreateHeaderControl()
      private void CreateHeaderControl()
      {
         bool created = false;
         if (m_headerControl == null)
         {
            m_headerControl = new HeaderControl(this);
            created = true;
         }
         if (IsHandleCreated && m_headerControl.Handle == IntPtr.Zero)
         {
            // LVM_GETHEADER
            m_hHeaderControl = new IntPtr(WinUserCall.SendMessage(Handle, 0x101F, 0, 0));
            if (m_hHeaderControl != IntPtr.Zero)
            {
               m_headerControl.AssignHandle(m_hHeaderControl);
               created = true;
            }
         }
         if (created)
         {
            SyncColumns();
            HeaderControlIntegral = m_headerControlIntegral;
         }
      }
      #endregion

      /// <summary>
      /// ColumnsEx passes each of its changes on to Columns (CopyColumns); a column added to or
      /// removed from Columns reaches ColumnsEx here.
      /// </summary>
      #region private void SyncColumns()
      private void SyncColumns()
      {
         bool same = Columns.Count == m_columns.Count;
         for (int i = 0; same && i < m_columns.Count; i++)
            same = Columns[i] == m_columns[i];
         if (same || m_copyingColumns)
            return;
         m_copyingColumns = true;
         m_columns.Clear();
         foreach (ColumnHeader column in Columns)
         {
            if (column is ColumnHeaderEx)
               m_columns.Add((ColumnHeaderEx)column);
         }
         m_copyingColumns = false;
      }
      #endregion

      #region private void CreateFilterControl()
      private void CreateFilterControl()
      {
         if (m_filterControl == null)
         {
            m_filterControl = new FilterControl();
            m_filterControl.ListView = this;
            m_filterControl.HideControl += new FilterCtrlHide(OnHideFilterControl);
            m_filterControl.SetFilterLabelText(m_defaultFilterColumns != null ? m_defaultFilterColumns : m_columns);
            m_filterControl.Visible = !m_filterControlHidden;
            this.Controls.Add(m_filterControl);

            OnFilterControlCreated(this);
            if (FilterControlCreated != null)
               FilterControlCreated(this);
         }
         m_filterControl.SetBounds(0, 0, ClientSize.Width, m_filterControl.Height);
      }
      #endregion

      /// <summary>
      /// Hides the filter bar, clearing its filter, or shows it again; the header height follows.
      /// </summary>
      #region private void OnHideFilterControl()
      private void OnHideFilterControl()
      {
         if (m_filterControl == null)
            return;

         m_filterControlHidden = !m_filterControlHidden;
         if (m_filterControlHidden && m_filterControl.FilterText.Length > 0)
         {
            m_filterControl.DoClearFilter();
            DoResetItems();
         }
         m_filterControl.Visible = !m_filterControlHidden;
         HeaderControlIntegral = m_headerControlIntegral;

         if (m_savePropWhenModified)
            SaveProp();
         this.Invalidate();
      }
      #endregion

      #region public string HeaderColumnsWidthPropToString()
      public string HeaderColumnsWidthPropToString()
      {
         StringBuilder sb = new StringBuilder();
         foreach (ColumnHeaderEx column in m_columns)
         {
            if (sb.Length > 0)
               sb.Append(';');
            sb.Append(column.Hidden ? column.WidthEx : column.Width).Append(',');
            sb.Append(column.DisplayIndex).Append(',');
            sb.Append(column.Hidden ? 1 : 0);
         }
         return sb.ToString();
      }
      #endregion

      /// <summary>
      /// Restores widths, order and hidden state from the registry, or from HeaderColumnsWidthProp
      /// when nothing is stored. A layout saved for another column count is ignored.
      /// </summary>
      #region private void GetHeaderProp()
      private void GetHeaderProp()
      {
         if (!m_designProp)
            return;

         string val = null;
         if (PropSubkey != null)
            Util.RegKey.GetProp(PROP_KEY, PropSubkey, "HeaderColumns", ref val);
         if (!String.IsNullOrEmpty(val))
            m_headerColumnsWidthProp = val;
         if (String.IsNullOrEmpty(m_headerColumnsWidthProp))
            return;

         string[] entries = m_headerColumnsWidthProp.Split(';');
         if (entries.Length != m_columns.Count)
            return;

         int[] order = new int[entries.Length];
         for (int i = 0; i < entries.Length; i++)
         {
            string[] parts = entries[i].Split(',');
            int width = int.Parse(parts[0]);
            bool hidden = parts[2] == "1";
            order[i] = int.Parse(parts[1]);
            m_columns[i].Hidden = hidden;
            m_columns[i].WidthEx = width;
            m_columns[i].Width = hidden ? 0 : width;
         }
         for (int pos = 0; pos < order.Length; pos++)
         {
            int index = Array.IndexOf(order, pos);
            if (index != -1 && m_columns[index].ListView == this)
               m_columns[index].DisplayIndex = pos;
         }
      }
      #endregion

      #region public void SaveHeaderProp()
      public void SaveHeaderProp()
      {
         if (!m_designProp)
            return;

         m_headerColumnsWidthProp = HeaderColumnsWidthPropToString();
         if (PropSubkey != null)
            Util.RegKey.SaveProp(PROP_KEY, PropSubkey, "HeaderColumns", m_headerColumnsWidthProp);
      }
      #endregion

      /// <summary>
      /// Restores the filter bar's hidden state and the sorted column.
      /// </summary>
      #region private void GetProp()
      private void GetProp()
      {
         if (!m_designProp || PropSubkey == null)
            return;

         string val = null;
         Util.RegKey.GetProp(PROP_KEY, PropSubkey, "FilterControlHidden", ref val);
         if (val != null && (val == "1") != m_filterControlHidden)
         {
            if (m_filterControl != null)
               OnHideFilterControl();
            else
               m_filterControlHidden = val == "1";
         }

         val = null;
         Util.RegKey.GetProp(PROP_KEY, PropSubkey, "SortColumn", ref val);
         if (!String.IsNullOrEmpty(val))
         {
            string[] parts = val.Split(',');
            int col = int.Parse(parts[0]);
            if (col >= 0 && col < m_columns.Count)
            {
               m_columns[col].SortOrder = (SortOrder)int.Parse(parts[1]);
               ListViewItemSorter = new ListViewExComparer(this, col, m_columns[col].SortOrder);
            }
         }
      }
      #endregion

      #region private void SaveProp()
      private void SaveProp()
      {
         if (!m_designProp || (!m_savePropWhenDestroyed && !m_savePropWhenModified) || PropSubkey == null)
            return;

         Util.RegKey.SaveProp(PROP_KEY, PropSubkey, "FilterControlHidden", m_filterControlHidden ? "1" : "0");
         SortOrder order = SortOrder.None;
         int col = GetSortedColumn(ref order);
         Util.RegKey.SaveProp(PROP_KEY, PropSubkey, "SortColumn", col == -1 ? string.Empty : col + "," + (int)order);
      }
      #endregion

      /// <summary>
      /// The header reports a column resize (-1 while tracking) or a column shown or hidden.
      /// </summary>
      #region public void HeaderLayoutChanged(int index)
      public void HeaderLayoutChanged(int index)
      {
         RemoveTextBox();
         if (index != -1)
         {
            ShowHideObjects();
            DoAutoSizeLastCol();
         }

         bool visible = HScrollBarVisible();
         if (visible != m_hScrollBarVisible)
         {
            m_hScrollBarVisible = visible;
            if (HScrollBarVisibleChanged != null)
               HScrollBarVisibleChanged();
         }
         this.Invalidate();
      }
      #endregion

      /// <summary>
      /// Sizes the column to its widest cell or its heading, as a divider double-click does.
      /// </summary>
      #region public void StretchColumnEx(int index, bool saveProp)
      public void StretchColumnEx(int index, bool saveProp)
      {
         if (index < 0 || index >= m_columns.Count || !m_headerControl.CanResize(index) || m_columns[index].Hidden)
            return;

         int width;
         using (Graphics g = CreateGraphics())
         {
            width = (int)g.MeasureString(m_columns[index].Text, m_headerControl.GetItemFont(index)).Width + 8;
            if (m_columns[index].SortOrder != SortOrder.None)
               width += 18;
            foreach (ListViewItem item in Items)
            {
               if (index >= item.SubItems.Count || IsExtendedItem(item))
                  continue;
               ObjectEx obj = GetObject(item.SubItems[index]);
               int w = (int)g.MeasureString(GetSubItemText(item, index), item.Font).Width + 8;
               if (obj != null)
                  w += obj.OffsetText;
               width = Math.Max(width, w);
            }
         }
         m_columns[index].Width = width;
         m_columns[index].WidthEx = width;
         HeaderLayoutChanged(index);
         if (saveProp)
            SaveHeaderProp();
      }
      #endregion

      /// <summary>
      /// The right-most visible column fills what the other visible columns leave of the width.
      /// </summary>
      #region private void DoAutoSizeLastCol()
      private void DoAutoSizeLastCol()
      {
         if (!m_autoSizeLastCol || m_columns.Count == 0)
            return;

         int last = -1;
         for (int i = 0; i < m_columns.Count; i++)
         {
            if (!m_columns[i].Hidden && (last == -1 || m_columns[i].DisplayIndex > m_columns[last].DisplayIndex))
               last = i;
         }
         if (last == -1)
            return;
         int width = ClientSize.Width - (VisibleColumnsWidth() - m_columns[last].Width);
         if (width > 0 && width != m_columns[last].Width)
            m_columns[last].Width = width;
      }
      #endregion

      /// <summary>
      /// The visible columns are scaled together to fill the width; the last one takes the rest.
      /// </summary>
      #region private void DoAutoSizeColumn()
      private void DoAutoSizeColumn()
      {
         if (!m_autoSizeColumn)
            return;

         int total = 0;
         int last = -1;
         for (int i = 0; i < m_columns.Count; i++)
         {
            if (!m_columns[i].Hidden)
            {
               total += m_columns[i].Width;
               last = i;
            }
         }
         if (total <= 0 || ClientSize.Width <= 0)
            return;

         int used = 0;
         for (int i = 0; i < last; i++)
         {
            if (!m_columns[i].Hidden)
            {
               m_columns[i].Width = m_columns[i].Width * ClientSize.Width / total;
               used += m_columns[i].Width;
            }
         }
         m_columns[last].Width = Math.Max(0, ClientSize.Width - used);
      }
      #endregion

      #region protected override void OnResize(EventArgs e)
      protected override void OnResize(EventArgs e)
      {
         base.OnResize(e);
         if (!IsHandleCreated)
            return;
         DoAutoSizeLastCol();
         DoAutoSizeColumn();
         if (m_filterControl != null)
            m_filterControl.Width = ClientSize.Width;
         SetInViewItemsIndices(false);
      }
      #endregion

      #region private ColumnHeaderEx FindCollapseExpandColumn()
      private ColumnHeaderEx FindCollapseExpandColumn()
      {
         foreach (ColumnHeaderEx column in m_columns)
         {
            if (column.CanCollapseExpand)
               return column;
         }
         return null;
      }
      #endregion

      #region private bool CollapseExpandColumnFound()
      private bool CollapseExpandColumnFound()
      {
         if (m_collapseExpandColumn == null)
            m_collapseExpandColumn = FindCollapseExpandColumn();
         return m_collapseExpandColumn != null;
      }
      #endregion

      #region private bool ListHasTextWrapIntegralHeightColumns()
      private bool ListHasTextWrapIntegralHeightColumns()
      {
         foreach (ColumnHeaderEx column in m_columns)
         {
            if (column.TextWrap && column.IntegralHeight)
               return true;
         }
         return false;
      }
      #endregion

      #region private int VisibleColumnsWidth()
      private int VisibleColumnsWidth()
      {
         int width = 0;
         foreach (ColumnHeaderEx column in m_columns)
         {
            if (!column.Hidden)
               width += column.Width;
         }
         return width;
      }
      #endregion

      #region public bool HScrollBarVisible()
      public bool HScrollBarVisible()
      {
         return VisibleColumnsWidth() > ClientSize.Width;
      }
      #endregion

      #region public bool VScrollBarVisible()
      public bool VScrollBarVisible()
      {
         if (Items.Count == 0)
            return false;
         int top = TopItem != null ? TopItem.Bounds.Top : m_headerControlHeight;
         return Items.Count * GetItemRect(0).Height > ClientSize.Height - top;
      }
      #endregion

      #region private void SetPageSize()
      private void SetPageSize()
      {
         m_visibleCount = CountVisibleRows;
         m_pageSize = Math.Max(m_visibleCount, m_pageSizeHint);
      }
      #endregion

      /// <summary>
      /// Marks the rows in view with ItemInfo.InView and raises InViewItemsChanged with the rows
      /// that came in and went out, when the range moved or forceChange is set.
      /// </summary>
      #region private void SetInViewItemsIndices(bool forceChange)
      private void SetInViewItemsIndices(bool forceChange)
      {
         if (!m_enableShowInView || !IsHandleCreated)
            return;

         int start = Items.Count > 0 && TopItem != null ? TopItem.Index : 0;
         int end = Math.Min(start + CountVisibleRows, Items.Count) - 1;
         if (!forceChange && start == m_inViewItemsStartIndex && end == m_inViewItemsEndIndex)
            return;

         for (int i = m_inViewItemsStartIndex; i <= m_inViewItemsEndIndex && i < Items.Count; i++)
         {
            ItemInfo itemInfo = Items[i].Tag as ItemInfo;
            if (itemInfo != null)
               itemInfo.InView = false;
         }
         for (int i = start; i <= end; i++)
         {
            ItemInfo itemInfo = Items[i].Tag as ItemInfo;
            if (itemInfo != null)
               itemInfo.InView = true;
         }

         InViewItemsChangedEventArgs e = new InViewItemsChangedEventArgs();
         e.StartIndexIn = start;
         e.EndIndexIn = end;
         e.StartIndexOut = m_inViewItemsStartIndex;
         e.EndIndexOut = m_inViewItemsEndIndex;
         e.ForceChange = forceChange;
         m_inViewItemsStartIndex = start;
         m_inViewItemsEndIndex = end;
         if (InViewItemsChanged != null)
            InViewItemsChanged(this, e);
      }
      #endregion

      /// <summary>
      /// Gives each row as many integral rows as its wrapped text-wrap cells need lines.
      /// </summary>
      #region private void InvalidateIntegralHeightItems()
      private void InvalidateIntegralHeightItems()
      {
         if (!IsHandleCreated || !ListHasTextWrapIntegralHeightColumns())
            return;

         SetRedraw(0);
         List<ListViewItem>[] marked = TakeMarkedRows();
         using (Graphics g = CreateGraphics())
         {
            for (int i = 0; i < Items.Count; i++)
            {
               ListViewItem item = Items[i];
               if (IsExtendedItem(item) || !(item.Tag is ItemInfo))
                  continue;
               int lines = 1;
               for (int col = 0; col < m_columns.Count && col < item.SubItems.Count; col++)
               {
                  ObjectEx obj = GetObject(item.SubItems[col]);
                  if (!m_columns[col].TextWrap || !m_columns[col].IntegralHeight || m_columns[col].Hidden ||
                      obj == null || !obj.TextWrap || obj.TextListCount == 0)
                     continue;
                  obj.Bounds = GetSubItemRect(i, col);
                  obj.FormatText(g, item.Font, m_antiAliasedText);
                  lines = Math.Max(lines, obj.LinkedFormattedObjectsCount);
               }
               SetIntegralChildItemCount(item, lines - 1);
               i += ((ItemInfo)item.Tag).IntegralChildItemCount;
            }
         }
         PutMarkedRows(marked);
         SetRedraw(1);
      }
      #endregion

      #region private void SetIntegralChildItemCount(ListViewItem item, int count)
      private void SetIntegralChildItemCount(ListViewItem item, int count)
      {
         ItemInfo itemInfo = (ItemInfo)item.Tag;
         // ItemInfo ties its Expanded to the integral rows; the tree's expand state stays as it is.
         bool expanded = itemInfo.Expanded;
         while (itemInfo.IntegralChildItemCount > count)
         {
            ListViewItem row = (ListViewItem)itemInfo.IntegralChildItems[itemInfo.IntegralChildItemCount - 1];
            itemInfo.RemoveIntegralChildItem(row);
            if (row.ListView == this)
               Items.Remove(row);
         }
         while (itemInfo.IntegralChildItemCount < count)
         {
            ListViewItem row = new ListViewItem(new string[Math.Max(1, Columns.Count)]);
            ItemInfo rowInfo = new ItemInfo();
            rowInfo.Style = ItemStyle.Integral;
            rowInfo.IntegralItemParent = item;
            row.Tag = rowInfo;
            Items.Insert(Items.IndexOf(item) + 1 + itemInfo.IntegralChildItemCount, row);
            itemInfo.AddIntegralChildItem(row);
         }
         itemInfo.Expanded = expanded;
      }
      #endregion

      //*************************************************************************
      // Row kinds and the tree
      //*************************************************************************
      #region private bool IsIntegralItem(ListViewItem item)
      private bool IsIntegralItem(ListViewItem item)
      {
         ItemInfo itemInfo = item.Tag as ItemInfo;
         return itemInfo != null && itemInfo.IntegralItemParent != null;
      }
      #endregion

      #region private ListViewItem GetIntegralItemParent(ListViewItem item)
      private ListViewItem GetIntegralItemParent(ListViewItem item)
      {
         ItemInfo itemInfo = item.Tag as ItemInfo;
         return itemInfo != null ? itemInfo.IntegralItemParent : null;
      }
      #endregion

      /// <summary>
      /// An integral row stands for the row it belongs to.
      /// </summary>
      #region private ListViewItem CheckIntegralItem(ListViewItem item)
      private ListViewItem CheckIntegralItem(ListViewItem item)
      {
         if (IsIntegralItem(item))
            return GetIntegralItemParent(item);
         return item;
      }
      #endregion

      #region private bool HasIntegralChildItems(ListViewItem item)
      private bool HasIntegralChildItems(ListViewItem item)
      {
         ItemInfo itemInfo = item.Tag as ItemInfo;
         return itemInfo != null && itemInfo.IntegralChildItemCount > 0;
      }
      #endregion

      #region private void ClearIntegralChildItems(ListViewItem item)
      private void ClearIntegralChildItems(ListViewItem item)
      {
         if (HasIntegralChildItems(item))
            SetIntegralChildItemCount(item, 0);
      }
      #endregion

      #region private int GetItemIntegralHeight(ListViewItem item, ItemInfo itemInfo)
      private int GetItemIntegralHeight(ListViewItem item, ItemInfo itemInfo)
      {
         if (itemInfo == null || itemInfo.IntegralChildItemCount == 0)
            return 0;
         return itemInfo.IntegralChildItemCount * item.Bounds.Height;
      }
      #endregion

      /// <summary>
      /// The rectangle of a row together with its integral rows, from an integral row or its owner.
      /// </summary>
      #region private Rectangle GetIntegralItemRect(ListViewItem item)
      private Rectangle GetIntegralItemRect(ListViewItem item)
      {
         ListViewItem parent = CheckIntegralItem(item);
         Rectangle rc = parent.Bounds;
         rc.Height += GetItemIntegralHeight(parent, parent.Tag as ItemInfo);
         return rc;
      }
      #endregion

      /// <summary>
      /// A row and its integral rows are selected together.
      /// </summary>
      #region private void DoSelectIntegralItems(ListViewItem item, bool isSelected)
      private void DoSelectIntegralItems(ListViewItem item, bool isSelected)
      {
         ListViewItem parent = CheckIntegralItem(item);
         ItemInfo itemInfo = parent.Tag as ItemInfo;
         if (itemInfo == null || itemInfo.IntegralChildItemCount == 0)
            return;

         m_integralItemSelectionChanging = true;
         if (parent.Selected != isSelected)
            parent.Selected = isSelected;
         foreach (ListViewItem row in itemInfo.IntegralChildItems)
         {
            if (row.ListView == this && row.Selected != isSelected)
               row.Selected = isSelected;
         }
         m_integralItemSelectionChanging = false;
         this.Invalidate(GetIntegralItemRect(parent));
      }
      #endregion

      #region private bool IsCategoryItem(ListViewItem item)
      private bool IsCategoryItem(ListViewItem item)
      {
         ItemInfo itemInfo = item.Tag as ItemInfo;
         return itemInfo != null && itemInfo.Style == ItemStyle.Category;
      }
      #endregion

      /// <summary>
      /// Category, separator and integral rows are not data rows.
      /// </summary>
      #region private bool IsExtendedItem(ListViewItem item)
      private bool IsExtendedItem(ListViewItem item)
      {
         ItemInfo itemInfo = item.Tag as ItemInfo;
         return itemInfo != null &&
                (itemInfo.Style == ItemStyle.Category ||
                 itemInfo.Style == ItemStyle.Separator ||
                 itemInfo.IntegralItemParent != null);
      }
      #endregion

      #region private bool ItemEnabled(ListViewItem item)
      private bool ItemEnabled(ListViewItem item)
      {
         ItemInfo itemInfo = item.Tag as ItemInfo;
         return itemInfo == null || itemInfo.Enabled;
      }
      #endregion

      /// <summary>
      /// False for a collapsed row, whose child rows are not in Items.
      /// </summary>
      #region public bool GetItemExpandState(ListViewItem item)
      public bool GetItemExpandState(ListViewItem item)
      {
         ItemInfo itemInfo = item.Tag as ItemInfo;
         return itemInfo == null || itemInfo.Expanded;
      }
      #endregion

      /// <summary>
      /// Expands a row, inserting its child rows (and their expanded children) after it, or
      /// collapses it, taking them out. Before/AfterExpand and Before/AfterCollapse are raised; a
      /// Before handler can cancel.
      /// </summary>
      #region public void SetItemExpandState(ListViewItem item, bool expand)
      public void SetItemExpandState(ListViewItem item, bool expand)
      {
         ItemInfo itemInfo = item.Tag as ItemInfo;
         if (itemInfo == null || itemInfo.ChildItemCount == 0 || itemInfo.Expanded == expand)
            return;

         TLViewCancelEventArgs e = new TLViewCancelEventArgs();
         e.Item = item;
         if (CollapseExpandColumnFound() && m_collapseExpandColumn.Index >= 0 && m_collapseExpandColumn.Index < item.SubItems.Count)
            e.TextObject = GetObject(item.SubItems[m_collapseExpandColumn.Index]);
         if (expand)
         {
            OnBeforeExpand(this, e);
            if (BeforeExpand != null)
               BeforeExpand(this, e);
         }
         else
         {
            OnBeforeCollapse(this, e);
            if (BeforeCollapse != null)
               BeforeCollapse(this, e);
         }
         if (e.Cancel)
            return;

         RemoveTextBox();
         SetRedraw(0);
         itemInfo.Expanded = expand;
         if (item.ListView == this)
         {
            List<ListViewItem>[] marked = TakeMarkedRows();
            if (expand)
               InsertChildItems(item, Items.IndexOf(item) + 1 + itemInfo.IntegralChildItemCount);
            else
               RemoveChildItems(item);
            PutMarkedRows(marked);
         }
         SetRedraw(1);
         ShowHideObjects();

         if (expand)
         {
            OnAfterExpand(this, e);
            if (AfterExpand != null)
               AfterExpand(this, e);
         }
         else
         {
            OnAfterCollapse(this, e);
            if (AfterCollapse != null)
               AfterCollapse(this, e);
         }
      }
      #endregion

      #region private int InsertChildItems(ListViewItem item, int index)
      private int InsertChildItems(ListViewItem item, int index)
      {
         ItemInfo itemInfo = (ItemInfo)item.Tag;
         foreach (ListViewItem child in itemInfo.ChildItems)
         {
            if (child.ListView == null)
               Items.Insert(index, child);
            index = Items.IndexOf(child) + 1;
            ItemInfo childInfo = child.Tag as ItemInfo;
            if (childInfo != null)
            {
               for (int i = 0; i < childInfo.IntegralChildItemCount; i++, index++)
               {
                  if (((ListViewItem)childInfo.IntegralChildItems[i]).ListView == null)
                     Items.Insert(index, (ListViewItem)childInfo.IntegralChildItems[i]);
               }
               if (childInfo.Expanded && childInfo.ChildItemCount > 0)
                  index = InsertChildItems(child, index);
            }
         }
         return index;
      }
      #endregion

      #region private void RemoveChildItems(ListViewItem item)
      private void RemoveChildItems(ListViewItem item)
      {
         ItemInfo itemInfo = (ItemInfo)item.Tag;
         foreach (ListViewItem child in itemInfo.ChildItems)
         {
            ItemInfo childInfo = child.Tag as ItemInfo;
            if (childInfo != null && childInfo.ChildItemCount > 0)
               RemoveChildItems(child);
            foreach (ListViewItem.ListViewSubItem subItem in child.SubItems)
            {
               ObjectEx obj = GetObject(subItem);
               if (obj != null && obj.HasControl)
                  obj.ShowControl(false);
            }
            if (child.ListView == this)
            {
               child.Selected = false;
               for (int i = 0; childInfo != null && i < childInfo.IntegralChildItemCount; i++)
                  Items.Remove((ListViewItem)childInfo.IntegralChildItems[i]);
               Items.Remove(child);
            }
         }
      }
      #endregion

      //*************************************************************************
      // Objects in cells
      //*************************************************************************
      #region public ObjectEx GetObject(ListViewItem.ListViewSubItem subItem)
      public ObjectEx GetObject(ListViewItem.ListViewSubItem subItem)
      {
         ListViewSubItemEx subItemEx = subItem as ListViewSubItemEx;
         return subItemEx != null ? subItemEx.Object : null;
      }
      #endregion

      /// <summary>
      /// Puts an object into a cell; the subitem must be a ListViewSubItemEx. The list becomes the
      /// object's owner and passes on its check box clicks.
      /// </summary>
      #region public void AddObject(ListViewItem.ListViewSubItem subItem, ObjectEx obj)
      public void AddObject(ListViewItem.ListViewSubItem subItem, ObjectEx obj)
      {
         ((ListViewSubItemEx)subItem).Object = obj;
         obj.Owner = this;

         CheckBoxObject checkBoxObject = obj as CheckBoxObject;
         if (checkBoxObject != null)
         {
            checkBoxObject.CheckBoxClicked -= new CheckBoxClickedEventHandler(OnCheckBoxObjectClicked);
            checkBoxObject.CheckBoxClicked += new CheckBoxClickedEventHandler(OnCheckBoxObjectClicked);
         }
      }
      #endregion

      #region public void RemoveObject(ListViewItem.ListViewSubItem subItem)
      public void RemoveObject(ListViewItem.ListViewSubItem subItem)
      {
         ListViewSubItemEx subItemEx = subItem as ListViewSubItemEx;
         if (subItemEx == null || subItemEx.Object == null)
            return;

         ObjectEx obj = subItemEx.Object;
         if (obj == m_mouseOverObj)
            ResetMouseOverObject();
         // A cached object still serves the cached row, so it keeps its handler.
         if (!obj.Cached && obj is CheckBoxObject)
            ((CheckBoxObject)obj).CheckBoxClicked -= new CheckBoxClickedEventHandler(OnCheckBoxObjectClicked);
         subItemEx.Object = null;
      }
      #endregion

      #region private void OnCheckBoxObjectClicked(object sender)
      private void OnCheckBoxObjectClicked(object sender)
      {
         OnCheckBoxClicked(sender as CheckBoxObject);
         if (CheckBoxClicked != null)
            CheckBoxClicked(sender);
      }
      #endregion

      /// <summary>
      /// Objects of hidden columns and of rows out of view are hidden, the others shown, except
      /// while the list scrolls horizontally.
      /// </summary>
      #region private void ShowHideObjects()
      private void ShowHideObjects()
      {
         if (m_headerControl == null || !IsHandleCreated)
            return;

         int top = TopItem != null ? TopItem.Index : 0;
         int bottom = top + CountVisibleRows + 1;
         for (int i = 0; i < Items.Count; i++)
         {
            ListViewItem item = Items[i];
            for (int col = 0; col < item.SubItems.Count; col++)
            {
               ObjectEx obj = GetObject(item.SubItems[col]);
               if (obj == null)
                  continue;
               bool show = !m_horzPosChanging && !m_headerControl.Hidden(col) && i >= top && i <= bottom;
               if (obj.HasControl)
                  obj.ShowControl(show);
               if (!show)
                  obj.Visible = false;
            }
         }
      }
      #endregion

      #region private void ShowObjects(bool show)
      private void ShowObjects(bool show)
      {
         foreach (ListViewItem item in Items)
         {
            foreach (ListViewItem.ListViewSubItem subItem in item.SubItems)
            {
               ObjectEx obj = GetObject(subItem);
               if (obj == null)
                  continue;
               if (obj.HasControl)
                  obj.ShowControl(show);
               obj.Visible = show;
            }
         }
      }
      #endregion

      #region private void ResetMouseOverObject()
      private void ResetMouseOverObject()
      {
         if (m_mouseOverObj != null)
         {
            m_resettingMouseOver = true;
            m_mouseOverObj.ResetMouseOver();
            m_mouseOverObj.Invalidate(true);
            m_mouseOverObj = null;
            m_inlineEditHintIndex = -1;
            m_resettingMouseOver = false;
         }
      }
      #endregion

      #region private void ResetMouseOverSubItem()
      private void ResetMouseOverSubItem()
      {
         if (m_mouseOverSubItem != null)
         {
            m_mouseOverSubItem = null;
            m_inlineEditHintIndex = -1;
            this.Invalidate();
         }
      }
      #endregion

      /// <summary>
      /// The text shown in a cell: its object's first text, else the subitem text.
      /// </summary>
      #region private string GetSubItemText(ListViewItem item, int col)
      private string GetSubItemText(ListViewItem item, int col)
      {
         if (col < 0 || col >= item.SubItems.Count)
            return string.Empty;
         ObjectEx obj = GetObject(item.SubItems[col]);
         if (obj != null && obj.TextListCount > 0)
            return obj.TextList[0] != null ? obj.TextList[0] : string.Empty;
         return item.SubItems[col].Text;
      }
      #endregion

      /// <summary>
      /// Writes a new value into a cell and its object, keeping the cached copy in step.
      /// </summary>
      #region private void SetSubItemText(ListViewItem item, int col, string text)
      private void SetSubItemText(ListViewItem item, int col, string text)
      {
         ObjectEx obj = GetObject(item.SubItems[col]);
         if (obj != null && obj.TextListCount > 0)
            obj.TextList[0] = text;
         item.SubItems[col].Text = text;
         UpdateCachedSubItem(item, col);
         if (item.ListView == this)
            this.Invalidate(item.Bounds);
      }
      #endregion

      //*************************************************************************
      // Ellipsis button
      //*************************************************************************
      #region private void RemoveEllipsisTextBoxButton()
      private void RemoveEllipsisTextBoxButton()
      {
         if (m_ellipsisTextBoxButton != null)
         {
            m_ellipsisTextBoxButton.Click -= new EventHandler(OnEllipsisTextBoxButtonClick);
            Font font = m_ellipsisTextBoxButton.Font;
            m_ellipsisTextBoxButton.Parent = null;
            m_ellipsisTextBoxButton.Dispose();
            font.Dispose();
            m_ellipsisTextBoxButton = null;
         }
      }
      #endregion

      /// <summary>
      /// True when the cell is an editable ellipsis cell of an enabled data row.
      /// </summary>
      #region private bool EllipsisTextBoxButtonActive(ListViewItem item, int col)
      private bool EllipsisTextBoxButtonActive(ListViewItem item, int col)
      {
         if (item == null || col < 0 || col >= m_columns.Count || col >= item.SubItems.Count)
            return false;
         ObjectEx obj = GetObject(item.SubItems[col]);
         return m_columns[col].TextBoxType == TextBoxType.EllipsisTextBox && m_columns[col].CanEdit &&
                ItemEnabled(item) && !IsExtendedItem(item) && (obj == null || !obj.Disabled);
      }
      #endregion

      /// <summary>
      /// Raises EllipsisTextBoxEdit for the selected cell; the text a handler leaves is written
      /// back unless it cancels.
      /// </summary>
      #region private void OnEllipsisTextBoxButtonClick(object sender, EventArgs e)
      private void OnEllipsisTextBoxButtonClick(object sender, EventArgs e)
      {
         ListViewItem item = GetSelectedItem();
         int col = m_colIndex;
         if (!EllipsisTextBoxButtonActive(item, col))
            return;

         EllipsisTextBoxEditEventArgs args = new EllipsisTextBoxEditEventArgs();
         args.Item = item;
         args.SubItem = item.SubItems[col];
         args.ColumnIndex = col;
         args.Text = GetSubItemText(item, col);
         OnEllipsisTextBoxEdit(this, args);
         if (EllipsisTextBoxEdit != null)
            EllipsisTextBoxEdit(this, args);
         if (!args.Cancel && args.Text != GetSubItemText(item, col))
            SetSubItemText(item, col, args.Text);
      }
      #endregion

      //*************************************************************************
      // Check boxes and radio buttons
      //*************************************************************************
      /// <summary>
      /// Toggles a cell check box: Before/AfterCheckBoxStateChanged are raised (Before can cancel),
      /// the new state goes to the other selected rows when ApplyMultiSelectionChanges is on, and
      /// to child and parent rows when PropagateCheckboxStates is on.
      /// </summary>
      #region private void DoCheckBoxClicked(ListViewItem item, int col)
      private void DoCheckBoxClicked(ListViewItem item, int col)
      {
         CheckBoxObject checkBox = GetObject(item.SubItems[col]) as CheckBoxObject;
         if (checkBox == null || checkBox.Disabled)
            return;

         CheckBoxStateChangedEventArgs e = new CheckBoxStateChangedEventArgs();
         e.Object = checkBox;
         e.Item = item;
         e.State = checkBox.CheckBoxState == CheckBoxState.Checked ? CheckBoxState.UnChecked : CheckBoxState.Checked;
         OnBeforeCheckBoxStateChanged(this, e);
         if (BeforeCheckBoxStateChanged != null)
            BeforeCheckBoxStateChanged(this, e);
         if (e.Cancel)
            return;

         SetCheckBoxState(item, col, e.State);
         if (m_applyMultiSelectionChanges && item.Selected)
         {
            foreach (ListViewItem selected in SelectedItems)
            {
               if (selected != item && !IsExtendedItem(selected))
                  SetCheckBoxState(selected, col, e.State);
            }
         }

         OnAfterCheckBoxStateChanged(this, e);
         if (AfterCheckBoxStateChanged != null)
            AfterCheckBoxStateChanged(this, e);
         OnCheckBoxObjectClicked(checkBox);
         this.Invalidate();
      }
      #endregion

      #region private void SetCheckBoxState(ListViewItem item, int col, CheckBoxState state)
      private void SetCheckBoxState(ListViewItem item, int col, CheckBoxState state)
      {
         CheckBoxObject checkBox = col < item.SubItems.Count ? GetObject(item.SubItems[col]) as CheckBoxObject : null;
         if (checkBox == null || checkBox.Disabled)
            return;
         checkBox.CheckBoxState = state;
         UpdateCachedSubItem(item, col);

         if (!m_propagateCheckboxStates)
            return;
         ItemInfo itemInfo = item.Tag as ItemInfo;
         if (itemInfo == null)
            return;
         if (itemInfo.ChildItemCount > 0)
         {
            foreach (ListViewItem child in itemInfo.ChildItems)
            {
               SetChildCheckBoxState(child, col, state);
            }
         }
         UpdateParentCheckBoxState(itemInfo.ParentItem, col);
      }
      #endregion

      #region private void SetChildCheckBoxState(ListViewItem item, int col, CheckBoxState state)
      private void SetChildCheckBoxState(ListViewItem item, int col, CheckBoxState state)
      {
         CheckBoxObject checkBox = col < item.SubItems.Count ? GetObject(item.SubItems[col]) as CheckBoxObject : null;
         if (checkBox != null && !checkBox.Disabled)
            checkBox.CheckBoxState = state;
         ItemInfo itemInfo = item.Tag as ItemInfo;
         if (itemInfo != null && itemInfo.ChildItemCount > 0)
         {
            foreach (ListViewItem child in itemInfo.ChildItems)
            {
               SetChildCheckBoxState(child, col, state);
            }
         }
      }
      #endregion

      /// <summary>
      /// A parent is checked when all its children are, unchecked when none is, else tri-state.
      /// </summary>
      #region private void UpdateParentCheckBoxState(ListViewItem parent, int col)
      private void UpdateParentCheckBoxState(ListViewItem parent, int col)
      {
         while (parent != null)
         {
            ItemInfo parentInfo = parent.Tag as ItemInfo;
            CheckBoxObject checkBox = col < parent.SubItems.Count ? GetObject(parent.SubItems[col]) as CheckBoxObject : null;
            if (parentInfo == null || checkBox == null || checkBox.Disabled)
               return;
            int checkedCount = 0;
            int uncheckedCount = 0;
            foreach (ListViewItem child in parentInfo.ChildItems)
            {
               CheckBoxObject childBox = col < child.SubItems.Count ? GetObject(child.SubItems[col]) as CheckBoxObject : null;
               if (childBox == null)
                  continue;
               if (childBox.CheckBoxState == CheckBoxState.Checked || childBox.CheckBoxState == CheckBoxState.CheckedDisabled)
                  checkedCount++;
               else if (childBox.CheckBoxState == CheckBoxState.UnChecked || childBox.CheckBoxState == CheckBoxState.Disabled)
                  uncheckedCount++;
               else
                  checkedCount = uncheckedCount = 1;
            }
            if (checkedCount > 0 && uncheckedCount > 0)
               checkBox.CheckBoxState = CheckBoxState.TriState;
            else if (checkedCount > 0)
               checkBox.CheckBoxState = CheckBoxState.Checked;
            else if (uncheckedCount > 0)
               checkBox.CheckBoxState = CheckBoxState.UnChecked;
            parent = parentInfo.ParentItem;
         }
      }
      #endregion

      /// <summary>
      /// A click on a checkbox column's header checks or unchecks the whole column.
      /// </summary>
      #region private void DoCheckboxColumnClicked(int col)
      private void DoCheckboxColumnClicked(int col)
      {
         CheckBoxState state = m_headerControl.GetCheckBoxState(col) == CheckBoxState.Checked ? CheckBoxState.UnChecked : CheckBoxState.Checked;
         CheckBoxStateChangedEventArgs e = new CheckBoxStateChangedEventArgs();
         e.Object = m_headerControl.GetTagEx(col);
         e.State = state;
         OnBeforeHdrCheckBoxStateChanged(this, e);
         if (BeforeHdrCheckBoxStateChanged != null)
            BeforeHdrCheckBoxStateChanged(this, e);
         if (e.Cancel)
            return;

         m_headerControl.SetCheckBoxState(col, e.State);
         foreach (ListViewItem item in GetItemsToExport())
         {
            if (!IsExtendedItem(item) && ItemEnabled(item))
            {
               CheckBoxObject checkBox = col < item.SubItems.Count ? GetObject(item.SubItems[col]) as CheckBoxObject : null;
               if (checkBox != null && !checkBox.Disabled)
               {
                  checkBox.CheckBoxState = e.State;
                  UpdateCachedSubItem(item, col);
               }
            }
         }

         OnAfterHdrCheckBoxStateChanged(this, e);
         if (AfterHdrCheckBoxStateChanged != null)
            AfterHdrCheckBoxStateChanged(this, e);
         WinUserCall.InvalidateRect(m_hHeaderControl, IntPtr.Zero, 1);
         this.Invalidate();
      }
      #endregion
	}
#endregion

#region ListViewSubItemEx : class
   /// <summary>
   /// A subitem that carries the object drawn in its cell.
   /// </summary>
   public class ListViewSubItemEx : ListViewItem.ListViewSubItem
   {
      private ObjectEx m_object;

      public ListViewSubItemEx()
      {
      }

      /// <summary>
      /// Copies the text, colors, font and tag; the copy shares the source's object.
      /// </summary>
      public ListViewSubItemEx(ListViewSubItemEx subItem)
      {
         Text = subItem.Text;
         Name = subItem.Name;
         ForeColor = subItem.ForeColor;
         BackColor = subItem.BackColor;
         Font = subItem.Font;
         Tag = subItem.Tag;
         m_object = subItem.m_object;
      }

      public ObjectEx Object
      {
         get { return m_object; }
         set { m_object = value; }
      }
   }
#endregion
}

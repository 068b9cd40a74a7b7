/*
 * Extends the WinForms ListView with a details-view grid that has a header tooltip window, its own
 * fonts and styles, and a background loader that fills rows through the UI thread. The constructor
 * fixes the view mode and sets up the header tooltip. OnHandleCreated sets up the fonts, tooltip,
 * header control and stored properties each time the window handle is made, and Dispose releases
 * them again. The loader is a handshake: InitAddItems creates the delegates and the stop/stopped
 * events, StartAddItems clears the list and starts a worker thread, the worker calls AddItemData
 * and polls AddItemsStopped, and StopAddItems signals it and waits. Row removal detaches each
 * row's objects, child rows and parent links and clears cached references before the rows leave
 * Items.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Drawing;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Threading;


namespace EvteTo.CustomControls
{
   /// <summary>
   /// A list view control with new features.
	/// </summary>
   public partial class ListViewEx : ListView, VimListView
   {
      #region Public Events

      public event ListViewEventHandler AfterSelect;
      public event ListViewCancelEventHandler BeforeSelect;
      public event ListViewEditEventHandler ValidateEditValue;
      public event ListViewEditEventHandler BeginEdit;
      public event ListViewEditEventHandler EndEdit;
      public event ListViewEditEventHandler AfterEndEdit;
      public event ContextMenuEventHandler ShowingContextMenu;
      public event HScrollBarVisibleChangedEventHandler HScrollBarVisibleChanged;
      public event InViewItemsChangedEventHandler InViewItemsChanged;
      public event TLViewClickedEventHandler BeforeCollapse;
      public event TLViewClickedEventHandler AfterCollapse;
      public event TLViewClickedEventHandler BeforeExpand;
      public event TLViewClickedEventHandler AfterExpand;
      public event TLViewChildItemsRemovedEventHandler ChildItemsRemoved;
      public event ImageClickedEventHandler ImageClicked;
      public event CheckBoxClickedEventHandler CheckBoxClicked;
      public event DoRefreshEventHandler DoRefreshList;
      public event CheckBoxStateChangedEventHandler BeforeCheckBoxStateChanged;
      public event CheckBoxStateChangedEventHandler AfterCheckBoxStateChanged;
      public event RadioButtonStateChangedEventHandler BeforeRadioButtonStateChanged;
      public event RadioButtonStateChangedEventHandler AfterRadioButtonStateChanged;
      public event CBSelectedIndexChangedEventHandler CBSelectedIndexChanged;
      public event CBSelectedChangedCommitedEventHandler CBSelectedChangedCommited;
      public event BeforeInlineEditHintEventHandler BeforeInlineEditHint;
      public event BeforeInlineEditHintTypeEventHandler BeforeInlineEditHintType;
      public event DisplayMessageEventHandler DisplayMsg;
      public event CheckBoxStateChangedEventHandler BeforeHdrCheckBoxStateChanged;
      public event CheckBoxStateChangedEventHandler AfterHdrCheckBoxStateChanged;
      public event EllipsisTextBoxEditEventHandler EllipsisTextBoxEdit;
      public event FilterControlCreatedEventHandler FilterControlCreated;
      /// <summary>
      /// Raised by RemoveItem around a single removal when fireEvents is set; both receive the same
      /// reused event data object.
      /// </summary>
      public event ItemRemovedEventHandler BeforeItemRemoved;
      public event ItemRemovedEventHandler AfterItemRemoved;
      /// <summary>
      /// Raised after Items.Clear when RemoveItems is asked to fire events, or after a RemoveItem
      /// that leaves the list empty.
      /// </summary>
      public event AllItemsRemovedEventHandler AllItemsRemoved;
      public event EventHandler FilteringCompleted;
      public event ItemSelectionChangedExEventHandler ItemSelectionChangedEx;
      public event BeforeAddClipboardContextMenuEventHandler BeforeAddClipboardContextMenu;
      public event ListViewLoadingChanged LoadingChanged;
      /// <summary>
      /// Raised by every SetRedraw call that gets past the m_enableSetRedraw check, with each row
      /// paired with its tag, null, and whether drawing is being turned back on.
      /// </summary>
      public event VimListView_BeginInvoke VimListView_BeginInvoke;

      #endregion


      #region Public Member Variables

      /// <summary>
      /// Columns are kept here and mirrored into the base Columns collection by CopyColumns
      /// whenever this collection reports a change.
      /// </summary>
      public EvteTo.CustomControls.ColumnHeaderCollection m_columns;

      #endregion


      #region Member Variables

      private int m_gapTop;
      private int m_dx;
      private int m_dy;
      private int m_cxPrev;
      private int m_cyPrev;
      private int m_defaultImageColumn;

      protected bool m_autoResizeVertical;
      protected bool m_updatingItem;
      protected bool m_scrolling;

      protected object m_textBoxTag;
      protected Keys m_textBoxKeyData;
      protected ListViewItem m_textBoxItem;
      protected ListViewItem.ListViewSubItem m_textBoxSubItem;
      /// <summary>
      /// Index of the cell being edited inline; -1 while no editor is open.
      /// </summary>
      protected int m_textBoxIndex = -1;

      private int m_virtualTopItemIndex;
      private int m_inViewItemsStartIndex;
      private int m_inViewItemsEndIndex;
      private int m_visibleCount;
      private int m_pageSize;
      private int m_pageSizeHint;

      private bool m_disposing;
      private bool m_horzPosChanging;
      private bool m_antiAliasedText;
      private bool m_insertItems;
      private bool m_autoSizeLastCol;
      private bool m_autoSizeColumn;
      private bool m_savePropWhenDestroyed;
      private bool m_endDrag;
      private bool m_endTrack;
      private bool m_escapeEdit;
      private bool m_integralHeight;
      private bool m_enableDelete;
      private bool m_defaultShowFiltering;
      /// <summary>
      /// Loading state; m_loadingTimer animates m_loadingProgress while it runs.
      /// </summary>
      private bool m_loading;
      private bool m_firstRowWasSelected;
      private bool m_cacheFilteredItems;
      private bool m_enableSubitemSelection;
      private bool m_drawGrid;
      private bool m_copyingColumns;
      /// <summary>
      /// True only while RemoveItemsInternal detaches and clears every row.
      /// </summary>
      private bool m_removingItems;
      private bool m_showInViewColor;
      private bool m_enableShowInView;
      private bool m_enableShowInViewColor;
      /// <summary>
      /// While true, RemoveItem leaves the row's entry in the cache of filtered items.
      /// </summary>
      private bool m_filtering;
      private bool m_removingChildItems;
      private bool m_resettingMouseOver;
      private bool m_hasEmbeddedControls;
      private bool m_applyMultiSelectionChanges;
      private bool m_showingContextMenu;
      private bool m_showLines;
      private bool m_processingMultiSelect;
      private bool m_matrixView;
      private bool m_hasFilterControl;
      private bool m_comboBoxAutoSuggest;
      private bool m_integralItemSelectionChanging;
      private bool m_delayItemSelectionChangedEvent;
      private bool m_fromMouse;
      private bool m_filterControlHidden;
      /// <summary>
      /// True between SetRedraw(0) and the matching SetRedraw(1), so BeginUpdate and EndUpdate are
      /// each called once however many times SetRedraw repeats.
      /// </summary>
      private bool m_settingRedraw;
      private bool m_copyingToClipboard;
      private bool m_alwaysFireBeforeAfterSelectEvent;
      private bool m_scrollingDown;
      private bool m_populatingListComplete;
      private bool m_delaySorting;
      private bool m_singleSelect;
      private bool m_hScrollBarVisible;

      private Font m_loadingFont;
      private Font m_categoryFont;
      private Font m_headerFont;
      // The GDI font the header window draws with; WM_SETFONT does not copy it.
      private IntPtr m_headerHFont = IntPtr.Zero;

      private int m_headerControlHeight = 17;
      private int m_itemIndex = -1;
      /// <summary>
      /// Row height in pixels; OnHandleCreated uses it as the size of the placeholder image list
      /// when no SmallImageList is set.
      /// </summary>
      private int m_itemHeight = 17;
      private int m_colIndex = -1;
      private int m_maxLengthInlineEditing = 80;
      private int m_offsetText = -1;
      private int m_inlineEditHintIndex = -1;
      private int m_defaultImageColumnIndex = -1;
      private int m_defaultInlineEditColumnIndex = -1;
      private int m_headerControlIntegral = 1;
      private int m_flatColumnIndex = -1;
      private int m_verticalScrollPos = -1;
      private int m_verticalScrollPosStart = -1;

      private bool m_useHeaderFont = true;
      private bool m_enableItemSelection = true;
      private bool m_designProp = true;
      private bool m_savePropWhenModified = true;
      private bool m_enableSetRedraw = true;
      private bool m_enableRename = true;
      private bool m_enableDrag = true;
      private bool m_enableContextMenu = true;
      /// <summary>
      /// Chooses user painting with double buffering in OnHandleCreated; when false those styles
      /// are cleared and the default font is replaced unless OwnerDraw is set.
      /// </summary>
      private bool m_doubleBuffer = true;
      private bool m_newSelection = true;
      private bool m_centerDraw = true;
      private bool m_initialExpandState = true;
      private bool m_changeSelectionOnRightClick = true;
      private bool m_useInitialExpandState = true;
      private bool m_propagateCheckboxStates = true;
      private bool m_canShowHeaderContextMenu = true;
      private bool m_removeSelectionOnClick = true;
      private bool m_topLevelContextMenu = true;
      private bool m_enableClipboardCopying = true;
      private bool m_canSelectColumn = true;
      private bool m_canSelectSubItem = true;
      private bool m_useDefaultLinkColor = true;

      private string m_displayMessage = string.Empty;
      /// <summary>
      /// Animated suffix for the loading text; cycles through zero to three dots on each timer
      /// tick.
      /// </summary>
      private string m_loadingProgress = string.Empty;
      private string m_headerColumnsWidthProp = string.Empty;
      private string m_propSubkey;

      private Color m_sortedColumnBackColor = Color.Empty;

      private IntPtr m_hHeaderControl = IntPtr.Zero;
      private Rectangle m_rcClip = Rectangle.Empty;
      private Rectangle m_rcClipEx = Rectangle.Empty;

      private ArrayList m_virtualItems = new ArrayList();

      #endregion


      #region Member Variables (Create with Delegate)

      private TextBoxEx m_textBox;
      private Button m_ellipsisTextBoxButton;
      private ComboBoxEx m_comboBox;
      private ToolTipEx m_tooltip;
      private IntPtr m_headerToolTipHandle;
      private HeaderControl m_headerControl;

      #endregion


      #region Private Constants

      /// <summary>
      /// Window class name of the common-controls tooltip, used to create the header tooltip
      /// window.
      /// </summary>
      private const string TOOLTIPS_CLASS = "tooltips_class32";
      private const int ELLIPSIS_BUTTON_WIDTH = 17;
      private const string ELLIPSIS_FONT_NAME = "Arial";
      private const float ELLIPSIS_FONT_SIZE = 5f;
      private const int FILTER_CONTROL_INTEGRAL = 2;
      private const int FILTER_CONTROL_HEIGHT_EX = 2;
      private const int TREE_INDENT = 16;
      private const string PROP_KEY = @"Software\EvteTo\CustomControls\ListViewEx";

      #endregion


      #region Private Member Variables

      private EvteTo.CustomControls.ColumnHeaderCollection m_defaultFilterColumns;
      private System.Windows.Forms.Timer m_loadingTimer;
      private EvteTo.CustomControls.Win32.HitTestSizing m_hitTestSizing;
      /// <summary>
      /// Rows kept by the cache; RemoveItem drops a row from it only while not filtering.
      /// </summary>
      private ArrayList m_cachedItems;
      private ObjectEx m_mouseOverObj;
      private HeaderDrawStyle m_headerDrawStyle;
      private HybridDictionary m_cachedItemIDs;
      private ColumnHeaderEx m_collapseExpandColumn;
      private ItemInfo m_rootItemInfo;
      private ItemInfo m_rootHiddenItemInfo;
      private ListViewItem.ListViewSubItem m_mouseOverSubItem;
      private BeforeInlineEditHintEventArgs m_beforeInlineEditHintEventArgs;
      private BeforeInlineEditHintTypeEventArgs m_beforeInlineEditHintTypeEventArgs;
      private DisplayMessageEventArgs m_displayMessageEventArgs;
      private ListViewItem m_contextMenuItem;
      private FilterControl m_filterControl;
      private ItemRemovedEventArgs m_itemRemovedEventArgs;
      private ListViewItem m_clickedItem;
      private ItemSelectionChangedEventArgs m_itemSelectionChangedEventArgs;
      private ListViewItem m_prevSelectedItem;
      private LabelEditEventArgsEx m_labelEditEventArgsEx;
      private AddClipboardContextMenuEventArgs m_addClipboardContextMenuEventArgs;
      /// <summary>
      /// Comparer held while sorting is delayed.
      /// </summary>
      private IComparer m_delayedSorter;
      
      /// <summary>
      /// Worker that runs the delegate given to StartAddItems; it is a background thread, so it
      /// does not keep the process alive.
      /// </summary>
      private Thread m_addItemsThread;
      /// <summary>
      /// Set by the UI thread to ask the worker to stop; the worker answers by setting
      /// m_addItemsStoppedEvent from AddItemsStopped.
      /// </summary>
      private ManualResetEvent m_stopAddItemsEvent;
      private ManualResetEvent m_addItemsStoppedEvent;
      private AddItemDelegate m_addItemDelegate;
      private AddItemsFinishedDelegate m_addItemsFinishedDelegate;

      #endregion


      /// <summary>
      /// This class implements a list view control. This class extends
      /// <see cref="ListView"/>.
      ///	</summary>
      /// <example>
      /// The following example illustrates the use of this class:
      /// <code>
      /// class ListViewExDemo : Form
      /// {
      ///    private ListViewEx m_listView;
      /// 
      ///    public ListViewExDemo()
      ///    {
      ///       ColumnHeaderEx header;
      ///       m_listView = new ListViewEx();
      /// 
      ///       header = new ColumnHeaderEx();
      ///       header.Text = "Column Header Nr.1";
      ///       header.AutoSizing = ColumnHeaderAutoSizeStyle.ColumnContent;
      ///       m_listView.Columns.Add(header);
      /// 
      ///       header = new ColumnHeaderEx();
      ///       header.Text = "Column Header Nr.2";
      ///       header.AutoSizing = ColumnHeaderAutoSizeStyle.ColumnContent;
      ///       m_listView.Columns.Add(header);
      /// 
      ///       header = new ColumnHeaderEx();
      ///       header.Text = "Column Header Nr.3";
      ///       header.AutoSizing = ColumnHeaderAutoSizeStyle.ColumnContent;
      ///       m_listView.Columns.Add(header);
      /// 
      ///       for (int i = 0; i &lt; 10; i++)
      ///       {
      ///          ListViewItemEx lvi = new ListViewItemEx();
      ///          lvi.Text = "This is the " + (i + 1) + ". row";
      ///          lvi.SubItems.Add("This is the " + (i + 1) + ". row");
      ///          lvi.SubItems.Add("This is the " + (i + 1) + ". row");
      ///          lvi.Tag = CheckState.Unchecked;
      ///          lvi.UseItemStyleForSubItems = false;
      ///          m_listView.Items.Add(lvi);
      ///       }
      ///       this.Controls.Add(m_listView);
      ///    }
      /// }
      /// </code>
      /// </example>
      public ListViewEx()
      {
         // The collection's Changed handler copies the columns into the base list and repaints, so
         // adding to m_columns is enough to show a column.
         m_columns = new EvteTo.CustomControls.ColumnHeaderCollection();
         m_columns.Changed += delegate { CopyColumns(); Invalidate(); };

         m_sortedColumnBackColor = Color.FromArgb(255, 245, 245, 245);

         // Column reordering, full-row selection, details view and clickable headers are set here
         // before any handle exists, so the first window gets them.
         base.AllowColumnReorder = true;
         base.FullRowSelect = true;
         base.View = View.Details;
         base.HeaderStyle = ColumnHeaderStyle.Clickable;

         base.ItemDrag +=
            new ItemDragEventHandler(OnItemDrag);

         // The header tooltip is a separate top-level window created once per control; Dispose
         // destroys it.
         InitializeHeaderToolTip();
      }

      private void InitializeHeaderToolTip()
      {
         // Popup tooltip with no owner window; TTS_ALWAYSTIP shows tips even when the form is
         // inactive and TTS_NOPREFIX keeps ampersands as literal text.
         m_headerToolTipHandle = Win32.WinUserCall.CreateWindowEx(0,
                                                TOOLTIPS_CLASS,
                                                string.Empty,
                                                Win32.WinUserCall.WS_POPUP |
                                                Win32.WinUserCall.TTS_ALWAYSTIP |
                                                Win32.WinUserCall.TTS_NOPREFIX,
                                                Win32.WinUserCall.CW_USEDEFAULT,
                                                Win32.WinUserCall.CW_USEDEFAULT,
                                                Win32.WinUserCall.CW_USEDEFAULT,
                                                Win32.WinUserCall.CW_USEDEFAULT,
                                                IntPtr.Zero,
                                                0,
                                                0,
                                                0);

         // Caps tip width at 200 pixels so longer text wraps onto several lines.
         Win32.WinUserCall.SendMessage(m_headerToolTipHandle,
                                       Win32.WinUserCall.TTM_SETMAXTIPWIDTH,
                                       0, (System.UInt32)200);

         IntPtr hWndInsertAfter = new IntPtr(Win32.WinUserCall.HWND_TOPMOST);

         // Puts the tooltip above topmost windows; the zero position and size are ignored because
         // of SWP_NOSIZE and SWP_NOMOVE, and SWP_NOACTIVATE keeps focus in the list.
         Win32.WinUserCall.SetWindowPos(m_headerToolTipHandle,
                                        hWndInsertAfter,
                                        0, 0, 0, 0,
                                        Win32.WinUserCall.SWP_NOSIZE |
                                        Win32.WinUserCall.SWP_NOMOVE |
                                        Win32.WinUserCall.SWP_NOACTIVATE);
      }

      protected override void OnHandleCreated(EventArgs e)
      {
         // Passing m_doubleBuffer as the value turns these three styles on when it is true and
         // clears them when it is false.
         this.SetStyle(ControlStyles.UserPaint |
                       ControlStyles.AllPaintingInWmPaint |
                       ControlStyles.DoubleBuffer, m_doubleBuffer);

         if (m_doubleBuffer)
         {
            if (SmallImageList == null)
            {
               // A dummy image list sets the item height.
               Bitmap bitmap = new Bitmap(m_itemHeight, m_itemHeight);
               ImageList imageList = new ImageList();
               imageList.ImageSize = new Size(m_itemHeight, m_itemHeight);
               imageList.Images.Add(bitmap);
               // Dispose looks for this tag and disposes only image lists it created itself, never
               // one the caller supplied.
               imageList.Tag = "dummy";
               SmallImageList = imageList;
            }
         }
         else if (!OwnerDraw)
         {
            // Without double buffering and owner draw, the native list draws the rows, so only the
            // font is set.
            this.Font = new Font("Tahoma", 9.5f);
         }

         // A recreated handle replaces the fonts, so the previous ones are released first.
         if (m_loadingFont != null)
         {
            m_loadingFont.Dispose();
         }
         if (m_categoryFont != null)
         {
            m_categoryFont.Dispose();
         }
         m_loadingFont = new Font("Tahoma", 14f, FontStyle.Bold);
         m_categoryFont = new Font("Tahoma", 8.25f, FontStyle.Bold,
                                   GraphicsUnit.Point, 0);

         // Records the size at handle creation as the starting point for later size comparisons.
         m_cxPrev = this.Width;
         m_cyPrev = this.Height;

         // A recreated handle gets a fresh tooltip; the previous one is disposed so only one
         // remains.
         if (m_tooltip != null)
         {
            m_tooltip.Dispose();
         }
         m_tooltip = new ToolTipEx();
         m_tooltip.ShowAlways = true;

         // The header control must exist before the header properties below are read or captured.
         CreateHeaderControl();

         // When neither save option is on, the current column widths are recorded as the property
         // value; otherwise the stored widths are loaded onto the header.
         if (!m_savePropWhenDestroyed && !m_savePropWhenModified)
         {
            HeaderColumnsWidthProp = HeaderColumnsWidthPropToString();
         }
         else
         {
            GetHeaderProp();
         }

         ShowHideObjects();

         if (m_collapseExpandColumn == null)
         {
            m_collapseExpandColumn = FindCollapseExpandColumn();
         }

         // Tree lines are switched off when the list has a collapse/expand column and also columns
         // with wrapped text of integral height.
         if (m_showLines && m_collapseExpandColumn != null &&
             ListHasTextWrapIntegralHeightColumns())
         {
            m_showLines = false;
         }

         GetProp();
         DoAutoSizeLastCol();
         DoAutoSizeColumn();

         // The base handler runs last, so HandleCreated subscribers see the fonts, header and
         // properties already set up.
         base.OnHandleCreated(e);
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            // Marks the control as going away before the rows are removed below.
            m_disposing = true;

            StopLoadingTimer();

            if (m_mouseOverObj != null)
            {
               m_mouseOverObj = null;
            }

            if (m_mouseOverSubItem != null)
            {
               m_mouseOverSubItem = null;
            }

            RemoveCachedItems();
            // Removes rows without raising AllItemsRemoved, since subscribers may already be gone
            // during disposal.
            RemoveItemsInternal(false);

            if (SmallImageList != null &&
                SmallImageList.Tag is string &&
                (string)SmallImageList.Tag == "dummy")
            {
               Util.DrawA.DisposeImageList(SmallImageList);
            }

            if (m_headerFont != null)
            {
               m_headerFont.Dispose();
               m_headerFont = null;
            }

            if (m_loadingFont != null)
            {
               m_loadingFont.Dispose();
               m_loadingFont = null;
            }

            if (m_categoryFont != null)
            {
               m_categoryFont.Dispose();
               m_categoryFont = null;
            }

            if (m_tooltip != null)
            {
               m_tooltip.Dispose();
            }

            // Both events are created together in DoInitAddItems, so testing one is enough.
            if (m_stopAddItemsEvent != null)
            {
               m_stopAddItemsEvent.Close();
               m_addItemsStoppedEvent.Close();
            }

            if (m_filterControl != null)
            {
               // The filter control's font is disposed and cleared before the control itself.
               if (m_filterControl.Font != null)
               {
                  m_filterControl.Font.Dispose();
                  m_filterControl.Font = null;
               }
               m_filterControl.Dispose();
               m_filterControl = null;
            }

            RemoveEllipsisTextBoxButton();
            // Properties are saved last, after everything else in this block is released.
            SaveProp();
         }

         // The tooltip window has no owner, so it is destroyed here on both the disposing and the
         // finalizer path.
         Win32.WinUserCall.DestroyWindow(m_headerToolTipHandle);

         base.Dispose(disposing);

         // The header window is gone with the list, so its GDI font can go too.
         if (m_headerHFont != IntPtr.Zero)
         {
            Win32.WinUserCall.DeleteObject(m_headerHFont);
            m_headerHFont = IntPtr.Zero;
         }
      }

      protected override CreateParams CreateParams
      {
         get
         {
            // Base style bits are kept; only the owner-draw flag is added when OwnerDraw is set.
            CreateParams cp = base.CreateParams;
            if (OwnerDraw)
            {
               // LVS_OWNERDRAWFIXED
               cp.Style |= 0x0400;
            }
            return cp;
         }
      }

      protected void CopyColumns()
      {
         // The flag stops reentry if changes to Columns lead back here; an empty m_columns leaves
         // the base columns untouched.
         if (!m_copyingColumns && m_columns.Count > 0)
         {
            m_copyingColumns = true;

            Columns.Clear();
            foreach (ColumnHeaderEx column in m_columns)
            {
               // The same header instances are added, so changes to a ColumnHeaderEx in m_columns
               // show in the list.
               Columns.Add(column);
            }

            m_copyingColumns = false;
         }
      }

      /// <summary>
      /// Default per-item callback used by the parameterless InitAddItems; a derived list overrides
      /// it to add a row on the UI thread.
      /// </summary>
      public virtual void OnAddItem(object obj)
      {
      }

      /// <summary>
      /// Default worker body for the parameterless StartAddItems; runs on the background thread.
      /// </summary>
      public virtual void OnAddItems()
      {
      }

      /// <summary>
      /// Must run before the first StartAddItems, because DoStartAddItems resets the events created
      /// here.
      /// </summary>
      private void DoInitAddItems(AddItemDelegate aid, AddItemsFinishedDelegate aifd)
      {
         m_addItemDelegate = aid;
         m_addItemsFinishedDelegate = aifd;
         // The events are manual-reset, so they stay signalled until DoStartAddItems resets them
         // for each new run. Calling this again closes the old ones and replaces them.
         if (m_stopAddItemsEvent != null)
         {
            m_stopAddItemsEvent.Close();
            m_addItemsStoppedEvent.Close();
         }
         m_stopAddItemsEvent = new ManualResetEvent(false);
         m_addItemsStoppedEvent = new ManualResetEvent(false);
      }

      public void InitAddItems()
      {
         DoInitAddItems(new AddItemDelegate(OnAddItem),
                        new AddItemsFinishedDelegate(OnAddItemsFinished));
      }

      public void InitAddItems(AddItemDelegate aid, AddItemsFinishedDelegate aifd)
      {
         DoInitAddItems(aid, aifd);
      }

      private void DoStartAddItems(ThreadStart start)
      {
         // Any running load is stopped and the old rows and cache are cleared before a new load
         // begins.
         StopAddItems();
         RemoveCachedItems();
         RemoveItems(false);

         // Both events start unsignalled for the new run, so an earlier stop request does not end
         // it at once.
         m_stopAddItemsEvent.Reset();
         m_addItemsStoppedEvent.Reset();

         // Any exception thrown by the worker body ends the thread quietly and does not reach the
         // UI thread.
         ThreadStart task = new ThreadStart(() =>
         {
            try
            {
               start();
            }
            catch (Exception) { }
            return;
         }); 
         m_addItemsThread = new Thread(task);
         m_addItemsThread.IsBackground = true;
         m_addItemsThread.Name = "Add Items Thread";
         m_addItemsThread.Start();
      }

      public void StartAddItems()
      {
         DoStartAddItems(new ThreadStart(OnAddItems));
      }

      public void StartAddItems(ThreadStart start)
      {
         DoStartAddItems(start);
      }

      /// <summary>
      /// Blocks the UI thread until the worker exits, then runs the finished delegate once; nothing
      /// happens when no worker is alive.
      /// </summary>
      public void StopAddItems()
      {
         if (m_addItemsThread != null && m_addItemsThread.IsAlive)
         {
            m_stopAddItemsEvent.Set();

            // Waits in 100 ms slices and pumps messages between them. The worker's AddItemData
            // blocks on Invoke until the UI thread processes it, so without DoEvents a worker
            // waiting inside Invoke could never reach AddItemsStopped.
            while (m_addItemsThread.IsAlive)
            {
               if (WaitHandle.WaitAll(new ManualResetEvent[] { m_addItemsStoppedEvent }, 100, true))
                  break;
               Application.DoEvents();
            }

            // Called on the UI thread, so Invoke runs the finished delegate directly.
            AddItemsFinished();
         }
      }

      /// <summary>
      /// Called from the worker for each object; Invoke blocks until the UI thread has run the item
      /// delegate, so rows are added in call order.
      /// </summary>
      public void AddItemData(object obj)
      {
         // make this thread a bit slower so that it doesn't eat up too much CPU
         Thread.Sleep(0);
         this.Invoke(m_addItemDelegate, new object[] { obj });
      }

      /// <summary>
      /// Polled by the worker between items. WaitOne(0) checks without blocking; when a stop was
      /// requested it acknowledges by setting the stopped event, and the worker should return.
      /// </summary>
      public bool AddItemsStopped()
      {
         if (m_stopAddItemsEvent.WaitOne(0, true))
         {
            m_addItemsStoppedEvent.Set();
            return true;
         }
         return false;
      }

      public void AddItemsFinished()
      {
         this.Invoke(m_addItemsFinishedDelegate);
      }

      /// <summary>
      /// True only while a loader thread has been started and has not yet ended.
      /// </summary>
      public bool AddingItems()
      {
         if (m_addItemsThread != null && m_addItemsThread.IsAlive)
         {
            return true;
         }
         return false;
      }

      /// <summary>
      /// Starts dragging the items when EnableDrag is on.
      /// </summary>
      private void OnItemDrag(object sender, ItemDragEventArgs e)
      {
         if (m_enableDrag)
         {
            // The dragged item itself is the drag data, offered for both copy and move.
            DoDragDrop(e.Item, DragDropEffects.Copy | DragDropEffects.Move);
         }
      }

      private void StopLoadingTimer()
      {
         if (m_loadingTimer != null)
         {
            m_loadingTimer.Stop();
            // The handler is unhooked before disposal so a tick already queued cannot run it on a
            // disposed timer.
            m_loadingTimer.Tick -= new System.EventHandler(OnLoadingTimer);
            m_loadingTimer.Dispose();
            m_loadingTimer = null;
         }
         m_loadingProgress = string.Empty;
      }

      /// <summary>
      /// Each tick adds a dot to the loading text, up to three, then starts over.
      /// </summary>
      private void OnLoadingTimer(object sender, EventArgs e)
      {
         // Text goes "" to "." to ".." to "..." and, at length 3, back to "", giving a cycle of
         // four frames.
         m_loadingProgress = m_loadingProgress.Length >= 3 ? string.Empty : m_loadingProgress + ".";
         this.Invalidate();
      }

      /// <summary>
      /// Turns drawing off (0) or on again (1). Entering and leaving this block raises
      /// VimListView_BeginInvoke with the rows and their tags.
      /// </summary>
      public void SetRedraw(int redraw)
      {
         if (!m_enableSetRedraw)
            return;

         if (VimListView_BeginInvoke != null)
         {
            // Each row is paired with the Tag of its ItemInfo when it has one, otherwise with the
            // row's own Tag.
            List<KeyValuePair<object, ListViewItem>> items = new List<KeyValuePair<object, ListViewItem>>(Items.Count);
            foreach (ListViewItem item in Items)
            {
               ItemInfo itemInfo = item.Tag as ItemInfo;
               items.Add(new KeyValuePair<object, ListViewItem>(itemInfo != null ? itemInfo.Tag : item.Tag, item));
            }
            VimListView_BeginInvoke(items, null, redraw != 0);
         }

         if (redraw == 0)
         {
            // A second SetRedraw(0) finds the flag set and does nothing, so BeginUpdate is not
            // nested.
            if (!m_settingRedraw)
            {
               m_settingRedraw = true;
               BeginUpdate();
            }
         }
         else if (m_settingRedraw)
         {
            // SetRedraw(1) without an earlier SetRedraw(0) finds the flag clear and skips
            // EndUpdate.
            m_settingRedraw = false;
            EndUpdate();
            this.Invalidate();
         }
      }

      /// <summary>
      /// Removes all rows. The open editor is closed and the mouse-over state reset first.
      /// </summary>
      public void RemoveItems(bool fireEvents)
      {
         RemoveTextBox();
         ResetMouseOverObject();
         ResetMouseOverSubItem();
         RemoveItemsInternal(fireEvents);
         this.Invalidate();
      }

      private void RemoveItemsInternal(bool fireEvents)
      {
         // Each row's objects are detached before the collection is cleared, while the rows can
         // still be enumerated.
         m_removingItems = true;
         foreach (ListViewItem item in Items)
         {
            RemoveObjects(item);
         }
         foreach (ColumnHeaderEx column in m_columns)
         {
            // Selection indices stored in the columns would point at rows that no longer exist.
            column.ClearSelectedListViewItemIndices();
         }
         // Cleared so no field keeps a reference to a removed row.
         m_contextMenuItem = null;
         m_prevSelectedItem = null;
         m_clickedItem = null;
         Items.Clear();
         m_removingItems = false;

         if (fireEvents && AllItemsRemoved != null)
         {
            AllItemsRemoved(this);
         }
      }

      /// <summary>
      /// Removes one row with its child and integral rows, detaches its objects and unlinks it
      /// from its parent. With fireEvents the Before/AfterItemRemoved events are raised, and
      /// AllItemsRemoved when the list becomes empty.
      /// </summary>
      public void RemoveItem(ListViewItem item, bool fireEvents)
      {
         // One event data object is created on first use and reused for every removal.
         if (m_itemRemovedEventArgs == null)
         {
            m_itemRemovedEventArgs = new ItemRemovedEventArgs();
         }
         m_itemRemovedEventArgs.Item = item;
         if (fireEvents && BeforeItemRemoved != null)
         {
            BeforeItemRemoved(this, m_itemRemovedEventArgs);
         }

         // The open editor is closed when its row is the one being removed.
         if (m_textBoxItem == item)
         {
            RemoveTextBox();
         }
         List<ListViewItem>[] marked = TakeMarkedRows();

         ItemInfo itemInfo = item.Tag as ItemInfo;
         if (itemInfo != null)
         {
            if (itemInfo.ChildItemCount > 0)
            {
               // Children are copied to an array first because each recursive call removes the
               // child from this same collection through RemoveChildItem.
               ListViewItem[] children = new ListViewItem[itemInfo.ChildItemCount];
               itemInfo.ChildItems.CopyTo(children);
               foreach (ListViewItem child in children)
               {
                  // Child rows are removed without events; only the row asked for raises
                  // Before/AfterItemRemoved.
                  RemoveItem(child, false);
               }
            }
            ClearIntegralChildItems(item);

            ItemInfo parentInfo = itemInfo.ParentItem != null ? itemInfo.ParentItem.Tag as ItemInfo : null;
            if (parentInfo != null)
            {
               parentInfo.RemoveChildItem(item);
               // The parent is told once its last child is gone; recursive child removals pass
               // false, so this fires only for the row removed directly.
               if (fireEvents && parentInfo.ChildItemCount == 0)
               {
                  TLViewCancelEventArgs e = new TLViewCancelEventArgs();
                  e.Item = itemInfo.ParentItem;
                  OnChildItemsRemoved(this, e);
                  if (ChildItemsRemoved != null)
                  {
                     ChildItemsRemoved(this, e);
                  }
               }
            }
            ItemInfo integralParentInfo = itemInfo.IntegralItemParent != null ? itemInfo.IntegralItemParent.Tag as ItemInfo : null;
            if (integralParentInfo != null)
            {
               integralParentInfo.RemoveIntegralChildItem(item);
            }
         }

         // While filtering, the cache entry is kept, so the row can come back when the filter
         // changes.
         if (!m_filtering)
         {
            RemoveCachedItem(item);
         }
         if (m_mouseOverSubItem != null && item.SubItems.Contains(m_mouseOverSubItem))
         {
            ResetMouseOverSubItem();
         }
         RemoveObjects(item);
         if (m_contextMenuItem == item)
         {
            m_contextMenuItem = null;
         }
         // Rows already taken out of this list are not removed again.
         if (item.ListView == this)
         {
            Items.Remove(item);
         }
         // Rows taken by TakeMarkedRows before the removal are handed back here after it.
         PutMarkedRows(marked);

         if (fireEvents)
         {
            // The child rows removed above reused the event data.
            m_itemRemovedEventArgs.Item = item;
            if (AfterItemRemoved != null)
            {
               AfterItemRemoved(this, m_itemRemovedEventArgs);
            }
            // Fires only when this removal leaves no rows at all, e.g. removing the single
            // remaining parent together with its children.
            if (Items.Count == 0 && AllItemsRemoved != null)
            {
               AllItemsRemoved(this);
            }
         }
      }
   }
}

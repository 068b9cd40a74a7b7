namespace EvteTo.CustomControls.GridViewEx.ContextMenu
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using EvteTo.CustomControls.GridViewEx.Columns;
	using EvteTo.CustomControls.GridViewEx.Data;

	/// <summary>
	/// This class provides context menu suppport for the GridViewEx.
	/// </summary>
	/// <remarks>Notice: one context menu manager instance can be assigned to
	/// several <see cref="GridViewEx"/> instances.</remarks>
	public class GridViewExContextMenuManager : Component, IGridViewExContextMenuManager
	{
		#region Events

		/// <summary>
		/// This event is raised when the context menu manager is about to add
		/// the column visibility command.
		/// </summary>
		/// <remarks>Handle this event to interupt the initialization process
		/// of the manager and possibly attach to the menu closing notifications</remarks>
		public event MenuInitializingEventHandler MenuInitializing;

		/// <summary>
		/// Occurs when menu is about to be displayed.
		/// </summary>
		/// <remarks><para>Contrary to the <see cref="MenuInitializing"/> notification, this notification
		/// occurs when all the internal initialization is complete. Use this notification to add
		/// different commands from the default (i.e. suppress defult bahavior) or add addtitional commands.</para>
		/// <para>When this event is raised, the <see cref="NoSelectionCommands"/> or <see cref="SelectionCommands"/>
		/// list have passed through the filter, which removes hidden elements. In addition, <see cref="MenuInitializingEventArgs.Cancel"/>
		/// property can be used to even suppress menu initialization completely.</para></remarks>
		public event MenuDisplayingEventHandler MenuDisplaying;

		/// <summary>
		/// Occurs when menu displayed menu.
		/// </summary>
		public event MenuEventHandler MenuDisplayed;

		/// <summary>
		/// Occurs when context menu is closing.
		/// </summary>
		public event MenuClosingEventHandler MenuClosing;

		/// <summary>
		/// Occurs when menu has closed.
		/// </summary>
		public event MenuEventHandler MenuClosed;

		#endregion


		#region Constants

		/// <summary>
		/// Represents the command text of the MenuCommand instance, that will
		/// be translated into ContextMenu separator.
		/// </summary>
		public const string SEPARATOR_COMMAND_TEXT = "-";

		#endregion


		#region Implementation

		/// <summary>
		/// The list that is used to store the custom commands that will be displayed
		/// when there is valid selection in the GridView.
		/// </summary>
		private readonly List<MenuCommand> mSelectionCommands;

		/// <summary>
		/// The list that is used to store the custom commands, that are displayed
		/// when there is no valid selection in the GridView.
		/// </summary>
		private readonly List<MenuCommand> mNoSelectionCommands;

		/// <summary>
		/// The list that is used to store the default commands, that are always visible.
		/// </summary>
		private readonly List<MenuCommand> mDefaultCommands;

		/// <summary>
		/// The ContextMenuStrip instance.
		/// </summary>
		private readonly ContextMenuStrip mMenuStrip;

		/// <summary>
		/// Determines, when the DefaultCommands list will be visible.
		/// </summary>
		private ContextMenuVisibility mDefaultCommandsVisibility;

		/// <summary>
		/// Determines, when the GridView column visibility commands will be visible.
		/// </summary>
		private ColumnCommandsVisibility mColumnCommandsVisibility;

		/// <summary>
		/// Determines, when the context menu will be displayed.
		/// </summary>
		private ContextMenuVisibility mMenuVisibility;

		/// <summary>
		/// The last menu display mode.
		/// </summary>
		private MenuDisplayMode mDisplayMode;

		/// <summary>
		/// Determines whther menu notifications will be raised for each menu.
		/// </summary>
		private bool mRaiseEventsForAllMenus;

		/// <summary>
		/// This list contains all ToolStripDropDown instances created by the builder.
		/// Used to remove all references to the builded menu.
		/// </summary>
		private List<ToolStripDropDown> mCreatedDropDowns;

		/// <summary>
		/// This list contains all MenuStripItem instances created by the builder.
		/// Used to unbound all references to the builded menu.
		/// </summary>
		private List<ToolStripMenuItem> mCreatedItems;

		/// <summary>
		/// This list contains all commands, child commands too, put into the menu by the builder.
		/// Used to tell them they were removed when the menu is rebuilt.
		/// </summary>
		private List<MenuCommand> mAddedCommands;

		/// <summary>
		/// Temporary list for building the context menu.
		/// </summary>
		List<MenuCommand> mCommandsToDisplay;

		#endregion


		#region Properties

		/// <summary>
		/// Gets or sets a value indicating whether menu notifications will be raised for each opened menu.
		/// </summary>
		/// <value><c>true</c> if [raise events for all menus]; otherwise, <c>false</c>.</value>
		/// <remarks>This property controls notifications raising from opened menus.
		/// Because every drop-down menu has its own notifications, it's recommended to use this property
		/// only for debugging. In other case ignore notifications raised by opened menus
		/// (those have property <see cref="MenuEventArgs.Menu"/> set to some non-null value),
		/// but only respond to top-level menu notifications (those who have <see cref="MenuEventArgs.Menu"/>
		/// set to null).</remarks>
		[DefaultValue(false)]
		[Description("Determines whether menu notifications will be raised for each separate Menu window or just for the top-level one.")]
		public bool RaiseEventsForAllMenus
		{
			get
			{
				return this.mRaiseEventsForAllMenus;
			}
			set
			{
				this.mRaiseEventsForAllMenus = value;
			}
		}

		/// <summary>
		/// Gets or sets the column commands visibility.
		/// </summary>
		/// <value>The column commands visibility.</value>
		/// <remarks>This property determines when the column visibility menu commands are 
		/// visible.</remarks>
		[DefaultValue(ColumnCommandsVisibility.All)]
		[Description("Determines when the column visibility commands are displayed.")]
		public ColumnCommandsVisibility ColumnCommandsVisibility
		{
			get
			{
				return mColumnCommandsVisibility;
			}
			set
			{
				mColumnCommandsVisibility = value;
			}
		}

		/// <summary>
		/// Gets or sets the visibility of the Grid context menu.
		/// </summary>
		/// <value>The menu visibility.</value>
		/// <remarks>This menu controls when a request for displaying context menu
		/// will be processed.</remarks>
		[DefaultValue(ContextMenuVisibility.All)]
		[Description("Determines when a context menu request will be processed.")]
		public ContextMenuVisibility MenuVisibility
		{
			get
			{
				return mMenuVisibility;
			}
			set
			{
				mMenuVisibility = value;
			}
		}

		/// <summary>
		/// Gets or sets the default commands visibility.
		/// </summary>
		/// <value>The default commands visibility.</value>
		/// <remarks>This property determines when the default commands are visible.</remarks>
		[DefaultValue(ContextMenuVisibility.All)]
		[Description("Determines when the default commands are visible.")]
		public ContextMenuVisibility DefaultCommandsVisibility
		{
			get
			{
				return mDefaultCommandsVisibility;
			}
			set
			{
				mDefaultCommandsVisibility = value;
			}
		}

		/// <summary>
		/// Gets list of MenuCommand objects, that are shown when there is valid selection in
		/// the grid view.
		/// </summary>
		/// <value>The selection commands.</value>
		/// <remarks>This list defines custom commands that will be visible and usable when there
		/// is valid selection in the grid view.</remarks>
		[Description("Gets the list of items to be displayed when there is valid selection in the grid view.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public List<MenuCommand> SelectionCommands
		{
			get
			{
				return mSelectionCommands;
			}
		}

		/// <summary>
		/// Gets list of MenuCommand objects, that are added to the context menu
		/// after the initialization process.
		/// </summary>
		/// <value>The no selection commands.</value>
		/// <remarks>This list contains commands, that are shown when there is no selection
		/// in the grid and user right-clicks on the empty grid area.</remarks>
		[Description("Gets the list of items to be displayed when there is no selection in the grid view.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public List<MenuCommand> NoSelectionCommands
		{
			get
			{
				return mNoSelectionCommands;
			}
		}

		/// <summary>
		/// Gets a list of the MenuCommands that define the default commands, that are
		/// always displayed.
		/// </summary>
		/// <value>The default commands.</value>
		/// <remarks>This list contains context menu commands, that are visible always.
		/// This list is controlled by the <see cref="DefaultCommandsVisibility"/> property.</remarks>
		[Description("Gets the list of default items, that are always displayed in the context menu.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public List<MenuCommand> DefaultCommands
		{
			get
			{
				return mDefaultCommands;
			}
		}

		#endregion


		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="GridViewExContextMenuManager"/> class.
		/// </summary>
		public GridViewExContextMenuManager()
		{
			mSelectionCommands = new List<MenuCommand>();
			mNoSelectionCommands = new List<MenuCommand>();
			mDefaultCommands = new List<MenuCommand>();
			mDefaultCommandsVisibility = ContextMenuVisibility.All;
			mColumnCommandsVisibility = ColumnCommandsVisibility.All;
			mMenuVisibility = ContextMenuVisibility.All;
			mCommandsToDisplay = new List<MenuCommand>();
			// One strip is reused for every request and every grid using this manager, so each
			// request clears and rebuilds its items.
			mMenuStrip = new ContextMenuStrip();
			mCreatedDropDowns = new List<ToolStripDropDown>();
			mCreatedItems = new List<ToolStripMenuItem>();
			mAddedCommands = new List<MenuCommand>();
		}

		/// <summary>
		/// Disposes the context menu strip the manager owns, with its items.
		/// </summary>
		/// <param name="disposing">True when called from Dispose.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				mMenuStrip.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion


		#region IGridViewExContextMenuManager Interface Members

		/// <summary>
		/// Called by <see cref="GridViewEx"/> when new context menu request is incoming.
		/// </summary>
		/// <param name="e">The context menu parameters.</param>
		void IGridViewExContextMenuManager.OnContextMenuRequest(GridViewExContextMenuDisplayEventArgs e)
		{
			// This check also records the display mode that the rest of the request relies on, so
			// it has to run first.
			if (!CanProcessMenuRequest(e))
			{
				return;
			}

			ProcessMenuRequest(e);
		}

		#endregion


		#region Helpers

		/// <summary>
		/// Determines if a context menu request can be processed.
		/// </summary>
		/// <param name="e">The context menu parameters.</param>
		/// <returns>True if a context menu will be displayed; false otherwise.</returns>
		protected virtual bool CanProcessMenuRequest(GridViewExContextMenuDisplayEventArgs e)
		{
			GridViewEx grid = e.Grid;

			// None short-circuits every other setting, including column header commands.
			if (grid == null || this.mMenuVisibility == ContextMenuVisibility.None)
			{
				return false;
			}

			bool canDisplay;

			//first check the column header
			if (e.ColumnHeaderBounds.Contains(e.HitLocation))
			{
				canDisplay = ((mColumnCommandsVisibility & ColumnCommandsVisibility.Header) != 0);
				mDisplayMode = MenuDisplayMode.ColumnHeader;
			}
			else if (e.RowIndex >= 0)
			{
				//this is a row
				bool hasSelection = grid.Rows[e.RowIndex].Selected;

				// A group header row counts as unselected even when its Selected flag is set, so
				// it gets the no-selection commands.
				IGroupDataSource groupDS = grid.DataSource as IGroupDataSource;
				if (groupDS != null && groupDS.IsIndexOfGroupHeader(e.RowIndex))
				{
					//cannot select the current row, because it is a header row
					hasSelection = false;
				}

				if (hasSelection)
				{
					//have selected row
					canDisplay = ((this.mMenuVisibility & ContextMenuVisibility.Selection) != 0);
					this.mDisplayMode = MenuDisplayMode.Selection;
				}
				else
				{
					//no valid selection
					canDisplay = ((this.mMenuVisibility & ContextMenuVisibility.NoSelection) != 0);
					this.mDisplayMode = MenuDisplayMode.NoSelection;
				}
			}
			else
			{
				//no selection and we clicked below the grid
				canDisplay = ((this.mMenuVisibility & ContextMenuVisibility.NoSelection) != 0);
				this.mDisplayMode = MenuDisplayMode.NoSelection;
			}

			return canDisplay;
		}

		/// <summary>
		/// Processes the context menu request.
		/// </summary>
		/// <param name="e">The context menu parameters.</param>
		protected virtual void ProcessMenuRequest(GridViewExContextMenuDisplayEventArgs e)
		{
			//first raise the menu initializing event
			MenuInitializingEventArgs eventArgs = new MenuInitializingEventArgs(e, mDisplayMode);
			// Handlers run before any commands are gathered, so they can still change the command
			// lists or the visibility settings for this request.
			OnMenuInitializing(eventArgs);
			//now check if the user has cancelled the init process
			if (eventArgs.Cancel)
			{
				return;
			}

			// The previous request's commands, child commands too, are told they were removed
			// before this request gathers its own.
			//make sure no previous references are held to the created menu
			ClearReferences();
			mCommandsToDisplay.Clear();
			switch (mDisplayMode)
			{
				case MenuDisplayMode.ColumnHeader:
					AddColumnVisibilityCommands(e.Grid, mCommandsToDisplay);
					break;

				case MenuDisplayMode.Selection:
					//add custom commands
					mCommandsToDisplay.AddRange(mSelectionCommands);
					//continue with default commands, if needed
					if ((mDefaultCommandsVisibility & ContextMenuVisibility.Selection) != 0)
					{
						mCommandsToDisplay.AddRange(mDefaultCommands);
					}
					//check column commands
					if ((mColumnCommandsVisibility & ColumnCommandsVisibility.Selection) != 0)
					{
						AddColumnVisibilityCommands(e.Grid, mCommandsToDisplay);
					}
					break;

				case MenuDisplayMode.NoSelection:
					//add custom commands
					mCommandsToDisplay.AddRange(mNoSelectionCommands);
					//continue with default commands, if needed
					if ((mDefaultCommandsVisibility & ContextMenuVisibility.NoSelection) != 0)
					{
						mCommandsToDisplay.AddRange(mDefaultCommands);
					}
					//check column commands
					if ((mColumnCommandsVisibility & ColumnCommandsVisibility.NoSelection) != 0)
					{
						AddColumnVisibilityCommands(e.Grid, mCommandsToDisplay);
					}
					break;
			}

			//if there are no commands to display, exit
			if (mCommandsToDisplay.Count == 0)
			{
				return;
			}

			mMenuStrip.Items.Clear();

			BuildContextMenu(mCommandsToDisplay, mMenuStrip);

			// Hit locations are in grid client coordinates; the strip is shown at screen
			// coordinates.
			mMenuStrip.Show(e.Grid.PointToScreen(e.HitLocation));
		}

		/// <summary>
		/// Raises the <see cref="MenuInitializing"/> event.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected virtual void OnMenuInitializing(MenuInitializingEventArgs e)
		{
			if (MenuInitializing != null)
				MenuInitializing(this, e);
		}

		/// <summary>
		/// Raises the <see cref="MenuDisplaying"/> event.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected virtual void OnMenuDisplaying(MenuDisplayingEventArgs e)
		{
			if (MenuDisplaying != null)
				MenuDisplaying(this, e);
		}

		/// <summary>
		/// Raises the <see cref="MenuDisplayed"/> event.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected virtual void OnMenuDisplayed(MenuEventArgs e)
		{
			if (MenuDisplayed != null)
				MenuDisplayed(this, e);
		}

		/// <summary>
		/// Raises the <see cref="MenuClosing"/> event.
		/// </summary>
		/// <param name="e">The event arguments.</param>
		protected virtual void OnMenuClosing(MenuClosingEventArgs e)
		{
			if (MenuClosing != null)
				MenuClosing(this, e);
		}

		/// <summary>
		/// Raises the <see cref="MenuClosed"/> event.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected virtual void OnMenuClosed(MenuEventArgs e)
		{
			if (MenuClosed != null)
				MenuClosed(this, e);
		}

		/// <summary>
		/// Builds the context menu from
		/// the specified list of commands, using the specified root context menu item.
		/// </summary>
		/// <param name="commands">The list of commands.</param>
		/// <param name="menuStrip">The menu to fill.</param>
		private void BuildContextMenu(List<MenuCommand> commands, ToolStripDropDown menuStrip)
		{
			// An item with no children gets no subscriptions on its drop-down, so only non-empty
			// menus raise the menu events.
			if (commands.Count == 0)
			{
				return;
			}

			// Recorded so the handlers can be detached before the next build, because the same
			// strip is subscribed again on every request.
			mCreatedDropDowns.Add(menuStrip);

			//bind the menu's events.
			menuStrip.Opening += new CancelEventHandler(MenuStrip_Opening);
			menuStrip.Opened += new EventHandler(MenuStrip_Opened);
			menuStrip.Closing += new ToolStripDropDownClosingEventHandler(MenuStrip_Closing);
			menuStrip.Closed += new ToolStripDropDownClosedEventHandler(MenuStrip_Closed);

			//now build the context menu from the commands
			foreach (MenuCommand command in commands)
			{
				// Any command whose text is exactly "-" turns into a separator and gets no item,
				// no click handling and no child menu.
				if (command.Text == SEPARATOR_COMMAND_TEXT)
				{
					//the '-' char (SEPARATOR_COMMAND_TEXT) is reserved for separator
					menuStrip.Items.Add(new ToolStripSeparator());
				}
				else
				{
					ToolStripMenuItem item = CreateItemFromCommand(command);
					menuStrip.Items.Add(item);
					mCreatedItems.Add(item);
					// Recurses into each child list to build nested submenus with the same
					// subscriptions.
					BuildContextMenu(command.ChildItems, item.DropDown);
				}
				// Called for separators as well, and receives the containing drop-down rather than
				// the item.
				command.OnAddedToMenu(menuStrip);
				mAddedCommands.Add(command);
			}
		}

		/// <summary>
		/// Creates a context menu item from the specified command.
		/// </summary>
		/// <param name="command">The command.</param>
		/// <returns>ToolStripMenuItem instance.</returns>
		private ToolStripMenuItem CreateItemFromCommand(MenuCommand command)
		{
			ToolStripMenuItem item = new ToolStripMenuItem(command.Text, command.Image);
			item.Enabled = command.Enabled;
			// The command is kept in Tag so the click, check and close handlers can find it again.
			item.Tag = command;
			item.CheckOnClick = command.CheckOnClick;
			item.CheckState = command.CheckState;
			item.Visible = command.Visible;
			item.Click += new EventHandler(MenuItem_Click);
			item.CheckedChanged += new EventHandler(MenuItem_CheckedChanged);

			return item;
		}

		/// <summary>
		/// Adds the column visibility commands to the list specified.
		/// This method respects the <see cref="AllowHide"/> property of the visible columns.
		/// </summary>
		/// <param name="grid">The grid view.</param>
		/// <param name="list">The list of commands.</param>
		private void AddColumnVisibilityCommands(GridViewEx grid, List<MenuCommand> list)
		{
			MenuCommand item;

			//check whether we should create a submenu
			if (mDisplayMode != MenuDisplayMode.ColumnHeader)
			{
				if (list.Count > 0)
				{
					item = new MenuCommand(SEPARATOR_COMMAND_TEXT, null);
					list.Add(item);
				}
				//create a new command
				item = new MenuCommand(Resource.MenuItem_ColumnVisibility, null);
				list.Add(item);

				//now switch the parameter list to the command's child items
				list = item.ChildItems;
			}

			ColumnVisibilityMenuCommand cmdVis;
			//create the commands, that toggle the column visibility
			foreach (DataGridViewColumn col in grid.Columns)
			{
				// Plain grid columns can always be hidden; only extended columns can opt out
				// through AllowHide.
				if (!(col is GridViewExColumnBase) || ((GridViewExColumnBase)col).AllowHide)
				{
					//create the command
					cmdVis = new ColumnVisibilityMenuCommand(col);
					//add it to the list
					list.Add(cmdVis);
				}
			}
		}

		/// <summary>
		/// Reads the passed item collection, looking for the selected item.
		/// </summary>
		/// <param name="items">The item collection to look in.</param>
		/// <returns>Instance of the selected ToolStripItem or null if no selected item is found.</returns>
		/// <remarks>This procedure is vital for determining the close reason of the
		/// menu. No other way I could find how to get the item that has been clicked.</remarks>
		private ToolStripItem FindSelectedItem(ToolStripItemCollection items)
		{
			// Only this level is searched; an item selected in a nested submenu is found when that
			// submenu's own Closing runs with its own items.
			foreach (ToolStripItem item in items)
			{
				if (item.Selected)
				{
					//this one was clicked on
					return item;
				}
			}
			//we haven't found it
			return null;
		}

		/// <summary>
		/// Gets the menu to report for the specified event.
		/// </summary>
		/// <param name="eventSender">The event sender.</param>
		/// <returns>The menu that raised the event, or null if no notification should be raised for it.</returns>
		private object GetMenuForEvent(object eventSender)
		{
			if (mRaiseEventsForAllMenus)
			{
				return eventSender;
			}
			else
			{
				// When per-menu events are off, only the root strip reports, and it sends a
				// non-null menu, the strip itself.
				return (eventSender == this.mMenuStrip) ? this.mMenuStrip : null;
			}
		}

		/// <summary>
		/// Gets the close reason for the menu, that is being closed.
		/// </summary>
		/// <param name="reason">The reason for closing the menu.</param>
		/// <returns>The MenuCloseReason value matching the close reason.</returns>
		private MenuCloseReason GetMenuCloseReason(ToolStripDropDownCloseReason reason)
		{
			// ItemClicked and any unlisted reason both come out as ItemClick.
			MenuCloseReason lResult = MenuCloseReason.ItemClick;
			switch (reason)
			{
				case ToolStripDropDownCloseReason.AppClicked:
					lResult = MenuCloseReason.AppClicked;
					break;

				case ToolStripDropDownCloseReason.AppFocusChange:
					lResult = MenuCloseReason.AppFocusChange;
					break;

				case ToolStripDropDownCloseReason.CloseCalled:
					lResult = MenuCloseReason.Manual;
					break;

				case ToolStripDropDownCloseReason.Keyboard:
					lResult = MenuCloseReason.Keyboard;
					break;
			}
			return lResult;
		}

		private void ClearEventSubscriptions()
		{
			//clear all event subscriptions
			foreach (ToolStripDropDown ctrl in mCreatedDropDowns)
			{
				// Removing a fresh delegate works because delegates to the same instance method
				// compare equal.
				ctrl.Opening -= new CancelEventHandler(MenuStrip_Opening);
				ctrl.Opened -= new EventHandler(MenuStrip_Opened);
				ctrl.Closing -= new ToolStripDropDownClosingEventHandler(MenuStrip_Closing);
				ctrl.Closed -= new ToolStripDropDownClosedEventHandler(MenuStrip_Closed);
			}
			foreach (ToolStripMenuItem item in mCreatedItems)
			{
				item.Click -= new EventHandler(MenuItem_Click);
				item.CheckedChanged -= new EventHandler(MenuItem_CheckedChanged);
				// The item is not shown again; disposing it also disposes the drop-down it made.
				item.Dispose();
			}
			// Both lists are emptied so each build tracks only its own controls.
			mCreatedDropDowns.Clear();
			mCreatedItems.Clear();
		}

		private void ClearReferences()
		{
			ClearEventSubscriptions();

			//kill refferences to the created context strips
			foreach (MenuCommand command in mAddedCommands)
			{
				// The list holds the previous request's commands at every level, so they are the
				// ones notified.
				command.OnRemovedFromMenu();
			}
			mAddedCommands.Clear();
		}

		/// <summary>
		/// This method is used to determine if a context menu can be closed.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The event arguments.</param>
		/// <returns>Returns true if the context menu can be closed, false otherwise.</returns>
		/// <remarks>The context menu cannot be closed if the user presses a MenuItem and that
		/// MenuItem has CloseMenuOnClick set to false. In case the close reason is different than
		/// clicking a MenuItem, this method always returns true.</remarks>
		private bool CanCloseMenu(object sender, ToolStripDropDownClosingEventArgs e)
		{
			if (e.CloseReason == ToolStripDropDownCloseReason.ItemClicked)
			{
				// The cast relies on the handler being attached only to ToolStripDropDown
				// instances in BuildContextMenu.
				ToolStripDropDown dropDown = (ToolStripDropDown)sender;
				ToolStripItem clickedItem = FindSelectedItem(dropDown.Items);
				if (clickedItem != null)
				{
					MenuCommand cmd = clickedItem.Tag as MenuCommand;
					if (cmd != null)
					{
						// Items with no command in Tag, such as separators, fall through and allow
						// the close.
						return cmd.CloseMenuOnClick;
					}
				}
			}
			return true;
		}

		#endregion


		#region Event Handlers


		/// <summary>
		/// Handles the Opening event of the menuStrip control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void MenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			object menu = GetMenuForEvent(sender);
			if (menu != null)
			{
				//raise this menu's notification
				MenuDisplayingEventArgs ea = new MenuDisplayingEventArgs(menu, mDisplayMode);
				OnMenuDisplaying(ea);
				// Overwrites any earlier cancel on the drop-down with the handler's decision.
				e.Cancel = ea.Cancel;
			}
		}


		/// <summary>
		/// Handles the Opened event of the menuStrip control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void MenuStrip_Opened(object sender, EventArgs e)
		{
			object menu = GetMenuForEvent(sender);
			if (menu == null)
			{
				return;
			}

			MenuEventArgs ea = new MenuEventArgs(menu);
			OnMenuDisplayed(ea);
		}

		/// <summary>
		/// Handles the Closing event of the menuStrip control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Forms.ToolStripDropDownClosingEventArgs"/> instance
		/// containing the event data.</param>
		private void MenuStrip_Closing(object sender, ToolStripDropDownClosingEventArgs e)
		{
			//check, if we are allowed to be closed
			if (!CanCloseMenu(sender, e))
			{
				// A command that keeps the menu open suppresses the MenuClosing event completely,
				// so handlers never see that close.
				e.Cancel = true;
				return;
			}

			object menu = GetMenuForEvent(sender);
			if (menu != null)
			{
				MenuClosingEventArgs ea = new MenuClosingEventArgs(menu, GetMenuCloseReason(e.CloseReason));
				OnMenuClosing(ea);
				e.Cancel = ea.Cancel;
			}
		}

		/// <summary>
		/// Handles the Closed event of the menuStrip control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Forms.ToolStripDropDownClosedEventArgs"/> instance containing the event data.</param>
		private void MenuStrip_Closed(object sender, ToolStripDropDownClosedEventArgs e)
		{
			object menu = GetMenuForEvent(sender);
			if (menu == null)
			{
				return;
			}
			MenuEventArgs ea = new MenuEventArgs(menu);
			OnMenuClosed(ea);
		}

		#region Command Events

		private void MenuItem_CheckedChanged(object sender, EventArgs e)
		{
			ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
			MenuCommand cmd = (MenuCommand)menuItem.Tag;
			// Keeps the command in sync when CheckOnClick toggles the item.
			cmd.CheckState = menuItem.CheckState;
		}

		/// <summary>
		/// Handles the MenuItem_Click event of the menuItem control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void MenuItem_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
			MenuCommand cmd = (MenuCommand)menuItem.Tag;
			cmd.PerformExecute();
			// Runs after execution so a state the command changed itself shows on the item.
			menuItem.CheckState = cmd.CheckState;
		}

		#endregion

		#endregion
	}
}

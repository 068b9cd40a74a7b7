namespace EvteTo.CustomControls.GridViewEx.ContextMenu
{
	/// <summary>
	/// Provides data for the MenuDisplaying event.
	/// </summary>
	public class MenuDisplayingEventArgs : MenuEventArgs
	{
		#region Implementation

		/// <summary>
		/// Defaults to false, so the menu opens unless a handler asks otherwise.
		/// </summary>
		private bool mCancel;

		/// <summary>
		/// Carries the mode chosen while the request was checked, so every menu in one request
		/// reports the same mode.
		/// </summary>
		private readonly MenuDisplayMode mDisplayMode;

		#endregion


		#region Properties

		/// <summary>
		/// Gets the display mode, that was set for the context menu.
		/// </summary>
		/// <value>The display mode.</value>
		public MenuDisplayMode DisplayMode
		{
			get
			{
				return mDisplayMode;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the menu display can be cancelled.
		/// </summary>
		/// <value><c>true</c> if cancel; otherwise, <c>false</c>.</value>
		/// <remarks>When set to true, the menu will not display. Use this to abort
		/// menu showing in event handler for the MenuDisplaying event.</remarks>
		public bool Cancel
		{
			get
			{
				return mCancel;
			}
			// Copied back to the drop-down's Opening cancel flag, so setting it stops the window
			// from opening.
			set
			{
				mCancel = value;
			}
		}

		#endregion


		#region Constructos

		/// <summary>
		/// Initializes a new instance of the <see cref="MenuDisplayingEventArgs"/> class.
		/// </summary>
		/// <param name="menu">The menu.</param>
		/// <param name="displayMode">The display mode.</param>
		public MenuDisplayingEventArgs(object menu, MenuDisplayMode displayMode) : base(menu)
		{
			mDisplayMode = displayMode;
		}
		#endregion
	}
}

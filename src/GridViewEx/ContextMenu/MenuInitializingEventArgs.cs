namespace EvteTo.CustomControls.GridViewEx.ContextMenu
{
	using System;
	using EvteTo.CustomControls.GridViewEx;

	/// <summary>
	/// Provides data for the MenuInitializing event.
	/// </summary>
	public class MenuInitializingEventArgs : EventArgs
	{
		#region Implementation

		/// <summary>
		/// Keeps the original request so handlers can inspect the grid, row and hit location before
		/// any commands are gathered.
		/// </summary>
		private readonly GridViewExContextMenuDisplayEventArgs mRequestData;

		private readonly MenuDisplayMode mDisplayMode;

		/// <summary>
		/// Checked by the manager right after the handlers return; when true, no commands are
		/// gathered and nothing is shown.
		/// </summary>
		private bool mCancel;

		#endregion


		#region Properties

		/// <summary>
		/// Gets the request data.
		/// </summary>
		/// <value>The request data.</value>
		/// <remarks>This property contains the data about the current context
		/// menu request.</remarks>
		public GridViewExContextMenuDisplayEventArgs RequestData
		{
			get
			{
				return mRequestData;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the initialization process can be cancelled.
		/// </summary>
		/// <value><c>true</c> if cancel; otherwise, <c>false</c>.</value>
		public bool Cancel
		{
			get
			{
				return mCancel;
			}
			set
			{
				mCancel = value;
			}
		}

		/// <summary>
		/// Gets the display mode, that the Context Menu Manager has set.
		/// </summary>
		/// <value>The display mode.</value>
		public MenuDisplayMode DisplayMode
		{
			get
			{
				return mDisplayMode;
			}
		}

		#endregion


		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="MenuInitializingEventArgs"/> class.
		/// </summary>
		/// <param name="requestData">The context menu request.</param>
		/// <param name="displayMode">The display mode.</param>
		public MenuInitializingEventArgs(GridViewExContextMenuDisplayEventArgs requestData, MenuDisplayMode displayMode)
		{
			mRequestData = requestData;
			// The mode was already fixed by the request check and is only reported here, not
			// changed.
			mDisplayMode = displayMode;
		}

		#endregion
	}
}

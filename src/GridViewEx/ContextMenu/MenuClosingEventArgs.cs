namespace EvteTo.CustomControls.GridViewEx.ContextMenu
{
	/// <summary>
	/// Provides data for the MenuClosing event.
	/// </summary>
	public class MenuClosingEventArgs : MenuEventArgs
	{
		#region Implementation

		/// <summary>
		/// Starts false, so the menu closes unless a handler sets it.
		/// </summary>
		private bool mCancel;

		/// <summary>
		/// Fixed at construction; handlers can read the reason but never change it.
		/// </summary>
		private readonly MenuCloseReason mCloseReason;

		#endregion


		#region Properties

		/// <summary>
		/// Gets the reason, why the menu is closing.
		/// </summary>
		/// <value>The close reason.</value>
		public MenuCloseReason CloseReason
		{
			get
			{
				return mCloseReason;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the event should be canceled.
		/// </summary>
		/// <value><c>true</c> if cancel; otherwise, <c>false</c>.</value>
		/// <remarks>This property specifies whether the event should be canceled.
		/// When set to true, the event will be canceled and the menu will stay
		/// open.
		/// If this property is set to false (this is it's default value), the 
		/// event will not be canceled, but note that the <see cref="MenuCommand.CloseMenuOnClick"/> property
		/// of the <see cref="MenuCommand"/> instance that closed the menu is not ignored.
		/// If the property <see cref="MenuCommand.CloseMenuOnClick"/> is set to true and
		/// the Cancel property is set to false, the various closing events will be
		/// raised, but the menu will close after that (as if didn't handle the event at all).</remarks>
		public bool Cancel
		{
			get
			{
				return mCancel;
			}
			// Copied back to the drop-down's own Closing cancel flag after all handlers run, so
			// the last handler to set it wins.
			set
			{
				mCancel = value;
			}
		}

		#endregion


		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="MenuClosingEventArgs"/> class.
		/// </summary>
		/// <param name="menu">The menu.</param>
		/// <param name="closeReason">The close reason.</param>
		public MenuClosingEventArgs(object menu, MenuCloseReason closeReason) : base(menu)
		{
			// The reason arrives already mapped from the drop-down reason; an unmapped drop-down
			// reason shows up here as ItemClick.
			mCloseReason = closeReason;
		}

		#endregion
	}
}

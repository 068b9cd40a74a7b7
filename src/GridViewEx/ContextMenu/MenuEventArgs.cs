namespace EvteTo.CustomControls.GridViewEx.ContextMenu
{
	using System;

	/// <summary>
	/// Provides data for the MenuXXX notifications.
	/// </summary>
	public class MenuEventArgs : EventArgs
	{
		#region Implementation

		/// <summary>
		/// Holds the sender passed by the manager; null when the notification is for the top-level
		/// menu and per-menu events are off.
		/// </summary>
		private readonly object mMenu;

		#endregion


		#region Properties

		/// <summary>
		/// Gets the menu.
		/// </summary>
		/// <value>The menu.</value>
		/// <remarks>
		/// This property will be of type object, so the data returned can be the object
		/// that raised the menu event. Usually this object is 
		/// System.Windows.Forms.ContextMenuStrip, but it also uses objects of the
		/// following types: System.Windows.Forms.ToolStripOverflowButton,
		/// System.Windows.Forms.ToolStripDropDownMenu
		/// </remarks>
		public object Menu
		{
			get
			{
				return mMenu;
			}
		}

		#endregion


		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="MenuEventArgs"/> class.
		/// </summary>
		/// <param name="menu">The menu.</param>
		public MenuEventArgs(object menu)
		{
			// Stored as given, so a null menu is accepted and passed through to handlers
			// unchanged.
			mMenu = menu;
		}

		#endregion
	}
}

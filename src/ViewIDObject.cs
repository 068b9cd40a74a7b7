using System.ComponentModel;

namespace EvteTo.CustomControls
{
	/// <summary>
	/// View object.
	/// </summary>
	[DesignTimeVisible(false)]
	[TypeConverter(typeof(ViewIDsConverter))]
	public class ViewIDObject : Component
	{
		/// <summary>
		/// View ID.
		/// </summary>
		[Category("Extended Properties")]
		[Description("View ID.")]
		public ViewID ViewID
		{
			get { return m_viewID; }
			// Stores the value unchanged, so any ViewID set from the property grid or code is kept
			// as given.
			set { m_viewID = value; }
		}

		/// <summary>
		/// View ID.
		/// </summary>
		private ViewID m_viewID;
	}
}

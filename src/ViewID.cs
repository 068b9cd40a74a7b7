namespace EvteTo.CustomControls
{
	/// <summary>
	/// Identifies a view; a ViewIDObject carries one.
	/// </summary>
	public struct ViewID
	{
		private int m_id;

		public ViewID(int id)
		{
			m_id = id;
		}

		public int ID
		{
			get { return m_id; }
		}
	}
}

/*
 * Defines 22 integer flags, each a distinct single bit from 0x00000001 up to 0x00200000, so any
 * mix of them fits in one int combined with | and tested with &. For example, WS_EX_DOCKLEFT |
 * WS_EX_HASCLOSEBTN gives 0x00080020, and (style & WS_EX_HASCLOSEBTN) != 0 then holds.
 */
namespace EvteTo.CustomControls
{
	/// <summary>
	/// Summary description for WindowStyles.
	/// </summary>
	public class WindowStyles
	{
		public const int WS_EX_CLIENTEDGE    = 0x00000001;
		public const int WS_EX_WINDOWEDGE    = 0x00000002;
		public const int WS_EX_FLATEDGE      = 0x00000004;
		public const int WS_EX_SLIDEHORZ     = 0x00000008;
		public const int WS_EX_SLIDEVERT     = 0x00000010;
		public const int WS_EX_DOCKLEFT      = 0x00000020;
		public const int WS_EX_DOCKRIGHT     = 0x00000040;
		public const int WS_EX_DOCKTOP       = 0x00000080;
		public const int WS_EX_DOCKBOTTOM    = 0x00000100;
		public const int WS_EX_DOCKFILL      = 0x00000200;
		public const int WS_EX_FLOAT         = 0x00000400;
		public const int WS_EX_OPEN          = 0x00000800;
		public const int WS_EX_HASSPLITTER   = 0x00001000;
		public const int WS_EX_BAR           = 0x00002000;
		public const int WS_EX_ALLOWRESIZING = 0x00004000;
		public const int WS_EX_FIXEDBAR      = 0x00008000;
		public const int WS_EX_NODOCKING     = 0x00010000;
		public const int WS_EX_HASTEXT       = 0x00020000;
		public const int WS_EX_HASDEFSLIDINGBTN = 0x00040000;
		public const int WS_EX_HASCLOSEBTN      = 0x00080000;
		public const int WS_EX_HASCONTEXTMENU   = 0x00100000;
		/// <summary>
		/// Highest bit in use, bit 21; a new flag needs an unused bit such as 0x00400000 to stay
		/// combinable with the rest.
		/// </summary>
		public const int WS_EX_3DSPLITTERBORDER = 0x00200000;
	}
}

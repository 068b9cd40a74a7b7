namespace EvteTo.CustomControls.Win32
{
    /// <summary>
    /// The common-control notification codes, custom-draw values and tool flags, and the callback
    /// type handed to the list view's BeginInvoke event.
    /// </summary>
    public class User32
    {
        public delegate void CallbackDelegate(params object[] args);

        public const int NM_CUSTOMDRAW = -12;
        public const int LVN_BEGINDRAG = -109;
        public const int LVN_BEGINRDRAG = -111;

        public const int HDN_ITEMCLICKA = -302;
        public const int HDN_ITEMDBLCLICKA = -303;
        public const int HDN_DIVIDERDBLCLICKA = -305;
        public const int HDN_BEGINTRACKA = -306;
        public const int HDN_ENDTRACKA = -307;
        public const int HDN_BEGINDRAG = -310;
        public const int HDN_ENDDRAG = -311;
        public const int HDN_ITEMCHANGEDW = -321;
        public const int HDN_ITEMCLICKW = -322;
        public const int HDN_ITEMDBLCLICKW = -323;
        public const int HDN_DIVIDERDBLCLICKW = -325;
        public const int HDN_BEGINTRACKW = -326;
        public const int HDN_ENDTRACKW = -327;
        public const int HDN_GETDISPINFO = -329;

        public const int CDDS_PREPAINT = 0x00000001;
        public const int CDDS_POSTPAINT = 0x00000002;
        public const int CDDS_ITEMPREPAINT = 0x00010001;
        public const int CDRF_DODEFAULT = 0x00000000;
        public const int CDRF_SKIPDEFAULT = 0x00000004;
        public const int CDRF_NOTIFYPOSTPAINT = 0x00000010;
        public const int CDRF_NOTIFYITEMDRAW = 0x00000020;

        public const int TTF_SUBCLASS = 0x0010;
    }
}

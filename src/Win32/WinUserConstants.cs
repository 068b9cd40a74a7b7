namespace EvteTo.CustomControls.Win32
{
    /// <summary>
    /// System metric indexes and window messages of user32.
    /// </summary>
    public class WinUserConstants
    {
        public const int SM_CXVSCROLL = 2;
        public const int SM_CYHSCROLL = 3;
        public const int WM_SETFONT = 0x0030;
    }

    public enum HeaderControlMessages
    {
        HDM_HITTEST = 0x1206,
        HDM_ORDERTOINDEX = 0x120F,
        HDM_GETORDERARRAY = 0x1211,
        HDM_SETORDERARRAY = 0x1212
    }

    public enum HeaderControlHitTestFlags : uint
    {
        HHT_NOWHERE = 0x0001,
        HHT_ONDIVIDER = 0x0004
    }

    public enum TreeViewMessages
    {
        TVM_GETNEXTITEM = 0x110A
    }

    public enum TreeViewGetNext : uint
    {
        TVGN_PARENT = 0x0003,
        TVGN_FIRSTVISIBLE = 0x0005,
        TVGN_NEXTVISIBLE = 0x0006
    }

    public enum PatBltTypes : uint
    {
        SRCCOPY = 0x00CC0020
    }

    /// <summary>
    /// The part of a list view whose size a hit test is about.
    /// </summary>
    public enum HitTestSizing
    {
        None,
        Header,
        Body,
        EndColumn
    }
}

using System.Runtime.InteropServices;

namespace EvteTo.CustomControls.Win32
{
    /// <summary>
    /// The Win32 RECT: four signed ints, the left, top, right and bottom edges in that order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        public RECT(int Left, int Top, int Right, int Bottom)
        {
            left = Left;
            top = Top;
            right = Right;
            bottom = Bottom;
        }

        public int Width()
        {
            return right - left;
        }

        public int Height()
        {
            return bottom - top;
        }

        public bool IsEmpty()
        {
            return right <= left || bottom <= top;
        }
    }
}

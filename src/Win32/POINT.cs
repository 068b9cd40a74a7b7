/*
 * Holds an integer x and y coordinate pair as a value type, set field by field or through the
 * constructor.
 */
namespace EvteTo.CustomControls.Win32
{
    public struct POINT
    {
        public int x;
        public int y;

        public POINT(int X, int Y)
        {
            x = X;
            y = Y;
        }
    }
}

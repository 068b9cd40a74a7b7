namespace EvteTo.CustomControls
{
    public enum HitTestScrollBtn
    {
        None = 0,
        Left = 1,
        Right = 2,
    }

    public delegate void ScrollTabBtnEventHandler(int scroll);
}

/*
 * Declares a delegate that reads a value from an untyped instance, and an enum of hit areas in a
 * group header that starts at Content.
 */
namespace EvteTo.CustomControls.GridViewEx.Data
{
    public delegate object GetPropertyValueDelegate(object instance);

    public enum GroupHeaderHitTestInfo
    {
        Content = 0,
        ExpandCollapseButton = 1,
        CheckBoxElement = 2,
    }
}

/*
 * Lists states used by grid columns: meter data modes, progress outcomes, header checkbox behavior
 * and traffic-light states. Each enum starts at 0, so an unset value reads as its first member,
 * such as Status, InProgressUnknownPercentage, Programatic or Green.
 */
namespace EvteTo.CustomControls.GridViewEx.Columns
{
    public enum GridViewExMeterDataState
    {
        Status = 0,
        Progress = 1,
    }

    public enum GridViewExProgressDataState
    {
        InProgressUnknownPercentage = 0,
        InProgress = 1,
        Failed = 2,
        Succeeded = 3,
    }

    public enum HeaderCheckBoxBehavior
    {
        Programatic = 0,
        Automatic = 1,
    }

    public enum TrafficLightState
    {
        Green = 0,
        Yellow = 1,
        Red = 2,
        Unknown = 3,
        Nothing = 4,
    }
}

/*
 * Each value is the flag-string position that EventManager.HandleEvents checks for that event.
 * None (0) and Last (18) have no event, and Last is one past the highest event value.
 */
namespace Sony.Vegas
{
    public enum EventType
    {
        None = 0,
        Project_Closed = 1,
        Project_Opened = 2,
        Project_Changed = 3,
        Track_Changed = 4,
        Track_EventAdded = 5,
        Track_EventRemoved = 6,
        TrackEvent_Changed = 7,
        TrackEvent_StartChanged = 8,
        TrackEvent_LengthChanged = 9,
        TrackEvent_SelectedChanged = 10,
        TrackEvent_MuteChanged = 11,
        TrackEvent_LoopChanged = 12,
        TrackEvent_LockedChanged = 13,
        TrackEvent_TakeAdded = 14,
        TrackEvent_TakeRemoved = 15,
        AudioEvent_NormalizeChanged = 16,
        Take_NameChanged = 17,
        Last = 18
    }
}

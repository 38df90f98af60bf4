/*
 * Turns a string of per-event flags into .NET events. HandleEvents scans the string, and each '*'
 * at position i raises, through HandleEvent and FireEvent, the public event bound to EventType
 * value i. Each event keeps its own delegate field, which only the synchronized add and remove
 * accessors change. Handlers receive this manager as sender and EventArgs.Empty. A handler's
 * exception is shown in a message box and doesn't stop the later flags.
 */
using System;
using System.Runtime.CompilerServices;

namespace Sony.Vegas
{
    public class EventManager
    {
        /// <summary>
        /// Only '*' counts as flagged; HandleEvents skips every other character, '-' included.
        /// </summary>
        private const char EventFlag_Unflagged = '-';
        private const char EventFlag_Flagged = '*';

        private DomainManager myDomainManager;

        /// <summary>
        /// Each field is null while its event has no subscribers, and Delegate.Remove of the last
        /// handler sets it back to null.
        /// </summary>
        private EventHandler myOnProjectOpened;
        private EventHandler myOnProjectClosed;
        private EventHandler myOnProjectChanged;
        private EventHandler myOnTrackChanged;
        private EventHandler myOnTrackEventAdded;
        private EventHandler myOnTrackEventRemoved;
        private EventHandler myOnTrackEventChanged;
        private EventHandler myOnTrackEventStartChanged;
        private EventHandler myOnTrackEventLengthChanged;
        private EventHandler myOnTrackEventSelectedChanged;
        private EventHandler myOnTrackEventMuteChanged;
        private EventHandler myOnTrackEventLoopChanged;
        private EventHandler myOnTrackEventLockedChanged;
        private EventHandler myOnAudioEventNormalizeChanged;
        private EventHandler myOnTakeAdded;
        private EventHandler myOnTakeRemoved;
        private EventHandler myOnTakeNameChanged;

        internal EventManager(DomainManager domainManager)
        {
            myDomainManager = domainManager;
        }

        /// <summary>
        /// Position i is EventType value i, and events fire in ascending position, not in the order
        /// they happened. For example, "-**" raises ProjectClosed (1) and then ProjectOpened (2). A
        /// string shorter than 18 raises nothing for the positions past its end, and a null string
        /// throws NullReferenceException.
        /// </summary>
        internal void HandleEvents(string eventFlags)
        {
            int count = eventFlags.Length;
            for (int i = 0; i < count; ++i)
            {
                char flag = eventFlags[i];
                if (flag != EventFlag_Flagged)
                    continue;

                HandleEvent(i);
            }
        }

        private void HandleEvent(int type)
        {
            try
            {
                // Values with no case, such as 0 (None) or 18 (Last) and above, do nothing.
                switch((EventType)type)
                {
                    case EventType.Project_Opened:
                        FireEvent(myOnProjectOpened);
                        break;
                    case EventType.Project_Closed:
                        FireEvent(myOnProjectClosed);
                        break;
                    case EventType.Project_Changed:
                        FireEvent(myOnProjectChanged);
                        break;
                    case EventType.Track_Changed:
                        FireEvent(myOnTrackChanged);
                        break;
                    case EventType.Track_EventAdded:
                        FireEvent(myOnTrackEventAdded);
                        break;
                    case EventType.Track_EventRemoved:
                        FireEvent(myOnTrackEventRemoved);
                        break;
                    case EventType.TrackEvent_Changed:
                        FireEvent(myOnTrackEventChanged);
                        break;
                    case EventType.TrackEvent_StartChanged:
                        FireEvent(myOnTrackEventStartChanged);
                        break;
                    case EventType.TrackEvent_LengthChanged:
                        FireEvent(myOnTrackEventLengthChanged);
                        break;
                    case EventType.TrackEvent_SelectedChanged:
                        FireEvent(myOnTrackEventSelectedChanged);
                        break;
                    case EventType.TrackEvent_MuteChanged:
                        FireEvent(myOnTrackEventMuteChanged);
                        break;
                    case EventType.TrackEvent_LoopChanged:
                        FireEvent(myOnTrackEventLoopChanged);
                        break;
                    case EventType.TrackEvent_LockedChanged:
                        FireEvent(myOnTrackEventLockedChanged);
                        break;
                    case EventType.TrackEvent_TakeAdded:
                        FireEvent(myOnTakeAdded);
                        break;
                    case EventType.TrackEvent_TakeRemoved:
                        FireEvent(myOnTakeRemoved);
                        break;
                    case EventType.AudioEvent_NormalizeChanged:
                        FireEvent(myOnAudioEventNormalizeChanged);
                        break;
                    case EventType.Take_NameChanged:
                        FireEvent(myOnTakeNameChanged);
                        break;
                }
            }
            catch(Exception ex)
            {
                // Catching per event lets HandleEvents move on to the next flag after a failing
                // handler.
                System.Windows.Forms.MessageBox.Show("error in handle event:\n" + ex);
            }
        }

        /// <summary>
        /// handler is the field's value as HandleEvent read it, so the null check and the call see
        /// the same delegate even if a subscriber changes the field in between.
        /// </summary>
        private void FireEvent(EventHandler handler)
        {
            if (null == handler)
                return;

            // Multicast handlers run in subscription order, and one that throws stops the rest for
            // that event.
            handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised when position 2 (Project_Opened) of the flag string is '*'.
        /// </summary>
        public event EventHandler ProjectOpened
        {
            // Synchronized locks on this instance, so concurrent add and remove calls can't lose
            // each other's changes to the delegate field; raising an event doesn't take this lock.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { myOnProjectOpened = (EventHandler)Delegate.Combine(myOnProjectOpened, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { myOnProjectOpened = (EventHandler)Delegate.Remove(myOnProjectOpened, value); }
        }

        /// <summary>
        /// Raised for position 1 (Project_Closed), so a string flagging both raises this before
        /// ProjectOpened.
        /// </summary>
        public event EventHandler ProjectClosed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { myOnProjectClosed = (EventHandler)Delegate.Combine(myOnProjectClosed, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { myOnProjectClosed = (EventHandler)Delegate.Remove(myOnProjectClosed, value); }
        }

        /// <summary>
        /// Raised for a '*' at position 3 (Project_Changed).
        /// </summary>
        public event EventHandler ProjectChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { myOnProjectChanged = (EventHandler)Delegate.Combine(myOnProjectChanged, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { myOnProjectChanged = (EventHandler)Delegate.Remove(myOnProjectChanged, value); }
        }

        /// <summary>
        /// Raised for a '*' at position 4 (Track_Changed).
        /// </summary>
        public event EventHandler TrackChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { myOnTrackChanged = (EventHandler)Delegate.Combine(myOnTrackChanged, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { myOnTrackChanged = (EventHandler)Delegate.Remove(myOnTrackChanged, value); }
        }

        /// <summary>
        /// Raised for a '*' at position 5 (Track_EventAdded).
        /// </summary>
        public event EventHandler TrackEventAdded
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { myOnTrackEventAdded = (EventHandler)Delegate.Combine(myOnTrackEventAdded, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { myOnTrackEventAdded = (EventHandler)Delegate.Remove(myOnTrackEventAdded, value); }
        }

        /// <summary>
        /// Raised for a '*' at position 6 (Track_EventRemoved).
        /// </summary>
        public event EventHandler TrackEventRemoved
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { myOnTrackEventRemoved = (EventHandler)Delegate.Combine(myOnTrackEventRemoved, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { myOnTrackEventRemoved = (EventHandler)Delegate.Remove(myOnTrackEventRemoved, value); }
        }

        /// <summary>
        /// Raised for a '*' at position 7 (TrackEvent_Changed).
        /// </summary>
        public event EventHandler TrackEventChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { myOnTrackEventChanged = (EventHandler)Delegate.Combine(myOnTrackEventChanged, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { myOnTrackEventChanged = (EventHandler)Delegate.Remove(myOnTrackEventChanged, value); }
        }

        /// <summary>
        /// Raised for a '*' at position 8 (TrackEvent_StartChanged).
        /// </summary>
        public event EventHandler TrackEventStartChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { myOnTrackEventStartChanged = (EventHandler)Delegate.Combine(myOnTrackEventStartChanged, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { myOnTrackEventStartChanged = (EventHandler)Delegate.Remove(myOnTrackEventStartChanged, value); }
        }

        /// <summary>
        /// Raised for a '*' at position 9 (TrackEvent_LengthChanged).
        /// </summary>
        public event EventHandler TrackEventLengthChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { myOnTrackEventLengthChanged = (EventHandler)Delegate.Combine(myOnTrackEventLengthChanged, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { myOnTrackEventLengthChanged = (EventHandler)Delegate.Remove(myOnTrackEventLengthChanged, value); }
        }

        /// <summary>
        /// Raised for a '*' at position 10 (TrackEvent_SelectedChanged).
        /// </summary>
        public event EventHandler TrackEventSelectedChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { myOnTrackEventSelectedChanged = (EventHandler)Delegate.Combine(myOnTrackEventSelectedChanged, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { myOnTrackEventSelectedChanged = (EventHandler)Delegate.Remove(myOnTrackEventSelectedChanged, value); }
        }

        /// <summary>
        /// Raised for a '*' at position 11 (TrackEvent_MuteChanged).
        /// </summary>
        public event EventHandler TrackEventMuteChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { myOnTrackEventMuteChanged = (EventHandler)Delegate.Combine(myOnTrackEventMuteChanged, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { myOnTrackEventMuteChanged = (EventHandler)Delegate.Remove(myOnTrackEventMuteChanged, value); }
        }

        /// <summary>
        /// Raised for a '*' at position 12 (TrackEvent_LoopChanged).
        /// </summary>
        public event EventHandler TrackEventLoopChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { myOnTrackEventLoopChanged = (EventHandler)Delegate.Combine(myOnTrackEventLoopChanged, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { myOnTrackEventLoopChanged = (EventHandler)Delegate.Remove(myOnTrackEventLoopChanged, value); }
        }

        /// <summary>
        /// Raised for a '*' at position 13 (TrackEvent_LockedChanged).
        /// </summary>
        public event EventHandler TrackEventLockedChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { myOnTrackEventLockedChanged = (EventHandler)Delegate.Combine(myOnTrackEventLockedChanged, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { myOnTrackEventLockedChanged = (EventHandler)Delegate.Remove(myOnTrackEventLockedChanged, value); }
        }

        /// <summary>
        /// Raised for position 16 (AudioEvent_NormalizeChanged), after TakeAdded and TakeRemoved
        /// when all three are flagged.
        /// </summary>
        public event EventHandler AudioEventNormalizeChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { myOnAudioEventNormalizeChanged = (EventHandler)Delegate.Combine(myOnAudioEventNormalizeChanged, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { myOnAudioEventNormalizeChanged = (EventHandler)Delegate.Remove(myOnAudioEventNormalizeChanged, value); }
        }

        /// <summary>
        /// Raised for a '*' at position 14 (TrackEvent_TakeAdded).
        /// </summary>
        public event EventHandler TakeAdded
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { myOnTakeAdded = (EventHandler)Delegate.Combine(myOnTakeAdded, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { myOnTakeAdded = (EventHandler)Delegate.Remove(myOnTakeAdded, value); }
        }

        /// <summary>
        /// Raised for a '*' at position 15 (TrackEvent_TakeRemoved).
        /// </summary>
        public event EventHandler TakeRemoved
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { myOnTakeRemoved = (EventHandler)Delegate.Combine(myOnTakeRemoved, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { myOnTakeRemoved = (EventHandler)Delegate.Remove(myOnTakeRemoved, value); }
        }

        /// <summary>
        /// Raised for position 17 (Take_NameChanged), the last event position HandleEvents can
        /// fire.
        /// </summary>
        public event EventHandler TakeNameChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { myOnTakeNameChanged = (EventHandler)Delegate.Combine(myOnTakeNameChanged, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { myOnTakeNameChanged = (EventHandler)Delegate.Remove(myOnTakeNameChanged, value); }
        }
    }
}

/*
 * Event data for device messages: the device ID is required, and deck-mode events add the deck
 * mode.
 */
using System;
using Sony.RaldaVo;

namespace Sony.RaldaVo.ExternalVideoDevice
{
    public class DeviceInfoEventArgs : EventArgs
    {
        public DeviceInfoEventArgs(IMessage msg)
        {
            // A message without an "ID" entry is rejected with ArgumentException.
            if (msg.FindGuid("ID", 0, out DeviceID) != 0)
            {
                throw new ArgumentException();
            }
            this.myMsg = msg;
        }

        protected IMessage myMsg;
        public readonly Guid DeviceID;
    }

    public class DeckModeEventArgs : DeviceInfoEventArgs
    {
        public DeckModeEventArgs(IMessage msg)
            : base(msg)
        {
            int mode;
            if (msg.FindInt32("Mode", 0, out mode) != 0)
            {
                throw new ArgumentException();
            }
            // The integer is cast without a range check, so a value not defined in DeckMode is
            // kept as is.
            myDeckMode = (DeckMode) mode;
        }

        public DeckMode DeckMode
        {
            get
            {
                return myDeckMode;
            }
        }

        protected DeckMode myDeckMode;
    }
}

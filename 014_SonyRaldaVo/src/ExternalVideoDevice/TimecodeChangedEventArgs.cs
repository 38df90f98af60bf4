/*
 * Event data for a timecode change that keeps the timecode as its type and BCD value rather than
 * as the message's object.
 */
using System;

namespace Sony.RaldaVo.ExternalVideoDevice
{
    public class TimecodeChangedEventArgs : EventArgs
    {
        public TimecodeChangedEventArgs(IMessage msg)
            : base()
        {
            Object o = null;
            if (msg.FindObject("tc", 0, out o) != 0)
            {
                throw new ArgumentException();
            }
            ISMPTETimecode smpte = (ISMPTETimecode)o;
            mySmpteType = smpte.Type();
            myBCD = smpte.ConvertToBCD();
        }

        /// <summary>
        /// Rebuilds the value into an editable timecode supplied by the caller; a null timecode is
        /// rejected.
        /// </summary>
        public void GetTimecode(IEditSMPTETimecode smpte)
        {
            if (smpte == null)
            {
                throw new ArgumentException();
            }
            smpte.InitFromBCD(mySmpteType, myBCD);
        }

        private SMPTEType mySmpteType;
        private uint myBCD;
    }
}

/*
 * Event data read lazily from a capture message: the file name for file events, plus the In and
 * Out timecodes for clip events, each looked up on first access and then cached.
 */
using System;

namespace Sony.RaldaVo.ExternalVideoDevice
{
    public class CaptureFileEventArgs : EventArgs
    {
        public CaptureFileEventArgs(IMessage msg)
            : base()
        {
            myMsg = msg;
        }

        public String FileName
        {
            get
            {
                // Only the first "FileName" value is read, and only while no name is cached, so a
                // name set through the setter wins over the message.
                if (myFileName == null && myMsg != null)
                {
                    myMsg.FindString("FileName", 0, out myFileName);
                }
                return myFileName;
            }
            set
            {
                myFileName = value;
            }
        }

        protected IMessage myMsg;
        protected String myFileName;
    }

    public class CaptureClipEventArgs : CaptureFileEventArgs
    {
        public CaptureClipEventArgs(IMessage msg)
            : base(msg)
        {
        }

        public ISMPTETimecode TCIn
        {
            get
            {
                if (myTCIn == null && myMsg != null)
                {
                    object o;
                    if (myMsg.FindObject("In", 0, out o) == 0)
                    {
                        // If the "In" entry is not a timecode, the cast gives null and the lookup
                        // is repeated on the next access; "Out" below behaves the same.
                        myTCIn = o as ISMPTETimecode;
                    }
                }
                return myTCIn;
            }
        }

        public ISMPTETimecode TCOut
        {
            get
            {
                if (myTCOut == null && myMsg != null)
                {
                    object o;
                    if (myMsg.FindObject("Out", 0, out o) == 0)
                    {
                        myTCOut = o as ISMPTETimecode;
                    }
                }
                return myTCOut;
            }
        }

        private ISMPTETimecode myTCIn;
        private ISMPTETimecode myTCOut;
    }
}

/*
 * Event data holding a frame count, either set directly or read from a message's "FrameCount"
 * entry.
 */
using System;

namespace Sony.RaldaVo.ExternalVideoDevice
{
    public class FrameCountEventArgs : EventArgs
    {
        public FrameCountEventArgs()
        {
        }

        public FrameCountEventArgs(IMessage msg)
        {
            // A message without that entry is rejected.
            if (msg.FindInt64("FrameCount", 0, out FrameCount) != 0)
            {
                throw new ArgumentException();
            }
        }

        public long FrameCount;
    }
}

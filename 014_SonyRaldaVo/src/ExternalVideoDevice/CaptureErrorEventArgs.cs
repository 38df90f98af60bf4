/*
 * Event data that carries the error message object as received, with no parsing.
 */
using System;
using Sony.RaldaVo;

namespace Sony.RaldaVo.ExternalVideoDevice
{
    public class CaptureErrorEventArgs : EventArgs
    {
        public CaptureErrorEventArgs(IMessage msg)
            : base()
        {
            this.Message = msg;
        }

        public readonly IMessage Message;
    }
}

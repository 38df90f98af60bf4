/*
 * Carries the message for host names rejected by NetRenderServiceURL: empty, over 255 characters,
 * or holding a disallowed character.
 */
using System;
using System.Runtime.Serialization;

namespace Sony.Vegas.NetRender
{
    [Serializable]
    public class IllegalHostNameException : ApplicationException
    {
        public IllegalHostNameException(string msg) : base(msg) { }
        protected IllegalHostNameException(SerializationInfo info,
                             StreamingContext context) : base(info, context) { }
    }
}

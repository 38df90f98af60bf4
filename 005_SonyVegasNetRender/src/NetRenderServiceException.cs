/*
 * Raised for ports outside 1024 to 65535 and for host names DNS resolves to no address;
 * serializable with a deserialization constructor.
 */
using System;
using System.Runtime.Serialization;

namespace Sony.Vegas.NetRender
{
    [Serializable]
    public class NetRenderServiceException : System.ApplicationException
    {
        public NetRenderServiceException(string msg) : base(msg) { }
        protected NetRenderServiceException(SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
    }
}

using System.Net;
using Sony.Vegas.NetRender;
using Xunit;

namespace Tests.P005
{
    /// <summary>Service addresses as the service's start reads them and as the remoting calls use them.</summary>
    public class ServiceURLTests
    {
        [Fact]
        public void Http_address_with_no_port_takes_the_default_port()
        {
            NetRenderServiceURL url = NetRenderServiceURL.FromString("http://127.0.0.1/netrenderservice", 8090);
            Assert.Equal(8090, url.Port);
            Assert.Equal("http://127.0.0.1:8090/netrenderservice", url.ToURL());
        }

        [Fact]
        public void IPv6_address_is_bracketed_before_the_port()
        {
            NetRenderServiceURL url = NetRenderServiceURL.FromString("tcp://localhost:8090/netrenderservice", 8090);
            url.Address = IPAddress.IPv6Loopback;
            Assert.Equal("tcp://[::1]:8090/netrenderservice", url.ToURL());
        }
    }
}

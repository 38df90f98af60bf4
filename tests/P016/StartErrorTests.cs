using Sony.RaldaVo.SfBdMuxCom;
using Xunit;

namespace Tests.P016
{
    public class StartErrorTests
    {
        [Fact]
        public void Start_before_Initialize_reports_the_exception()
        {
            CSfBdMux mux = new CSfBdMux();
            Assert.Equal((int)SfBdMuxStatusCode.SFBDMUX_SN_E_EXCEPTION, mux.Start("job.xml", 0x300));
        }
    }
}

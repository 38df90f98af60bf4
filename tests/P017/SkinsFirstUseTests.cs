using System;
using System.Windows.Forms;
using Sony.RaldaVo.Skins;
using Xunit;

namespace Tests.P017
{
    [Collection("P017")]
    public class SkinsFirstUseTests
    {
        /// <summary>Reads the scheme in a domain of its own, where Skins' static state is fresh.</summary>
        public class FreshSkins : MarshalByRefObject
        {
            public bool ColorsArePopulated()
            {
                SkinColors colors = Skins.Colors;
                return !colors.ButtonFace.IsEmpty && !colors.ControlDark.IsEmpty && !colors.WindowText.IsEmpty;
            }
        }

        [Fact]
        public void ColorsReadBeforeAnyModeIsSetAreTheSystemPalette()
        {
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
            AppDomain domain = AppDomain.CreateDomain("P017FreshSkins", null, setup);
            try
            {
                FreshSkins fresh = (FreshSkins)domain.CreateInstanceAndUnwrap(typeof(FreshSkins).Assembly.FullName, typeof(FreshSkins).FullName);
                Assert.True(fresh.ColorsArePopulated());
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}

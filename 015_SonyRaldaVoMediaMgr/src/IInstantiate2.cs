/*
 * A COM interface through which the host hands over its video capture manager and sets theme mode.
 */
using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.MediaMgr
{
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("55557796-0ECF-4d07-8999-2B20DADE97E7")]
    public interface IInstantiate2
    {
        void HandShakeIVidCapManager(IVidCapManager comObject);
        void SetXPThemeMode(bool isActive);
    }
}

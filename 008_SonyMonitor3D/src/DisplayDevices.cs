using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Sony.Monitor3D
{
    /// <summary>
    /// One display of the desktop.
    /// </summary>
    public class DisplayDeviceInfo
    {
        public DisplayDeviceInfo(Screen screen)
        {
            DeviceName = screen.DeviceName;
            PrimaryDevice = screen.Primary;
            DesktopBounds = screen.Bounds;
            // Every screen of the desktop is attached to it, and none mirrors another.
            AttachedToDesktop = true;
            MirroringDriver = false;
        }

        public readonly string DeviceName;
        public readonly bool AttachedToDesktop;
        public readonly bool MirroringDriver;
        public readonly bool PrimaryDevice;
        public readonly Rectangle DesktopBounds;
    }

    /// <summary>
    /// The displays of the desktop, as they are when enumerated.
    /// </summary>
    public class DisplayDevices : IEnumerable<DisplayDeviceInfo>
    {
        public IEnumerator<DisplayDeviceInfo> GetEnumerator()
        {
            foreach (Screen screen in Screen.AllScreens)
            {
                yield return new DisplayDeviceInfo(screen);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

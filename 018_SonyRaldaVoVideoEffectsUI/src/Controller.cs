using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.VideoEffectsUI
{
    /// <summary>
    /// The root object the editor's effect manager creates, once per host (IVideoEffectsUI). It
    /// keeps what the host hands over for every control: the host callbacks, the app frame,
    /// the local data path, the UI language and the zoom slider's tooltip texts.
    /// </summary>
    [ComVisible(true)]
    [Guid("3B0A6C52-8E31-4F0B-9C57-1E0D5C7A2F18")]
    [ClassInterface(ClassInterfaceType.None)]
    public class Controller : IVideoEffectsUI
    {
        public static string ZoomSliderToolTipZoomIn = null;
        public static string ZoomSliderToolTipZoomAdjust = null;
        public static string ZoomSliderToolTipZoomOut = null;

        /// <summary>
        /// The host given to Initialize; null before it and after Terminate.
        /// </summary>
        public static IGeneralHost Host = null;
        public static string HostLocalDataPath = null;
        public static int UserLCID = 0;
        public static IntPtr AppFrame = IntPtr.Zero;

        /// <summary>
        /// The styles every control of this UI takes.
        /// </summary>
        public static StyleManager Styles = new StyleManager();

        public void Initialize(String hostLocalDataPath, Int32 userLCID, IGeneralHost ghComObject)
        {
            HostLocalDataPath = hostLocalDataPath;
            UserLCID = userLCID;
            Host = ghComObject;
        }

        public void Terminate()
        {
            Host = null;
            AppFrame = IntPtr.Zero;
        }

        public void SetAppFrame(IntPtr hwndAppFrame)
        {
            AppFrame = hwndAppFrame;
        }

        public void SetZoomSliderToolTips(String zoomin, String zoommiddle, String zoomout)
        {
            ZoomSliderToolTipZoomIn = zoomin;
            ZoomSliderToolTipZoomAdjust = zoommiddle;
            ZoomSliderToolTipZoomOut = zoomout;
        }

        /// <summary>
        /// A system colour as the host wants it: the host's own when it uses custom colours,
        /// otherwise the system's.
        /// </summary>
        public static Color GetAppColor(Win32COLOR index, Color fallback)
        {
            if (Host != null)
            {
                uint custom;
                Host.GetUsingCustomAppColors(out custom);
                if (custom != 0)
                {
                    uint argb;
                    Host.GetCustomAppColor((uint)index, out argb);
                    return Color.FromArgb(unchecked((int)argb));
                }
            }
            return fallback;
        }
    }
}

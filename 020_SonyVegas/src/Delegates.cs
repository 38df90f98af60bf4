using System;

namespace Sony.Vegas
{
    /// <summary>Turns the host's event arguments into the typed managed event and calls its handler.</summary>
    internal delegate void VegasEventInvoker(VegasEventID id, object comArgs, Delegate handler);

    public delegate void ProjectOpeningEventHandler(object sender, ProjectOpeningEventArgs args);
    public delegate void RenderStatusEventHandler(object sender, RenderStatusEventArgs args);
    public delegate void MissingMediaEventHandler(object sender, MissingMediaEventArgs args);
    public delegate void StatusLogEventHandler(object sender, StatusLogEventArgs args);
    public delegate void ProgressEventHandler(object sender, ProgressEventArgs args);
    public delegate void CaptionDoubleClickEventHandler(object sender, CaptionDoubleClickEventArgs args);

    internal delegate void VideoColorGetter(out Sony.RaldaVo.SFDIBPIXEL value);
    internal delegate void VideoColorSetter(Sony.RaldaVo.SFDIBPIXEL value);
}

namespace Sony.RaldaVo
{
    using System.Runtime.InteropServices;

    /// <summary>A floating-point pixel as the editor's frame buffers hold it (blue, green, red, alpha).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SFDIBPIXEL
    {
        public float Blue;
        public float Green;
        public float Red;
        public float Alpha;
    }
}

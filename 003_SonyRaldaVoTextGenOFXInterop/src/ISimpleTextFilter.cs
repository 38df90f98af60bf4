/*
 * Declares a COM-visible, IUnknown-based text filter interface that takes plain or RTF text, a
 * font name and size, a TextParameters value, and named collections that can be counted, listed by
 * index and applied by name.
 */
using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.TextGen.OFXInterop
{
    [ComVisible(true), Guid("7D04E902-4507-4cbf-B155-82B68E93E1F4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISimpleTextFilter
    {
        void setText([MarshalAs(UnmanagedType.LPWStr)] String text);
        void setStyle([MarshalAs(UnmanagedType.LPWStr)] String font, Double size);
        void setTextRtf([MarshalAs(UnmanagedType.LPWStr)] String text);
        void setParameters(TextParameters parameters);
        void applyCollection([MarshalAs(UnmanagedType.LPWStr)] String collection);
        /// <summary>
        /// Render width, height and aspect go in by value; the four measured sizes come back
        /// through ref doubles, so the caller must pass initialized variables.
        /// </summary>
        void getTextSize(int render_width, int render_height, double render_aspect, ref double width, ref double height, ref double width10, ref double height10);
        int getNumberOfCollections();
        /// <summary>
        /// Name and id are out strings marshaled as LPWStr, and both are returned for the
        /// collection at the given index.
        /// </summary>
        void getCollectionName(int index, [MarshalAs(UnmanagedType.LPWStr)]out String name, [MarshalAs(UnmanagedType.LPWStr)]out String id);
    };
}

/*****************************************************************************
* FilterFactory.cs
* Purpose: OFX 2.0 Dynamic Linked Support: FilterFactory interface
******************************************************************************/

using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.TextGen.OFXInterop
{
  /// <summary>
  /// Exposed to COM as an IUnknown-based interface identified by this Guid; callers bind through
  /// the vtable, so the order of the methods below fixes their slot order.
  /// </summary>
  [ComVisible(true), Guid("53AA5EC6-F60B-4595-8BC5-CA3775B44CD7"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IFilterFactory
  {
    /// <summary>
    /// The filter name crosses as a null-terminated UTF-16 pointer; CreateFilterEx takes the same
    /// name plus an int preset.
    /// </summary>
    IFilterObject CreateFilter([MarshalAs(UnmanagedType.LPWStr)] String filter);
    IFilterObject CreateFilterEx([MarshalAs(UnmanagedType.LPWStr)] String filter, int preset);
    int PresetCount([MarshalAs(UnmanagedType.LPWStr)] String filter);
    /// <summary>
    /// The returned string is marshaled back as LPWStr: the marshaler copies it into a managed
    /// string and frees the native buffer with CoTaskMemFree.
    /// </summary>
    [return: MarshalAs(UnmanagedType.LPWStr)]
    String PresetDescription([MarshalAs(UnmanagedType.LPWStr)] String filter, int index);
  };
}

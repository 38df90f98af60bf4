/*****************************************************************************
* IFilterFactoryEx.cs
* Purpose: OFX 2.0 Dynamic Linked Support: IFilterFactoryEx interface
******************************************************************************/

using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.TextGen.OFXInterop
{
  /// <summary>
  /// IUnknown-based COM interface with Load and Unload; Load receives its argument as a bare
  /// IntPtr, so the managed side gets only an address, with nothing marshaled or checked.
  /// </summary>
  [ComVisible(true), Guid("F569A52C-20FD-4157-B104-832B607120F6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IFilterFactoryEx
  {
    void Load( IntPtr pOpenCLCompileProgram );
    void Unload();
  };
}

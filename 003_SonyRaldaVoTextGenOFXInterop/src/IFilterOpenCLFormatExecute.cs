/*****************************************************************************
* IFilterOpenCLFormatExecute.cs
* Purpose: OFX 2.0 Dynamic Linked Support: IFilterOpenCLFormatExecute interface
******************************************************************************/

using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.TextGen.OFXInterop 
{
  /// <summary>
  /// IUnknown-based COM interface; SetContext receives the OpenCL platform, context, device,
  /// command queue and a program pointer as plain IntPtr handles that managed code does not
  /// interpret.
  /// </summary>
  [ComVisible(true), Guid("9AD21E11-2FEC-49c6-B77A-13242A87A2A0"), InterfaceType (ComInterfaceType.InterfaceIsIUnknown)]
  public interface IFilterOpenCLFormatExecute
  {
    void SetContext( IntPtr clPlatform, IntPtr clContext, IntPtr clDeviceID, IntPtr clCommandQueue, IntPtr pCompileProgram);

    /// <summary>
    /// Unlike the other execute methods, no byte counts are passed for the buffers; only width and
    /// height describe their size.
    /// </summary>
    void OpenCLFormatExecute( IntPtr scanDst, IntPtr scanSrc, int width, int height, double pixelAspect, double progress);
  };
}

/*****************************************************************************
* IFilterFloatFormatExecute.cs
* Purpose: OFX 2.0 Dynamic Linked Support: IFilterFloatFormatExecute interface
******************************************************************************/

using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.TextGen.OFXInterop
{
  [ComVisible(true), Guid("AB703495-7276-4902-B706-73C8DA819CAF"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IFilterFloatFormatExecute
  {
    /// <summary>
    /// Destination and source scanlines arrive as raw native pointers, each paired with its byte
    /// count (cbScanDst, cbScanSrc), followed by frame width, height, pixel aspect and a progress
    /// value; the pointers are not marshaled, so only addresses cross.
    /// </summary>
    void FloatFormatExecute( IntPtr scanDst, int cbScanDst,
                		         IntPtr scanSrc, int cbScanSrc,
                  		       int width, int height, double pixelAspect,
                  		       double progress);
  };
}

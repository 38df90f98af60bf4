/*****************************************************************************
* IFilterObject.cs
* Purpose: OFX 2.0 Dynamic Linked Support: IFilterObject interface
******************************************************************************/

using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.TextGen.OFXInterop
{
  [ComVisible(true), Guid("2E5CA8A0-B79E-4976-9119-389DF7BFECD1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IFilterObject
  {
    /// <summary>
    /// Takes the same buffer arguments as FloatFormatExecute: two raw pointers with their byte
    /// counts, then width, height, pixel aspect and progress.
    /// </summary>
    void Execute( IntPtr scanDst, int cbScanDst, IntPtr scanSrc, int cbScanSrc,
                  int width, int height, double pixelAspect, double progress);

    /// <summary>
    /// Streams cross as COM IStream interfaces through the UCOMIStream type; Deserialize also
    /// receives the number of bytes available in the stream.
    /// </summary>
    void Deserialize([MarshalAs(UnmanagedType.Interface)] UCOMIStream stream, int cbStream);

    void Serialize([MarshalAs(UnmanagedType.Interface)] UCOMIStream stream);

    /// <summary>
    /// Interpolate writes to strmOut and reads from two input streams, strmFrom and strmTo, each
    /// with its own byte count, plus a progress value.
    /// </summary>
    void Interpolate([MarshalAs(UnmanagedType.Interface)] UCOMIStream strmOut,
                     [MarshalAs(UnmanagedType.Interface)] UCOMIStream strmFrom, int cbStreamFrom,
                     [MarshalAs(UnmanagedType.Interface)] UCOMIStream strmTo, int cbStreamTo,
                     double progress);
  }
}

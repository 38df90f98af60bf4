/*
 * A COM view of ruler-format event data; RulerFormatChangedEventArgs casts its int RulerFormat to
 * the RulerFormat enum.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Sony.Vegas
{
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("9CCAD2A2-BA35-4704-8EF0-5CCDDB2443E6")]
    [ComImport]
    public interface IRulerFormatChangedEventArgs
    {
        int RulerFormat
        {
            get;
        }
    };
}

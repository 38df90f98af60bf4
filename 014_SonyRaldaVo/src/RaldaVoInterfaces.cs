/*
 * Declares shared enums and COM interop views of native audio-format and buffer objects. The
 * interfaces are ComImport with IUnknown-based layouts, so the runtime calls their methods through
 * the native vtable in declaration order. Reordering, inserting or removing members therefore
 * changes which native slot each call reaches. Methods without PreserveSig have a failing HRESULT
 * turned into a thrown exception, while PreserveSig methods hand back the native return value
 * directly.
 */
namespace Sony.RaldaVo {


/// <summary>
/// Unknown is -1, so a zero-initialized AlphaType reads as None rather than Unknown.
/// </summary>
public enum AlphaType
{
    Unknown = -1,
    None = 0,
    Straight = 1,
    Premultiplied = 2,
}

public enum CompareOrder
{
    LessThan = -1,
    Equal = 0,
    GreaterThan = 1,
    /// <summary>
    /// Earlier and Later are aliases equal to LessThan (-1) and GreaterThan (1). A switch cannot
    /// list an alias and its twin as separate case labels, and ToString may report either name.
    /// </summary>
    Earlier = LessThan,
    Later = GreaterThan,
}

/// <summary>
/// Describes an audio format.
/// </summary>
[System.Runtime.InteropServices.Guid("B5346FF9-B198-48ff-96BC-3BF3B2BB76D0"), System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
[System.Runtime.InteropServices.ComImportAttribute()]
public interface IAudioInfo
{
    /// <summary>
    /// riid names the interface wanted for the copy. The result arrives as a COM interface pointer
    /// wrapped in object, for the caller to cast.
    /// </summary>
    void CreateReadOnlyCopy([System.Runtime.InteropServices.In]  ref System.Guid riid, [System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]  out object copy);

    void CreateEditCopy([System.Runtime.InteropServices.In]  ref System.Guid riid, [System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]  out object copy);

    void GetFormatType(out System.Guid formatType);

    void GetFormatClass(out System.Guid formatClass);

    [System.Runtime.InteropServices.PreserveSig()]
    uint FormatCode();

    /// <summary>
    /// PreserveSig hands back the native int as-is rather than a bool, so the caller interprets the
    /// value.
    /// </summary>
    [System.Runtime.InteropServices.PreserveSig()]
    int IsEqual([System.Runtime.InteropServices.In]  IFormatInfo formatClass);

    [System.Runtime.InteropServices.PreserveSig()]
    int IsEquivalent([System.Runtime.InteropServices.In]  IFormatInfo formatClass);

    [System.Runtime.InteropServices.PreserveSig()]
    uint SampleRate();

    [System.Runtime.InteropServices.PreserveSig()]
    uint BitsPerSample();

    [System.Runtime.InteropServices.PreserveSig()]
    uint NumChannels();
}

[System.Runtime.InteropServices.Guid("8673AB0E-4EA7-4719-AA10-313E1BF8BFD6"), System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
[System.Runtime.InteropServices.ComImportAttribute()]
public interface IBuffer
{
    [System.Runtime.InteropServices.PreserveSig()]
    int IsReadOnly();

    void MakeReadOnly();

    /// <summary>
    /// nuint and nint are pointer-sized, so they match the native width in both 32-bit and 64-bit
    /// processes.
    /// </summary>
    [System.Runtime.InteropServices.PreserveSig()]
    nuint Alignment();

    [System.Runtime.InteropServices.PreserveSig()]
    nuint PrefixSize();

    /// <summary>
    /// Returns a raw native address; reading through it from managed code needs unsafe code or
    /// Marshal methods.
    /// </summary>
    [System.Runtime.InteropServices.PreserveSig()]
    nint Pointer();

    [System.Runtime.InteropServices.PreserveSig()]
    nuint DataSize();

    [System.Runtime.InteropServices.PreserveSig()]
    nint WritePointer();

    [System.Runtime.InteropServices.PreserveSig()]
    nuint AvailableSize();

    void SetDataSize([System.Runtime.InteropServices.In]  nuint dataSize);

    void InitFromBufferInfo([System.Runtime.InteropServices.In]  IBufferInfo bufferInfo);

    void InitFromSettings([System.Runtime.InteropServices.In]  nuint prefixSize, [System.Runtime.InteropServices.In]  nuint alignment, [System.Runtime.InteropServices.In]  nuint bufferSize);

    void InitFromSize([System.Runtime.InteropServices.In]  nuint bufferSize);

    /// <summary>
    /// MarshalAs Bool sends preserveContents as a 4-byte Win32 BOOL rather than a 1-byte value.
    /// </summary>
    void UpdateWithBufferInfo([System.Runtime.InteropServices.In]  IBufferInfo bufferInfo, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)]  bool preserveContents);

    void UpdateWithSettings([System.Runtime.InteropServices.In]  nuint prefixSize, [System.Runtime.InteropServices.In]  nuint alignment, [System.Runtime.InteropServices.In]  nuint bufferSize, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)]  bool preserveContents);

    void UpdateWithSize([System.Runtime.InteropServices.In]  nuint bufferSize, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)]  bool preserveContents);
}
}

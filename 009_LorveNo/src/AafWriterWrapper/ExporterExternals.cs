using System;
using System.Runtime.InteropServices;

namespace AafWriterWrapper
{
    /// <summary>
    /// Entry points of the native AAF writer. Under Mono the .dll.config maps AafWriter.dll onto the
    /// writer stand-in (stubs/AafSdk/aafwriter.c) built beside the assembly.
    /// </summary>
    internal static class ExporterExternals
    {
        private const string AafWriter = "AafWriter.dll";

        [DllImport(AafWriter)]
        public static extern uint CreateAafWriterContext(out IntPtr context);

        [DllImport(AafWriter)]
        public static extern uint FreeAafWriterContext(IntPtr context);

        [DllImport(AafWriter, CharSet = CharSet.Ansi)]
        public static extern int AddClip(string name, string path, long duration, long startTc, bool isDropFrame,
            byte[] materialUMID, byte[] sourceUMID, uint editRateNum, uint editRateDenom, IntPtr context);

        [DllImport(AafWriter, CharSet = CharSet.Ansi)]
        public static extern int AddSubClip(string name, string path, long duration, long start, IntPtr context);

        [DllImport(AafWriter)]
        public static extern uint AddClipTrack(int clipId, bool isVideo, uint editRateNum, uint editRateDenom, long duration, IntPtr context);

        [DllImport(AafWriter)]
        public static extern uint SetVideoTrackInfo(int clipId, uint trackNumber, uint width, uint height, IntPtr context);

        [DllImport(AafWriter)]
        public static extern uint SetAudioTrackInfo(int clipId, uint trackNumber, uint numChannels, uint bitDepth,
            uint sampleRate, long samples, IntPtr context);

        [DllImport(AafWriter, CharSet = CharSet.Ansi)]
        public static extern uint InitComposition(uint tcNum, uint tcDenom, long length, bool isTimecode, long startFrames,
            string title, IntPtr context);

        [DllImport(AafWriter)]
        public static extern int AddTrackToComposition(double sampleRate, bool isVideo, IntPtr context);

        [DllImport(AafWriter)]
        public static extern uint AppendFiller(int trackId, long length, IntPtr context);

        [DllImport(AafWriter)]
        public static extern uint AppendTransition(int trackId, long begin, long duration, IntPtr context);

        [DllImport(AafWriter)]
        public static extern uint AppendClipToTrack(int trackId, long offset, long length, bool isSubclip, int clipId,
            int channel, IntPtr context);

        [DllImport(AafWriter)]
        public static extern uint AppendSpeedEffect(int trackId, bool isVideo, long duration,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.R8)] double[] effectParams, int paramsCount,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.R8)] double[] points, int pointsCount,
            IntPtr context);

        [DllImport(AafWriter)]
        public static extern uint AppendVideoCompositeEffect(int trackId, long duration,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.R8)] double[] effectParams, int paramsCount,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.R8)] double[] points, int pointsCount,
            IntPtr context);

        [DllImport(AafWriter)]
        public static extern uint AppendVolumeEffect(int trackId, long duration,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.R8)] double[] effectParams, int paramsCount,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.R8)] double[] points, int pointsCount,
            IntPtr context);

        [DllImport(AafWriter)]
        public static extern uint AppendPanEffect(int trackId, long duration,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.R8)] double[] effectParams, int paramsCount,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.R8)] double[] points, int pointsCount,
            IntPtr context);

        [DllImport(AafWriter, CharSet = CharSet.Ansi)]
        public static extern uint AddMarker(uint position, string label, IntPtr context);

        [DllImport(AafWriter, CharSet = CharSet.Ansi)]
        public static extern uint WriteAafFile(string path, IntPtr context);
    }
}

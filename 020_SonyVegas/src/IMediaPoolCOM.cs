/*
 * A COM interface over the media pool that gives its entry count, the media ID and meta path type
 * for a path, removal of unused media, and an iterator with its starting state.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using Marshal=System.Runtime.InteropServices.Marshal;

namespace Sony.Vegas
{
    [Guid("28CBD88C-E74A-4e9f-A1A8-B4F8BC525A7C")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaPoolCOM
	{
		void GetCount(out int count);
        void GetMediaID([In]string path, out uint mediaID, out MetaPathType metaType);
        void RemoveUnusedMedia();
        void CreateIterator(out IMediaPoolIterator iterator, out int currentState);
	}
}

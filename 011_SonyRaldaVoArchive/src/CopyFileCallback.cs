/*
 * Declares a copy-progress callback, the action it returns, and combinable copy option flags.
 */
using System;
using System.IO;

namespace Sony.RaldaVo.Archive {
	public delegate CopyFileCallbackAction CopyFileCallback(FileInfo source, FileInfo destination, object state, long totalFileSize, long totalBytesTransferred);

	public enum CopyFileCallbackAction {
		Continue,
		Cancel,
		Stop,
		Quiet
	}

	/// <summary>
	/// Values combine bitwise; All sets every listed flag.
	/// </summary>
	[Flags]
	public enum CopyFileOptions {
		None = 0x0,
		FailIfDestinationExists = 0x1,
		Restartable = 0x2,
		AllowDecryptedDestination = 0x8,
		All = FailIfDestinationExists | Restartable | AllowDecryptedDestination
	}
}

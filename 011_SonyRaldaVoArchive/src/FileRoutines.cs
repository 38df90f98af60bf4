using System;
using System.IO;

namespace Sony.RaldaVo.Archive {
	/// <summary>
	/// Copies a file in chunks, reporting each chunk to a callback that may continue, cancel, stop
	/// or silence the copy. A cancel, or a stop without Restartable, removes the partial
	/// destination; a stop with Restartable keeps it. AllowDecryptedDestination needs nothing here,
	/// as the copy writes plain bytes. Cancel and Stop end the call with OperationCanceledException.
	/// </summary>
	public sealed class FileRoutines {
		private const int ChunkSize = 64 * 1024;

		public static void CopyFile(FileInfo source, FileInfo destination, CopyFileOptions options, CopyFileCallback callback) {
			if (source == null) throw new ArgumentNullException("source");
			if (destination == null) throw new ArgumentNullException("destination");

			FileMode mode = ((options & CopyFileOptions.FailIfDestinationExists) != 0) ? FileMode.CreateNew : FileMode.Create;
			CopyFileCallbackAction action = CopyFileCallbackAction.Continue;
			bool keepPartial = false;
			bool created = false;
			try {
				using (FileStream input = new FileStream(source.FullName, FileMode.Open, FileAccess.Read, FileShare.Read, ChunkSize)) {
					long total = input.Length;
					using (FileStream output = new FileStream(destination.FullName, mode, FileAccess.Write, FileShare.None, ChunkSize)) {
						created = true;
						byte[] buffer = new byte[ChunkSize];
						long done = 0;
						action = Report(callback, source, destination, total, done);
						int read;
						while (action != CopyFileCallbackAction.Cancel && action != CopyFileCallbackAction.Stop
							&& (read = input.Read(buffer, 0, buffer.Length)) > 0) {
							output.Write(buffer, 0, read);
							done += read;
							if (action != CopyFileCallbackAction.Quiet) {
								action = Report(callback, source, destination, total, done);
							}
						}
					}
				}
				if (action == CopyFileCallbackAction.Cancel || action == CopyFileCallbackAction.Stop) {
					keepPartial = action == CopyFileCallbackAction.Stop && (options & CopyFileOptions.Restartable) != 0;
					throw new OperationCanceledException("Copy of " + source.FullName + " was " + (action == CopyFileCallbackAction.Stop ? "stopped" : "cancelled"));
				}
				File.SetAttributes(destination.FullName, File.GetAttributes(source.FullName));
				File.SetLastWriteTimeUtc(destination.FullName, File.GetLastWriteTimeUtc(source.FullName));
				destination.Refresh();
			} catch {
				if (created && !keepPartial) {
					try { File.Delete(destination.FullName); } catch (Exception) { }
				}
				throw;
			}
		}

		private static CopyFileCallbackAction Report(CopyFileCallback callback, FileInfo source, FileInfo destination, long total, long done) {
			if (callback == null) {
				return CopyFileCallbackAction.Continue;
			}
			return callback(source, destination, null, total, done);
		}
	}
}

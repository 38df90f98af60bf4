/*
 * Represents a directory that compares equal to another when their full paths match after
 * normalization and lower-casing. Relative paths and paths that differ only in letter case
 * therefore count as the same directory, while ToString keeps the case of the display form. Disk
 * size figures are fetched again each time they are read.
 */
using System;
using System.IO;

using Sony.RaldaVo.Tools;

namespace Sony.RaldaVo.Kernel
{
	/// <summary>
	/// A working directory, compared by its normalized (lower-case) full path.
	/// </summary>
	[Serializable]
	public class WorkingDir : ICloneable
	{
		#region Class fields

		protected DirectoryInfo myInfo;
		protected string myDisplayString;
		protected string myNormalizedPath;
		protected int myHashCode;

		#endregion

		#region Constructors

		public WorkingDir(string dir)
		{
			// DirectoryInfo resolves a relative path against the current directory, so FullName is
			// always absolute.
			myInfo = new DirectoryInfo(dir);
			myDisplayString = StringHelpers.NormalizeDirString(myInfo.FullName, true);
			myNormalizedPath = myDisplayString.ToLower();
			// The hash is computed once, from the same lower-cased string that Equals compares, so
			// equal objects always have equal hashes.
			myHashCode = myNormalizedPath.GetHashCode();
		}

		#endregion

		#region Object overrides

		public override bool Equals(object obj)
		{
			WorkingDir other = obj as WorkingDir;

			if (other == null)
				return false;

			// Different hashes prove the paths differ, which lets most unequal pairs skip the
			// string compare.
			if (myHashCode != other.myHashCode)
				return false;

			return myNormalizedPath == other.myNormalizedPath;
		}

		public override int GetHashCode()
		{
			return myHashCode;
		}

		public override string ToString()
		{
			return myDisplayString;
		}

		#endregion

		#region Properties

		public string NormalizedPath
		{
			get { return myNormalizedPath; }
		}

		public DirectoryInfo Info
		{
			get { return myInfo; }
		}

		public uint TotalMegs
		{
			get
			{
				ulong freeBytesAvailable = 0;
				ulong totalBytes = 0;
				ulong totalFreeBytes = 0;

				FileSystemUtils.GetDiskFreeSpaceEx(myNormalizedPath, out freeBytesAvailable, out totalBytes, out totalFreeBytes);

				// Divides by 1,000,000, giving decimal megabytes: 500,107,862,016 bytes becomes
				// 500107. Convert.ToUInt32 throws if the quotient exceeds uint.MaxValue.
				return Convert.ToUInt32(totalBytes / 1000000);
			}
		}

		public uint FreeMegs
		{
			get
			{
				ulong freeBytesAvailable = 0;
				ulong totalBytes = 0;
				ulong totalFreeBytes = 0;

				FileSystemUtils.GetDiskFreeSpaceEx(myNormalizedPath, out freeBytesAvailable, out totalBytes, out totalFreeBytes);

				// Reports the first out value, freeBytesAvailable, not totalFreeBytes.
				return Convert.ToUInt32(freeBytesAvailable / 1000000);
			}
		}

		public bool Exists
		{
			get { return myInfo.Exists; }
		}

		#endregion

		#region ICloneable Members

		public object Clone()
		{
			// Rebuilt from FullName, so normalization runs again and the clone Equals the
			// original.
			return new WorkingDir(myInfo.FullName);
		}

		#endregion
	}
}

using System;
using System.Drawing;
using System.IO;

namespace Sony.RaldaVo
{
	public class StringHelpers
	{
		private StringHelpers()
		{
		}

		/// <summary>
		/// The full path, in lower case where file names ignore case (Windows), so that two
		/// spellings of one file compare equal; a case-sensitive file system keeps the case.
		/// </summary>
		public static string NormalizeFilePath(string filePath)
		{
			string full = Path.GetFullPath(filePath);
			return Path.DirectorySeparatorChar == '\\' ? full.ToLower() : full;
		}

		/// <summary>
		/// The full directory path, keeping its case, with or without one trailing separator.
		/// </summary>
		public static string NormalizeDirString(string dir, bool trailingSeparator)
		{
			string full = Path.GetFullPath(dir);
			string root = Path.GetPathRoot(full);
			while (full.Length > root.Length &&
				(full.EndsWith(Path.DirectorySeparatorChar.ToString()) || full.EndsWith(Path.AltDirectorySeparatorChar.ToString())))
			{
				full = full.Substring(0, full.Length - 1);
			}
			if (trailingSeparator && !full.EndsWith(Path.DirectorySeparatorChar.ToString()) && !full.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
			{
				full += Path.DirectorySeparatorChar;
			}
			return full;
		}

		/// <summary>
		/// The width of the widest string in the font, but never less than minWidth.
		/// </summary>
		public static int MaxStringWidth(string[] strings, Graphics g, Font font, int minWidth)
		{
			int width = minWidth;
			foreach (string s in strings)
			{
				if (s != null)
				{
					width = Math.Max(width, (int)Math.Ceiling(g.MeasureString(s, font).Width));
				}
			}
			return width;
		}

		/// <summary>
		/// The characters before the first NUL (all of them when there is none).
		/// </summary>
		public static string NullTerminatedCharArrayToString(char[] chars)
		{
			if (chars == null)
			{
				return null;
			}
			int length = Array.IndexOf(chars, '\0');
			if (length < 0)
			{
				length = chars.Length;
			}
			return new string(chars, 0, length);
		}
	}
}

using System;

namespace Sony.RaldaVo.Tools
{
	/// <summary>
	/// Texts for sizes and rates in bytes.
	/// </summary>
	public class TextFormat
	{
		private TextFormat()
		{
		}

		private static readonly string[] s_units = new string[] { "bytes", "KB", "MB", "GB", "TB" };

		/// <summary>
		/// Below 1 KB in bytes ("512 bytes"); above, in the largest 1024-based unit that keeps
		/// the number at least 1, with one decimal ("1.5 MB").
		/// </summary>
		public static string GetByteSizeText(long bytes)
		{
			if (bytes < 1024)
			{
				return bytes.ToString() + " " + s_units[0];
			}
			double value = bytes;
			int unit = 0;
			while (value >= 1024.0 && unit < s_units.Length - 1)
			{
				value /= 1024.0;
				unit++;
			}
			return value.ToString("0.0") + " " + s_units[unit];
		}

		/// <summary>
		/// The rate of bytes moved in elapsedMilliseconds, per second ("1.0 MB/s").
		/// </summary>
		public static string GetByteRatePerSecond(long bytes, int elapsedMilliseconds)
		{
			long perSecond = (elapsedMilliseconds > 0) ? (bytes * 1000L / elapsedMilliseconds) : 0;
			return GetByteSizeText(perSecond) + "/s";
		}
	}
}

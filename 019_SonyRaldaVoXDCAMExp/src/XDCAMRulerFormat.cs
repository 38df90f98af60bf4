namespace Sony.RaldaVo.XDCAMExp
{
	using Sony.Vegas;

	/// <summary>
	/// Converts XDCAM timecode format strings to ruler formats.
	/// </summary>
	public class XDCAMRulerFormat
	{
		private XDCAMRulerFormat() { }

		/// <summary>
		/// Get a ruler format enum value from an XDCAM format string.
		/// </summary>
		/// <param name="formatName">A string describing the XDCAM format.
		/// <list type="bullet">
		/// <item>smpte-24</item>
		/// <item>smpte-25</item>
		/// <item>smpte-30 (NDF)</item>
		/// <item>smpte-30-drop (DF)</item>
		/// <item>anything else: time</item>
		/// </list>
		/// </param>
		/// <returns><see cref="Sony.Vegas.RulerFormat"/> </returns>
		public static RulerFormat FromString( string formatName )
		{
			// Time is the fallback for null, unknown and unsupported names; the match is exact and
			// case sensitive.
			RulerFormat result = RulerFormat.Time;
			switch( formatName )
			{
				case "smpte-24"      : result = RulerFormat.SmpteFilmSync;	    break;
				case "smpte-25"      : result = RulerFormat.SmpteEBU;        break;
				case "smpte-30"      : result = RulerFormat.Smpte30;        break;
				case "smpte-30-drop" : result = RulerFormat.SmpteDrop;    break;
				// The 50 and 60 frame names break without setting a value, so they also return
				// Time, as default does.
				case "smpte-50"      :                                      break;
				case "smpte-60"      :                                      break;
				case "smpte-60-drop" :                                      break;
				default : result = RulerFormat.Time ;					    break;
			}

			return result;
		}
	}
}

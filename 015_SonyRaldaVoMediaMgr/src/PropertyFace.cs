using System;
using System.Globalization;
using System.Resources;
using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// PropertyFace is a helper class that enables the display of Property values as strings.
	/// </summary>
	public class PropertyFace
	{
		/// <summary>
		/// These strings are cached once per instance, so an instance keeps the culture that was
		/// current when it was constructed. The FileFormat names and the formatted resources are
		/// fetched on every call.
		/// </summary>
		private string m_notPitched;
		private string m_channelStereo;
		private string m_channelMono;
		private string m_acidTypeLoop;
		private string m_acidTypeBeatmapped;
		private string m_acidTypeOneShot;
		private string m_acidTypeUnknown;
		private string m_fieldOrderProgressive;
		private string m_fieldOrderLowerFieldFirst;
		private string m_fieldOrderUpperFieldFirst;
		private string m_fieldOrderOneField;
		private string m_fieldOrderOneFieldDoubled;
		private string m_alphaNone;
		private string m_alphaStraight;
		private string m_alphaPremultiplied;
		private string m_alphaPremultipliedDirty;

		/// <summary>
		/// Constructor that loads up the resource strings so that we don't have to query
		/// the resource database for them every time we want them.
		/// </summary>
		public PropertyFace()
		{
			ResourceFactory resources = ResourceFactory.GetInstance();
			
			m_notPitched = resources.GetString( "notPitched" );
			
			m_channelMono = resources.GetString( "mono" );
			m_channelStereo = resources.GetString( "stereo" );
			
			m_acidTypeLoop = resources.GetString( "acidTypeLoop" );
			m_acidTypeBeatmapped = resources.GetString( "acidTypeBeatmapped" );
			m_acidTypeOneShot = resources.GetString( "acidTypeOneShot" );
			m_acidTypeUnknown = resources.GetString( "acidTypeUnknown" );
			
			m_fieldOrderProgressive = resources.GetString( "fieldOrderProgressive" );
			m_fieldOrderLowerFieldFirst = resources.GetString( "fieldOrderLowerFieldFirst" );
			m_fieldOrderUpperFieldFirst = resources.GetString( "fieldOrderUpperFieldFirst" );
			m_fieldOrderOneField = resources.GetString( "fieldOrderOneField" );
			m_fieldOrderOneFieldDoubled = resources.GetString( "fieldOrderOneFieldDoubled" );
			
			m_alphaNone = resources.GetString( "alphaChannelModeNone" );
			m_alphaStraight = resources.GetString( "alphaChannelModeStraight" );
			m_alphaPremultiplied = resources.GetString( "alphaChannelModePremultiplied" );
			m_alphaPremultipliedDirty = resources.GetString( "alphaChannelModePremultipliedDirty" );
		}
		
		/// <summary>
		/// Get a string respresentation of the passed in file format.  These
		/// strings are stored in the resource manager so that they may be
		/// globalized.
		/// </summary>
		/// <param name="ff">The FileFormat</param>
		/// <returns>
		/// A string reference to the file format resource string.  These resources are
		/// named like FileFormat.XXX where XXX is the name of the enum as defined in
		/// FileFormat.  Thus, passing in FileFormat.MOV will return a string that is
		/// the value of FileFormat.MOV
		/// </returns>
		public string GetDisplayNameForEnum( FileFormat ff )
		{
			ResourceFactory resources = ResourceFactory.GetInstance();
			// Enum.GetName returns null for an undefined value, so the lookup name then becomes
			// just "FileFormat.".
			string sResourceName = "FileFormat." + Enum.GetName( typeof( FileFormat ), ff );
			return resources.GetString( sResourceName );
		}
		
		/// <summary>
		/// Get a string respresentation of the passed in acid type.  These
		/// strings are stored in the resource manager so that they may be
		/// globalized.
		/// </summary>
		/// <param name="at">The ACIDType</param>
		/// <returns>
		/// A string reference to the acid type resource string.  Note that this is
		/// different from GetDisplayNameForEnum(FileFormat ff) because the string
		/// used to retrieve the right enum is analagous to the enum itself.
		/// </returns>
		public string GetDisplayNameForEnum( ACIDType at )
		{
			// Undefined values map to the Unknown text, unlike the other overloads, which return
			// an empty string.
			switch ( at )
			{
				case ACIDType.Loop:
				return m_acidTypeLoop;
				
				case ACIDType.Beatmapped:
				return m_acidTypeBeatmapped;
				
				case ACIDType.OneShot:
				return m_acidTypeOneShot;
				
				case ACIDType.Unknown:
				default:
				return m_acidTypeUnknown;
			}
		}
		
		/// <summary>
		/// Get a string respresentation of the passed in field order.  These
		/// strings are stored in the resource manager so that they may be
		/// globalized.
		/// </summary>
		/// <param name="fo">The FieldOrder</param>
        /// <returns>A string to help the display the fields order</returns>
		public string GetDisplayNameForEnum( FieldOrder fo )
		{
			switch ( fo )
			{
				case FieldOrder.Progressive:
				return m_fieldOrderProgressive;
				
				case FieldOrder.LowerFieldFirst:
				return m_fieldOrderLowerFieldFirst;
				
				case FieldOrder.UpperFieldFirst:
				return m_fieldOrderUpperFieldFirst;
				
				case FieldOrder.OneField:
				return m_fieldOrderOneField;
				
				case FieldOrder.OneFieldDoubled:
				return m_fieldOrderOneFieldDoubled;

				// Undefined field orders display as an empty string.
				default:
				return String.Empty;
			}
		}
		
		/// <summary>
		/// Get a string respresentation of the passed in alpha channel mode.  These
		/// strings are stored in the resource manager so that they may be
		/// globalized.
		/// </summary>
		/// <param name="alphaMode">The alpha channel mode</param>
		/// <returns>
		/// A string reference to the alpha mode resource.  Note that this is
		/// different from GetDisplayNameForEnum(FileFormat ff) because the string
		/// used to retrieve the right enum is analagous to the enum itself.
		/// </returns>
		public string GetDisplayNameForEnum( AlphaChannelMode alphaMode )
		{
			switch ( alphaMode )
			{
				case AlphaChannelMode.None:
				return m_alphaNone;
				
				case AlphaChannelMode.Straight:
				return m_alphaStraight;
				
				case AlphaChannelMode.Premultiplied:
				return m_alphaPremultiplied;
				
				case AlphaChannelMode.PremultipliedDirty:
				return m_alphaPremultipliedDirty;

				default:
				return String.Empty;
			}
		}
		
		/// <summary>
		/// Get a display name for a PropertyType for an integer number of channels.
		/// Only 1-channel or 2-channel audio has its own name. For any other
		/// number, a formatted multi-channel string is returned.
		/// </summary>
		/// <param name="channelCount">Number of audio channels</param>
		public string GetChannelText( int channelCount )
		{
			// The resource factory is only needed for the multi-channel branch. Zero and negative
			// counts also take that branch.
			ResourceFactory resources = ResourceFactory.GetInstance();
			
			if ( 1 == channelCount )
			{
				return m_channelMono;
			}
			else if ( 2 == channelCount )
			{
				return m_channelStereo;
			}
			else
			{
				// Example: 6 channels gives the multiChannelWithArg text formatted with 6.
				return resources.GetString( "multiChannelWithArg", channelCount );
			}
		}

		/// <summary>
		///  Formats the root note of an audio file for display
		/// </summary>
		/// <param name="rootNoteText">the root note text of the audio file</param>
		/// <returns>the formatted root note</returns>
		public string GetRootNote( string rootNoteText )
		{
			// Handle the "Not Pitched" case
			if ( rootNoteText.Equals( "NP" ) )
			{
				// The match is exact and case-sensitive on "NP". A null rootNoteText throws
				// NullReferenceException at the Equals call.
				return m_notPitched;
			}
			else
			{
				return rootNoteText;
			}
		}
		
		/// <summary>
		/// Get a display name for a PropertyType for a number of beats per minute.
		/// </summary>
		/// <param name="tempo">beats per minute</param>
		public string GetTempoText( double tempo )
		{
			// "f3" always gives three decimals in the current culture. For example, 120.5 becomes
			// "120.500" in en-US.
			return tempo.ToString( "f3" );
		}
		
		/// <summary>
		/// Get a display name for a PropertyType for an floating-point frame rate.
		/// </summary>
		/// <param name="fps">frame rate</param>
		public string GetFrameRate( double fps )
		{
			return fps.ToString( "f3" );
		}
		
		/// <summary>
		/// Get a formatted string for a PropertyType for the pixel aspect ratio of a video stream.
		/// </summary>
		/// <param name="ratio">pixel aspect ratio</param>
		public string GetPixelAspectRatio( double ratio )
		{
			return ratio.ToString( "f3" );
		}
		
		/// <summary>
		/// Formats an aribtrary integer with appropriate grouping marks for the
		/// current culture.
		/// </summary>
		/// <param name="number">The integer to format</param>
		/// <returns>The formatted integer</returns>
		public string GetFormattedInt( long number )
		{
			// In en-US, 1234567 becomes "1,234,567". Negative numbers keep their sign.
			return number.ToString( "n0" );
		}
		
		/// <summary>
		/// Parses an integer that may contain grouping marks for the
		/// current culture.
		/// </summary>
		/// <param name="text">The property text to parse</param>
		/// <returns>The integer value</returns>
		/// <exception cref="System.ArgumentNullException">
		/// text is a null value
		/// </exception>
		/// <exception cref="System.FormatException">
		/// text is not in the correct format.
		/// </exception>
		public long ParseFormattedInt( string text )
		{
			// No decimal point or exponent is accepted. "1,234" parses as 1234, while "1.5" throws
			// FormatException.
			NumberStyles ns = NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite;
			
			return long.Parse( text, ns );
		}
		
		/// <summary>
		/// Parses a double that may contain a decimal point.
		/// </summary>
		/// <param name="text">The property text to parse</param>
		/// <returns>The double value</returns>
		/// <exception cref="System.ArgumentNullException">
		/// text is a null value
		/// </exception>
		/// <exception cref="System.FormatException">
		/// text is not in the correct format.
		/// </exception>
		public double ParseFormattedDouble( string text )
		{
			// Only a decimal point is allowed, using the current culture. A leading sign,
			// surrounding whitespace or group separators throw FormatException, for example "-1.5"
			// or " 2".
			return double.Parse( text, NumberStyles.AllowDecimalPoint );
		}
		
 	    /// <summary>
 	    /// Get the display string for the supplied PropertyType and propValue.
 	    /// Booleans are special because we may use localized "true" and "false"
 	    /// strings instead of the "True" and "False" default strings formed by Property.ToString().
 	    /// </summary>
 	    /// <param name="propType">The PropertyType</param>
 	    /// <param name="propValue">The property value</param>
		/// <returns>The formatted string</returns>
		public string GetDisplayString( PropertyType propType, object propValue )
		{
			string displayString = String.Empty;
			ResourceFactory resources = ResourceFactory.GetInstance();
				
			// propType must be non-null. A null propValue gives an empty string for every type.
			if ( ValueType.Boolean == propType.ValueType )
			{
				if ( null != propValue )
				{
					bool value;
					// Convert.ToBoolean treats any non-zero number as true and throws on strings
					// other than "True" or "False".
					value = Convert.ToBoolean( propValue );
					if ( value )
					{
						displayString = resources.GetString( "true" );
					}
					else
					{
						displayString = resources.GetString( "false" );
					}
				}
			}
			else
			{
				if ( null != propValue )
				{
					displayString = propValue.ToString();
				}
			}
			
			return displayString;
		}

		/// <summary>
		/// Formats an arbitrary bitrate into a standard unit of measurement for display.
		/// </summary>
		/// <param name="bitsPerSecond">The bit rate, in bits per second</param>
		/// <returns>A neatly formatted string describing that bitrate</returns>
		public string GetBitRate( long bitsPerSecond )
		{
			string strResult = String.Empty;
			ResourceFactory resources = ResourceFactory.GetInstance();
			
			// A zero or negative bit rate gives an empty string.
			if ( 0 < bitsPerSecond )
			{
				long bytesPerSecond = bitsPerSecond / 8;
				// The threshold is 250,000 bytes per second, which is 2,000,000 bits per second.
				// For example, 1,411,200 bps gives 176,400 B/s and is shown as 1411.2 kbit, while
				// 8,000,000 bps gives 1,000,000 B/s and is shown as 1 MB/s. Integer division drops
				// leftover bits before the comparison.
				if ( 250000 >= bytesPerSecond )
				{
					float kbitsPerSecond = bitsPerSecond / 1000.0f;
					strResult = resources.GetString( "bitRateKBits", kbitsPerSecond );
				}
				else
				{
					float mbytesPerSecond = bytesPerSecond / 1000000.0f;
					strResult = resources.GetString( "bitRateMBytes", mbytesPerSecond );
				}
			}
			
			return strResult;
		}
	}
}

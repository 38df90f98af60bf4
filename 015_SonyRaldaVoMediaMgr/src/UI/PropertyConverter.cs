/*
 * Turns Property values into display text. ConvertTo switches on the property's type enum: most
 * cases hand the value to one shared PropertyFace formatter, UTC dates are shown in local time,
 * timecodes and durations go through the host interface, and unlisted types fall back to the
 * value's own ToString. Null nullable values and a missing host give empty text, and conversion
 * from any source type returns the value unchanged.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Sony.RaldaVo.MediaMgr.UI
{
	/// <summary>
	/// Converts a Property object to text using PropertyFace for custom formatting.
	/// </summary>
	public class PropertyConverter : TypeConverter 
	{
		/// <summary>
		/// Any source type is accepted and ConvertFrom returns the value unchanged, so no parsing
		/// happens.
		/// </summary>
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) 
		{
			return true;
		}

		public override object ConvertFrom(
			ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			return value;
		}
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) 
		{
			return base.CanConvertTo(context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context,
			CultureInfo culture, object value, Type destinationType)
		{
			// Only Property values going to string are formatted here; every other case goes to
			// the base converter.
			if (destinationType == typeof(string) && value is Property)
			{
				string text = string.Empty;
				// Fetched on each call and may be null, in which case timecode and duration text
				// stays empty.
				IGeneralHost2 intfHost = AssemblyLoad.GetInstance().IGeneralHost2;

				Property prop = (Property)value;
				switch (prop.PropertyType.PropertyTypeEnum) 
				{
					case PropertyTypeEnum.FrameRate:
						text = m_pf.GetFrameRate(prop.ValueAsDouble);
						break;

					case PropertyTypeEnum.PixelAspectRatio:
						text = m_pf.GetPixelAspectRatio(prop.ValueAsDouble);
						break;

					case PropertyTypeEnum.FieldOrder:
						FieldOrder fieldOrder = (FieldOrder)prop.Value;
						text = m_pf.GetDisplayNameForEnum(fieldOrder);
						break;

					case PropertyTypeEnum.AlphaChannelMode:
						AlphaChannelMode alphaChannelMode = (AlphaChannelMode)prop.Value;
						text = m_pf.GetDisplayNameForEnum(alphaChannelMode);
						break;

					// The EXIF date is a plain DateTime, converted to local time and printed in
					// the current culture's default format.
					case PropertyTypeEnum.EXIF_DateOriginalUtc:
						DateTime dt = (DateTime)prop.Value;
						text = dt.ToLocalTime().ToString();
						break;

					case PropertyTypeEnum.LastModifiedUtc:
					case PropertyTypeEnum.CreatedUtc:
						// These dates are NullableDateTime values; a null one leaves the text
						// empty.
						NullableTypes.NullableDateTime nDt = (NullableTypes.NullableDateTime)prop.Value;
						if (!nDt.IsNull) 
						{
							text = nDt.Value.ToLocalTime().ToString();
						}

						break;

					case PropertyTypeEnum.TimecodeIn:
					case PropertyTypeEnum.TimecodeOut:
						if (intfHost != null) 
						{
							// The value is unboxed as a long and the host writes its formatted
							// text into a 50-character builder, with the capacity passed as the
							// limit.
							System.Text.StringBuilder sb = new System.Text.StringBuilder(50);
							long position = (long)prop.Value;
							intfHost.FormatNanosAsPosition(position, sb, sb.Capacity);
							text = sb.ToString();
						}
						break;

					case PropertyTypeEnum.Duration:
						if (intfHost != null) 
						{
							System.Text.StringBuilder sb = new System.Text.StringBuilder(50);
							long duration = (long)prop.Value;
							intfHost.FormatNanosAsLength(duration, sb, sb.Capacity);
							text = sb.ToString();
						}
						break;

					case PropertyTypeEnum.TrackNumber:
					case PropertyTypeEnum.DiscNumber:
						// Convert.ToInt64 accepts whichever numeric type the value is boxed as
						// before formatting.
						long number = Convert.ToInt64(prop.Value);
						text = m_pf.GetFormattedInt(number);
						break;

					case PropertyTypeEnum.Channels:
						text = m_pf.GetChannelText(prop.ValueAsInt);
						break;

					case PropertyTypeEnum.BitRate:
						text = m_pf.GetBitRate(Convert.ToInt64(prop.Value));
						break;

					case PropertyTypeEnum.ACID_RootNote:
						text = m_pf.GetRootNote(prop.ValueAsString);
						break;

					case PropertyTypeEnum.ACID_Type:
						ACIDType acidType = (ACIDType)prop.Value;
						text = m_pf.GetDisplayNameForEnum(acidType);
						break;
					
					case PropertyTypeEnum.ACID_Tempo:
						text = m_pf.GetTempoText(prop.ValueAsDouble);
						break;

					case PropertyTypeEnum.SizeInBytes:
						NullableTypes.NullableInt64 nBytes = (NullableTypes.NullableInt64)prop.Value;
						if (!nBytes.IsNull) 
						{
							text = Sony.RaldaVo.Tools.TextFormat.GetByteSizeText(nBytes.Value);
						}
						break;

					default:
						text = prop.Value.ToString();
						break;

				} // switch -------

				return text;
			}
			else
			{
				return base.ConvertTo(context, culture, value, destinationType);
			}
		}

		/// <summary>
		/// One formatter per converter instance, shared by every conversion it performs.
		/// </summary>
		private PropertyFace m_pf = new PropertyFace();
	}

}

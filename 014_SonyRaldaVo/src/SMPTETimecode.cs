using System;
using System.Globalization;
using System.Text;

namespace Sony.RaldaVo
{
	/// <summary>
	/// A SMPTE timecode: type and hours, minutes, seconds, frames, within one 24-hour day.
	/// Arithmetic wraps around the day. Time values are in 100-nanosecond units. Drop-frame
	/// (Drop) counts 30 frame labels a second at 29.97 fps and skips labels 00 and 01 at the
	/// start of every minute that is not a multiple of ten. A read-only timecode (made by the
	/// factory's CreateReadOnly... methods or CreateReadOnlyCopy) throws
	/// InvalidOperationException from every Set, Init, Update, Add and Subtract method.
	/// </summary>
	public class SMPTETimecode : ISMPTETimecode, IEditSMPTETimecode
	{
		public const long UnitsPerSecond = 10000000L;

		public SMPTETimecode()
		{
		}

		public SMPTETimecode(bool readOnly)
		{
			myReadOnly = readOnly;
		}

		#region Format tables

		/// <summary>
		/// Frame labels per second of the type.
		/// </summary>
		public static uint FramesPerSecond(SMPTEType type)
		{
			switch (type)
			{
				case SMPTEType.EBU:           return 25;
				case SMPTEType.FilmSync:      return 24;
				case SMPTEType.FilmSync_IVTC: return 24;
				case SMPTEType.Film16:        return 16;
				default:                      return 30;
			}
		}

		/// <summary>
		/// The real frame rate of the type as numerator / denominator.
		/// </summary>
		public static void FrameRate(SMPTEType type, out long numerator, out long denominator)
		{
			switch (type)
			{
				case SMPTEType.EBU:           numerator = 25;    denominator = 1;    break;
				case SMPTEType.FilmSync:      numerator = 24;    denominator = 1;    break;
				case SMPTEType.FilmSync_IVTC: numerator = 24000; denominator = 1001; break;
				case SMPTEType.Film16:        numerator = 16;    denominator = 1;    break;
				case SMPTEType.Smpte30:       numerator = 30;    denominator = 1;    break;
				default:                      numerator = 30000; denominator = 1001; break;
			}
		}

		public static bool IsDropFrame(SMPTEType type)
		{
			return SMPTEType.Drop == type;
		}

		/// <summary>
		/// Number of frames in the 24-hour day of the type.
		/// </summary>
		public static uint FramesPerDay(SMPTEType type)
		{
			if (IsDropFrame(type))
			{
				// 17982 frames every ten minutes.
				return 17982u * 6u * 24u;
			}
			return FramesPerSecond(type) * 60u * 60u * 24u;
		}

		#endregion

		#region ISMPTETimecode

		public void CreateReadOnlyCopy(ref Guid riid, out object copy)
		{
			SMPTETimecode tc = new SMPTETimecode(true);
			tc.CopyFrom(this);
			copy = tc;
		}

		public void CreateEditCopy(ref Guid riid, out object copy)
		{
			SMPTETimecode tc = new SMPTETimecode(false);
			tc.CopyFrom(this);
			copy = tc;
		}

		public SMPTEType Type()    { return myType; }
		public uint Hours()        { return myHours; }
		public uint Minutes()      { return myMinutes; }
		public uint Seconds()      { return mySeconds; }
		public uint Frames()       { return myFrames; }

		/// <summary>
		/// Compares the frame counts of two timecodes of the same type, and their times otherwise.
		/// </summary>
		public CompareOrder Compare(ISMPTETimecode compare)
		{
			long mine;
			long theirs;
			if (compare.Type() == myType)
			{
				mine = ConvertToFrameCount();
				theirs = compare.ConvertToFrameCount();
			}
			else
			{
				mine = ConvertToTime();
				theirs = compare.ConvertToTime();
			}
			if (mine < theirs)
			{
				return CompareOrder.LessThan;
			}
			if (mine > theirs)
			{
				return CompareOrder.GreaterThan;
			}
			return CompareOrder.Equal;
		}

		/// <summary>
		/// Packs the fields as two BCD digits each: 0xHHMMSSFF.
		/// </summary>
		public uint ConvertToBCD()
		{
			return (ToBCD(myHours) << 24) | (ToBCD(myMinutes) << 16) | (ToBCD(mySeconds) << 8) | ToBCD(myFrames);
		}

		public uint ConvertToFrameCount()
		{
			return FrameCountFromFields(myType, myHours, myMinutes, mySeconds, myFrames);
		}

		/// <summary>
		/// The time of the first instant of the frame, in 100-nanosecond units.
		/// </summary>
		public long ConvertToTime()
		{
			return TimeFromFrameCount(myType, ConvertToFrameCount());
		}

		/// <summary>
		/// "HH:MM:SS:FF", with ';' before the frames of a drop-frame timecode.
		/// </summary>
		public void CreateTimecodeString(out string tcString)
		{
			tcString = String.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}{3}{4:00}",
				myHours, myMinutes, mySeconds, IsDropFrame(myType) ? ';' : ':', myFrames);
		}

		public override string ToString()
		{
			string s;
			CreateTimecodeString(out s);
			return s;
		}

		#endregion

		#region IEditSMPTETimecode

		public void SetType(SMPTEType type)
		{
			CheckWritable();
			SetFields(type, myHours, myMinutes, mySeconds, myFrames);
		}

		public void SetHours(uint hours)     { CheckWritable(); SetFields(myType, hours, myMinutes, mySeconds, myFrames); }
		public void SetMinutes(uint minutes) { CheckWritable(); SetFields(myType, myHours, minutes, mySeconds, myFrames); }
		public void SetSeconds(uint seconds) { CheckWritable(); SetFields(myType, myHours, myMinutes, seconds, myFrames); }
		public void SetFrames(uint frames)   { CheckWritable(); SetFields(myType, myHours, myMinutes, mySeconds, frames); }

		public void InitFromTimecode(ISMPTETimecode timecode)
		{
			CheckWritable();
			SetFields(timecode.Type(), timecode.Hours(), timecode.Minutes(), timecode.Seconds(), timecode.Frames());
		}

		public void InitFromSettings(SMPTEType type, uint hours, uint minutes, uint secons, uint frames)
		{
			CheckWritable();
			SetFields(type, hours, minutes, secons, frames);
		}

		public void InitFromBCD(SMPTEType type, uint bcd)
		{
			CheckWritable();
			SetFields(type, FromBCD(bcd >> 24), FromBCD(bcd >> 16), FromBCD(bcd >> 8), FromBCD(bcd));
		}

		public void InitFromFrameCount(SMPTEType type, uint frameCount)
		{
			CheckWritable();
			SetFromFrameCount(type, frameCount);
		}

		public void InitFromTime(SMPTEType type, long time)
		{
			CheckWritable();
			if (time < 0)
			{
				throw new ArgumentOutOfRangeException("time");
			}
			SetFromFrameCount(type, Wrap(type, FrameCountFromTime(type, time)));
		}

		public void InitFromTimecodeString(SMPTEType type, string tcString)
		{
			CheckWritable();
			uint h, m, s, f;
			Parse(tcString, out h, out m, out s, out f);
			try
			{
				SetFields(type, h, m, s, f);
			}
			catch (ArgumentException ex)
			{
				throw new FormatException("Not a timecode of this format: " + tcString, ex);
			}
		}

		public void UpdateWithBCD(uint bcd)                { InitFromBCD(myType, bcd); }
		public void UpdateWithFrameCount(uint frameCount)  { InitFromFrameCount(myType, frameCount); }
		public void UpdateWithTime(long time)              { InitFromTime(myType, time); }
		public void UpdateWithTimecodeString(string tcString) { InitFromTimecodeString(myType, tcString); }

		/// <summary>
		/// Adds the other timecode's length in frames, converted to this type by time when the
		/// types differ.
		/// </summary>
		public void AddTimecode(ISMPTETimecode timecode)
		{
			AddFrameDelta(FramesOf(timecode));
		}

		public void SubtractTimecode(ISMPTETimecode timecode)
		{
			AddFrameDelta(-FramesOf(timecode));
		}

		public void AddBCD(uint bcd)
		{
			AddFrameDelta(FramesOfBCD(bcd));
		}

		public void SubtractBCD(uint bcd)
		{
			AddFrameDelta(-FramesOfBCD(bcd));
		}

		public void AddTime(long time)
		{
			AddFrameDelta(time < 0 ? -FrameCountFromTime(myType, -time) : FrameCountFromTime(myType, time));
		}

		public void SubtractTime(long time)
		{
			AddTime(-time);
		}

		/// <summary>
		/// Hours, minutes and seconds move the count by that many seconds of labels; for
		/// drop-frame they are real durations (an hour is 107892 frames, a minute 1798).
		/// </summary>
		public void AddHours(int hours)          { AddFieldDelta(hours * 3600L); }
		public void SubtractHours(int hours)     { AddFieldDelta(-hours * 3600L); }
		public void AddMinutes(int hours)        { AddFieldDelta(hours * 60L); }
		public void SubtractMinutes(int minutes) { AddFieldDelta(-minutes * 60L); }
		public void AddSeconds(int seconds)      { AddFieldDelta(seconds); }
		public void SubtractSeconds(int seconds) { AddFieldDelta(-(long)seconds); }
		public void AddFrames(int frames)        { AddFrameDelta(frames); }
		public void SubtractFrames(int frames)   { AddFrameDelta(-(long)frames); }

		#endregion

		#region Conversions

		/// <summary>
		/// Frame count of the labels; throws ArgumentOutOfRangeException for labels the type has
		/// not (minutes or seconds over 59, hours over 23, frames over the rate, or a dropped
		/// drop-frame label).
		/// </summary>
		public static uint FrameCountFromFields(SMPTEType type, uint hours, uint minutes, uint seconds, uint frames)
		{
			CheckFields(type, hours, minutes, seconds, frames);
			uint fps = FramesPerSecond(type);
			uint count = ((hours * 60u + minutes) * 60u + seconds) * fps + frames;
			if (IsDropFrame(type))
			{
				uint totalMinutes = hours * 60u + minutes;
				count -= 2u * (totalMinutes - totalMinutes / 10u);
			}
			return count;
		}

		public static void FieldsFromFrameCount(SMPTEType type, uint frameCount, out uint hours, out uint minutes, out uint seconds, out uint frames)
		{
			uint count = frameCount % FramesPerDay(type);
			if (IsDropFrame(type))
			{
				uint tens = count / 17982u;
				uint rest = count % 17982u;
				count += 18u * tens;
				if (rest >= 2u)
				{
					count += 2u * ((rest - 2u) / 1798u);
				}
			}
			uint fps = FramesPerSecond(type);
			frames = count % fps;
			count /= fps;
			seconds = count % 60u;
			count /= 60u;
			minutes = count % 60u;
			hours = count / 60u;
		}

		/// <summary>
		/// The start of the frame in 100-nanosecond units, rounded to the nearest unit.
		/// </summary>
		public static long TimeFromFrameCount(SMPTEType type, long frameCount)
		{
			long num, den;
			FrameRate(type, out num, out den);
			return (frameCount * UnitsPerSecond * den + num / 2) / num;
		}

		/// <summary>
		/// The frame showing at the time; a time rounded by TimeFromFrameCount gives its frame back.
		/// </summary>
		public static long FrameCountFromTime(SMPTEType type, long time)
		{
			long num, den;
			FrameRate(type, out num, out den);
			return (time * num + num / 2) / (UnitsPerSecond * den);
		}

		/// <summary>
		/// Reads "HH:MM:SS:FF" with ':', ';', '.' or ',' between the fields. Fewer fields are
		/// taken from the right (frames last); one field of more than two digits is read as
		/// packed digit pairs, so "1000" is 00:00:10:00. Anything else throws FormatException.
		/// </summary>
		public static void Parse(string tcString, out uint hours, out uint minutes, out uint seconds, out uint frames)
		{
			if (tcString == null)
			{
				throw new FormatException("No timecode.");
			}
			string text = tcString.Trim();
			string[] parts = text.Split(':', ';', '.', ',');
			if (1 == parts.Length && 2 < text.Length && 8 >= text.Length)
			{
				text = text.PadLeft(8, '0');
				parts = new string[] { text.Substring(0, 2), text.Substring(2, 2), text.Substring(4, 2), text.Substring(6, 2) };
			}
			if (0 == parts.Length || 4 < parts.Length)
			{
				throw new FormatException("Not a timecode: " + tcString);
			}
			uint[] fields = new uint[4];
			for (int i = 0; i < parts.Length; ++i)
			{
				string part = parts[parts.Length - 1 - i];
				if (0 == part.Length || 9 < part.Length)
				{
					throw new FormatException("Not a timecode: " + tcString);
				}
				foreach (char c in part)
				{
					if (c < '0' || c > '9')
					{
						throw new FormatException("Not a timecode: " + tcString);
					}
				}
				fields[3 - i] = UInt32.Parse(part, CultureInfo.InvariantCulture);
			}
			hours = fields[0];
			minutes = fields[1];
			seconds = fields[2];
			frames = fields[3];
		}

		#endregion

		#region Implementation

		private static void CheckFields(SMPTEType type, uint hours, uint minutes, uint seconds, uint frames)
		{
			if (23u < hours)
			{
				throw new ArgumentOutOfRangeException("hours");
			}
			if (59u < minutes)
			{
				throw new ArgumentOutOfRangeException("minutes");
			}
			if (59u < seconds)
			{
				throw new ArgumentOutOfRangeException("seconds");
			}
			if (FramesPerSecond(type) <= frames)
			{
				throw new ArgumentOutOfRangeException("frames");
			}
			if (IsDropFrame(type) && 0u == seconds && 2u > frames && 0u != minutes % 10u)
			{
				throw new ArgumentOutOfRangeException("frames", "Drop-frame timecode has no frames 00 and 01 in this minute.");
			}
		}

		private static uint ToBCD(uint value)
		{
			return ((value / 10u) << 4) | (value % 10u);
		}

		private static uint FromBCD(uint bcd)
		{
			uint high = (bcd >> 4) & 0xFu;
			uint low = bcd & 0xFu;
			if (9u < high || 9u < low)
			{
				throw new ArgumentException("Not a BCD value.");
			}
			return high * 10u + low;
		}

		private static uint Wrap(SMPTEType type, long frameCount)
		{
			long day = FramesPerDay(type);
			long count = frameCount % day;
			if (count < 0)
			{
				count += day;
			}
			return (uint)count;
		}

		private void SetFields(SMPTEType type, uint hours, uint minutes, uint seconds, uint frames)
		{
			CheckFields(type, hours, minutes, seconds, frames);
			myType = type;
			myHours = hours;
			myMinutes = minutes;
			mySeconds = seconds;
			myFrames = frames;
		}

		private void SetFromFrameCount(SMPTEType type, uint frameCount)
		{
			uint h, m, s, f;
			FieldsFromFrameCount(type, frameCount, out h, out m, out s, out f);
			SetFields(type, h, m, s, f);
		}

		private void AddFrameDelta(long frames)
		{
			CheckWritable();
			SetFromFrameCount(myType, Wrap(myType, ConvertToFrameCount() + frames));
		}

		private void AddFieldDelta(long seconds)
		{
			if (IsDropFrame(myType))
			{
				AddTime(seconds * UnitsPerSecond);
			}
			else
			{
				AddFrameDelta(seconds * FramesPerSecond(myType));
			}
		}

		private long FramesOf(ISMPTETimecode timecode)
		{
			if (timecode.Type() == myType)
			{
				return timecode.ConvertToFrameCount();
			}
			return FrameCountFromTime(myType, timecode.ConvertToTime());
		}

		private long FramesOfBCD(uint bcd)
		{
			return FrameCountFromFields(myType, FromBCD(bcd >> 24), FromBCD(bcd >> 16), FromBCD(bcd >> 8), FromBCD(bcd));
		}

		private void CopyFrom(SMPTETimecode other)
		{
			myType = other.myType;
			myHours = other.myHours;
			myMinutes = other.myMinutes;
			mySeconds = other.mySeconds;
			myFrames = other.myFrames;
		}

		private void CheckWritable()
		{
			if (myReadOnly)
			{
				throw new InvalidOperationException("The timecode is read-only.");
			}
		}

		private readonly bool myReadOnly;
		private SMPTEType myType;
		private uint myHours;
		private uint myMinutes;
		private uint mySeconds;
		private uint myFrames;

		#endregion
	}

	/// <summary>
	/// Makes read-only and editable SMPTETimecode objects.
	/// </summary>
	public class SMPTETimecodeFactory : ICreateSMPTETimecode
	{
		public void CreateReadOnlyFromTimecode(ISMPTETimecode pTimecode, out ISMPTETimecode ppTimecode)
		{
			ppTimecode = Make(true, delegate(SMPTETimecode tc) { tc.InitFromTimecode(pTimecode); });
		}

		public void CreateReadOnlyFromSettings(SMPTEType type, uint hours, uint minutes, uint seconds, uint frames, out ISMPTETimecode ppTimecode)
		{
			ppTimecode = Make(true, delegate(SMPTETimecode tc) { tc.InitFromSettings(type, hours, minutes, seconds, frames); });
		}

		public void CreateReadOnlyFromBCD(SMPTEType type, uint bcd, out ISMPTETimecode ppTimecode)
		{
			ppTimecode = Make(true, delegate(SMPTETimecode tc) { tc.InitFromBCD(type, bcd); });
		}

		public void CreateReadOnlyFromFrameCount(SMPTEType type, uint frameCount, out ISMPTETimecode ppTimecode)
		{
			ppTimecode = Make(true, delegate(SMPTETimecode tc) { tc.InitFromFrameCount(type, frameCount); });
		}

		public void CreateReadOnlyFromTime(SMPTEType type, long time, out ISMPTETimecode ppTimecode)
		{
			ppTimecode = Make(true, delegate(SMPTETimecode tc) { tc.InitFromTime(type, time); });
		}

		public void CreateReadOnlyFromTimecodeString(SMPTEType type, string tcString, out ISMPTETimecode ppTimecode)
		{
			ppTimecode = Make(true, delegate(SMPTETimecode tc) { tc.InitFromTimecodeString(type, tcString); });
		}

		public void CreateEdit(out IEditSMPTETimecode ppTimecode)
		{
			ppTimecode = new SMPTETimecode(false);
		}

		public void CreateEditFromTimecode(ISMPTETimecode pTimecode, out IEditSMPTETimecode ppTimecode)
		{
			ppTimecode = Make(false, delegate(SMPTETimecode tc) { tc.InitFromTimecode(pTimecode); });
		}

		public void CreateEditFromSettings(SMPTEType type, uint hours, uint minutes, uint seconds, uint frames, out IEditSMPTETimecode ppTimecode)
		{
			ppTimecode = Make(false, delegate(SMPTETimecode tc) { tc.InitFromSettings(type, hours, minutes, seconds, frames); });
		}

		public void CreateEditFromBCD(SMPTEType type, uint bcd, out IEditSMPTETimecode ppTimecode)
		{
			ppTimecode = Make(false, delegate(SMPTETimecode tc) { tc.InitFromBCD(type, bcd); });
		}

		public void CreateEditFromFrameCount(SMPTEType type, uint frameCount, out IEditSMPTETimecode ppTimecode)
		{
			ppTimecode = Make(false, delegate(SMPTETimecode tc) { tc.InitFromFrameCount(type, frameCount); });
		}

		public void CreateEditFromTime(SMPTEType type, long time, out IEditSMPTETimecode ppTimecode)
		{
			ppTimecode = Make(false, delegate(SMPTETimecode tc) { tc.InitFromTime(type, time); });
		}

		public void CreateEditFromTimecodeString(SMPTEType type, string tcString, out IEditSMPTETimecode ppTimecode)
		{
			ppTimecode = Make(false, delegate(SMPTETimecode tc) { tc.InitFromTimecodeString(type, tcString); });
		}

		/// <summary>
		/// The type whose real rate is within 0.01 fps of the rate (or of half of it, for field
		/// rates); None when there is none.
		/// </summary>
		public SMPTEType ConvertFrameRateToSMPTEType(double frameRate)
		{
			foreach (double rate in new double[] { frameRate, frameRate / 2.0 })
			{
				if (Math.Abs(rate - 30000.0 / 1001.0) < 0.01) return SMPTEType.NTSC;
				if (Math.Abs(rate - 25.0) < 0.01)             return SMPTEType.PAL;
				if (Math.Abs(rate - 30.0) < 0.01)             return SMPTEType.Smpte30;
				if (Math.Abs(rate - 24000.0 / 1001.0) < 0.01) return SMPTEType.FilmSync_IVTC;
				if (Math.Abs(rate - 24.0) < 0.01)             return SMPTEType.FilmSync;
				if (Math.Abs(rate - 16.0) < 0.01)             return SMPTEType.Film16;
			}
			return SMPTEType.None;
		}

		/// <summary>
		/// Length of one frame of the type in 100-nanosecond units, rounded.
		/// </summary>
		public long ConvertSMPTETypeToNanosPerFrame(SMPTEType smpteType)
		{
			return SMPTETimecode.TimeFromFrameCount(smpteType, 1);
		}

		private static SMPTETimecode Make(bool readOnly, Action<SMPTETimecode> init)
		{
			SMPTETimecode edit = new SMPTETimecode(false);
			init(edit);
			if (!readOnly)
			{
				return edit;
			}
			object copy;
			Guid iid = typeof(ISMPTETimecode).GUID;
			edit.CreateReadOnlyCopy(ref iid, out copy);
			return (SMPTETimecode)copy;
		}
	}
}

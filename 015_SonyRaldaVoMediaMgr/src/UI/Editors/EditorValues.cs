using System;
using System.Data;
using Sony.RaldaVo.Kernel;
using NullableTypes;

namespace Sony.RaldaVo.MediaMgr.UI.Editors{
	/// <summary>
	/// Summary description for EditorValuesRootNote.
	/// </summary>
	public class EditorValuesRootNote
	{
		/// <summary>
		/// DontTranspose comes first, so it has the value 0 and is the default for an uninitialised
		/// field. The other members follow the twelve semitones upward from C.
		/// </summary>
		public enum RootNoteValues {DontTranspose,C, CSharp, D, DSharp, E, F, FSharp, G, GSharp, A, ASharp, B};
	
        /// <summary>
        /// Maps a stored root-note string such as "C#4" to its note. Null, or text matching no
        /// localized note name, gives DontTranspose.
        /// </summary>
        public static RootNoteValues ConvertToEnum(string rootNoteString)
		{
			if(rootNoteString == null)
				return RootNoteValues.DontTranspose;

			// Cut the text at the first digit so the octave is dropped, e.g. "F#3" becomes "F#".
			// Text with no digit is compared whole.
			int i = 0;
			for(; i < rootNoteString.Length; i++)
			{
				if(Char.IsDigit(rootNoteString[i]))
				{
					rootNoteString = rootNoteString.Substring(0,i);
					break;
				}
			}
			// Matching uses the localized names from GetString, so stored text must be in the same
			// form as the current resource strings. Enum order decides which member wins when two
			// names are equal.
			Array ary = Enum.GetValues(typeof(RootNoteValues));
		
			foreach(RootNoteValues v in ary)
			{
				// If we find a match at this point, return it.
				if(rootNoteString.Equals(GetString(v)))
				{
					return v;
				}
			}

			return RootNoteValues.DontTranspose;
		}

		/// <summary>
		/// Returns the localized display name for a note. A value outside the enum gives
		/// String.Empty.
		/// </summary>
		public static string GetString( RootNoteValues rnv )
		{
			ResourceFactory rf = ResourceFactory.GetInstance();
			string val = String.Empty;

			switch(rnv)
			{
				case EditorValuesRootNote.RootNoteValues.DontTranspose:
					val = rf.GetString("dontTranspose");
					break;
				case EditorValuesRootNote.RootNoteValues.C:
					val = rf.GetString("C");
					break;
				case EditorValuesRootNote.RootNoteValues.CSharp:
					val = rf.GetString("C#");
					break;
				case EditorValuesRootNote.RootNoteValues.D:
					val = rf.GetString("D");
					break;
				case EditorValuesRootNote.RootNoteValues.DSharp:
					val = rf.GetString("D#");
					break;
				case EditorValuesRootNote.RootNoteValues.E:
					val = rf.GetString("E");
					break;
				case EditorValuesRootNote.RootNoteValues.F:
					val = rf.GetString("F");
					break;
				case EditorValuesRootNote.RootNoteValues.FSharp:
					val = rf.GetString("F#");
					break;
				case EditorValuesRootNote.RootNoteValues.G:
					val = rf.GetString("G");
					break;
				case EditorValuesRootNote.RootNoteValues.GSharp:
					val = rf.GetString("G#");
					break;
				case EditorValuesRootNote.RootNoteValues.A:
					val = rf.GetString("A");
					break;
				case EditorValuesRootNote.RootNoteValues.ASharp:
					val = rf.GetString("A#");
					break;
				case EditorValuesRootNote.RootNoteValues.B:
					val = rf.GetString("B");
					break;
			}
			return val;
		}

		/// <summary>
		/// Builds the search criterion for a root note on the ACID_RootNote property.
		/// </summary>
		public static SearchNode GetSearchNode( RootNoteValues rnv )
		{
			SearchNode searchNode = null;
			PropertyType propertyType = MediaMgrController.GetInstance().ItemManager.FindPropertyType( PropertyTypeEnum.ACID_RootNote );

			// DontTranspose is stored as the literal "NP", so it is matched exactly rather than by
			// pattern.
			if( rnv == RootNoteValues.DontTranspose  )
			{
				PropertyLeafNode propertyLeafNode = new PropertyLeafNode();
				propertyLeafNode.PropertyType = propertyType;
				propertyLeafNode.Operator = Operator.Equals;
				propertyLeafNode.PropertyValue = "NP"; 
				searchNode = propertyLeafNode;
			}
			else
			{
				PropertyLeafNode propertyLeafNode = new PropertyLeafNode();
				propertyLeafNode.PropertyType = propertyType;
				// A wildcard match of the note name followed by one digit finds every octave of
				// that note. For example, "A" becomes "A[0-9]" and matches "A2" or "A5", but not
				// "A#2".
				propertyLeafNode.Operator = Operator.WildcardTextMatch;
				propertyLeafNode.PropertyValue = GetString(rnv) + "[0-9]"; 
				propertyLeafNode.LiteralRanges = new LiteralRanges();  //case insensitive search
				searchNode = propertyLeafNode;
			}

			return searchNode;
		}
	}


	/// <summary>
	/// Summary description for EditorValuesChannel.
	/// </summary>
	public class EditorValuesChannel
	{
		/// <summary>
		/// The numeric values of Mono and Stereo equal their channel counts, and GetSearchNode
		/// depends on that when it casts the enum to int.
		/// </summary>
		public enum ChannelValues {Any=0, Mono=1, Stereo=2, MultiChannel=3};

		/// <summary>
		/// Any count of 0 or less maps to Any. Three or more channels map to MultiChannel.
		/// </summary>
		public static ChannelValues ConvertToEnum(int channelCount)
		{
			if(channelCount == 1)
				return ChannelValues.Mono;
			else
				if(channelCount == 2)
					return ChannelValues.Stereo;
				else
					if(channelCount > 2)
						return ChannelValues.MultiChannel;
					else
						return ChannelValues.Any;
		}

		/// <summary>
		/// Returns the localized label. A value outside the enum gives String.Empty.
		/// </summary>
		public static string GetString(ChannelValues cv)
		{
			ResourceFactory rf = ResourceFactory.GetInstance();
			string val = String.Empty;

			switch(cv)
			{
				case EditorValuesChannel.ChannelValues.Any:
					val = rf.GetString("any");
					break;
				case EditorValuesChannel.ChannelValues.Mono:
					val = rf.GetString("mono");
					break;
				case EditorValuesChannel.ChannelValues.Stereo:
					val = rf.GetString("stereo");
					break;
				case EditorValuesChannel.ChannelValues.MultiChannel:
					val = rf.GetString("multiChannel");
					break;
			}
			return val; 
		}

		/// <summary>
		/// Builds the search criterion on the Channels property. A value outside the enum returns
		/// null.
		/// </summary>
		public static SearchNode GetSearchNode( ChannelValues cv )
		{
			SearchNode searchNode = null;

			PropertyType propertyType = MediaMgrController.GetInstance().ItemManager.FindPropertyType( PropertyTypeEnum.Channels );

			switch(cv)
			{
				case EditorValuesChannel.ChannelValues.Any:
				{
					PropertyLeafNode propertyLeafNode = new PropertyLeafNode();
					propertyLeafNode.PropertyType = propertyType;
					// Any is expressed as channels greater than 0, so only items with a positive
					// channel count match.
					propertyLeafNode.Operator = Operator.GreaterThan;
					propertyLeafNode.PropertyValue = 0; 
					searchNode = propertyLeafNode;
					break;
				}
				case EditorValuesChannel.ChannelValues.Mono:
				case EditorValuesChannel.ChannelValues.Stereo:
				{
					PropertyLeafNode propertyLeafNode = new PropertyLeafNode();
					propertyLeafNode.PropertyType = propertyType;
					propertyLeafNode.Operator = Operator.Equals;
					// The cast gives 1 for Mono and 2 for Stereo, which is the stored channel
					// count.
					propertyLeafNode.PropertyValue = (int)cv; 	
					searchNode = propertyLeafNode;
					break;
				}
				case EditorValuesChannel.ChannelValues.MultiChannel:
				{
					PropertyLeafNode propertyLeafNode = new PropertyLeafNode();
					propertyLeafNode.PropertyType = propertyType;
					propertyLeafNode.Operator = Operator.GreaterThan;
					// MultiChannel matches every count greater than 2.
					propertyLeafNode.PropertyValue = 2; 	
					searchNode = propertyLeafNode;
					break;
				}
			}
			return searchNode;
		}

	}

	/// <summary>
	/// Summary description for EditorValuesFieldOrder.
	/// </summary>
	public class EditorValuesFieldOrder
	{
		/// <summary>
		/// The display name comes from PropertyFace, so it follows the same enum naming used
		/// elsewhere for this property.
		/// </summary>
		public static string GetString(FieldOrder order)
		{
			Sony.RaldaVo.MediaMgr.PropertyFace face = new Sony.RaldaVo.MediaMgr.PropertyFace();
			return face.GetDisplayNameForEnum(order);
		}

		public static SearchNode GetSearchNode( FieldOrder order )
		{
			PropertyType propertyType = MediaMgrController.GetInstance().ItemManager.FindPropertyType( PropertyTypeEnum.FieldOrder );
			PropertyLeafNode propertyLeafNode = new PropertyLeafNode();
			propertyLeafNode.PropertyType = propertyType;
			propertyLeafNode.Operator = Operator.Equals;
			// The stored property holds the enum's integer value.
			propertyLeafNode.PropertyValue = (int)order; 
			return propertyLeafNode;
		}
	}

	/// <summary>
	/// Summary description for EditorValuesAlphaChannelMode.
	/// </summary>
	public class EditorValuesAlphaChannelMode
	{
		public static string GetString(AlphaChannelMode mode)
		{
			Sony.RaldaVo.MediaMgr.PropertyFace face = new Sony.RaldaVo.MediaMgr.PropertyFace();
			return face.GetDisplayNameForEnum(mode);
		}

		public static SearchNode GetSearchNode( AlphaChannelMode mode )
		{
			PropertyType propertyType = MediaMgrController.GetInstance().ItemManager.FindPropertyType( PropertyTypeEnum.AlphaChannelMode );
			PropertyLeafNode propertyLeafNode = new PropertyLeafNode();
			propertyLeafNode.PropertyType = propertyType;
			propertyLeafNode.Operator = Operator.Equals;
			// The stored property holds the enum's integer value.
			propertyLeafNode.PropertyValue = (int)mode; 
			return propertyLeafNode;
		}
	}

	/// <summary>
	/// Summary description for EditorValuesBitDepth.
	/// </summary>
	public class EditorValuesBitDepth
	{
		/// <summary>
		/// Each member's value is its number of bits, so a cast to int gives the stored bit depth.
		/// </summary>
		public enum BitDepthValues {Any=0, Eight=8, Sixteen=16, TwentyFour=24, ThirtyTwo=32, SixtyFour = 64};

		/// <summary>
		/// Any bit depth not listed, including 0, maps to Any.
		/// </summary>
		public static BitDepthValues ConvertToEnum(int bitDepth)
		{
			switch(bitDepth)
			{
				case (int)BitDepthValues.Eight:
					return BitDepthValues.Eight;
				case (int)BitDepthValues.Sixteen:
					return BitDepthValues.Sixteen;
				case (int)BitDepthValues.TwentyFour:
					return BitDepthValues.TwentyFour;
				case (int)BitDepthValues.ThirtyTwo:
					return BitDepthValues.ThirtyTwo;
				case (int)BitDepthValues.SixtyFour:
					return BitDepthValues.SixtyFour;
				default:
					return BitDepthValues.Any;
			}

		}

		/// <summary>
		/// Returns the localized label. A value outside the enum gives String.Empty.
		/// </summary>
		public static string GetString(BitDepthValues bdv)
		{
			ResourceFactory rf = ResourceFactory.GetInstance();
			string val = String.Empty;

			switch(bdv)
			{
				case BitDepthValues.Any:
					val = rf.GetString("any");
					break;
				case BitDepthValues.Eight:
					val = rf.GetString("eight");
					break;
				case BitDepthValues.Sixteen:
					val = rf.GetString("sixteen");
					break;
				case BitDepthValues.TwentyFour:
					val = rf.GetString("twentyfour");
					break;
				case BitDepthValues.ThirtyTwo:
					val = rf.GetString("thirtytwo");
					break;
				case BitDepthValues.SixtyFour:
					val = rf.GetString("sixtyfour");
					break;
			}
			return val;
		}

		/// <summary>
		/// Builds the search criterion on the BitDepth property. A value outside the enum returns
		/// null.
		/// </summary>
		public static SearchNode GetSearchNode( BitDepthValues bdv )
		{
			SearchNode searchNode = null;

			PredicateFactory predicateFactory = new PredicateFactory();
			PropertyType propertyType = MediaMgrController.GetInstance().ItemManager.FindPropertyType( PropertyTypeEnum.BitDepth );

			switch(bdv)
			{
				case BitDepthValues.Any:
				{
					PropertyLeafNode propertyLeafNode = new PropertyLeafNode();
					propertyLeafNode.PropertyType = propertyType;
					// Any is expressed as bit depth greater than 0, so only items with a positive
					// bit depth match.
					propertyLeafNode.Operator = Operator.GreaterThan;
					propertyLeafNode.PropertyValue = 0; 
					searchNode = propertyLeafNode;
					break;
				}
				case EditorValuesBitDepth.BitDepthValues.Eight:
				case EditorValuesBitDepth.BitDepthValues.Sixteen:
				case EditorValuesBitDepth.BitDepthValues.TwentyFour:
				case EditorValuesBitDepth.BitDepthValues.ThirtyTwo:
				case EditorValuesBitDepth.BitDepthValues.SixtyFour:
				{
					PropertyLeafNode propertyLeafNode = new PropertyLeafNode();
					propertyLeafNode.PropertyType = propertyType;
					propertyLeafNode.Operator = Operator.Equals;
					propertyLeafNode.PropertyValue = (int)bdv; 	
					searchNode = propertyLeafNode;
					break;
				}
			}
			return searchNode;
		}

	}

	//--------------------------------------------------------

	[Serializable]
	public class EditorRangeHelperTempo: IEditorRangeHelper
	{

		#region member variables

		/// <summary>
		/// Real range is 40..300 BPM. Min (39) and Max (301) are the extra slider positions that
		/// mean "no min" and "no max".
		/// </summary>
		private int m_Min = 40;
		private int m_Max = 300;
		private int m_MinDefault = 50;
		private int m_MaxDefault = 120;

		#endregion

		#region IEditorRange Members
	
		/// <summary>
		/// Create A searchnode using the given value and operator
		/// </summary>
		/// <param name="val"></param>
		/// <param name="op"></param>
		/// <returns></returns>
		public SearchNode CreateSearchNode( object val, Operator op)
		{
			PropertyLeafNode node = null;
			// The value must be a boxed int; any other boxed type throws InvalidCastException.
			int i = (int)val;

			// check that the value isn't absurdly high - if it is we ignore it
			if(i < this.Max)
			{
				// the biggest number the app displays is "no min" so we make a special case
				// for that and return a searchnode for the "noMinVal"
				if(i <= this.Min)
				{
					PropertyType node1PropertyType = MediaMgrController.GetInstance().ItemManager.FindPropertyType( PropertyTypeEnum.ACID_Tempo );
					node = new PropertyLeafNode();
					node.PropertyType = node1PropertyType;
					node.Operator = op;
					node.PropertyValue = 0;	// the lower cutoff in the database

				}
				else // otherwise we just create the searchnode with the value given.
				{
					PropertyType node1PropertyType = MediaMgrController.GetInstance().ItemManager.FindPropertyType( PropertyTypeEnum.ACID_Tempo );
					node = new PropertyLeafNode();
					node.PropertyType = node1PropertyType;
					node.Operator = op;
					node.PropertyValue = i;
				}
			}
			
			return node;

		}

		/// <summary>
		/// Returns a string representation of the value given taking into account
		/// max and min values.
		/// </summary>
		/// <param name="Val"></param>
		/// <returns></returns>
		public string GetEditorRangeHelperLabel(object val)
		{
			// Values below 40 show the "no min" text and values above 300 show the "no max" text.
			// For example, 39 gives "no min", 120 gives "120", and 301 gives "no max".
			ResourceFactory rf = ResourceFactory.GetInstance();

			int i = (int)val;
			string ret = i.ToString();
			if(i < m_Min)
				ret = rf.GetString( "editorNoMin" );
			else 
				if(i > m_Max)
				ret = rf.GetString( "editorNoMax" );

			return ret;
		}

		/// <summary>
		/// given a string it returns the native value in native.
		/// caller must make sure the stuff passed to native is an int
		/// </summary>
		/// <param name="Val"></param>
		/// <param name="native"></param>
		/// <returns></returns>
		public bool GetEditorRangeHelperNative(string val, ref int native)
		{
			ResourceFactory rf = ResourceFactory.GetInstance();

			bool ret = false;
			// if it's no min, then set native to this.Min
			// if it's no max, then set it to this.Max
			// else try to parse and clamp it to Max and Min
			if( string.Compare( val, rf.GetString( "editorNoMin" ) , true) == 0 )
			{
				native = this.Min;
				ret = true;
			}
			else
				if(string.Compare( val, rf.GetString( "editorNoMax" ) , true ) == 0 )
			{
				native = this.Max;
				ret = true;
			}
			else
			{
				try
				{
					// Typed numbers are clamped into Min..Max, so 500 becomes 301 ("no max") and
					// 10 becomes 39 ("no min"). Text that is not a number or does not fit in an
					// int returns false and leaves native unchanged.
					native = Convert.ToInt32( val );
					native = Math.Min(native, Max);
					native = Math.Max(native, Min);
					ret = true;
				}
				catch(FormatException)
				{
				}
				catch(OverflowException)
				{
				}
			}

			return ret;
		}

		/// <summary>
		/// Return BPM
		/// </summary>
		/// <returns></returns>
		public string GetEditorRangeUnit()
		{
			ResourceFactory rf = ResourceFactory.GetInstance();
			return rf.GetString( "editorBPM" );
		}

		/// <summary>
		/// Returns the minimum allowable value in native coordinates:
		/// </summary>
		public int Min {get { return m_Min - 1;}}
		
		/// <summary>
		/// returns the maximum allowable value in native coordinates
		/// </summary>
		public int Max {get { return m_Max + 1;}}
		
		/// <summary>
		/// returns the default minimum value in native coordinates
		/// </summary>
		public int MinDefault {get { return m_MinDefault;}}
		
		/// <summary>
		/// returns the default maximum value in native coordinates
		/// </summary>
		public int MaxDefault {get { return m_MaxDefault;}}
	
		#endregion
	}

	//--------------------------------------------------------

	/// <summary>
	/// Summary description for EditorRangeHelperBeatCount.
	/// </summary>
	[Serializable] 
	public class EditorRangeHelperBeatCount: IEditorRangeHelper
	{

		#region member variables

		/// <summary>
		/// Beat count has no "no min" position: Min is 1 itself, and only Max (129) is a sentinel.
		/// </summary>
		private int m_Min = 1;
		private int m_Max = 128;
		private int m_MinDefault = 20;
		private int m_MaxDefault = 80;

		#endregion

		#region IEditorRange Members

		/// <summary>
		/// Creates a searchnode given a value and an operator. 
		/// </summary>
		/// <param name="val"></param>
		/// <param name="op"></param>
		/// <returns></returns>
		public SearchNode CreateSearchNode( object val, Operator op)
		{
			PropertyLeafNode node = null;
			// Convert.ToInt64 accepts any numeric boxed type. The search value is therefore a
			// long, not an int.
			long i = Convert.ToInt64(val);

			// check that the value isn't absurdly high -- if it is we ignore it
			if(i < this.Max)
			{
				PropertyType node1PropertyType = MediaMgrController.GetInstance().ItemManager.FindPropertyType( PropertyTypeEnum.ACID_BeatCount );
				node = new PropertyLeafNode();
				node.PropertyType = node1PropertyType;
				node.Operator = op;
				node.PropertyValue = i;
			}
			return node;
		}

		/// <summary>
		/// Returns a string representation of the value given taking into account
		/// max and min values.
		/// </summary>
		/// <param name="Val"></param>
		/// <returns></returns>
		public string GetEditorRangeHelperLabel(object val)
		{
			ResourceFactory rf = ResourceFactory.GetInstance();
			
			int i = Convert.ToInt32(val);
			string ret = i.ToString();
			
			// Only values above 128 show the "no max" text. No value shows "no min".
			if(i > m_Max)
				ret = rf.GetString( "editorNoMax" );

			return ret;
		}

		/// <summary>
		/// given a string it returns the native value in native.
		/// caller must make sure the stuff passed to native is an int
		/// </summary>
		/// <param name="Val"></param>
		/// <param name="native"></param>
		/// <returns></returns>
		public bool GetEditorRangeHelperNative(string val, ref int native)
		{
			ResourceFactory rf = ResourceFactory.GetInstance();

			bool ret = false;
			// if it's no max, then set it to this.Max
			// else try to parse and clamp it to Max and Min
			if( string.Compare( val, rf.GetString( "editorNoMax" ) , true ) == 0 )
			{
				native = this.Max;
				ret = true;
			}
			else
			{
				try
				{
					Sony.RaldaVo.MediaMgr.PropertyFace face = new Sony.RaldaVo.MediaMgr.PropertyFace();
					// ParseFormattedInt allows formatted input. The result is clamped into 1..129.
					native = (int)face.ParseFormattedInt(val);
					native = Math.Min(native, Max);
					native = Math.Max(native, Min);
					ret = true;
				}
				catch(FormatException)
				{
				}
				catch(OverflowException)
				{
				}
			}

			return ret;
		}

		/// <summary>
		/// Returns the unit of the slider in the range picker sense. This doesn't
		/// have anything to do with the units the rangepickercontrol uses, rather
		/// it is the unit that the actual value represents
		/// </summary>
		public string GetEditorRangeUnit()
		{
			ResourceFactory rf = ResourceFactory.GetInstance();
			return rf.GetString( "editorBeats" );
		}

		/// <summary>
		/// Returns the minimum allowable value in native coordinates
		/// </summary>
		public int Min {get { return m_Min;}}
		
		/// <summary>
		/// returns the maximum allowable value in native coordinates
		/// </summary>
		public int Max {get { return m_Max + 1;}}

		/// <summary>
		/// returns the default minimum value in native coordinates
		/// </summary>
		public int MinDefault {get { return m_MinDefault;}}
		
		/// <summary>
		/// returns the default maximum value in native coordinates
		/// </summary>
		public int MaxDefault {get { return m_MaxDefault;}}
		
		#endregion
		
	}

	//--------------------------------------------------------

	/// <summary>
	/// Summary description for EditorRangeHelperSizeInBytes.
	/// </summary>
	[Serializable] 
	public class EditorRangeHelperSizeInBytes: IEditorRangeHelper
	{

		#region member variables

		/// <summary>
		/// Units are hundredths of a megabyte, so the real range is 0.01..1000.00 MB. Min (0) and
		/// Max (100001) are the "no min" and "no max" positions.
		/// </summary>
		private int m_Min = 1;
		private int m_Max = 100000;
		private int m_MinDefault = 10;
		private int m_MaxDefault = 100;

		#endregion

		#region IEditorRange members

		/// <summary>
		/// Creates a searchnode using the given value and the given operator taking into account
		/// max min and noMin
		/// </summary>
		/// <param name="val"></param>
		/// <param name="op"></param>
		/// <returns></returns>
		public SearchNode CreateSearchNode( object val, Operator op)
		{
			// the value is in units of .01 MB. But we want
			// bytes, so we multiply by 10 and by 1000
			int i = (int)val;
			
			PropertyLeafNode node = null;

			// check that the value isn't absurdly high -- if it is we ignore it
			if(i < this.Max)
			{
				// the biggest number the app displays is "no min" so we make a special case
				// for that and return a searchnode for the "noMinVal"
				if(i <= this.Min)
				{
					PropertyType node1PropertyType = MediaMgrController.GetInstance().ItemManager.FindPropertyType( PropertyTypeEnum.SizeInBytes );
					node = new PropertyLeafNode();
					node.PropertyType = node1PropertyType;
					node.Operator = op;
					node.PropertyValue = 0;
				}
				else // otherwise we just create the searchnode with the value given.
				{
					PropertyType node1PropertyType = MediaMgrController.GetInstance().ItemManager.FindPropertyType( PropertyTypeEnum.SizeInBytes );

					// This converts hundredths of a MB to bytes, with 1 MB taken as 1,000,000. For
					// example, 250 (2.50 MB) becomes 2,500,000. The largest value that reaches
					// this line, 100000, gives 1,000,000,000, which still fits in an int.
					int better = i * 10 * 1000;
					
					node = new PropertyLeafNode();
					node.PropertyType = node1PropertyType;
					node.Operator = op;
					node.PropertyValue = better;
				}
			}
			
			return node;

		}

		/// <summary>
		/// Returns a string representation of the value given taking into account
		/// max and min values.
		/// </summary>
		/// <param name="Val"></param>
		/// <returns></returns>
		public string GetEditorRangeHelperLabel(object val)
		{
			ResourceFactory rf = ResourceFactory.GetInstance();

			int mm = Convert.ToInt32(val);
			// The label shows megabytes with two decimals, e.g. 250 becomes "2.50". Values below 1
			// show "no min" and values above 100000 show "no max".
			double d = (double)mm/100.0;
			string ret = d.ToString("f2");
			if(mm < m_Min)
				ret = rf.GetString( "editorNoMin" );
			else 
				if(mm > m_Max)
				ret = rf.GetString( "editorNoMax" );

			return ret;
		}

		/// <summary>
		/// given a string it returns the native value in native.
		/// caller must make sure the stuff passed to native is an int
		/// </summary>
		/// <param name="Val"></param>
		/// <param name="native"></param>
		/// <returns></returns>
		public bool GetEditorRangeHelperNative(string val, ref int native)
		{
			ResourceFactory rf = ResourceFactory.GetInstance();
			
			bool ret = false;
			// if it's no min, then set native to this.Min
			// if it's no max, then set it to this.Max
			// else try to parse and clamp it to Max and Min
			if( string.Compare( val, rf.GetString( "editorNoMin" ) , true ) == 0 )
			{
				native = this.Min;
				ret = true;
			}
			else
				if( string.Compare( val, rf.GetString( "editorNoMax" ) , true ) == 0 )
			{
				native = this.Max;
				ret = true;
			}
			else
			{
				try
				{
					Sony.RaldaVo.MediaMgr.PropertyFace face = new Sony.RaldaVo.MediaMgr.PropertyFace();

					double d = face.ParseFormattedDouble(val);
					// Typed megabytes are turned back into hundredths, so "2.5" becomes 250.
					// Convert.ToInt32 rounds to the nearest whole number, and the result is
					// clamped into 0..100001.
					native = Convert.ToInt32(d*100.0);
					native = Math.Min(native, Max);
					native = Math.Max(native, Min);
					ret = true;
				}
				catch(FormatException)
				{
				}
				catch(OverflowException)
				{
				}
			}

			return ret;
		}

		/// <summary>
		/// Returns the unit of the slider in the range picker sense. This doesn't
		/// have anything to do with the units the rangepickercontrol uses, rather
		/// it is the unit that the actual value represents
		/// </summary>
		public string GetEditorRangeUnit()
		{
			ResourceFactory rf = ResourceFactory.GetInstance();

			return rf.GetString( "editorMegaBytes" );
		}

		/// <summary>
		/// Returns the minimum allowable value in native coordinates
		/// </summary>
		public int Min {get { return m_Min - 1;}}
		
		/// <summary>
		/// returns the maximum allowable value in native coordinates
		/// </summary>
		public int Max {get { return m_Max + 1;}}

		/// <summary>
		/// returns the default minimum value in native coordinates
		/// </summary>
		public int MinDefault {get { return m_MinDefault;}}
		
		/// <summary>
		/// returns the default maximum value in native coordinates
		/// </summary>
		public int MaxDefault {get { return m_MaxDefault;}}
		#endregion
		
	}


	//--------------------------------------------------------

	/// <summary>
	/// Summary description for EditorRangeHelperSamplerate.
	/// </summary>
	[Serializable] 
	public class EditorRangeHelperSamplerate: IEditorRangeHelper
	{

		#region member variables

		/// <summary>
		/// Units are Hz. The real range is 2000..200000, and Min (1999) and Max (200001) are the
		/// "no min" and "no max" positions.
		/// </summary>
		private int m_Min = 2000;
		private int m_Max = 200000;
		private int m_MinDefault = 44100;
		private int m_MaxDefault = 48000;

		#endregion

		#region IEditorRange Members

		/// <summary>
		/// creates a searchnode based on the given value and operator
		/// </summary>
		/// <param name="val"></param>
		/// <param name="op"></param>
		/// <returns></returns>
		public SearchNode CreateSearchNode( object val, Operator op)
		{
			PropertyLeafNode node = null;
			int i = (int)val;

			// check that the value isn't absurdly high -- if it is we ignore it
			if(i < this.Max)
			{
				// the biggest number the app displays is "no min" so we make a special case
				// for that and return a searchnode for the "noMinVal" 
				if(i <= this.Min)
				{
					PropertyType node1PropertyType = MediaMgrController.GetInstance().ItemManager.FindPropertyType( PropertyTypeEnum.Samplerate );
					node = new PropertyLeafNode();
					node.PropertyType = node1PropertyType;
					node.Operator = op;
					node.PropertyValue = 0; // a puny number 
				}
				else // otherwise we just create the searchnode with the value given.
				{
					PropertyType node1PropertyType = MediaMgrController.GetInstance().ItemManager.FindPropertyType( PropertyTypeEnum.Samplerate );
					node = new PropertyLeafNode();
					node.PropertyType = node1PropertyType;
					node.Operator = op;
					node.PropertyValue = i;
				}
			}
			return node;
		}

		/// <summary>
		/// Returns a string representation of the value given taking into account
		/// max and min values.
		/// </summary>
		/// <param name="Val"></param>
		/// <returns></returns>
		public string GetEditorRangeHelperLabel(object val)
		{
			ResourceFactory rf = ResourceFactory.GetInstance();

			int samplerate = Convert.ToInt32(val);

			// The label shows kHz with one decimal, so 44100 becomes "44.1" and 48000 becomes
			// "48.0".
			double d = (double)samplerate/1000.0;
			string ret = d.ToString("f1");
			if(samplerate < m_Min)
				ret = rf.GetString( "editorNoMin" );
			else 
				if(samplerate > m_Max)
				ret = rf.GetString( "editorNoMax" );

			return ret;
		}

		/// <summary>
		/// given a string it returns the native value in native.
		/// caller must make sure the stuff passed to native is an int
		/// </summary>
		/// <param name="Val"></param>
		/// <param name="native"></param>
		/// <returns></returns>
		public bool GetEditorRangeHelperNative(string val, ref int native)
		{
			ResourceFactory rf = ResourceFactory.GetInstance();
			
			bool ret = false;
			// if it's no min, then set native to this.Min
			// if it's no max, then set it to this.Max
			// else try to parse and clamp it to Max and Min
			if( string.Compare( val, rf.GetString( "editorNoMin" ) , true ) == 0 )
			{
				native = this.Min;
				ret = true;
			}
			else
				if( string.Compare( val, rf.GetString( "editorNoMax" ) , true ) == 0 )
			{
				native = this.Max;
				ret = true;
			}
			else
			{
				try
				{
					Sony.RaldaVo.MediaMgr.PropertyFace face = new Sony.RaldaVo.MediaMgr.PropertyFace();
					double d = face.ParseFormattedDouble(val);
					// Typed kHz is converted back to Hz, so "44.1" becomes 44100. Convert.ToInt32
					// rounds to the nearest whole number, and the result is clamped into
					// 1999..200001.
					native = Convert.ToInt32(d*1000.0);
					native = Math.Min(native, Max);
					native = Math.Max(native, Min);
					ret = true;
				}
				catch(FormatException)
				{
				}
				catch(OverflowException)
				{
				}
			}

			return ret;
		}

		/// <summary>
		/// Returns the unit of the slider in the range picker sense. This doesn't
		/// have anything to do with the units the rangepickercontrol uses, rather
		/// it is the unit that the actual value represents
		/// </summary>
		public string GetEditorRangeUnit()
		{
			ResourceFactory rf = ResourceFactory.GetInstance();

			return rf.GetString( "editorKhertz" );
		}

		/// <summary>
		/// returns the mimimum value in native coordinates
		/// </summary>
		public int Min {get { return m_Min - 1;}}
		
		/// <summary>
		/// returns the maximum value in native coordinates
		/// </summary>
		public int Max {get { return m_Max + 1;}}

		/// <summary>
		/// returns the default minimum value in native coordinates
		/// </summary>
		public int MinDefault {get { return m_MinDefault;}}
		
		/// <summary>
		/// returns the default maximum value in native coordinates
		/// </summary>
		public int MaxDefault {get { return m_MaxDefault;}}
		#endregion
		
	}

	//--------------------------------------------------------

	[Serializable] 
	public class EditorRangeHelperAudioBitrate: IEditorRangeHelper
	{
		#region member variables

		/// <summary>
		/// Units are kbit/s. The real range is 32..5000, and Min (31) and Max (5001) are the "no
		/// min" and "no max" positions.
		/// </summary>
		private int m_Min = 32; // in KBits/sec
		private int m_Max = 5000; // in KBits/sec
		private int m_MinDefault = 44;
		private int m_MaxDefault = 48;

		#endregion


		#region IEditorRange Members
		
		/// <summary>
		/// creates a search node based on the value given.
		/// </summary>
		/// <param name="val"></param>
		/// <param name="op"></param>
		/// <returns></returns>
		public SearchNode CreateSearchNode( object val, Operator op)
		{
			PropertyLeafNode node = null;
			int i = (int)val;

			// check that the value isn't absurdly high -- if it is we ignore it
			if(i < this.Max)
			{
				// the biggest number the app displays is "no min" so we make a special case
				// for that and return a searchnode for the "noMinVal"
				if(i <= this.Min)
				{
					PropertyType node1PropertyType = MediaMgrController.GetInstance().ItemManager.FindPropertyType( PropertyTypeEnum.BitRate );
					node = new PropertyLeafNode();
					node.PropertyType = node1PropertyType;
					node.Operator = op;
					node.PropertyValue = 0; // a puny number 
				}
				else // otherwise we just create the searchnode with the value given.
				{
					PropertyType node1PropertyType = MediaMgrController.GetInstance().ItemManager.FindPropertyType( PropertyTypeEnum.BitRate );
					node = new PropertyLeafNode();
					node.PropertyType = node1PropertyType;
					node.Operator = op;
					node.PropertyValue = i;
				}
			}
			
			return node;
		}

		/// <summary>
		/// Returns a string representation of the value given taking into account
		/// max and min values.
		/// </summary>
		/// <param name="Val"></param>
		/// <returns></returns>
		public string GetEditorRangeHelperLabel(object val)
		{
			ResourceFactory rf = ResourceFactory.GetInstance();
			
			// Unlike the other labels, this cast requires a boxed int; any other boxed type
			// throws.
			int bitrate = (int)val;
			string ret = bitrate.ToString();
			if(bitrate < m_Min)
				ret = rf.GetString( "editorNoMin" );
			else 
				if(bitrate > m_Max)
				ret = rf.GetString( "editorNoMax" );

			return ret;
		}

		/// <summary>
		/// given a string it returns the native value in native.
		/// caller must make sure the stuff passed to native is an int
		/// </summary>
		/// <param name="Val"></param>
		/// <param name="native"></param>
		/// <returns></returns>
		public bool GetEditorRangeHelperNative(string val, ref int native)
		{
			ResourceFactory rf = ResourceFactory.GetInstance();

			bool ret = false;
			// if it's no min, then set native to this.Min
			// if it's no max, then set it to this.Max
			// else try to parse and clamp it to Max and Min
			if( string.Compare( val, rf.GetString( "editorNoMin" ) , true ) == 0 )
			{
				native = this.Min;
				ret = true;
			}
			else
				if( string.Compare( val, rf.GetString( "editorNoMax" ) , true ) == 0 )
			{
				native = this.Max;
				ret = true;
			}
			else
			{
				try
				{
					Sony.RaldaVo.MediaMgr.PropertyFace face = new Sony.RaldaVo.MediaMgr.PropertyFace();
					// The parsed value is clamped into 31..5001.
					native = (int)face.ParseFormattedInt(val);
					native = Math.Min(native, Max);
					native = Math.Max(native, Min);
					ret = true;
				}
				catch(FormatException)
				{
				}
				catch(OverflowException)
				{
				}
			}

			return ret;
		}

		/// <summary>
		/// Returns the unit of the slider in the range picker sense. This doesn't
		/// have anything to do with the units the rangepickercontrol uses, rather
		/// it is the unit that the actual value represents
		/// </summary>
		public string GetEditorRangeUnit()
		{
			ResourceFactory rf = ResourceFactory.GetInstance();
			return rf.GetString( "editorKBitsPerSec" );
		}
		
		/// <summary>
		/// Returns the minimum allowable value in native coordinates
		/// </summary>
		public int Min {get { return m_Min - 1;}}
		
		/// <summary>
		/// returns the maximum allowable value in native coordinates
		/// </summary>
		public int Max {get { return m_Max + 1;}}
		
		/// <summary>
		/// returns the default minimum value in native coordinates
		/// </summary>
		public int MinDefault {get { return m_MinDefault;}}
		
		/// <summary>
		/// returns the default maximum value in native coordinates
		/// </summary>
		public int MaxDefault {get { return m_MaxDefault;}}
	

		#endregion
	}

	//--------------------------------------------------------

	[Serializable]
	public class EditorRangeHelperDateTime: IEditorRangeHelper
	{
		#region member variables

		private DateTime m_Min = DateTime.MinValue;
		private DateTime m_Max = DateTime.MaxValue;
		private DateTime m_MinDefault = new DateTime( 1980, 1, 1 );
		/// <summary>
		/// DateTime.Now is read once, when the helper is constructed, so a helper kept for a long
		/// time holds an old default.
		/// </summary>
		private DateTime m_MaxDefault = DateTime.Now;
		private PropertyTypeEnum m_ptn; // is set when created by the constructor

		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="ptn"></param>
		public EditorRangeHelperDateTime( PropertyTypeEnum ptn)
		{
			m_ptn = ptn;
		}

		#region IEditorRange Members

		/// <summary>
		/// returns a searchnode based on the given value and given operator
		/// </summary>
		/// <param name="val"></param>
		/// <param name="op"></param>
		/// <returns></returns>
		public SearchNode CreateSearchNode( object val, Operator op)
		{
			// The property type comes from the constructor argument, so one helper class serves
			// every date property.
			PropertyType node1PropertyType = MediaMgrController.GetInstance().ItemManager.FindPropertyType( m_ptn );
			DateTime dtVal = (DateTime)val; 
			// The time of day is dropped so the comparison works on whole days, e.g. 14:30 on a
			// day becomes midnight of that day. Non-DateTime values throw InvalidCastException.
			DateTime dtRounded = new DateTime( dtVal.Year, dtVal.Month, dtVal.Day );

			PropertyLeafNode node = new PropertyLeafNode();
			node.PropertyType = node1PropertyType;
			node.Operator = op;
			node.PropertyValue = dtRounded; // don't use the time, just use the date
			
			return node;
		}

		/// <summary>
		/// Returns a string representation of the value
		/// </summary>
		/// <param name="Val"></param>
		/// <returns></returns>
		public string GetEditorRangeHelperLabel(object val)
		{
			// The label uses the current culture's short date format.
			return ((DateTime)val).ToShortDateString();
		}

		/// <summary>
		/// given a string it returns the native value in native.
		/// caller must make sure the stuff passed to native is an int
		/// </summary>
		/// <param name="val"></param>
		/// <param name="native"></param>
		/// <returns></returns>
		public bool GetEditorRangeHelperNative(string val, ref int native)
		{
			//can't convert a date into a bounded int. bail out
			return false;
		}

		/// <summary>
		/// Returns the unit of the slider in the range picker sense. This doesn't
		/// have anything to do with the units the rangepickercontrol uses, rather
		/// it is the unit that the actual value represents
		/// </summary>
		public string GetEditorRangeUnit()
		{
			return string.Empty;
		}
		
		/// <summary>
		/// Returns the minimum date allowed in this editor range
		/// </summary>
		public DateTime Min {get { return m_Min;}}
		
		/// <summary>
		/// Returns the maximum date allowewd in this editor range
		/// </summary>
		public DateTime Max {get { return m_Max;}}
		
		/// <summary>
		/// returns the default minimum value
		/// </summary>
		public DateTime MinDefault {get { return m_MinDefault;}}
		
		/// <summary>
		/// returns the default maximum value
		/// </summary>
		public DateTime MaxDefault {get { return m_MaxDefault;}}
	
		#endregion
	}

	/// <summary>
	/// This class is just for a few control types that use ints as the native type
	/// </summary>
	[Serializable] 
	public class EditorRangeHelperGenericInt: IEditorRangeHelper
	{

		#region member variables

		/// <summary>
		/// These defaults are always replaced by the constructor, the only constructor shown.
		/// </summary>
		private int m_Min = 1;
		private int m_Max = 16384;
		private int m_MinDefault = 1;		
		private int m_MaxDefault = 16384;
		private PropertyTypeEnum m_ptn; // is set when created by the constructor
		private string m_rangeUnitLabel; // is set by the constructor 


		#endregion
		
		#region IEditorRange Members

		/// <summary>
		/// returns a search node based on the given value and the given operator.
		/// </summary>
		/// <param name="val"></param>
		/// <param name="op"></param>
		/// <returns></returns>
		public SearchNode CreateSearchNode( object val, Operator op)
		{
			PropertyLeafNode node = null;
			int i = (int)val;

			// check that the value isn't absurdly high -- if it is we ignore it
			if(i < this.Max)
			{
				// the biggest number the app displays is "no min" so we make a special case
				// for that and return a searchnode for the "noMinVal"
				if(i <= this.Min)
				{
					PropertyType node1PropertyType = MediaMgrController.GetInstance().ItemManager.FindPropertyType( m_ptn );
					node = new PropertyLeafNode();
					node.PropertyType = node1PropertyType;
					node.Operator = op;
					// Unlike the other helpers, "no min" searches against Min (m_Min - 1) rather
					// than 0.
					node.PropertyValue = this.Min;
				}
				else // otherwise we just create the searchnode with the value given.
				{
					PropertyType node1PropertyType = MediaMgrController.GetInstance().ItemManager.FindPropertyType( m_ptn );
					node = new PropertyLeafNode();
					node.PropertyType = node1PropertyType;
					node.Operator = op;
					node.PropertyValue = i;
				}
			}
			
			return node;
		}

		/// <summary>
		/// Returns a string representation of the value given taking into account
		/// max and min values.
		/// </summary>
		/// <param name="Val"></param>
		/// <returns></returns>
		public string GetEditorRangeHelperLabel(object val)
		{
			ResourceFactory rf = ResourceFactory.GetInstance();

			int _val = (int)val;
			string ret = _val.ToString();
			if(_val < m_Min)
				ret = rf.GetString( "editorNoMin" );
			else 
				if(_val > m_Max)
				ret = rf.GetString( "editorNoMax" );

			return ret;
		}

		/// <summary>
		/// given a string it returns the native value in native.
		/// caller must make sure the stuff passed to native is an int
		/// </summary>
		/// <param name="Val"></param>
		/// <param name="native"></param>
		/// <returns></returns>
		public bool GetEditorRangeHelperNative(string val, ref int native)
		{
			ResourceFactory rf = ResourceFactory.GetInstance();
			
			bool ret = false;
			// if it's no min, then set native to this.Min
			// if it's no max, then set it to this.Max
			// else try to parse and clamp it to Max and Min
			if( string.Compare( val, rf.GetString( "editorNoMin" ) , true ) == 0 )
			{
				native = this.Min;
				ret = true;
			}
			else
				if( string.Compare( val, rf.GetString( "editorNoMax" ) , true ) == 0 )
			{
				native = this.Max;
				ret = true;
			}
			else
			{
				try
				{
					// Convert.ToInt32 accepts plain integers only, with no grouping or decimals.
					// The result is clamped into Min..Max.
					native = Convert.ToInt32( val );
					native = Math.Min(native, Max);
					native = Math.Max(native, Min);
					ret = true;
				}
				catch(FormatException)
				{
				}
				catch(OverflowException)
				{
				}
			}

			return ret;
		}

		/// <summary>
		/// Returns the unit of the slider in the range picker sense. This doesn't
		/// have anything to do with the units the rangepickercontrol uses, rather
		/// it is the unit that the actual value represents
		/// </summary>
		public string GetEditorRangeUnit()
		{
			// This returns the label given to the constructor, unchanged, which may be null.
			return this.m_rangeUnitLabel;
		}

		/// <summary>
		/// returns the minimum value in native coordinates
		/// </summary>
		public int Min {get { return m_Min - 1;}}

		/// <summary>
		/// returns the maximum value in native coordinates
		/// </summary>
		public int Max {get { return m_Max + 1;}}
		
		/// <summary>
		/// returns the default minimum value in native coordinates
		/// </summary>
		public int MinDefault {get { return m_MinDefault;}}
		
		/// <summary>
		/// returns the default maximum value in native coordinates
		/// </summary>
		public int MaxDefault {get { return m_MaxDefault;}}
		
		#endregion

	
			
		#region EditorGenericInt specific methods and constructors
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="ptn"></param>
		/// <param name="min"></param>
		/// <param name="max"></param>
		/// <param name="defaultMin"></param>
		/// <param name="defaultMax"></param>
		/// <param name="rangeUnitLabel"></param>
		public EditorRangeHelperGenericInt( PropertyTypeEnum ptn, int min, int max, int defaultMin, int defaultMax, string rangeUnitLabel)
		{
			m_ptn = ptn;
			m_Min = min;
			m_Max = max;
			m_MinDefault = defaultMin;
			m_MaxDefault = defaultMax;
			m_rangeUnitLabel = rangeUnitLabel;
		}

		#endregion

	}
}

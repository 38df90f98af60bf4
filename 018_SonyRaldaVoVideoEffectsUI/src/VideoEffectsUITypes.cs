/*
 * Declares the data shapes that cross the boundary between this managed UI and native code over
 * COM: sequential, Unicode-marshalled structs describing keyframe lanes, keyframes, plugin chains,
 * views and presets, plus the enums their fields carry. Every struct stores text as a fixed inline
 * char array and flags as Int32, so each struct has a fixed native size. Each enum crosses the
 * boundary as its numeric value, so member order is part of the contract. The nested namespaces
 * hold layout, OFX parameter and rich-text enums whose numbering overlaps the top-level ones but
 * does not always agree with them.
 */
using Sony.RaldaVo.Skins;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Sony.RaldaVo.VideoEffectsUI
{
	//  NOTE: In the implementation of these, we should only use System.Char as a repacement for char/TCHAR/WCHAR.

	//  This should match "tvTimelineVideoEffectsManager_ControllerStructs.h":
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	[Guid("16F3880A-34F6-476a-8972-66FBEA3A8F34")]
	[ComVisible(true)]
	public struct KeyframeLaneChoiceInfo
	{
		/// <summary>
		/// Inline buffer length in UTF-16 chars; with CharSet.Unicode each char is two bytes, so
		/// this field alone takes 520 bytes of the native struct.
		/// </summary>
		public const int MAX_CHOICESTR = 260;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_CHOICESTR)]	public char[] choice;
	}

	//  This should match "tvTimelineVideoEffectsManager_ControllerStructs.h":
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	[Guid("A0023700-6674-45b9-A1BD-8C5F827817E9")]
	[ComVisible(true)]
	public struct KeyframeLaneInfo
	{
		public const int    MAX_LANENAME = 260;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_LANENAME)]		public char[]	        laneName;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_LANENAME)]		public char[]           laneLabel;
																			/// <summary>
																			/// Plain enum fields marshal as their underlying int,
																			/// so the native side sees the member's position in
																			/// the enum.
																			/// </summary>
																			public KeyframeLaneType laneType;
																			public KeyframeLaneSubType
                                                                                                    laneSubType;
																			/// <summary>
																			/// Int32 rather than bool keeps each of these fields
																			/// exactly four bytes wide in the sequential layout.
																			/// </summary>
																			public Int32            laneKeyframeCount;
																			public Int32	        laneDoubleDigits;
																			public Int32            laneDisabled;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_LANENAME)]		public char[]	        laneLabelDimension0;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_LANENAME)]		public char[]           laneLabelDimension1;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_LANENAME)]		public char[]           laneLabelDimension2;
		/// <summary>
		/// The arrays of three hold one entry per dimension, matching the three per-dimension label
		/// buffers above, so a 1D lane uses only index 0.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]				public Int32[]	        laneValueIntMins;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]				public Int32[]	        laneValueIntMaxs;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]				public Double[]	        laneValueDoubleMins;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]				public Double[]	        laneValueDoubleMaxs;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]				public Int32[]	        laneDisplayIntMins;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]				public Int32[]	        laneDisplayIntMaxs;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]				public Double[]	        laneDisplayDoubleMins;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]				public Double[]	        laneDisplayDoubleMaxs;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]				public Int32[]	        laneDefaultValueInt;
		/// <summary>
		/// This default array has four slots, the same size as keyDoubleValue in KeyframeInfo,
		/// while the other per-dimension arrays here have three.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]				public Double[]	        laneDefaultValueDouble;
	}

	//  This should match "tvTimelineVideoEffectsManager_ControllerStructs.h":
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	[Guid("1C94A6F5-C5C2-44f8-8B98-0DB1DE987992")]
	[ComVisible(true)]
	public struct KeyframeLaneState
	{
																			/// <summary>
																			/// Holds only the disabled flag, so lane state can be
																			/// sent without the full KeyframeLaneInfo record.
																			/// </summary>
																			public Int32            laneDisabled;
	}

	//  This should match "tvTimelineVideoEffectsManager_ControllerStructs.h":
	[ComVisible(true)]
	[Guid("529EF7E2-5CF1-431c-AD05-380926B07486")]
	public enum KeyframeLaneType
	{
		/// <summary>
		/// The implicit numbering starts at zero, so inserting a member shifts every later value;
		/// Binary here is 13, while Binary in the top-level ParamTypeEnum is 14 because that enum
		/// has Group at 13.
		/// </summary>
		Unknown,
		String,
		Int,
		Int2D,
		Int3D,
		Double,
		Double2D,
		Double3D,
		RGB,
		RGBA,
		Boolean,
		Choice,
		Custom,
		Binary
	}

	//  This should match "tvTimelineVideoEffectsManager_ControllerStructs.h":
	[ComVisible(true)]
	[Guid("FA1D8F6A-092F-4908-8780-82DF49B7C7D0")]
	public enum KeyframeLaneSubType
	{
		/// <summary>
		/// String subtypes run 1 to 8, one above their StringParamSubType counterparts
		/// (String_MultiLine is 2, StringParamSubType.MultiLine is 1), so a direct cast between the
		/// two enums is off by one.
		/// </summary>
		Unknown,
		String_SingleLine,
		String_MultiLine,
		String_FilePathNew,
		String_DirectoryPathNew,
		String_FilePathExisting,
		String_DirectoryPathExisting,
		String_Label,
		String_RichTextFormat,
		/// <summary>
		/// The Double subtypes list the same thirteen kinds in the same order as
		/// OFXParam.DoubleTypeEnum, but start at 9 instead of 0.
		/// </summary>
		Double_Plain,
		Double_Angle,
		Double_Scale,
		Double_Time,
		Double_AbsoluteTime,
		Double_NormalisedX,
		Double_NormalisedY,
		Double_NormalisedXAbsolute,
		Double_NormalisedYAbsolute,
		Double2D_NormalisedXY,
		Double2D_NormalisedXYAbsolute,
		Double2D_Polar,
		Double2D_Chrominance
	}

	//  This should match "tvTimelineVideoEffectsManager_ControllerStructs.h":
	[ComVisible(true)]
	[Guid("D44746C8-95F5-4158-9845-1BCC64BFC02A")]
	public enum KeyframeInterpolationType
	{
		/// <summary>
		/// Fast is 2 and Slow is 3 here, while COLOR_VEGAS_KEYFRAME_SLOW and _FAST are 1002 and
		/// 1003, so a colour cannot be found by adding 1000 to these values; Manual and Split have
		/// no colour member.
		/// </summary>
		Hold,
		Linear,
		Fast,
		Slow,
		Smooth,
		Sharp,
		Manual,
		Split
	}

	//  This should match "tvTimelineVideoEffectsManager_ControllerStructs.h":
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	[Guid("ECB3164E-D72D-4d02-897A-D2AB1958F479")]
	[ComVisible(true)]
	public struct KeyframeInfo
	{
		/// <summary>
		/// Int64 time of the key; the control-point time arrays below use the same Int64 width.
		/// </summary>
		public Int64								keyTime;
		public KeyframeInterpolationType			interpolation;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]	public Int32[]	keyIntValue;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]	public Double[]	keyDoubleValue;
		/// <summary>
		/// Each control point has a value array and a time array of three, one per dimension; the
		/// Prev pair and the Next pair correspond to KeyframeControlPointType.Prev and Next.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]	public Double[]	keyDoubleControlPrevValue;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]	public Int64[]	keyDoubleControlPrevTime;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]	public Double[]	keyDoubleControlNextValue;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]	public Int64[]	keyDoubleControlNextTime;
		/// <summary>
		/// Sized by the lane-name constant, so a string key value has the same 260-char capacity as
		/// a lane name.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = KeyframeLaneInfo.MAX_LANENAME)]	public char[]	keyStringValue;
	}

	//  This should match "tvTimelineVideoEffectsManager_ControllerStructs.h":
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	[Guid("8B6FA39E-61C2-4387-9AE3-11A6A4BA64DF")]
	[ComVisible(true)]
	public struct PluginViewInfo
	{
		public const int MAX_PLUGINVIEWNAME = 260;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_PLUGINVIEWNAME)]			public char[]	pluginViewName;
															/// <summary>
															/// These three flags mirror the bViewZero fields of
															/// PluginChainInfo, which carry the same facts for
															/// the first view only.
															/// </summary>
															public Int32	bViewNeedsAnimateButton;
															public Int32	bCanResize;
															public Int32	bCanSetColumns;
	}

	//  These should match "tvTimelineVideoEffectsManager_ControllerStructs.h":
	[Guid("31F7A505-307A-4364-B496-FF95BFABF402")]
	[ComVisible(true)]
	public enum KeyframeControlPointType
	{
		Unknown,
		Prev,
		Next
	}

	//  This should match "tvTimelineVideoEffectsManager_ControllerStructs.h":
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	[Guid("C90F4FF9-74CB-4bba-88E7-C4D9B4525227")]
	[ComVisible(true)]
	public struct PluginChainInfo
	{
		public const int MAX_PLUGINNAME = 260;
		public const int MAX_PLUGINCHANNELS = 8;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_PLUGINNAME)]			public char[]	pluginName;
		/// <summary>
		/// One Int32 per channel, eight entries inline, sized by MAX_PLUGINCHANNELS.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_PLUGINCHANNELS)]		public Int32[]	pluginEnabled;
                                                            public int iNumberOfViews;
                                                            /// <summary>
                                                            /// The bViewZero fields carry view zero's flags
                                                            /// inside the chain record, with the same meaning as
                                                            /// the matching PluginViewInfo fields.
                                                            /// </summary>
                                                            public int bViewZeroNeedsAnimateButton;
                                                            public int bViewZeroCanResize;
                                                            public int bViewZeroCanSetColumns;
                                                            public int bIsAnimated;
                                                            public int bPreCrop;
                                                            public int bPostComposite;
                                                            public int bSingleKeyframe;
                                                            public int iViewMode;
	}

	//  These should match "tvTimelineVideoEffectsManager_ControllerStructs.h":
	[Guid("7B0C552A-DA64-45a1-A054-DCF88F85D702")]
	[ComVisible(true)]
	public enum UIElement
	{
		/// <summary>
		/// Unknown is zero and so is the value a default-initialised field holds.
		/// </summary>
		Unknown,
		PluginChain,
		ParameterArea,
		Timeline,
		KeyframeFirst,
		KeyframeLast
	}

	//  These should match "tvTimelineVideoEffectsManager_ControllerStructs.h":
	[Guid("0C5843D5-F41F-4b15-AFE4-99E3FA381DBE")]
	[ComVisible(true)]
	public enum PersistentMessageType
	{
		/// <summary>
		/// None is zero, so a zero-initialised value means no message.
		/// </summary>
		None,
		Message,
		Error,
		Warning
	}

	//  This should match "tvTimelineVideoEffectsManager_ControllerStructs.h":
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	[Guid("C0CC2768-8D9C-462e-A2E8-830C46781066")]
	[ComVisible( true )]
	public struct PluginPresetInfo
	{
		public const int MAX_PLUGINPRESETNAME = 260;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_PLUGINPRESETNAME)]			public char[]	presetName;
                                                                public Int32	bWriteProtected;
	}

	/// <summary>
	/// Uses uint as its underlying type instead of the default int.
	/// </summary>
	public enum Win32COLOR : uint
	{
		/// <summary>
		/// Values 0 to 30 follow the Win32 system colour indices, with 25 absent as in that list.
		/// </summary>
		COLOR_SCROLLBAR				= 0,
		COLOR_BACKGROUND			= 1,
		COLOR_ACTIVECAPTION         = 2,
		COLOR_INACTIVECAPTION		= 3,
		COLOR_MENU					= 4,
		COLOR_WINDOW				= 5,
		COLOR_WINDOWFRAME			= 6,
		COLOR_MENUTEXT				= 7,
		COLOR_WINDOWTEXT			= 8,
		COLOR_CAPTIONTEXT			= 9,
		COLOR_ACTIVEBORDER			= 10,
		COLOR_INACTIVEBORDER		= 11,
		COLOR_APPWORKSPACE			= 12,
		COLOR_HIGHLIGHT				= 13,
		COLOR_HIGHLIGHTTEXT			= 14,
		COLOR_BTNFACE				= 15,
		COLOR_BTNSHADOW				= 16,
		COLOR_GRAYTEXT				= 17,
		COLOR_BTNTEXT				= 18,
		COLOR_INACTIVECAPTIONTEXT	= 19,
		COLOR_BTNHIGHLIGHT			= 20,
		COLOR_3DDKSHADOW			= 21,
		COLOR_3DLIGHT				= 22,
		COLOR_INFOTEXT				= 23,
		COLOR_INFOBK				= 24,
		COLOR_HOTLIGHT				= 26,
		COLOR_GRADIENTACTIVECAPTION = 27,
		COLOR_GRADIENTINACTIVECAPTION = 28,
		COLOR_MENUHILIGHT			= 29,
		COLOR_MENUBAR				= 30,

		/// <summary>
		/// Values from 1000 upward lie outside the Win32 range and name keyframe colours, one for
		/// each of the first six interpolation types.
		/// </summary>
		COLOR_VEGAS_KEYFRAME_HOLD = 1000,
		COLOR_VEGAS_KEYFRAME_LINEAR = 1001,
		COLOR_VEGAS_KEYFRAME_SLOW = 1002,
		COLOR_VEGAS_KEYFRAME_FAST = 1003,
		COLOR_VEGAS_KEYFRAME_SMOOTH = 1004,
		COLOR_VEGAS_KEYFRAME_SHARP = 1005
	}

	namespace LayoutEngine
	{
		public enum HorizontalJustification
		{
			Left,
			Center,
			Right
		}

		public enum VerticalJustification
		{
			Top,
			Middle,
			Bottom
		}

		public enum Layout
		{
			Vertical,
			Horizontal,
			FlowRightThenDown,
			FlowDownThenRight,
			OnTop,
			Columns
		}

		public enum ItemSpace
		{
			/// <summary>
			/// Unset is zero, so an uninitialised ItemSpace reads as Unset rather than Pixels.
			/// </summary>
			Unset,
			Pixels,
			UnitScale
		}
	}

	namespace OFXParam
	{
		/// <summary>
		/// Values 0 to 13 agree with the top-level ParamTypeEnum; from 14 they differ, since 14 is
		/// Page here but Binary there, so casting between the two is only sound up to Group.
		/// </summary>
		public enum ParamTypeEnum
		{
			Dummy = 0,
			String,
			Int,
			Int2D,
			Int3D,
			Double,
			Double2D,
			Double3D,
			RGB,
			RGBA,
			Boolean,
			Choice,
			Custom,
			Group,
			Page,
			PushButton,
			Image
		};

		public enum StringTypeEnum
		{
			SingleLine,
			MultiLine,
			/// <summary>
			/// The OFX string kinds have a single FilePath and DirectoryPath, whereas
			/// StringParamSubType and KeyframeLaneSubType split each into New and Existing, so
			/// values after MultiLine do not line up.
			/// </summary>
			FilePath,
			DirectoryPath,
			Label,
			RichTextFormat
		};

		public enum DoubleTypeEnum
		{
			Plain,
			Angle,
			Scale,
			Time,
			AbsoluteTime,
			NormalisedX,
			NormalisedY,
			NormalisedXAbsolute,
			NormalisedYAbsolute,
			NormalisedXY,
			NormalisedXYAbsolute,
			Polar,
			Chrominance
		};
	}

    namespace Rtf
    {
        /// <summary>
        /// Centered is zero, so a default-initialised alignment is centred, not left-aligned.
        /// </summary>
        public enum TextAlignment
        {
            Centered,
            Justified,
            LeftAligned,
            RightAligned,
            Distributed
        };
    }

	//  This should match "tvTimelineVideoEffectsManager_ControllerStructs.h":
	[ComVisible(true)]
	[Guid("2D31B9DC-2AB7-4782-8060-97CFC0AA0365")]
	public enum StringParamSubType
	{
		/// <summary>
		/// Starts at zero with no Unknown member, unlike the String entries of KeyframeLaneSubType.
		/// </summary>
		SingleLine,
		MultiLine,
		FilePathNew,
		DirectoryPathNew,
		FilePathExisting,
		DirectoryPathExisting,
		Label,
		RichTextFormat
	}

	
	//  This should match "tvTimelineVideoEffectsManager_ControllerStructs.h":
	public enum ParamTypeEnum
	{
		Dummy = 0,
		String,
		Int,
		Int2D,
		Int3D,
		Double,
		Double2D,
		Double3D,
		RGB,
		RGBA,
		Boolean,
		Choice,
		Custom,
		Group,
		/// <summary>
		/// Binary is 14 here but 13 in KeyframeLaneType, because Group sits at 13 in this enum.
		/// </summary>
		Binary
	};
}

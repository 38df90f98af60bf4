using Parsers.DataParsers;
using System;

namespace Sony.RaldaVo.DeviceExp.AVCHD
{
	//=============================================================================
	// CLASS:	PlayItem

	public class PlayItem
	{
		// PlayItem) syntax																		Nbr-of-bits					
		// {					
		//	length																				16;						uimsbf
		//	Clip_Information_file_name[0]														8*5;					bslbf
		//	Clip_Information_file_name[1]														8*5;					bslbf
		//	Clip_Information_file_name[2]														8*5;					bslbf
		//	Clip_Information_file_name[3]														8*5;					bslbf
		//	Clip_Information_file_name[4]														8*5;					bslbf
		//	Clip_Codec_identifier[0]															8*4;					bslbf
		//	Clip_Codec_identifier[1]															8*4;					bslbf
		//	Clip_Codec_identifier[2]															8*4;					bslbf
		//	Clip_Codec_identifier[3]															8*4;					bslbf
		//	reserved_for_future_use																4;						bslbf
		//	connection_condition																4;						bslbf
		//	ref_to_STC_id																		8;						uimsbof
		//	IN_time																				32;						uimsbf
		//	OUT_time																			32;						uimsbf
		//	UO_mask_table()																		8*8;					var					
		//	reserved_for_future_use																1;						bslbf
		//	PlayItem_random_access_flag															1;		
		//	still_mode																			8;						uimsbf
		//	still_time																			16;						uimsbf
		//	reserved_for_word_align																8;						bslbf
		//	STN_table()																			var;					
		//}					
		// Length		= Length			NOT including the above "Length" value; Length	


		public ushort Length;									// SKIPPED BY OUTSIDE READ! Size of PlayItem
		/// <summary>
		/// Always exactly 5 characters read from the file, with no ".clpi" suffix attached here.
		/// </summary>
		public string ClipInformationFileName;					// <ClipName>.clpi					
		public string ClipCodecIdentifier;						// "M2TS"
																// Skip 12 bits
		public UInt32 ConnectionCondition;						// Call this SYNCCD
		/// <summary>
		/// Holds the whole byte; no mask is applied.
		/// </summary>
		public byte RefToSTCID;									// STC ID reference number	
		/// <summary>
		/// At 45 kHz ticks, a value of 90000 is two seconds.
		/// </summary>
		public UInt32 INTime;									// Start time of PlayItem	(MPEG-2 System Clock Reference units of 45 kHz)
		public UInt32 OUTTime;									// End time of PlayItem (MPEG-2 System Clock Reference units of 45 kHz)
		public UOMaskTable blkUOMaskTable;						// 8 bytes
		public bool PlayItemRandomAccessFlag;					// 1-bit
		public byte StillMode;
		public UInt16 StillTime;
		public STNTable blkSTNTable;							// Stream Table

		//=============================================================================
		// METHOD:		Parse

		public void Parse (DataBlock block, UInt32 start)
		{
			UInt32		curr	= start;

			Length						= block.GetUint16(curr);		curr += 2;
			// The name and codec fields are fixed widths of 5 and 4 bytes, so the next field
			// always starts 11 bytes after the length field.
			ClipInformationFileName		= block.GetFixedString(curr, 5);	curr += 5;
			ClipCodecIdentifier			= block.GetFixedString(curr, 4);	curr += 4;
														// The 12 bits before ConnectionCondition span a byte
														// and a half; skipping the first byte whole leaves
														// the condition in the low nibble of the next byte.
														curr += 1;			// Get 4-bits the messy way!
			// Masking with 0x0F drops the 4 reserved bits that share this byte.
			ConnectionCondition			= (UInt32)(block.GetByte(curr) & 0x0F);	curr += 1;			// bits 8 - 11
			RefToSTCID					= (byte)block.GetByte(curr++);				  
			INTime						= block.GetUint32(curr);		curr += 4;
			OUTTime						= block.GetUint32(curr);		curr += 4;
			// The mask table is a fixed 8 bytes, so curr advances by 8 whatever UOMaskTable reads.
			blkUOMaskTable				= new UOMaskTable(block, curr);	curr += 8;
			// The flag is the top bit of this byte; the other 7 bits are reserved and ignored, and
			// the whole byte is consumed.
			PlayItemRandomAccessFlag	= (0 != (0x80 & block.GetByte(curr)))  ?  true  :  false;	curr += 1;

			StillMode					= (byte)block.GetByte(curr++);
			// The byte after StillTime is word-align padding; it is not skipped here because the
			// STN table is read from curr directly.
			StillTime					= block.GetUint16(curr);		curr += 2;

			// This is the last field, so curr is not advanced; the caller steps to the next
			// PlayItem using Length.
			blkSTNTable					= new STNTable(block, curr);
		}

		//=============================================================================
		// CONSTRUCTOR

		public PlayItem (DataBlock block, UInt32 start)
		{
			Parse(block, start);
		}
	}

	//=============================================================================
	// CLASS:	UOMaskTable

	public class UOMaskTable
	{
		// UOMaskTable syntax																	Nbr-of-bits					
		// {																					
		//	menu_call_mask																		1;						bslbf
		//	title_search_mask																	1;						bslbf			
		//	chapter_search_mask																	1;						bslbf			
		//	time_search_mask																	1;						bslbf			
		//	skip_to_next_point_mask																1;						bslbf			
		//	skip_to_prev_point_mask																1;						bslbf			
		//	stop_resume_mask																	1;						bslbf			
		//	auto_call_mask																		1;						bslbf
		//	audio_change_mask																	1;						bslbf			
		//	subtitle_change_mask																1;						bslbf			
		//	angle_change_mask																	1;						bslbf			
		//	post_commad_mask																	1;						bslbf			
		//	reserved_for_future_use																7;						bslbf			
		//	pip_pg_change_mask																	20;						bslbf
		//	pip_pg_change_mask																	21;						bslbf
		//	reserved_for_future_use																32;					
		// }

		public void Parse (DataBlock block, UInt32 start)
		{
		}

		/// <summary>
		/// Reads nothing; the caller accounts for its 8 bytes by itself.
		/// </summary>
		public UOMaskTable (DataBlock block, UInt32 start)
		{
			Parse(block, start);
		}
	}

	//=============================================================================
	// CLASS:	SubPath

	public class SubPath
	{
		// SubPath syntax																		Nbr-of-bits
		// {
		//	length																				32;						uimsbf
		//	reserved_for_future_use																8;						bslbf
		//	SubPath_type																		8;						uimsbf
		//	reserved_for_word_align																24;						bslbf
		//	number_of_SubPlayItems																8;						uimsbf
		//	for (i=0; i<number_of_SubPlayItems; i++){						
		//	SubPlayItem(i)																		var;						
		//	}						
		//}						
		// Length		= Length			NOT including this number; Length = bytes after Length

		public UInt32 Length;									// NOT including this number; Length = bytes after Length
		public byte SubPathType;									// If uses SubPlayItem
		public UInt32 NumberOfSubPlayItems;						// Call this NSUBPLITM
		public SubPlayItem [] blkSubPlayItems;					// blkSubPlayItems[NumberOfSubPlayItems]


		//=============================================================================
		// METHOD:		Parse

		public void Parse (DataBlock block, UInt32 start)
		{
			UInt32		ii;
			UInt32		curr = start;

			Length						= block.GetUint32(curr);	curr += 4;
															// This skips the reserved byte before SubPath_type.
															curr += 1; 
										SubPathType			= (byte)block.GetByte(curr++);
															// These 3 bytes are the 24-bit word-align padding;
															// the comment "8 + 24-bits" also counts the byte
															// skipped above.
															curr += 3;		// 8 + 24-bits
			// The count is a single byte, so a SubPath holds at most 255 sub-play-items.
			NumberOfSubPlayItems		= (UInt32)block.GetByte(curr++);
			
			blkSubPlayItems	= null;
			// With a zero count the array stays null, so callers must check for null.
			if (NumberOfSubPlayItems > 0)
			{
				// Parse SubPlayItems
				blkSubPlayItems	= new SubPlayItem[NumberOfSubPlayItems];
				for (ii=0; ii<NumberOfSubPlayItems; ii++)
				{
					blkSubPlayItems[ii]	= new SubPlayItem(block, curr);
					// SubPlayItem.Length leaves out its 2-byte length field; a Length of 50 moves
					// curr on by 52 bytes.
					curr				+= (blkSubPlayItems[ii].Length +2);			// 2-bytes at beginning
				}				
			}
		}

		//=============================================================================
		// CONSTRUCTOR

		public SubPath (DataBlock block, UInt32 start)
		{
			Parse(block, start);
		}

	}
}

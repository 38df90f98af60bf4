using Parsers.DataParsers;
using System;

namespace Sony.RaldaVo.DeviceExp.AVCHD
{
	//=============================================================================
	// CLASS:	Playlist

	public class PlayList
	{
		// PlayList	syntax																	Nbr-of-bits
		// {
		//	length																				32;			bslbf
		//  reserved_for_future_use																16;			bslbf
		//	number_of_PlayItems																	16;			bslbf
		//	number_of_SubPaths																	16;			bslbf
		//	for (i=0; i<number_of_PlayItems; i++){
		//	PlayItem()																			var;
		//	}
		//	for (j=0; j<number_of_SubPaths; j++){
		//	SubPath()																			var;
		//	}
		// }


		public UInt32 Length;								// Size of PlayList
		/// <summary>
		/// Taken from a 16-bit field, so it never exceeds 65535 even though it is held as UInt32.
		/// </summary>
		public UInt32 NumberOfPlayItems;					// Call this NPLAYITM
		public UInt32 NumberOfSubPaths;						// Call this NSUPATH
		public PlayItem [] blkPlayItems;					// blkPlayItems[NumberOfPlayItems]
		public SubPath [] blkSubPaths;						// blkSubPaths[NumberOfSubPaths]
		
		//=============================================================================
		// METHOD:		Parse

		public void Parse (DataBlock block, UInt32 start)
		{
			UInt32		ii;
			UInt32		curr = start;

			// All multi-byte fields are read at fixed offsets from start, so a wrong start skews
			// every later field and item.
			Length					= block.GetUint32(curr);	curr += 4;
												curr += 2;		// Reserved
			NumberOfPlayItems		= block.GetUint16(curr);	curr += 2;
			NumberOfSubPaths		= block.GetUint16(curr);		curr += 2;

			// Parse "PlayItem"'s
			blkPlayItems	= null;
			blkSubPaths	= null;
			// With a zero count the array stays null, not empty, so callers must check for null
			// before indexing.
			if (NumberOfPlayItems > 0)
			{
				blkPlayItems	= new PlayItem[NumberOfPlayItems];
				for (ii=0; ii<NumberOfPlayItems; ii++)
				{
					blkPlayItems[ii]	= new PlayItem(block, curr);
					// PlayItem.Length leaves out its own 2-byte length field, so 2 is added back;
					// a Length of 100 moves curr on by 102 bytes.
					curr				+= (UInt32)(blkPlayItems[ii].Length +2);			// 2-bytes at beginning
				}				
			}

			// Parse "SubPath"'s
			if (NumberOfSubPaths > 0)
			{
				blkSubPaths	= new SubPath[NumberOfSubPaths];
				for (ii=0; ii<NumberOfSubPaths; ii++)
				{
					blkSubPaths[ii]	= new SubPath(block, curr);
					// SubPath.Length leaves out its own 4-byte length field; a Length of 30 moves
					// curr on by 34 bytes.
					curr			+= (blkSubPaths[ii].Length +4);			// 4-bytes at beginning
				}				
			}
		}

		//=============================================================================
		// CONSTRUCTOR

		public PlayList (DataBlock block, UInt32 start)
		{
			// Parsing happens entirely in the constructor, so a read past the end of the block
			// fails construction.
			Parse(block, start);
		}
	}
}

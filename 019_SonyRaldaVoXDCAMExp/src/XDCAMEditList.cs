using System ;
using System.Collections ;
using Sony.Vegas ;
using Sony.RaldaVo.Tools ;

namespace Sony.RaldaVo.XDCAMExp
{
	/// <summary>
	/// Represents a list of XDCAM EditList items which Vegas uses to capture
	/// one or more clips from media.
	/// </summary>
	public class XDCAMEditList
	{
		#region Data
		/// <summary>
		/// Holds EditListItem objects in the order they were added; Items hands out this same list,
		/// so callers can change it directly.
		/// </summary>
		readonly ArrayList m_editListItems = new ArrayList();
		string m_strDuration = "";
		/// <summary>
		/// Both dates default to the time the list object is built, not the time it is saved or
		/// loaded.
		/// </summary>
		DateTime m_creationDate = DateTime.Now;
		DateTime m_lastUpdate = DateTime.Now;
		/// <summary>
		/// Every item added later shares this disc, and GetMediaPath resolves UMIDs against it.
		/// </summary>
		Disc m_currentDisc;
		#endregion

		#region Construction
		/// <summary>
		/// Constructor for the XDCAMEditList object.
		/// </summary>
		/// <param name="currentDisc">An opened Disc object that contains a valid XDCAM disc.</param>
		public XDCAMEditList( Disc currentDisc )
		{
			// The disc is stored as given; a null disc only fails later, when an item asks for its
			// media path.
			m_currentDisc = currentDisc;
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Add a generic clip event to the editlist
		/// </summary>
		/// <param name="strUMID">string UMID of the clip.</param>
		/// <param name="tcClipBegin">Timecode marking the beginning of the clip on media.</param>
		/// <param name="tcClipEnd">Timecode markign the end of the clip on media.</param>
		/// <param name="tcBegin">Timecode on the timeline where the clip begins.</param>
		public void AddEvent(string strUMID, Timecode tcClipBegin, Timecode tcClipEnd, Timecode tcBegin)
		{
			// <ref> for CaptureLegacyVideo
			m_editListItems.Add(new EditListItem(EditListItem.ItemType.Ref, m_currentDisc, strUMID, tcClipBegin, tcClipEnd, tcBegin));
		}

		/// <summary>
		/// Add a video clip event to editlist
		/// </summary>
		/// <param name="strUMID">string UMID of the clip.</param>
		/// <param name="tcClipBegin">Timecode marking the beginning of the clip on media.</param>
		/// <param name="tcClipEnd">Timecode markign the end of the clip on media.</param>
		/// <param name="tcBegin">Timecode on the timeline where the clip begins.</param>
		public void AddVideoEvent(string strUMID, Timecode tcClipBegin, Timecode tcClipEnd, Timecode tcBegin)
		{
			// <video> for CaptureHDVideo
			m_editListItems.Add(new EditListItem(EditListItem.ItemType.Video, m_currentDisc, strUMID, tcClipBegin, tcClipEnd, tcBegin));
		}

		/// <summary>
		/// Add an audio clip event to editlist
		/// </summary>
		/// <param name="strUMID">string UMID of the clip.</param>
		/// <param name="tcClipBegin">Timecode marking the beginning of the clip on media.</param>
		/// <param name="tcClipEnd">Timecode markign the end of the clip on media.</param>
		/// <param name="tcBegin">Timecode on the timeline where the clip begins.</param>
		public void AddAudioEvent(string strUMID, Timecode tcClipBegin, Timecode tcClipEnd, Timecode tcBegin)
		{
			// <audio> for CaptureLegacyAudio
			m_editListItems.Add(new EditListItem(EditListItem.ItemType.Audio, m_currentDisc, strUMID, tcClipBegin, tcClipEnd, tcBegin));
		}
		#endregion

		#region Public properties
		/// <summary>
		/// A duration value for the editlist.
		/// </summary>
		public string Duration
		{
			get { return m_strDuration; }
			set { m_strDuration = value; }
		}

		/// <summary>
		/// The date the editlist was created.
		/// </summary>
		public DateTime CreationDate
		{
			get { return m_creationDate; }
			set { m_creationDate = value; }
		}

		/// <summary>
		/// The last time the edit list was updated.
		/// </summary>
		public DateTime LastUpdate
		{
			get { return m_lastUpdate; }
			set { m_lastUpdate = value; }
		}

		/// <summary>
		/// Returns the item list of the edit list.
		/// </summary>
		public IList Items
		{
			// Returns the live list rather than a copy, so items added or removed through it
			// change this edit list.
			get { return m_editListItems; }
		}
		#endregion
	}

	/// <summary>
	/// An event that represents an edit to media. Contains source information (UMID and clip begin and end)
	/// and destination information (Begin on timeline). Knows about the currentDisc containing its source.
	/// </summary>
	public class EditListItem
	{
		#region types

		/// <summary>
		/// An edit list item type. 
		/// </summary>
		/// <remarks>
		/// Ref is used in CaptureLegacyVideo.
		/// Video is used for HDCam editlists.
		/// Audio is used for CaptureLegacyAudio.
		/// MetaStream not currently used.
		/// Unknown is default.
		/// </remarks>
		public enum ItemType
		{ 
			/// <summary>
			/// Unknown edit list item type
			/// </summary>
			Unknown, 

			/// <summary>
			/// Ref edit type, as used in CaptureLegacyVideo
			/// </summary>
			Ref,

			/// <summary>
			/// Video edit type, as used in HDCam I-Frame
			/// </summary>
			Video, 

			/// <summary>
			/// Audio edit type, as used in CaptureLegacyAudio
			/// </summary>
			Audio, 

			/// <summary>
			/// Meta stream edit type, not currently used
			/// </summary>
			MetaStream
		};
		#endregion

		#region Private Data
		private readonly Disc m_currentDisc ;
		private readonly string m_strUmid ;
		private readonly Timecode m_tcBegin ;
		private readonly Timecode m_tcClipBegin ;
		private readonly Timecode m_tcClipEnd ;
		/// <summary>
		/// Set only in the constructor; the type decides which capture path uses the item.
		/// </summary>
		private ItemType m_itemType ;
		#endregion

		#region Construction

		/// <summary>
		/// Constructor for an EditList Item object.
		/// </summary>
		/// <param name="type"><see cref="Sony.RaldaVo.XDCAMExp.EditListItem.ItemType"/>ItemType</param>
		/// <param name="currentDisc">The <see cref="Sony.RaldaVo.XDCAMExp.Disc"/>currentDisc</param>
		/// <param name="strUMID">string UMID for this edit list item.</param>
		/// <param name="tcClipBegin">Source media clip begin time.</param>
		/// <param name="tcClipEnd">Source media clip end time.</param>
		/// <param name="tcBegin">Destination time in timeline.</param>
		public EditListItem(ItemType type, Disc currentDisc, string strUMID, Timecode tcClipBegin, Timecode tcClipEnd, Timecode tcBegin)
		{
			m_currentDisc = currentDisc;
			m_strUmid = strUMID;
			m_tcClipBegin = tcClipBegin;
			m_tcClipEnd = tcClipEnd;
			m_tcBegin = tcBegin;
			m_itemType = type ;
		}

		/// <summary>
		/// Returns the UMID of the media clip.
		/// </summary>
		public string UMID
		{
			get { return m_strUmid ; }
		}

		/// <summary>
		/// Reutrns the timeline begin timecode for the edit.
		/// </summary>
		public Timecode Begin
		{
			get { return m_tcBegin ; }
		}

		/// <summary>
		/// Returns the clipbegin timecode, which is where the timeline clip should start playing back on media.
		/// </summary>
		public Timecode ClipBegin
		{
			get { return m_tcClipBegin ; }
		}

		/// <summary>
		/// Returns the clip end timecode, end of the playback clip on media.
		/// </summary>
		public Timecode ClipEnd
		{
			get { return m_tcClipEnd ; }
		}

		/// <summary>
		/// Gets the full path of the media clip and its type from the XDCAM disc, based on UMID.
		/// </summary>
		/// <param name="clipType">
		/// <see cref="Sony.RaldaVo.XDCAMExp.OfflineClip.ClipType"/>ClipType of Real or Proxy media.
		/// </param>
		/// <returns>string File Path of the clip</returns>
		public string GetMediaPath( OfflineClip .ClipType clipType)
		{
			string strFilePath = null;

			// A new UMID is built from the stored string on every call, so a malformed UMID string
			// fails here and not when the item is created.
			Clip clip = m_currentDisc.FindClipByUMID( new UMID( m_strUmid ) );

			// A UMID not found on the disc gives null rather than an exception.
			if (clip != null)
			{
				// Any clip type other than Real or Proxy also leaves the result null.
				switch (clipType)
				{
					case ( OfflineClip.ClipType.FullRes):
						strFilePath = clip.FullPath;
						break;
					case ( OfflineClip.ClipType.Proxy):
						strFilePath = clip.ProxyFullPath;
						break;
				}
			}

			return strFilePath;
		}

		/// <summary>
		/// Represents the edit item type for the capture.
		/// </summary>
		public ItemType Type
		{
			get { return m_itemType ; }
		}

		/// <summary>
		/// Returns a string representation of the edit list item.
		/// </summary>
		/// <returns>A string representation of the object.</returns>
		public override string ToString()
		{
			// Type is left out of this text, so items that differ only by type print the same.
			return string.Format("UMID={0}, ClipBegin={1}, ClipEnd={2}, Begin={3}",
				m_strUmid, m_tcClipBegin, m_tcClipEnd, m_tcBegin);
		}
		#endregion
	}
}

using System;
using System.IO;
using System.Text;
using System.Xml;
using Sony.RaldaVo.Kernel;
using Sony.Vegas;

namespace Sony.RaldaVo.XDCAMExp
{
	/// <summary>
	/// Summary description for EditListImporter.
	/// </summary>
	public class EditListImporter
	{
		// Private members
		private log4net.ILog m_log;
		private Sony.RaldaVo.XDCAMExp.Disc	m_activeDisc;
		private OfflineClip.ClipType				m_clipType;
		private Sony.Vegas.VideoTrack				m_theVideoTrack;
		private Sony.Vegas.AudioTrack				m_theAudioTrack;
        private StringBuilder                       m_errMsgs = new StringBuilder();
		private UndoBlock							m_undoBlock;

		/// <summary>
		/// Constructor
		/// </summary>
		public EditListImporter(Disc activeDisc, OfflineClip.ClipType clipType)
		{
			m_activeDisc			= activeDisc;
			m_clipType				= clipType;

			m_log = log4net.LogManager.GetLogger(GetType());
		}
		
		/// <summary>
		/// Main entry point. 
		/// </summary>
		public XDCAMEditList Import(string strEditListPath, string strMetaPath)
		{
			// A null edit list path yields null rather than an exception, so callers must check
			// the result before calling Process.
			if (strEditListPath == null)
				return null;

			XDCAMEditList edl = ImportEditList(strEditListPath);
			// Metadata is optional and is only read once the edit list itself parsed; a failed
			// metadata read leaves Duration and the dates unset but still returns the list.
			if (edl != null && strMetaPath != null)
			{
				ImportMetaData(edl, strMetaPath);
			}
			return edl;
		}


		/// <summary>
		/// Open the Altum Metadata file and read the contents.
		/// </summary>
		private void ImportMetaData(XDCAMEditList edl, string strMetaPath)
		{
			
			try
			{
				using (FileStream fs = new FileStream(strMetaPath, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
                    // Clearing the resolver stops the reader from fetching external DTDs or
                    // entities named in the file.
                    XmlReader xmlReader = new XmlTextReader(fs) { XmlResolver = null };

					// Read past <xml/> element
					xmlReader.Read();

					while(xmlReader.EOF == false)
					{
						if (XmlNodeType.Element == xmlReader.NodeType)
						{
							switch(xmlReader.Name)
							{
								case "Duration":
									// Duration is kept as the raw attribute text; MoveCursorToEnd
									// parses it later as timecode with frames, so a missing
									// attribute leaves the cursor in place there.
									edl.Duration = xmlReader.GetAttribute("value");
									break;

								case "CreationDate":
									// A malformed date throws FormatException, which is not caught
									// here and escapes Import.
									edl.CreationDate = GetDate(xmlReader, "value");
									break;

								case "LastUpdate":
									edl.LastUpdate = GetDate(xmlReader, "value");
									break;

								default:
									break;
							}
						}
						xmlReader.Read();
					}

					xmlReader.Close();
				}
			}
            catch(System.Xml.XmlException xmlException)
            {
                if (m_log.IsErrorEnabled)
                {
				    m_log.Error("Unable to read metadata: " + xmlException.ToString());
                }

                m_errMsgs.AppendLine(xmlException.ToString());
            }
            catch (FileNotFoundException fnf)
            {
                if (m_log.IsErrorEnabled)
                {
                    m_log.Error("Edit list meta file not found: " + strMetaPath, fnf);
                }

                m_errMsgs.AppendLine(fnf.ToString());
            }
        }

		/// <summary>
		/// Reads the attribute and parses it with the current culture; a missing attribute makes
		/// DateTime.Parse throw ArgumentNullException.
		/// </summary>
		DateTime GetDate(XmlReader reader, string strAttribute)
		{
			string strDate = reader.GetAttribute(strAttribute);

			return DateTime.Parse(strDate);
		}
						

		/// <summary>
		/// Open the Altem Edit List file and parse the contents
		/// </summary>
		private XDCAMEditList ImportEditList(string strMediaPath)
		{
			// Any XML or missing-file error turns the whole result into null, so a partly read
			// list is never returned.
			XDCAMEditList xdcamEditList;

			try
			{
                xdcamEditList = new XDCAMEditList(m_activeDisc);

				using (FileStream fs = new FileStream(strMediaPath, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
                    XmlReader xmlReader = new XmlTextReader(fs) { XmlResolver = null };

					// Read past <xml/> element
					xmlReader.Read();
			
					while(xmlReader.EOF == false)
					{

						if (XmlNodeType.Element == xmlReader.NodeType)
						{
							switch(xmlReader.Name)
							{
								// "ref" and "metastream" go through AddEvent, "video" and "audio"
								// through their own adders; Process later uses the item type to
								// pick which tracks get events.
								case "ref":
									xdcamEditList.AddEvent(
										GetSrc(xmlReader),
										GetTimecodeAttr(xmlReader, "clipBegin"),
										GetTimecodeAttr(xmlReader, "clipEnd"),
										GetTimecodeAttr(xmlReader, "begin"));
									break;

								case "video":
									xdcamEditList.AddVideoEvent(
										GetSrc(xmlReader),
										GetTimecodeAttr(xmlReader, "clipBegin"),
										GetTimecodeAttr(xmlReader, "clipEnd"),
										GetTimecodeAttr(xmlReader, "begin"));
									break;
	
								case "audio":
								
									xdcamEditList.AddAudioEvent(
										GetSrc(xmlReader),
										GetTimecodeAttr(xmlReader, "clipBegin"),
										GetTimecodeAttr(xmlReader, "clipEnd"),
										GetTimecodeAttr(xmlReader, "begin"));
									
									break;

								case "metastream":
									xdcamEditList.AddEvent(
										GetSrc(xmlReader),
										GetTimecodeAttr(xmlReader, "clipBegin"),
										GetTimecodeAttr(xmlReader, "clipEnd"),
										GetTimecodeAttr(xmlReader, "begin"));
									break;

								default:
									break;
							}
						}
						xmlReader.Read();
					}
					xmlReader.Close();
				}
			}
            catch(System.Xml.XmlException xmlException)
            {
                if (m_log.IsErrorEnabled)
                {
				    m_log.Error("Unable to parse edit list: " + xmlException.ToString());
                }
				xdcamEditList = null;
                m_errMsgs.AppendLine(xmlException.ToString());
            }
            catch (FileNotFoundException fnf)
            {
                if (m_log.IsErrorEnabled)
                {
                    m_log.Error("Edit list file not found: " + strMediaPath, fnf);
                }
				xdcamEditList = null;
                m_errMsgs.AppendLine(fnf.ToString());
            }

            return xdcamEditList;
        }

		/// <summary>
		/// Gets "Timecode" attributes from the reader.
		/// Note: Altum timecodes are in the form "30=00:00:00:00" or "30Df=00:00:00;00"
		/// To convert to a timecode I use the frame rate portion to 
		/// determine the Rulerformat.
		/// </summary>
		private Timecode GetTimecodeAttr(System.Xml.XmlReader reader, string strAttr)
		{
			// The attribute must contain '='; without it splitValues has one entry and indexing
			// [1] throws IndexOutOfRangeException, which the XML catch blocks do not handle.
			string strTimecode = reader.GetAttribute(strAttr);
			string[] splitValues = strTimecode.Split(new char[]{'='});
			string strValue = splitValues[0];
			string strTC = splitValues[1];
            // The rate prefix picks the ruler format, e.g. "30Df=00:00:10;00" parses ten seconds
            // as drop-frame, while "30=" parses it as non-drop.
            RulerFormat rulerFormat = XDCAMRulerFormat.FromString(strValue);

            // Conversion depends on the active project, so an edit list must be imported with a
            // project open.
            return ProjectTimecode.FromString(Project.ActiveProject, strTC, rulerFormat);
		}

		/// <summary>
		/// Strip out just the name of the video clip plus extension
		/// </summary>
		private string GetSrc(System.Xml.XmlReader reader)
		{
			string strSrc = reader.GetAttribute("src");

			// Keeps only the text after the last ':', e.g. "a:b:C0001.MXF" gives "C0001.MXF"; a
			// value with no ':' is returned whole.
			string[] tokens = strSrc.Split(new char[] {':'});

			return tokens[tokens.Length - 1];
		}

		/// <summary>
		/// Loop through the edit list and process each item
		/// </summary>
		public void Process(XDCAMEditList xdcamEditList, Sony.Vegas.Vegas scriptingAPI)
		{
			// Both arguments are checked before the undo block exists, because the finally block
			// below disposes m_undoBlock unconditionally.
			if (xdcamEditList == null)
				throw new ArgumentNullException("xdcamEditList");

			if (scriptingAPI == null)
				throw new ArgumentNullException("scriptingAPI");

			if (m_log.IsDebugEnabled)
			{
				m_log.Debug("Processing edit list");
			}
			
			// Only ApplicationException rolls back; any other exception still disposes the undo
			// block, so the events added so far are kept as one undo step.
			try
			{
				// Create an Undo block and tracks for the new events
				PrepareForNewEditList();

				// Step thru the Altem Edit List and add each item
				foreach(EditListItem item in xdcamEditList.Items)
				{
					AddVegasEvent(item, scriptingAPI);	
				}

				// Move the cursor to the end of the imported content
				if (m_log.IsDebugEnabled)
				{
					m_log.Debug("Moving cursor to end");
				}
				// The cursor moves by the list's Duration, which comes from the metadata file; it
				// is left in place when no duration was imported.
				MoveCursorToEnd(scriptingAPI, xdcamEditList);
			}
			catch (System.ApplicationException ex)
			{
				if (m_log.IsErrorEnabled)
				{
					m_log.Error("Error processing imported edit list " + ex.ToString());
				}

				m_errMsgs.AppendLine(ex.ToString());

				// Tell Vegas to dump everything that we added to it
				m_undoBlock.Cancel = true;
			}
			finally
			{
				if (m_log.IsInfoEnabled)
				{
					m_log.Info("Done processing edit list");
				}
				// Disposing the block commits it, or discards the changes when Cancel was set
				// above.
				m_undoBlock.Dispose();
				m_undoBlock = null;
			}
		}

		/// <summary>
		/// Move the cursor to the end of the imported content
		/// </summary>
		private void MoveCursorToEnd(Sony.Vegas.Vegas scriptingAPI, XDCAMEditList xdcamEditList)
		{
			// Every event is placed relative to the cursor, so advancing it by the total duration
			// lets a following import land right after this one.
			if (xdcamEditList.Duration == null)
				return;
			Timecode tcDuration = ProjectTimecode.FromString(Project.ActiveProject, xdcamEditList.Duration, RulerFormat.TimecodeWithFrames);
			scriptingAPI.Cursor = scriptingAPI.Cursor + tcDuration;
		}

		/// <summary>
		/// Prepare for the import of a new edit list
		/// </summary>
		private void PrepareForNewEditList()
		{
			if (m_log.IsInfoEnabled)
			{
				m_log.Info("Preparing importer");
			}
            ResourceFactory rs = ResourceFactory.GetInstance();

            string strUndoDescription = rs.GetString("importXDCAMEditList");

			// The description must be trimmed before the UndoBlock is created.
			strUndoDescription = ValidateUndoDescription(strUndoDescription);

			// Backup for undo
			m_undoBlock = new UndoBlock(Sony.Vegas.Project.ActiveProject, strUndoDescription);
		}

		/// <summary>
		/// Add to the VSP project.
		/// </summary>
        private void AddVegasEvent(EditListItem eli, Sony.Vegas.Vegas scriptingAPI)
        {
            // Offline media can be audio or video, but Altem edit lists reference
            // the same content twice - once for audio and once for video.  This will
            // be resolved when we add the data to the video tracks See AddVideoEvent,
            // AddAudioEvent.
            Media media = Media.CreateInstance(scriptingAPI.Project, eli.GetMediaPath(m_clipType));

            // Don't want to create a new EventGroup (i.e. 'link audio and video') every time,
            // so create one here that we can use for each new event; only if we have both
            // audio and video though.
            //
            TrackEventGroup eventGroup = null;

            // A group is made only for "ref" items whose media has both kinds of stream, so that
            // the video and audio events created for it stay linked.
            if (media.HasAudio() && media.HasVideo() && (eli.Type == EditListItem.ItemType.Ref))
            {
                eventGroup = new TrackEventGroup(scriptingAPI.Project);

                scriptingAPI.Project.Groups.Add(eventGroup);
            }

            if (eli.Type == EditListItem.ItemType.Video || eli.Type == EditListItem.ItemType.Ref)
            {
                // The event in the Altum List can contain both audio and video, so
                // we just deal with the video here if the event has any.
                AddVideoEvent(
                    scriptingAPI,
                    eli.ClipBegin,
                    eli.ClipEnd,
                    eli.Begin,
                    media,
                    eventGroup);
            }

            if (eli.Type == EditListItem.ItemType.Audio || eli.Type == EditListItem.ItemType.Ref)
            {
                // Similarly the event can contain both audio and video, so if
                // the event has audio, we will add it.
                AddAudioEvent(
                    scriptingAPI,
                    eli.ClipBegin,
                    eli.ClipEnd,
                    eli.Begin,
                    media,
                    eventGroup);
            }
        }

        private void AddAudioEvent(Sony.Vegas.Vegas scriptingAPI, Timecode tcClipBegin, Timecode tcClipEnd, Timecode tcBegin, Media media, TrackEventGroup eventGroup)
        {
            // Tracks are created on first use and then reused, so every item of one importer
            // instance lands on the same single video and audio track.
            if ((AudioTrack)null == m_theAudioTrack)
            {
                CreateAudioTrack(scriptingAPI);
            }

            // The event is added to the track before Start and Length are set.
            AudioEvent audioEvent = new AudioEvent(scriptingAPI.Project, null, null, null);

            m_theAudioTrack.Events.Add(audioEvent);

            // Start is the cursor plus the item's begin offset; Length is the source range, e.g.
            // clipBegin 00:00:02:00 and clipEnd 00:00:05:00 give three seconds.
            audioEvent.Start    = scriptingAPI.Cursor + tcBegin;
            audioEvent.Length   = tcClipEnd - tcClipBegin;

            AudioStream strm = media.Streams.GetItemByMediaType(MediaType.Audio, 0) as AudioStream;

            // Media with no audio stream still gets an empty event of the right length.
            if (strm != (AudioStream)null)
            {
                Take take = Take.CreateInstance(scriptingAPI.Project, strm);

                audioEvent.Takes.Add(take);

                // The take offset skips to clipBegin inside the source file, so playback matches
                // the range set in Length.
                take.Offset = tcClipBegin;

                // With more than two channels only a pair is exposed, selected with
                // SetAudioChannels(0, 2).
                if (strm.Channels > 2)
                {
                    // We currently do not support 6- or 8-track audio in Vegas
                    // so only show CH4 & CH5, which is the L,R mix of the context
                    // channels we do have.
                    //
                    take.SetAudioChannels(0, 2);
                }
            }

            if ((TrackEventGroup)null != eventGroup)
            {
                eventGroup.Add(audioEvent);
            }
        }

        private void CreateAudioTrack(Sony.Vegas.Vegas scriptingAPI)
        {
        	// The new track takes the index equal to the current count, so it is appended after
        	// every existing track.
        	m_theAudioTrack = new AudioTrack(scriptingAPI.Project, scriptingAPI.Project.Tracks.Count, null);
        	
            scriptingAPI.Project.Tracks.Add(m_theAudioTrack);
        }

        private void AddVideoEvent(Sony.Vegas.Vegas scriptingAPI, Timecode tcClipBegin, Timecode tcClipEnd, Timecode tcBegin, Media media, TrackEventGroup eventGroup)
        {
            if ((VideoTrack)null == m_theVideoTrack)
            {
                CreateVideoTrack(scriptingAPI);
            }

            VideoEvent videoEvent = new VideoEvent(scriptingAPI.Project, null, null, null);
            m_theVideoTrack.Events.Add(videoEvent);
            videoEvent.Start    = scriptingAPI.Cursor + tcBegin;
            videoEvent.Length   = tcClipEnd - tcClipBegin;

            // As with audio, the event remains without a take when the media has no video stream.
            MediaStream vidStream = media.Streams.GetItemByMediaType(MediaType.Video, 0);

            if (vidStream != (MediaStream)null)
            {
                Take take = Take.CreateInstance(scriptingAPI.Project, vidStream);
                videoEvent.Takes.Add(take);
                take.Offset = tcClipBegin;
            }

            if ((TrackEventGroup)null != eventGroup)
            {
                eventGroup.Add(videoEvent);
            }
        }

        /// <summary>
        /// Create a new VSP video track using the VEGAS Wrapper
        /// </summary>
        private void CreateVideoTrack(Sony.Vegas.Vegas scriptingAPI)
        {
        	m_theVideoTrack = new VideoTrack(scriptingAPI.Project, scriptingAPI.Project.Tracks.Count, null);
        	
            scriptingAPI.Project.Tracks.Add(m_theVideoTrack);
        }

		/// <summary>
		/// Validate the undo description shorten it if needed. Something to
		/// do with too many characters.
		/// </summary>
		private string ValidateUndoDescription(string strUndoDescription)
		{
			// Vegas reports the maximum length; strings at or over it are cut to maxUndoLength - 1
			// characters, e.g. a limit of 64 keeps 63.
			int maxUndoLength;
			Sony.Vegas.Vegas.COM.GetMaxUndoDescriptionLength(out maxUndoLength);
			
			if (strUndoDescription.Length >= maxUndoLength)
			{
				return strUndoDescription.Substring(0, maxUndoLength - 1);
			}

			return strUndoDescription;
		}

		/// <summary>
		/// Accessor to report errors.
		/// </summary>
		public string ErrMsgs
		{
			get { return m_errMsgs.ToString(); }
		}

		/// <summary>
		/// Was an error reported?
		/// </summary>
		public bool ErrorsReported
		{
			get 
			{
				// Any error from import, metadata or processing counts; the builder is never
				// cleared, so errors accumulate over the life of the importer.
				return (m_errMsgs.Length > 0);
			}
		}
    };
}

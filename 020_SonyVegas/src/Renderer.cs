/*
 * Wraps the host application's COM rendering interfaces as .NET objects: Renderer (a single output
 * file format), RenderTemplate (one preset of that format), and the Renderers and RenderTemplates
 * lists. Renderers builds its list by walking a COM enumerator. Each Renderer makes a renderer COM
 * object and lazily builds a RenderTemplates list from it. That list creates one RenderTemplate
 * per template ID. RenderTemplate properties query the template COM object on demand, cache some
 * results, and fall back to zero, null or a default when that object is missing.
 * FindProjectMatches scores the templates against a project's tracks and settings and returns them
 * best first.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;

namespace Sony.Vegas
{
    /// <summary>
    /// A template is identified by a renderer ID plus a template ID, or by INVALID_ID when it was
    /// built from a raw COM object or from serialized data. Every query first checks IsValid, so a
    /// template whose COM object could not be obtained still answers, with empty values.
    /// </summary>
    public class RenderTemplate
    {
		/// <summary>
		/// Records that TemplateGuid has queried the COM object once, so myGuid is not fetched
		/// again even when it stayed Guid.Empty.
		/// </summary>
		protected bool myGuidCached;
		protected string myName;
		protected string myDescription;
		/// <summary>
		/// Null until FileExtensions first runs, after which it holds the split result or an empty
		/// array.
		/// </summary>
		private string[] myFileExtensions;
		protected Guid myGuid = Guid.Empty;

		/// <summary>
		/// Sentinel template ID for templates that have no slot in the renderer's template list;
		/// Index maps it to -1.
		/// </summary>
		public static uint INVALID_ID = 0xffffffff;
		private readonly uint myRendererID;
		private readonly uint myTemplateID;
		
		/// <summary>
		/// Wraps an existing template COM object that has no template ID, so Index reports -1 for
		/// it.
		/// </summary>
		internal RenderTemplate(uint rendererID, IRenderTemplateCOM com)
		{
			myRendererID = rendererID;
			myTemplateID = INVALID_ID;
			myCOM = com;
		}
		
        public RenderTemplate(IRendererCOM rCOM, uint rendererID, uint templateID)
        {
            myRendererID = rendererID;
            myTemplateID = templateID;

            try
            {
                // Any failure to obtain the COM object leaves myCOM null, making IsValid false
                // instead of throwing from the constructor.
                rCOM.GetTemplateCOM(myRendererID, myTemplateID, out this.myCOM);
            }
            catch
            {
                myCOM = null;
            }
        }
        /// <summary>
        /// Builds a template from serialized bytes, such as those returned by GetTemplateData, by
        /// handing them to the renderer through an in-memory COM stream.
        /// </summary>
        public RenderTemplate(IRendererCOM rCOM, uint rendererID, byte[] templateData)
        {
            myRendererID = rendererID;
            myTemplateID = INVALID_ID;


			IStream dataStream;
            Vegas.COM.GetMemStream(out dataStream);
            dataStream.Write(templateData, templateData.Length, IntPtr.Zero);
            // Rewinds to the start (origin 0 is STREAM_SEEK_SET), because Write leaves the
            // position at the end and CreateTemplateCOM reads from the current position.
            dataStream.Seek(0, 0, IntPtr.Zero);
            	
			rCOM.CreateTemplateCOM(dataStream, (uint) templateData.Length, out myCOM);
        }

		internal IRenderTemplateCOM COM
		{
			get { return myCOM; }
		}

		public uint RendererID
		{
			get { return myRendererID; }
		}
		public uint TemplateID
		{
			get { return myTemplateID; }
		}
		/// <summary>
		/// Equals the template ID, which RenderTemplates.Refresh also uses as the list position, so
		/// BaseIndex can return it directly. Templates without an ID return -1.
		/// </summary>
		public int Index
		{
			get 
			{
				if (INVALID_ID == myTemplateID)
					return -1;

				return (int) myTemplateID;
			}
		}
		public bool IsValid()
		{
			return (null != myCOM);
		}

		/// <summary>
		/// Cached after the first read. For an invalid template the cached value stays Guid.Empty.
		/// </summary>
		public Guid TemplateGuid
		{
			get
			{
				if (false == myGuidCached)
				{
					if (IsValid())
						myCOM.GetGuid(out myGuid);

					myGuidCached = true;
				}
				return myGuid;
			}
		}

		public override string ToString()
		{
			return Name;
		}
		public string Name
		{
			get
			{
				// Only a non-null name is cached. If the COM call returns null, the next access
				// asks again.
				if (IsValid() && null == myName) myCOM.GetName(out myName);
				return myName;
			}
		}
		public string Description
		{
			get
			{
				if (IsValid() && null == myDescription) myCOM.GetDescription(out myDescription);
				return myDescription;
			}
		}
		/// <summary>
		/// Unlike Name and Description, notes are fetched again on every access.
		/// </summary>
		public string Notes
		{
			get
			{
				string notes = null;
				if (IsValid()) myCOM.GetNotes(out notes);
				return notes;
			}
		}
		public int VideoStreamCount
		{
			get
			{
				int streamCount = 0;
				if (IsValid()) myCOM.GetVideoStreamCount(out streamCount);
				return streamCount;
			}
		}
		/// <summary>
		/// The argument is a stream-type bit mask matching Renderer's constants: 1 is audio, 2 is
		/// video, 3 is both. Any nonzero HRESULT is turned into a bitrate of 0, so callers cannot
		/// tell a failure from a real zero.
		/// </summary>
		private long GetBitrate(uint streamTypes)
		{
			long bitrate = 0;
			if (IsValid())
			{
				int hr = myCOM.GetBitrate(streamTypes, out bitrate);
				if (0 != hr) bitrate = 0;
			}
			return bitrate;
		}
		/// <summary>
		/// Mask 3 sets both the audio bit and the video bit.
		/// </summary>
		public long TotalBitrate
		{
			get { return GetBitrate(3); }
		}
		public long VideoBitrate
		{
			get { return GetBitrate(2); }
		}
		public long AudioBitrate
		{
			get { return GetBitrate(1); }
		}
		public long VideoDataRate
		{
			get 
			{ 
				long videoDataRate = 0;
				if (IsValid())
					myCOM.GetVideoDataRate(out videoDataRate);
				return videoDataRate;
			}
		}
		public int AudioStreamCount
		{
			get
			{
				int streamCount = 0;
				if (IsValid()) myCOM.GetAudioStreamCount(out streamCount);
				return streamCount;
			}
		}
		public int AudioChannelCount
		{
			get
			{
				int channelCount = 0;
				if (IsValid()) myCOM.GetAudioChannelCount(out channelCount);
				return channelCount;
			}
		}
		public AudioChannelFlags AudioChannelFlags
		{
			get
			{
				uint audioChannelFlags = 0;
				if (IsValid()) myCOM.GetAudioChannelMask(out audioChannelFlags);
				return (AudioChannelFlags) audioChannelFlags;
			}
		}
		public uint AudioSampleRate
		{
			get
			{
				uint sampleRate = 0;
				if (IsValid()) myCOM.GetAudioSampleRate(out sampleRate);
				return sampleRate;
			}
		}
		public int AudioBitsPerSample
		{
			get
			{
				int bitsPerSample = 0;
				if (IsValid()) myCOM.GetAudioBitsPerSample(out bitsPerSample);
				return bitsPerSample;
			}
		}
		public int VideoWidth
		{
			get
			{
				int width = 0;
				if (IsValid()) myCOM.GetVideoWidth(out width);
				return width;
			}
		}
		public int VideoHeight
		{
			get
			{
				int height = 0;
				if (IsValid()) myCOM.GetVideoHeight(out height);
				return height;
			}
		}
		public double VideoPixelAspectRatio
		{
			get
			{
				double par = 0.0;
				if (IsValid()) myCOM.GetVideoPAR(out par);
				return par;
			}
		}
		public double VideoFrameRate
		{
			get
			{
				double fps = 0.0;
				if (IsValid()) myCOM.GetVideoFPS(out fps);
				return fps;
			}
		}
		public VideoFieldOrder VideoFieldOrder
		{
			get
			{
				// Progressive scan is the value returned when there is no COM object.
				VideoFieldOrder fieldOrder = VideoFieldOrder.ProgressiveScan;
				if (IsValid()) myCOM.GetVideoFieldOrder(out fieldOrder);
				return fieldOrder;
			}
		}
		public string[] FileExtensions
		{
			get 
			{
				// The result is computed once and cached, including the empty array cached when
				// the template is invalid or the COM call yields null.
				if (null == myFileExtensions)
				{
					if (IsValid())
					{
						char[] delimiter = new char[] { ';' };
						string output = null;
						myCOM.GetFileExtensions(myRendererID, out output);
						// The COM result is a semicolon-separated list. For example, "a;b" becomes
						// { "a", "b" }.
						if (null == output)
							myFileExtensions = new string[0];
						else
							myFileExtensions = output.Split(delimiter);
					}
					else
						myFileExtensions = new string[0];
				}
				return myFileExtensions;
			}
		}

		/// <summary>
		/// Returns null for template ID 0 and for templates without a COM object. Otherwise it
		/// reads the whole serialized template that the COM object reports.
		/// </summary>
		public byte[] GetTemplateData()
		{
			if (0 == myTemplateID || false == IsValid()) return null;
			IStream templateDataStream;
			uint cbTemplateStream;
			myCOM.GetTemplateData(out templateDataStream, out cbTemplateStream);
			return ReadTemplateStream(templateDataStream, cbTemplateStream);
		}
        /// <summary>
        /// Allocates exactly cbTemplateStream bytes and reads that many from the stream's current
        /// position. A zero size gives an empty array.
        /// </summary>
        public static byte[] ReadTemplateStream(IStream templateDataStream, uint cbTemplateStream)
		{
			byte[] templateData = new byte[cbTemplateStream];

			uint readSize = 0;
			object pszSize = readSize;
			System.Runtime.InteropServices.GCHandle handle =
				System.Runtime.InteropServices.GCHandle.Alloc(pszSize, System.Runtime.InteropServices.GCHandleType.Pinned);
			try
			{
				IntPtr readSizePtr = handle.AddrOfPinnedObject();
				templateDataStream.Read(templateData, (int) cbTemplateStream, readSizePtr);
				readSize =(uint)pszSize;
			}
			catch
			{
				// Any exception from Read yields null rather than a partly filled buffer.
				templateData = null;
			}
			finally
			{
				// The pinned handle is released on both the success path and the failure path.
				if (handle.IsAllocated) handle.Free();
			}
			return templateData;
		}
        /// <summary>
        /// Returns 0 without touching infoList when the template has no COM object. Otherwise it
        /// returns the COM call's result.
        /// </summary>
        public int GetAVInfo(RaldaVo.IFormatInfoList infoList)
        {
			if (false == IsValid())
				return 0;

			return myCOM.GetAVInfo(infoList);
		}
		/// <summary>
		/// The COM object judges the template against the given render context. Its integer answer
		/// is cast straight to RenderTemplateStatus, and INVALID is returned when there is no COM
		/// object.
		/// </summary>
		public RenderTemplateStatus GetStatusForContext(int videoStreams, bool surroundEnabled, bool allowMultiFile, bool mappingEnabled, int mappedChannels)
		{
			if (false == IsValid())
				return RenderTemplateStatus.INVALID;

			int templateStatus = 0;
			myCOM.GetStatusForContext(videoStreams, surroundEnabled, allowMultiFile, mappingEnabled, mappedChannels, out templateStatus);
			return (RenderTemplateStatus) templateStatus;
		}
		/// <summary>
		/// Passes the status and owner window handle to the COM object to report. Does nothing for
		/// an invalid template.
		/// </summary>
		public void ShowTemplateStatusWarning(RenderTemplateStatus status, IntPtr hwndOwner)
		{
			if (false == IsValid())
				return;

			myCOM.ReportInvalidTemplate((int) status, hwndOwner);
		}


		/// <summary>
		/// Null whenever construction failed to obtain or create the template COM object. IsValid
		/// and every COM-backed member depend on this.
		/// </summary>
		private IRenderTemplateCOM myCOM;

    }



    /// <summary>
    /// Read-only, fixed-size list of one renderer's templates, filled by Refresh at construction
    /// and rebuilt only when Refresh is called again.
    /// </summary>
    public class RenderTemplates : BaseList<RenderTemplate>
    {
		private readonly IRendererCOM myCOM;
		private readonly uint myRendererID;
		/// <summary>
		/// Entry N holds the template whose ID is N, because Refresh adds them in ID order starting
		/// at 0.
		/// </summary>
		private List<RenderTemplate> myInnerList;

		internal RenderTemplates(IRendererCOM com, uint rendererID)
		{
			myCOM = com;
			myRendererID = rendererID;
			Refresh();
		}

		protected override int GetCount()
		{
			return myInnerList.Count;
		}
		protected override RenderTemplate GetItem(int index)
		{
			if (0 == index) new RenderTemplate(myCOM, myRendererID, 0);
			return myInnerList[index];
		}
		/// <summary>
		/// Items from another renderer are rejected with -1. Otherwise the template's Index serves
		/// as the position, which holds because IDs equal list positions.
		/// </summary>
		protected override int BaseIndex(RenderTemplate item)
		{
			if (item.RendererID != myRendererID)
				return -1;

			return item.Index;
		}

		public override bool IsFixedSize
		{
			get { return true; }
		}
		public override bool IsReadOnly
		{
			get { return true; }
		}
		
		/// <summary>
		/// Null or empty names return null without searching. Matching uses string.Equals, so it is
		/// ordinal and case-sensitive, and the first template in ID order wins.
		/// </summary>
		public RenderTemplate FindByName(string templateName)
		{
			if( string.IsNullOrEmpty( templateName ) )
				return null;

			foreach( RenderTemplate rt in myInnerList )
			{
				if( templateName.Equals( rt.Name ) )
				{
					return rt;
				}
			}

			return null;
		}

		/// <summary>
		/// Asks the renderer to refresh its cached template list before counting, so the count and
		/// the per-ID lookups below reflect the current set of templates.
		/// </summary>
		public void Refresh()
		{
			// Refresh template cache before traversing list
			myCOM.RefreshTemplateList();

			// Replaces the list, so RenderTemplate objects handed out earlier are no longer
			// returned by this collection.
			myInnerList = new List<RenderTemplate>();
			int templateCount = 0;
			myCOM.GetTemplateCount(myRendererID, out templateCount);
			// A zero or negative count, including a failed count call that leaves 0, leaves the
			// list empty.
			if (0 >= templateCount)
				return;

			// Templates whose COM object cannot be obtained are still added, as invalid entries,
			// so positions keep matching template IDs.
			for (uint templateID = 0; templateID < templateCount; templateID++)
			{
				myInnerList.Add(new RenderTemplate(myCOM, myRendererID, templateID));
			}
		}
		/// <summary>
		/// Template 0 is skipped, so it is never returned even if its GUID matches. Each visited
		/// template caches its GUID on first comparison.
		/// </summary>
		public RenderTemplate FindByGuid(Guid presetGUID)
		{
			foreach (RenderTemplate renderTemplate in myInnerList )
			{
				// Matches GetTemplateData, which also returns nothing for template ID 0.
				if (renderTemplate.Index == 0)
					continue;
				if (renderTemplate.TemplateGuid == presetGUID)
					return renderTemplate;
			}
			return null;
		}

        /// <summary>
        /// Scores each template against the project and returns every template with a positive
        /// score, highest score first. Templates with equal scores keep their order from the
        /// template list, and zero-score templates are left out.
        /// </summary>
        public RenderTemplate[] FindProjectMatches(Sony.Vegas.Project project)
        {
            // A track counts only if it has at least one event, so empty audio or video tracks do
            // not make the project require that kind of stream.
            bool hasVideo = false;
            bool hasAudio = false;
            foreach (Sony.Vegas.Track track in project.Tracks)
            {
                if (track.Events.Count > 0)
                {
                    if (track.IsVideo())
                        hasVideo = true;
                    else if (track.IsAudio())
                        hasAudio = true;
                }
            }

            // Groups templates by total score so that each distinct score becomes one bucket.
            Dictionary<int, List<RenderTemplate>> matchMap = new Dictionary<int, List<RenderTemplate>>();

            foreach (RenderTemplate template in myInnerList)
            {
                // Example: for a stereo project with audio and video, a template matching channel
                // count, sample rate and bit depth scores 100+15+20=135 for audio. Matching frame
                // size, frame rate and pixel aspect ratio adds 125+50+40=215 for video, for 350 in
                // total.
                int cost = 0;

                // scan for audio stream match
                if (template.AudioStreamCount > 0)
                {
                    if (hasAudio)
                    {
                        // A Surround master bus is matched against 6 channels, and any other mode
                        // against 2.
                        int channels = (project.Audio.MasterBusMode == AudioBusMode.Surround) ? 6 : 2;
                        // Each audio criterion requires a nonzero template value, so the zero
                        // defaults of an invalid template never count as matches.
                        if (template.AudioChannelCount != 0 && template.AudioChannelCount == channels)
                            cost += 100;
                        if (template.AudioSampleRate > 0 && template.AudioSampleRate == project.Audio.SampleRate)
                            cost += 15;
                        if (template.AudioBitsPerSample != 0 && template.AudioBitsPerSample == project.Audio.BitDepth)
                            cost += 20;
                    }
                }
                else if (false == hasAudio)
                {
                    // audio isn't required if we don't have audio tracks in the project
                    cost += 10;
                }

                // scan for video stream match
                if (template.VideoStreamCount > 0)
                {
                    if (hasVideo)
                    {
                        if (template.VideoHeight != 0 && template.VideoWidth != 0 &&
                            template.VideoHeight == project.Video.Height && template.VideoWidth == project.Video.Width)
                            cost += 125;
                        // Frame rates within 0.01 count as equal. For example, 29.97 against
                        // 29.97002997 matches.
                        if (template.VideoFrameRate != 0 && (Math.Abs(template.VideoFrameRate - project.Video.FrameRate) <= 0.01)) //rounding problem between getvideofps and this frame rate.
                            cost += 50;
                        // Compares the ratio of the two pixel aspect ratios to 1, within 5%. For
                        // example, 0.9091 against 0.9 gives about 1.0101 and matches. Both values
                        // must be nonzero, which also keeps the division away from zero.
                        if (template.VideoPixelAspectRatio != 0 && project.Video.PixelAspectRatio != 0 &&
                            (Math.Abs(1.0 - (template.VideoPixelAspectRatio / project.Video.PixelAspectRatio)) <= 0.05))
                            cost += 40;
                    }
                }
                else if (false == hasVideo)
                {
                    // A template with no video stream earns 50 when the project has no video. An
                    // audio-only project therefore ranks a matching audio-only template at
                    // 135+50=185.
                    cost += 50;
                }

                // A template with no matching property scores 0 and is left out of the result.
                if (0 < cost)
                {
                    if (false == matchMap.ContainsKey(cost))
                    {
                        matchMap.Add(cost, new List<RenderTemplate>());
                    }

                    matchMap[cost].Add(template);
                }

            }

            List<int> orderedScores = new List<int>(matchMap.Keys);
            // Comparing b against a sorts descending. This cannot overflow because every score is
            // a small positive sum.
            orderedScores.Sort(delegate(int a, int b) { return b - a; });
            List<RenderTemplate> matches = new List<RenderTemplate>();
            foreach (int score in orderedScores)
            {
                matches.AddRange(matchMap[score]);
            }
            return matches.ToArray();
        }

    }
    /// <summary>
    /// Describes one output file format found by enumeration. Identity, name and extensions are
    /// fixed at construction, while capability flags and template counts are queried from the
    /// renderer COM object on every access.
    /// </summary>
    public class Renderer
    {
		/// <summary>
		/// Bit flags tested against the enumerated stream-type mask. GetBitrate in RenderTemplate
		/// uses the same values, with 3 meaning both.
		/// </summary>
		internal const uint SFFIO_STREAM_TYPE_AUDIO = 0x01;
		internal const uint SFFIO_STREAM_TYPE_VIDEO = 0x02;

		internal static uint INVALID_ID = 0xffffffff;
		/// <summary>
		/// Well-known renderer class IDs, each built through MakeID from the usual GUID field
		/// layout, for use with CreateInstance and Renderers.FindByClassID.
		/// </summary>
		public static System.Guid CLSID_SfWaveRenderClass = MakeID(0x80a33477, 0xdd7a, 0x11d2, 0x87, 0x61, 0x00, 0xc0, 0x4f, 0x8e, 0xf3, 0x5f);
		public static System.Guid CLSID_CSfAVIRenderFileClass = MakeID(0xea9d287b, 0xc85a, 0x11d3, 0xbb, 0x3a, 0x00, 0x50, 0xda, 0x1a, 0x5b, 0x06);
		public static System.Guid CLSID_SfW64ReaderClass = MakeID(0x605f1174, 0x83e4, 0x4420, 0x85, 0xa1, 0xb5, 0xa4, 0xdc, 0x1e, 0xa0, 0x28);
		public static System.Guid CLSID_CSfAIFRenderFileClass = MakeID(0x0b3ff10e, 0xe3af, 0x11d2, 0x87, 0x68, 0x00, 0xc0, 0x4f, 0x8e, 0xf3, 0x5f);
		public static System.Guid CLSID_CSfFLACRenderFileClass = MakeID(0x4a05aca8, 0xb87e, 0x4954, 0xab, 0x2b, 0x9f, 0x5e, 0x12, 0x68, 0x9c, 0x3f);
		public static System.Guid CLSID_CSfPCARenderFileClass = MakeID(0x5da33477, 0xdd7a, 0x11d2, 0x87, 0x61, 0x00, 0xc0, 0x4f, 0x8e, 0xf3, 0x5f);
		public static System.Guid CLSID_CSfMP4v3RenderFileClass = MakeID(0x993dc6bd, 0xb559, 0x4d14, 0xa5, 0x90, 0x72, 0x4d, 0x64, 0x23, 0xa6, 0x41);
		public static System.Guid CLSID_CSfMP4v2RenderFileClass = MakeID(0x13af76d5, 0x5ad4, 0x45cb, 0xa4, 0x7d, 0x22, 0xd4, 0x18, 0xc5, 0xb1, 0x61);
		public static readonly Guid CLSID_CSfScottRenderFileClass = MakeID(0xD284C499, 0xFE95, 0x11D3, 0xBB, 0x48, 0x00, 0x50, 0xda, 0x1a, 0x5b, 0x06);
		public static readonly Guid CLSID_CSfAC3RenderFileClass = MakeID(0x09962742, 0x9D17, 0x4602, 0xA2, 0x79, 0x17, 0x54, 0x99, 0x1E, 0x54, 0x6D);
		public static readonly Guid CLSID_CSfAC3StudioRenderFileClass = MakeID(0xC13E02C0, 0x0D31, 0x4ACD, 0xA7, 0x56, 0x75, 0x53, 0xBE, 0xA2, 0x84, 0x2D);
		public static readonly Guid CLSID_CSfRM9RenderFileClass = MakeID(0xC85627D7, 0x8AAF, 0x4AA8, 0xA0, 0x4A, 0x3F, 0x1E, 0x2D, 0x41, 0xA8, 0x14);
		public static readonly Guid CLSID_CSfWICRenderFileClass = MakeID(0x273e54e0, 0x9F0E, 0x4508, 0x96, 0x76, 0x7b, 0xa9, 0xf5, 0xfd, 0xcf, 0x9c);
		public static readonly Guid CLSID_CSfMCMPEG1RenderFileClass = MakeID(0x6529c198, 0xa432, 0x409f, 0x8a, 0x91, 0x3f, 0x62, 0x19, 0x8b, 0x0e, 0x1a);
		public static readonly Guid CLSID_CSfMCMP4RenderFileClass = MakeID(0x6ba51e73, 0xba37, 0x4496, 0xb7, 0x11, 0x86, 0xca, 0x76, 0xeb, 0x71, 0x40);
		public static readonly Guid CLSID_CSfMCMP4RenderFileClass_2 = MakeID(0xb7966bb4, 0x7af7, 0x49ce, 0xa5, 0x7e, 0x5a, 0x1b, 0x01, 0xb0, 0x40, 0x39);
		public static readonly Guid CLSID_CSfMCMP4RenderFileClass_XAVCS = MakeID(0xb683bd78, 0x495e, 0x4eb3, 0x90, 0x10, 0xa5, 0xdd, 0x9a, 0x13, 0x42, 0xbd);
		public static readonly Guid CLSID_CSfMCMPEG4RenderFileClass = MakeID(0x8498dd30, 0xab3a, 0x4648, 0xa9, 0x1c, 0x79, 0x2c, 0x01, 0x74, 0x89, 0x46);
		public static readonly Guid CLSID_CSfWMFRenderFileClassWMV = MakeID(0xe16fea10, 0x2108, 0x11d4, 0x8b, 0x1c, 0x00, 0xc0, 0x4f, 0x8e, 0xf3, 0x56);
		public static readonly Guid CLSID_CSfWMFRenderFileClassWMV_V9 = MakeID(0x41363a02, 0x0f80, 0x467e, 0x9a, 0xdc, 0xe2, 0xe9, 0xe9, 0x87, 0x0c, 0xa4);
		public static readonly Guid CLSID_CSfWMFRenderFileClassWMV_V11 = MakeID(0xa84b3f59, 0xae2f, 0x4917, 0x99, 0x5d, 0x2e, 0x3b, 0x97, 0x03, 0x5b, 0x46);
		public static readonly Guid CLSID_CSfQT4RenderFileClass = MakeID(0xC852D5E8, 0x9EC1, 0x11D3, 0xBB, 0x2E, 0x00, 0x50, 0xDA, 0x1A, 0x5B, 0x06);
		public static readonly Guid CLSID_CSfQT5RenderFileClass = MakeID(0x5ff6ae8d, 0xc8f0, 0x4625, 0x85, 0x0c, 0x64, 0xfd, 0x5b, 0xbf, 0x41, 0xc7);
		public static readonly Guid CLSID_CSfQT6RenderFileClass = MakeID(0x106eeb9, 0xffc3, 0x4c57, 0x9c, 0x4e, 0xd6, 0xeb, 0x0a, 0xee, 0x27, 0x6d);
		public static readonly Guid CLSID_CSfQT7RenderFileClass = MakeID(0x407D3D3A, 0x4F6E, 0x4329, 0x8E, 0xEB, 0xAB, 0x11, 0xC7, 0xB3, 0xB7, 0xFA);
		public static readonly Guid CLSID_CSfMXFDVRenderFileClass = MakeID(0x7e9cd4be, 0x9c40, 0x426a, 0x90, 0x17, 0x5f, 0x0d, 0xc1, 0x0a, 0x1b, 0x8c);
		public static readonly Guid CLSID_CSfMXFHDCAMSRRenderFileClass = MakeID(0x7e9cd4be, 0x9c40, 0x426a, 0x90, 0x17, 0x5f, 0x0d, 0xc1, 0x0a, 0x1b, 0x8c);
		public static readonly Guid CLSID_CSfMXFRenderFileClass_P2 = MakeID(0xde798963, 0x0faf, 0x4c4c, 0x8e, 0xd2, 0xe7, 0xc2, 0x00, 0xf4, 0x12, 0x4f);
		public static readonly Guid CLSID_CSfMXFRenderFileClass_XAVC = MakeID(0xee22aba6, 0x3124, 0x4352, 0xb1, 0x79, 0x8b, 0x31, 0x85, 0x1d, 0x5b, 0x3b);

        /// <summary>
        /// Values passed as templateMRU to GetDefaultRenderClassID.
        /// </summary>
        public const int TEMPLATE_MRU_RenderAs = 1;
		public const int TEMPLATE_MRU_RenderToNewTrack = 2;
		public const int TEMPLATE_MRU_PreRenderVideo = 4;
		public const int TEMPLATE_MRU_NRTFX = 5;
		public const int TEMPLATE_MRU_BurnVCD = 6;
		public const int TEMPLATE_MRU_PSPRender = 7;
		public const int TEMPLATE_MRU_BDBurnAudio = 8;
		public const int TEMPLATE_MRU_BDBurnVideo = 9;
		public const int TEMPLATE_MRU_PrintToTape = 10;
		public const int TEMPLATE_MRU_MultimediaCD = 11;
		public const int TEMPLATE_MRU_DAOBurn = 12;

		private readonly IRendererCOM myCOM;
		private readonly uint myRendererID;
		private readonly Guid myGuid;
		private readonly string myName;
		private readonly string myExtension;
		private readonly string[] myExtensions;
		private readonly uint myStreamTypes;
		/// <summary>
		/// Created on first access to Templates and then reused.
		/// </summary>
		private RenderTemplates myTemplates;

		/// <summary>
		/// Creates the renderer COM object through the project. The extension string must be
		/// non-null, since it is split at once.
		/// </summary>
		internal Renderer(Project project, uint id, Guid guid, string name, string extension, uint streamTypes)
		{
			project.GetCOM().CreateRendererCOM(id, out myCOM);
			myRendererID = id;
			myGuid = guid;
			myName = name;
			myExtension = extension;
			// Splits a semicolon list, so "a;b" gives FileExtensions { "a", "b" } and
			// FileExtension "a". ToString still shows the unsplit string.
			myExtensions = extension.Split(new char[] { ';' });
			myStreamTypes = streamTypes;
		}

		/// <summary>
		/// Walks the renderer enumerator and builds a Renderer from the first entry whose class
		/// GUID equals classID. Unlike the Renderers constructor, it applies no template-count or
		/// load checks. It returns null when there is no match or when any call throws.
		/// </summary>
		public static Renderer CreateInstance(Project project, Guid classID)
		{
			IRendererEnumCOM enumCOM = null;
			try
			{
				project.GetVegasCOM().CreateRendererEnumCOM(out enumCOM);

				uint id = INVALID_ID;
				Guid guid;
				string name;
				string extension;
				uint streamTypes;
				// Enumeration continues while GetNextInfo returns 0 (S_OK). Any other return value
				// ends the loop.
				for (int enumIndex = 0; 0 == enumCOM.GetNextInfo(enumIndex, out id, out guid, out name, out extension, out streamTypes); enumIndex++)
				{
					if (guid == classID)
					{
						return new Renderer(project, id, guid, name, extension, streamTypes);
					}
				}
				return null;
			}
			catch (Exception)
			{
				return null;
			}
			finally
			{
				// Runs after the return statements too, so the enumerator is detached on a match,
				// on no match and on an exception.
				if (null != enumCOM) enumCOM.Detach();
			}
		}
		/// <summary>
		/// Uses Project.ActiveProject as the project.
		/// </summary>
		public static Renderer CreateInstance(Guid classID)
		{
			return CreateInstance(Project.ActiveProject, classID);
		}
		
		public uint ID
		{
			get { return myRendererID; }
		}
		public Guid ClassID
		{
			get { return myGuid; }
		}
		public override string ToString()
		{
			return String.Format("{0} ({1})", myName, myExtension);
		}
		public string Name
		{
			get { return FileTypeName; }
		}
		public string FileTypeName
		{
			get { return myName; }
		}
		/// <summary>
		/// The first piece of the split extension string, which is the whole string if it has no
		/// semicolon.
		/// </summary>
		public string FileExtension
		{
			get { return myExtensions[0]; }
		}
		public string[] FileExtensions
		{
			get { return myExtensions; }
		}
		/// <summary>
		/// Reads the audio bit from the enumerated stream-type mask rather than asking the COM
		/// object.
		/// </summary>
		public bool SupportsAudio
		{
			get { return (0 != (myStreamTypes & SFFIO_STREAM_TYPE_AUDIO)); }
		}
		public bool SupportsVideo
		{
			get { return (0 != (myStreamTypes & SFFIO_STREAM_TYPE_VIDEO)); }
		}
		/// <summary>
		/// The list is cached, so templates added later appear only after calling Refresh on it.
		/// TemplateCount, by contrast, always asks the COM object.
		/// </summary>
		public RenderTemplates Templates
		{
			get
			{
				if (null == myTemplates)
					myTemplates = new RenderTemplates(myCOM, myRendererID);
				return myTemplates;
			}
		}
		/// <summary>
		/// Queries the COM object on each call and returns 0 if it does not set a count. Renderers
		/// uses it to decide whether to keep a renderer.
		/// </summary>
		public int TemplateCount()
		{
			int templateCount = 0;
			myCOM.GetTemplateCount(myRendererID, out templateCount);
			return templateCount;
		}
		/// <summary>
		/// Wraps serialized template bytes in a new template with no ID.
		/// </summary>
		public RenderTemplate CreateRenderTemplate(byte[] templateData)
		{
			return new RenderTemplate(myCOM, myRendererID, templateData);
		}
		public RenderTemplate CreateRenderTemplate(uint templateID)
		{
			return new RenderTemplate(myCOM, myRendererID, templateID);
		}
		/// <summary>
		/// Each capability getter asks the COM object on every access and returns false if it does
		/// not set the flag.
		/// </summary>
		public bool SupportsMultistream
		{
			get 
			{ 
				bool supportsMultistream = false;
				myCOM.GetCapMultistream(myRendererID, out supportsMultistream);
				return supportsMultistream;
			}
		}
		public bool SupportsMarkers
		{
			get 
			{ 
				bool supportsMarkers = false;
				myCOM.GetCapMarkers(myRendererID, out supportsMarkers);
				return supportsMarkers;
			}
		}
		public bool SupportsCommands
		{
			get 
			{ 
				bool supportsCommands = false;
				myCOM.GetCapCommands(myRendererID, out supportsCommands);
				return supportsCommands;
			}
		}
		public bool SupportsMultichannel
		{
			get 
			{ 
				bool supportsMultichannel = false;
				myCOM.GetCapMultichannel(myRendererID, out supportsMultichannel);
				return supportsMultichannel;
			}
		}
		public bool SupportsLinkedProject
		{
			get 
			{ 
				bool supportsLinkedProject = false;
				myCOM.GetCapLinkedProject(myRendererID, out supportsLinkedProject);
				return supportsLinkedProject;
			}
		}
		public bool HasReader
		{
			get 
			{
				bool hasReader = false;
				myCOM.HasReader(myRendererID, out hasReader);
				return hasReader;
			}
		}
		public bool CanEditTemplates
		{
			get 
			{
				bool canEdit = false;
				myCOM.CanEditTemplates(myRendererID, out canEdit);
				return canEdit;
			}
		}
		public bool HasAboutBox
		{
			get 
			{
				bool aboutBox = false;
				myCOM.HasAboutBox(myRendererID, out aboutBox);
				return aboutBox;
			}
		}
		public void ShowAboutBox(IntPtr hwndOwner)
		{
			myCOM.ShowAboutBox(myRendererID, hwndOwner);
		}

		/// <summary>
		/// Asks the application for the default renderer class for the given MRU slot. A video flag
		/// selects stream type 2 and audio-only selects 1, matching the stream-type constants.
		/// </summary>
		public static Guid GetDefaultRenderClassID(int templateMRU, bool hasVideo)
		{
			Guid classGuid;
			uint streamType = (uint) (hasVideo ? 2 : 1);
			Vegas.COM.GetDefaultRenderClassID(templateMRU, streamType, out classGuid);
			return classGuid;
		}

		/// <summary>
		/// Argument order follows the Guid constructor taking a uint, two ushorts and eight bytes.
		/// </summary>
		private static Guid MakeID(uint a, ushort b, ushort c, byte d, byte e, byte f, byte g, byte h, byte i, byte j, byte k)
		{
			return new Guid(a, b, c, d, e, f, g, h, i, j, k);
		}
    }

    /// <summary>
    /// The renderers available to a project. Entries are gathered once at construction, in
    /// enumeration order, and the list then stays read-only and fixed-size.
    /// </summary>
    public class Renderers : BaseList<Renderer>
    {
		private List<Renderer> myInternalList = new List<Renderer>();

		/// <summary>
		/// Unlike Renderer.CreateInstance, this does not catch exceptions, so a failing COM call
		/// propagates to the caller after the enumerator is detached.
		/// </summary>
		internal Renderers(Project project)
		{
			IRendererEnumCOM enumCOM = null;
			IRendererLoadCOM loadCOM = null;
			try
			{
				project.GetVegasCOM().CreateRendererEnumCOM(out enumCOM);
				project.GetVegasCOM().CreateRendererLoadCOM(out loadCOM);

				uint id = Sony.Vegas.Renderer.INVALID_ID;
				Guid guid;
				string name;
				string extension;
				uint streamTypes;
				
				int enumIndex = 0;
				// Stops at the first nonzero return from GetNextInfo.
				while (0 == enumCOM.GetNextInfo(enumIndex, out id, out guid, out name, out extension, out streamTypes))
				{
					// Entries with an empty GUID, name or extension are skipped before any
					// Renderer is built, which also keeps the constructor's Split from receiving
					// null.
					if ((Guid.Empty != guid) && (false == string.IsNullOrEmpty(name)) && (false == string.IsNullOrEmpty(extension)))
					{
						Renderer newRenderer = new Renderer(project, id, guid, name, extension, streamTypes );

						// The template check runs first, so LoadRenderer is called only for
						// renderers with templates. A nonzero load result drops the renderer.
						if ((IsValidRenderer(newRenderer)) && (0 == loadCOM.LoadRenderer(guid)))
						{
							myInternalList.Add(newRenderer);
						}
					}
					// The index advances for skipped entries too, so each enumerator slot is
					// visited once.
					enumIndex++;
				}
			}
			finally
			{
				if (null != enumCOM) enumCOM.Detach();
			}
		}
		protected override int GetCount()
		{
			return myInternalList.Count;
		}
		protected override Renderer GetItem(int index)
		{
			return myInternalList[index];
		}

		public override bool IsFixedSize
		{
			get { return true; }
		}
		public override bool IsReadOnly
		{
			get { return true; }
		}

		/// <summary>
		/// A null name returns null, but an empty name is still compared. Matching is ordinal and
		/// case-sensitive against Name, and the first match in enumeration order is returned.
		/// </summary>
		public Sony.Vegas.Renderer FindByName(string rendererName)
		{
			if (null == rendererName)
			{
				return null;
			}

			foreach (Sony.Vegas.Renderer renderer in myInternalList)
			{
				if (rendererName.Equals(renderer.Name))
				{
					return renderer;
				}
			}

			return null;
		}
		
		/// <summary>
		/// Returns the first match in enumeration order, or null. Only renderers that passed the
		/// constructor's filters can be found.
		/// </summary>
		public Sony.Vegas.Renderer FindByClassID(Guid classID)
		{
			foreach (Sony.Vegas.Renderer renderer in myInternalList)
			{
				if( renderer.ClassID == classID )
				{
					return renderer;
				}
			}

			return null;
		}

		public Sony.Vegas.Renderer FindByRendererID(uint rendererID)
		{
			foreach (Sony.Vegas.Renderer renderer in myInternalList)
			{
				if (renderer.ID == rendererID)
				{
					return renderer;
				}
			}

			return null;
		}

		/// <summary>
		/// Uses TemplateCount, so a renderer is kept only when its COM object reports a positive
		/// count at construction time.
		/// </summary>
		private bool IsValidRenderer(Renderer renderer)
		{
			bool isValid = false;

			// Renderers must have at least one render template in order to be included in the renderer list.
			int templateCount = renderer.TemplateCount();

			if ( templateCount > 0 )
			{
				isValid = true;
			}

			return isValid;
		}

	}

}

/*
 * Switches read by ItemFactory.CreateFromFile: an item is kept only if AllowUnknownFormat is set
 * or a true HasAudio, HasVideo, HasImage or HasMIDI property matches an enabled switch.
 */
namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// Summary description for ItemFactoryCreateParams.
	/// </summary>
	public class ItemFactoryCreateParams
	{
		public bool AllowAudio;
		public bool AllowVideo;
		public bool AllowImage;
		public bool AllowMIDI;
		public bool AllowUnknownFormat;
		public bool IncludeUserDefinedProps;

		public ItemFactoryCreateParams()
		{
			// Defaults
			AllowAudio = true;
			AllowVideo = true;
			AllowImage = true;
			AllowMIDI = true;

			IncludeUserDefinedProps = true;
			AllowUnknownFormat = false;
		}
		
		public void AllowAll()
		{
			AllowAudio = true;
			AllowVideo = true;
			AllowImage = true;
			AllowMIDI = true;
			// Unlike the defaults, this makes CreateFromFile skip the media-type check entirely.
			AllowUnknownFormat = true;
		}
	}
}

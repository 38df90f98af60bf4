using System;

namespace Sony.Vegas.NetRender
{
	/// <summary>
	/// The kinds of network render job, as flags of the stream types a job saves
	/// (NetRenderArgs.SaveType): a job is distributed as video segments stitched over the audio,
	/// so it needs both.
	/// </summary>
	public static class NetRenderJobType
	{
		public const StreamType DistributedRenderAndSave = StreamType.Audio | StreamType.Video;
	}
}

/*
 * Declares thumbnail contracts for refreshing a marker and for caching images. A loaded image
 * comes back with its creation time. Markers to process are supplied one at a time.
 */
using System;
using System.Drawing;
using Sony.RaldaVo.ExternalVideoDevice;

namespace Sony.RaldaVo.XDCAMExp
{
	public interface IThumbRefresh
	{
		void RefreshMarker(Marker marker);
	}

	public interface IThumbnailFileCachePrimatives
	{
		Image Load(Thumbnail tb, out DateTime created);
		void Save(Thumbnail tb);
		void Delete(Thumbnail tb);
	}

	public interface IWorkItemRequest
	{
		Marker Next();
	}
}

/*
 * Marker list specialised to MediaCommandMarker; all behaviour comes from the base list.
 */
namespace Sony.Vegas {
	public class MediaCommandMarkerList : BaseMediaMarkerList<MediaCommandMarker> {
		public MediaCommandMarkerList() : base() {
		}
	}
}

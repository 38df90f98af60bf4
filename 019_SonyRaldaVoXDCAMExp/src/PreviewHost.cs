/*
 * Declares the managed preview manager contract. It takes a list of markers to preview, starts and
 * stops preview, raises start and stop events, and exposes the marker currently being previewed.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using Sony.RaldaVo.Skins;
using System.Collections.Generic;
using Sony.RaldaVo.ExternalVideoDevice;

namespace Sony.RaldaVo.XDCAMExp
{
	#region Preview stuff

	public delegate void PreviewEventHandler(object source, PreviewEventArgs e);

	public interface IPreviewMgr
	{
		event PreviewEventHandler OnPreviewStart;
		event EventHandler        OnPreviewStop;
		void SetPreviewMarkers(IList markerList);
		bool Start();
		void Stop();
		bool IsPreviewing();
		Marker PreviewingMarker { get; }
	}

	#endregion
}

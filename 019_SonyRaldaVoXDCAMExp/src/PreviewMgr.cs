using Sony.RaldaVo.Kernel;
using System;
using System.Collections;

namespace Sony.RaldaVo.XDCAMExp 
{
  public class PreviewEventArgs : System.EventArgs
  {
    private Marker m_marker;
    public PreviewEventArgs(Marker m)
    {
      m_marker = m;
    }
    public Marker Marker { get { return m_marker; } }

  }

	public class PreviewMgr : IPreviewMgr, IPreviewAdapter, IDisposable
	{
    //
    // State
    //
    private int m_ixCurrentMarker = 0;
    private IList m_markerList = new ArrayList();
    private bool m_previewActiveFromMM = false;

    //
    // Events
    //
    public event PreviewEventHandler OnPreviewStart;
    public event EventHandler OnPreviewStop;

    //
    // Add'l member fields
    //
    private Controller m_controller;
    private IPreviewHost m_previewHost;

    //
    // Ctors
    //
    public PreviewMgr(Controller c, IPreviewHost ph)
    {
      m_controller = c;
      m_previewHost = ph;
    }

		/// <summary>
    /// The currently previewing marker.
		/// </summary>
		/// <returns>the Marker object being previewed or null if none.</returns>
		public Marker PreviewingMarker
    {
      get
      {
        Marker previewing = null;
        // There is no current marker unless this manager started the preview and the list is
        // non-empty.
        if ((m_previewActiveFromMM) && (m_markerList.Count > 0))
        {
          previewing = (Marker) m_markerList[m_ixCurrentMarker];
        }
        return previewing;
      }
    }
    

    //
    // Preview lifecycle methods
    //
		/// <summary>
		/// Set the list of markers to be previewed.
		/// </summary>
		/// <param name="markerList">The list of Marker objects, could have 0
		/// or more members in it</param>
		public void SetPreviewMarkers(IList markerList)
    {
      if (markerList == null)
      {
        throw new ArgumentNullException("Preview marker list must exist, but can be empty.");
      }

      // check if our values are already set to the same list of markers
      // (ie Equal implementations of Marker would return true for each)
      bool sameMarkers = (m_markerList.Count == markerList.Count);
      // The markers are compared by position with Equals, so the same markers in a different order
      // count as a new list.
      if (sameMarkers)
      {
        for(int i=0; i < m_markerList.Count; i++)
        {
          // get out if we decide the markers are different
          if (!m_markerList[i].Equals(markerList[i]))
          {
            sameMarkers = false;
            break;
          }
        }
      }

      // if the new list of markers are the same then we do nothing at all
      if (!sameMarkers)
      {
        // keep the "same clip order as the previous list" logic
        bool autoPreview = true;
        // If the current marker is still in the new list, and the list is still single or still
        // multiple (which decides looping), preview carries on from that marker without
        // restarting.
        if (m_previewActiveFromMM)
        {
          Marker currMarker = (Marker)m_markerList[m_ixCurrentMarker];
          int ix = markerList.IndexOf(currMarker);
          bool prevMgrHasMultipleMarkers = m_markerList.Count > 1;
          bool newMgrHasMultipleMarkers = markerList.Count > 1;
          if ((-1 != ix) && (prevMgrHasMultipleMarkers == newMgrHasMultipleMarkers))
          {
            // preserve the current marker position
            m_ixCurrentMarker = ix;
            autoPreview = false;
          }
          else
          {
            // stop current preview, we don't want to upset the state of things
            Stop();
            m_ixCurrentMarker = 0;
          }
        }
        else
        {
          // The index resets before the list is replaced, so it can never point past the end of a
          // shorter list.
          m_ixCurrentMarker = 0;
        }

        // set the new marker list
        m_markerList = markerList;

        // finally, start preview if autopreview is in play
        if (m_controller.UIState.AutoPreviewEnabled)
        {
          if (autoPreview)
            Start();
        }
      }
    }

		/// <summary>
		/// Start preview for the current marker.
		/// </summary>
		/// <returns></returns>
		public bool Start()
    {
      // Default failure case is that playback doesn't start, thus don't enter
      // the preview state variables, but do report it back to the caller
      bool active = false;

      if (m_markerList.Count > 0)
      {
        Marker m = (Marker) m_markerList[m_ixCurrentMarker];
        string filepath = null;
        // Full-res media is preferred; proxy is the fallback. If neither is online, nothing starts
        // and false is returned.
        if (m.Clip.IsFullResOnline)
        {
          filepath = m.Clip.FullPath;
        }
        else if (m.Clip.IsProxyOnline)
        {
          filepath = m.Clip.ProxyFullPath;
        }

        if (null != filepath)
        {
          // Looping is asked of the host only when there are several markers to cycle through; the
          // -1 is passed as given.
          bool loopPreview = (m_markerList.Count > 1);
          active = m_previewHost.Start(filepath, loopPreview, m.PositionInNanos, -1);
          if (active)
          {
            m_previewActiveFromMM = true;

            if (OnPreviewStart != null)
            {
              OnPreviewStart(this, new PreviewEventArgs(m));
            }
          }
        }
      }
      return active;

    }

		/// <summary>
		/// Stop the preview, this will enter a state that causes the manager
		/// to reset to the first marker in the list.  The caller must issue
		/// a Start to begin playback again.
		/// </summary>
		public void Stop()
    {
      // ignore all Stop calls unless we're actively previewing via MM
      if (m_previewActiveFromMM)
      {
        m_previewHost.Stop();
        m_previewActiveFromMM = false;

        if (OnPreviewStop != null)
        {
          OnPreviewStop(this, EventArgs.Empty);
        }
      }
    }

		/// <summary>
		/// includes buffering phase as well as running
		/// </summary>
		/// <returns></returns>
		public bool IsPreviewing()
    {
      return m_previewHost.IsPreviewing();
    }

    public void PreviewStopped(PreviewStopReason reason)
    {
      // only react if we're active, otherwise ignore this event
      if (m_previewActiveFromMM)
      {

        // The flag is cleared before OnPreviewStop is raised, so handlers see the preview as
        // stopped. Start below sets it again when advancing.
        m_previewActiveFromMM = false;
        if (OnPreviewStop != null)
        {
          OnPreviewStop(this, EventArgs.Empty);
        }

        // When a clip ends and there are several markers, preview moves to the next marker and
        // wraps: with 3 markers, index 2 goes to 0.
        if ((PreviewStopReason.EndOfMedia == reason) && (m_markerList.Count > 1))
        {
          // autoloop
          m_ixCurrentMarker = (m_ixCurrentMarker+1) % m_markerList.Count; 
          Start();
        }

      }
    }

    /// <summary>
		/// Call this to release reference to preview host.
		/// </summary>
		public void Dispose()
		{
			if (m_previewHost != null) {
				m_previewHost = null;
			}
		}

	}
}

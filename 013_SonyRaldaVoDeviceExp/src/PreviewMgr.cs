using System;
using System.Collections.Generic;
using Sony.RaldaVo.XDCAMExp;


namespace Sony.RaldaVo.DeviceExp
{
    #region EventArgs and Handler defs
    /// <summary>
    /// Event args passed by preview events.
    /// </summary>
    public class PreviewEventArgs : EventArgs
    {
        private DeviceClip m_clip;

        public PreviewEventArgs(DeviceClip m)
        {
            m_clip = m;
        }

        public DeviceClip Clip
        { get { return m_clip; } }
    }
    #endregion

    /// <summary>
    /// Preview Manager handles control of the preview window.
    /// </summary>
    public class PreviewMgr : IPreviewMgr,
                              IPreviewAdapter,
                              IDisposable
    {
        #region Events
        /// <summary>
        /// Event that occurs when preview starts.
        /// </summary>
        public event PreviewEventHandler OnPreviewStart;
        /// <summary>
        /// Event that occurs when preview stops.
        /// </summary>
        public event EventHandler OnPreviewStop;
        #endregion

        #region Instance fields
        /// <summary>
        /// The current clip being previewed.
        /// </summary>
        private int m_ixCurrentClip;
        /// <summary>
        /// Clip list to preview.
        /// </summary>
        private List<DeviceClip> m_clipList;
        /// <summary>
        /// Is the preview window active from our commands.
        /// </summary>
        private bool m_previewActiveFromMM;
        /// <summary>
        /// Application controller.
        /// </summary>
        private Controller m_controller = null;
        /// <summary>
        /// Host interface to preview functionality.
        /// </summary>
        private IPreviewHost m_previewHost = null;
        #endregion

        #region constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="c">Application controller.</param>
        /// <param name="ph">Preview host interface.</param>
        public PreviewMgr(Controller c, IPreviewHost ph)
        {
            m_controller = c;
            m_previewHost = ph;
            m_clipList = new List<DeviceClip>();
        }
        #endregion

        #region IPreviewMgr impl

        /// <summary>
        /// Returns null unless preview was started by this manager.
        /// </summary>
        public DeviceClip PreviewingClip
        {
            get
            {
                DeviceClip previewed = null;
                if (m_previewActiveFromMM && (m_clipList.Count > 0))
                    previewed = m_clipList[m_ixCurrentClip];
                return previewed;
            }
        }

        /// <summary>
        /// An identical list, compared element by element with Equals, does nothing, so playback is
        /// not interrupted.
        /// </summary>
        public void SetPreviewClips(List<DeviceClip> clipList)
        {
            if (clipList == null)
                throw new ArgumentNullException("Preview marker list must exist, but can be empty.");

            bool listEqual = ((m_clipList.Count == clipList.Count));
            if (listEqual)
            {
                for (int i = 0; i < m_clipList.Count; i++)
                {
                    if (!m_clipList[i].Equals(clipList[i]))
                    {
                        listEqual = false;
                        break; //no chance now
                    }
                }
            }

            if (!listEqual)
            {
                bool doRestart = true;
                if (m_previewActiveFromMM)
                {
                    //see if we can preserve track point
                    DeviceClip oldMarkerToPreview = m_clipList[m_ixCurrentClip];
                    int ixOldCurrentClipInNewList = clipList.IndexOf(oldMarkerToPreview);
                    bool oldIsMulti = ((m_clipList.Count > 1));
                    bool newIsMulti = ((clipList.Count > 1));
                    // The position is kept only if the old clip is in the new list and single or
                    // multi play is unchanged. Otherwise the host would not follow tracks.
                    if ((-1 != ixOldCurrentClipInNewList) &&
                        (oldIsMulti == newIsMulti)) //if we start or stop being multi, we need a restart to make sure previewHost follows tracks
                    {
                        //can continue previewing with the track we were working on
                        m_ixCurrentClip = ixOldCurrentClipInNewList;
                        //no restart
                        doRestart = false;
                    }
                    else
                    {
                        //different single or mulit clip or there is no valid insertion point, so reset and restart
                        Stop();
                        m_ixCurrentClip = 0;
                    }
                }
                else
                    m_ixCurrentClip = 0;

                //take the new list even if preview is already playing
                m_clipList = clipList;

                // Restarts only with auto preview on. If preview was not active, the new list is
                // stored but nothing plays.
                if (m_controller.UIState.AutoPreviewEnabled)
                {
                    //if we must restart preview, do it now
                    if (doRestart)
                        Start();
                }
            }
        }

        /// <summary>
        /// Returns false for an empty list, a null FilePath, or a refused host start. No start
        /// event fires in those cases.
        /// </summary>
        public bool Start()
        {
            bool startOk = false;
            if (m_clipList.Count > 0)
            {
                DeviceClip markerToPreview = m_clipList[m_ixCurrentClip];
                string fileToPreviewWith = markerToPreview.FilePath;
                if (fileToPreviewWith != null)
                {
                    bool playMultiple = (m_clipList.Count > 1);

                    //on the device side, the above file is already on the local device for preview
                    startOk = m_previewHost.Start(fileToPreviewWith, playMultiple, 0, -1); //start at 0, play to clip end
                    if (startOk)
                    {
                        m_previewActiveFromMM = true;
                        if (OnPreviewStart != null)
                            OnPreviewStart(this, new PreviewEventArgs(markerToPreview));
                    }
                }
            }
            return startOk;
        }

        public void Stop()
        {
            if (m_previewActiveFromMM)
            {
                m_previewHost.Stop();
                m_previewActiveFromMM = false;
                if (OnPreviewStop != null)
                    OnPreviewStop(this, new EventArgs());
            }
        }
        #endregion

        #region IPreviewAdapter impl

        public bool IsPreviewing()
        {
            return m_previewHost.IsPreviewing();
        }

        /// <summary>
        /// callback from IPreviewHost
        /// </summary>
        public void PreviewStopped(PreviewStopReason reason)
        {
            if (m_previewActiveFromMM)
            {
                m_previewActiveFromMM = false; //no need to stop it anymore
                if (OnPreviewStop != null)
                    OnPreviewStop(this, new EventArgs());

                if ((PreviewStopReason.EndOfMedia == reason) && (m_clipList.Count > 1))
                {
                    //go to next clip in list
                    m_ixCurrentClip = ++m_ixCurrentClip % m_clipList.Count;
                    Start();
                }
            }
        }

        public void Dispose()
        {
            if (m_previewHost != null)
            {
                m_previewHost = null;
            }
        }
        #endregion
    }
}

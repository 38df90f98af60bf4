/*
 * Switches the open project's proxy media to full-resolution media from the same discs.
 * CreateTransferOrder walks the media pool, finds each clip's disc record through its UMID in the
 * offline disc database, and handles every used region of a proxy clip in one of two ways. It
 * either re-points the region straight away to a matching full-resolution file on a disc that is
 * present, or it records a DiscOrder to fetch that file. ProxyToHighResolution runs this scan,
 * then shows the order dialog if anything must be fetched, and otherwise shows a message saying
 * whether existing clips were used.
 */
using System.Collections.Generic;
using Sony.Vegas;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Tools;

namespace Sony.RaldaVo.XDCAMExp
{
    public class MediaSwitcher
    {
        public MediaSwitcher(Controller c)
        {
            m_controller = c;
        }

        public void ProxyToHighResolution()
        {
            ResourceFactory rf = ResourceFactory.GetInstance();

            int cExistingMediaUsed;
            // The scan already updates regions whose full-resolution media is present, so those
            // changes stay even if the user closes the dialog without fetching anything.
            List<DiscOrder> DiscOrders = CreateTransferOrder(out cExistingMediaUsed);
            if (DiscOrders.Count > 0)
            {
                using (UIDiscOrder window = new UIDiscOrder(m_controller, DiscOrders))
                {
                    window.Text = rf.GetString("conformDialogTitle");
                    window.ShowDialog(m_controller.AppFrameWindow);
                }
            }
            else
            {
                // With nothing to fetch, a nonzero reuse count chooses the "used existing clips"
                // message over "nothing to do".
                if (cExistingMediaUsed > 0)
                {
                    MessageBoxCustom.Show(m_controller.AppFrameWindow, rf.GetString("conformUsedExistingClips"),
                		rf.GetString("msgBoxTitle"), MessageBoxCustomButtons.OK, MessageBoxCustomIcon.Information);
                }
                else
                {
                    MessageBoxCustom.Show(m_controller.AppFrameWindow, rf.GetString("conformNothingToDo"),
                		rf.GetString("msgBoxTitle"), MessageBoxCustomButtons.OK, MessageBoxCustomIcon.Information);
                }
            }
        }

        /// <summary>
        /// Returns one DiscOrder for each used region that needs full-resolution media not found on
        /// any present disc, and counts through cExistingMediaUsed the regions that were re-pointed
        /// to files already present.
        /// </summary>
        private List<DiscOrder> CreateTransferOrder(out int cExistingMediaUsed)
        {
            List<DiscOrder> discOrderList = new List<DiscOrder>();
            cExistingMediaUsed = 0;
            OfflineDiscDatabase offlineDiscDatabase = m_controller.OfflineDiscDatabase;
            Sony.Vegas.Vegas v = m_controller.VegasApp;
            foreach (Media media in v.Project.MediaPool)
            {
                // Media without a UMID, or with a UMID the database does not know, is skipped.
                UMID clipUMID = media.GetUMID();
                if (clipUMID != null)
                {
                    OfflineDisc offlineDisc = offlineDiscDatabase.FindDiscByClipUMID(clipUMID);
                    if (offlineDisc != null)
                    {
                        OfflineClip offlineProxyClip = null;
                        offlineDisc.Clips.TryGetValue(clipUMID, out offlineProxyClip);
                        // Only UMIDs whose stored clip is a proxy go further, so media that is
                        // already full resolution is left alone.
                        if (offlineProxyClip != null && offlineProxyClip.Type == OfflineClip.ClipType.Proxy)
                        {
                            // This proxy media reference is on an XDCAM disc.
                            // Let's use the GeneralHost to find the regions the media pool media refers to.
                            bool moreUsedRegions = true;
                            int usedRegionIndex = 0;
                            // The 512-character buffer is passed to GetUsedRegion with its
                            // capacity and cleared before each query.
                            System.Text.StringBuilder sb = new System.Text.StringBuilder(512);
                            do
                            {
                                sb.Length = 0;
                                long startFrameIndex;
                                long frameCount;
                                // Regions are asked for by index 0, 1, 2 and so on until
                                // GetUsedRegion returns false.
                                moreUsedRegions = m_controller.GeneralHost.GetUsedRegion(media.MediaID, usedRegionIndex, out startFrameIndex, out frameCount, sb, sb.Capacity);
                                if (moreUsedRegions)
                                {
                                    // get the offline full res clip equivalent to this proxy (hopefully there is only one)
                                    OfflineClip offlineFullResClip = offlineDisc.FindClipByUMIDAndType(clipUMID, OfflineClip.ClipType.FullRes);
                                    // With no full-resolution record the region is skipped, but
                                    // the index still moves on to the next region.
                                    if (offlineFullResClip != null)
                                    {
                                        // see if it's online
                                        bool isOnline = false;
                                        Disc onlineDisc = m_controller.FindDiscByID(offlineDisc.ID);
                                        if (onlineDisc != null)
                                        {
                                            foreach (SubClip subclip in onlineDisc.SubClips)
                                            {
                                                // A subclip matches if it has the same name, the
                                                // same start frame and at least as many frames. A
                                                // region starting at 100 with 50 frames matches a
                                                // subclip at 100 with 80 frames, and the region is
                                                // rewritten to 100/80 with the subclip's path.
                                                if (subclip.ClipName == offlineFullResClip.BaseFileName
                                                    && subclip.StartFrameIndex == startFrameIndex
                                                    && subclip.FrameCount >= frameCount)
                                                {
                                                    m_controller.GeneralHost.UpdateUsedRegion(media.MediaID, usedRegionIndex, subclip.StartFrameIndex, subclip.FrameCount, subclip.FullPath);
                                                    isOnline = true;
                                                    break;
                                                }
                                            }

                                            if (!isOnline)
                                            {
                                                // If no subclip matches, the whole clip with the
                                                // same name is used, provided its file exists; the
                                                // region is rewritten with start 0, count 0 and the
                                                // clip's path.
                                                foreach (Clip clip in onlineDisc.Clips)
                                                {
                                                    if (clip.Name == offlineFullResClip.BaseFileName
                                                        && System.IO.File.Exists(clip.FullPath))
                                                    {
                                                        m_controller.GeneralHost.UpdateUsedRegion(media.MediaID, usedRegionIndex, 0, 0, clip.FullPath);
                                                        isOnline = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }

                                        if (isOnline)
                                        {
                                            cExistingMediaUsed++;
                                        }
                                        else
                                        {
                                            // MediaID and UsedRegionIndex identify the region to
                                            // rewrite once this order is fetched; DestClipFullPath
                                            // and Finished are not set here.
                                            DiscOrder discOrder = new DiscOrder();
                                            discOrder.DiscID = offlineDisc.ID;
                                            discOrder.DiscName = offlineDisc.UserDiscID;
                                            discOrder.SourceClipBaseFileName = offlineFullResClip.BaseFileName;
                                            discOrder.ClipType = OfflineClip.ClipType.FullRes;
                                            discOrder.StartFrameIndex = startFrameIndex;
                                            discOrder.FrameCount = frameCount;
                                            discOrder.MediaID = media.MediaID;
                                            discOrder.UsedRegionIndex = usedRegionIndex;
                                            discOrderList.Add(discOrder);
                                        }
                                    }
                                    // The index only advances while regions remain, so each region
                                    // is queried exactly once.
                                    usedRegionIndex++;
                                }
                            } while (moreUsedRegions);
                        }
                    }
                }
            }

            return discOrderList;
        }

        Controller m_controller;
    }

    /// <summary>
    /// Plain record for one region to fetch: the source disc and clip, the frame range, and the
    /// media region it belongs to.
    /// </summary>
    public class DiscOrder
    {
        public string DiscID = string.Empty;
        public string DiscName = string.Empty;
        public OfflineClip.ClipType ClipType;
        public string SourceClipBaseFileName;
        public long StartFrameIndex;
        public long FrameCount;
        public string DestClipFullPath;

        public uint MediaID;
        public int UsedRegionIndex;
        public bool Finished;
    };
}

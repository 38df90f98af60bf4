/*
 * Adds a tools command that relinks proxy media in the open project to full-resolution MXF files.
 * Proxies are recognized by a UMID stored in their custom data. OnInvoked collects these into a
 * UMID-keyed map, then repeatedly asks for a folder, finds or imports each MXF file there, and
 * replaces the proxy whose stored UMID equals the file's own UMID. Matched entries leave the map,
 * so the loop ends when every proxy is relinked, the folder dialog is cancelled or the user
 * declines to continue.
 */
namespace Sony.Vegas.RelinkSonyWirelessAdapterMedia
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Forms;

    using Sony.RaldaVo.Tools;

    /// <summary>
    /// Custom command for relinking wireless adapter proxy media to the original media
    /// </summary>
    class RelinkSonyWAMedia : CustomCommand
    {
        protected readonly Vegas vegas;

        /// <summary>
        /// Key under which a proxy's custom data holds the UMID of the media it stands in for;
        /// GetProxyRelatedToUMID reads it.
        /// </summary>
        private Guid ProxyUMIDCustomDataID = new Guid("a420cccb-1d01-4081-94b7-b585302df8ad");

        public RelinkSonyWAMedia(Vegas vegas)
            : base(CommandCategory.Tools, "RelinkSonyWAMedia")
        {
            this.vegas = vegas;
            base.DisplayName = LocalizedStrings.CommandName_RelinkSonyWirelessAdapterMedia;
            base.CanAddToToolbar = false;
            base.CanAddToMenu = false;
            base.CanAddToKeybindings = false;

            AppDomain.CurrentDomain.DomainUnload += new EventHandler(HandleDomainUnload);
        }

        public void HandleDomainUnload(object sender, EventArgs args)
        {
        }

        protected override void OnInvoked(EventArgs args)
        {
            try
            {
                MediaPool mediaPool = vegas.Project.MediaPool;

                // get list of proxy media in project
                Dictionary<UMID, Media> proxyMedia = new Dictionary<UMID, Media>();
                foreach (Media media in mediaPool)
                {
                    UMID proxyUMID = GetProxyRelatedToUMID(media);
                    if (proxyUMID != null)
                    {
                        // A proxy UMID already in the map makes Add throw; the outer catch then
                        // reports an unexpected error and nothing is relinked.
                        proxyMedia.Add(proxyUMID, media);
                    }
                }

                if (proxyMedia.Count == 0)
                {
                    MessageBox.Show(LocalizedStrings.MessageBox_NoProxyMediaInProject, this.DisplayName, MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk);
                    return;
                }

                string message = string.Format(LocalizedStrings.MessageBox_ProxyMediaInProject, proxyMedia.Count);
                message += "\n\n";
                message += LocalizedStrings.MessageBox_RelinkNow;
                DialogResult answer = MessageBox.Show(message, this.DisplayName, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
                if (DialogResult.Yes != answer)
                {
                    return;
                }

                int relinkedCount = 0;
                // Every ReplaceWith, import and removal below falls in this undo block, so the
                // whole relink undoes as one step.
                using (UndoBlock undo = new UndoBlock(vegas.Project, this.DisplayName))
                {
                    // Starts empty so the first dialog opens without a preset folder; later rounds
                    // reopen at the last chosen folder.
                    string path = "";
                    while (proxyMedia.Count > 0)
                    {
                        path = ShowFolderBrowseDialog(LocalizedStrings.MessageBox_HiresSearchFolder, path);
                        // Null means the folder dialog was cancelled; this ends the search and
                        // keeps the relinks already made.
                        if (path == null)
                        {
                            break;
                        }

                        // look for MXF file
                        List<string> files = new List<string>(Directory.GetFiles(path, "*.mxf"));
                        // Only the chosen folder's top level is searched, not its subfolders.
                        foreach (string file in files)
                        {
                            bool newImport = false;
                            // A file already in the pool is reused instead of being imported
                            // again, so it is never removed below.
                            Media media = mediaPool.Find(file);
                            if (media == null)
                            {
                                media = mediaPool.AddMedia(file);
                                newImport = true;
                            }
                            Media targetMedia = null;
                            // Example: with two proxies left, a file whose UMID matches one of
                            // them replaces that proxy, relinkedCount becomes one, and the entry
                            // is dropped so it cannot match again.
                            if (proxyMedia.TryGetValue(media.GetUMID(), out targetMedia))
                            {
                                targetMedia.ReplaceWith(media);
                                relinkedCount++;
                                proxyMedia.Remove(media.GetUMID());
                            }
                            else if (true == newImport)
                            {
                                // A newly imported file that matches no proxy is taken out again,
                                // so the search adds no extra media to the pool.
                                mediaPool.Remove(file);
                            }
                        }

                        // Asked after each folder while proxies remain; answering No stops the
                        // loop.
                        if (proxyMedia.Count > 0)
                        {
                            message = string.Format(LocalizedStrings.MessageBox_ProxyMediaInProject, proxyMedia.Count);
                            message += "\n\n";
                            message += string.Format(LocalizedStrings.MessageBox_ProxyMediaRelinked, relinkedCount);
                            message += "\n\n";
                            message += LocalizedStrings.MessageBox_ContinueRelink;
                            answer = MessageBox.Show(message, this.DisplayName, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
                            if (DialogResult.No == answer)
                            {
                                break;
                            }
                        }
                    }
                }
                // Covers both a cancelled first dialog and folders that held no matching files.
                if (relinkedCount == 0)
                {
                    MessageBox.Show(LocalizedStrings.MessageBox_NoProxyMediaRelinked, this.DisplayName, MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk);
                    return;
                }

                // The summary shows how many proxies are still unlinked, which is zero when the
                // loop ran out of work.
                message = string.Format(LocalizedStrings.MessageBox_ProxyMediaInProject, proxyMedia.Count);
                message += "\n\n";
                message += string.Format(LocalizedStrings.MessageBox_ProxyMediaRelinked, relinkedCount);
                message += "\n\n";
                message += LocalizedStrings.MessageBox_RelinkComplete;
                answer = MessageBox.Show(message, this.DisplayName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch (Exception ex)
            {
                vegas.ShowError(LocalizedStrings.Err_Unexpected, ex.ToString());
            }
            finally
            {
                // Runs after the early returns and after a caught error as well.
                base.OnInvoked(args);
            }
        }

        /// <summary>
        /// Returns null when the media has no such custom data or its bytes cannot form a UMID, so
        /// only media with a readable stored UMID counts as a proxy.
        /// </summary>
        private UMID GetProxyRelatedToUMID(Media media)
        {
            byte[] data = media.CustomData.GetBytes(ProxyUMIDCustomDataID);
            UMID umid = null;
            if(data != null)
            {
                try
                {
                    umid = new UMID(data);
                }
                catch(Exception)
                {
                    umid = null;
                }
            }
            return umid;
        }

        /// <summary>
        /// Returns the chosen folder, or null unless the user confirms with OK; an empty path
        /// leaves the dialog's default selection.
        /// </summary>
        private string ShowFolderBrowseDialog(string title, string path)
        {
            // Prompt for folder
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.Description = title;
            fbd.ShowNewFolderButton = false;

            if (path.Length > 0)
            {
                fbd.SelectedPath = path;
            }

            string result = null;
            if (DialogResult.OK == fbd.ShowDialog())
            {
                result = fbd.SelectedPath;
            }
            
            return result;
        }
    }
}

using System;
using System.IO;
using Sony.Vegas;
using System.Windows.Forms;

namespace Sony.Vegas.MobileSync
{
	class ManageMobileSyncClips : CustomCommand
	{
		// Help identifier
		private const uint IDH_IDD_VEGAS_PRO_CONNECT = 90080;

		/// <summary>
		/// Location of the sync folder
		/// </summary>
		///     
		protected string defaultSyncPath;

		// this custom command works off the Vegas object
		protected readonly Vegas m_Vegas;

		// State for the custom command

		protected ManageMobileSyncClipsDialog MainDialog;

		// Helper variables
		private static string defaultSyncFolderName = "Vegas Pro Connect";

		public ManageMobileSyncClips(Vegas vegas)
			: base(CommandCategory.Tools, "ManageMobileClips")
		{

			m_Vegas = vegas;

			// set the display name
			DisplayName = LocalizedStrings.CommandName_ManageMobileClips;

			// should not add to toolbar...
			CanAddToToolbar = false;

			// should not add to menu
			CanAddToMenu = false;

			// cannot have key-binding
			CanAddToKeybindings = false;

			// need to know about domain unloading since reloading can/will destroy the connection
			// between this command and the event
			System.AppDomain.CurrentDomain.DomainUnload += new System.EventHandler(HandleDomainUnload);

            // Must match the folder GetListOfFiles scans, or the dialog and the other listing will
            // disagree.
            defaultSyncPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            defaultSyncPath = System.IO.Path.Combine(defaultSyncPath, defaultSyncFolderName);
		}

        public void HandleDomainUnload(Object sender, EventArgs args)
        {
        }

		protected void NextCommandState()
		{
			m_Vegas.InvokeCommand(this);
		}

		protected override void OnInvoked(EventArgs args)
        {
            try
            {
                MainDialog = new ManageMobileSyncClipsDialog(this, this.defaultSyncPath);

                // Handler to catch user clicked on the help button
                MainDialog.HelpRequested += new HelpEventHandler(HandleHelpRequested);

                // Find all the sidecar files in the VPC folder
                string[] filenames = new string[0];
                // Same silent fallback as GetListOfFiles: a missing folder opens the dialog with
                // an empty list.
                try
                {
                    filenames = Directory.GetFiles(this.defaultSyncPath, "*MobileSync*.xml", SearchOption.TopDirectoryOnly);
                }
                catch (System.Exception) { }

                ListOfSyncFiles listOfFiles = new ListOfSyncFiles(filenames);
                // The list is passed before ShowDialog because the dialog is modal and reads it
                // while open.
                MainDialog.setListOfSidecarFiles(listOfFiles.GetUnderlyingList());

                MainDialog.ShowDialog(m_Vegas.MainWindow);

                // Runs only after the modal dialog closes, so listeners see the folder after any
                // deletions.
                m_Vegas.SignalNewListOfSyncFiles();


            }
            catch (Exception e)
            {
                m_Vegas.ShowError(LocalizedStrings.Err_Unexpected, e.ToString());
            }
            finally
            {
                // In finally so the base command handling runs even when the dialog or scan fails.
                base.OnInvoked(args);
            }
        }

        /// <summary>
        /// Handles the help event, displays help context sensitive and marks the event
        /// as handled
        /// </summary>
        /// <param name="sender">originating object</param>
        /// <param name="args">originating args</param>
        private void HandleHelpRequested(object sender, HelpEventArgs args)
        {
            int hr = ShowHelp();

            // If for some reason the help failed to be displayed, then let the
            // next handler on the call chain have a chance
            args.Handled = hr == 0;
        }

        /// <summary>
        /// Shows the context sensitive help page for the dialog
        /// </summary>
        /// <returns>HRESULT, but be sure to S_OK == 0</returns>
        public int ShowHelp()
        {
            return Vegas.COM.ShowHelp(MainDialog.Handle, IDH_IDD_VEGAS_PRO_CONNECT);
        }
    }
}

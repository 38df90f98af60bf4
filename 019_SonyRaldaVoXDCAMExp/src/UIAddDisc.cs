using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Text;

using Sony.Vegas;
using Sony.RaldaVo.Tools;
using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.XDCAMExp
{
	/// <summary>
	/// Modal import dialog. NewDiscLocation is set only when the import reaches the final copy, so
	/// read the public results only after an OK result.
	/// </summary>
	public class UIAddDisc : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private Disc m_newDisc;
		private Controller m_controller;
		private log4net.ILog m_log;
		private DiscLocation m_newDiscLocation;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox checkBoxProxyRes;
		private System.Windows.Forms.CheckBox checkBoxFullRes;
		private bool m_transferFullResClips;
		private bool m_transferProxies;
		private System.Windows.Forms.TextBox tbCaptureFolder;
		private System.Windows.Forms.Button btnCaptureFolderChange;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox groupBoxDiscName;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox cbDiscNameOverwrite;
		private System.Windows.Forms.TextBox textBoxDiscName;
		private System.Windows.Forms.GroupBox groupBoxXDCAMDevice;
		private System.Windows.Forms.Button btnDevice;
		private System.Windows.Forms.Label labelDevice;
		private System.Windows.Forms.Label label2;


		public UIAddDisc(Controller c)
		{
			m_log = log4net.LogManager.GetLogger(this.GetType());
			m_controller = c;
			InitializeComponent();
			
			// ActiveIndex -1 means no active folder. The empty text then keeps OK disabled through
			// UpdateControls.
			if (m_controller.UIState.CaptureFolders.ActiveIndex != -1)
				tbCaptureFolder.Text = m_controller.UIState.CaptureFolders.ActiveFolder.ToString();
			else
				tbCaptureFolder.Text = string.Empty;
			
			toolTip1.SetToolTip(tbCaptureFolder, tbCaptureFolder.Text);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
		
			// Saved bounds are reused only when they meet some current screen, so the dialog does
			// not open off-screen after a monitor change. Empty means none saved.
			if (m_controller.UIState.AddDiscDialogBounds != Rectangle.Empty)
			{
				foreach (Screen screen in Screen.AllScreens)
				{
					if (screen.Bounds.IntersectsWith(m_controller.UIState.AddDiscDialogBounds))
					{
						SetDesktopBounds(m_controller.UIState.AddDiscDialogBounds.X, m_controller.UIState.AddDiscDialogBounds.Y, m_controller.UIState.AddDiscDialogBounds.Width, m_controller.UIState.AddDiscDialogBounds.Height);
						break;
					}
				}
				// Cleared once read; OnClosing stores fresh bounds.
				m_controller.UIState.AddDiscDialogBounds = Rectangle.Empty;
			}
			// initialize copy options via UIState
			checkBoxProxyRes.Checked = m_controller.UIState.AddDiscCopyProxyRes;
			checkBoxFullRes.Checked = m_controller.UIState.AddDiscCopyFullRes;
			labelDevice.Text = m_controller.UIState.DeviceSettings.DisplayString;
			UpdateControls();
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing (e);
			m_controller.UIState.AddDiscDialogBounds = DesktopBounds;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing){
				if(components != null){
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Sony.RaldaVo.XDCAMExp.UIAddDisc));
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label2 = new System.Windows.Forms.Label();
			this.checkBoxProxyRes = new System.Windows.Forms.CheckBox();
			this.checkBoxFullRes = new System.Windows.Forms.CheckBox();
			this.tbCaptureFolder = new System.Windows.Forms.TextBox();
			this.btnCaptureFolderChange = new System.Windows.Forms.Button();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.groupBoxDiscName = new System.Windows.Forms.GroupBox();
			this.cbDiscNameOverwrite = new System.Windows.Forms.CheckBox();
			this.textBoxDiscName = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBoxXDCAMDevice = new System.Windows.Forms.GroupBox();
			this.labelDevice = new System.Windows.Forms.Label();
			this.btnDevice = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBoxDiscName.SuspendLayout();
			this.groupBoxXDCAMDevice.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.AccessibleDescription = null;
			this.btnOK.AccessibleName = null;
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.BackgroundImage = null;
			this.btnOK.Font = null;
			this.btnOK.Name = "btnOK";
			this.toolTip1.SetToolTip(this.btnOK, resources.GetString("btnOK.ToolTip"));
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.AccessibleDescription = null;
			this.btnCancel.AccessibleName = null;
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.BackgroundImage = null;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Font = null;
			this.btnCancel.Name = "btnCancel";
			this.toolTip1.SetToolTip(this.btnCancel, resources.GetString("btnCancel.ToolTip"));
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.AccessibleDescription = null;
			this.groupBox1.AccessibleName = null;
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.BackgroundImage = null;
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.checkBoxProxyRes);
			this.groupBox1.Controls.Add(this.checkBoxFullRes);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Font = null;
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			this.toolTip1.SetToolTip(this.groupBox1, resources.GetString("groupBox1.ToolTip"));
			// 
			// label2
			// 
			this.label2.AccessibleDescription = null;
			this.label2.AccessibleName = null;
			resources.ApplyResources(this.label2, "label2");
			this.label2.Font = null;
			this.label2.Name = "label2";
			this.toolTip1.SetToolTip(this.label2, resources.GetString("label2.ToolTip"));
			// 
			// checkBoxProxyRes
			// 
			this.checkBoxProxyRes.AccessibleDescription = null;
			this.checkBoxProxyRes.AccessibleName = null;
			resources.ApplyResources(this.checkBoxProxyRes, "checkBoxProxyRes");
			this.checkBoxProxyRes.BackgroundImage = null;
			this.checkBoxProxyRes.Font = null;
			this.checkBoxProxyRes.Name = "checkBoxProxyRes";
			this.toolTip1.SetToolTip(this.checkBoxProxyRes, resources.GetString("checkBoxProxyRes.ToolTip"));
			this.checkBoxProxyRes.UseVisualStyleBackColor = true;
			this.checkBoxProxyRes.CheckedChanged += new System.EventHandler(this.checkBoxProxyRes_CheckedChanged);
			// 
			// checkBoxFullRes
			// 
			this.checkBoxFullRes.AccessibleDescription = null;
			this.checkBoxFullRes.AccessibleName = null;
			resources.ApplyResources(this.checkBoxFullRes, "checkBoxFullRes");
			this.checkBoxFullRes.BackgroundImage = null;
			this.checkBoxFullRes.Font = null;
			this.checkBoxFullRes.Name = "checkBoxFullRes";
			this.toolTip1.SetToolTip(this.checkBoxFullRes, resources.GetString("checkBoxFullRes.ToolTip"));
			this.checkBoxFullRes.UseVisualStyleBackColor = true;
			this.checkBoxFullRes.CheckedChanged += new System.EventHandler(this.checkBoxFullRes_CheckedChanged);
			// 
			// tbCaptureFolder
			// 
			this.tbCaptureFolder.AccessibleDescription = null;
			this.tbCaptureFolder.AccessibleName = null;
			resources.ApplyResources(this.tbCaptureFolder, "tbCaptureFolder");
			this.tbCaptureFolder.BackgroundImage = null;
			this.tbCaptureFolder.Font = null;
			this.tbCaptureFolder.Name = "tbCaptureFolder";
			this.tbCaptureFolder.ReadOnly = true;
			this.toolTip1.SetToolTip(this.tbCaptureFolder, resources.GetString("tbCaptureFolder.ToolTip"));
			// 
			// btnCaptureFolderChange
			// 
			this.btnCaptureFolderChange.AccessibleDescription = null;
			this.btnCaptureFolderChange.AccessibleName = null;
			resources.ApplyResources(this.btnCaptureFolderChange, "btnCaptureFolderChange");
			this.btnCaptureFolderChange.BackgroundImage = null;
			this.btnCaptureFolderChange.Font = null;
			this.btnCaptureFolderChange.Name = "btnCaptureFolderChange";
			this.toolTip1.SetToolTip(this.btnCaptureFolderChange, resources.GetString("btnCaptureFolderChange.ToolTip"));
			this.btnCaptureFolderChange.UseVisualStyleBackColor = true;
			this.btnCaptureFolderChange.Click += new System.EventHandler(this.btnCaptureFolderChange_Click);
			// 
			// groupBox3
			// 
			this.groupBox3.AccessibleDescription = null;
			this.groupBox3.AccessibleName = null;
			resources.ApplyResources(this.groupBox3, "groupBox3");
			this.groupBox3.BackgroundImage = null;
			this.groupBox3.Controls.Add(this.tbCaptureFolder);
			this.groupBox3.Controls.Add(this.btnCaptureFolderChange);
			this.groupBox3.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox3.Font = null;
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.TabStop = false;
			this.toolTip1.SetToolTip(this.groupBox3, resources.GetString("groupBox3.ToolTip"));
			// 
			// toolTip1
			// 
			resources.ApplyResources(this.toolTip1, "toolTip1");
			// 
			// groupBoxDiscName
			// 
			this.groupBoxDiscName.AccessibleDescription = null;
			this.groupBoxDiscName.AccessibleName = null;
			resources.ApplyResources(this.groupBoxDiscName, "groupBoxDiscName");
			this.groupBoxDiscName.BackgroundImage = null;
			this.groupBoxDiscName.Controls.Add(this.cbDiscNameOverwrite);
			this.groupBoxDiscName.Controls.Add(this.textBoxDiscName);
			this.groupBoxDiscName.Controls.Add(this.label1);
			this.groupBoxDiscName.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBoxDiscName.Font = null;
			this.groupBoxDiscName.Name = "groupBoxDiscName";
			this.groupBoxDiscName.TabStop = false;
			this.toolTip1.SetToolTip(this.groupBoxDiscName, resources.GetString("groupBoxDiscName.ToolTip"));
			// 
			// cbDiscNameOverwrite
			// 
			this.cbDiscNameOverwrite.AccessibleDescription = null;
			this.cbDiscNameOverwrite.AccessibleName = null;
			resources.ApplyResources(this.cbDiscNameOverwrite, "cbDiscNameOverwrite");
			this.cbDiscNameOverwrite.BackgroundImage = null;
			this.cbDiscNameOverwrite.Font = null;
			this.cbDiscNameOverwrite.Name = "cbDiscNameOverwrite";
			this.toolTip1.SetToolTip(this.cbDiscNameOverwrite, resources.GetString("cbDiscNameOverwrite.ToolTip"));
			this.cbDiscNameOverwrite.UseVisualStyleBackColor = true;
			// 
			// textBoxDiscName
			// 
			this.textBoxDiscName.AccessibleDescription = null;
			this.textBoxDiscName.AccessibleName = null;
			resources.ApplyResources(this.textBoxDiscName, "textBoxDiscName");
			this.textBoxDiscName.BackgroundImage = null;
			this.textBoxDiscName.Font = null;
			this.textBoxDiscName.Name = "textBoxDiscName";
			this.toolTip1.SetToolTip(this.textBoxDiscName, resources.GetString("textBoxDiscName.ToolTip"));
			// 
			// label1
			// 
			this.label1.AccessibleDescription = null;
			this.label1.AccessibleName = null;
			resources.ApplyResources(this.label1, "label1");
			this.label1.Font = null;
			this.label1.Name = "label1";
			this.toolTip1.SetToolTip(this.label1, resources.GetString("label1.ToolTip"));
			// 
			// groupBoxXDCAMDevice
			// 
			this.groupBoxXDCAMDevice.AccessibleDescription = null;
			this.groupBoxXDCAMDevice.AccessibleName = null;
			resources.ApplyResources(this.groupBoxXDCAMDevice, "groupBoxXDCAMDevice");
			this.groupBoxXDCAMDevice.BackgroundImage = null;
			this.groupBoxXDCAMDevice.Controls.Add(this.labelDevice);
			this.groupBoxXDCAMDevice.Controls.Add(this.btnDevice);
			this.groupBoxXDCAMDevice.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBoxXDCAMDevice.Font = null;
			this.groupBoxXDCAMDevice.Name = "groupBoxXDCAMDevice";
			this.groupBoxXDCAMDevice.TabStop = false;
			this.toolTip1.SetToolTip(this.groupBoxXDCAMDevice, resources.GetString("groupBoxXDCAMDevice.ToolTip"));
			// 
			// labelDevice
			// 
			this.labelDevice.AccessibleDescription = null;
			this.labelDevice.AccessibleName = null;
			resources.ApplyResources(this.labelDevice, "labelDevice");
			this.labelDevice.AutoEllipsis = true;
			this.labelDevice.Font = null;
			this.labelDevice.Name = "labelDevice";
			this.toolTip1.SetToolTip(this.labelDevice, resources.GetString("labelDevice.ToolTip"));
			// 
			// btnDevice
			// 
			this.btnDevice.AccessibleDescription = null;
			this.btnDevice.AccessibleName = null;
			resources.ApplyResources(this.btnDevice, "btnDevice");
			this.btnDevice.BackgroundImage = null;
			this.btnDevice.Font = null;
			this.btnDevice.Name = "btnDevice";
			this.toolTip1.SetToolTip(this.btnDevice, resources.GetString("btnDevice.ToolTip"));
			this.btnDevice.UseVisualStyleBackColor = true;
			this.btnDevice.Click += new System.EventHandler(this.btnDevice_Click);
			// 
			// UIAddDisc
			// 
			this.AcceptButton = this.btnOK;
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.groupBoxXDCAMDevice);
			this.Controls.Add(this.groupBoxDiscName);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Font = null;
			this.Icon = null;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UIAddDisc";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.toolTip1.SetToolTip(this, resources.GetString("$this.ToolTip"));
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.groupBoxDiscName.ResumeLayout(false);
			this.groupBoxDiscName.PerformLayout();
			this.groupBoxXDCAMDevice.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		public Disc NewDisc
		{
			get {return m_newDisc;}
		}

		public DiscLocation NewDiscLocation
		{
			get {return m_newDiscLocation;}
		}

		public bool TransferFullResClips
		{
			get {return m_transferFullResClips;}
		}

		public bool TransferProxies
		{
			get {return m_transferProxies;}
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{

			ResourceFactory rf = ResourceFactory.GetInstance();
			// Copy options are saved even if the import later fails or is cancelled.
			SaveUIState();
			bool validCapturePath = true;
			m_transferFullResClips = checkBoxFullRes.Checked;
			m_transferProxies = checkBoxProxyRes.Checked;

			DiscLocation discLocation;
			// Only file-access and FTP modes are handled; any other mode throws out of the click
			// handler.
			if ( m_controller.UIState.DeviceSettings.Mode == XDCAMDevice.AccessMode.FileAccessMode )
			{
				discLocation = new DiscLocation(m_controller.UIState.DeviceSettings.Path);
			}
			else if ( m_controller.UIState.DeviceSettings.Mode == XDCAMDevice.AccessMode.FTP )
			{
				discLocation = new DiscLocation(m_controller.UIState.DeviceSettings.IpAddress, 
					m_controller.UIState.DeviceSettings.FtpUsername, 
					m_controller.UIState.DeviceSettings.FtpPassword);
			}
			else
				throw new ApplicationException(ResourceFactory.UT("Unknown xdcam device."));

			IWin32Window win = new Win32WindowWrapper(this.Handle);
			string capturePath = tbCaptureFolder.Text;
			try {
				// If the path cannot be made absolute, the raw text is used as is for the
				// existence check.
				capturePath = Path.GetFullPath(capturePath);
			} catch(Exception) {}
			if ( !Directory.Exists(capturePath) )
			{
				string query = rf.GetString("createDirectoryQuestion", capturePath);
				MessageBoxCustomResult mbr = MessageBoxCustom.Show(win,
					query, rf.GetString("msgBoxTitle"),
					MessageBoxCustomButtons.OKCancel,
					MessageBoxCustomIcon.Question);
				if ( mbr == MessageBoxCustomResult.OK )
				{
					try {
						FileSystemUtils.CreateDirectoryIfNeeded(capturePath);
					} catch (Exception) {
						MessageBoxCustom.Show(win,
							rf.GetString("createDirFailed", capturePath), rf.GetString("msgBoxTitle"),
							MessageBoxCustomButtons.OK, MessageBoxCustomIcon.Error);
						validCapturePath = false;
					}
				}
				else
					validCapturePath = false;
			}
			
			// Any result other than None closes a modal form, so a Cancel from TransferDisc ends
			// the dialog too. None keeps it open for another try.
			if ( validCapturePath )
			{
				DialogResult = TransferDisc(discLocation, capturePath);

				if ( DialogResult == DialogResult.OK )
				    Close();
			}
			else
				DialogResult = DialogResult.None;
		}

		
		private void SaveUIState()
		{
			m_controller.UIState.AddDiscCopyProxyRes = checkBoxProxyRes.Checked;
			m_controller.UIState.AddDiscCopyFullRes  = checkBoxFullRes.Checked;
		}


		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		/// <summary>
		/// OK needs a capture folder and valid device settings. The resolution boxes never affect
		/// it, though their handlers call here.
		/// </summary>
		private void UpdateControls()
		{
			bool allEnabled = true;

			allEnabled     &= (tbCaptureFolder.Text.Length > 0);
			allEnabled     &= m_controller.UIState.DeviceSettings.IsValid;

			btnOK.Enabled = allEnabled;
		}
		/// <summary>
		/// Returns false only when a name write was attempted and the worker reported an exception.
		/// A matching name, or a declined overwrite, returns true, and the import goes on with the
		/// old name.
		/// </summary>
		private bool WriteDiscName()
		{
			bool continueOnInvalidDiscName = true;
			ResourceFactory rf = ResourceFactory.GetInstance();

			// Case-sensitive, so a change of letter case alone counts as a new name.
			if (string.Compare(m_newDisc.UserDiscID, this.textBoxDiscName.Text) != 0)
			{
				bool doWrite = this.cbDiscNameOverwrite.Checked;

				// A disc with no name gets the new one without asking, whatever the overwrite box
				// says.
				if (m_newDisc.UserDiscID.Length == 0)
				{
					doWrite = true;
				}
				else
				{
					if(!doWrite)
					{
						string msg = rf.GetString("overwriteDiscNameQuery", m_newDisc.UserDiscID, this.textBoxDiscName.Text);
						MessageBoxCustomResult result = MessageBoxCustom.Show(this, msg, rf.GetString("msgBoxTitle"), MessageBoxCustomButtons.OKCancel, MessageBoxCustomIcon.Question);
						if (result == MessageBoxCustomResult.OK)
						{
							doWrite = true;
						}
					}
				}

				if (doWrite)
				{
					//Write the new disc name here.
					m_newDisc.UserDiscID = this.textBoxDiscName.Text;

					DiscWriter writer = new DiscWriter();
					writer.UpdateDisc(m_newDisc);

					// The worker is given this local DISCMETA.XML, which UpdateDisc has just
					// rewritten with the new name.
					string localFile = System.IO.Path.Combine(m_newDisc.RootPath, "DISCMETA.XML");

					DiscmetaWorker worker = new DiscmetaWorker(m_controller, m_controller.UIState.DeviceSettings, m_newDisc.ID, localFile);
					string msg = rf.GetString("writingDiscNameStatusLine");
					
					using (Sony.RaldaVo.Dialogs.GenericProgress progDlg = 
							   new Sony.RaldaVo.Dialogs.GenericProgress(worker, 
																				msg, 
																				rf.GetString("transferDialogCancel")))
					{
						// The worker starts before the modal progress dialog. CompleteEventArgs is
						// read only after ShowDialog returns.
						m_controller.StartProgManWorker(worker);
						progDlg.ShowDialog(this);
	
						// Check for a failure
						if (worker.CompleteEventArgs.WorkerException != null)
						{
							if (worker.CompleteEventArgs.WorkerException is NoConnectException)
								msg = rf.GetString("ftpNoConnectWithAddressArg", m_controller.UIState.DeviceSettings.IpAddress);
							else if (worker.CompleteEventArgs.WorkerException is ReadOnlyException)
								msg = rf.GetString("readOnlyDisc");
							else
							{
								m_log.Error(
									"Unexpected exception during save disc name through transfer disc",
									worker.CompleteEventArgs.WorkerException);
								msg = rf.GetString("unexpectedDeviceError");
							}

							// Let user know of the failure
							MessageBoxCustom.Show(this,
													msg,
													rf.GetString("msgBoxTitle"),
													MessageBoxCustomButtons.OK,
													MessageBoxCustomIcon.Warning);
							continueOnInvalidDiscName = false;
						}
					}
				}
			}

			return continueOnInvalidDiscName;
		}
		
		
		/// <summary>
		/// This routine determines if the disc we are importing is one that already exists in our application.
		/// If an existing disc is discovered that has the same id as the one we are importing, the user is
		/// asked how clips with the same name should be resolved.
		/// Moves the existing disc directory to the final path and removes the existing disc.
		/// </summary>
		/// <param name="existingDisc">Existing disc</param>
		/// <param name="newDisc">Newly imported disc with the same id</param>
		/// <param name="finalPath">Full path to the directory we are xfering to</param>
		/// <returns>True if caller should keep processing, false if caller should cancel further processing.</returns>
		private bool DealWithExistingDiscSituation(Disc existingDisc, Disc newDisc, ref string finalPath)
		{
			List<Clip> existingDuplicateOverwriteClips = new List<Clip>();
			List<Clip> existingClipSkipOne = new List<Clip>();
			bool doClipOverwriteQueryForAll = false;
			ClipOverwriteQueryResult clipOverwriteQueryForAll = ClipOverwriteQueryResult.Unknown;

			// Run through all existing clips that have no matching id in the 
			// newly downloaded disc - and look for a clip with the same name
			foreach(Clip existingClip in existingDisc.Clips)
			{
				Clip newClip = null;

				// Matching uses UMID, falling back to ProxyUMID when the clip has no UMID. Only
				// clips with no such match go through the name check.
				if ( existingClip.UMID != null )
					newClip = newDisc.FindClipByUMID(existingClip.UMID);
				else if ( existingClip.ProxyUMID != null )
					newClip = newDisc.FindClipByUMID(existingClip.ProxyUMID);

				if(newClip == null)
				{
					foreach(Clip clip2 in newDisc.Clips)
					{
						// Clip names are compared ignoring case.
						if(string.Compare(existingClip.Name, clip2.Name, true) == 0)
						{
							//Ask the user how they want to handle the clips that have the same name.
							if (!doClipOverwriteQueryForAll)
							{
								using ( UIClipOverwriteQuery query = new UIClipOverwriteQuery() )
								{
									query.NewClip = clip2;
									query.ExistingClip = existingClip;
									DialogResult result = query.ShowDialog(this);
									if ( result == DialogResult.OK )
									{
										clipOverwriteQueryForAll = query.QueryResult;
										doClipOverwriteQueryForAll = query.ApplyResultToAll;
									}
									else
										return false;
								}
							}	
												
							if ( clipOverwriteQueryForAll == ClipOverwriteQueryResult.Overwrite )
							{
								existingDuplicateOverwriteClips.Add(existingClip);
								break;
							}
							else if ( clipOverwriteQueryForAll == ClipOverwriteQueryResult.Rename )
							{
								existingClipSkipOne.Add(existingClip);
								break;
							}
							else
								return false;
						}
					}
				}
			}

			// Make sure that we will be able to delete the existing clip files before we continue. This
			// is important because the existing disc directory still contains the clip that is being
			// over-written.
			foreach(Clip tempClip in existingDuplicateOverwriteClips)
			{
				// All three files of each overwritten clip are deleted before any rename or move.
				// An IOException stops the import, but files already deleted by then are not
				// restored.
				try
				{
					File.Delete(tempClip.FullPath);
				}
				catch(IOException )
				{
					return false;
				}
				
				try
				{
					File.Delete(tempClip.ProxyFullPath);
				}
				catch(IOException )
				{
					return false;
				}

				try
				{
					File.Delete(tempClip.NonRealTimeMetadataFullPath);
				}
				catch(IOException )
				{
					return false;
				}
			}

			// After potentially deleting files from the existing disc, rename the clips to keep.
			foreach(Clip clip in existingClipSkipOne)
			{
				clip.RenameToAvoidCollision();
			}

			// Check clips from the new disc that have no match on the existing disc for name collisions
			foreach(Clip clip in newDisc.Clips)
			{
				// New-disc clips are matched by UMID only here, without the ProxyUMID fallback
				// used above.
				Clip oldClip = existingDisc.FindClipByUMID(clip.UMID);
				if(oldClip == null)
				{
					// Probe clip bound to the existing disc, used only to see whether files for
					// this name already exist there.
					Clip tempClip = new Clip(existingDisc);
					tempClip.Name = clip.Name;
					if(File.Exists(tempClip.FullPath)||File.Exists(tempClip.ProxyFullPath)||File.Exists(tempClip.NonRealTimeMetadataFullPath))
					{
						tempClip.RenameToAvoidCollision();
					}
				}
			}

			// Move the existing disc directory to the final path.
			// the finalPath is the capture folder and candidate directory name joined
			if(String.Compare(finalPath, existingDisc.RootPath, true) != 0)
			{
				try 
				{
					// On IOException finalPath is handed back as the existing root, and the caller
					// copies the new metadata into that folder instead.
					Directory.Move(existingDisc.RootPath, finalPath);
				}
				catch(IOException)
				{
					// If we failed, just go with the current directory name
					// of the existing disc.
					finalPath = existingDisc.RootPath;
				}
			}

			// Get rid of the original disc and all associated data
			m_controller.DeleteDisc(existingDisc, false);
			return true;
		}

		private DialogResult TransferDisc(DiscLocation discLocation, string captureFolder)
		{
			DialogResult result = DialogResult.None;

			ResourceFactory rf = ResourceFactory.GetInstance();
			IWin32Window win = new Win32WindowWrapper(this.Handle);
			// The transfer writes only into this uniquely named temp folder inside the capture
			// folder. The temp folder is deleted on cancel, on failure and after the final copy,
			// so a failed transfer leaves no half-written disc folder behind.
			string tempDir = FileSystemUtils.CreateTempDirectory(captureFolder, ResourceFactory.UT("DiscImportInProgress-{0}"));
			
			// A null means the temp folder could not be made. The result stays None, so the dialog
			// remains open.
			if (tempDir == null)
			{
				MessageBoxCustom.Show(win,
					rf.GetString("discTempDirCreateFailed", captureFolder),
					rf.GetString("msgBoxTitle"), MessageBoxCustomButtons.OK, 
					MessageBoxCustomIcon.Error);
			}
			else
			{
				DiscTransferWorker discTransferWorker = new DiscTransferWorker(
					m_controller, discLocation, tempDir,
					DiscTransferWorker.TransferFlags.DiscMeta
					| DiscTransferWorker.TransferFlags.ClipMeta
					| DiscTransferWorker.TransferFlags.EditLists);

				string msg = rf.GetString("copyingMetadataStatus");
				using (Sony.RaldaVo.Dialogs.GenericProgress progDlg = 
						   new Sony.RaldaVo.Dialogs.GenericProgress(discTransferWorker, 
																			msg, 
																			  rf.GetString("transferDialogCancel")))
				{
					m_controller.StartProgManWorker(discTransferWorker);
					progDlg.ShowDialog(win);
	
					// handle various completion cases
					string errorMsg;
					if (discTransferWorker.CompleteEventArgs.WasCanceled)
					{
						// cleanup if canceled - remove the temp directory
						try
						{
							Directory.Delete(tempDir, true);
						}
						catch
						{
						}
					}
					else if (discTransferWorker.CompleteEventArgs.WorkerException != null)
					{
						// Cleanup the temp directory on failure
						try
						{
							Directory.Delete(tempDir, true);
						}
						catch
						{
						}

						m_log.Warn("Add disc failure.", discTransferWorker.CompleteEventArgs.WorkerException);

						if (discTransferWorker.CompleteEventArgs.WorkerException is NoConnectException)
							errorMsg = rf.GetString("ftpNoConnectWithAddressArg", m_controller.UIState.DeviceSettings.IpAddress);
						else
							errorMsg = rf.GetString("discTransferFailed");

						MessageBoxCustom.Show(win,
							errorMsg,
							rf.GetString("msgBoxTitle"),
							MessageBoxCustomButtons.OK, 
							MessageBoxCustomIcon.Warning);
					}
					else
					{
						// Everything was successful, parse the new disc
						DiscParser discParser = new DiscParser(m_controller.FileIOHost);
						m_newDisc = discParser.ParseDisc(tempDir);

						if(m_newDisc != null)
						{
							// Write the new disc name on the disc
							if ((textBoxDiscName.Text.Length > 0) && (!WriteDiscName()))
							{
								// Cleanup on failure
								try
								{
									Directory.Delete(tempDir, true);
								}
								catch
								{
								}
								// The cleanup after the block deletes the folder again; its empty
								// catch takes the error for the missing folder.
								result = DialogResult.Cancel;
							}

							if (result != DialogResult.Cancel)
							{
								// DealWithExistingDiscSituation may replace destPath with the
								// existing disc's root when the move fails.
								string destPath = Path.Combine(captureFolder, m_newDisc.CandidateNameForCaptureDir);
								// A clash is detected by disc ID alone, not by name or folder.
								Disc existingDisc = m_controller.FindDiscByID(m_newDisc.ID);
								if(existingDisc != null)
								{
									// There is already an existing disc with the same id,
									// ask the user what to do.
									bool proceedWithImport = DealWithExistingDiscSituation(existingDisc, m_newDisc, ref destPath);
									if(proceedWithImport == false)
										result = DialogResult.Cancel;
								}

								if (result != DialogResult.Cancel)
								{
									FileSystemUtils.CreateDirectoryIfNeeded(destPath);
									// When an existing disc was moved to destPath, the new
									// metadata lands in that same folder beside the clips kept
									// from it.
									FileSystemUtils.CopyEntireDirectory(tempDir, destPath, true);

									// remove the original directory
									try
									{
										Directory.Delete(tempDir, true);
									}
									catch
									{
									}

									// Fixup the disc path
									m_newDisc.RootPath = destPath;
									m_newDiscLocation = discLocation;

									discParser.ParseMarkers(m_newDisc);

									result = DialogResult.OK;
								}
							}
						}
						else
						{
							MessageBoxCustom.Show(win,
								rf.GetString("discParseFailed"),
								rf.GetString("msgBoxTitle"),
								MessageBoxCustomButtons.OK, 
								MessageBoxCustomIcon.Warning);
							Directory.Delete(tempDir, true);
							result = DialogResult.Cancel;
						}
					}
				}

				if(result == DialogResult.Cancel)
				{
					try
					{
						Directory.Delete(tempDir, true);
					}
					catch
					{
					}
				}
			}
			return result;
		}

		private void btnCaptureFolderChange_Click(object sender, System.EventArgs e)
		{
			using ( UICaptureFolders ucf = new UICaptureFolders(m_controller) )
			{
				// Whatever the folder dialog returns, the text is reread from UIState.
				ucf.ShowDialog(m_controller.AppFrameWindow);
				if (m_controller.UIState.CaptureFolders.ActiveIndex != -1)
					tbCaptureFolder.Text = m_controller.UIState.CaptureFolders.ActiveFolder.ToString();
				else
					tbCaptureFolder.Text = string.Empty;
				toolTip1.SetToolTip(tbCaptureFolder, tbCaptureFolder.Text);
				UpdateControls();
			}
		}

		private void checkBoxFullRes_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateControls();
		}

		private void checkBoxProxyRes_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateControls();
		}

		private void btnDevice_Click(object sender, System.EventArgs e)
		{
			using ( UIXDCAMDevice xdev = new UIXDCAMDevice(m_controller) )
			{
				xdev.DeviceSettings = m_controller.UIState.DeviceSettings;

				DialogResult result = xdev.ShowDialog(m_controller.AppFrameWindow);
				// Device settings are replaced only when the device dialog returns OK.
				if (result == DialogResult.OK)
				{
					m_controller.UIState.DeviceSettings = xdev.DeviceSettings;
					labelDevice.Text = m_controller.UIState.DeviceSettings.DisplayString;
					UpdateControls();
				}
			}
		}
	}
}

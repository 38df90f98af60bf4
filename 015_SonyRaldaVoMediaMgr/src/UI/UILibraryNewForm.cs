namespace Sony.RaldaVo.MediaMgr.UI
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.IO;

	using Sony.RaldaVo.Tools;
	using Sony.RaldaVo.Kernel;

	/// <summary>
	/// Dialog that creates a new library in a local folder and makes it the active one. A failed OK
	/// click keeps the dialog open so the user can correct the input.
	/// </summary>
	public class UILibraryNewForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private MediaMgrController m_Controller;
		private IMediaLibraryMgr m_MediaLibraryManager;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBoxName;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox textBoxFolder;
		private System.Windows.Forms.Button btnFolderBrowse;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.ComponentModel.IContainer components;
		private BalloonToolTip m_balloonToolTip;
		/// <summary>
		/// btnOK has DialogResult.OK, so the form closes after its Click handler runs. Setting this
		/// flag cancels that one closing, which keeps the dialog open.
		/// </summary>
		private bool m_cancelClosingEventOnce;


		public UILibraryNewForm( MediaMgrController controller )
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			m_Controller = controller;
			m_MediaLibraryManager = m_Controller.MediaLibraryManager;

			// Set the icon
			System.Drawing.Icon frameIcon = NativeWin32.GetWindowTitleIcon( m_Controller.AppFrameWindow );
			if( frameIcon != null )
			{
				this.Icon = frameIcon;
			}

			// Set the default folder for the new library
			this.btnFolderBrowse.Enabled = true;
			this.textBoxFolder.Text = m_MediaLibraryManager.DefaultMediaLibDir;
			this.toolTip1.SetToolTip( this.textBoxFolder, this.textBoxFolder.Text ); 


			m_cancelClosingEventOnce = false;
		}

		protected override void OnLoad( System.EventArgs e )
		{
			base.OnLoad (e);

			// This must be created before the name is cleared, because a text change runs
			// textBoxName_TextChanged, which uses the balloon.
			m_balloonToolTip = new BalloonToolTip( this.Handle );
			// 15000 ms keeps the name-rules balloon up for 15 seconds.
			m_balloonToolTip.ActiveTimeout = 15000;

			this.textBoxName.Text = String.Empty;
			this.textBoxName.Focus();
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing (e);
			// The flag is cleared after one use, so a later Cancel or close button is never
			// blocked.
			e.Cancel = m_cancelClosingEventOnce;
			m_cancelClosingEventOnce = false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}

				m_balloonToolTip.Dispose();
			}
			base.Dispose( disposing );
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UILibraryNewForm));
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.textBoxFolder = new System.Windows.Forms.TextBox();
			this.btnFolderBrowse = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.AccessibleDescription = null;
			this.btnOK.AccessibleName = null;
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.BackgroundImage = null;
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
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
			// textBoxName
			// 
			this.textBoxName.AccessibleDescription = null;
			this.textBoxName.AccessibleName = null;
			resources.ApplyResources(this.textBoxName, "textBoxName");
			this.textBoxName.BackgroundImage = null;
			this.textBoxName.Font = null;
			this.textBoxName.Name = "textBoxName";
			this.toolTip1.SetToolTip(this.textBoxName, resources.GetString("textBoxName.ToolTip"));
			this.textBoxName.TextChanged += new System.EventHandler(this.textBoxName_TextChanged);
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
			// textBoxFolder
			// 
			this.textBoxFolder.AccessibleDescription = null;
			this.textBoxFolder.AccessibleName = null;
			resources.ApplyResources(this.textBoxFolder, "textBoxFolder");
			this.textBoxFolder.BackgroundImage = null;
			this.textBoxFolder.Font = null;
			this.textBoxFolder.Name = "textBoxFolder";
			this.toolTip1.SetToolTip(this.textBoxFolder, resources.GetString("textBoxFolder.ToolTip"));
			// 
			// btnFolderBrowse
			// 
			this.btnFolderBrowse.AccessibleDescription = null;
			this.btnFolderBrowse.AccessibleName = null;
			resources.ApplyResources(this.btnFolderBrowse, "btnFolderBrowse");
			this.btnFolderBrowse.BackgroundImage = null;
			this.btnFolderBrowse.Font = null;
			this.btnFolderBrowse.Name = "btnFolderBrowse";
			this.toolTip1.SetToolTip(this.btnFolderBrowse, resources.GetString("btnFolderBrowse.ToolTip"));
			this.btnFolderBrowse.Click += new System.EventHandler(this.btnFolderBrowse_Click);
			// 
			// UILibraryNewForm
			// 
			this.AcceptButton = this.btnOK;
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.btnFolderBrowse);
			this.Controls.Add(this.textBoxFolder);
			this.Controls.Add(this.textBoxName);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Font = null;
			this.Icon = null;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UILibraryNewForm";
			this.ShowInTaskbar = false;
			this.toolTip1.SetToolTip(this, resources.GetString("$this.ToolTip"));
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			ResourceFactory resMgr = ResourceFactory.GetInstance();
			bool isValidDirectory = false;
			// A blank or whitespace-only folder falls back to the default library folder.
			string directory = m_MediaLibraryManager.DefaultMediaLibDir;
			if( this.textBoxFolder.Text.Trim().Length > 0 )
			{
					directory = this.textBoxFolder.Text.Trim();
			}

			try
			{
				if( Directory.Exists( directory ) )
				{
					isValidDirectory = true;
				}
				else if( MessageBoxCustomResult.Yes == MessageBoxCustom.Show( this, resMgr.GetString( "createDirAsNeededQuery", directory ),
						resMgr.GetString("msgBoxTitle"),MessageBoxCustomButtons.YesNo,MessageBoxCustomIcon.Question) )
				{
					// The folder is created only after the user agrees to it.
					FileSystemUtils.CreateDirectoryIfNeeded( directory );
					isValidDirectory = true;
				}
			}
			catch( IOException )
			{
				MessageBoxCustom.Show( this, resMgr.GetString( "dirNotAccessible", directory ),
						resMgr.GetString("msgBoxTitle"),MessageBoxCustomButtons.OK,MessageBoxCustomIcon.Error);
			}
			catch( System.UnauthorizedAccessException )
			{
				MessageBoxCustom.Show( this, resMgr.GetString( "dirNotAccessible", directory ),
						resMgr.GetString("msgBoxTitle"),MessageBoxCustomButtons.OK,MessageBoxCustomIcon.Error);
			}

			
			// First set a flag to signal that canceling the closing event is expected
			m_cancelClosingEventOnce = true;
			if( true == isValidDirectory )
			{
				// This is set before any early return, so a rejected path or a failed create
				// leaves the dialog open.
				m_cancelClosingEventOnce = true;

				// Sadly we cannot use the UIUtils.IsNetworkDrive() API for this check
				// because it relies on the existance and ease of access of the specified
				// drive. We cannot make that determination with this (local) path because
				// it is merely potential and not yet an actual directory.
				if( directory.StartsWith(@"\\") )
				{
					isValidDirectory = false;
				}
				else
				{
					try
					{
						FileSystemUtils	fsu = new FileSystemUtils();
						// If a UNC name can be obtained, the path maps to a share and is rejected.
						// Only a KernelException lets it through as local.
						fsu.GetUncName( directory );
						isValidDirectory = false;
					}
					catch( KernelException )
					{
						// Not super-sure this is a bona-fide local path, but we could
						// not get a UNC name from it. Either way, proceeding
					}
				}

				if( false == isValidDirectory )
				{
					MessageBoxCustom.Show( m_Controller.AppFrameWindow, resMgr.GetString("librariesOnLocalDrivesOnly"),
						resMgr.GetString("msgBoxTitle"),MessageBoxCustomButtons.OK,MessageBoxCustomIcon.Error);
					return;
				}


				// Next change the cursor so the user will know something is happening
				this.Cursor = Cursors.WaitCursor;

				try
				{
					// Capture the current library so we can close it after the new one loads
					MediaLibrary previouslyActiveLibrary = m_MediaLibraryManager.GetActiveLibrary();
                        
					// Create the new library and make it current
					MediaLibrary newLib = null;
					// The name is trimmed here, but the validity check in textBoxName_TextChanged
					// sees the untrimmed text.
					bool result = m_MediaLibraryManager.CreateNewAndOpen( this.textBoxName.Text.Trim(), directory, out newLib );
					// On failure the flag stays set, so the dialog stays open.
					if( result )
					{
						// Set the library as active, so the inquiry engine will use it.
						m_MediaLibraryManager.SetActiveLibrary( newLib );

						// Then calling close on the reference cursor marks the underlying database for deletion when
						// the last reference closes, which normally will not occur until the incremental rescan finishes.
						if( null != previouslyActiveLibrary && previouslyActiveLibrary != m_MediaLibraryManager.GetReferenceLibrary() )
						{
							m_MediaLibraryManager.Close( previouslyActiveLibrary ); // marks databases for deletion as requested
						}

						// The library was created, so the dialog may close normally
						m_cancelClosingEventOnce = false;

						// Remember this directory for possible use when creating new libraries later.
						m_MediaLibraryManager.DefaultMediaLibDir = newLib.Directory;
					}

				}
				finally
				{
					// Turn off the wait cursor
					this.Cursor = Cursors.Default;
				}
			}
		}

		private void textBoxName_TextChanged(object sender, System.EventArgs e)
		{
			// An empty name disables OK and hides the balloon without showing the rules.
			if( this.textBoxName.Text.Length > 0 )
			{
				if( m_MediaLibraryManager.IsValidLibraryName( this.textBoxName.Text ) )
				{
					this.m_balloonToolTip.Active = false;
					this.btnOK.Enabled = true;
				}
				else
				{
					// This anchors the balloon at the bottom centre of the name box. For example,
					// location (10,20) with size 200x20 gives client point (110,40) before the
					// offset is converted to the screen.
					Point screenCoord = this.PointToScreen(this.textBoxName.Location);
					screenCoord.Offset(this.textBoxName.Width/2, this.textBoxName.Height);

					ResourceFactory resMgr = ResourceFactory.GetInstance();
					m_balloonToolTip.SetToolTip(this.textBoxName,
							screenCoord, null,
							resMgr.GetString("databaseNameRules"),
							BalloonToolTipIcon.None );
					m_balloonToolTip.Active = true;
					this.btnOK.Enabled = false;
				}
			}
			else
			{
				this.m_balloonToolTip.Active = false;
				this.btnOK.Enabled = false;
			}

		}

		private void btnFolderBrowse_Click(object sender, System.EventArgs e)
		{
			string chosenFolder = String.Empty;
			ResourceFactory resMgr = ResourceFactory.GetInstance();
			ShellHelper shellHelper = new ShellHelper();
			// The browser opens at the default folder, not at the current text. The text box
			// changes only on OK.
			if( shellHelper.BrowseForFolder( this.Handle, resMgr.GetString("newLibraryBrowseDlgPrompt"),
				m_MediaLibraryManager.DefaultMediaLibDir, false, out chosenFolder ) == DialogResult.OK  )
			{
				textBoxFolder.Text = chosenFolder;
			}
		}

	}
}

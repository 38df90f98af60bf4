using System;
using System.Windows.Forms;
using System.Resources;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using Sony.RaldaVo.MediaMgr;
using Sony.RaldaVo.MediaMgr.DataAccess;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;

namespace Sony.RaldaVo.MediaMgr.UI
{
	/// <summary>
	/// This form manages the upgrade process for the library.
	/// </summary>
	public class UIUpgradingLibrary : System.Windows.Forms.Form
	{
		private Label label1;				// GUI label
		private MediaLibrary m_lib;			// The library to upgrade
		private int m_currentVersion;		// The current library version
		private int m_targetVersion;		// The version we intend this library to be after the update completes
		private string m_scriptFileName;	// The script being run
		private Button btnOK;
		private ProgressBar progressBar1;
		private Exception m_fatalException;	// If a fatal error occurs, it is stored here for upstream reporting
		private ScriptExtractor m_scriptExtractor;	// Helper object that extracts the scripts
		private SqlServerUtil m_sqlServerUtil;		// A reference to the sql server utility
		private bool m_changesRequireItemUpdate;	// True if the changes require database item updates
		private System.ComponentModel.Container components;	// Required Designer variable

		public UIUpgradingLibrary(MediaLibrary lib, int currentVersion, int targetVersion, SqlServerUtil sqlServerUtil)
		{
			m_sqlServerUtil = sqlServerUtil;
			
			// Store parameters
			m_lib = lib;
			m_currentVersion = currentVersion;
			m_targetVersion = targetVersion;

			// Create helper classes
			m_scriptExtractor = new ScriptExtractor();
			// The brackets quote the name as an SQL Server identifier wherever scripts use the
			// token.
			m_scriptExtractor.SetTokenValue("$DATABASE_NAME$","[" + lib.Name + "]");
			// The LCID of the UI culture is substituted, for example 1033 for en-US.
			m_scriptExtractor.SetTokenValue("$APP_LOCALE_ID$", Thread.CurrentThread.CurrentUICulture.LCID.ToString());

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			//
			// Layout Changes
			//
			btnOK.Visible = false;

			// Each finished script calls PerformStep, so upgrading from 3 to 6 fills the bar in
			// three steps. Callers should pass currentVersion below targetVersion, because OnLoad
			// always runs the script for currentVersion + 1.
			progressBar1.Minimum	= m_currentVersion;
			progressBar1.Maximum	= m_targetVersion;
			progressBar1.Step		= 1;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			
			// Display Status
			label1.Text = ResourceFactory.GetInstance().GetString("upgradingLibraryFeedbackPhase1",m_lib.Name);
			this.Cursor = Cursors.WaitCursor;

			// Start upgrading
			InitiateUpgrade();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// This method is required to support the Windows Form Designer.
		/// Do not modify the contents of this method with the Forms Editor or Resource Editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UIUpgradingLibrary));
			this.label1 = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AccessibleDescription = null;
			this.label1.AccessibleName = null;
			resources.ApplyResources(this.label1, "label1");
			this.label1.Font = null;
			this.label1.Name = "label1";
			// 
			// btnOK
			// 
			this.btnOK.AccessibleDescription = null;
			this.btnOK.AccessibleName = null;
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.BackgroundImage = null;
			this.btnOK.Font = null;
			this.btnOK.Name = "btnOK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// progressBar1
			// 
			this.progressBar1.AccessibleDescription = null;
			this.progressBar1.AccessibleName = null;
			resources.ApplyResources(this.progressBar1, "progressBar1");
			this.progressBar1.BackgroundImage = null;
			this.progressBar1.Font = null;
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Step = 1;
			// 
			// UIUpgradingLibrary
			// 
			this.AcceptButton = this.btnOK;
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.ControlBox = false;
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.label1);
			this.Font = null;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = null;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UIUpgradingLibrary";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);

		}
		#endregion

		#region Private Methods
		private void InitiateUpgrade()
		{
			// Assume we are always moving to the next version
			int targetVersion = m_currentVersion + 1;

			// Get the next script and output it to a temp folder
			m_scriptFileName = m_scriptExtractor.ExtractScript(targetVersion);

			// Release any connection pool references that we have
			m_sqlServerUtil.FlushPools();

			// Start up another worker thread to run the scripts
			ScriptRunner worker = new ScriptRunner(MediaMgrController.GetInstance().MediaMgrConfigMgr);
			// Each upgrade step uses a fresh worker, and Runner_Complete unhooks it.
			worker.Complete += new WorkerCompleteEventHandler(Runner_Complete);
			worker.Start(this, m_scriptFileName);
		}

		private void InitiateItemUpdate()
		{
			ItemFactoryCreateParams iParms = new ItemFactoryCreateParams();
			iParms.AllowAll();
			
			DatabaseItemUpdateWorker worker = new DatabaseItemUpdateWorker(m_lib,iParms,true);
			worker.Progress += new WorkerProgressEventHandler(ItemUpdateWorker_Progress);
			worker.Complete += new WorkerCompleteEventHandler(ItemUpdateWorker_Complete);
			worker.Start(this,null);
		}
		#endregion

		#region Event Handlers
		private void ItemUpdateWorker_Progress(object sender, WorkerProgressEventArgs e)
		{
			// The item worker decides the scale, and Maximum is only reassigned when it changes.
			if(progressBar1.Maximum!=e.Max)
				progressBar1.Maximum=e.Max;
			progressBar1.Value = e.Value;
		}

		private void ItemUpdateWorker_Complete(object sender, WorkerCompleteEventArgs e) 
		{
			WorkerBase worker = (WorkerBase)sender;
			// Unhook events
			worker.Progress  -= new WorkerProgressEventHandler(ItemUpdateWorker_Progress);
			// Removing a new delegate works because delegates compare equal when they have the
			// same target and method.
			worker.Complete -= new WorkerCompleteEventHandler(ItemUpdateWorker_Complete);
			
			if (e.WorkerException == null)
			{
				// Set the next status
				label1.Text = ResourceFactory.GetInstance().GetString("upgradingLibrarySuccess",m_lib.Name);
				// Repaints so the success text is drawn before the form closes.
				this.Refresh();
				this.Cursor = Cursors.Default;
				// Go away now, update done
				Close();
			}
			else
			{
				m_fatalException = e.WorkerException;
				label1.Text = ResourceFactory.GetInstance().GetString("upgradingLibraryFailure",m_lib.Name,m_currentVersion);
				btnOK.Visible = true;
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Called when the scripts have been done.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Runner_Complete(object sender, WorkerCompleteEventArgs e) 
		{
			// Get the sender
			WorkerBase worker = (WorkerBase)sender;

			// Stop listening to events
			worker.Complete -= new WorkerCompleteEventHandler(Runner_Complete);

			// Remove the temp scripts created, regardless of outcome
			File.Delete(m_scriptFileName);

			// Interpret the results
			if (e.WorkerException == null)
			{
				int newVersion = m_sqlServerUtil.GetSchemaVersion(m_lib);
				m_currentVersion ++;
				// The step counts as done only if the database now reports the version just
				// attempted. On a mismatch the failure is shown, but FatalException stays null.
				if (m_currentVersion == newVersion)
				{
					// Advance the progress bar
					progressBar1.PerformStep();
					
					// See if this latest script means we need item update
					m_changesRequireItemUpdate |= m_sqlServerUtil.DoesSchemaVersionRequireItemUpdate(m_lib, m_currentVersion);
				
					// Set the next status
					if (m_currentVersion < m_targetVersion )
					{
						// Keep going
						InitiateUpgrade();
					}
					else
					{
						// Set the next status
						label1.Text = ResourceFactory.GetInstance().GetString("upgradingLibraryFeedbackPhase2",m_lib.Name);
						
						// Reset the progress bar to show processing
						progressBar1.Minimum	= 0;
						// Minimum is lowered first so that 0 is a legal Value. Maximum keeps the
						// target version until the item worker reports its own maximum.
						progressBar1.Value		= 0;

						// The flag is ORed after every script, so any single version that needs
						// item updates triggers one item pass after the last script.
						if (m_changesRequireItemUpdate)
						{
							InitiateItemUpdate();
						}
						else
						{
							// Set the next status
							label1.Text = ResourceFactory.GetInstance().GetString("upgradingLibrarySuccess",m_lib.Name);
							// Fill her up
							progressBar1.Value = progressBar1.Maximum;
							this.Refresh();
							this.Cursor = Cursors.Default;
							// Go away now, update done
							Close();
						}
					}
				}
				else
				{
					// m_currentVersion has already been incremented here, so the message names the
					// version that was attempted. At the other failure message it still names the
					// last version reached.
					label1.Text = ResourceFactory.GetInstance().GetString("upgradingLibraryFailure",m_lib.Name,m_currentVersion);
					btnOK.Visible = true;
					this.Cursor = Cursors.Default;
				}
			}
			else
			{
				m_fatalException = e.WorkerException;
				label1.Text = ResourceFactory.GetInstance().GetString("upgradingLibraryFailure",m_lib.Name,m_currentVersion);
				btnOK.Visible = true;
				this.Cursor = Cursors.Default;
			}
		}
		#endregion

		#region Control Event Handlers
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			Close();
		}
		/// <summary>
		/// Set only when a worker reports an exception. It is null after success and after a
		/// version mismatch.
		/// </summary>
		public Exception FatalException
		{
			get { return m_fatalException; }
		}
		#endregion
	}
}

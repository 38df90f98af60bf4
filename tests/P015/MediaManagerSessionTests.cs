using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Sony.RaldaVo.Kernel.Threading;
using Sony.RaldaVo.MediaMgr;
using Sony.RaldaVo.MediaMgr.DataAccess;
using Xunit;

namespace Tests.P015
{
	/// <summary>
	/// The file host the editor hands the media manager: here it knows .wav files only and
	/// reports each as audio with a title taken from its name.
	/// </summary>
	public class WavFileIOHost : IFileIOHost, IFileIOHost2
	{
		public void GetFileExtensionInfo(out string[] extensions, out string[] descriptions)
		{
			extensions = new string[] { "*.wav" };
			descriptions = new string[] { "Wave" };
		}

		public void PopulateProperties(string fileName, IItemPropertySetter setter, out int realHR)
		{
			setter.SetBoolean(PropertyTypeEnum.HasAudio, true);
			setter.SetString(PropertyTypeEnum.Title, Path.GetFileNameWithoutExtension(fileName).ToUpperInvariant());
			realHR = 0;
		}

		public void SaveProperties(string fileName, IItemPropertyGetter getter, PropertyTypeEnum[] builtInProps, out int realHR)
		{
			realHR = 0;
		}

		public void GetIVideoReader(string fileName, out IVideoReader reader, out int realHR)
		{
			reader = null;
			realHR = -1;
		}
	}

	/// <summary>
	/// The editor's preview and project side: keeps what the media manager hands it.
	/// </summary>
	public class RecordingEditorHost : IPreviewHost, IGeneralHost
	{
		public readonly ArrayList Previewed = new ArrayList();
		public readonly ArrayList Added = new ArrayList();

		public bool Start(string fileName, bool listMode)
		{
			Previewed.Add(fileName);
			return true;
		}

		public bool Stop()
		{
			return true;
		}

		public int AddMedia(string fileName)
		{
			Added.Add(fileName);
			return 0;
		}

		public void RegisterPluginsIfNeeded()
		{
		}
	}

	/// <summary>
	/// Starts the media manager as the editor does (Initialize, SetAppFrame, file host handshake,
	/// CreateUI) against the SQL Server stand-in; the settings the start reads go where an
	/// installer puts them (the registry).
	/// </summary>
	public class MediaManagerSessionFixture : IDisposable
	{
		public readonly MediaLibraryFixture Sql;
		public readonly AssemblyLoad Load = new AssemblyLoad();
		public readonly RecordingEditorHost Editor = new RecordingEditorHost();
		public Form Frame;
		public IntPtr UIHandle;
		public MediaLibrary StartLibrary;
		public MediaLibrary Library;

		private readonly System.Threading.Thread m_uiThread;
		private Exception m_startFailure;
		// Terminate writes the media manager's settings (its last library among them) to the
		// machine's and the user's folder: what was there is put back at the end.
		private readonly System.Collections.Generic.Dictionary<string, byte[]> m_configs = new System.Collections.Generic.Dictionary<string, byte[]>();

		/// <summary>
		/// The media manager lives on one UI thread, as in the editor: its workers report back to
		/// the windows of the thread that made them, so every test body runs there (OnUI).
		/// </summary>
		public MediaManagerSessionFixture()
		{
			Sql = new MediaLibraryFixture();
			foreach (string dir in new string[] { MediaMgrController.ConfigDirAllUsers, MediaMgrController.ConfigDirPerUser })
			{
				foreach (string id in new string[] { MediaMgrController.MediaMgrConfigRepositoryID, MediaMgrController.MediaMgrConfigRepositoryID + "_558" })
				{
					string file = Path.Combine(dir, id + ".config");
					m_configs[file] = File.Exists(file) ? File.ReadAllBytes(file) : null;
				}
			}
			System.Threading.ManualResetEvent started = new System.Threading.ManualResetEvent(false);
			m_uiThread = new System.Threading.Thread(delegate()
			{
				try
				{
					Start(ref Frame, ref UIHandle, ref StartLibrary, ref Library);
				}
				catch (Exception e)
				{
					m_startFailure = e;
				}
				started.Set();
				if (m_startFailure == null)
					Application.Run(Frame);
			});
			m_uiThread.SetApartmentState(System.Threading.ApartmentState.STA);
			m_uiThread.IsBackground = true;
			m_uiThread.Start();
			started.WaitOne();
			if (m_startFailure != null)
				throw new Exception("The media manager did not start", m_startFailure);
		}

		private void Start(ref Form frame, ref IntPtr uiHandle, ref MediaLibrary startLibrary, ref MediaLibrary library)
		{
			string baseDir = AppDomain.CurrentDomain.BaseDirectory;
			Process install = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(baseDir, "SqlServerStandIn.exe") + "\" -install") { UseShellExecute = false });
			install.WaitForExit();
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(MediaMgrController.REGKEYBASE))
			{
				key.SetValue("TemplateDir3", Path.Combine(baseDir, "MediaMgr", "Templates"));
				key.SetValue("ReferenceLibDir", Path.Combine(Sql.Dir, "Reference"));
			}

			Load.Initialize(558, true, 1033);
			frame = new Form();
			frame.Show();
			Load.SetAppFrame(frame.Handle);
			Load.HandShakeIPreviewHost(Editor);
			Load.HandShakeIFileIOHost(new WavFileIOHost());
			Load.HandShakeIGeneralHost(Editor);
			IntPtr ui = IntPtr.Zero;
			Load.CreateUI(ref ui);
			uiHandle = ui;
			Controller.WaitForWorkerQueueToEmpty();
			startLibrary = Controller.MediaLibraryManager.GetActiveLibrary();

			// "New library", as its dialog does: create, open, make active, close the previous one
			MediaLibrary lib;
			Assert.True(Controller.MediaLibraryManager.CreateNewAndOpen("Session " + Guid.NewGuid().ToString("N").Substring(0, 6), Sql.Dir, out lib));
			Controller.MediaLibraryManager.SetActiveLibrary(lib);
			Controller.MediaLibraryManager.Close(startLibrary);
			Controller.WaitForWorkerQueueToEmpty();
			library = lib;
		}

		/// <summary>
		/// Runs a test body on the media manager's UI thread.
		/// </summary>
		public void OnUI(Action body)
		{
			Exception failure = null;
			IAsyncResult done = Frame.BeginInvoke((MethodInvoker)delegate
			{
				try { body(); }
				catch (Exception e) { failure = e; }
			});
			Assert.True(done.AsyncWaitHandle.WaitOne(TimeSpan.FromMinutes(3)), "the media manager's UI thread did not finish in 3 minutes");
			if (failure != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
		}

		public MediaMgrController Controller
		{
			get { return MediaMgrController.GetInstance(); }
		}

		/// <summary>
		/// Queues the worker as the screens do and pumps until the queue is empty.
		/// </summary>
		public WorkerCompleteEventArgs Run(WorkerBase worker)
		{
			Controller.AddWorkerToQueue(worker, false, string.Empty);
			Controller.WaitForWorkerQueueToEmpty();
			return worker.CompleteEventArgs;
		}

		public void Dispose()
		{
			Frame.Invoke((MethodInvoker)delegate
			{
				Load.DestroyUI();
				Load.Terminate();
				Frame.Close();
			});
			m_uiThread.Join(10000);
			foreach (System.Collections.Generic.KeyValuePair<string, byte[]> config in m_configs)
			{
				if (config.Value == null)
					File.Delete(config.Key);
				else
					File.WriteAllBytes(config.Key, config.Value);
			}
			Sql.Dispose();
		}
	}

	[CollectionDefinition("P015 media manager session")]
	public class MediaManagerSessionCollection : ICollectionFixture<MediaManagerSessionFixture>
	{
	}

	[Collection("P015 media manager session")]
	public class MediaManagerSessionTests
	{
		private readonly MediaManagerSessionFixture m_fx;

		public MediaManagerSessionTests(MediaManagerSessionFixture fx)
		{
			m_fx = fx;
		}

		[Fact]
		public void Start_OpensTheDefaultLibrary_AndNewLibraryBecomesActive()
		{
			m_fx.OnUI(delegate
			{
				Assert.Equal("My Media Library", m_fx.StartLibrary.Name);
				Assert.NotEqual(IntPtr.Zero, m_fx.UIHandle);
				Assert.IsType<UIMainControl>(Control.FromHandle(m_fx.UIHandle));

				Assert.Same(m_fx.Library, m_fx.Controller.MediaLibraryManager.GetActiveLibrary());
				Assert.True(File.Exists(Path.Combine(m_fx.Sql.Dir, m_fx.Library.Name + ".mdf")));
			});
		}

		[Fact]
		public void ScanFolder_AddsTheMediaFilesWithTheirHostProperties_AndSearchFindsThem()
		{
			m_fx.OnUI(delegate
			{
				string folder = Path.Combine(m_fx.Sql.Dir, "scan-" + Guid.NewGuid().ToString("N").Substring(0, 6));
				Directory.CreateDirectory(Path.Combine(folder, "sub"));
				File.WriteAllBytes(Path.Combine(folder, "kick.wav"), new byte[64]);
				File.WriteAllBytes(Path.Combine(folder, "sub", "snare.wav"), new byte[32]);
				File.WriteAllText(Path.Combine(folder, "notes.txt"), "not media");

				int before = m_fx.Controller.ItemManager.GetTotalItemCount();
				m_fx.Load.AddMediaToCurrentLibrary(1, new string[] { folder });
				m_fx.Controller.WaitForWorkerQueueToEmpty();
				Assert.Equal(before + 2, m_fx.Controller.ItemManager.GetTotalItemCount());

				IItem snare = m_fx.Controller.ItemManager.FindItem(Path.Combine(folder, "sub", "snare.wav"));
				Assert.NotNull(snare);
				Assert.True(snare.HasAudio);
				PropertyType title = m_fx.Controller.ItemManager.FindPropertyType(PropertyTypeEnum.Title);
				Assert.Equal("SNARE", snare.GetProperty(title).Value);

				// the search the query screen runs
				PropertyLeafNode leaf = new PropertyLeafNode();
				leaf.PropertyType = m_fx.Controller.ItemManager.FindPropertyType(PropertyTypeEnum.FullPath);
				leaf.Operator = Operator.WildcardTextMatch;
				leaf.PropertyValue = folder + "*";
				QueryEventArgs query = new QueryEventArgs();
				query.SearchNode = leaf;
				query.MaxItems = 1;
				WorkerCompleteEventArgs done = m_fx.Run(new DatabaseQueryWorker(query, null));
				Assert.Null(done.WorkerException);
				FindResults results = (FindResults)done.GenericResult;
				Assert.Equal(1, results.Objects.Count);
				Assert.True(results.ResultsTruncated);
			});
		}

		[Fact]
		public void HostReportsARenamedFile_TheItemFollowsIt()
		{
			m_fx.OnUI(delegate
			{
				string folder = Path.Combine(m_fx.Sql.Dir, "ren-" + Guid.NewGuid().ToString("N").Substring(0, 6));
				Directory.CreateDirectory(folder);
				string oldPath = Path.Combine(folder, "take1.wav");
				string newPath = Path.Combine(folder, "final.wav");
				File.WriteAllBytes(oldPath, new byte[16]);
				m_fx.Load.AddMediaToCurrentLibrary(1, new string[] { folder });
				m_fx.Controller.WaitForWorkerQueueToEmpty();
				Guid id = m_fx.Controller.ItemManager.FindItem(oldPath).UniqueId;

				File.Move(oldPath, newPath);
				// the file's title changed with its name: the media manager asks which to keep
				Timer answer = new Timer();
				answer.Interval = 50;
				answer.Tick += delegate
				{
					foreach (Form form in new ArrayList(Application.OpenForms))
						if (form is Sony.RaldaVo.MediaMgr.UI.UIQueryOverwriteProperty && form.Visible)
							((Button)form.AcceptButton).PerformClick();
				};
				answer.Start();
				try
				{
					m_fx.Load.UpdateMediaInCurrentLibrary(Guid.Empty, oldPath, newPath);
					m_fx.Controller.WaitForWorkerQueueToEmpty();
				}
				finally
				{
					answer.Dispose();
				}

				Assert.Null(m_fx.Controller.ItemManager.FindItem(oldPath));
				IItem moved = m_fx.Controller.ItemManager.FindItem(newPath);
				Assert.NotNull(moved);
				Assert.Equal(id, moved.UniqueId);
			});
		}

		[Fact]
		public void Backup_WritesAFileThatRestoresAsALibraryWithTheSameItems()
		{
			m_fx.OnUI(delegate
			{
				MediaMgrController c = m_fx.Controller;
				IItem item = new ItemFactory(c.ItemManager).CreateVirtualItem("Backed up", Guid.NewGuid());
				c.ItemManager.RegisterNewItemAndAllProperties(item, false);
				c.UnitOfWork.Commit();
				int count = c.ItemManager.GetTotalItemCount();

				string file = Path.Combine(m_fx.Sql.Dir, "Session backup.bak");
				MediaLibrary lib = c.MediaLibraryManager.GetActiveLibrary();
				WorkerCompleteEventArgs done = m_fx.Run(c.MediaLibraryManager.CreateBackupWorker(lib, file));
				Assert.Null(done.WorkerException);
				Assert.True(File.Exists(file));

				MediaLibrary backup = new MediaLibrary(SqlMediaLibraryMgr.LOCAL_SQLSERVER_HOST, "SONY_MEDIAMGR", "Session backup", m_fx.Sql.Dir, true);
				backup.Culture = string.Empty;
				MediaLibrary restored = new MediaLibrary(SqlMediaLibraryMgr.LOCAL_SQLSERVER_HOST, "SONY_MEDIAMGR", "Restored " + Guid.NewGuid().ToString("N").Substring(0, 6), m_fx.Sql.Dir, false);
				m_fx.Sql.Util.CreateSqlServerDatabase(restored, backup);
				IDataAccessMgr dam;
				using (IItemMgr itemMgr = m_fx.Sql.Open(restored, out dam))
				{
					Assert.Equal(count, itemMgr.GetTotalItemCount());
					Assert.Equal("Backed up", itemMgr.FindItem(item.UniqueId).DisplayName);
					dam.Dispose();
				}
			});
		}
	}
}

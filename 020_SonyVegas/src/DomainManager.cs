using System;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Drawing;
using System.Xml;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Resources;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices;
using Sony.RaldaVo;
using Sony.RaldaVo.Skins;
//using Sony.Gallery.ErrorHandling;   (no such namespace in this build; nothing here uses it)
//using Sony.RaldaVo.Utility;   (no such namespace in this build; nothing here uses it)
using Sony.RaldaVo.Kernel;
using Microsoft.JScript.Vsa;
using SysMan;

namespace Sony.Vegas {
	public partial class DomainManager : IDomainManager {
		const string LogSourceName = "Sony.Vegas.DomainManager";

		TraceSource             myLog               = new TraceSource(LogSourceName);

		IVegasCOM               myVegasCOM;
		Vegas                   myVegas;

		public static DomainManager VegasDomainManager;
		internal static Assembly VegasAssembly;
		internal static AssemblyName VegasAssemblyName;
		internal static Assembly SkinsAssembly;
		internal static AssemblyName SkinsAssemblyName;
		internal static Assembly ClrsharedAssembly;
		internal static AssemblyName ClrsharedAssemblyName;

		const uint IDW_ManagedWindow = 500;
		const uint IDW_ManagedWindow_Last = IDW_ManagedWindow+99;	// inclusive

		const uint     ID_CUSTOM_COMMANDS_FIRST_00    = 44760;

		Sony.RaldaVo.HandlerLock LockHandleReflectionOnlyAssemblyResolve = new Sony.RaldaVo.HandlerLock();
		Sony.RaldaVo.HandlerLock LockHandleAssemblyResolve = new Sony.RaldaVo.HandlerLock();
		AppDomain myScriptDomain;
		uint MinCustomCommandID;
		uint MaxCustomCommandID;
		Dictionary<uint,CustomCommand>         myCmdsByID        = new Dictionary<uint,CustomCommand>();
		Dictionary<string,CustomCommand>       myCmdsByName      = new Dictionary<string,CustomCommand>();
		List<CustomCommand>                    myToolbarCmds     = new List<CustomCommand>();
		List<string>                           myModuleScanPath;
		List<string>                           myInternalCommandModules = new List<string>();
		List<string>                           myExtraCommandModules = new List<string>();
		CustomCommand                          myEditCmdRoot     = new CustomCommand( CommandCategory.Edit, "Edit" );
		CustomCommand                          myViewCmdRoot     = new CustomCommand( CommandCategory.View, "View" );
		CustomCommand                          myToolsCmdRoot    = new CustomCommand( CommandCategory.Tools, "Tools" );
		Dictionary<string,DockWindowState>     myDockWindowState;
		Dictionary<string,IDockView>           myDockViews       = new Dictionary<string,IDockView>();
		ScriptCmd                              myScriptCmdRoot;

		Dictionary<Guid,bool>                  myVideoDeviceModules = new Dictionary<Guid,bool>();

		Dictionary<uint,ToolbarMapping>  myToolbarMappings;
		bool                             myToolbarMappingsChanged;

		Dictionary<string,TutorCallback> myTutorCallbacks = new Dictionary<string,TutorCallback>();
		public delegate bool        TutorProceedHandler();
		public delegate Rectangle   TutorRectHandler();

		[Serializable]
		struct ToolbarMapping {
			public ToolbarMapping(CustomCommand cmd) {
				category = cmd.Category;
				name = cmd.FullName;
				id = cmd.ID;
			}
			public CommandCategory      category;
			public string           name;
			public uint             id;
		}

		class TutorCallback {
			public string           Name;
			public TutorRectHandler GetRect;
			public TutorProceedHandler CanProceed;
		}

		[Serializable]
		class DockWindowState {
			public uint        DockStyle;
			public ulong       DockInfo;
			public int        FloatingWidth;
			public int        FloatingHeight;
			public int        NormalLeft;
			public int        NormalTop;
			public int        NormalRight;
			public int        NormalBottom;
			public string    AutoLoadCmd;
		}

		class ScriptCmd : CustomCommand {
			public ScriptCmd(string name) : base(CommandCategory.Script, name) {
			}

			public ScriptCmd(string name, string path) : base(CommandCategory.Script, name) {
				myScriptFile = path;
				InitScriptConfig();
				InitDisplayName();
				InitMenuItemName();
				InitIcon();
			}

			public override string MenuSelectMessage {
				get {
					return string.Format(Vegas.LRZ("fmtRunScriptMenuSelect"), myScriptFile);
				}
			}

			public string ScriptFile {
				get { return myScriptFile; }
			}

			private void InitScriptConfig() {
				try {
					string configPath = null;
					configPath = myScriptFile + ".config";
					// The config file is looked for first as "<script>.config" and then with the
					// script's extension replaced. Any load error leaves the script with no
					// config.
					if(!File.Exists(configPath)) {
						configPath = Path.ChangeExtension(myScriptFile, ".config");
						if(!File.Exists(configPath)) {
							configPath = null;
						}
					}
					if(!string.IsNullOrEmpty(configPath)) {
						XmlDocument doc = new XmlDocument();
						doc.XmlResolver = null;
						doc.Load(configPath);
						myConfigElt = doc.DocumentElement;
					}
				} catch(Exception) {
					myConfigElt = null;
				}
			}

			private string GetConfigText(string xpath) {
				if(myConfigElt == null) return null;
				try {
					XmlElement      elt = myConfigElt.SelectSingleNode(xpath) as XmlElement;
					if(elt == null) return null;
					return elt.InnerText;
				} catch {
					return null;
				}
			}

			private void InitDisplayName() {
				if(myConfigElt == null ) return;
				try {
					string valueText = GetConfigText("DisplayName");
					if (!string.IsNullOrEmpty(valueText)) {
						DisplayName = valueText;
					}
				} catch {
				}
			}

			private void InitMenuItemName() {
				if (myConfigElt == null) return;
				try {
					string valueText = GetConfigText("MenuItemName");
					if (!string.IsNullOrEmpty(valueText)) {
						MenuItemName = valueText;
					}
				} catch {
				}
			}

			private void InitIcon() {
				try {
					string iconPath = null;
					iconPath = GetConfigText("IconFile");
					if(!string.IsNullOrEmpty(iconPath)) {
						// A relative icon path is combined with the script's folder without an
						// existence check. A rooted path is normalised and dropped if the file is
						// missing.
						if(!Path.IsPathRooted(iconPath)) {
							iconPath = Path.Combine(Path.GetDirectoryName(myScriptFile), iconPath);
						} else {
							iconPath = Path.GetFullPath(iconPath);
							if(!File.Exists(iconPath)) {
								iconPath = null;
							}
						}
					}
					// With no usable configured icon, a PNG beside the script is tried, named
					// first "<script>.png" and then with the extension replaced.
					if(string.IsNullOrEmpty(iconPath)) {
						iconPath = myScriptFile + ".png";
						if(!File.Exists(iconPath)) {
							iconPath = Path.ChangeExtension(myScriptFile, ".png");
							if(!File.Exists(iconPath)) {
								iconPath = null;
							}
						}
					}
					if(!string.IsNullOrEmpty(iconPath)) {
						IconFile = iconPath;
					}
				} catch {
				}
			}
			public readonly string     myScriptFile;

			private XmlElement          myConfigElt;
		}

		public DomainManager() {
			// Only one instance is allowed per domain. The static fields below are shared by the
			// resolve handlers.
			if (VegasDomainManager != null)
				throw new ApplicationException();
			VegasDomainManager = this;
			VegasAssembly = Assembly.GetExecutingAssembly();
			VegasAssemblyName = VegasAssembly.GetName();
			SkinsAssembly = Assembly.GetAssembly(typeof(Main));
			SkinsAssemblyName = SkinsAssembly.GetName();
			ClrsharedAssembly = Assembly.GetAssembly(typeof(HelpManager));
			ClrsharedAssemblyName = ClrsharedAssembly.GetName();
		}

		public void Initialize(object objVegasCOM) {
			myLog.Switch.Level = SourceLevels.All;
			myLog.Listeners.Add(new EventLogTraceListener(LogSourceName));

			Application.ThreadException += new ThreadExceptionEventHandler(HandleAppThreadException);
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(HandleUnhandledException);
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(HandleAssemblyResolve);
			AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += new ResolveEventHandler(HandleReflectionOnlyAssemblyResolve);

			myVegasCOM = (IVegasCOM)objVegasCOM;
			myVegas = new Vegas(myVegasCOM);

			InitInternalCommandModules();
		}

		private void HandleAppThreadException(Object sender, ThreadExceptionEventArgs args) {
			try {
				myLog.TraceEvent(TraceEventType.Error, 0, "Unhandled exception on main thread: {0}", args.Exception);

				CriticalErrorDialog     dlg = new CriticalErrorDialog();
				dlg.Text = myVegas.LongAppName;
				dlg.Message = args.Exception.Message;
				dlg.Details = args.Exception.ToString();
				IWin32Window            owner = myVegas.MainWindow;
				if (owner != null && IntPtr.Zero != owner.Handle)
					dlg.DisplayScreen = Screen.FromHandle(owner.Handle);

				switch (dlg.ShowDialog(owner)) {
				// OK saves the project before continuing. For an untitled project the path passed
				// is null.
				case DialogResult.OK:		// ignore
					{
					string          filePath = null;
					if (!myVegas.Project.IsUntitled)
						filePath = myVegas.Project.FilePath;
					myVegas.Project.SaveProject(filePath, ShowDialogOption.Always, true, false);
					}
					break;
				case DialogResult.Abort:
					myVegas.Exit();		// might not exit!
					break;
				}
			} catch (Exception) {
				// don't allow the catch handler to throw.
			}
		}

		private void HandleUnhandledException(Object sender, UnhandledExceptionEventArgs args) {
			try {
				myLog.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", args.ExceptionObject);
			} catch (Exception) {
				// don't allow the catch handler to throw.
			}
		}

		private Assembly HandleReflectionOnlyAssemblyResolve(Object sender, ResolveEventArgs args) {
			// This is a re-entrancy guard. A ReflectionOnlyLoad issued from inside this handler
			// can raise the event again, and the nested call then returns null instead of
			// recursing.
			if (LockHandleReflectionOnlyAssemblyResolve.Locked)
				return null;

			using (HandlerLock hlock = LockHandleReflectionOnlyAssemblyResolve.Lock()) {
				AssemblyName    asmName = new AssemblyName(args.Name);
				// Requests for the three host assemblies are redirected to the exact identities
				// already loaded, whatever version was asked for.
				if (0 == string.Compare(VegasAssemblyName.Name, asmName.Name, true)) {
					return Assembly.ReflectionOnlyLoad(VegasAssemblyName.FullName);
				} else if (0 == string.Compare(SkinsAssemblyName.Name, asmName.Name, true)) {
					return Assembly.ReflectionOnlyLoad(SkinsAssemblyName.FullName);
				} else if (0 == string.Compare(ClrsharedAssemblyName.Name, asmName.Name, true)) {
					return Assembly.ReflectionOnlyLoad(ClrsharedAssemblyName.FullName);
				} else {
					try {
						return Assembly.ReflectionOnlyLoad(args.Name);
					} catch (Exception) {
						// Hack:  On Vista only, CLR can't bind to the Sony.RaldaVo.Skins assembly
						// because the policy file is injected by the .NET CLR and returns bad results.  Call
						// ApplyPolicy explicitly and use the returned key which avoids the Fusion bug.
						string  key = AppDomain.CurrentDomain.ApplyPolicy(args.Name);
						return Assembly.ReflectionOnlyLoad(key);
					}
				}
			}
		}

		protected Assembly HandleAssemblyResolve(Object sender, ResolveEventArgs args) {
			// The same re-entrancy guard as above, for normal loads.
			if (LockHandleAssemblyResolve.Locked)
				return null;

			using (HandlerLock hlock = LockHandleAssemblyResolve.Lock()) {
				AssemblyName    asmName = new AssemblyName(args.Name);
				string          shortName = asmName.Name;

				if (0 == string.Compare(VegasAssemblyName.Name, shortName, true)) {
					return VegasAssembly;
				} else if (0 == string.Compare(SkinsAssemblyName.Name, shortName, true)) {
					return SkinsAssembly;
				} else if (0 == string.Compare(ClrsharedAssemblyName.Name, shortName, true)) {
					return ClrsharedAssembly;
				} else if (0 == string.Compare("Sony.RaldaVo.ExternalVideoDevice", shortName, true)) {
					return Assembly.GetAssembly(typeof(Sony.RaldaVo.ObjectList));
				} else {
					// Probably the caller is another domain (such as a script domain) and the assembly
					// is one we know is loaded into this executable's domain.
					return null;
				}
			}
		}

		public void AppInitialized(IntPtr hwndVegas, IntPtr hwndExternNotify) {
			myVegas.Initialize(hwndVegas, hwndExternNotify);
		}

		public Vegas GetVegas() {
			return myVegas;
		}

		static string InstallationDirectory {
			get {
                return Path.GetDirectoryName(VegasAssembly.Location);
			}
		}

		static string HomeDirectory {
			get {
				return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			}
		}

		static bool TryDeleteFile(string filename) {
			try {
				if(string.IsNullOrEmpty(filename)) {
					return false;
				} else if(!File.Exists(filename)) {
					return false;
				}
				File.Delete(filename);
				return true;
			}catch {
				/**/// can fail due to permissions, sharing violations, etc.
				return false;
			}
		}

		DirectoryInfo GetAppDataDir(Environment.SpecialFolder folder) {
			return new DirectoryInfo(myVegas.GetApplicationDataPath(folder));
		}

		public void FireEvent(VegasEventID id, object comArgs) {
			try {
				myVegas.FireEvent(id, comArgs);
			} finally {
				// The COM argument is released even if an event handler throws.
				if(comArgs != null && System.Runtime.InteropServices.Marshal.IsComObject(comArgs))
					System.Runtime.InteropServices.Marshal.ReleaseComObject(comArgs);
			}
		}

		private AppDomain GetScriptDomain() {
			if (myScriptDomain != null)
				return myScriptDomain;

			AppDomainSetup domainInfo = new AppDomainSetup();
			domainInfo.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
			domainInfo.ApplicationName = "Vegas Script";
			// The domain is created once on first use and reused afterwards.
			myScriptDomain = AppDomain.CreateDomain("ScriptDomain", null, domainInfo);
			return myScriptDomain;
		}

		void InitInternalCommandModules() {
            string directory = Path.GetDirectoryName(VegasAssembly.Location);
            if (!Appgrade.IsMaestro())
                myInternalCommandModules.Add(Path.Combine(directory, "Sony.Vegas.Publish.dll"));

			if (Appgrade.IsVMS() || Appgrade.IsVMSPE() || Appgrade.IsVMSHD()) {
                myInternalCommandModules.Add(Path.Combine(directory, "Sony.Vegas.Slideshow.dll"));
                myInternalCommandModules.Add(Path.Combine(directory, "Sony.Vegas.PublishFB.dll"));
             }

            if (Appgrade.IsVegasPro()) {
				myInternalCommandModules.Add(Path.Combine(directory, "Sony.RaldaVo.Archive.dll"));
				myInternalCommandModules.Add(Path.Combine(directory, "ProjectInterchange.dll"));
				myInternalCommandModules.Add(Path.Combine(directory, "Sony.Vegas.MobileSync.dll"));
				myInternalCommandModules.Add(Path.Combine(directory, "Sony.Vegas.RelinkSonyWirelessAdapterMedia.dll"));
			}

            myInternalCommandModules.Add(Path.Combine(directory, "RenderAsDialog.dll"));
		}

		public void AddExtraCommandModule(string modulePath) {
			myExtraCommandModules.Add(modulePath);
		}

		public void InitCustomCommands(uint minID, uint maxID, bool noUI) {
			// A MinCustomCommandID of zero is the "not yet initialised" marker. Later calls keep
			// the first range and skip extension loading, so app extensions are loaded at most
			// once.
			if (MinCustomCommandID == 0) { // first time only
				MinCustomCommandID = minID;
				MaxCustomCommandID = maxID;
				// Only load dynamic modules if we are running w/ UI.
				// This causes us to avoid loading AE plugins in a script stub mode
				if (!noUI) {
					LoadToolbarMappings();
					LoadAppExtensions();
				}
			}
			// We must always call these, since we could have acquired toolbar mappings later
			if (!noUI) {
				FreeScriptCmds();
				InitScriptCmds();
			}
			// This runs on every call, including no-UI calls, so already registered commands are
			// pushed to the host again.
			RegisterCustomCmds();
		}

		List<string> GetModuleScanPath() {
			if (myModuleScanPath == null) {
				// Scan order is local, roaming, common, their parents, the local grandparent, and
				// the install folder. Earlier folders add their commands first.
				DirectoryInfo dirCommon = GetAppDataDir(Environment.SpecialFolder.CommonApplicationData);
				DirectoryInfo dirRoaming = GetAppDataDir(Environment.SpecialFolder.ApplicationData);
				DirectoryInfo dirLocal = GetAppDataDir(Environment.SpecialFolder.LocalApplicationData);
				myModuleScanPath = new List<string>();
				myModuleScanPath.Add(dirLocal.FullName);
				myModuleScanPath.Add(dirRoaming.FullName);
				myModuleScanPath.Add(dirCommon.FullName);
				myModuleScanPath.Add(dirLocal.Parent.FullName);
				myModuleScanPath.Add(dirRoaming.Parent.FullName);
				myModuleScanPath.Add(dirCommon.Parent.FullName);
				myModuleScanPath.Add(dirLocal.Parent.Parent.FullName);
				myModuleScanPath.Add(InstallationDirectory);
			}
			return myModuleScanPath;
		}

		/// <summary>
		/// Container commands are never registered themselves; only their leaf commands receive
		/// IDs. A failure on one child does not stop its siblings.
		/// </summary>
		void AddCustomCommand(CustomCommand cmd) {
			if (cmd.HasChildren()) {
				foreach (CustomCommand child in cmd.GetChildren()) {
					try {
						AddCustomCommand(child);
					} catch (Exception) {
						// keep looping to other commands
					}
				}
				return;
			}

			// This has to be consistent with GetFullPath()
			string          cmdName = cmd.FullName;
			// Full names must be unique across all categories, because the toolbar mappings and
			// auto-load state look commands up by this name.
			if (myCmdsByName.ContainsKey(cmdName)) {
				throw new ApplicationException();
			}
			uint            cmdID = FindNextCustomCommandID();
			if (cmdID == 0) {
				throw new ApplicationException();
			}
			cmd.SetIDInternal(cmdID);
			myCmdsByID[cmdID] = cmd;
			myCmdsByName[cmdName] = cmd;

			if (cmd.CanAddToToolbar)
				myToolbarCmds.Add(cmd);
		}

		public bool RemoveCustomCommand(CustomCommand cmd) {
			if (cmd == null)
				return false;

			bool    fRemoved = false;
			if (cmd.HasChildren()) {
				foreach (CustomCommand child in cmd.GetChildren()) {
					try {
						fRemoved |= RemoveCustomCommand(child);
					} catch {
						// keep looping to other commands
					}
				}
				return fRemoved;
			}

			try {
				// Removing cmd's from the collections are the only things require inside the try/catch.
				// Don't wrap the DCOM calls here, since it removes application functionality and serves
				// no recoverable purpose.
				fRemoved = myCmdsByID.Remove(cmd.ID);
				myCmdsByName.Remove(cmd.FullName);
				// Note:  we don't call RemoveScriptToolbarGlyph().  That is a fragile special-purpose method.
				if (cmd.CanAddToToolbar)
					myToolbarCmds.Remove(cmd);
			} catch {
				// keep looping to other commands
			}
			return fRemoved;
		}

		uint FindNextCustomCommandID() {
			// The upper bound is exclusive. With a min of 100 and a max of 103, only 100, 101 and
			// 102 are handed out. A min of 0 would make 0 a valid ID, and 0 is also the failure
			// value below.
			for (uint id = MinCustomCommandID; id < MaxCustomCommandID; id++) {
				if (!myCmdsByID.ContainsKey(id)) {
					return id;
				}
			}
			// A return of 0 means the range is used up. AddCustomCommand treats 0 as failure.
			return 0;		// error
		}

		void RegisterCustomCmds() {
			foreach (CustomCommand cmd in myCmdsByID.Values) {
				try {
					if (cmd.CanAddToToolbar || cmd.CanAddToMenu) {
						// Note:  we don't call RemoveScriptToolbarGlyph(), even though that would be proper
						// if AddScriptToolbarGlyph ever failed.  That is a fragile special-purpose method.
						int     glyphIndex = -1;
						string iconPath = cmd.IconFile;
						if (!string.IsNullOrEmpty(iconPath) && File.Exists(iconPath) && Vegas.COM.AddScriptToolbarGlyph(iconPath, out glyphIndex) == 0) {
							cmd.SetGlyphIndexInternal(glyphIndex);
						}
					}
					if (cmd.CanAddToKeybindings) {
						Vegas.COM.AddCustomCommand(cmd.Category, cmd.FullName, cmd.ID, cmd.GlyphIndex, cmd.FullDisplayName);
					}
				} catch (Exception) {
					// don't stop trying to load other commands
				}
			}
		}

		public int GetCustomCmdByToolbarIndex(int ndex, out CommandCategory category, out uint cmdID, out int glyphIndex, out string cmdName) {
			// An index past the end gives 1 and neutral out values.
			if (ndex < myToolbarCmds.Count) {
				CustomCommand   cmd = myToolbarCmds[ndex];
				category = cmd.Category;
				cmdID = cmd.ID;
				glyphIndex = cmd.GlyphIndex;
				cmdName = cmd.DisplayName;
				return 0;
			} else {
				category = CommandCategory.Unknown;
				cmdID = 0;
				glyphIndex = -1;
				cmdName = null;
				return 1;
			}
		}

		public int GetCustomCmdGlyphIndex(uint cmdID, out CommandCategory category, out int glyphIndex) {
			CustomCommand   cmd;
			if (myCmdsByID.TryGetValue(cmdID, out cmd)) {
				category = cmd.Category;
				glyphIndex = cmd.GlyphIndex;
				return 0;
			} else {
				category = CommandCategory.Unknown;
				glyphIndex = -1;
				return 1;
			}
		}

		public int GetCustomCmdMenuSelectMsg(uint cmdID, out string msg) {
			CustomCommand   cmd;
			if (myCmdsByID.TryGetValue(cmdID, out cmd)) {
				string          menuMsg = cmd.MenuSelectMessage;
				if (!string.IsNullOrEmpty(menuMsg)) {
					msg = menuMsg;
					return 0;
				}
			}
			msg = null;
			return 1;
		}

		public int GetCustomCmdInfo(uint cmdID, out CommandCategory category, out string name, out string scriptFile) {
			CustomCommand   cmd;
			if (myCmdsByID.TryGetValue(cmdID, out cmd)) {
				category = cmd.Category;
				name = cmd.DisplayName;
				if (cmd is ScriptCmd)
					scriptFile = ((ScriptCmd)cmd).ScriptFile;
				else
					scriptFile = null;
				return 0;
			} else {
				category = CommandCategory.Unknown;
				name = null;
				scriptFile = null;
				return 1;
			}
		}

		public void InvokeCustomCmd(uint cmdID) {
			CustomCommand   cmd;
			if (myCmdsByID.TryGetValue(cmdID, out cmd)) {
				cmd.InvokeCommand();
			}
		}

		public void InvokeCustomCmdByName(string cmdName) {
			CustomCommand       cmd;
			if (myCmdsByName.TryGetValue(cmdName, out cmd)) {
				cmd.InvokeCommand();
			}
		}

		/*
		**  Application Extensions
		*/

		private void LoadAppExtensions() {
			myEditCmdRoot.DisplayName = Vegas.LRZ("CommandCategory.Edit");
			myViewCmdRoot.DisplayName = Vegas.LRZ("CommandCategory.View");
			myToolsCmdRoot.DisplayName = Vegas.LRZ("CommandCategory.Tools");

			// Load internal commands first (so they appear first in menus)
			foreach(string modPath in myInternalCommandModules) {
				LoadAppExtension(modPath, true);
			}

			if (Appgrade.IsVegasPro() || Appgrade.IsVMS() || Appgrade.IsVMSHD() || Appgrade.IsVMSPE()) {
				foreach(string modPath in myExtraCommandModules) {
					LoadAppExtension(modPath, false);
				}
				ScanModuleDir(Path.Combine(HomeDirectory, "Vegas Application Extensions"), false);
				foreach(string prefix in GetModuleScanPath()) {
					string installDir = Path.Combine(prefix, "Application Extensions");
					ScanModuleDir(installDir, false);
				}
			}

			if (myEditCmdRoot.HasChildren())
				AddCustomCommand(myEditCmdRoot);
			if (myViewCmdRoot.HasChildren())
				AddCustomCommand(myViewCmdRoot);
			if (myToolsCmdRoot.HasChildren())
				AddCustomCommand(myToolsCmdRoot);
		}

		void LoadAppExtension(string modulePath, bool isInternal) {
			try {
				if (Directory.Exists(modulePath)) {
					ScanModuleDir(modulePath, isInternal);
				} else if (File.Exists(modulePath)) {
					ScanModule(new FileInfo(modulePath), isInternal);
				}
			} catch (Exception) {
				// Unable to load the application extension
				// But keep going w/ rest of Vegas startup
			}
		}

		void ScanModuleDir(String path, bool isInternal) {
			try {
				ScanModuleDir(new DirectoryInfo(path), isInternal);
			} catch (Exception) {
				/* don't care, if the dir doesn't exist SM Vegas will just rely on the others in the path and/or its internal set */
			}
		}

		void ScanModuleDir(DirectoryInfo dir, bool isInternal) {
			if (!dir.Exists)
				return;
			foreach (FileInfo file in dir.GetFiles()) {
				try {
					string          ext = file.Extension;
					if (string.IsNullOrEmpty(ext))
						continue;

					ext = ext.ToLower();
					switch (ext) {
					case ".dll":
					case ".exe":
						ScanModule(file, isInternal);
						break;
					}
				} catch (Exception) {
					// Unable to load the application extension
					// But keep going w/ rest of Vegas startup
				}
			}
		}

		void ScanModule(FileInfo file, bool isInternal) {
			Assembly asm = null;
			try {
				asm = Assembly.ReflectionOnlyLoadFrom(file.FullName);
			} catch (Exception) {
				// Hack:  On Vista only, CLR can't bind to the Sony.RaldaVo.Skins assembly
				// because the policy file is injected by the .NET CLR and returns bad results.  Call
				// ApplyPolicy explicitly and use the returned key which avoids the Fusion bug.
				string  key = AppDomain.CurrentDomain.ApplyPolicy(file.FullName);
				asm = Assembly.ReflectionOnlyLoad(key);
			}

			if (null == asm)
				return;
			foreach (Type type in asm.GetExportedTypes()) {
				if (type.IsClass == false || type.IsPublic == false)
					continue;

				Type itf = type.GetInterface("ICustomCommandModule");
				if (null != itf) {
					//this is not a secure module so we lets bail!
					if (((VerifyAsm(asm) == false) && (isInternal == false))) {
						continue;
					}

                    // Type discovery uses the reflection-only copy. The assembly is loaded again
                    // for execution from its file before any instance is created.
                    Assembly moduleAssembly = Assembly.LoadFrom(file.FullName);
                    ICustomCommandModule module = (ICustomCommandModule)moduleAssembly.CreateInstance(type.FullName);

					module.InitializeModule(VegasDomainManager.GetVegas());
					ICollection cmds = module.GetCustomCommands();
					// A null command list stops scanning the rest of the types in this assembly,
					// not just this type.
					if (cmds == null)
						break;

					// Only Edit, View and Tools commands are attached to a menu root. Commands in
					// any other category are left unregistered.
					foreach (CustomCommand cmd in cmds) {
						switch (cmd.Category) {
						case CommandCategory.Edit:
							myEditCmdRoot.AddChild(cmd);
							break;
						case CommandCategory.View:
							myViewCmdRoot.AddChild(cmd);
							break;
						case CommandCategory.Tools:
							myToolsCmdRoot.AddChild(cmd);
							break;
						default:		// don't bother testing for Script or other Category's
							break;
						}
					}
				}
			}
		}

		private bool VerifyAsm(Assembly asm) {
			bool result = false;

			//Vegas Pro is excepted from license verification
			if (!Appgrade.IsVegasPro()) {
				if (asm != null) {
					Module  asmMdl = asm.ManifestModule;

					// Verify that a license exists and is valid for Plugins shipped with Vision level builds.
					// The old code (V7 and V8) used the version resource of the assembly but because of
					// V9's plugin architecture changes that is no longer possible.  Plugins are free to change
					// their version resource however they wish.
					string  asmLicensePath = asm.Location.Replace(asmMdl.Name, "MovieStudioPlugin.license");
					// A per-assembly "<dll>.license" file takes precedence. Only when it is
					// missing is the shared licence file in the same folder consulted.
					if (File.Exists(asm.Location + ".license")) {
						result = VerifyEncryptedString(asm.FullName, GetXMLString(asm.Location + ".license", "license_number"), GetXMLString(asm.Location + ".license", "verifystring"));
					} else if (File.Exists(asmLicensePath)) {
						RegistryKey machIDKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", false);
						string machineID = (machIDKey.GetValue("ProductId") as string);

						// The shared licence first has to match this machine's ProductId. If that
						// fails, a signed expiration date that is still in the future also grants
						// the licence.
						if (machineID == GetXMLString(asmLicensePath, "machineid")) {
							result = VerifyEncryptedString((string)machineID, GetXMLString(asmLicensePath, "license_number"), GetXMLString(asmLicensePath, "verifystring"));
						}

						if (!result) {
							string expDate = GetXMLString(asmLicensePath, "expirationdate");

							if (VerifyEncryptedString(expDate, GetXMLString(asmLicensePath, "license_number"), GetXMLString(asmLicensePath, "verifystring"))) {
								DateTime dateExp = DateTime.Parse(expDate);

								if (dateExp > DateTime.Now) {
									result = true;
								}
							}
						}
					}
				}
			} else {
				result = true;
			}
			return result;
		}

		private string GetXMLString(string fileName, string nodeName) {
			string result = "";
			StreamReader sr = new StreamReader(fileName);
			if (sr != null) {
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(sr);
				XmlNode dataXMLnode = xmlDoc.SelectSingleNode("data");
				if (dataXMLnode != null) {
					XmlNode xmlnode = dataXMLnode.SelectSingleNode(nodeName);
					if (xmlnode != null) {
						result = xmlnode.InnerText;
					}
				}

				sr.Close();
			}

			return result;
		}

		private bool VerifyEncryptedString(string stringToVerifyAgainst, string stringToVerify, string expirationDateString) {
			bool result = false;
			if (stringToVerifyAgainst != null && stringToVerifyAgainst != "" &&
				stringToVerify != null && stringToVerify != "") {
					bool testKey = true;
					// Keys are tried from the last to the first. The expiry check below runs only
					// when the match is not on the last key, because testKey becomes false after
					// the first failed key.
					for (int i = (PublicKeys.publicKeys.Length - 1); i >= 0; i--) {
						//Obtain a public key's properties.
						RSACryptoServiceProvider rsaCSP = new RSACryptoServiceProvider();

						//Verify the signature with the public key.
						rsaCSP.ImportCspBlob(PublicKeys.publicKeys[i]);

						// The signature is checked over the UTF-32 bytes of the expected string,
						// using SHA-1, against the base64-decoded licence number.
						if (rsaCSP.VerifyData(System.Text.Encoding.UTF32.GetBytes(stringToVerifyAgainst), new SHA1CryptoServiceProvider(), Convert.FromBase64String(stringToVerify))) {
							if (!testKey) {
								//Cryptoplug 1.5 code
								char[] expirationDateCharArray = expirationDateString.ToCharArray();
								int sizeOfCharArray = expirationDateCharArray.GetLength(0);
								char[] newSizeOfCharArray = new char[sizeOfCharArray];

								for (int j = 0; j < (sizeOfCharArray / 2); j++) {
									newSizeOfCharArray[j * 2] = expirationDateCharArray[j];
									newSizeOfCharArray[(j * 2) + 1] = expirationDateCharArray[sizeOfCharArray - (j + 1)];
								}

								Array.Reverse(newSizeOfCharArray);
								string expirationDateStringReversed = new string(newSizeOfCharArray);

								long longDateReal = Int64.Parse(expirationDateStringReversed);
								DateTime expirationDateRealIgnores = new DateTime(longDateReal);
								if (expirationDateRealIgnores < DateTime.Now) {
									result = false;
									break;
								}
							}

							result = true;
							break;
						} else {
							testKey = false;
						}
					}
				}
			return result;
		}

		/*
		**  Dock View
		*/

		public bool GetFirstDockView(out IDockView dockView) {
			dockView = null;
			foreach (IDockView indockView in myDockViews.Values) {
				dockView = indockView;
				return true;
			}
			return false;
		}

		public bool GetNextDockView(IDockView current, out IDockView dockView) {
			dockView = null;
			bool            fFound = false;
			foreach (IDockView indockView in myDockViews.Values) {
				if (fFound) {
					dockView = indockView;
					return true;
				}
				if (indockView == current)
					fFound = true;
			}
			return false;
		}

		public bool FindDockView(string instanceName, out IDockView dockview) {
			return myDockViews.TryGetValue(instanceName, out dockview);
		}

		public bool ActivateDockView(string instanceName) {
			IDockView  dockview;
			if (FindDockView(instanceName, out dockview)) {
				IDockWindow  dockWindow = dockview.DockWindow;
				if (dockWindow != null) {
					dockWindow.BringToTop();
				}
				return true;
			}
			return false;
		}

		uint NextDockWindowID() {
			// There is one slot per managed window ID, 500 through 599 inclusive, which is 100
			// IDs. ID 503 maps to slot 3.
			IDockView[] ids = new IDockView[100];
			foreach (IDockView indockView in myDockViews.Values) {
				uint     id = indockView.DockWindowID;
				if (IDW_ManagedWindow <= id && IDW_ManagedWindow_Last >= id) {
					uint     nIndex = id - IDW_ManagedWindow;
					// Two views that claim the same managed ID are an inconsistent state and raise
					// an exception rather than being handed out again.
					if (ids[nIndex] != null) {
						throw new ApplicationException();
					}
					ids[nIndex] = indockView;
				}
			}
			// This returns the lowest free ID. If every slot is taken, the throw below occurs.
			for (uint n = 0; n < ids.Length; n++) {
				if (ids[n] == null) {
					return IDW_ManagedWindow + n;
				}
			}
			throw new ApplicationException();
		}

		internal void LoadDockView(IDockView dockview) {
			if (dockview == null) {
				throw new ArgumentNullException();
			}
			string          instanceName = dockview.InstanceName;
			if (string.IsNullOrEmpty(instanceName)) {
				throw new ArgumentException();
			}
			if (myDockViews.ContainsKey(instanceName)) {
				// already started
				return;
			}

			try {
				uint            dockWindowID = dockview.DockWindowID;
				// A zero ID means the view has no fixed window ID and needs one from the managed
				// range.
				if (dockWindowID == 0) {
					dockview.DockWindowID = NextDockWindowID();
				}

				// The view is registered before the host window is created, so the catch below can
				// remove it again if creation or InvokeLoaded fails.
				myDockViews[instanceName] = dockview;
				Vegas.COM.CreateDockWindow(dockview, dockview.DisplayName, dockview.DockWindowID, dockview.HasModalDockWindow);

				dockview.InvokeLoaded();
			} catch (Exception e) {
				myDockViews.Remove(instanceName);
				DisposeDockView(dockview);
				throw e;
			}
		}

		public void LoadDockView(string className) {
			if (String.IsNullOrEmpty(className)) {
				throw new ArgumentNullException();
			}
			IDockView  dockview = (IDockView)VegasAssembly.CreateInstance(className);
			LoadDockView(dockview);
		}

		public void FreeDockView(IDockView dockView) {
			try {
				myDockViews.Remove(dockView.InstanceName);
			}catch(Exception) {
			}
			finally {
				DisposeDockView(dockView);
			}
		}

		void DisposeDockView(IDockView dockview) {
			try {
				if (dockview != null) {
					IDisposable     disp = dockview as IDisposable;
					if (disp != null) {
						disp.Dispose();
					}
				}
			} catch (Exception) {}
		}

		public void GetDefaultDockWindowState(IDockView dockView, out DockWindowStyle windowStyle, out int floatingLeft, out int floatingTop, out int floatingWidth, out int floatingHeight) {
			if (dockView is DockableControl) {
				DockableControl     dockableControl = (DockableControl)dockView;
				Point           location = dockableControl.DefaultFloatingLocation;
				Size           size = dockableControl.DefaultFloatingSize;
				windowStyle = dockableControl.DefaultDockWindowStyle;
				floatingLeft = location.X;
				floatingTop = location.Y;
				floatingWidth = size.Width;
				floatingHeight = size.Height;
			} else {
				windowStyle = DockWindowStyle.Docked;
				floatingLeft = 200;
				floatingTop = 200;
				floatingWidth = 320;
				floatingHeight = 240;
			}
		}

		public int GetDockWindowState(IDockView dockView, ref uint dockStyle, ref ulong dockInfo, ref int floatingWidth, ref int floatingHeight, ref int normalLeft, ref int normalTop, ref int normalRight, ref int normalBottom) {
			LoadDockWindowState();
			DockWindowState    dockWindowState;
			if (myDockWindowState.TryGetValue(dockView.InstanceName, out dockWindowState)) {
				dockStyle = dockWindowState.DockStyle;
				dockInfo = dockWindowState.DockInfo;
				floatingWidth = dockWindowState.FloatingWidth;
				floatingHeight = dockWindowState.FloatingHeight;
				normalLeft = dockWindowState.NormalLeft;
				normalTop = dockWindowState.NormalTop;
				normalRight = dockWindowState.NormalRight;
				normalBottom = dockWindowState.NormalBottom;
				return 0;
			}
			return 1;
		}

		public int SetDockWindowState(IDockView dockView, uint dockStyle, ulong dockInfo, int floatingWidth, int floatingHeight, int normalLeft, int normalTop, int normalRight, int normalBottom) {
			LoadDockWindowState();
			// A view that does not persist its state has its stored entry removed, and the call
			// still reports success.
			if (!dockView.PersistDockWindowState) {
				myDockWindowState.Remove(dockView.InstanceName);
				return 0;
			}
			DockWindowState    dockWindowState;
			if (!myDockWindowState.TryGetValue(dockView.InstanceName, out dockWindowState)) {
				dockWindowState = new DockWindowState();
				myDockWindowState[dockView.InstanceName] = dockWindowState;
			}
			dockWindowState.DockStyle = dockStyle;
			dockWindowState.DockInfo = dockInfo;
			dockWindowState.FloatingWidth = floatingWidth;
			dockWindowState.FloatingHeight = floatingHeight;
			dockWindowState.NormalLeft = normalLeft;
			dockWindowState.NormalTop = normalTop;
			dockWindowState.NormalRight = normalRight;
			dockWindowState.NormalBottom = normalBottom;

			return 0;
		}

		public bool GetAutoLoadCommandName(out string commandName, IDockView dockView) {
			commandName = "";
			bool returnCode = false;
			if (dockView != null) {
				if (dockView is DockableControl) {
					DockableControl dockableControl = (DockableControl)dockView;
					if (dockableControl.AutoLoadCommand != null) {
						commandName = dockableControl.AutoLoadCommand.FullName;
						returnCode = true;
					}
				}
			}
			return returnCode;
		}

		void SetDockViewAutoLoad(IDockView dockView, bool autoLoad) { // RenderStatus and Generic Sync Status
			// Auto-load state is only recorded once the state has been loaded. Before that, this
			// call does nothing.
			if (myDockWindowState == null)
				return;

			// A view that does not persist its state has any saved entry dropped, including its
			// auto-load command.
			if (!dockView.PersistDockWindowState) {
				myDockWindowState.Remove(dockView.InstanceName);
				return;
			}

			DockWindowState    dockWindowState;
			if (!myDockWindowState.TryGetValue(dockView.InstanceName, out dockWindowState)) {
				dockWindowState = new DockWindowState();
				myDockWindowState[dockView.InstanceName] = dockWindowState;
			}

			if (autoLoad && (dockView is DockableControl)) {
				DockableControl     dockableControl = (DockableControl)dockView;
				if (dockableControl.AutoLoadCommand != null) {
					dockWindowState.AutoLoadCmd = dockableControl.AutoLoadCommand.FullName;
					return;
				}
			}

			dockWindowState.AutoLoadCmd = null;
		}

		void ClearDockWindowAutoLoadState() { // RenderStatus and Generic Sync Status
			if (myDockWindowState == null)
				return;

			foreach (DockWindowState dockWindowState in myDockWindowState.Values) {
				dockWindowState.AutoLoadCmd = null;
			}
		}

		public void CreateDefaultDockViews() { //at Vegas start up, call at creation state restore
			LoadDockWindowState();
			// Each saved state whose auto-load name matches a registered command reopens its view
			// through that command. Names with no matching command are ignored.
			foreach (DockWindowState dockWindowState in myDockWindowState.Values) {
				CustomCommand       cmd;
				if (dockWindowState.AutoLoadCmd != null && myCmdsByName.TryGetValue(dockWindowState.AutoLoadCmd, out cmd)) {
					cmd.InvokeCommand();
				}
			}
		}

		static Dictionary<string, DockWindowState> ReadDockWindowStates(BinaryReader reader) {
			Dictionary<string, DockWindowState> states = new Dictionary<string, DockWindowState>();
			// The read order must match WriteDockWindowStates field for field: a count, then per
			// entry the name, style, info, six ints and an optional auto-load name. Any change on
			// one side needs the same change on the other, or older files will fail to load.
			int                 count = reader.ReadInt32();
			for (int i = 0; i < count; i++) {
				string              instanceName = reader.ReadString();
				DockWindowState     dockWindowState = new DockWindowState();
				dockWindowState.DockStyle = reader.ReadUInt32();
				dockWindowState.DockInfo = reader.ReadUInt64();
				dockWindowState.FloatingWidth = reader.ReadInt32();
				dockWindowState.FloatingHeight = reader.ReadInt32();
				dockWindowState.NormalLeft = reader.ReadInt32();
				dockWindowState.NormalTop = reader.ReadInt32();
				dockWindowState.NormalRight = reader.ReadInt32();
				dockWindowState.NormalBottom = reader.ReadInt32();
				// A flag precedes the auto-load name, so that a null name survives the round trip.
				// A true flag is followed by the string and a false flag by nothing.
				dockWindowState.AutoLoadCmd = reader.ReadBoolean() ? reader.ReadString() : null;
				states[instanceName] = dockWindowState;
			}
			return states;
		}

		static void WriteDockWindowStates(BinaryWriter writer, Dictionary<string, DockWindowState> states) {
			// The layout written here is the one ReadDockWindowStates expects. An entry with no
			// auto-load command writes false and then skips the string.
			writer.Write(states.Count);
			foreach (KeyValuePair<string, DockWindowState> entry in states) {
				DockWindowState     dockWindowState = entry.Value;
				writer.Write(entry.Key);
				writer.Write(dockWindowState.DockStyle);
				writer.Write(dockWindowState.DockInfo);
				writer.Write(dockWindowState.FloatingWidth);
				writer.Write(dockWindowState.FloatingHeight);
				writer.Write(dockWindowState.NormalLeft);
				writer.Write(dockWindowState.NormalTop);
				writer.Write(dockWindowState.NormalRight);
				writer.Write(dockWindowState.NormalBottom);
				writer.Write(dockWindowState.AutoLoadCmd != null);
				if (dockWindowState.AutoLoadCmd != null)
					writer.Write(dockWindowState.AutoLoadCmd);
			}
		}

		void LoadDockWindowState() {
			if (myDockWindowState == null) {
				try {
					string              appData = myVegas.GetApplicationDataPath(Environment.SpecialFolder.ApplicationData);
					string              filePath = Path.Combine(appData, "CustomDockViews.dat");
					if (!File.Exists(filePath)) {
						myDockWindowState = new Dictionary<string, DockWindowState>();
						return;
					}

					// The file is opened with FileShare.None, so a second instance reading or
					// writing at the same moment fails. Any such failure falls back to an empty
					// state.
					using (Stream file = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None)) {
						BinaryReader    reader = new BinaryReader(file);
						myDockWindowState = ReadDockWindowStates(reader);
					}
				} catch (Exception) {
					// Either (a) the app data file doesn't exist (ugh but non-fatal regardless) or
					// (b) the app data file is corrupt (ugh but non-fatal regardless).
					// Either way, we'll rebuild the app data file when we're finally asked to do so,
					// likely during closing.
					myDockWindowState = new Dictionary<string, DockWindowState>();
				}
			}
		}

		void SaveDockWindowState() {
			string              filePath = null;
			try {
				string              appData = myVegas.GetApplicationDataPath(Environment.SpecialFolder.ApplicationData);
				filePath = Path.Combine(appData, "CustomDockViews.dat");
				// Having no dock state at all is stored as the absence of the file.
				if (myDockWindowState == null || myDockWindowState.Count == 0) {
					TryDeleteFile(filePath);
					return;
				}

				using (Stream file = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None)) {
					BinaryWriter    writer = new BinaryWriter(file);
					WriteDockWindowStates(writer, myDockWindowState);
					writer.Flush();
					file.Close();
				}
			} catch (Exception) {
				// Something bad happened while saving (maybe two Vegas's raced).  We could log this
				// and display an error, but it's probably better not to bother the user.  We'll just
				// abort.

				// Also, delete the app data file, since the in-memory data is definitive and may be
				// better than the stale app data file.
				TryDeleteFile(filePath);
			}
		}

		/// <summary>
		/// Dock views are asked in turn. The first one that returns 1 stops the loop and that value
		/// is returned. A view that throws counts as 0, so a single failing view cannot block
		/// closing.
		/// </summary>
		public int AppWindowClosing(IntPtr hwndApp) {
			int     result = 0;
			foreach (IDockView dockView in myDockViews.Values) {
				try {
					result = dockView.InvokeAppWindowClosing(hwndApp);
					if (1 == result)
						break;
				} catch (Exception) {
					// keep looping to other dock windows
					// We don't really want to non-zero methods to crash, but don't prohibit
					// the user from closing Vegas.
					result = 0;
				}
			}
			// Don't save "closed" state here.  The dock views indicated they were okay
			// with the close, but it's possible the close will be aborted in which case
			// if + SaveDockWindowState() + closed + abort we'd leave the auto load
			// state lying around.
			return result;
		}

		public void AppWindowClosed() {
			// Every auto-load command is cleared first, and then only the views still open when
			// the app window closes set theirs again. A view closed earlier in the session is
			// therefore not reopened at the next start.
			ClearDockWindowAutoLoadState();
			foreach (IDockView dockView in myDockViews.Values) {
				try {
					SetDockViewAutoLoad(dockView, true);
					dockView.InvokeAppWindowClosed();
				} catch (Exception) {
					// keep looping to other dock windows
					// We don't really want caller to care.
				}
			}
		}

		public void SavePrefs() {
			PersistToolbarMappings();
			SaveDockWindowState();
		}

		/// <summary>
		/// The first query for a module ID returns 0 and records it. Every later query for the same
		/// ID returns 1.
		/// </summary>
		public int IsVideoDeviceModuleAllowed(Guid moduleID) {
			if (myVideoDeviceModules.ContainsKey(moduleID))
				return 1;
			myVideoDeviceModules[moduleID] = true;
			return 0;
		}

		/*
		**  Scripting
		*/

		void InitScriptCmds() {		// Should be done when we initialize commands and when scripts change [which is handled by DeinitScriptCmds/ScanScriptDir]
			// Always show "Script" menu/toolbar (even for AE which does not support scripting) to stabilize the menu and toolbar layout -- this has a small negative impact to the [hypothetical] user which cannot run script, but simplifies our code.
			myScriptCmdRoot = new ScriptCmd("Script");
			myScriptCmdRoot.DisplayName = Vegas.LRZ("CommandCategory.Script");

			// Script folders are scanned only in this edition. Other editions get an empty Script
			// root, which is not registered.
			if (Appgrade.IsVegasPro()) {
				// Scan for plugin scripts in our private AppData folders
				ScanScriptDir(Path.Combine(HomeDirectory, "Vegas Script Menu"), myScriptCmdRoot);
				foreach (string prefix in GetModuleScanPath()) {
					string                  scriptDir = Path.Combine(prefix, "Script Menu");
					ScanScriptDir(scriptDir, myScriptCmdRoot);
				}
			}
			
			if (myScriptCmdRoot.HasChildren()) {
				AddCustomCommand(myScriptCmdRoot);
			}
		}

		void ScanScriptDir(String path, ScriptCmd parent) {
			try {
				ScanScriptDir(new DirectoryInfo(path), parent);
			} catch (Exception) {
				// don't care, if the dir doesn't exist SM Vegas will
				// just rely on the other directorys in the path
			}
		}

		void ScanScriptDir(DirectoryInfo dir, ScriptCmd parent) {
			try {
				if (!dir.Exists)
					return;

				// Subfolders become submenus only if they contain scripts. They are added before
				// the files, so folders appear first.
				foreach (DirectoryInfo subDir in dir.GetDirectories()) {
					try {
						ScriptCmd           bindCmd = new ScriptCmd(subDir.Name);
						ScanScriptDir(subDir, bindCmd);
						if (bindCmd.HasChildren()) {
							parent.AddChild(bindCmd);
						}
					} catch (Exception) {
						// keep going with other commands
					}
				}
				foreach (FileInfo file in dir.GetFiles()) {
					try {
						ScanScriptFile(file, parent);
					} catch (Exception) {
						// keep going with other commands
					}
				}
			} catch (Exception) {
			}
		}

		void ScanScriptFile(FileInfo file, ScriptCmd parent) {
			// Files whose script engine cannot be determined are ignored.
			if (ScriptHost.ScriptEngineType.Unknown == ScriptHost.ScriptEngineTypeForFile(file.FullName, 0))
				return;
			ScriptCmd           bindCmd = new ScriptCmd(Path.GetFileNameWithoutExtension(file.Name), file.FullName);
			parent.AddChild(bindCmd);
		}

		void FreeScriptCmds() {
			if (myScriptCmdRoot != null) {
				RemoveCustomCommand(myScriptCmdRoot);
				myScriptCmdRoot = null;
			}
		}

		public void OnCustomCmdMenuPopup(CommandCategory category, UIntPtr hmenu) {
			int             nCountBefore = MS.GetMenuItemCount(hmenu);
			// The separator goes in only when the host already put stock items in the menu.
			if (0 < nCountBefore) {
				// separate our list from stock menu items
				MS.AppendMenu(hmenu, MS.MenuFlags.MF_SEPARATOR, 0, null);
			}

			CustomCommand           cmdRoot = null;
			switch (category) {
				case CommandCategory.Edit:
					cmdRoot = myEditCmdRoot;
					break;
				case CommandCategory.View:
					cmdRoot = myViewCmdRoot;
					break;
				case CommandCategory.Tools:
					cmdRoot = myToolsCmdRoot;
					break;
				case CommandCategory.Script:
					cmdRoot = myScriptCmdRoot;
					break;
				default:
					throw new ApplicationException();
			}

			bool fFoundCommand = false;
			if (cmdRoot != null) {
				fFoundCommand = BuildMenu(hmenu, cmdRoot);
			}
			
			// If the menu would otherwise be empty, a greyed placeholder is added. Its ID is
			// ID_CUSTOM_COMMANDS_FIRST_00 plus the category value, so category value 2 gives
			// 44762.
			if(nCountBefore == 0 && !fFoundCommand) {
				/* Vegas 10
				 * DCOM + dpi scaling seems to lead to the menu popup shifting.  This only happens when our menu is initially
				 * empty.  We avoid by shosing a menu item that isn't empty.  This doesn't feel like a robust fix.
				 */
				uint        nullCmdID = ID_CUSTOM_COMMANDS_FIRST_00 + (uint)category;
				string      nullMenuItemText = Vegas.LRZ(String.Format("NullMenuItem.{0}", category.ToString()));
				MS.AppendMenu(hmenu, MS.MenuFlags.MF_GRAYED, nullCmdID, nullMenuItemText);
			}
		}

		bool BuildMenu(UIntPtr hmenu, CustomCommand cmd) {
			bool            fFoundCommand = false;
			if (cmd.HasChildren()) {
				UIntPtr     wtfhmenu = hmenu;
				// The root's children are appended directly to the supplied menu. Each deeper
				// level gets its own popup.
				if (cmd.Parent != null) {
					wtfhmenu = MS.CreatePopupMenu();
				}
				foreach (CustomCommand child in cmd.GetChildren()) {
					fFoundCommand |= BuildMenu(wtfhmenu, child);
				}
				// A popup is attached only if some descendant added an item. Otherwise the popup
				// created above is not attached.
				if (fFoundCommand && wtfhmenu != hmenu) {
					// Could be an empty popup... or the caller may not display empty popups
					MS.AppendMenu(hmenu, MS.MenuFlags.MF_POPUP, wtfhmenu.ToUInt32(), cmd.DisplayName);
				}
			} else {
				// An ID of 0 means the command was never registered, for example because a
				// duplicate name was rejected. Such a command is not shown.
				if (0 != cmd.ID && cmd.CanAddToMenu) {
					cmd.OnMenuPopupInternal();
					MS.MenuFlags        flags = MS.MenuFlags.MF_STRING;
					if (!cmd.Enabled)
						flags |= MS.MenuFlags.MF_GRAYED;
					if (cmd.Checked)
						flags |= MS.MenuFlags.MF_CHECKED;
					
					MS.AppendMenu(hmenu, flags, cmd.ID, cmd.MenuItemName);
					fFoundCommand = true;
				}
			}
			return fFoundCommand;
		}

		public void BeginPersistToolbarCmds() {// done constructing the toolbar, begin persisting it
			// Starting a new capture discards the mappings loaded at startup. It also marks them
			// dirty, so the next SavePrefs rewrites or deletes the file even if no command is
			// persisted.
			myToolbarMappings = new Dictionary<uint,ToolbarMapping>();
			myToolbarMappingsChanged = true;
		}

		public void PersistToolbarCmd(uint cmdID) {
			CustomCommand       cmd;
			if (myCmdsByID.TryGetValue(cmdID, out cmd)) {
				// Mappings are keyed by the ID the command has this session. The full name is
				// stored so that the next session can remap that ID.
				myToolbarMappings[cmdID] = new ToolbarMapping(cmd);
			}
		}

		public void EndPersistToolbarCmds() {// done persisting the toolbar for this time (eg, stop accepting PersistToolbarCmds and prepare for PersistToolbarMappings)
		}

		/// <summary>
		/// A persist ID that has no saved mapping is passed through unchanged as the new ID. A
		/// saved mapping is resolved by full name, because IDs may have shifted between sessions.
		/// If the named command no longer exists, the result is 1 with a new ID of 0.
		/// </summary>
		public int GetCustomCmdByPersistID(uint persistID, out uint newID) {// map from cmd Index (eg, cmdId from toolbar button) to GUID (could fail if the script doesn't think the cmd exists now, and then return 0)
			ToolbarMapping  mapping;
			if (myToolbarMappings != null && myToolbarMappings.TryGetValue(persistID, out mapping)) {
				CustomCommand   cmd;
				if (myCmdsByName.TryGetValue(mapping.name, out cmd)) {
					newID = cmd.ID;
					return 0;
				} else {
					newID = 0;
					return 1;
				}
			} else {
				newID = persistID;
				return 0;
			}
		}

		/// <summary>
		/// The layout is a count, then per entry the persist ID, the category as int, a flag with
		/// an optional name, and the old ID. It must stay in step with WriteToolbarMappings.
		/// </summary>
		static Dictionary<uint,ToolbarMapping> ReadToolbarMappings(BinaryReader reader) {
			Dictionary<uint,ToolbarMapping> mappings = new Dictionary<uint,ToolbarMapping>();
			int                 count = reader.ReadInt32();
			for (int i = 0; i < count; i++) {
				uint                persistID = reader.ReadUInt32();
				ToolbarMapping      mapping = new ToolbarMapping();
				mapping.category = (CommandCategory)reader.ReadInt32();
				// A false flag means the name was null when written. Such a mapping can never be
				// matched in GetCustomCmdByPersistID.
				mapping.name = reader.ReadBoolean() ? reader.ReadString() : null;
				mapping.id = reader.ReadUInt32();
				mappings[persistID] = mapping;
			}
			return mappings;
		}

		/// <summary>
		/// The field order must mirror ReadToolbarMappings.
		/// </summary>
		static void WriteToolbarMappings(BinaryWriter writer, Dictionary<uint,ToolbarMapping> mappings) {
			writer.Write(mappings.Count);
			foreach (KeyValuePair<uint,ToolbarMapping> entry in mappings) {
				writer.Write(entry.Key);
				writer.Write((int)entry.Value.category);
				writer.Write(entry.Value.name != null);
				if (entry.Value.name != null)
					writer.Write(entry.Value.name);
				writer.Write(entry.Value.id);
			}
		}

		void PersistToolbarMappings() {
			if (!myToolbarMappingsChanged)
				return;

			string              filePath = null;
			try {
				string              appData = myVegas.GetApplicationDataPath(Environment.SpecialFolder.ApplicationData);
				filePath = Path.Combine(appData, "tbmappings.dat");
				// An empty or missing set of mappings removes the file rather than writing a
				// zero-count file.
				if (myToolbarMappings == null || myToolbarMappings.Count == 0) {
					TryDeleteFile(filePath);
				} else {
					using (Stream file = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None)) {
						BinaryWriter    writer = new BinaryWriter(file);
						WriteToolbarMappings(writer, myToolbarMappings);
						writer.Flush();
						file.Close();
					}
				}
				// The dirty flag is cleared only after a successful write or delete. A failure
				// leaves it set, so the next save tries again.
				myToolbarMappingsChanged = false;
			} catch (Exception) {
				// Something bad happened while saving (maybe two Vegas's raced).  We could log this
				// and display an error, but it's probably better not to bother the user.  We'll just
				// abort.

				// Also, delete the app data file, since the in-memory data is definitive and may be
				// better than the stale app data file.
				TryDeleteFile(filePath);
			}
		}

		void LoadToolbarMappings() {
			// This is cleared first, so that a missing or unreadable file leaves no mappings. In
			// that case every persist ID maps to itself.
			myToolbarMappings = null;
			try {
				string              appData = myVegas.GetApplicationDataPath(Environment.SpecialFolder.ApplicationData);
				string              filePath = Path.Combine(appData, "tbmappings.dat");
				if (!File.Exists(filePath))
					return;

				using (Stream file = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None)) {
					BinaryReader    reader = new BinaryReader(file);
					myToolbarMappings = ReadToolbarMappings(reader);
				}
			} catch (Exception) {
				// Either (a) the app data file doesn't exist (ugh but non-fatal regardless) or
				// (b) the app data file is corrupt (ugh but non-fatal regardless).
				// Either way, we'll rebuild the app data file when we're finally asked to do so,
				// likely during closing.
			}
		}

		TutorCallback GetTutorCallback(string name) {
			TutorCallback tut;
			if(!myTutorCallbacks.TryGetValue(name, out tut)) {
				tut = new TutorCallback();
				tut.Name = name;
				myTutorCallbacks[name] = tut;
			}
			return tut;
		}

		public void RemoveTutorCallback(string name) {
			myTutorCallbacks.Remove(name);
		}

		public void SetTutorCallback(string name, TutorRectHandler handler) {
			GetTutorCallback(name).GetRect = handler;
		}

		public void SetTutorCallback(string name, TutorProceedHandler handler) {
			GetTutorCallback(name).CanProceed = handler;
		}

		public int GetTutorRect(string callbackName, out MS.RECT rect) {
			rect = new MS.RECT();

			// This lookup creates and stores an empty entry for an unknown name, so the result is
			// never null.
			TutorCallback tut = GetTutorCallback(callbackName);
			if (tut == null) {
				return -2147467259; //E_FAIL (bad)
			}

			if (tut.GetRect == null) {
				return -2147467259; //E_FAIL (bad)
			}

			Rectangle r = tut.GetRect();
			rect.Left = r.Left;
			rect.Top = r.Top;
			rect.Right = r.Right;
			rect.Bottom = r.Bottom;
			return 0; //S_OK (good)
		}

		public int CanTutorProceed(string callbackName) {
			TutorCallback tut = GetTutorCallback(callbackName);
			if (tut == null) {
				return -2147467259; //E_FAIL (bad)
			}

			if (tut.CanProceed == null) {
				return -2147467259; //E_FAIL (bad)
			}

			// 1 is returned when the handler says no, which is distinct from the failure code
			// above.
			if (tut.CanProceed() == true) {
				return 0; //S_OK (good)
			}

			return 1; //S_FALSE (not so good)
		}

	}
}

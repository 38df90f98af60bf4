/*
 * Registers five archive types in a shared registry and offers them as host commands, then exports
 * a clone of the open project through the exporter each type creates. Legacy commands show a save
 * dialog, optionally archive media, and walk the media pool, tracks, markers and regions into the
 * exporter. The newer ArchiveCommand entries run a staged pipeline through ExecuteSteps, whose
 * export stage performs the same walk for each project. The fields exporter, logger and
 * exportedMediaIDs hold one run's state, so they must be set before ExportAll is called. The
 * *LogIgnored helpers log project features the export does not carry over.
 */
using Sony.RaldaVo.Archive;
using Sony.Vegas;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ProjectInterchange.Resources.Export;
using ProjectInterchange.Resources.Import;

namespace LorveNo
{
	/// <summary>
	/// Host command module; InitializeModule has to run before GetCustomCommands, because the
	/// ArchiveCommand entries and the settings path read myVegas.
	/// </summary>
	public class ProjectInterchangeExporter : ICustomCommandModule
	{
		/// <summary>
		/// Catch blocks compare exception messages to this value, so an exception thrown with
		/// exactly this message counts as a user cancellation rather than a failure.
		/// </summary>
		public const string ExportCancelledExceptionMsg = "cancelled";

		private Vegas myVegas;
		/// <summary>
		/// Created per run by the archive type's GetExporter factory; ExportAll and the Export*
		/// helpers all call into it.
		/// </summary>
		private IExporter exporter;
		/// <summary>
		/// Set at the start of a run and cleared afterwards; all logging helpers write through it,
		/// so they only work during a run.
		/// </summary>
		private LogFile logger;
		/// <summary>
		/// Loaded once by GetGlobalSettings and then cached for the module's lifetime.
		/// </summary>
		private XmlSettings m_settings;

		/// <summary>
		/// Settings key that chooses between the legacy and the new command set; it is written as
		/// false when the file lacks it.
		/// </summary>
		private static readonly string prefName_useOldCmds = "UseVegas12Commands";

		/// <summary>
		/// Signature the export steps use to write one project to a given output path.
		/// </summary>
		internal delegate void ExportProjectDelegate(string outputFile, Project project);

		public void InitializeModule(Vegas vegas)
		{
			myVegas = vegas;
		}

		public ICollection GetCustomCommands()
		{
			CustomCommand command11FCP7 = new CustomCommand(CommandCategory.File, "Final Cut Pro 7 Export");
			// The handlers read the registry when invoked, not now, so the entries assigned
			// further below already exist by the time a command fires.
			command11FCP7.Invoked += (sender, args) => { HandleInvokedInternal(ArchiveTypeRegistry.Instance["fcp7"]); };
			CustomCommand command11AE = new CustomCommand(CommandCategory.File, "After Effects Export");
			command11AE.Invoked += (sender, args) => { HandleInvokedInternal(ArchiveTypeRegistry.Instance["premiere"]); };
			CustomCommand command11FCPX = new CustomCommand(CommandCategory.File, "Final Cut Pro X Export");
			command11FCPX.Invoked += (sender, args) => { HandleInvokedInternal(ArchiveTypeRegistry.Instance["fcpx"]); };
			CustomCommand command11PT = new CustomCommand(CommandCategory.File, "Pro Tools AAF Export");
			command11PT.Invoked += (sender, args) => { HandleInvokedInternal(ArchiveTypeRegistry.Instance["protools"]); };
			CustomCommand command11MC = new CustomCommand(CommandCategory.File, "Media Composer AAF Export");
			command11MC.Invoked += (sender, args) => { HandleInvokedInternal(ArchiveTypeRegistry.Instance["mediacomposer"]); };

			// Both AAF types share the ".aaf" extension and the "AAF" dialog label; they differ
			// only in title, undo name and exporter class.
			ArchiveTypeRegistry.Instance["protools"] = new ArchiveType(this)
			{
				Ext = ".aaf",
				Title = "Pro Tools AAF File (*.aaf)",
				DialogLabel = "AAF",
				Undo = "ExportProToolsAAF",
				GetExporter = (string outFile, Vegas vegas, Project project, LogCallback log, Action createUndoBlock, Action disposeUndoBlock) =>
				{ return new ProToolsExporter(outFile, vegas, project, log, createUndoBlock, disposeUndoBlock); },
			};
			ArchiveTypeRegistry.Instance["mediacomposer"] = new ArchiveType(this)
			{
				Ext = ".aaf",
				Title = "Media Composer AAF File (*.aaf)",
				DialogLabel = "AAF",
				Undo = "ExportMediaComposerAAF",
				GetExporter = (string outFile, Vegas vegas, Project project, LogCallback log, Action createUndoBlock, Action disposeUndoBlock) =>
				{ return new MediaComposerExporter(outFile, vegas, project, log, createUndoBlock, disposeUndoBlock); },
			};
			ArchiveTypeRegistry.Instance["premiere"] = new ArchiveType(this)
			{
				Ext = ".prproj",
				Title = "Premiere/After Effects (*.prproj)",
				DialogLabel = "Adobe Premiere",
				Undo = "ExportAfterEffects",
				GetExporter = (string outFile, Vegas vegas, Project project, LogCallback log, Action createUndoBlock, Action disposeUndoBlock) =>
				{ return new AEExporter(outFile, vegas, project, log, createUndoBlock, disposeUndoBlock); },
			};
			ArchiveTypeRegistry.Instance["fcp7"] = new ArchiveType(this)
			{
				Ext = ".xml",
				Title = "Final Cut Pro 7/DaVinci Resolve (*.xml)",
				DialogLabel = "Final Cut Pro 7 XML",
				Undo = "ExportFCP7",
				GetExporter = (string outFile, Vegas vegas, Project project, LogCallback log, Action createUndoBlock, Action disposeUndoBlock) =>
				{ return new Fcp7Exporter(outFile, vegas, project, log, createUndoBlock, disposeUndoBlock); },
			};
			// Only this type sets SuppressMediaPathIndependenceWarning; ExecuteSteps reads this
			// flag to choose a "-" based media file namer.
			ArchiveTypeRegistry.Instance["fcpx"] = new ArchiveType(this)
			{
				Ext = ".fcpxml",
				Title = "Final Cut Pro X (*.fcpxml)",
				DialogLabel = "Final Cut Pro X XML",
				Undo = "ExportFcpX",
				Flags = ArchiveProjectFlags.SuppressMediaPathIndependenceWarning,
				GetExporter = (string outFile, Vegas vegas, Project project, LogCallback log, Action createUndoBlock, Action disposeUndoBlock) =>
				{ return new FcpXExporter(outFile, vegas, project, log, createUndoBlock, disposeUndoBlock); },
			};

			CustomCommand[] commands = new CustomCommand[] { command11FCP7, command11AE, command11FCPX, command11PT, command11MC };
			// Legacy commands are kept out of the toolbar, menus and keybindings.
			foreach (var command in commands)
			{
				command.CanAddToToolbar = false;
				command.CanAddToMenu = false;
				command.CanAddToKeybindings = false;
			}

			// Built after the registry assignments above, so every lookup reads an entry that was
			// just filled in.
			var commandsNew = new CustomCommand[] {
				new ArchiveCommand(myVegas, "Final Cut Pro 7 Export", ArchiveTypeRegistry.Instance["fcp7"]),
				new ArchiveCommand(myVegas, "After Effects Export", ArchiveTypeRegistry.Instance["premiere"]),
				new ArchiveCommand(myVegas, "Final Cut Pro X Export", ArchiveTypeRegistry.Instance["fcpx"]),
				new ArchiveCommand(myVegas, "Pro Tools AAF Export", ArchiveTypeRegistry.Instance["protools"]),
				new ArchiveCommand(myVegas, "Media Composer AAF Export", ArchiveTypeRegistry.Instance["mediacomposer"]),
			};
			{
				// Defaults to false; GetBool fills it through ref when the key exists. If the key
				// is missing, false is saved so the file gains the key. Any settings error is
				// swallowed and leaves val false, which selects the new commands.
				var val = false;
				try
				{
					XmlSettings set = GetGlobalSettings();
					if (!set.GetBool(prefName_useOldCmds, ref val))
					{
						set.SetBool(prefName_useOldCmds, val);
						set.Save();
					}
				}
				catch (Exception)
				{
				}
				// Example: a settings file holding UseVegas12Commands = true skips this return and
				// hands back the legacy array.
				if (!val)
				{
					return commandsNew;
				}
			}
			return commands;
		}
		private XmlSettings GetGlobalSettings()
		{
			// Settings are created lazily on first use, then reused.
			if (m_settings == null)
			{
				// Environment path is the fallback; it is replaced by the host's data path
				// whenever that call succeeds.
				var appdata = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
				try
				{
					appdata = myVegas.GetApplicationDataPath(Environment.SpecialFolder.LocalApplicationData);
				}
				catch (Exception)
				{
				}
				var fullpath = Path.Combine(appdata, "ProjectInterchange.settings");
				m_settings = new XmlSettings(fullpath);
				// A failing Load is ignored, so callers still receive a settings object even when
				// the file is absent or unreadable.
				try
				{
					m_settings.Load();
				}
				catch (Exception)
				{ }

			}
			return m_settings;
		}


		/// <summary>
		/// Media pool first, then tracks, markers and regions; exporter.Export runs only after
		/// every Add call has been made.
		/// </summary>
		private void ExportAll(Project project, string outputFile)
		{
			ExportMediaPool(project, project.MediaPool);
			ExportSequence(project);
			ExportMarkers(project.Markers);
			ExportRegions(project.Regions);

			exporter.Export();
		}

		/// <summary>
		/// Logs project-level settings the export drops; the motion blur entry is logged
		/// unconditionally, whatever the project holds.
		/// </summary>
		private void ProjectLogIgnored(Project project)
		{
			if (project.Video.OutputRotation != VideoOutputRotation.None)
				logger.AddLogEntry(ExportRes.IgnoreLogProjectOutputRotation);
			if (project.Video.DeinterlaceMethod != VideoDeinterlaceMethod.None)
				logger.AddLogEntry(ExportRes.IgnoreLogProjectDeinterlaceMethod);
			logger.AddLogEntry(ExportRes.IgnoreLogProjectMotionBlur);
			if (project.Video.Stereo3DMode != Stereo3DOutputMode.None)
				logger.AddLogEntry(ExportRes.IgnoreLogProjectStereoscopic3d);
			if (project.VideoBus.Effects.Count > 0)
				logger.AddLogEntry(ExportRes.IgnoreLogProjectVideoOutputFx);
			if (project.VideoBus.Envelopes.FindByType(EnvelopeType.MotionBlur) != null)
				logger.AddLogEntry(ExportRes.IgnoreLogProjectMotionBlurEnvelope);
		}
		/// <summary>
		/// Rotation is checked only on the first video stream, and only when both the media and
		/// that stream are online.
		/// </summary>
		private void MediaLogIgnored(Media media)
		{
			if (media.Effects.Count > 0)
				logger.AddLogEntry(string.Format(ExportRes.IgnoreLogMediaEffects, media.FilePath));
			if (!media.IsOffline())
			{
				var stream = media.GetVideoStreamByIndex(0);
				if (stream != null && !stream.IsOffline && stream.Rotation != VideoOutputRotation.None)
					logger.AddLogEntry(string.Format(ExportRes.IgnoreLogMediaRotation, media.FilePath));
			}
		}
		/// <summary>
		/// Every video track gets a composite-mode entry; each other entry depends on the specific
		/// track setting it names.
		/// </summary>
		private void TrackLogIgnored(Track track)
		{
			if (track.IsVideo())
				logger.AddLogEntry(string.Format(ExportRes.IgnoreLogTrackCompositeMode, track.DisplayIndex));
			if (track.IsVideo() && ((VideoTrack)track).TrackMotion.HasMotionData)
				logger.AddLogEntry(string.Format(ExportRes.IgnoreLogTrackMotion, track.DisplayIndex));
			if (track.IsVideo() && ((VideoTrack)track).TrackMotion.HasShadowData)
				logger.AddLogEntry(string.Format(ExportRes.IgnoreLogTrackShadow, track.DisplayIndex));
			if (track.IsVideo() && ((VideoTrack)track).TrackMotion.HasGlowData)
				logger.AddLogEntry(string.Format(ExportRes.IgnoreLogTrackGlow, track.DisplayIndex));
			// Only the pan-type read of the audio bus track runs inside the background active
			// state.
			if (track.IsAudio())
				using (track.Project.CreateBackgroundProjectActiveState())
				{
					if (((AudioBusTrack)track.BusTrack).PanType != PanType.Mono)
						logger.AddLogEntry(string.Format(ExportRes.IgnoreLogTrackPanType, track.DisplayIndex));
				}
			if (track.Envelopes.FindByType(EnvelopeType.FadeToColor) != null)
				logger.AddLogEntry(string.Format(ExportRes.IgnoreLogTrackFadeToColorEnvelope, track.DisplayIndex));
			if (track.IsAudio() && ((AudioTrack)track).InvertPhase)
				logger.AddLogEntry(string.Format(ExportRes.IgnoreLogTrackInvertPhase, track.DisplayIndex));
			if (track.IsVideo() && ((VideoTrack)track).IsCompositingChild)
				logger.AddLogEntry(string.Format(ExportRes.IgnoreLogTrackCompositeChild, track.DisplayIndex));
			if (track.IsVideo() && ((VideoTrack)track).IsCompositingParent)
				logger.AddLogEntry(string.Format(ExportRes.IgnoreLogTrackCompositeParent, track.DisplayIndex));
			if (track.Effects.Count > 0)
				logger.AddLogEntry(string.Format(ExportRes.IgnoreLogTrackEffects, track.DisplayIndex));
		}
		/// <summary>
		/// Every entry is formatted with the event start time and the display index of its track.
		/// </summary>
		private void EventLogIgnored(TrackEvent trackEvent)
		{
			if ((trackEvent.IsVideo() && ((VideoEvent)trackEvent).Effects.Count > 0) ||
				(trackEvent.IsAudio() && ((AudioEvent)trackEvent).Effects.Count > 0))
				logger.AddLogEntry(string.
					Format(ExportRes.IgnoreLogEventEffects, trackEvent.Start, trackEvent.Track.DisplayIndex));

			if (trackEvent.IsAudio() && ((AudioEvent)trackEvent).InvertPhase)
				logger.AddLogEntry(string.
					Format(ExportRes.IgnoreLogEventInvertPhase, trackEvent.Start, trackEvent.Track.DisplayIndex));

			if (trackEvent.SyncEvent != null)
				logger.AddLogEntry(string.
					Format(ExportRes.IgnoreLogEventSyncLink, trackEvent.Start, trackEvent.Track.DisplayIndex));
			if (trackEvent.Locked)
				logger.AddLogEntry(string.
					Format(ExportRes.IgnoreLogEventLock, trackEvent.Start, trackEvent.Track.DisplayIndex));
			if (trackEvent.Loop)
				logger.AddLogEntry(string.
					Format(ExportRes.IgnoreLogEventLoop, trackEvent.Start, trackEvent.Track.DisplayIndex));
		}

		/// <summary>
		/// Precondition: archiveType must be an ArchiveType, because the cast result is
		/// dereferenced right away.
		/// </summary>
		private void HandleInvokedInternal(IArchiveType archiveType)
		{
			ArchiveType type = archiveType as ArchiveType;
			HandleInvokedInternal(type.DialogLabel, type.Ext, type.Undo, type.GetExporter, type.Flags);
		}

		/// <summary>
		/// Media IDs already passed to the exporter, used to skip duplicates; each run starts with
		/// a new list.
		/// </summary>
		private List<uint> exportedMediaIDs = new List<uint>();

		/// <summary>
		/// The dialog proposes the current project's path with the type's extension. When the user
		/// cancels, outputFile is null and the inner overload skips the export, but the log is
		/// still created, closed and shown.
		/// </summary>
		private void HandleInvokedInternal(string saveDialogName, string saveDialogExt, string undoBlockName, ExporterDelegate getExporter, ArchiveProjectFlags flags)
		{
			string outputFile = ShowSaveFileDialog(
				string.Format(ExportRes.SaveDlgFilterTemplate, saveDialogName, saveDialogExt),
				string.Format(ExportRes.SaveDlgTitleTemplate, saveDialogName),
				myVegas.Project.FilePath, saveDialogExt);

			myVegas.UpdateUI();
			LogFile logger = new LogFile(myVegas, VegasCommon.GetLogOutputFile(outputFile));
			try
			{
				HandleInvokedInternal(outputFile, logger,
					undoBlockName, getExporter, flags, null);
			}
			finally
			{
				// Runs even if the export throws: the field is cleared, then the log is closed and
				// displayed.
				this.logger = null;
				logger.Close();
				logger.ShowLogAsDialog("Export Log");
			}
		}

		/// <summary>
		/// exportMedia null makes the user pick in a dialog, while true or false decides without
		/// asking. Exceptions inside are logged, not rethrown.
		/// </summary>
		internal void HandleInvokedInternal(string outputFile, LogFile logger, string undoBlockName, ExporterDelegate getExporter,
			ArchiveProjectFlags flags, bool? exportMedia)
		{
			this.logger = logger;

			if (outputFile != null)
			{
				// The export works on a clone of the open project, which the using block disposes
				// at the end.
				using (Project project = myVegas.Project.CloneProject(null))
				{
					using (project.CreateBackgroundProjectActiveState())
					{

						exportedMediaIDs = new List<uint>();

						// One undo block is opened before the exporter exists, and the exporter
						// also receives the create and dispose callbacks. DisposeUndoBlock acts on
						// the most recently created block.
						var factory = new UndoBlockFactory(project, undoBlockName);
						{
							try
							{
								// Archive media if necessary
								ExportMediaIfNeeded(project, outputFile, flags, exportMedia);

								// Archive project
								factory.CreateUndoBlock();

								ProjectLogIgnored(project);

								exporter = getExporter.Invoke(outputFile, myVegas, project, logger.AddLogEntry,
									factory.CreateUndoBlock, factory.DisposeUndoBlock);
								ExportAll(project, outputFile);
							}
							catch (Exception err)
							{
								// Cancellation is recognised only by an exact message match; any
								// other failure is logged with its message and stack trace.
								if (err.Message == ExportCancelledExceptionMsg)
									logger.AddLogEntry("Export cancelled.");
								else
								{
									logger.AddLogEntry("Exception Message: " + err.Message);
									logger.AddLogEntry("Stack Trace:" + err.StackTrace);
								}
							}
							// Reached both after success and after a caught exception; it does
							// nothing when no block was ever created.
							factory.DisposeUndoBlock();
						}
					}
				}
			}
			this.logger = null;
		}

		/// <summary>
		/// Keeps the project and undo name so that undo blocks can be opened and closed later
		/// through plain Action callbacks.
		/// </summary>
		private class UndoBlockFactory
		{
			UndoBlock undoExport;
			string undoBlockName;
			Project myProject;

			public UndoBlockFactory(Project project, string undoBlockName)
			{
				myProject = project;
				this.undoBlockName = undoBlockName;
			}
			public void CreateUndoBlock()
			{
				undoExport = new UndoBlock(myProject, undoBlockName);
			}
			public void DisposeUndoBlock()
			{
				// The null check covers runs that fail before CreateUndoBlock, for example when
				// media archiving throws.
				if (undoExport != null)
					undoExport.Dispose();
			}
		}

		/// <summary>
		/// Pipeline step that orders projects through the namer's project graph and queues two
		/// follow-up steps for each project.
		/// </summary>
		internal class ExportAllProjects : SinglethreadStep
		{
			private ExportProjectDelegate m_exportDelegate;

			public ExportAllProjects(ArchiveChoices choices, ExportProjectDelegate exportDelegate)
			{
				m_exportDelegate = exportDelegate;
				m_text = string.Format(LocalizedStrings.Label_Progress_Saving, Path.GetFileName(choices.ProjectFile));
				DoWork += ExportAllProjects_DoWork;
			}

			private void ExportAllProjects_DoWork()
			{
				SaveProject[] sortedProjectList;
				// Every read of Steps.Namer in these steps happens under a lock on it.
				lock (Steps.Namer)
				{
					sortedProjectList = Steps.Namer.SortProjectGraph();
				}

				foreach (SaveProject existingSP in sortedProjectList)
				{
					string newPath = existingSP.newPath;
					// With no stored new path, the target is looked up in Namer.Paths using the
					// project's old path.
					if (newPath == null)
					{
						var thisSP = Steps.Namer;
						lock (thisSP)
						{
							newPath = Steps.Namer.Paths[existingSP.oldPath];
						}
					}

					// For each project, ApplyReplacements is queued before its ExportProjectStep,
					// and projects follow the sorted graph order.
					Steps.Queue(new ApplyReplacements(existingSP, newPath));
					Steps.Queue(new ExportProjectStep(existingSP, newPath, m_exportDelegate));
				}
			}
		}

		internal class ExportProjectStep : SinglethreadStep
		{
			private ExportProjectDelegate m_exportDelegate;
			private readonly SaveProject m_project;

			public ExportProjectStep(SaveProject sp, string newPath, ExportProjectDelegate exportDelegate)
			{
				m_exportDelegate = exportDelegate;
				m_project = sp;
				m_text = string.Format(LocalizedStrings.Label_Progress_Saving, Path.GetFileName(newPath));
				DoWork += ExportProjectStep_DoWork;
			}

			private void ExportProjectStep_DoWork()
			{
				try
				{
					// The project is flagged as saved before the export is attempted, so the flag
					// stays set even if the export throws.
					m_project.saved = true;

					var oldpath = m_project.oldPath;
					var newpath = m_project.newPath;
					// Without a new path an old path is required; the namer resolves it and marks
					// that custom copy as done.
					if (newpath == null)
					{
						if (oldpath == null)
						{
							throw new ApplicationException("Failed to save project, unexpectedly");
						}
						lock (Steps.Namer)
						{
							newpath = Steps.Namer.Paths[oldpath];
							Steps.Namer.MarkCustomCopyFileDone(oldpath);
						}
					}

					try
					{
						var proj = m_project.project;
						m_exportDelegate.Invoke(newpath, proj);
					}
					finally
					{
						// The undo block is disposed before the project itself, which the outer
						// finally disposes.
						if (m_project.undo != null)
						{
							m_project.undo.Dispose();
							m_project.undo = null;
						}
					}

					// Reached only when the export succeeded; both paths are written to the step
					// logger.
					Steps.Logger.AddLogEntry("Saved project " + oldpath);
					Steps.Logger.AddLogEntry("\tto " + newpath);
				}
				finally
				{
					// Runs on success and on failure, so the project is always released and its
					// reference cleared.
					if (m_project.project != null)
					{
						m_project.project.Dispose();
						m_project.project = null;
					}
				}
			}
		}

		/// <summary>
		/// Builds six stages whose percentages add up to 100 either way: with media 8+1+75+5+10+1,
		/// without 72+1+5+1+20+1.
		/// </summary>
		internal void ExecuteSteps(
			ArchiveType type,
			ArchiveChoices choices,
			ArchiveLogger logger,
			IProgressDisplay progressDisplay,
			string undoBlockName,
			ExporterDelegate getExporter)
		{
			exportedMediaIDs = new List<uint>();

			this.logger = logger.LogFile;
			IFileNamer mediaFileNamer = DefaultFileNamers.Media;
			// Example: the type registered under "fcpx" carries this flag, so its media names use
			// a DefaultFileNamer built with "-".
			if ((type.Flags & ArchiveProjectFlags.SuppressMediaPathIndependenceWarning) != 0)
			{
				mediaFileNamer = new DefaultFileNamer("-");
			}
			Steps steps = new Steps(myVegas, progressDisplay, choices, logger);
			steps.Completed += () => { logger = null; };
			steps.AddStage(new Stage
			{
				Title = "Analyze projects",
				Step = new AnalyzeProject(choices.Project, choices.ProjectFile)
				{
					MediaFileNamer = mediaFileNamer
				},
				ApproximatePercent = choices.IncludeMedia ? 8 : 72
			});
			steps.AddStage(new Stage
			{
				Title = "Validate file names",
				Step = new ValidateNames(choices),
				ApproximatePercent = 1
			});
			steps.AddStage(new Stage
			{
				Title = "Copy media",
				// copy all, including custom copy files:
				Step = new CopyAllMedia(),
				ApproximatePercent = choices.IncludeMedia ? 75 : 5
			});
			steps.AddStage(new Stage
			{
				Title = "Fix metadata",
				Step = new FixMetadataFiles(),
				ApproximatePercent = choices.IncludeMedia ? 5 : 1
			});
			steps.AddStage(new Stage
			{
				Title = "Export projects",
				Step = new ExportAllProjects(choices, (string outputFile, Project project) =>
				{
					// The export step disposes the project after its undo block, so the delegate
					// leaves it open.
					{
						// The delegate never calls CreateUndoBlock itself; the factory reaches the
						// exporter only through the two callbacks.
						UndoBlockFactory factory = new UndoBlockFactory(project, undoBlockName);
						ProjectLogIgnored(project);
						exporter = getExporter(outputFile, myVegas, project, logger.AddLogEntry,
							factory.CreateUndoBlock, factory.DisposeUndoBlock);
						ExportAll(project, outputFile);
					}
				}),
				ApproximatePercent = choices.IncludeMedia ? 10 : 20
			});
			steps.AddStage(new Stage
			{
				Title = "Log results",
				Step = new LogResults(choices),
				ApproximatePercent = 1
			});
			steps.Begin();
		}


		/// <summary>
		/// Returns without asking when the pool is empty; otherwise the argument or the user's
		/// answer decides whether to archive.
		/// </summary>
		private void ExportMediaIfNeeded(Project project, string outputFile,
			ArchiveProjectFlags flags, bool? exportMedia)
		{
			if (project.MediaPool.Count == 0)
				return;

			if (exportMedia.HasValue)
			{
				if (!exportMedia.Value)
					return;
			}
			else
			{
				DialogResult res =
					MessageBox.Show(
						myVegas.MainWindow,
						ExportRes.ExportMediaDlgText,
						ExportRes.ExportMediaDlgTitle,
						MessageBoxButtons.YesNo, MessageBoxIcon.Question);
				if (res == DialogResult.No)
					return;
			}

			// The archive file sits next to the output with the same base name and a ".veg"
			// extension, for example C:\out\cut.xml becomes C:\out\cut.veg. A false result throws,
			// and the caller logs the error.
			if (!project.ArchiveProject(
				Path.GetDirectoryName(outputFile) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(outputFile) + ".veg",
				flags))
			{
				throw new Exception(ExportRes.ErrorFailedToExportMedia);
			}
		}




		/// <summary>
		/// Resolves a "/"-separated bin path from the root, skipping the first segment, which names
		/// the root itself. For example "Root/A/B/" gives Root, A, B and walks root→A→B. Null or
		/// empty returns the root. Single throws unless exactly one child bin has the name.
		/// </summary>
		private object RestoreBinPointer(Project project, string binPath)
		{
			var currBin = project.MediaPool.RootMediaBin as IMediaBinNode;
			if (binPath == null || binPath == string.Empty)
				return currBin;

			string[] binPathNodes = binPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < binPathNodes.Length; i++)
			{
				if (i == 0) { continue; } // root bin

				string currBinName = binPathNodes[i];
				currBin = (currBin as MediaBin)
					.Single(node => node.GetType().Name == "MediaBin" && ((MediaBin)node).Name == currBinName);
			}

			return currBin;
		}

		/// <summary>
		/// A bin is added first, then its children are visited recursively with the path extended
		/// by its name and "/". The bin is re-resolved from the root before each child, so Count
		/// and indexing always use a freshly looked-up bin.
		/// </summary>
		private void ExportMediaPoolInternal(Project project, string binPath, IMediaBinNode item)
		{
			if (item.GetType().Name == "MediaBin")
			{
				var currMediaBin = (MediaBin)item;
				string currMediaBinName = currMediaBin.Name;

				exporter.AddBin(binPath, currMediaBin);

				binPath += currMediaBinName + @"/";
				MediaBin currBin = RestoreBinPointer(project, binPath) as MediaBin;

				for (int i = 0; i < currBin.Count; currBin = RestoreBinPointer(project, binPath) as MediaBin, i++)
				{
					ExportMediaPoolInternal(project, binPath, currBin[i]);
				}
			}
			else
			{
				var media = (Media)item;
				MediaLogIgnored(media);
				ExportMediaItem(binPath, media);
			}
		}
		/// <summary>
		/// Media is passed to the exporter at most once per run, keyed by MediaID.
		/// </summary>
		private void ExportMediaItem(string binPath, Media mediaItem)
		{
			if (exportedMediaIDs.Contains(mediaItem.MediaID))
				return;

			exportedMediaIDs.Add(mediaItem.MediaID);
			exporter.AddMediaItem(binPath, mediaItem);
		}

		/// <summary>
		/// After the bin tree walk, every pool item is visited with an empty bin path. Items
		/// already sent from the tree are skipped by ID, and generated media is logged instead of
		/// exported.
		/// </summary>
		private void ExportMediaPool(Project project, MediaPool pool)
		{
			ExportMediaPoolInternal(project, "", pool.RootMediaBin);

			var mEnum = pool.GetEnumerator();
			while (mEnum.MoveNext())
			{
				Media item = (Media)mEnum.Current;

				if (VegasCommon.IsMediaGenerated(item))
				{
					logger.AddLogEntry(string.Format(ExportRes.IgnoreLogMediaGenerated, item.FilePath));
					continue;
				}

				MediaLogIgnored(item);

				uint targetID = item.MediaID;
				ExportMediaItem("", item);

				// Enumrator is now invalid, we must restore the enumerator
				mEnum = pool.GetEnumerator();
				// The fresh enumerator is advanced until it reaches the item just handled, so the
				// outer MoveNext continues after it. If the item is not found, this throws.
				do
				{
					if (!mEnum.MoveNext())
					{
						throw new Exception("Unexpected error!");
					}
					item = (Media)mEnum.Current;
				} while (item.MediaID != targetID);
			}
		}

		/// <summary>
		/// Events with no active take, a missing media, or generated media are logged and skipped.
		/// All other events are passed to the exporter as an index into their track's event list.
		/// </summary>
		private void ExportSequence(Project project)
		{
			for (int i = 0; i < project.Tracks.Count; i++)
			{
				var track = project.Tracks[i];
				TrackLogIgnored(track);

				for (int j = 0; j < track.Events.Count; j++)
				{
					var take = track.Events[j].ActiveTake;
					if (take == null)
					{
						logger.AddLogEntry(string.Format(ExportRes.IgnoreLogEventNoTake,
							track.Events[j].Start, track.DisplayIndex));
					}
					else if (take.Media == null)
					{
						logger.AddLogEntry(string.Format(ExportRes.IgnoreLogEventMediaMissing,
							track.Events[j].Start, track.DisplayIndex));
					}
					else if (VegasCommon.IsMediaGenerated(take.Media))
					{
						logger.AddLogEntry(string.Format(ExportRes.IgnoreLogEventGenerated,
							track.Events[j].Start, track.DisplayIndex));
					}
					else
					{
						EventLogIgnored(track.Events[j]);
						track = project.Tracks[i];
						exporter.AddSequenceItem(j, track.Events);
					}
				}
			}
		}

		/// <summary>
		/// Markers are passed to the exporter one by one, in list order.
		/// </summary>
		private void ExportMarkers(MarkerList markers)
		{
			foreach (var marker in markers)
			{
				exporter.AddSequenceMarker(marker);
			}
		}

		/// <summary>
		/// Regions are forwarded in list order, just as markers are.
		/// </summary>
		private void ExportRegions(RegionList regions)
		{
			foreach (var region in regions)
			{
				exporter.AddSequenceRegion(region);
			}
		}

		/// <summary>
		/// Replaces the default name's extension, so C:\p\edit.veg with ".xml" becomes
		/// C:\p\edit.xml. The initial directory is used only if it exists. Returns the chosen full
		/// path, or null when the dialog is cancelled.
		/// </summary>
		private string ShowSaveFileDialog(string filter, string title, string defaultFilename, string extension)
		{
			if (!string.IsNullOrEmpty(defaultFilename))
			{
				string name = Path.GetFileNameWithoutExtension(defaultFilename);
				string path = Path.GetDirectoryName(defaultFilename);
				defaultFilename = Path.Combine(path, name + extension);
			}

			SaveFileDialog fileDialog = new SaveFileDialog();

			// A null filter falls back to the all-files filter.
			if (filter == null)
				filter = ImportRes.OpenDlgAllFilesFilter;
			fileDialog.Filter = filter;
			if (title != null)
				fileDialog.Title = title;

			fileDialog.CheckPathExists = true;
			fileDialog.AddExtension = true;

			if (defaultFilename != null)
			{
				string dirname = Path.GetDirectoryName(defaultFilename);
				if (Directory.Exists(dirname))
					fileDialog.InitialDirectory = dirname;
				fileDialog.DefaultExt = Path.GetExtension(defaultFilename);
				fileDialog.FileName = Path.GetFileName(defaultFilename);
			}

			if (fileDialog.ShowDialog() == DialogResult.OK)
			{
				return Path.GetFullPath(fileDialog.FileName);
			}
			return null;
		}

	}
}

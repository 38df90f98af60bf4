/*
 * Implements the Vegas project archive type: it forces the project file to the .veg extension,
 * reports that media, proxy and nested content can be included, and supplies a help ID and
 * localized title. Invoke builds a fixed sequence of six stages on a Steps object, weighting each
 * by an approximate share of progress, then starts it.
 */
using System;
using Sony.Vegas;
using System.IO;
using System.Windows;

namespace Sony.RaldaVo.Archive {
	/// <summary>
	/// "Vegas" archive type logic. There's an instance of this in the registry, with
	/// key "vegas".
	/// </summary>
	class VegasArchiveType : IArchiveType, IArchiveTypeHelpProvider {
		/// <summary>
		/// Help topic number handed out through HelpID.
		/// </summary>
		private const UInt32 IDH_IDD_EXPORT_VEGASARCHIVE = 90081;

		private readonly Vegas.Vegas myVegas;

		internal VegasArchiveType(Vegas.Vegas vegas) {
			myVegas = vegas;
		}

		public UInt32 HelpID { get { return IDH_IDD_EXPORT_VEGASARCHIVE; } }
		public void InitialConform(ArchiveChoices choices) {
			Conform(choices);
		}

		/// <summary>
		/// A null ProjectFile is left alone; otherwise only the extension changes, so show.prj
		/// becomes show.veg.
		/// </summary>
		public void Conform(ArchiveChoices choices) {
			if (choices.ProjectFile != null) {
				choices.ProjectFile = Path.ChangeExtension(choices.ProjectFile, ProjectFileExtension);
			}
		}

		public bool CanIncludeMedia { get { return true; } }

		public bool CanIncludeProxy { get { return true; } }

		public bool CanIncludeNested { get { return true; } }

		public string ProjectFileExtension { get { return ".veg"; } }

		public string LocalizedTitle {
			get { return LocalizedStrings.Label_VegasArchiveType; }
		}

		#region handy for user interface

		public override string ToString() {
			return LocalizedTitle;
		}

		/// <summary>
		/// Lets the instance stand in wherever a string is expected, yielding its localized title.
		/// </summary>
		public static implicit operator String(VegasArchiveType t) {
			return t.LocalizedTitle;
		}

		#endregion

		public void Invoke(ArchiveChoices choices, ArchiveLogger logger, IProgressDisplay progressDisplay) {
			Steps steps = new Steps(myVegas, progressDisplay, choices, logger);

			// Weights total 100 either way: with media 8+1+75+5+10+1, without 72+1+5+1+20+1, so
			// analysis dominates when media is skipped.
			steps.AddStage(new Stage { Title = "Analyze projects", Step = new AnalyzeProject(choices.Project, choices.ProjectFile), ApproximatePercent = choices.IncludeMedia ? 8 : 72 });
			steps.AddStage(new Stage { Title = "Validate file names", Step = new ValidateNames(choices), ApproximatePercent = 1 });
			steps.AddStage(new Stage { Title = "Copy media", Step = new CopyAllMedia(), ApproximatePercent = choices.IncludeMedia ? 75: 5 });
			steps.AddStage(new Stage { Title = "Fix metadata", Step = new FixMetadataFiles(), ApproximatePercent = choices.IncludeMedia ? 5: 1 });
			steps.AddStage(new Stage { Title = "Save projects", Step = new SaveAllProjects(choices), ApproximatePercent = choices.IncludeMedia ?  10: 20 });
			steps.AddStage(new Stage { Title = "Log results", Step = new LogResults(choices), ApproximatePercent = 1 });

			steps.Begin();
		}


	}
}

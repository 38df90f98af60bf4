/*
 * Adapts one configured export format to the host's archive-type interfaces. Callers set the
 * format through the settable properties. InitialConform applies any forced include choices before
 * Conform fixes the file extension. Invoke hands the work to the owning module's ExecuteSteps,
 * together with this object, its Undo label and its GetExporter delegate.
 */
using System.IO;
using Sony.Vegas;
using Sony.RaldaVo.Archive;

namespace LorveNo
{
    class ArchiveType : IArchiveType, IArchiveTypeHelpProvider
    {
        // For help provider
        private const uint IDH_IDD_EXPORT_OTHER = 90082;
        public uint HelpID { get { return IDH_IDD_EXPORT_OTHER; } }

        private readonly CustomCommand myCmd;
        private ProjectInterchangeExporter myModule;

        public string Title { get; set; }
        public string Ext { get; set; }
        public string DialogLabel { get; set; }
        public string Undo { get; set; }
        public ArchiveProjectFlags Flags { get; set; }
        public ExporterDelegate GetExporter { get; set; }
        /// <summary>
        /// Null leaves the user's choice in ArchiveChoices untouched; true or false forces that
        /// choice in InitialConform.
        /// </summary>
        public bool? InclNested { get; set; }
        public bool? InclMedia { get; set; }

         // Constructor
        public ArchiveType(ProjectInterchangeExporter module)
        {
            myModule = module;
            // Starts with no flags; the other properties are set by callers after construction.
            this.Flags = ArchiveProjectFlags.None;
        }

        #region IArchiveType Members
        public void InitialConform(ArchiveChoices choices)
        {
            if (InclNested != null)
                choices.IncludeNested = (bool)InclNested;

            if (InclMedia != null)
                choices.IncludeMedia = (bool)InclMedia;

            this.Conform(choices);
        }

        public void Conform(ArchiveChoices choices)
        {
            // Example: with Ext ".xml", a project file "edit.proj" becomes "edit.xml"; a null Ext
            // or a null file leaves the choice as it is.
            if (Ext != null && choices.ProjectFile != null)
                choices.ProjectFile = Path.ChangeExtension(choices.ProjectFile, Ext);
        }

        /// <summary>
        /// Media inclusion is offered unless InclMedia forces false; proxies and nested projects
        /// are never offered.
        /// </summary>
        public bool CanIncludeMedia { get { return InclMedia == null ? true : (bool)InclMedia; } }
        public bool CanIncludeProxy { get { return false; } }
        public bool CanIncludeNested { get { return false; } }

        public string ProjectFileExtension { get { return Ext; } }
        #endregion

        #region ISimpleArchiveType Members
        public string LocalizedTitle { get { return Title; } }

        public void Invoke(ArchiveChoices choices, ArchiveLogger logger, IProgressDisplay progressDisplay)
        {
            // Passes this object itself so that ExecuteSteps can read the format's settings.
            myModule.ExecuteSteps(this, choices, logger, progressDisplay, Undo, GetExporter);
        }
        #endregion

        public override string ToString()
        {
            return Title;
        }
        /// <summary>
        /// Lets an ArchiveType be used where a string is expected, giving its Title.
        /// </summary>
        public static implicit operator string(ArchiveType t)
        {
            return t.ToString();
        }
    }
}

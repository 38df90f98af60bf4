/*
 * Holds the user's archive settings as a bindable model. Each property setter stores its field and
 * raises PropertyChanged so that wizard pages bound to it refresh. ExcludeUnusedMedia, TrimMedia
 * and IncludeProxy read as false whenever IncludeMedia is false, but they keep their own stored
 * values, so switching media back on restores them. The constructor sets defaults from the first
 * registered archive type, the user's documents folder and an optional "LastFolder" entry in the
 * XmlSettings, which the dialog writes back after a finished wizard.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Sony.Vegas;
using Sony.RaldaVo.Archive;

namespace Sony.RaldaVo.Archive
{

    public class ArchiveChoices : INotifyPropertyChanged
    {

        public Sony.Vegas.Project Project
        {
            get { return _project; }
            set
            {
                _project = value;
                OnPropertyChanged("Project");
            }
        }
        public IArchiveType ArchiveType
        {
            get
            {
                return _ArchiveType;
            }
            set
            {
                _ArchiveType = value;
                // ArchiveTypeName is computed from ArchiveType and has no setter, so its change is
                // raised here as well.
                OnPropertyChanged("ArchiveType", "ArchiveTypeName");
            }
        }
        public String ProjectFile
        {
            get { return _ProjectFile; }
            set
            {
                _ProjectFile = value;
                OnPropertyChanged("ProjectFile");
            }
        }
        public Boolean IncludeNested
        {
            get { return _IncludeNested; }
            set
            {
                _IncludeNested = value;
                OnPropertyChanged("IncludeNested");
            }
        }
        public Boolean IncludeMedia
        {
            get { return _IncludeMedia; }
            set
            {
                _IncludeMedia = value;
                // The three gated media options are computed from IncludeMedia, so their bound
                // views must be told to re-read them when it changes.
                OnPropertyChanged("IncludeMedia", "ExcludeUnusedMedia", "TrimMedia", "IncludeProxy");
            }
        }
        public Boolean ExcludeUnusedMedia
        {
            // Gated on IncludeMedia: with IncludeMedia false this returns false even when the
            // stored flag is true.
            get { return _IncludeMedia && _ExcludeUnusedMedia; }
            set
            {
                _ExcludeUnusedMedia = value;
                OnPropertyChanged("ExcludeUnusedMedia");
            }
        }
        public Boolean TrimMedia
        {
            get { return _IncludeMedia && _TrimMedia; }
            set
            {
                _TrimMedia = value;
                OnPropertyChanged("TrimMedia");
            }
        }
        public float TrimHeadroomSeconds
        {
            get { return _TrimHeadroomSeconds; }
            set
            {
                _TrimHeadroomSeconds = value;
                OnPropertyChanged("TrimHeadroomSeconds");
            }
        }
        public Boolean IncludeProxy
        {
            get { return _IncludeMedia && _IncludeProxy; }
            set
            {
                _IncludeProxy = value;
                OnPropertyChanged("IncludeProxy");
            }
        }

        public XmlSettings Settings
        {
            get { return _Settings; }
            set
            {
                _Settings = value;
                OnPropertyChanged("Settings");
            }
        }

        /// <summary>
        /// Read-only view of ToString so that a binding can display the summary text; it raises no
        /// change event of its own.
        /// </summary>
        public String Summary
        {
            get { return ToString(); }
        }

        public String ArchiveTypeName
        {
            // Null when no archive type is chosen, otherwise the type's ToString text.
            get { return ArchiveType != null ? ArchiveType.ToString() : null; }
        }

        /// <summary>
        /// Null settings skip the LastFolder lookup, so the default folder becomes the documents
        /// folder or the current directory.
        /// </summary>
        public ArchiveChoices() : this(null) { }

        public ArchiveChoices(XmlSettings settings)
        {
            _Settings = settings;

            // Initialize defaults.
            IList<IArchiveType> archives = ArchiveTypeRegistry.Instance.Values;
            // With no registered archive types, ArchiveType stays null and ArchiveTypeName returns
            // null. The fields are assigned directly, so construction raises no PropertyChanged.
            if (archives.Count > 0)
            {
                this._ArchiveType = archives[0];
            }

            // Folder precedence, lowest first: the current directory, then the Personal folder if
            // it exists, then LastFolder from settings if that folder still exists.
            String folder = Path.GetFullPath(".");
            try
            {
                String documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                if (!"".Equals(documents) && Directory.Exists(documents))
                {
                    folder = documents;
                }
            }
            catch { }
            if (_Settings != null)
            {
                String lastFolder = "";
                // Ignored when the key is absent (GetString returns false), when the value is
                // empty, or when the folder no longer exists.
                if (_Settings.GetString("LastFolder", ref lastFolder)
                    && lastFolder != "" && Directory.Exists(lastFolder))
                {
                    folder = lastFolder;
                }
            }

            // The default target is the chosen folder plus the localized default project name. For
            // example, an existing LastFolder "D:\Archives" gives "D:\Archives\" followed by that
            // name.
            _ProjectFile = Path.Combine(folder, LocalizedStrings.DefaultProjectName);
            _IncludeNested = true;
            _IncludeMedia = true;
            _ExcludeUnusedMedia = true;
            _TrimMedia = true;
            _TrimHeadroomSeconds = 2f;
            _IncludeProxy = false;
        }

        public override string ToString()
        {
            return "Archive Summary:" +
                 "\nType: " + ArchiveType +
                 "\nName: " + ProjectFile;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises one event per name, in the order given, and does nothing when no handler is
        /// attached.
        /// </summary>
        protected void OnPropertyChanged(params string[] propertyNames)
        {
            if (PropertyChanged != null)
            {
                foreach (string propertyName in propertyNames)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        #endregion



        private Sony.Vegas.Project _project;
        private IArchiveType _ArchiveType;
        private String _ProjectFile;
        private Boolean _IncludeNested;
        private Boolean _IncludeMedia;
        private Boolean _ExcludeUnusedMedia;
        private Boolean _TrimMedia;
        private float _TrimHeadroomSeconds;
        private Boolean _IncludeProxy;
        private XmlSettings _Settings;
    }


}

namespace Sony.RaldaVo.Archive {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class LocalizedStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal LocalizedStrings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Sony.RaldaVo.Archive.LocalizedStrings", typeof(LocalizedStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string Button_BrowseProjectFile {
            get {
                return ResourceManager.GetString("Button_BrowseProjectFile", resourceCulture);
            }
        }
        
        public static string Button_Cancel {
            get {
                return ResourceManager.GetString("Button_Cancel", resourceCulture);
            }
        }

        public static string Button_Close {
            get {
                return ResourceManager.GetString("Button_Close", resourceCulture);
            }
        }
        
        public static string Button_Finish {
            get {
                return ResourceManager.GetString("Button_Finish", resourceCulture);
            }
        }
        
        public static string Button_NextPage {
            get {
                return ResourceManager.GetString("Button_NextPage", resourceCulture);
            }
        }
        
        public static string Button_OK {
            get {
                return ResourceManager.GetString("Button_OK", resourceCulture);
            }
        }

        public static string Button_OpenFolder {
            get {
                return ResourceManager.GetString("Button_OpenFolder", resourceCulture);
            }
        }
        
        public static string Button_PreviousPage {
            get {
                return ResourceManager.GetString("Button_PreviousPage", resourceCulture);
            }
        }
        
        public static string Button_ShowLog {
            get {
                return ResourceManager.GetString("Button_ShowLog", resourceCulture);
            }
        }
        
        public static string CommandName_Archive {
            get {
                return ResourceManager.GetString("CommandName_Archive", resourceCulture);
            }
        }

        public static string DefaultProjectName {
            get {
                return ResourceManager.GetString("DefaultProjectName", resourceCulture);
            }
        }
        
        public static string DialogText_ArchiveFailed {
            get {
                return ResourceManager.GetString("DialogText_ArchiveFailed", resourceCulture);
            }
        }

        public static string DialogText_InvalidProjectFile {
            get {
                return ResourceManager.GetString("DialogText_InvalidProjectFile", resourceCulture);
            }
        }
        
        public static string DialogText_MissingProjectFolder {
            get {
                return ResourceManager.GetString("DialogText_MissingProjectFolder", resourceCulture);
            }
        }
        
        public static string DialogText_OfflineFilesInPool {
            get {
                return ResourceManager.GetString("DialogText_OfflineFilesInPool", resourceCulture);
            }
        }
        
        public static string DialogText_OfflineFilesInTimeline {
            get {
                return ResourceManager.GetString("DialogText_OfflineFilesInTimeline", resourceCulture);
            }
        }
        
        public static string DialogText_OverwriteProjectFile {
            get {
                return ResourceManager.GetString("DialogText_OverwriteProjectFile", resourceCulture);
            }
        }
        
        public static string DialogText_SameProjectFile {
            get {
                return ResourceManager.GetString("DialogText_SameProjectFile", resourceCulture);
            }
        }
        
        public static string DialogTitle_ArchiveFailed {
            get {
                return ResourceManager.GetString("DialogTitle_ArchiveFailed", resourceCulture);
            }
        }
        
        public static string DialogTitle_InvalidProjectFile {
            get {
                return ResourceManager.GetString("DialogTitle_InvalidProjectFile", resourceCulture);
            }
        }
        
        public static string DialogTitle_MissingProjectFolder {
            get {
                return ResourceManager.GetString("DialogTitle_MissingProjectFolder", resourceCulture);
            }
        }
        
        public static string DialogTitle_OfflineFiles {
            get {
                return ResourceManager.GetString("DialogTitle_OfflineFiles", resourceCulture);
            }
        }
        
        public static string DialogTitle_OverwriteProjectFile {
            get {
                return ResourceManager.GetString("DialogTitle_OverwriteProjectFile", resourceCulture);
            }
        }
        
        public static string DialogTitle_SameProjectFile {
            get {
                return ResourceManager.GetString("DialogTitle_SameProjectFile", resourceCulture);
            }
        }
        
        public static string Label_ExcludeUnusedMedia {
            get {
                return ResourceManager.GetString("Label_ExcludeUnusedMedia", resourceCulture);
            }
        }
        
        public static string Label_ExtraHeadTail {
            get {
                return ResourceManager.GetString("Label_ExtraHeadTail", resourceCulture);
            }
        }
        
        public static string Label_IncludeMedia {
            get {
                return ResourceManager.GetString("Label_IncludeMedia", resourceCulture);
            }
        }
        
        public static string Label_IncludeNested {
            get {
                return ResourceManager.GetString("Label_IncludeNested", resourceCulture);
            }
        }

        public static string Label_IncludeProxy {
            get {
                return ResourceManager.GetString("Label_IncludeProxy", resourceCulture);
            }
        }
        
        public static string Label_OverallProgress {
            get {
                return ResourceManager.GetString("Label_OverallProgress", resourceCulture);
            }
        }
        
        public static string Label_Progress_Analyzing {
            get {
                return ResourceManager.GetString("Label_Progress_Analyzing", resourceCulture);
            }
        }
        
        public static string Label_Progress_Copying {
            get {
                return ResourceManager.GetString("Label_Progress_Copying", resourceCulture);
            }
        }

        public static string Label_Progress_Current {
            get {
                return ResourceManager.GetString("Label_Progress_Current", resourceCulture);
            }
        }
        
        public static string Label_Progress_Finishing {
            get {
                return ResourceManager.GetString("Label_Progress_Finishing", resourceCulture);
            }
        }
        
        public static string Label_Progress_Generic {
            get {
                return ResourceManager.GetString("Label_Progress_Generic", resourceCulture);
            }
        }
        
        public static string Label_Progress_RemovingMedia {
            get {
                return ResourceManager.GetString("Label_Progress_RemovingMedia", resourceCulture);
            }
        }

        public static string Label_Progress_Saving {
            get {
                return ResourceManager.GetString("Label_Progress_Saving", resourceCulture);
            }
        }
        
        public static string Label_Progress_Updating {
            get {
                return ResourceManager.GetString("Label_Progress_Updating", resourceCulture);
            }
        }
        
        public static string Label_Progress_UpdatingMetadata {
            get {
                return ResourceManager.GetString("Label_Progress_UpdatingMetadata", resourceCulture);
            }
        }
        
        public static string Label_ProjectFile {
            get {
                return ResourceManager.GetString("Label_ProjectFile", resourceCulture);
            }
        }

        public static string Label_ProjectType {
            get {
                return ResourceManager.GetString("Label_ProjectType", resourceCulture);
            }
        }
        
        public static string Label_TrimMedia {
            get {
                return ResourceManager.GetString("Label_TrimMedia", resourceCulture);
            }
        }
        
        public static string Label_VegasArchiveType {
            get {
                return ResourceManager.GetString("Label_VegasArchiveType", resourceCulture);
            }
        }
        
        public static string Title_Archive {
            get {
                return ResourceManager.GetString("Title_Archive", resourceCulture);
            }
        }
        
        public static string Title_Archive_Log {
            get {
                return ResourceManager.GetString("Title_Archive_Log", resourceCulture);
            }
        }
        
        public static string Title_ArchiveMedia {
            get {
                return ResourceManager.GetString("Title_ArchiveMedia", resourceCulture);
            }
        }
        
        public static string Title_ArchiveProject {
            get {
                return ResourceManager.GetString("Title_ArchiveProject", resourceCulture);
            }
        }
        
        public static string Title_ArchiveSummary {
            get {
                return ResourceManager.GetString("Title_ArchiveSummary", resourceCulture);
            }
        }
        
        public static string Title_ArchiveType {
            get {
                return ResourceManager.GetString("Title_ArchiveType", resourceCulture);
            }
        }

        public static string Title_SelectProjectFile {
            get {
                return ResourceManager.GetString("Title_SelectProjectFile", resourceCulture);
            }
        }
    }
}

// Strongly typed access to the ProToolsExportRes string table (res/ProToolsExportRes.resx), in the form of the other tables here.
namespace ProjectInterchange.Resources.ProToolsExport {
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ProToolsExportRes {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal ProToolsExportRes() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ProjectInterchange.Resources.ProToolsExport.ProToolsExportRes", typeof(ProToolsExportRes).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ErrorLogAudioFormat {
            get {
                return ResourceManager.GetString("ErrorLogAudioFormat", resourceCulture);
            }
        }
        
        internal static string IgnoreLogMediaNoAudio {
            get {
                return ResourceManager.GetString("IgnoreLogMediaNoAudio", resourceCulture);
            }
        }
        
        internal static string IgnoreLogMediaVideoTrack {
            get {
                return ResourceManager.GetString("IgnoreLogMediaVideoTrack", resourceCulture);
            }
        }
        
        internal static string IgnoreLogOfflineEvent {
            get {
                return ResourceManager.GetString("IgnoreLogOfflineEvent", resourceCulture);
            }
        }
        
        internal static string IgnoreLogOfflineMedia {
            get {
                return ResourceManager.GetString("IgnoreLogOfflineMedia", resourceCulture);
            }
        }
        
        internal static string IgnoreLogSequenceVideoTrack {
            get {
                return ResourceManager.GetString("IgnoreLogSequenceVideoTrack", resourceCulture);
            }
        }
    }
}

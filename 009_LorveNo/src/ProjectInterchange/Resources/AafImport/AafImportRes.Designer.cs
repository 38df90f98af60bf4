// Strongly typed access to the AafImportRes string table (res/AafImportRes.resx), in the form of the other tables here.
namespace ProjectInterchange.Resources.AafImport {
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class AafImportRes {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal AafImportRes() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ProjectInterchange.Resources.AafImport.AafImportRes", typeof(AafImportRes).Assembly);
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
        
        internal static string ErrorAafParser {
            get {
                return ResourceManager.GetString("ErrorAafParser", resourceCulture);
            }
        }
        
        internal static string ErrorInvalidEffectKeyFrames {
            get {
                return ResourceManager.GetString("ErrorInvalidEffectKeyFrames", resourceCulture);
            }
        }
        
        internal static string ErrorUnkownEditRate {
            get {
                return ResourceManager.GetString("ErrorUnkownEditRate", resourceCulture);
            }
        }
        
        internal static string LogImportEffectUnknown {
            get {
                return ResourceManager.GetString("LogImportEffectUnknown", resourceCulture);
            }
        }
        
        internal static string LogTransitionConvertToCrossFade {
            get {
                return ResourceManager.GetString("LogTransitionConvertToCrossFade", resourceCulture);
            }
        }
    }
}

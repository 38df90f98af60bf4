// Strongly typed access to the FcpXImportRes string table (res/FcpXImportRes.resx), in the form of the other tables here.
namespace ProjectInterchange.Resources.FcpXImport {
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class FcpXImportRes {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal FcpXImportRes() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ProjectInterchange.Resources.FcpXImport.FcpXImportRes", typeof(FcpXImportRes).Assembly);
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
        
        internal static string ErrorInvalidXml {
            get {
                return ResourceManager.GetString("ErrorInvalidXml", resourceCulture);
            }
        }
        
        internal static string IgnoreLogAudioVelocity {
            get {
                return ResourceManager.GetString("IgnoreLogAudioVelocity", resourceCulture);
            }
        }
        
        internal static string IgnoreLogPanCropCrop {
            get {
                return ResourceManager.GetString("IgnoreLogPanCropCrop", resourceCulture);
            }
        }
        
        internal static string IgnoreLogPanCropRotate {
            get {
                return ResourceManager.GetString("IgnoreLogPanCropRotate", resourceCulture);
            }
        }
        
        internal static string IgnoreLogPanCropScale {
            get {
                return ResourceManager.GetString("IgnoreLogPanCropScale", resourceCulture);
            }
        }
        
        internal static string WarningLogAssetNoNameOrSrc {
            get {
                return ResourceManager.GetString("WarningLogAssetNoNameOrSrc", resourceCulture);
            }
        }
        
        internal static string WarningLogInvalidAudioTrackIdx {
            get {
                return ResourceManager.GetString("WarningLogInvalidAudioTrackIdx", resourceCulture);
            }
        }
        
        internal static string WarningLogNoFieldOrder {
            get {
                return ResourceManager.GetString("WarningLogNoFieldOrder", resourceCulture);
            }
        }
        
        internal static string WarningLogNoFrameDuration {
            get {
                return ResourceManager.GetString("WarningLogNoFrameDuration", resourceCulture);
            }
        }
        
        internal static string WarningLogNoHeight {
            get {
                return ResourceManager.GetString("WarningLogNoHeight", resourceCulture);
            }
        }
        
        internal static string WarningLogNoSequence {
            get {
                return ResourceManager.GetString("WarningLogNoSequence", resourceCulture);
            }
        }
        
        internal static string WarningLogNoWidth {
            get {
                return ResourceManager.GetString("WarningLogNoWidth", resourceCulture);
            }
        }
        
        internal static string WarningLogVelocityPointTruncated {
            get {
                return ResourceManager.GetString("WarningLogVelocityPointTruncated", resourceCulture);
            }
        }
    }
}

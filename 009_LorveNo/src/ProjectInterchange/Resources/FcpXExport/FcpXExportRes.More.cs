// The FcpXExportRes strings that the FCP X sequence code asks for and the designer file lacks.
namespace ProjectInterchange.Resources.FcpXExport {
    public partial class FcpXExportRes {
        
        public static string IgnoreLogMediaSubclip {
            get {
                return ResourceManager.GetString("IgnoreLogMediaSubclip", resourceCulture);
            }
        }
        
        public static string IgnoreLogEventOpacity {
            get {
                return ResourceManager.GetString("IgnoreLogEventOpacity", resourceCulture);
            }
        }
        
        public static string IgnoreLogEventVolume {
            get {
                return ResourceManager.GetString("IgnoreLogEventVolume", resourceCulture);
            }
        }
        
        public static string IgnoreLogEventNormalize {
            get {
                return ResourceManager.GetString("IgnoreLogEventNormalize", resourceCulture);
            }
        }
        
        public static string IgnoreLogEventMute {
            get {
                return ResourceManager.GetString("IgnoreLogEventMute", resourceCulture);
            }
        }
        
        public static string IgnoreLogEventGroup {
            get {
                return ResourceManager.GetString("IgnoreLogEventGroup", resourceCulture);
            }
        }
        
        public static string WarningLogEventLooped {
            get {
                return ResourceManager.GetString("WarningLogEventLooped", resourceCulture);
            }
        }
        
        public static string IgnoreLogTrackCompositeLevel {
            get {
                return ResourceManager.GetString("IgnoreLogTrackCompositeLevel", resourceCulture);
            }
        }
        
        public static string IgnoreLogTrackOpacityEnvelope {
            get {
                return ResourceManager.GetString("IgnoreLogTrackOpacityEnvelope", resourceCulture);
            }
        }
        
        public static string IgnoreLogTrackVolume {
            get {
                return ResourceManager.GetString("IgnoreLogTrackVolume", resourceCulture);
            }
        }
        
        public static string IgnoreLogTrackVolumeEnvelope {
            get {
                return ResourceManager.GetString("IgnoreLogTrackVolumeEnvelope", resourceCulture);
            }
        }
        
        public static string IgnoreLogTrackPan {
            get {
                return ResourceManager.GetString("IgnoreLogTrackPan", resourceCulture);
            }
        }
        
        public static string IgnoreLogTrackPanEnvelope {
            get {
                return ResourceManager.GetString("IgnoreLogTrackPanEnvelope", resourceCulture);
            }
        }
        
        public static string IgnoreLogTrackMute {
            get {
                return ResourceManager.GetString("IgnoreLogTrackMute", resourceCulture);
            }
        }
        
        public static string IgnoreLogTrackSolo {
            get {
                return ResourceManager.GetString("IgnoreLogTrackSolo", resourceCulture);
            }
        }
        
        public static string IgnoreLogRegion {
            get {
                return ResourceManager.GetString("IgnoreLogRegion", resourceCulture);
            }
        }
    }
}

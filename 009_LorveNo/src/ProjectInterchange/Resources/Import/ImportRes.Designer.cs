// Strongly typed access to the ImportRes string table (res/ImportRes.resx), in the form of the other tables here.
namespace ProjectInterchange.Resources.Import {
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ImportRes {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal ImportRes() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ProjectInterchange.Resources.Import.ImportRes", typeof(ImportRes).Assembly);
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
        
        internal static string OpenDlgAllFilesFilter {
            get {
                return ResourceManager.GetString("OpenDlgAllFilesFilter", resourceCulture);
            }
        }
        
        internal static string OpenDlgFilterTemplate {
            get {
                return ResourceManager.GetString("OpenDlgFilterTemplate", resourceCulture);
            }
        }
        
        internal static string OpenDlgTitleTemplate {
            get {
                return ResourceManager.GetString("OpenDlgTitleTemplate", resourceCulture);
            }
        }
    }
}

using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Sony.Capture {
    /// <summary>
    /// This is basically a wrapper arround the ResourceManager class for
    /// easier resource management. It assumes that all "resx at the
    /// same locations are of the same name but with a different culture
    /// designator at the end to identify the culture. In addition it
    /// defaults the culture to the current culture when none is specified.
    /// </summary>
    public class RC {
        /// <summary>
        /// Looks up resources named "Sony.Capture" in this assembly; other cultures come from its
        /// satellite assemblies.
        /// </summary>
        protected static ResourceManager theResourceManager =
            new ResourceManager("Sony.Capture", Assembly.GetExecutingAssembly());

        protected static CultureInfo theCultureInfo =
            CultureInfo.CurrentUICulture;

        /// <summary>
        /// The culture is static, so this changes every later lookup in the process; an unknown
        /// LCID makes the CultureInfo constructor throw.
        /// </summary>
        public static void SetLCID(int lcid) {
            theCultureInfo = new CultureInfo(lcid);
        }

        /// <summary>
        /// Returns null when no resource has this name.
        /// </summary>
        public static object Load(string rezName) {
            object rezObj =
                theResourceManager.GetObject(rezName, theCultureInfo);

            return rezObj;
        }

        // Return the localized string, or the name itself when none is found
        public static string LRZ(string rezName) {
            string localized = theResourceManager.GetString(rezName, theCultureInfo);
            return (localized==null) ? rezName : localized;
        }
    } // RC
} // namespace Sony.Capture

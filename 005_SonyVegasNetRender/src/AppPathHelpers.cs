/*
 * Builds the folder, executable path and UI culture that belong to one fixed Vegas version, all
 * derived from the version constants below. Each property recomputes its value on every get, and
 * nothing is cached. With major 9 and minor 0, the data path ends in Sony\Vegas Pro\9.0 under the
 * local application data folder.
 */
using System;
using System.Reflection;
using System.Globalization;
using System.IO;
using Microsoft.Win32;

namespace Sony.Vegas.NetRender
{
    public class AppPathHelpers
    {
        internal const string VER_COMPANYNAME       = "Sony Creative Software";
        internal const string VER_PRODUCTNAME_FULL  = "Vegas Pro";
        internal const string VER_PRODUCTNAME_SHORT = "Vegas";
        internal const int    VER_MAJOR             = 9;
        internal const int    VER_MINOR             = 0;
        internal const string VER_UPDATE            = "";

        public static string ApplicationDataPath
        {
            get
            {
                string lapdata = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                return Path.Combine(lapdata, String.Format("Sony\\{0}\\{1}.{2}", VER_PRODUCTNAME_FULL, VER_MAJOR, VER_MINOR));
            }
        }

        public static string VegasExecutablePath
        {
            get
            {
                Assembly theExeAssembly = Assembly.GetExecutingAssembly();
                string exeDir = Path.GetDirectoryName(theExeAssembly.Location);
                // The short product name is lower-cased and the version digits are appended, so
                // "Vegas", 9 and 0 give vegas90.exe, placed in the folder of the executing
                // assembly.
                string vegasFileName = String.Format("{0}{1}{2}.exe", VER_PRODUCTNAME_SHORT.ToLower(), VER_MAJOR, VER_MINOR);
                return Path.Combine(exeDir, vegasFileName);
            }
        }

        public static CultureInfo VegasCultureInfo
        {
            get
            {
                CultureInfo ci = null;
                // Any failure falls to the catch, including a missing Lang key, a missing or
                // non-integer ULangID, or an unknown language ID, and the current UI culture is
                // returned instead.
                try
                {
                    string regBase = String.Format(@"SOFTWARE\{0}\{1}\{2}.{3}\Lang", VER_COMPANYNAME, VER_PRODUCTNAME_FULL, VER_MAJOR, VER_MINOR);
                    RegistryKey regLang = Registry.LocalMachine.OpenSubKey(regBase);
                    int langId = (int)regLang.GetValue("ULangID");
                    ci = new CultureInfo(langId);
                }
                catch
                {
                    ci = System.Globalization.CultureInfo.CurrentUICulture;
                }
                return ci;
            }
        }//end of VegasCultureInfo
    }//end of AppPathHelpers
}//end of namespace

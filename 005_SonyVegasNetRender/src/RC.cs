/*
 * Turns message keys into localized text from the assembly's "Sony.Vegas.NetRender" resources,
 * returning the key itself when no entry exists.
 */
using System.Text;
using System.Resources;
using System.Reflection;
using System.Globalization;
using System.Windows.Forms;

namespace Sony.Vegas.NetRender
{
    public class RC
    {
        protected static ResourceManager NetRenderResourceManager = new ResourceManager("Sony.Vegas.NetRender", Assembly.GetExecutingAssembly());

        /// <summary>
        /// Read on every lookup, so assigning it switches later messages to another culture.
        /// </summary>
        public static CultureInfo theCultureInfo = CultureInfo.CurrentUICulture;

        public static string LRZ(string rezName)
        {
            string rez = NetRenderResourceManager.GetString(rezName, theCultureInfo);
            if (rez == null)
            {
                return rezName;
            }
            return rez;
        }
    }
}

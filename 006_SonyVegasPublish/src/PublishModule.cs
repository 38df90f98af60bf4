/*
 * Registers one publish command with the Vegas host and looks up localized strings for it.
 * InitializeModule must run first: it stores the host that GetCustomCommands hands to the command
 * and sets the culture LRZ uses.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Globalization;
using System.Collections;
using System.Windows.Forms;
using System.Globalization;

namespace Sony.Vegas.Publish
{
    public class PublishModule : ICustomCommandModule
    {
        protected Vegas myVegas;
        
        public void InitializeModule(Vegas vegas)
        {
            myVegas = vegas;
            TheCultureInfo = myVegas.AppCultureInfo;
        }

        public ICollection GetCustomCommands()
        {
            return new CustomCommand[] { new PublishToYouTube(myVegas) };
        }

        public static String LRZ(String rezName)
		{
			// A missing key gives null, so the key name itself is shown instead of a translation.
			String result = TheResourceManager.GetString(rezName, TheCultureInfo);
			if (result == null)
				return rezName; //if all else fails, return the value passed in.
			return result;
		}

        //main localization resource manager
        internal static ResourceManager TheResourceManager = new ResourceManager("Sony.Vegas.Publish", Assembly.GetExecutingAssembly());

        //locale culture we're using
        internal static CultureInfo
            TheCultureInfo = System.Globalization.CultureInfo.CurrentUICulture;

    }
}

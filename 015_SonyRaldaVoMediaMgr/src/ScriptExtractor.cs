using System;
using System.Reflection;
using System.IO;
using System.Text;
using System.Collections;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// ScriptExtractor is used to extract a script 
	/// from an assembly in the MediaMgr namespace.
	/// Scripts are named as:
	/// schemachange{ASSEMBLY_VERSION}.sql
	/// For version 2.0 the name would be:
	/// schemachange20.sql
	/// Symbolic tokens within the script are replaced with
	/// the values set from using the SetTokenValue() method.
	/// </summary>
	public class ScriptExtractor
	{
	    //-------------------- private const/readonly members -------------------
        private const string SCRIPT_RESOURCE_NAME = @"Sony.RaldaVo.MediaMgr.dbschema.schemachange{0}.sql";
	    
	    //-------------------- private members -----------------------------------
        private IDictionary m_tokens = new Hashtable();
	    
	    //-------------------- public consts -------------------------------------
        public const string TOKEN_DATABASE_NAME = "$DATABASE_NAME$";
        public const string TOKEN_APP_LOCALE_ID = "$APP_LOCALE_ID$";

	    //-------------------- public methods ------------------------------------
		/// <summary>
		/// SetTokenValue() is used to create the 
		/// token/value pairs used when extracting
		/// a script.
		///  
		/// For example, MediaMgr1_0 scripts use
		/// a $DATABASE_NAME$ token indicating where the database
		/// name should be placed before the script is executed.
		/// The database name can be determined at runtime, thus
		/// the script retrieved from within the DLL 
		/// is a template.  The ScriptExtractor will replace any
		/// keys matching the name of the token with the value provided
		/// using this method.
		/// </summary>
		public void SetTokenValue(string token, string value)
		{
		    // Setting the same token again replaces its earlier value.
		    m_tokens[token]=value;
		}
		
		/// <summary>
		/// ExtractScript returns the fully qualified path to the
		/// extracted script.
		/// throws a MediaMgrException if the version
		/// cannot be found in the MediaMgr assembly.
		/// </summary>
		public string ExtractScript (int version)
        {
            // extract script from private MSIL resource in MediaMgr assembly...
            Assembly me = Assembly.GetExecutingAssembly();
            // The version is formatted with no padding, so 20 gives "...schemachange20.sql".
            string resourceName = String.Format(SCRIPT_RESOURCE_NAME,version);
            Stream scriptStream = me.GetManifestResourceStream(resourceName);
            if (scriptStream == null)
            {
                throw new MediaMgrException("Missing upgrade script " + resourceName + ".");
            }

            string scriptContents=string.Empty;
            // The reader disposes scriptStream as well.
            using (TextReader reader = new StreamReader(scriptStream)) 
            {
                scriptContents = reader.ReadToEnd();
            }

            // replace all tokens in script wiht expected values..
            foreach (DictionaryEntry entry in m_tokens)
            {
                scriptContents=scriptContents.Replace((string)entry.Key,(string)entry.Value);
            }

            // copy contents to file for execution in using external tool...
            string tempFile = Path.GetTempFileName();
            
            // Written as UTF-16, which osql reads as a Unicode input file.
            using (TextWriter writer = new StreamWriter(tempFile,false,Encoding.Unicode)) 
            {
                writer.Write(scriptContents);
            }
            
            return (tempFile);
        }
	}
}

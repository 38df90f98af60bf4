/*
 * Holds the identity of a media library (server host, server instance, directory, name and an
 * optional culture) as settable properties, along with a template flag and a template timestamp.
 * UniqueID joins the identity parts into one backslash-separated string. Equals and GetHashCode
 * compare the same parts ignoring case, so two instances built from differently cased strings
 * count as the same library and hash alike.
 */
using System;

using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// Describes a Media Library
    /// </summary>
    [Serializable]
    public class MediaLibrary
    {
        #region Public Non-Ctor Methods
        /// <summary>
        /// Culture is not a parameter here; it keeps its String.Empty default until set through the
        /// Culture property.
        /// </summary>
        public MediaLibrary(string serverHostName, string serverInstanceName,
                            string name, string directory, bool isTemplate)
        {
            m_serverHostName = serverHostName;
            m_serverInstanceName = serverInstanceName;
            m_databaseName = name;
            m_databaseDir = directory;
            m_isTemplate = isTemplate;
        }
        #endregion

        #region Public Properties

        public string Name
        {
            get { return m_databaseName; }
            set { m_databaseName = value; }
        }
        
        public string Directory
        {
            get { return m_databaseDir; }
            set { m_databaseDir = value; }
        }

        public string ServerHostName
        {
            get { return m_serverHostName; }
            set { m_serverHostName = value; }
        }

        public string ServerInstanceName
        {
            get { return m_serverInstanceName; }
            set { m_serverInstanceName = value; }
        }

        public bool IsTemplate
        {
            get { return m_isTemplate; }
            set { m_isTemplate = value; }
        }

        public DateTime TemplateLastModifiedUtc
        {
            get { return m_templateLastModifiedUtc; }
            set { m_templateLastModifiedUtc = value; }
        }

        // Culture must never be null - use string.empty for "default" (i.e. from config mgr).
        public string Culture
        {
            get { return m_culture; }
            set 
            {
                if (value == null)
                {
                    throw new ArgumentNullException ("Media library culture cannot be null - use string.empty if culture unspecified.");
                }
                m_culture = value; 
            }
        }

        /// <summary>
        /// Appends host, instance, directory and name with a backslash between each, then a dot and
        /// the culture only when the culture is non-empty. For example host PC1, instance INST,
        /// directory D:\Libs, name Lib and culture fr-FR give PC1\INST\D:\Libs\Lib.fr-FR. A null
        /// part appends nothing, but its separator still appears.
        /// </summary>
        public string UniqueID
        { 
            get
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder (200);

                sb.Append (ServerHostName); sb.Append (@"\");
                sb.Append (ServerInstanceName); sb.Append (@"\");
                sb.Append (Directory); sb.Append (@"\");
                sb.Append (Name);

                // Culture cannot be null here, because its setter rejects null and the field
                // starts as String.Empty.
                if (Culture.Length > 0)
                {
                    sb.Append (".");
                    sb.Append (Culture);
                }

                return sb.ToString ();
            }
        }

        #endregion

        #region Public Overrides

        /// <summary>
        /// Starts at 13 and, for each non-null identity string in a fixed order, multiplies by 37
        /// and adds that string's case-insensitive hash; overflow wraps in the default unchecked
        /// context. IsTemplate and the timestamp are left out, which still gives equal instances
        /// equal hashes because Equals checks every string hashed here.
        /// </summary>
        public override int GetHashCode()
        {
            int code = 13;

            if (m_serverHostName != null)
            {
                code *= 37;
                code += StringComparer.CurrentCultureIgnoreCase.GetHashCode(m_serverHostName);
            }

            if (m_serverInstanceName != null)
            {
                code *= 37;
                code += StringComparer.CurrentCultureIgnoreCase.GetHashCode(m_serverInstanceName);
            }

            if (m_databaseName != null)
            {
                code *= 37;
                code += StringComparer.CurrentCultureIgnoreCase.GetHashCode(m_databaseName);
            }

            if (m_databaseDir != null)
            {
                code *= 37;
                code += StringComparer.CurrentCultureIgnoreCase.GetHashCode(m_databaseDir);
            }

            // The culture is hashed without a null check, because the setter and the field
            // initializer keep it non-null.
            code *= 37;
            code += StringComparer.CurrentCultureIgnoreCase.GetHashCode(m_culture);

            return code;
        }
        
        /// <summary>
        /// Requires exactly the same runtime type, so a subclass instance never equals a plain
        /// MediaLibrary. All five strings must then match ignoring case in the current culture,
        /// where two nulls compare equal and null never matches a non-null string. IsTemplate must
        /// also match, while TemplateLastModifiedUtc is not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (GetType() != obj.GetType())
            {
                return false;
            }

            MediaLibrary other = (MediaLibrary) obj;
            
            if (((string.Compare(m_serverHostName, other.m_serverHostName, true) == 0) &&
                 (string.Compare(m_serverInstanceName, other.m_serverInstanceName, true) == 0) &&
                 (string.Compare(m_databaseName, other.m_databaseName, true) == 0) &&
                 (string.Compare(m_databaseDir, other.m_databaseDir, true) == 0) &&
                 (string.Compare(m_culture, other.m_culture, true) == 0) &&
                 (m_isTemplate == other.m_isTemplate)))
            {
                return true;
            }

            return false;
        }

        #endregion

        public MediaLibrary ()
        {
        }

        #region Private implementation
        private string m_serverHostName;
        private string m_serverInstanceName;
        private string m_databaseName;
        private string m_databaseDir;
        private bool   m_isTemplate = false;
        private string m_culture    = String.Empty;
        /// <summary>
        /// Defaults to the construction time, so an instance whose property is never assigned
        /// carries the moment it was created.
        /// </summary>
        private DateTime m_templateLastModifiedUtc = DateTime.UtcNow;
        #endregion
    }
}

/*
 * Looks up localized strings, objects and image streams belonging to whichever assembly calls in.
 * An assembly declares its resource base name with ResourceFileAttribute and can list fallback
 * assemblies with ResourceAssemblyAttribute. The process-wide ResourceFactory singleton creates
 * one ResourceManager per assembly on first use and caches it. Lookups use the factory's current
 * culture unless a culture is passed; that culture can be set directly, by LCID, or from the
 * registry through LoadCultureMetric. Public getters capture the calling assembly before
 * delegating to private overloads, and they serialize on the instance lock, which also guards the
 * manager cache.
 */
using System;
using System.IO;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Resources;
using System.Collections;

using Microsoft.Win32;

namespace Sony.RaldaVo.Kernel
{
	/// <summary>
	/// Only the first instance on an assembly is read; Namespace and ResourceFile are joined with a
	/// dot to form the ResourceManager base name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	public class ResourceFileAttribute:System.Attribute
	{
		protected string		_namespace;
		protected string		_resFile;

		public ResourceFileAttribute( string Namespace, string ResourceFile )
		{
			_namespace = Namespace;
			_resFile = ResourceFile;
		}

		public string Namespace
		{
			get{ return( _namespace ); }
			set{ _namespace = value; }
		}

		public string ResourceFile
		{
			get{ return( _resFile ); }
			set{ _resFile = value; }
		}
	}

	/// <summary>
	/// Each instance names an assembly to try when the declaring assembly's own lookup throws;
	/// zero-length names are skipped.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple=true)]
	public class ResourceAssemblyAttribute:System.Attribute
	{
		protected string		_assemblyName;

		public ResourceAssemblyAttribute(string AssemblyName)
		{
			_assemblyName = AssemblyName;
		}

		public string AssemblyName
		{
			get{ return( _assemblyName ); }
			set{ _assemblyName = value; }
		}
	}


	public class ResourceFactory
	{
		#region Singleton
		// Singleton 
		// Private constructor prevents classes from instantiating this object
		private ResourceFactory()
		{
			m_resourceManagers = new Hashtable();
			this.m_CurrentCulture = DefaultCulture;
		}

		// Instantiates the object once
		// Since this function is static, it can only use static members
		public static ResourceFactory GetInstance()
		{
			// Creation happens under a static lock, so concurrent first calls still yield a single
			// instance.
			lock (ResourceFactory.singletonLock)
			{
				if (ResourceFactory.singleton == null)
				{
					ResourceFactory.singleton = new ResourceFactory();
				}
				return ResourceFactory.singleton;
			}
		}
		#endregion

		#region Properties
		public CultureInfo CurrentCulture
		{
			get
			{
				lock (this)
				{
					return this.m_CurrentCulture;
				}
			}
			set
			{
				lock (this)
				{
					this.m_CurrentCulture = value;
				}
			}
		}

		public int LCID
		{
			get
			{
				lock (this)
				{
					return this.m_CurrentCulture.LCID;
				}
			}
			set
			{
				lock (this)
				{
					// Replaces the whole culture; an id that CultureInfo does not recognise throws
					// to the caller, leaving the old culture in place.
					this.m_CurrentCulture = new CultureInfo(value);
				}
			}
		}

		public bool IsEnglishCulture
		{
			get
			{
				lock (this)
				{
					// Comparing three-letter ISO language names ignores region, so any
					// English-language culture counts as English.
					return (this.m_CurrentCulture.ThreeLetterISOLanguageName ==
						ResourceFactory.EnglishCulture.ThreeLetterISOLanguageName);
				}
			}
		}
		#endregion

		public void LocalizeThread()
		{
			// Affects only the calling thread's UI culture; other threads keep theirs until they
			// call this too.
			System.Threading.Thread.CurrentThread.CurrentUICulture = this.m_CurrentCulture;
		}

		public bool LoadCultureMetric(RegistryKey applicationKey)
		{
			lock (this)
			{
				// OpenSubKey returns null for a missing Lang key. The NullReferenceException this
				// causes, a missing or non-integer ULangID, and an unrecognised id are all caught
				// and fall back to DefaultCulture, and the method returns true in every case.
				RegistryKey langFolder = applicationKey.OpenSubKey("Lang");
				try
				{
					int langId = (int)langFolder.GetValue("ULangID");
					this.m_CurrentCulture = new CultureInfo(langId);
				}
				catch
				{
					this.m_CurrentCulture = DefaultCulture;
				}
				return true;
			}
		}

		private ResourceManager GetResourceManager(Assembly assembly)
		{
			// The cache is keyed by Assembly. Every public entry point holds the instance lock
			// before reaching here, which keeps the Hashtable consistent.
			ResourceManager resourceManager = (ResourceManager)this.m_resourceManagers[assembly];
			if (resourceManager == null)
			{
				string resourceFile = string.Empty;
				ResourceFileAttribute resFileAttr = null;

				foreach( Attribute attr in assembly.GetCustomAttributes(
					System.Type.GetType("Sony.RaldaVo.Kernel.ResourceFileAttribute"),true))
				{
					resFileAttr = attr as ResourceFileAttribute;
					// The break means only the first matching attribute is used.
					break;
				}

				if (resFileAttr!=null)
				{
					// For example, Namespace "Sony.RaldaVo.Kernel" with ResourceFile "Strings"
					// gives the base name "Sony.RaldaVo.Kernel.Strings".
					resourceFile = string.Format("{0}.{1}", resFileAttr.Namespace, resFileAttr.ResourceFile);
				}
				resourceManager = new ResourceManager(resourceFile, assembly);
				// Managers for fallback assemblies are cached the same way, and no entry is ever
				// evicted.
				this.m_resourceManagers[assembly] = resourceManager;
			}
			return resourceManager;
		}

        private string GetString(string sID, CultureInfo culture, Assembly assembly)
		{
			string s = null;

            ResourceManager rm = null;

            try
            {
                rm = GetResourceManager(assembly);

                s = rm.GetString(sID, culture);
            }
            catch
            {
                rm = null;
                s = null;
            }
            // The fallback runs only when the primary lookup threw. A string that is merely absent
            // leaves rm set, so the id is returned below without trying other assemblies.
            if (rm == null)
            {
                foreach (Attribute ResAttr in assembly.GetCustomAttributes(
                    System.Type.GetType("Sony.RaldaVo.Kernel.ResourceAssemblyAttribute"), true))
                {
                    // Stops at the first fallback assembly whose lookup completed without
                    // throwing, even if that lookup returned null.
                    if (rm != null)
                        break;
                    try
                    {
                        Assembly otherAssembly = null;

                        ResourceAssemblyAttribute resAssemblyAttr = ResAttr as ResourceAssemblyAttribute;

                        if (resAssemblyAttr.AssemblyName.Length > 0)
                            otherAssembly = Assembly.Load(resAssemblyAttr.AssemblyName);
                        else
                            continue;     // nothing to load really 

                        rm = GetResourceManager(otherAssembly);

                        s = rm.GetString(sID, culture);
                    }
                    catch
                    {
                        rm = null;
                        s = null;
                    }
                }
            }

            if (s == null)
            {
                // A missing string degrades to the id itself, so callers always get a non-null
                // value they can display.
                s = sID;
            }

			return s;
		}

		/// <summary>
		/// Get the localized resource string.  This will be pulled from the calling assembly.
		/// </summary>
		public string GetString(string sID, CultureInfo culture)
		{
			lock (this)
			{
				// Must be evaluated here rather than in the private overload; called there, it
				// would report this assembly instead of the caller's.
				Assembly assembly = Assembly.GetCallingAssembly();

				return(this.GetString(sID, culture, assembly));
			}
		}


		public string GetString(string sID)
		{
			lock (this)
			{
				Assembly assembly = Assembly.GetCallingAssembly();

				return(this.GetString(sID, m_CurrentCulture, assembly));
			}
		}

		public string GetString(string sID, CultureInfo culture, params object[] args)
		{
			lock (this)
			{
				Assembly assembly = Assembly.GetCallingAssembly();

				return this.GetString(sID, culture, assembly, args);
			}
		}

		public string GetString(string sID, params object[] args)
		{
			lock (this)
			{
				Assembly assembly = Assembly.GetCallingAssembly();

				return this.GetString(sID, m_CurrentCulture, assembly, args);
			}
		}

		private string GetString(string sID, CultureInfo culture, Assembly assembly, params object[] args)
		{
			lock (this)
			{
				string sOut, sRet;
				sOut = null;
				try
				{
					sRet = this.GetString(sID, culture, assembly);
					// Formatting happens only when arguments are given. If the lookup fell back to
					// the id, it is the id that gets formatted.
					if ((sRet != null) && (args != null) && (args.Length > 0))
					{
						sOut = String.Format(sRet, args);
					}
					else
					{
						sOut = sRet;
					}
				}
				catch (Exception)
				{
					// Caller obviously wants a non-null string, so give back the ID.
					sOut = sID;
				}

				return sOut;
			}
		}

		/// <summary>
		/// Follows the same fallback path as the string lookup, but an unresolved object stays null
		/// instead of becoming the id.
		/// </summary>
		private object GetObject(string sID, CultureInfo culture, Assembly assembly)
		{
			object o = null;

            ResourceManager rm = null;

            try
            {
                rm = GetResourceManager(assembly);

                o = rm.GetObject(sID, culture);
            }
            catch
            {
                o = null;
                rm = null;
            }

            if (rm == null)
            {
                foreach (Attribute ResAttr in assembly.GetCustomAttributes(
                    System.Type.GetType("Sony.RaldaVo.Kernel.ResourceAssemblyAttribute"), true))
                {
                    if (rm != null)
                        break;
                    try
                    {
                        Assembly otherAssembly = null;

                        ResourceAssemblyAttribute resAssemblyAttr = ResAttr as ResourceAssemblyAttribute;

                        if (resAssemblyAttr.AssemblyName.Length > 0)
                            otherAssembly = Assembly.Load(resAssemblyAttr.AssemblyName);
                        else
                            continue;     // nothing to load really 

                        rm = GetResourceManager(otherAssembly);

                        o = rm.GetObject(sID, culture);
                    }
                    catch
                    {
                        rm = null;
                        o = null;
                    }
                }
            }
			return o;
		}

		/// <summary>
		/// Get the localized object.  This will be pulled from the calling assembly.
		/// </summary>
		public object GetObject(string sID, CultureInfo culture)
		{
			lock (this)
			{
				Assembly assembly = Assembly.GetCallingAssembly();

				return(this.GetObject(sID, culture, assembly));
			}
		}


		public object GetObject(string sID)
		{
			lock (this)
			{
				Assembly assembly = Assembly.GetCallingAssembly();

				return(this.GetObject(sID, m_CurrentCulture, assembly));
			}
		}

		public Stream GetImageStream(string image)
		{
			lock (this)
			{
				Assembly assembly	= Assembly.GetCallingAssembly();
				Stream	 stream		= null;

				// For any culture other than ENU, the satellite assembly is searched before the
				// calling assembly's own resources.
				if (this.m_CurrentCulture.ThreeLetterWindowsLanguageName != "ENU")
				{
					try
					{
						Assembly localAssembly = assembly.GetSatelliteAssembly(this.m_CurrentCulture);
						if (localAssembly != null)
						{
							string[] localResources = localAssembly.GetManifestResourceNames();
							foreach (string local in localResources)
							{
								// Manifest names are first matched case-insensitively, then an
								// exact-name fetch is tried.
								if (String.Compare(local, image, true) == 0)
								{
									stream = localAssembly.GetManifestResourceStream(local);
									break;
								}
							}
							if (stream == null)
							{
								stream = localAssembly.GetManifestResourceStream(image);
							}
						}
					}
					catch
					{
						// GetSatelliteAssembly throws when no satellite exists for the culture;
						// that failure is swallowed so the neutral resource is used instead.
						stream = null;
					}
				}
				if (stream == null)
				{
					// Can still return null when the calling assembly has no resource of that
					// name.
					stream = assembly.GetManifestResourceStream(image);
				}
				return(stream);
			}
		}

		/// <summary>
		/// Returns text unchanged and ignores responsiblePerson.
		/// </summary>
		public static string ZZT(string responsiblePerson, string text)
		{
			return text;
		}

		/// <summary>
		/// Returns text unchanged.
		/// </summary>
		public static string UT(string text)
		{
			return text;
		}

		#region Static Properties
		/// <summary>
		/// Captured once, from the UI culture of the thread that first initialises the type; later
		/// changes to that thread's culture do not update it.
		/// </summary>
		public static readonly CultureInfo DefaultCulture =
			CultureInfo.CurrentUICulture;

		public static readonly CultureInfo EnglishCulture = 
			new CultureInfo("en");

		public static readonly CultureInfo FrenchCulture = 
			new CultureInfo("fr");

		public static readonly CultureInfo SpanishCulture = 
			new CultureInfo("es");

		public static readonly CultureInfo GermanCulture = 
			new CultureInfo("de");

		public static readonly CultureInfo ItalianCulture = 
			new CultureInfo("it");

		public static readonly CultureInfo JapaneseCulture = 
			new CultureInfo("ja");
		#endregion

		#region Data Members
		private static readonly object	singletonLock = new Object();
		private static ResourceFactory	singleton = null;

		/// <summary>
		/// Maps each Assembly to its cached ResourceManager; filled by GetResourceManager.
		/// </summary>
		private IDictionary				m_resourceManagers = null;
		private CultureInfo				m_CurrentCulture = null;
		#endregion
	}
}

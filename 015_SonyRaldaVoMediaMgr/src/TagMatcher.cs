using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections;
using System.Reflection;
using System.Xml.Serialization;
using System.Windows.Forms;
using Sony.RaldaVo.Kernel;


namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// Matches name patterns to catalog tags
	/// </summary>
	public class TagMatcher
	{
		private const string RESOURCE_NAME = "Sony.RaldaVo.MediaMgr.res.AutoTagPatterns.xml";
		private const string FILENAME      = "AutoTagPatterns.xml";

		private MediaMgrController m_Controller;
		private AutoTagPatterns m_tagPatterns;
		private string m_filePath;		//the file path where AutoTagPatterns.xml is stored


		#region constructor

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="controller">my controller class</param>
		public TagMatcher( MediaMgrController controller )
		{
			m_Controller = controller;
			m_tagPatterns = new AutoTagPatterns();
			m_filePath = Path.Combine(MediaMgrController.StandardMediaLibraryDir, FILENAME );

			// the default patterns are written out on first use, then the file is read
			if( !File.Exists( m_filePath ) )
			{
				Directory.CreateDirectory( MediaMgrController.StandardMediaLibraryDir );
				ExtractAutoTagPatternsFromResources();
			}
			XmlLoad();
		}//ctor

		#endregion


		/// <summary>
		/// creates the compiled patterns from source text
		/// </summary>
		private void PrecompilePatterns()
		{
			//for each entry in the file, go through each pattern and create a compiled one
			foreach( AutoTagPatternEntry entry in m_tagPatterns.Entries )
			{
				// Rebuilt from the text patterns after each load because CompiledPatterns is not
				// stored in the xml.
				entry.CompiledPatterns = new ArrayList( entry.Patterns.Count );
				foreach( string pat in entry.Patterns )
				{
					try
					{
						Regex rx = new Regex( pat,
							RegexOptions.IgnoreCase | RegexOptions.Compiled );

						entry.CompiledPatterns.Add( rx );
					}
					catch( ArgumentException argx )
					{
						// One bad pattern stops the whole load; XmlLoad catches this and falls
						// back to an empty pattern set.
						throw new MediaMgrException("Regular expression parsing error for tag entry " + entry.TagName + ", " + entry.TagGuidString, argx );
					}
				}//foreach pattern
			}//foreach entry
		}//PrecompilePatterns

		/// <summary>
		/// Writes the embedded default pattern file out to the library folder; CreateNew throws if
		/// the file already exists, so call only when it is absent.
		/// </summary>
		private void ExtractAutoTagPatternsFromResources()
		{
			Assembly memberAssembly = Assembly.GetExecutingAssembly();

			using( Stream strmExtractFiles = memberAssembly.GetManifestResourceStream(RESOURCE_NAME) )
			{
				if (strmExtractFiles != null)
				{
					//Write out to the local file directory
					using( Stream strmFileWrite = new FileStream( m_filePath, FileMode.CreateNew, FileAccess.Write, FileShare.None ) )
					{
						byte[] buffer = new byte[8192];

						int byteCount;
						do
						{
							// Copies in 8192-byte blocks until Read returns zero at the end of the
							// resource.
							byteCount = strmExtractFiles.Read(buffer, 0, 8192);
							if(byteCount > 0)
								strmFileWrite.Write(buffer, 0, byteCount);
						}
						while(byteCount > 0);
					}//using FileStream

				}//if strm
				else
				{
					throw new MediaMgrException("Missing resource Sony.RaldaVo.MediaMgr.res.AutoTagPatterns.xml for tag pattern collection.");
				}//else
			}//using resource stream
		}//ExtractAutoTagPatternsFromResources

		/// <summary>
		/// Any failure, missing file, bad xml or bad regex, shows an error box and leaves no
		/// patterns, so nothing will auto-tag until the file is fixed.
		/// </summary>
		private void XmlLoad()
		{
			try
			{
				XmlSerializer xmlSer = new XmlSerializer( typeof(AutoTagPatterns) );
				using( Stream strm = new FileStream( m_filePath, FileMode.Open, FileAccess.Read, FileShare.Read ) )
				{
					m_tagPatterns = (AutoTagPatterns) xmlSer.Deserialize(strm);
				}//using

				PrecompilePatterns();

			}//try
			catch( Exception x )
			{
				bool nullo = false;
				MessageBoxCustom.Show(
					m_Controller.AppFrameWindow, 
					ResourceFactory.GetInstance().GetString("autoTagPatternReadError", m_filePath ),
					ResourceFactory.GetInstance().GetString("msgBoxTitle"),
					x.ToString(),
					String.Empty, 
					ref nullo, 
					MessageBoxCustomButtons.OK, 
					MessageBoxCustomIcon.Error, 
					MessageBoxCustomMode.BottomComments
					);
				m_tagPatterns = new AutoTagPatterns();
			}//catch
		}//XmlLoad



		/// <summary>
		/// given text, find all matching tag entries
		/// executes a regex ismatch on each pattern, against the text, and if matched logs that tag, guid combo
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		public IList FindMatchingTags( string text )
		{
			IList tagList = new ArrayList();
			// Each entry appears at most once, as the first matching pattern ends its inner loop;
			// the result is empty when no patterns are loaded.
			foreach( AutoTagPatternEntry entry in m_tagPatterns.Entries )
			{
				foreach( Regex rx in entry.CompiledPatterns )
				{
					if( rx.IsMatch(text) )
					{
						tagList.Add( entry );
						break;
					}
				}//foreach pattern in entry
			}//foreach entry in file

			return tagList;
		}//FindMatchingTags

		/// <summary>
		/// Add a new autotagpattern entry
		/// </summary>
		/// <param name="tagName"></param>
		/// <param name="tagGuid"></param>
		/// <param name="pattern"></param>
		public void Add( string tagName, string tagGuid, string pattern )
		{
			AutoTagPatternEntry entry = new AutoTagPatternEntry();
			entry.Patterns.Add( pattern );
			entry.TagGuidString = tagGuid;
			entry.TagName = tagName;

			entry.CompiledPatterns = new ArrayList(1);
			Regex rx = new Regex( pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled );
			entry.CompiledPatterns.Add( rx );
			
			m_tagPatterns.Entries.Add( entry );
		}//Add


	}//class TagMatcher

	#region xml configurable classes


	public class AutoTagPatterns
	{
		[XmlArray(ElementName="Entries")]
		[XmlArrayItem(ElementName="Entry", Type=typeof(AutoTagPatternEntry) )]
		public IList Entries;

		public AutoTagPatterns()
		{
			Entries = new ArrayList();
		}
	}//class AutoTagPatterns

	public class AutoTagPatternEntry
	{
		private string m_tagName;
		private string m_tagGuidString;
		private Guid m_tagGuid;

		private IList m_patterns;	//xml
		private IList m_compiledPatterns; //non xml

		public AutoTagPatternEntry()
		{
			m_tagName = String.Empty;
			m_tagGuidString = String.Empty;
			m_tagGuid = Guid.Empty;
			m_patterns = new ArrayList();
		}//Ctor


		public string TagGuidString
		{
			get { return m_tagGuidString; } 
			// An unparseable string keeps the text but leaves TagGuid as Guid.Empty, so entries
			// with bad ids still match and are returned.
			set 
			{
				m_tagGuidString = value;
				try
				{
					m_tagGuid = new Guid( m_tagGuidString );
				}
				catch( FormatException )
				{
					m_tagGuid = Guid.Empty;
				}
			}//set
		}//TagGuidString

		public string TagName
		{
			get { return m_tagName; } 
			set { m_tagName = value; }
		}//TagName


		[XmlArrayItem(ElementName="Pattern", Type=typeof(string) )]
		[XmlArray(ElementName="Patterns")]
		public IList Patterns
		{
			get {return m_patterns;}
			set {m_patterns = value;}
		}

		[XmlIgnore]
		public IList CompiledPatterns
		{
			get {return m_compiledPatterns;}
			set {m_compiledPatterns = value;}
		}

		/// <summary>
		/// Read-only, so it is not written to the xml; it is rebuilt whenever TagGuidString is set
		/// during load.
		/// </summary>
		[XmlIgnore]
		public Guid TagGuid
		{
			get	{return m_tagGuid;}	
		}


	}//class AutoTagPatternEntry
	#endregion

}//namespace

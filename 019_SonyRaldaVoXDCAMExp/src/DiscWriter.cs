/*
 * Sets the disc's UserDiscID in the DISCMETA.XML under its RootPath, editing the document and
 * saving it back in place. Failures, including a missing file, are only logged and never thrown.
 */
namespace Sony.RaldaVo.XDCAMExp
{
	using System;
	using System.IO;
	using System.Windows.Forms;
	using System.Xml;
	using System.Xml.XPath;

    using log4net;
	
	

	/// <summary>
	/// Used to write to an XDCAM disc and update versions of the metadata as
	/// required.
	/// </summary>
	public class DiscWriter
	{
		private static readonly ILog m_log = LogManager.GetLogger(typeof(DiscWriter));

		public void UpdateDisc(Disc theDisc)
		{				
			try
			{
				String discMetaPath = Path.Combine(
					theDisc.RootPath,
					"DISCMETA.XML"
					);
				if (File.Exists(discMetaPath))
				{
					XmlDocument docDiscmeta = new XmlDocument();
					// With no resolver, loading fetches no external resources. PreserveWhitespace
					// keeps the original layout when saving.
					docDiscmeta.XmlResolver = null;
					docDiscmeta.PreserveWhitespace = true;
					docDiscmeta.Load(discMetaPath);
					
					XPathNavigator navigator = docDiscmeta.CreateNavigator();
					// The root element's namespace is bound to the prefix namespaceUri so XPath
					// can match elements whatever prefix the file uses.
					navigator.MoveToFirstChild();
					String rootNamespace = navigator.NamespaceURI;
					navigator.MoveToRoot();
				
					XmlNamespaceManager nm = new XmlNamespaceManager(
						navigator.NameTable
						);
						
					nm.AddNamespace("namespaceUri", rootNamespace);
				
					XPathNavigator element = navigator.SelectSingleNode(
						"//namespaceUri:UserDiscId",
						nm
						);
					if (element != null)
					{
						// For an existing element, the first attribute's value is overwritten
						// whatever its name; an element without attributes gets a new value
						// attribute.
						if (element.HasAttributes)
						{
							element.MoveToFirstAttribute();
							element.SetValue(theDisc.UserDiscID);
						}
						else
						{
							element.CreateAttribute("", "value", "", theDisc.UserDiscID);
						}
					}
					else
					{
						// A missing element is inserted before Description, or else appended as
						// the root element's last child. It is then selected again to attach the
						// value attribute.
						element = navigator.SelectSingleNode(
							"//namespaceUri:Description",
							nm
							);
						if (element != null)
						{
							element.InsertElementBefore(
								"",
								"UserDiscId", 
								rootNamespace,
								null
								);
							element = navigator.SelectSingleNode(
								"//namespaceUri:UserDiscId",
								nm
								);
							element.CreateAttribute("", "value", "", theDisc.UserDiscID);
						}
						else
						{
							navigator.MoveToFirstChild();
							navigator.AppendChildElement(
								"",
								"UserDiscId", 
								rootNamespace,
								null
								);
							element = navigator.SelectSingleNode(
								"//namespaceUri:UserDiscId",
								nm
								);
							element.CreateAttribute("", "value", "", theDisc.UserDiscID);
						}
					}
					
					docDiscmeta.Save(discMetaPath);
					
				}
				else
				{
					if ( m_log.IsErrorEnabled )
					{
						m_log.Error("File " + discMetaPath + " does not exist.");
					}
				}
			}
			catch (Exception ex)
			{
				if ( m_log.IsErrorEnabled )
				{
					m_log.Error(ex.Message);
					if (ex.InnerException != null)
					{
						m_log.Error(ex.InnerException.Message);
					}
				}
			}
		}
	}
}

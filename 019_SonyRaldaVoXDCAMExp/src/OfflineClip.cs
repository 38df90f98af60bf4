using System;
using System.Xml.Serialization;
using Sony.RaldaVo.Tools;

namespace Sony.RaldaVo.XDCAMExp 
{
	/// <summary>
	/// Represents a proxy or full res clip that has been offlined and removed from
	/// the disc, or is only scanned as part of the offline scanning operation. 
	/// </summary>
	/// <remarks>
	/// The serialization of objects of this class is independent of the underlying
	/// serialization mechanism.  That is, other than reading the xml schema it is 
	/// possible to build a client for this object by the serialization of classes
	/// this class is built from.  
	/// To implement the interface, merely grab the properties of this object and
	/// serialize them.  Make sure the BaseFileName and Type properties are initialized
	/// when reconstructing this object.
	/// </remarks> 
	[Serializable]
	public class OfflineClip : IXmlSerializable
	{
		/// <summary>
		/// Current version of this object's schema
		/// </summary>
		const int CURRENT_VERSION = 1;

		/// <summary>
		/// The schema version that is associated with this object
		/// </summary>
		int m_version = CURRENT_VERSION;

		/// <summary>
		/// The relative path of the clip file, under Clip for full res clips and
		/// under Sub for proxies.  This field is read-only
		/// and is built from the BaseFileName and Type fields.
		/// </summary>
		[NonSerialized]
		private string m_relativePath;

		/// <summary>This is full res of a proxy clip.</summary>
		public enum ClipType {FullRes, Proxy};

		/// <summary>The identifier for the original clip.</summary>
		private UMID m_umid;

		/// <summary>Full res or proxy clip.</summary>
		private ClipType m_type;
		/// <summary>Planned to be a base name for clip and sub files</summary>
		private string m_baseFileName;

		/// <summary>currently: schema version</summary>
		public int Version { get {return m_version;} }

		/// <value>The identifier of the original clip that was offlined</value>
		[XmlElement(ElementName = "umid")]
		public UMID UMID { get {return m_umid; } set { m_umid = value; }}

		/// <value>The type of file (full res or proxy)</value>
		[XmlElement(ElementName = "clip_type")]
		public ClipType Type 
		{ 
			// Setting the type clears the memoized RelativePath, so the next read rebuilds it with
			// the Clip or Sub folder that matches.
			get {return m_type;} 
			set 
			{
				m_type = value;
				m_relativePath = null;
			}
		}

		/// <value>Read-write property for specifying the clip name.</value>
		[XmlElement(ElementName = "base_filename")]
		public string BaseFileName 
		{
			get { return m_baseFileName; }
			set 
			{ 
				// Clearing the cached path here keeps RelativePath in step with the base name, for
				// example after ReadXml assigns it.
				m_baseFileName = value;
				m_relativePath = null;
			}
		}

		/// <value>Read only property for returning the relative path.</value>
		[XmlIgnore]
		public string RelativePath 
		{
			get 
			{
				// memoize it on first use.
				if (m_relativePath == null)
				{
					// A FullRes clip named C0001 gives "Clip\C0001.MXF"; any other type gives
					// "Sub\C0001.MXF".
					if (Type == ClipType.FullRes)
					{
						m_relativePath = "Clip/" + BaseFileName + ".MXF";
					}
					else
					{
						m_relativePath = "Sub/" + BaseFileName + ".MXF";
					}
				}
				return m_relativePath;
			}
		}
 
		/// <summary>
		/// This method will not be implemented.  Instead the schema of this class is
		/// described in the documentation.  .NET prefers that XmlSchemaProviders be 
		/// used instead.
		/// </summary>
		/// <returns></returns>
		public System.Xml.Schema.XmlSchema GetSchema()
		{
			throw new NotImplementedException("GetSchema has been obsoleted in .NET 2.0. Use XmlSchemaProvider instead.");
		}
 
		/// <summary>
		/// De-serializer for this object.  This deserializer does not handle
		/// the case when the version number in the xml document is different
		/// from this class's version number.
		/// </summary>
		/// <param name="reader"></param>
		public void ReadXml(System.Xml.XmlReader reader)
		{
			// Elements are read in a fixed order: clip_type, then umid, then base_filename. This
			// is the same order WriteXml writes them, and ReadElementString fails if the order
			// differs.
			reader.ReadStartElement("offline_clip");

			string clipTypeStr = reader.ReadElementString("clip_type");
			// Enum.Parse throws on a name that is not a ClipType member, so the stored text must
			// match the enum names exactly.
			Type = (OfflineClip.ClipType)Enum.Parse(typeof(OfflineClip.ClipType),clipTypeStr);


			string umidStr = reader.ReadElementString("umid");
			UMID = new UMID(umidStr);

			BaseFileName = reader.ReadElementString("base_filename");

			

			reader.ReadEndElement();

			// Moves the reader to the next content node so that a caller reading a sequence of
			// clips resumes on the next element.
			reader.MoveToContent();
		}
 
		/// <summary>
		/// Serializer for this object.
		/// </summary>
		/// <param name="writer"></param>
		public void WriteXml(System.Xml.XmlWriter writer)
		{
			writer.WriteStartElement("offline_clip");
			writer.WriteElementString("clip_type",Type.ToString());			

			writer.WriteElementString("umid",UMID.ToString());

			writer.WriteElementString("base_filename",BaseFileName);

			writer.WriteEndElement();

		}

		/// <summary>
		/// RelativePath is derived from type and base name, so the type and name checks below
		/// repeat that test. The umid comparison uses the != operator of UMID.
		/// </summary>
		public bool IsEquivalent(OfflineClip otherClip)
		{
			bool equals = true;
			// This dereferences otherClip, so passing null throws.
			if (RelativePath != otherClip.RelativePath)
			{
				return false;
			}

			if (m_type != otherClip.m_type)
			{
				return false;
			}

			if (m_baseFileName != otherClip.m_baseFileName)
			{
				return false;
			}

			if (m_umid != otherClip.UMID)
			{
				return false;
			}
		
			
			return equals;
		}

	}
}

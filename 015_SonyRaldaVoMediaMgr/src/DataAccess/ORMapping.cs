using System;
using System.Xml.Serialization;

namespace Sony.RaldaVo.MediaMgr.DataAccess
{
	/// <remarks/>
	[XmlRootAttribute( Namespace = "", IsNullable = false )]
	[Serializable()]
	public class ORMapping
	{
		/// <remarks/>
		[XmlElementAttribute( "class", Form = System.Xml.Schema.XmlSchemaForm.Unqualified )]
		public ORMappingClass[] Items;
	}

	/// <remarks/>
	[Serializable()]
	public class ORMappingClass
	{
		/// <remarks/>
		[XmlElementAttribute( "field", Form = System.Xml.Schema.XmlSchemaForm.Unqualified )]
		public ORMappingClassField[] field;
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute( "relationshipfield", Form = System.Xml.Schema.XmlSchemaForm.Unqualified )]
		public ORMappingClassRelationshipfield[] relationshipfield;
		
		/// <remarks/>
		[XmlAttributeAttribute()]
		public string name;
		
		/// <remarks/>
		[XmlAttributeAttribute()]
		public string table;
	}

	/// <remarks/>
	[Serializable()]
	public class ORMappingClassField
	{
		/// <remarks/>
		[XmlElementAttribute( Form = System.Xml.Schema.XmlSchemaForm.Unqualified )]
		public string name;
		
		/// <remarks/>
		[XmlElementAttribute( Form = System.Xml.Schema.XmlSchemaForm.Unqualified )]
		public string dbtype;
		
		/// <remarks/>
		[XmlElementAttribute( Form = System.Xml.Schema.XmlSchemaForm.Unqualified )]
		public bool nullable;
		
		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool nullableSpecified;
		
		/// <remarks/>
		[XmlElementAttribute( Form = System.Xml.Schema.XmlSchemaForm.Unqualified )]
		public int length;
		
		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool lengthSpecified;
		
		/// <remarks/>
		[XmlElementAttribute( Form = System.Xml.Schema.XmlSchemaForm.Unqualified )]
		public string dbcolumn;
		
		/// <remarks/>
		[XmlElementAttribute( Form = System.Xml.Schema.XmlSchemaForm.Unqualified )]
		public bool primarykey;
		
		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool primarykeySpecified;
		
		/// <remarks/>
		[XmlElementAttribute( Form = System.Xml.Schema.XmlSchemaForm.Unqualified )]
		public bool version;
		
		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool versionSpecified;
		
		/// <remarks/>
		[XmlElementAttribute( Form = System.Xml.Schema.XmlSchemaForm.Unqualified )]
		public bool dbgenerated;
		
		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool dbgeneratedSpecified;
	}

	/// <remarks/>
	[Serializable()]
	public class ORMappingClassRelationshipfield
	{
		/// <remarks/>
		[XmlElementAttribute( Form = System.Xml.Schema.XmlSchemaForm.Unqualified )]
		public string name;
		
		/// <remarks/>
		[XmlElementAttribute( Form = System.Xml.Schema.XmlSchemaForm.Unqualified )]
		public string type;
		
		/// <remarks/>
		[XmlElementAttribute( Form = System.Xml.Schema.XmlSchemaForm.Unqualified )]
		public string fkfieldname;
	}
}

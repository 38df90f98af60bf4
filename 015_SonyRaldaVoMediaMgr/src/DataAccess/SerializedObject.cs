/*
 * Carries an object stored as XML text together with its type name and object name. It is either
 * built empty and filled through its properties, or loaded from one data reader row.
 */
using System;
using System.Data;

namespace Sony.RaldaVo.MediaMgr.DataAccess
{
	public class SerializedObject : PersistentObject
	{
		private int m_dbPrimaryKey;
		private string m_typeName;
		private string m_objectName;
		private string m_xmlText;
	
		// suppress compiler warning CS0169, which complains
		// that m_dbPrimaryKey is never used.  It is used
		// by the Hibernate mapping
		private void BogusMethodToShutupWarningCS0169(ref int ii, ref bool bb)
		{
			m_dbPrimaryKey = ii;
			throw new Exception("BogusMethodToShutupWarningCS0169 is never meant to be called!");
		}

		/// <summary>
		/// Leaves every field null or zero until the properties are set.
		/// </summary>
		public SerializedObject()
		{
		}

		/// <summary>
		/// Expects columns by position: 0 XML text, 1 type name, 2 database key, 3 object name. A
		/// DBNull or wrongly typed column makes the cast throw InvalidCastException.
		/// </summary>
		public SerializedObject(IDataReader dataReader)
		{
			object val = null;
			val = dataReader[0];
			m_xmlText = (string)val;
			val = dataReader[1];
			m_typeName = (string)val;
			val = dataReader[2];
			m_dbPrimaryKey = (int)val;
			val = dataReader[3];
			m_objectName = (string)val;
		}

		public string TypeName
		{
			get { return m_typeName; }
			set { m_typeName = value; }
		}

		public string ObjectName
		{
			get { return m_objectName; }
			set { m_objectName = value; }
		}

		public string XmlText
		{
			get { return m_xmlText; }
			set { m_xmlText = value; }
		}
	}
}

/*
 * Holds a named object's version number, built from one data reader row whose columns come in a
 * fixed order: a database version, the object's version, then its name.
 */
using System;
using System.Data;

namespace Sony.RaldaVo.MediaMgr.DataAccess
{
	public class ObjectVersion : PersistentObject
	{
		public const string TAG_TREE = "tagTree";
		private string m_objectName;
		private int m_objectVersion;
		private int m_dbVersion;

		// suppress compiler warning CS0169, which complains
		// that m_dbVersion is never used.  It is used
		// by the Hibernate mapping
		private void BogusMethodToShutupWarningCS0169(ref int ii, ref bool bb)
		{
			m_dbVersion = ii;
			throw new Exception("BogusMethodToShutupWarningCS0169 is never meant to be called!");
		}

		/// <summary>
		/// Columns are read by position (0 database version, 1 object version, 2 name), so a
		/// reordered query or a DBNull value makes the casts throw InvalidCastException.
		/// </summary>
		public ObjectVersion(IDataReader dataReader)
		{
			object val = null;
			val = dataReader[0];
			m_dbVersion = (int)val;
			val = dataReader[1];
			m_objectVersion = (int)val;
			val = dataReader[2];
			m_objectName = (string)val;
		}

		public string Name
		{
			get { return m_objectName; }
			set { m_objectName = value; }
		}

		public int Version
		{
			get { return m_objectVersion; }
			set { m_objectVersion = value; }
		}
	}
}

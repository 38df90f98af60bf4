/*
 * Represents a typed link from a source item to a target item, with a lifetime setting for the
 * target and a UTC last-modified time. One constructor fills it from a database row and keeps only
 * the item ids. The other takes live items and leaves the ids at zero.
 */
using System;
using System.Data;

namespace Sony.RaldaVo.MediaMgr
{
	public class Relation : PersistentObject
	{
		private int m_dbPrimaryKey;
		private IItem m_sourceItem;
		private int m_dbSourceItemId;
		private IItem m_targetItem;
		private int m_dbTargetItemId;
		private RelationType m_relationType;
		private TargetLifetime m_targetLifetime;
		private DateTime m_lastModifiedUtc;

		// suppress compiler warning CS0169, which complains
		// that m_dbPrimaryKey, etc. are never used.  They are used
		// by the Hibernate mapping
		private void BogusMethodToShutupWarningCS0169(ref int ii, ref bool bb)
		{
			m_dbPrimaryKey = ii;
			m_dbSourceItemId = ii;
			m_dbTargetItemId = ii;
			throw new Exception("BogusMethodToShutupWarningCS0169 is never meant to be called!");
		}


		/// <summary>
		/// Column order is fixed: 0 target lifetime, 1 target item id, 2 relation type, 3 key, 4
		/// last modified, 5 source item id. Enum.ToObject turns the stored integer into the enum,
		/// so a number with no named member still passes as an unnamed enum value.
		/// </summary>
		public Relation(IDataReader dataReader)
		{
			object val = null;
			object enumVal = null;
			val = dataReader[0];
			enumVal = Enum.ToObject(typeof(TargetLifetime), val);
			m_targetLifetime = (TargetLifetime)enumVal;
			val = dataReader[1];
			m_dbTargetItemId = (int)val;
			val = dataReader[2];
			enumVal = Enum.ToObject(typeof(RelationType), val);
			m_relationType = (RelationType)enumVal;
			val = dataReader[3];
			m_dbPrimaryKey = (int)val;
			val = dataReader[4];
			m_lastModifiedUtc = (DateTime)val;
			val = dataReader[5];
			m_dbSourceItemId = (int)val;
		}

		public Relation(IItem source, IItem target, RelationType type, TargetLifetime targetLifetime, DateTime lastModifiedUtc)
		{
			m_sourceItem = source;
			m_targetItem = target;
			m_relationType = type;
			m_targetLifetime = targetLifetime;
			m_lastModifiedUtc = lastModifiedUtc;
		}

		/// <summary>
		/// SourceItem and TargetItem are null on a row-loaded instance, since that constructor sets
		/// only the ids.
		/// </summary>
		public IItem SourceItem { get { return m_sourceItem; } }
		public IItem TargetItem { get { return m_targetItem; } }
		public RelationType RelationType { get { return m_relationType; } }
		public TargetLifetime TargetLifetime { get { return m_targetLifetime; } }
		public DateTime LastModifiedUtc { get { return m_lastModifiedUtc; } }
	}
}

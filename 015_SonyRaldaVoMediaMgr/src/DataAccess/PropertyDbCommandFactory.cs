/*
 * Builds the SQL commands that load and save rows of the Property table, where each row keeps its
 * value in one of six typed value columns. Selects read every mapped column plus all six value
 * columns, and the list queries also join propertyType to read pt.valueType. Inserts and updates
 * write only the value column that matches the property's ValueType, and none for a Tag. Each
 * Create method checks the type, creates a command, builds its text in a StringBuilder and passes
 * values as parameters through CommandFactoryHelper. Column layout comes from the ClassMapper
 * given to the base constructor and read through m_mapper.
 */
namespace Sony.RaldaVo.MediaMgr.DataAccess
{
	using System;
	using System.Data;
	using System.Text;
	using System.Collections;
	using ValueType = Sony.RaldaVo.MediaMgr.ValueType;

	public class PropertyDbCommandFactory : DbCommandFactory
	{
		public PropertyDbCommandFactory(ClassMapper mapper)
			: base(mapper)
		{
		}

        /// <summary>
        /// Picks the one value column for a value type. Tag falls into the default branch and
        /// throws, so CreateInsert and CreateUpdate test for Tag before calling this.
        /// </summary>
        public static string GetPropertyColumnNameForValueType(ValueType vt)
        {
            switch (vt)
            {
                case ValueType.String:
                    return "valueString";
                case ValueType.Boolean:
                    return "valueBool";
                case ValueType.DateTime:
                    return "valueDateTime";
                case ValueType.Double:
                    return "valueDouble";
                case ValueType.Int64:
                    return "valueLong";
                case ValueType.Enum:
                    return "valueEnum";
                default:
                    throw new DataAccessException("Unsupported PropertyType.ValueType of " + vt + " for sql column purposes.");
            }
        }

		/// <summary>
		/// The test is on exact Type identity, so a type derived from Property is rejected as well.
		/// </summary>
		private void CheckForCorrectType(System.Type objectType)
		{
			// PropertyDbCommandFactory only works with the Property class itself.
			if (objectType != typeof(Property))
			{
				throw new DataAccessException(this.GetType().Name + " can only be used for Property classes, not for " + objectType.FullName + ".");
			}
		}

		/// <summary>
		/// Builds a select of all rows sorted on the column mapped to fieldName, using alias p for
		/// the property table and pt for the joined propertyType row. The sort column name is
		/// written into the text itself, not passed as a parameter.
		/// </summary>
		public override IDbCommand CreateSelect(IDbConnection conn, System.Type objectType, string fieldName, bool isSortAscending)
		{
			CheckForCorrectType(objectType);

            IDbCommand cmd = CreateCommand(conn);
			// isSuccessful stays false if anything below throws, so the finally block disposes the
			// half-built command before the exception propagates; on success the caller owns the
			// returned command.
			bool isSuccessful = false;
			try
			{
				StringBuilder sb = new StringBuilder(1024);
				sb.Append("select ");
				foreach (ClassMapper.FieldData fd in m_mapper.GetFieldData(objectType))
				{
					sb.Append("p.");
					sb.Append(fd.DbColumnName);
					sb.Append(',');
				}
				// The field loop leaves a trailing comma, and this fixed column list follows it,
				// so no trimming is needed.
				sb.Append("p.valueString,p.valueBool,p.valueDateTime,p.valueDouble,p.valueLong,p.valueEnum,pt.valueType");
				sb.Append(" from ");
				sb.Append(m_mapper.GetTableName(objectType));
				sb.Append(" p join propertyType pt on p.propertyTypeId=pt.id ");
				sb.Append(" order by p.");
				ClassMapper.FieldData fieldData = m_mapper.GetFieldData(objectType, fieldName);
				sb.Append(fieldData.DbColumnName);
				if (isSortAscending)
				{
					sb.Append(" asc");
				}
				else
				{
					sb.Append(" desc");
				}
				cmd.CommandText = sb.ToString();
				isSuccessful = true;
			}
			finally
			{
				if (!isSuccessful)
				{
					cmd.Dispose();
					cmd = null;
				}
			}
			return cmd;
		}


		/// <summary>
		/// Unlike the other selects, this one has no join, no alias and no pt.valueType column, and
		/// it qualifies the key column with the table name.
		/// </summary>
		public override IDbCommand CreateSelect(IDbConnection conn, System.Type objectType, object pk)
		{
			CheckForCorrectType(objectType);

			IDbCommand cmd = CreateCommand(conn);
			bool isSuccessful = false;
			try
			{
				StringBuilder sb = new StringBuilder(1024);
				sb.Append("select ");
				foreach (ClassMapper.FieldData fd in m_mapper.GetFieldData(objectType))
				{
					sb.Append(fd.DbColumnName);
					sb.Append(',');
				}
				sb.Append("valueString,valueBool,valueDateTime,valueDouble,valueLong,valueEnum");
				sb.Append(" from ");
				sb.Append(m_mapper.GetTableName(objectType));
				sb.Append(" where ");
				ClassMapper.FieldData fieldData = m_mapper.GetPKFieldData(objectType);
				CommandFactoryHelper.AddColumnAndParameter(cmd, sb, m_mapper.GetTableName(objectType), fieldData, pk);
				cmd.CommandText = sb.ToString();
				isSuccessful = true;
			}
			finally
			{
				if (!isSuccessful)
				{
					cmd.Dispose();
					cmd = null;
				}
			}
			return cmd;
		}

		public override IDbCommand CreateInsert(IDbConnection conn, System.Type objectType, Object obj)
		{
			CheckForCorrectType(objectType);
			Property prop = (Property)obj;

			IDbCommand cmd = CreateCommand(conn);
			bool isSuccessful = false;
			try
			{
				StringBuilder sb = new StringBuilder(1024);
				sb.Append("insert into ");
				sb.Append(m_mapper.GetTableName(objectType));
				sb.Append(" (");
				// values is filled by position in the first loop and read by the same position in
				// the second, so both loops must walk fieldDataList in the same order.
				ICollection fieldDataList = m_mapper.GetFieldData(objectType);
				object[] values = new object[fieldDataList.Count];
				int i = 0;
				foreach (ClassMapper.FieldData fieldData in fieldDataList)
				{
					values[i] = fieldData.FieldInfo.GetValue(obj);
					if (!fieldData.IsDbGenerated)
					{
						sb.Append(fieldData.DbColumnName);
						sb.Append(',');
					}
					// i advances for db-generated fields too, which keeps values[i] matched to its
					// field even though those fields add no column.
					i++;
				}
				// With non-generated fields a and b and a String property, the column list becomes
				// "a,b,valueString". A Tag leaves "a,b," and the check below trims it to "a,b".
				if (ValueType.Tag != prop.PropertyType.ValueType)
				{
					sb.Append(GetPropertyColumnNameForValueType(prop.PropertyType.ValueType));
				}
				if (sb[sb.Length - 1] == ',')
				{
					sb.Length -= 1;
				}
				sb.Append(") values (");
				i = 0;
				foreach (ClassMapper.FieldData fieldData in fieldDataList)
				{
					if (!fieldData.IsDbGenerated)
					{
						// Nullable field values are converted before they are bound as parameters.
						if (fieldData.Nullable)
						{
							values[i] = NullableHelper.ConvertFromNullableType(values[i]);
						}
						CommandFactoryHelper.AddParameter(cmd, sb, fieldData, values[i]);
						sb.Append(",");
					}
					i++;
				}
				// Adds the value placeholder after the field placeholders, matching the column
				// order above. For a Tag it adds nothing, leaving a trailing comma that the next
				// check removes.
				AddPropertyValueParameter(cmd, sb, prop);
				if (sb[sb.Length - 1] == ',')
				{
					sb.Length -= 1;
				}
				ClassMapper.FieldData pkFieldData = m_mapper.GetPKFieldData(objectType);
				// The second statement returns the identity value created by the insert in the
				// current scope, cast to the key's SQL type, so the caller can read the new key as
				// a scalar.
				sb.Append("); select cast(scope_identity() as ");
				sb.Append(pkFieldData.SqlDbType);
				sb.Append(")");

				cmd.CommandText = sb.ToString();
				isSuccessful = true;
			}
			finally
			{
				if (!isSuccessful)
				{
					cmd.Dispose();
					cmd = null;
				}
			}
			return cmd;
		}

		public override IDbCommand CreateUpdate(IDbConnection conn, System.Type objectType, Object obj)
		{
			CheckForCorrectType(objectType);
			Property prop = (Property)obj;

			string tableName = m_mapper.GetTableName(objectType);
			IDbCommand cmd = CreateCommand(conn);
			bool isSuccessful = false;
			try
			{
				StringBuilder sb = new StringBuilder(1024);
				sb.Append("update ");
				sb.Append(tableName);
				sb.Append(" set ");
				// Optimistic versioning: the version on obj is raised by one before the text is
				// built, the set list writes the new value, and the where clause matches the old
				// one. A row changed by someone else since it was read has a different version and
				// is not updated. The increment on obj happens here, before the command runs.
				ClassMapper.FieldData versionFieldData = m_mapper.GetVersionFieldData(objectType);
				int oldVersion = 0;
				if (versionFieldData != null)
				{
					// The version field must hold an int; any other type fails this cast.
					oldVersion = (int)versionFieldData.FieldInfo.GetValue(obj);
					versionFieldData.FieldInfo.SetValue(obj, oldVersion + 1);
				}
				foreach (ClassMapper.FieldData fieldData in m_mapper.GetFieldData(objectType))
				{
					object o = fieldData.FieldInfo.GetValue(obj);
					// Only the primary key is left out of the set list; the version field is
					// written here with its new value.
					if (!fieldData.IsPrimaryKey)
					{
						if (fieldData.Nullable)
						{
							o = NullableHelper.ConvertFromNullableType(o);
						}
						CommandFactoryHelper.AddColumnAndParameter(cmd, sb, tableName, fieldData, o);
						sb.Append(',');
					}
				}
				if (ValueType.Tag != prop.PropertyType.ValueType)
				{
					// The value column is qualified with the table name like the columns before
					// it. A Tag adds nothing, and the trailing comma is trimmed next.
					sb.Append(tableName);
					sb.Append('.');
					sb.Append(GetPropertyColumnNameForValueType(prop.PropertyType.ValueType));
					sb.Append('=');
					AddPropertyValueParameter(cmd, sb, prop);
				}
				if (sb[sb.Length - 1] == ',')
				{
					sb.Length -= 1;
				}
				sb.Append(" where ");
				ClassMapper.FieldData pkFieldData = m_mapper.GetPKFieldData(objectType);
				// The key value is read from obj, so the where clause picks the row this object
				// was loaded from.
				CommandFactoryHelper.AddColumnAndParameter(cmd, sb, tableName, pkFieldData, pkFieldData.FieldInfo.GetValue(obj));
				if (versionFieldData != null)
				{
					sb.Append(" and ");
					CommandFactoryHelper.AddColumnAndParameter(cmd, sb, tableName, versionFieldData, oldVersion);
				}
				cmd.CommandText = sb.ToString();
				isSuccessful = true;
			}
			finally
			{
				if (!isSuccessful)
				{
					cmd.Dispose();
					cmd = null;
				}
			}
			return cmd;
		}


		/// <summary>
		/// Delete needs no value columns, so it reuses the base command after the type check.
		/// </summary>
		public override IDbCommand CreateDelete(IDbConnection conn, System.Type objectType, Object deadObject)
		{
			CheckForCorrectType(objectType);
			return base.CreateDelete(conn, objectType, deadObject);
		}

		/// <summary>
		/// Loads the properties whose foreign key refers to relationshipRefObject. The key value is
		/// read by reflection from the primary key field of the relationship's target type, and the
		/// condition is qualified with alias p. No sort order is given.
		/// </summary>
		public override IDbCommand CreateSelectWithRelationshipFilter(IDbConnection conn, System.Type objectType, string relationshipRefFieldName, Object relationshipRefObject)
		{
			CheckForCorrectType(objectType);

			IDbCommand cmd = CreateCommand(conn);
			bool isSuccessful = false;
			try
			{
				StringBuilder sb = new StringBuilder(1024);
				sb.Append("select ");
				foreach (ClassMapper.FieldData fd in m_mapper.GetFieldData(objectType))
				{
					sb.Append("p.");
					sb.Append(fd.DbColumnName);
					sb.Append(',');
				}
				sb.Append("p.valueString,p.valueBool,p.valueDateTime,p.valueDouble,p.valueLong,p.valueEnum,pt.valueType");
				sb.Append(" from ");
				sb.Append(m_mapper.GetTableName(objectType));
				sb.Append(" p join propertyType pt on p.propertyTypeId=pt.id ");
				ClassMapper.RelationshipData relationshipData = m_mapper.GetRelationshipData(objectType, relationshipRefFieldName);
				ClassMapper.FieldData fieldData = m_mapper.GetPKFieldData(relationshipData.TargetType);
				object pk = fieldData.FieldInfo.GetValue(relationshipRefObject);
				sb.Append(" where ");
				CommandFactoryHelper.AddColumnAndParameter(cmd, sb, "p", relationshipData.FkFieldData, pk);
				cmd.CommandText = sb.ToString();


				isSuccessful = true;
			}
			finally
			{
				if (!isSuccessful)
				{
					cmd.Dispose();
					cmd = null;
				}
			}
			return cmd;
		}

		public override IDbCommand CreateSelectWithRelationshipFilterList(IDbConnection conn, System.Type objectType, string relationshipRefFieldName, IList relationshipRefObjects, int startIndex, int count)
		{
			// The range check runs before the type check. With Count 10, startIndex 8 and count 3,
			// maxIndex is 11, which is more than 10, so it throws.
			int maxIndex = startIndex + count;
			if (relationshipRefObjects.Count < maxIndex)
			{
				throw new System.ArgumentException("There are not enough items in the relationshipRefObject list to use startIndex and count.");
			}
			
			CheckForCorrectType(objectType);

			IDbCommand cmd = CreateCommand(conn);
			bool isSuccessful = false;
			try
			{
				// The capacity grows with count to leave room for one parameter per referenced
				// object.
				StringBuilder sb = new StringBuilder(512 + 20 * count);
				sb.Append("select ");
				foreach (ClassMapper.FieldData fd in m_mapper.GetFieldData(objectType))
				{
					sb.Append("p.");
					sb.Append(fd.DbColumnName);
					sb.Append(',');
				}
				sb.Append("p.valueString,p.valueBool,p.valueDateTime,p.valueDouble,p.valueLong,p.valueEnum,pt.valueType");
				sb.Append(" from ");
				sb.Append(m_mapper.GetTableName(objectType));
				sb.Append(" p join propertyType pt on p.propertyTypeId=pt.id ");

				ClassMapper.RelationshipData relationshipData = m_mapper.GetRelationshipData(objectType, relationshipRefFieldName);
				sb.Append(" where ");
				System.Collections.ArrayList pkList = new System.Collections.ArrayList(count);
				ClassMapper.FieldData fieldData = m_mapper.GetPKFieldData(relationshipData.TargetType);
				// Collects the primary keys of the referenced objects from startIndex up to
				// maxIndex, excluding maxIndex, in list order.
				for (int i = startIndex; i < maxIndex; i++)
				{
					object refObj = relationshipRefObjects[i];
					object pk = fieldData.FieldInfo.GetValue(refObj);
					pkList.Add(pk);
				}
				// The helper writes one condition on the foreign key column that holds all
				// collected keys.
				CommandFactoryHelper.AddColumnAndMultipleParameters(cmd, sb, "p", relationshipData.FkFieldData, pkList);
				// Sorting on the foreign key column keeps the rows of each referenced object
				// together in the result.
				sb.Append(" order by p.");
				sb.Append(relationshipData.FkFieldData.DbColumnName);
				cmd.CommandText = sb.ToString();

				isSuccessful = true;
			}
			finally
			{
				if (!isSuccessful)
				{
					cmd.Dispose();
					cmd = null;
				}
			}
			return cmd;
		}

        /// <summary>
        /// Adds one parameter for the value column of the property's type to cmd and appends its
        /// placeholder to cmdText. The parameter name equals the column name, and Enum values are
        /// bound as Int32. A Tag adds nothing, and any other value type throws.
        /// </summary>
        private void AddPropertyValueParameter(IDbCommand cmd, StringBuilder cmdText, Property prop)
        {
            switch (prop.PropertyType.ValueType)
            {
                case ValueType.String:
                    CommandFactoryHelper.AddCustomParameter(cmd, cmdText, "valueString", DbType.String, typeof(string), prop.Value);
                    break;
                case ValueType.Boolean:
                    CommandFactoryHelper.AddCustomParameter(cmd, cmdText, "valueBool", DbType.Boolean, typeof(bool), prop.Value);
                    break;
                case ValueType.DateTime:
                    CommandFactoryHelper.AddCustomParameter(cmd, cmdText, "valueDateTime", DbType.DateTime, typeof(DateTime), prop.Value);
                    break;
                case ValueType.Double:
                    CommandFactoryHelper.AddCustomParameter(cmd, cmdText, "valueDouble", DbType.Double, typeof(double), prop.Value);
                    break;
                case ValueType.Int64:
                    CommandFactoryHelper.AddCustomParameter(cmd, cmdText, "valueLong", DbType.Int64, typeof(long), prop.Value);
                    break;
                case ValueType.Enum:
                    CommandFactoryHelper.AddCustomParameter(cmd, cmdText, "valueEnum", DbType.Int32, typeof(int), prop.Value);
                    break;
                case ValueType.Tag:
                    // No value column at all for tags
                    break;
                default:
                    throw new DataAccessException("Unsupported PropertyType.ValueType of " + prop.PropertyType.ValueType + ".");
            }
        }
	}
}

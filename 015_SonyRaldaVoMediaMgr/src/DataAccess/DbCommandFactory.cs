using System;
using System.Collections;
using System.Security;
using System.Data;
using System.Text;
using log4net;
using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.MediaMgr.DataAccess
{
	/// <summary>
	/// Create commands for database interaction.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	public class DbCommandFactory
	{
		#region Members

		/// <summary>
		/// The mapper for our object structure to the underlying database structure.
		/// </summary>
		protected ClassMapper m_mapper;

		/// <summary>
		///  Logger for this class.
		/// </summary>
		private ILog m_log;

		#endregion Members

		#region Construction

		public DbCommandFactory(ClassMapper mapper)
		{
			// The logger is named after the runtime type, so subclasses log under their own names.
			m_log = LogManager.GetLogger(GetType());
			m_mapper = mapper;
		}

		#endregion Construction

		#region DbCommandFactory members

		/// <summary>
		/// Create a command.
		/// </summary>
		/// <param name="conn">The connection that will be used to execute the query.</param>
		/// <returns>The configured command object.</returns>
		protected IDbCommand CreateCommand(IDbConnection conn)
		{
			IDbCommand c = conn.CreateCommand();
			return c;
		}

		/// <summary>
		/// Create a select count style query.
		/// </summary>
		/// <param name="conn">The connection that will be used to execute the query.</param>
		/// <param name="objectType">The type of object to retrieve.</param>
		/// <param name="fieldName">If not null, filter the result to the item that has a matching value for the specified field.</param>
		/// <param name="fieldValue">If fieldName is not null the result is filtered to the item that has this value for the specified field, fieldValue can be null (for nullable fields only) or a simple value type or string.</param>
		/// <returns>The configured command object.</returns>
		public virtual IDbCommand CreateSelectCount(IDbConnection conn, Type objectType, string fieldName, object fieldValue)
		{
			IDbCommand cmd = CreateCommand(conn);

			// success is set only right before the return. Any exception while building leaves it
			// false, so the finally block disposes the command and the caller never receives a
			// half-built one. On success the caller owns the command and must dispose it.
			bool success = false;
			try
			{
				StringBuilder sb = new StringBuilder(1024);
				sb.Append("select count(");

				ClassMapper.FieldData primaryKeyData = m_mapper.GetPKFieldData(objectType);
				sb.Append(primaryKeyData.DbColumnName);

				sb.Append(") from ");

				sb.Append(m_mapper.GetTableName(objectType));

				if (fieldName != null)
				{
					sb.Append(" where ");

					// For this search we can just deal with direct fields.
					ClassMapper.FieldData fieldData = m_mapper.GetFieldData(objectType, fieldName);
					CommandFactoryHelper.AddColumnAndParameter(cmd, sb, m_mapper.GetTableName(objectType), fieldData, fieldValue);
				}

				cmd.CommandText = sb.ToString();
				success = true;
				return cmd;
			}
			finally
			{
				if (false == success)
				{
					cmd.Dispose();
					cmd = null;
				}
			}
		}

		/// <summary>
		/// Create a select command that gets one object.
		/// </summary>
		/// <param name="conn">The connection that will be used to execute the query.</param>
		/// <param name="objectType">The type of object to retrieve.</param>
		/// <param name="pk">The primary key for the object we want to retrieve.</param>
		/// <returns>The configured command object.</returns>
		public virtual IDbCommand CreateSelect(IDbConnection conn, Type objectType, object pk)
		{
			IDbCommand cmd = CreateCommand(conn);

			bool success = false;
			try
			{
				StringBuilder sb = new StringBuilder(1024);
				sb.Append("select ");

				foreach (ClassMapper.FieldData fieldData in m_mapper.GetFieldData(objectType))
				{
					sb.Append(fieldData.DbColumnName);
					sb.Append(",");
				}
				// strip extra comma
				sb.Length -= 1;

				sb.Append(" from ");

				sb.Append(m_mapper.GetTableName(objectType));
				sb.Append(" where ");

				// The key is compared through a bound parameter, not written into the SQL text.
				ClassMapper.FieldData pkFieldData = m_mapper.GetPKFieldData(objectType);
				CommandFactoryHelper.AddColumnAndParameter(cmd, sb, m_mapper.GetTableName(objectType), pkFieldData, pk);

				cmd.CommandText = sb.ToString();

				success = true;
				return cmd;
			}
			finally
			{
				if (false == success)
				{
					cmd.Dispose();
					cmd = null;
				}
			}
		}

		/// <summary>
		/// Create a select command that gets many objects.
		/// </summary>
		/// <param name="conn">The connection that will be used to execute the query.</param>
		/// <param name="objectType">The type of object to retrieve.</param>
		/// <param name="sortFieldName">The field to sort on - alternatively null to not apply any sorting.</param>
		/// <param name="isSortAscending">Only used if sortFieldName is non null, specifies the sort direction.</param>
		/// <returns>The configured command object.</returns>
		public virtual IDbCommand CreateSelect(IDbConnection conn, Type objectType, string sortFieldName, bool isSortAscending)
		{
			IDbCommand cmd = CreateCommand(conn);

			bool success = false;
			try
			{
				StringBuilder sb = new StringBuilder(1024);
				sb.Append("select ");

				foreach (ClassMapper.FieldData fieldData in m_mapper.GetFieldData(objectType))
				{
					sb.Append(fieldData.DbColumnName);
					sb.Append(",");
				}
				// strip extra comma
				sb.Length -= 1;

				sb.Append(" from ");

				sb.Append(m_mapper.GetTableName(objectType));

				// apply the sort if applicable
				if (sortFieldName != null &&
					sortFieldName.Length > 0)
				{
					sb.Append(" order by ");

					ClassMapper.FieldData fieldData = m_mapper.GetFieldData(objectType, sortFieldName);
					sb.Append(fieldData.DbColumnName);

					if (isSortAscending)
					{
						sb.Append(" asc");
					}
					else
					{
						sb.Append(" desc");
					}
				}
				cmd.CommandText = sb.ToString();

				success = true;
				return cmd;
			}
			finally
			{
				if (false == success)
				{
					cmd.Dispose();
					cmd = null;
				}
			}
		}

		/// <summary>
		/// Create a select command that gets many objects.
		/// </summary>
		/// <param name="conn">The connection that will be used to execute the query.</param>
		/// <param name="objectType">The type of object to retrieve.</param>
		/// <param name="filterFieldName">The field to filter on - must be ASCII String, Int32 or Int64 valued - alternatively null to not apply any filtering.</param>
		/// <param name="filterFieldValue">Only used if filterFieldName is non null - must be single valued - e.g. not a relationship - filter compare value.</param>
		/// <param name="sortFieldName">The field to sort on - alternatively null to not apply any sorting.</param>
		/// <param name="isSortAscending">Only used if sortFieldName is non null, specifies the sort direction.</param>
		/// <returns>The configured command object.</returns>
		public virtual IDbCommand CreateSelect(IDbConnection conn, Type objectType, string filterFieldName, object filterFieldValue, string sortFieldName, bool isSortAscending)
		{
			IDbCommand cmd = CreateCommand(conn);

			bool success = false;
			try
			{
				StringBuilder sb = new StringBuilder(1024);
				sb.Append("select ");

				foreach (ClassMapper.FieldData fieldData in m_mapper.GetFieldData(objectType))
				{
					sb.Append(fieldData.DbColumnName);
					sb.Append(",");
				}
				// strip extra comma
				sb.Length -= 1;

				sb.Append(" from ");

				sb.Append(m_mapper.GetTableName(objectType));

				// The where keyword is chosen by checking the text built so far, which contains no
				// "where" at this point. A null field name applies no filter.
				if (filterFieldName != null)
				{
					AddFieldFilter(cmd, sb, objectType, filterFieldName, filterFieldValue);
				}

				// apply the sort if applicable
				if (sortFieldName != null &&
					sortFieldName.Length > 0)
				{
					sb.Append(" order by ");

					ClassMapper.FieldData fieldData = m_mapper.GetFieldData(objectType, sortFieldName);
					sb.Append(fieldData.DbColumnName);

					if (isSortAscending)
					{
						sb.Append(" asc");
					}
					else
					{
						sb.Append(" desc");
					}
				}
				cmd.CommandText = sb.ToString();

				success = true;
				return cmd;
			}
			finally
			{
				if (false == success)
				{
					cmd.Dispose();
					cmd = null;
				}
			}
		}

		/// <summary>
		/// Create a select command that gets many objects.
		/// </summary>
		/// <param name="conn">The connection that will be used to execute the query.</param>
		/// <param name="objectType">The type of object to retrieve.</param>
		/// <param name="relationshipRefFieldName">The field to filter on must be a relationship (one to one/one to many etc) - similar to the RDBMS primary key/foreign key search.</param>
		/// <param name="relationshipRefObject">Only used if relationshipRefFieldName is non null - must be the instance of relationship to filter to, e.g. for relationship Item item->Property property return those that have a that item - property.item==item.</param>
		/// <returns>The configured command object.</returns>
		public virtual IDbCommand CreateSelectWithRelationshipFilter(IDbConnection conn, Type objectType, string relationshipRefFieldName, object relationshipRefObject)
		{
			IDbCommand cmd = CreateCommand(conn);

			bool success = false;
			try
			{
				StringBuilder sb = new StringBuilder(1024);
				sb.Append("select ");

				foreach (ClassMapper.FieldData fieldData in m_mapper.GetFieldData(objectType))
				{
					sb.Append(fieldData.DbColumnName);
					sb.Append(",");
				}
				// strip extra comma
				sb.Length -= 1;


				sb.Append(" from ");
				sb.Append(m_mapper.GetTableName(objectType));
				// The where is written here, so AddRelationshipFilter only appends the foreign key
				// comparison.
				sb.Append(" where ");

				AddRelationshipFilter(cmd, sb, objectType, relationshipRefFieldName, relationshipRefObject);

				cmd.CommandText = sb.ToString();

				success = true;
				return cmd;
			}
			finally
			{
				if (false == success)
				{
					cmd.Dispose();
					cmd = null;
				}
			}
		}

		/// <summary>
		/// Create a select command that gets many objects.
		/// </summary>
		/// <param name="conn">The connection that will be used to execute the query.</param>
		/// <param name="objectType">The type of object to retrieve.</param>
		/// <param name="relationshipRefFieldName">The field to filter on must be a relationship (one to one/one to many etc) - similar to the RDBMS primary key/foreign key search.</param>
		/// <param name="relationshipRefObjects">Only used if relationshipRefFieldName is non null - must be a list (cannot be empty) of the instances of relationship to filter to (on the reference object side of the relationship), e.g. for relationship Item item->Property property return those that have a property whoose item in <pre>relationshipRefObjects</pre> - property.item==item.</param>
		/// <param name="startIndex">The 0 based start for the window of results to return.</param>
		/// <param name="count">The size of the result set window.</param>
		/// <returns>The configured command object.</returns>
		public virtual IDbCommand CreateSelectWithRelationshipFilterList(IDbConnection conn, Type objectType, string relationshipRefFieldName, IList/*<object>*/ relationshipRefObjects, int startIndex, int count)
		{
			throw new Exception("TBD");
		}

		public virtual IDbCommand CreateItemSelect(IDbConnection conn, Guid uniqueId)
		{
			Type objectType = typeof(Item);

			IDbCommand cmd = CreateCommand(conn);

			bool success = false;
			try
			{
				StringBuilder sb = new StringBuilder(1024);
				sb.Append("select ");

				foreach (ClassMapper.FieldData fieldData in m_mapper.GetFieldData(objectType))
				{
					sb.Append(fieldData.DbColumnName);
					sb.Append(",");
				}
				// strip extra comma
				sb.Length -= 1;

				sb.Append(" from ");

				sb.Append(m_mapper.GetTableName(objectType));
				sb.Append(" where ");

				// Items are looked up by their unique id column rather than by the primary key.
				ClassMapper.FieldData uniqueIdFieldData = m_mapper.GetFieldData(typeof(Item), "m_uniqueId");
				CommandFactoryHelper.AddColumnAndParameter(cmd, sb, m_mapper.GetTableName(objectType), uniqueIdFieldData, uniqueId);

				cmd.CommandText = sb.ToString();

				success = true;
				return cmd;
			}
			finally
			{
				if (false == success)
				{
					cmd.Dispose();
					cmd = null;
				}
			}
		}

		/// <summary>
		/// Create a select command that gets many objects.
		/// </summary>
		/// <param name="conn">The connection that will be used to execute the query.</param>
		/// <param name="chunkSize">The number of items to select from the table.</param>
		/// <param name="previousUniqueId">Allows for fetching single chunks at a time incrementally using the previous chunk to find out where to begin from. Ordering is by Item.UniqueID. Can be used where success/failures need to be reported to the user before continuing on with the next batch of items. The previous unique id should be passed a null GUID to start from the beginning of the table.</param>
		/// <param name="filterFieldName">The field to filter on - must be ASCII String, Int32 or Int64 valued - alternatively null to not apply any filtering.</param>
		/// <param name="filterFieldValue">Only used if filterFieldName is non null - must be single valued - e.g. not a relationship - filter compare value.</param>
		/// <returns>The configured command object.</returns>
		public virtual IDbCommand CreateItemSelect(IDbConnection conn, int chunkSize, Guid previousUniqueId, string filterFieldName, object filterFieldValue)
		{
			Type objectType = typeof(Item);

			IDbCommand cmd = CreateCommand(conn);

			bool success = false;
			try
			{
				StringBuilder sb = new StringBuilder(1024);
				// "set rowcount N" caps the rows returned by the following select at chunkSize. It
				// is a session setting, so line 436 resets it to 0. Without the reset, later
				// statements on the same connection would stay capped.
				sb.Append("set rowcount ");
				sb.Append(chunkSize);
				sb.Append(';');
				sb.Append("select ");

				foreach (ClassMapper.FieldData fieldData in m_mapper.GetFieldData(objectType))
				{
					sb.Append(fieldData.DbColumnName);
					sb.Append(",");
				}
				// strip extra comma
				sb.Length -= 1;

				sb.Append(" from ");

				sb.Append(m_mapper.GetTableName(objectType));
				sb.Append(" where ");

				ClassMapper.FieldData uniqueIdFieldData = m_mapper.GetFieldData(objectType, "m_uniqueId");
				// Keyset paging: only items whose unique id is greater than the previous chunk's
				// last id are returned. Together with the ascending order below, each call resumes
				// exactly after the previous chunk. The previous id is compared as a parameter,
				// not formatted into the text.
				CommandFactoryHelper.AddColumnAndParameterWithOperator(cmd, sb, m_mapper.GetTableName(objectType), uniqueIdFieldData, previousUniqueId, " > ");

				// The text already contains "where" at this point, so the filter is joined with "
				// and ". A null filter field name applies no filter.
				if (filterFieldName != null)
				{
					AddFieldFilter(cmd, sb, objectType, filterFieldName, filterFieldValue);
				}

				// The ordering must stay on the unique id column. Paging with ">" only skips
				// already-seen rows when rows arrive sorted by that same key.
				sb.Append(" order by ");
				sb.Append(uniqueIdFieldData.DbColumnName);
				sb.Append(" asc");

				sb.Append(";set rowcount 0");

				cmd.CommandText = sb.ToString();

				success = true;
				return cmd;
			}
			finally
			{
				if (false == success)
				{
					cmd.Dispose();
					cmd = null;
				}
			}	
			
	
		}

		/// <summary>
		/// Create a select command that gets many items.
		/// </summary>
		/// <param name="conn">The connection that will be used to execute the query.</param>
		/// <param name="treeRoot">The root node in the search tree to use to build the SQL query. This will be converted
		/// into the appropriatte SQL expression for the specified database.</param>
		/// <param name="sortOrder">The sort order to apply, it is ordered by the sort order list, null if there is no sort order to apply.</param>
		/// <param name="maxItems">The maximum number of items to return - specify -1 to ignore this.</param>
		/// <returns>The configured command object.</returns>
		public virtual IDbCommand CreateItemSelect(IDbConnection conn, SearchNode treeRoot, /*type=IList<SortOrderNode>*/ IList sortOrder, int maxItems)
		{
			IDbCommand cmd = CreateCommand(conn);

			bool success = false;
			try
			{
				StringBuilder sb = new StringBuilder(1024);

				// handle 'TOP'n cases
				if (-1 != maxItems)
				{
					sb.Append("set rowcount ");
					sb.Append(maxItems);
					sb.Append(';');
				}
            
				sb.Append("select ");

				string itemTableName = m_mapper.GetTableName(typeof(Item));
				string propertyTableName = m_mapper.GetTableName(typeof(Property));

				// we only select the item fields, not the joined properties
				foreach (ClassMapper.FieldData fieldData in m_mapper.GetFieldData(typeof(Item)))
				{
					sb.Append(itemTableName);
					sb.Append('.');
					sb.Append(fieldData.DbColumnName);
					sb.Append(',');
				}

				#region Sort

				// deal with optimized fields vs not
				StringBuilder sortText = null;
				// Sort keys that are stored as item columns sort directly on item.<column>. Any
				// other property type gets a correlated subquery in the select list and is sorted
				// by that subquery's alias.
				if (sortOrder != null && sortOrder.Count > 0)
				{
					sortText = new StringBuilder(200);
					sortText.Append(" order by ");
					ClassMapper.FieldData propertyTypePK = m_mapper.GetPKFieldData(typeof(PropertyType));
					int fakeSortColNum = 1;
					foreach (SortOrderNode sortOrderNode in sortOrder)
					{
						if (sortOrderNode.PropertyType.PropertyTypeEnum == PropertyTypeEnum.DisplayName)
						{
							sortText.Append(itemTableName);
							sortText.Append('.');
							ClassMapper.FieldData fieldData = m_mapper.GetFieldData(typeof(Item), "m_displayName");
							sortText.Append(fieldData.DbColumnName);
						}
						else if (sortOrderNode.PropertyType.PropertyTypeEnum == PropertyTypeEnum.FileExtension)
						{
							sortText.Append(itemTableName);
							sortText.Append('.');
							ClassMapper.FieldData fieldData = m_mapper.GetFieldData(typeof(Item), "m_fileExtension");
							sortText.Append(fieldData.DbColumnName);
						}
						else if (sortOrderNode.PropertyType.PropertyTypeEnum == PropertyTypeEnum.Rating)
						{
							sortText.Append(itemTableName);
							sortText.Append('.');
							ClassMapper.FieldData fieldData = m_mapper.GetFieldData(typeof(Item), "m_rating");
							sortText.Append(fieldData.DbColumnName);
						}
						else if (sortOrderNode.PropertyType.PropertyTypeEnum == PropertyTypeEnum.HasAudio)
						{
							sortText.Append(itemTableName);
							sortText.Append('.');
							ClassMapper.FieldData fieldData = m_mapper.GetFieldData(typeof(Item), "m_isAudio");
							sortText.Append(fieldData.DbColumnName);
						}
						else if (sortOrderNode.PropertyType.PropertyTypeEnum == PropertyTypeEnum.HasVideo)
						{
							sortText.Append(itemTableName);
							sortText.Append('.');
							ClassMapper.FieldData fieldData = m_mapper.GetFieldData(typeof(Item), "m_isVideo");
							sortText.Append(fieldData.DbColumnName);
						}
						else if (sortOrderNode.PropertyType.PropertyTypeEnum == PropertyTypeEnum.HasImage)
						{
							sortText.Append(itemTableName);
							sortText.Append('.');
							ClassMapper.FieldData fieldData = m_mapper.GetFieldData(typeof(Item), "m_isImage");
							sortText.Append(fieldData.DbColumnName);
						}
						else if (sortOrderNode.PropertyType.PropertyTypeEnum == PropertyTypeEnum.HasMIDI)
						{
							sortText.Append(itemTableName);
							sortText.Append('.');
							ClassMapper.FieldData fieldData = m_mapper.GetFieldData(typeof(Item), "m_isMidi");
							sortText.Append(fieldData.DbColumnName);
						}
						else if (sortOrderNode.PropertyType.PropertyTypeEnum == PropertyTypeEnum.IsOffline)
						{
							sortText.Append(itemTableName);
							sortText.Append('.');
							ClassMapper.FieldData fieldData = m_mapper.GetFieldData(typeof(Item), "m_isOffline");
							sortText.Append(fieldData.DbColumnName);
						}
						else if (sortOrderNode.PropertyType.PropertyTypeEnum == PropertyTypeEnum.SizeInBytes)
						{
							sortText.Append(itemTableName);
							sortText.Append('.');
							ClassMapper.FieldData fieldData = m_mapper.GetFieldData(typeof(Item), "m_sizeInBytes");
							sortText.Append(fieldData.DbColumnName);
						}
						else if (sortOrderNode.PropertyType.PropertyTypeEnum == PropertyTypeEnum.FileFormatString)
						{
							sortText.Append(itemTableName);
							sortText.Append('.');
							ClassMapper.FieldData fieldData = m_mapper.GetFieldData(typeof(Item), "m_fileFormat");
							sortText.Append(fieldData.DbColumnName);
						}
						else if (sortOrderNode.PropertyType.PropertyTypeEnum == PropertyTypeEnum.FullPath)
						{
							sortText.Append(itemTableName);
							sortText.Append('.');
							ClassMapper.FieldData fieldData = m_mapper.GetFieldData(typeof(Item), "m_fullPath");
							sortText.Append(fieldData.DbColumnName);
						}
						else if (sortOrderNode.PropertyType.PropertyTypeEnum == PropertyTypeEnum.LastModifiedUtc)
						{
							sortText.Append(itemTableName);
							sortText.Append('.');
							ClassMapper.FieldData fieldData = m_mapper.GetFieldData(typeof(Item), "m_lastModifiedUtc");
							sortText.Append(fieldData.DbColumnName);
						}
						else if (sortOrderNode.PropertyType.PropertyTypeEnum == PropertyTypeEnum.CreatedUtc)
						{
							sortText.Append(itemTableName);
							sortText.Append('.');
							ClassMapper.FieldData fieldData = m_mapper.GetFieldData(typeof(Item), "m_createdUtc");
							sortText.Append(fieldData.DbColumnName);
						}
						else
						{
							// This subquery picks the property value column matching the sort
							// property's value type. It takes the property row that belongs to the
							// current item and has the given property type.
							sb.Append("(select ");

							sb.Append(propertyTableName);
							sb.Append('.');
							sb.Append(PropertyDbCommandFactory.GetPropertyColumnNameForValueType(sortOrderNode.PropertyType.ValueType));
							sb.Append(" from ");
							sb.Append(propertyTableName);
							sb.Append(" where ");
							sb.Append(propertyTableName);
							sb.Append('.');
							ClassMapper.RelationshipData relData = m_mapper.GetRelationshipData(typeof(Property), "m_item");
							sb.Append(relData.FkFieldData.DbColumnName);
							sb.Append('=');
							sb.Append(itemTableName);
							sb.Append('.');
							ClassMapper.FieldData fieldData = m_mapper.GetPKFieldData(typeof(Item));
							sb.Append(fieldData.DbColumnName);
							sb.Append(" and ");
							sb.Append(propertyTableName);
							sb.Append('.');
							relData = m_mapper.GetRelationshipData(typeof(Property), "m_propType");
							sb.Append(relData.FkFieldData.DbColumnName);
							sb.Append('=');
							object propertyTypeObj = propertyTypePK.FieldInfo.GetValue(sortOrderNode.PropertyType);
							// The property type's primary key is written into the text as its
							// ToString() form rather than bound as a parameter.
							sb.Append(propertyTypeObj.ToString());
							
							sb.Append(") as ");

							// Aliases are numbered from 1 in sort order. For example, sorting by
							// two non-field properties yields fakeSortCol1 and fakeSortCol2, and
							// the order by references them in the same order.
							string fakeSortColName = "fakeSortCol" + fakeSortColNum.ToString();
							++fakeSortColNum;

							sb.Append(fakeSortColName);
							sb.Append(',');

							sortText.Append(fakeSortColName);
						}

						if (sortOrderNode.IsAscending)
						{
							// Each sort key ends with a comma. The last one is removed after the
							// loop.
							sortText.Append(" asc,");
						}
						else
						{
							sortText.Append(" desc,");
						}
					}

					// remove last comma
					sortText.Length -= 1;
				}

				#endregion Sort

				// Removes the trailing comma left after the last select column, whether it came
				// from the item fields or from a sort subquery.
				sb.Length -= 1;
				sb.Append(" from ");
				sb.Append(m_mapper.GetTableName(typeof(Item)));
				// Items flagged for internal use are always excluded from search results, whether
				// or not a search tree is given. This relies on the item table being named "item".
				sb.Append(" where item.isInternalUse=0");

				if (treeRoot != null)
				{
					sb.Append(" and (");
					// Traversal adds parameters to this command as it goes. The returned text
					// refers to those parameter names, so the same cmd must be used to execute it.
					StringBuilder itemCondition = PostFixTraverse(cmd, treeRoot);
					sb.Append(itemCondition);
					sb.Append(")");
				}

				// The order by is appended after the where clause, even though its subquery
				// columns were added to the select list earlier.
				if (sortText != null)
				{
					sb.Append(sortText.ToString());
				}

				if (-1 != maxItems)
				{
					sb.Append(";set rowcount 0");
				}

				cmd.CommandText = sb.ToString();

				success = true;
				return cmd;
			}
			finally
			{
				if (false == success)
				{
					cmd.Dispose();
					cmd = null;
				}
			}	
			
	
		}

		/// <summary>
		/// Walk the search tree to create a SQL syntax string to accomplish the search tree.
		/// </summary>
		/// <param name="cmd">The command in the process of being built.</param>
		/// <param name="node">Search tree node we are fixing up at this level.</param>
		/// <returns>SQL text for leaf nodes and LinkNode both.</returns>
		private StringBuilder PostFixTraverse(IDbCommand cmd, SearchNode node)
		{
			StringBuilder cmdText = null;

			LinkNode link = node as LinkNode;
			LeafNode leaf = node as LeafNode;
			RelationLeafNode relationLeaf = node as RelationLeafNode;
			PropertyLeafNode propertyLeaf = node as PropertyLeafNode;
			TextLeafNode textLeaf = node as TextLeafNode;
			NegationNode negate = node as NegationNode;
			if (link != null)
			{
				// we are leaving any 'generic' property settings and intentionally optimizing for the sqlloader
				// qc case.
				StringBuilder left = PostFixTraverse(cmd, link.leftNode);
				StringBuilder right = PostFixTraverse(cmd, link.rightNode);

				// The extra 25 characters cover the parentheses and the " and "/" or " operator.
				cmdText = new StringBuilder(left.Length + right.Length + 25);
				// The whole binary expression is parenthesised so that mixed and/or trees keep
				// their structure. Nesting does not depend on SQL operator precedence.
				cmdText.Append('(');
				cmdText.Append(left.ToString());
				
				switch (link.linkOperator)
				{
					case LinkOperator.AND:
						cmdText.Append(" and ");
						break;

					case LinkOperator.OR:
						cmdText.Append(" or ");
						break;

					default:
						throw new DataAccessException("Unsupported search tree operator " + link.linkOperator + ".");
				}

				cmdText.Append(right.ToString());
				cmdText.Append(')');
			}
			else if (negate != null)
			{
				// we are leaving any 'generic' property settings and intentionally optimizing for the sqlloader
				// qc case.
				StringBuilder child = PostFixTraverse(cmd, negate.child);
				cmdText = new StringBuilder(child.Length + 25);
				// The child is wrapped in parentheses so that "not" applies to the whole
				// sub-expression.
				cmdText.Append("not (");
				cmdText.Append(child.ToString());
				cmdText.Append(')');
			}
			else
			{
				string itemTableName = m_mapper.GetTableName(typeof(Item));
				string propertyTableName = m_mapper.GetTableName(typeof(Property));
				string relationTableName = m_mapper.GetTableName(typeof(Relation));

				cmdText = new StringBuilder(200);
				// Property types that Item stores as its own columns are compared directly on the
				// item table. All other leaves go through the exists subquery on the property
				// table below.
				if (propertyLeaf != null &&
					Item.IsPropertyStoredAsField(propertyLeaf.PropertyType.PropertyTypeEnum))
				{
					cmdText.Append("(");

					// The "not" sits inside the parentheses, so it negates only this single
					// comparison.
					if (propertyLeaf.NegateSearch)
					{
						cmdText.Append("not ");
					}

					// we've represented this as an item field - generate the appropriate SQL to search it
					if (propertyLeaf.PropertyType.PropertyTypeEnum == PropertyTypeEnum.DisplayName)
					{
						cmdText.Append(m_mapper.GetTableName(typeof(Item)));
						cmdText.Append('.');
						ClassMapper.FieldData fieldData = m_mapper.GetFieldData(typeof(Item), "m_displayName");
						cmdText.Append(fieldData.DbColumnName);
						if (propertyLeaf.Operator == Operator.Equals)
						{
							cmdText.Append("=");
							CommandFactoryHelper.AddCustomParameter(cmd, cmdText, fieldData.DbColumnName, fieldData.DbType, fieldData.FieldInfo.FieldType, propertyLeaf.PropertyValue);
						}
						else if (propertyLeaf.Operator == Operator.WildcardTextMatch)
						{
							cmdText.Append(" like ");
							string newValue = CommandFactoryHelper.SwapWildcardsAndEscape(propertyLeaf);
							CommandFactoryHelper.AddCustomParameter(cmd, cmdText, fieldData.DbColumnName, fieldData.DbType, fieldData.FieldInfo.FieldType, newValue);

							// LIKE always ignores the ESCAPE character
							cmdText.Append(" escape '");
							// '!' is declared as the LIKE escape character. SwapWildcardsAndEscape
							// must escape literal '%', '_', '[' and '!' in the value with this
							// same character, or they will act as wildcards.
							cmdText.Append('!');
							cmdText.Append("'");
						}
						else
						{
							throw new DataAccessException("Only Operator.Equals and Operator.Contains are supported for search trees using property type " + propertyLeaf.PropertyType.ToString() + ".");
						}
					}
					else if (propertyLeaf.PropertyType.PropertyTypeEnum == PropertyTypeEnum.FileExtension)
					{
						cmdText.Append(m_mapper.GetTableName(typeof(Item)));
						cmdText.Append('.');
						ClassMapper.FieldData fieldData = m_mapper.GetFieldData(typeof(Item), "m_fileExtension");
						cmdText.Append(fieldData.DbColumnName);
						if (propertyLeaf.Operator == Operator.Equals)
						{
							cmdText.Append("=");
							CommandFactoryHelper.AddCustomParameter(cmd, cmdText, fieldData.DbColumnName, fieldData.DbType, fieldData.FieldInfo.FieldType, propertyLeaf.PropertyValue);
						}
						else if (propertyLeaf.Operator == Operator.WildcardTextMatch)
						{
							cmdText.Append(" like ");
							string newValue = CommandFactoryHelper.SwapWildcardsAndEscape(propertyLeaf);
							CommandFactoryHelper.AddCustomParameter(cmd, cmdText, fieldData.DbColumnName, fieldData.DbType, fieldData.FieldInfo.FieldType, newValue);

							// LIKE always ignores the ESCAPE character
							cmdText.Append(" escape '");
							cmdText.Append('!');
							cmdText.Append("'");
						}
						else
						{
							throw new DataAccessException("Only Operator.Equals and Operator.Contains are supported for search trees using property type " + propertyLeaf.PropertyType.ToString() + ".");
						}
					}
					else if (propertyLeaf.PropertyType.PropertyTypeEnum == PropertyTypeEnum.FullPath)
					{
						cmdText.Append(m_mapper.GetTableName(typeof(Item)));
						cmdText.Append('.');
						ClassMapper.FieldData fieldData = m_mapper.GetFieldData(typeof(Item), "m_fullPath");
						cmdText.Append(fieldData.DbColumnName);
						if (propertyLeaf.Operator == Operator.Equals)
						{
							cmdText.Append("=");
							CommandFactoryHelper.AddCustomParameter(cmd, cmdText, fieldData.DbColumnName, fieldData.DbType, fieldData.FieldInfo.FieldType, propertyLeaf.PropertyValue);
						}
						else if (propertyLeaf.Operator == Operator.WildcardTextMatch)
						{
							cmdText.Append(" like ");
							string newValue = CommandFactoryHelper.SwapWildcardsAndEscape(propertyLeaf);
							CommandFactoryHelper.AddCustomParameter(cmd, cmdText, fieldData.DbColumnName, fieldData.DbType, fieldData.FieldInfo.FieldType, newValue);

							// LIKE always ignores the ESCAPE character
							cmdText.Append(" escape '");
							cmdText.Append('!');
							cmdText.Append("'");
						}
						else
						{
							throw new DataAccessException("Only Operator.Equals and Operator.Contains are supported for search trees using property type " + propertyLeaf.PropertyType.ToString() + ".");
						}
					}
					else if (propertyLeaf.PropertyType.PropertyTypeEnum == PropertyTypeEnum.Rating)
					{
						cmdText.Append(m_mapper.GetTableName(typeof(Item)));
						cmdText.Append('.');
						ClassMapper.FieldData fieldData = m_mapper.GetFieldData(typeof(Item), "m_rating");
						cmdText.Append(fieldData.DbColumnName);
						// Rating, dates and size accept whatever operator AppendOperator renders.
						// The string and flag columns above and below accept only Equals, or
						// Equals and WildcardTextMatch.
						CommandFactoryHelper.AppendOperator(cmdText, propertyLeaf.Operator);
						CommandFactoryHelper.AddCustomParameter(cmd, cmdText, fieldData.DbColumnName, fieldData.DbType, fieldData.FieldInfo.FieldType, propertyLeaf.PropertyValue);
					}
					else if (propertyLeaf.PropertyType.PropertyTypeEnum == PropertyTypeEnum.FileFormat)
					{
						cmdText.Append(m_mapper.GetTableName(typeof(Item)));
						cmdText.Append('.');
						ClassMapper.FieldData fieldData = m_mapper.GetFieldData(typeof(Item), "m_fileFormatEnum");
						cmdText.Append(fieldData.DbColumnName);
						if (propertyLeaf.Operator == Operator.Equals)
						{
							cmdText.Append("=");
							CommandFactoryHelper.AddCustomParameter(cmd, cmdText, fieldData.DbColumnName, fieldData.DbType, fieldData.FieldInfo.FieldType, propertyLeaf.PropertyValue);
						}
						else
						{
							throw new DataAccessException("Only Operator.Equals is supported for search trees using property type " + propertyLeaf.PropertyType.ToString() + ".");
						}
					}
					else if (propertyLeaf.PropertyType.PropertyTypeEnum == PropertyTypeEnum.HasAudio)
					{
						cmdText.Append(m_mapper.GetTableName(typeof(Item)));
						cmdText.Append('.');
						ClassMapper.FieldData fieldData = m_mapper.GetFieldData(typeof(Item), "m_isAudio");
						cmdText.Append(fieldData.DbColumnName);
						if (propertyLeaf.Operator == Operator.Equals)
						{
							cmdText.Append("=");
							CommandFactoryHelper.AddCustomParameter(cmd, cmdText, fieldData.DbColumnName, fieldData.DbType, fieldData.FieldInfo.FieldType, propertyLeaf.PropertyValue);
						}
						else
						{
							throw new DataAccessException("Only Operator.Equals is supported for search trees using property type " + propertyLeaf.PropertyType.ToString() + ".");
						}
					}
					else if (propertyLeaf.PropertyType.PropertyTypeEnum == PropertyTypeEnum.HasVideo)
					{
						cmdText.Append(m_mapper.GetTableName(typeof(Item)));
						cmdText.Append('.');
						ClassMapper.FieldData fieldData = m_mapper.GetFieldData(typeof(Item), "m_isVideo");
						cmdText.Append(fieldData.DbColumnName);
						if (propertyLeaf.Operator == Operator.Equals)
						{
							cmdText.Append("=");
							CommandFactoryHelper.AddCustomParameter(cmd, cmdText, fieldData.DbColumnName, fieldData.DbType, fieldData.FieldInfo.FieldType, propertyLeaf.PropertyValue);
						}
						else
						{
							throw new DataAccessException("Only Operator.Equals is supported for search trees using property type " + propertyLeaf.PropertyType.ToString() + ".");
						}
					}
					else if (propertyLeaf.PropertyType.PropertyTypeEnum == PropertyTypeEnum.HasImage)
					{
						cmdText.Append(m_mapper.GetTableName(typeof(Item)));
						cmdText.Append('.');
						ClassMapper.FieldData fieldData = m_mapper.GetFieldData(typeof(Item), "m_isImage");
						cmdText.Append(fieldData.DbColumnName);
						if (propertyLeaf.Operator == Operator.Equals)
						{
							cmdText.Append("=");
							CommandFactoryHelper.AddCustomParameter(cmd, cmdText, fieldData.DbColumnName, fieldData.DbType, fieldData.FieldInfo.FieldType, propertyLeaf.PropertyValue);
						}
						else
						{
							throw new DataAccessException("Only Operator.Equals is supported for search trees using property type " + propertyLeaf.PropertyType.ToString() + ".");
						}
					}
					else if (propertyLeaf.PropertyType.PropertyTypeEnum == PropertyTypeEnum.HasMIDI)
					{
						cmdText.Append(m_mapper.GetTableName(typeof(Item)));
						cmdText.Append('.');
						ClassMapper.FieldData fieldData = m_mapper.GetFieldData(typeof(Item), "m_isMidi");
						cmdText.Append(fieldData.DbColumnName);
						if (propertyLeaf.Operator == Operator.Equals)
						{
							cmdText.Append("=");
							CommandFactoryHelper.AddCustomParameter(cmd, cmdText, fieldData.DbColumnName, fieldData.DbType, fieldData.FieldInfo.FieldType, propertyLeaf.PropertyValue);
						}
						else
						{
							throw new DataAccessException("Only Operator.Equals is supported for search trees using property type " + propertyLeaf.PropertyType.ToString() + ".");
						}
					}
					else if (propertyLeaf.PropertyType.PropertyTypeEnum == PropertyTypeEnum.LastModifiedUtc)
					{
						cmdText.Append(m_mapper.GetTableName(typeof(Item)));
						cmdText.Append('.');
						ClassMapper.FieldData fieldData = m_mapper.GetFieldData(typeof(Item), "m_lastModifiedUtc");
						cmdText.Append(fieldData.DbColumnName);
						CommandFactoryHelper.AppendOperator(cmdText, propertyLeaf.Operator);
						CommandFactoryHelper.AddCustomParameter(cmd, cmdText, fieldData.DbColumnName, fieldData.DbType, fieldData.FieldInfo.FieldType, propertyLeaf.PropertyValue);
					}
					else if (propertyLeaf.PropertyType.PropertyTypeEnum == PropertyTypeEnum.CreatedUtc)
					{
						cmdText.Append(m_mapper.GetTableName(typeof(Item)));
						cmdText.Append('.');
						ClassMapper.FieldData fieldData = m_mapper.GetFieldData(typeof(Item), "m_createdUtc");
						cmdText.Append(fieldData.DbColumnName);
						CommandFactoryHelper.AppendOperator(cmdText, propertyLeaf.Operator);
						CommandFactoryHelper.AddCustomParameter(cmd, cmdText, fieldData.DbColumnName, fieldData.DbType, fieldData.FieldInfo.FieldType, propertyLeaf.PropertyValue);
					}
					else if (propertyLeaf.PropertyType.PropertyTypeEnum == PropertyTypeEnum.SizeInBytes)
					{
						cmdText.Append(m_mapper.GetTableName(typeof(Item)));
						cmdText.Append('.');
						ClassMapper.FieldData fieldData = m_mapper.GetFieldData(typeof(Item), "m_sizeInBytes");
						cmdText.Append(fieldData.DbColumnName);
						CommandFactoryHelper.AppendOperator(cmdText, propertyLeaf.Operator);
						CommandFactoryHelper.AddCustomParameter(cmd, cmdText, fieldData.DbColumnName, fieldData.DbType, fieldData.FieldInfo.FieldType, propertyLeaf.PropertyValue);
					}
					else if (propertyLeaf.PropertyType.PropertyTypeEnum == PropertyTypeEnum.IsOffline)
					{
						cmdText.Append(m_mapper.GetTableName(typeof(Item)));
						cmdText.Append('.');
						ClassMapper.FieldData fieldData = m_mapper.GetFieldData(typeof(Item), "m_isOffline");
						cmdText.Append(fieldData.DbColumnName);
						if (propertyLeaf.Operator == Operator.Equals)
						{
							cmdText.Append("=");
							CommandFactoryHelper.AddCustomParameter(cmd, cmdText, fieldData.DbColumnName, fieldData.DbType, fieldData.FieldInfo.FieldType, propertyLeaf.PropertyValue);
						}
						else
						{
							throw new DataAccessException("Only Operator.Equals is supported for search trees using property type " + propertyLeaf.PropertyType.ToString() + ".");
						}
					}
					else
					{
						// Reaching here means IsPropertyStoredAsField returned true for a type
						// that has no branch in this chain. The two lists must be kept in step.
						throw new DataAccessException("Unsupported PropertyType for searching on item table column " + propertyLeaf.PropertyType.PropertyTypeEnum);
					}

					cmdText.Append(")");
				}
				else
				{
					if (leaf.NegateSearch)
					{
						// The property leaf, text leaf and relation leaf all become a correlated
						// exists over property rows whose item foreign key equals the current
						// item's key. Negation turns this into "not exists". The final ")))" at
						// line 1237 closes "(exists", "(select" and "and (".
						cmdText.Append(" (not exists ");
					}
					else
					{
						cmdText.Append(" (exists ");
					}
					cmdText.Append("(select ");
					cmdText.Append(propertyTableName);
					cmdText.Append('.');
					ClassMapper.RelationshipData relData = m_mapper.GetRelationshipData(typeof(Property), "m_item");
					cmdText.Append(relData.FkFieldData.DbColumnName);
					cmdText.Append(" from ");
					cmdText.Append(propertyTableName);
					cmdText.Append(" where ");
					cmdText.Append(propertyTableName);
					cmdText.Append('.');
					relData = m_mapper.GetRelationshipData(typeof(Property), "m_item");
					cmdText.Append(relData.FkFieldData.DbColumnName);
					cmdText.Append('=');
					cmdText.Append(itemTableName);
					cmdText.Append('.');
					ClassMapper.FieldData fieldData = m_mapper.GetPKFieldData(typeof(Item));
					cmdText.Append(fieldData.DbColumnName);
					cmdText.Append(" and (");

					if (propertyLeaf != null)
					{
						// Always restricts the subquery to property rows of the leaf's property
						// type, before any value comparison.
						AddRelationshipFilter(cmd, cmdText, typeof(Property), "m_propType", propertyLeaf.PropertyType);

						// For a Tag property, the presence of a property row of that type is the
						// whole test, so no value comparison is added.
						if (propertyLeaf.PropertyType.ValueType != ValueType.Tag)
						{
							cmdText.Append(" and ");

							switch (propertyLeaf.PropertyType.ValueType)
							{
								case ValueType.String:
									cmdText.Append("property.valueString");
									if (propertyLeaf.Operator == Operator.Equals)
									{
										cmdText.Append("=");
										CommandFactoryHelper.AddCustomParameter(cmd, cmdText, "valueString", DbType.String, typeof(string), propertyLeaf.PropertyValue);
									}
									else if (propertyLeaf.Operator == Operator.WildcardTextMatch)
									{
										cmdText.Append(" like ");
										string newValue = CommandFactoryHelper.SwapWildcardsAndEscape(propertyLeaf);
										CommandFactoryHelper.AddCustomParameter(cmd, cmdText, "valueString", DbType.String, typeof(string), newValue);

										// LIKE always ignores the ESCAPE character
										cmdText.Append(" escape '");
										cmdText.Append('!');
										cmdText.Append("'");
									}
									else
									{
										throw new DataAccessException("Only Operator Equal and WildcardTextMatch are supported for search trees using property type " + propertyLeaf.PropertyType.ToString() + ".");
									}
									break;

								case ValueType.Boolean:
									cmdText.Append("property.valueBool");
									// The check runs before AppendOperator, so Boolean and Enum
									// leaves with any other operator throw instead of emitting a
									// comparison.
									if (propertyLeaf.Operator != Operator.Equals)
									{
										throw new DataAccessException("Only Operator.Equals is supported for search trees using property type " + propertyLeaf.PropertyType.ToString() + ".");
									}
									CommandFactoryHelper.AppendOperator(cmdText, propertyLeaf.Operator);
									CommandFactoryHelper.AddCustomParameter(cmd, cmdText, "valueBool", DbType.Boolean, typeof(bool), propertyLeaf.PropertyValue);
									break;

								case ValueType.DateTime:
									cmdText.Append("property.valueDateTime");
									CommandFactoryHelper.AppendOperator(cmdText, propertyLeaf.Operator);
									CommandFactoryHelper.AddCustomParameter(cmd, cmdText, "valueDateTime", DbType.DateTime, typeof(DateTime), propertyLeaf.PropertyValue);
									break;

								case ValueType.Double:
									cmdText.Append("property.valueDouble");
									CommandFactoryHelper.AppendOperator(cmdText, propertyLeaf.Operator);
									CommandFactoryHelper.AddCustomParameter(cmd, cmdText, "valueDouble", DbType.Double, typeof(double), propertyLeaf.PropertyValue);
									break;

								case ValueType.Int64:
									cmdText.Append("property.valueLong");
									CommandFactoryHelper.AppendOperator(cmdText, propertyLeaf.Operator);
									CommandFactoryHelper.AddCustomParameter(cmd, cmdText, "valueLong", DbType.Int64, typeof(Int64), propertyLeaf.PropertyValue);
									break;

								case ValueType.Enum:
									cmdText.Append("property.valueEnum");
									if (propertyLeaf.Operator != Operator.Equals)
									{
										throw new DataAccessException("Only Operator.Equals is supported for search trees using property type " + propertyLeaf.PropertyType.ToString() + ".");
									}
									CommandFactoryHelper.AppendOperator(cmdText, propertyLeaf.Operator);
									CommandFactoryHelper.AddCustomParameter(cmd, cmdText, "valueEnum", DbType.Int32, typeof(Int32), propertyLeaf.PropertyValue);
									break;

								default:
									throw new DataAccessException("Unsupported PropertyType.ValueType of " + propertyLeaf.PropertyType.ValueType + ".");
							}
						}
					}
					else if (textLeaf != null)
					{
						cmdText.Append('(');
						if (textLeaf.Operator == Operator.Equals)
						{
							cmdText.Append("property.valueString=");
							// One parameter is created and its name reused for every column. This
							// compares the same text against property values and several item
							// columns with a single bound value.
							string valueStringParamName = CommandFactoryHelper.AddCustomParameter(cmd, cmdText, "valueString", DbType.String, typeof(string), textLeaf.Value);
							// Inside the property subquery these references to item columns are
							// correlated to the outer item row. A match on the item's own columns
							// therefore still requires the item to have at least one property row.
							cmdText.Append(" or item.displayName=");
							cmdText.Append(valueStringParamName);
							cmdText.Append(" or item.fullPath=");
							cmdText.Append(valueStringParamName);
							cmdText.Append(" or item.fileExtension=");
							cmdText.Append(valueStringParamName);
							cmdText.Append(" or item.fileFormat=");
							cmdText.Append(valueStringParamName);
						}
						else if (textLeaf.Operator == Operator.WildcardTextMatch)
						{
							// convert from the public protocol wildcards to the sqlservers wildcards and escape
							// any special chars
							string newValue = CommandFactoryHelper.SwapWildcardsAndEscape(textLeaf);
							string newValueParamName;

							cmdText.Append("property.valueString");
							cmdText.Append(" like ");
							newValueParamName = CommandFactoryHelper.AddCustomParameter(cmd, cmdText, "valueString", DbType.String, typeof(string), newValue);
							cmdText.Append(" escape '");
							cmdText.Append('!');
							cmdText.Append("'");
							cmdText.Append(" or item.displayName like ");
							cmdText.Append(newValueParamName);
							cmdText.Append(" escape '");
							cmdText.Append('!');
							cmdText.Append("'");
							cmdText.Append(" or item.fullPath like ");
							cmdText.Append(newValueParamName);
							cmdText.Append(" escape '");
							cmdText.Append('!');
							cmdText.Append("'");
							cmdText.Append(" or item.fileFormat like ");
							cmdText.Append(newValueParamName);
							cmdText.Append(" escape '");
							cmdText.Append('!');
							cmdText.Append("'");
						}
						else
						{
							throw new DataAccessException("Only Operator.Equals and Operator.WildcardTextMatch are supported for search trees using text leaf nodes for generic string searching.");

						}
						cmdText.Append(')');
					}
					else if (relationLeaf != null)
					{
						// Exactly one of source and target must be set. The missing side is the
						// direction being searched for.
						if (relationLeaf.SourceItem == null &&
							relationLeaf.TargetItem == null)
						{
							throw new DataAccessException( ResourceFactory.UT("Invalid RelationLeaf - either the source or the target item must be specified."));
						}

						if (relationLeaf.SourceItem != null &&
							relationLeaf.TargetItem != null)
						{
							throw new DataAccessException( ResourceFactory.UT("Invalid RelationLeaf - either the source or the target item must be null to indicate desired navigation direction."));
						}

						cmdText.Append(itemTableName);
						cmdText.Append(".id in (");
						
						switch (relationLeaf.RelationType)
						{
							case RelationType.RenderedTo:
							case RelationType.SubclipOf:
							case RelationType.ACIDMixedToNew:
							case RelationType.ACIDChoppedToNew:
								cmdText.Append("select distinct ");
								cmdText.Append(relationTableName);
								cmdText.Append('.');
								// When the source is unknown, the query returns the source items
								// of relations pointing at the given target. Otherwise it returns
								// the target items of relations from the given source.
								if (relationLeaf.SourceItem == null)
								{
									cmdText.Append(m_mapper.GetRelationshipData(typeof(Relation), "m_sourceItem").FkFieldData.DbColumnName);
								}
								else
								{
									cmdText.Append(m_mapper.GetRelationshipData(typeof(Relation), "m_targetItem").FkFieldData.DbColumnName);
								}
								cmdText.Append(" from ");
								cmdText.Append(relationTableName);
								cmdText.Append(" where ");
								// fieldData is reused from line 1010. Here it is reassigned to the
								// relation type column.
								fieldData = m_mapper.GetFieldData(typeof(Relation), "m_relationType");
								CommandFactoryHelper.AddColumnAndParameter(cmd, cmdText, relationTableName, fieldData, relationLeaf.RelationType);
								cmdText.Append(" and ");
								if (relationLeaf.SourceItem != null)
								{
									AddRelationshipFilter(cmd, cmdText, typeof(Relation), "m_sourceItem", relationLeaf.SourceItem);	
								}
								else
								{
									AddRelationshipFilter(cmd, cmdText, typeof(Relation), "m_targetItem", relationLeaf.TargetItem);
								}
								break;

							case RelationType.UsedInProject:
							case RelationType.PreviewedInProject:
							{
								// For project relations only the source may be given. The result
								// is every item that has a relation of this type to any target
								// that the given source also relates to with the same type.
								if (relationLeaf.TargetItem != null)
								{
									throw new DataAccessException( ResourceFactory.UT("Invalid RelationLeaf - for a RelationType " + relationLeaf.RelationType + " search the TargetItem must be null."));	
								}
								cmdText.Append("select distinct ");
								cmdText.Append(relationTableName);
								cmdText.Append('.');
								cmdText.Append(m_mapper.GetRelationshipData(typeof(Relation), "m_sourceItem").FkFieldData.DbColumnName);
								cmdText.Append(" from ");
								cmdText.Append(relationTableName);
								cmdText.Append(" where ");
								fieldData = m_mapper.GetFieldData(typeof(Relation), "m_relationType");
								// The relation type is bound twice, once for the outer select and
								// once for the inner one. Each binding creates its own parameter.
								CommandFactoryHelper.AddColumnAndParameter(cmd, cmdText, relationTableName, fieldData, relationLeaf.RelationType);
								cmdText.Append(" and ");
								cmdText.Append(relationTableName);
								cmdText.Append('.');
								cmdText.Append(m_mapper.GetRelationshipData(typeof(Relation), "m_targetItem").FkFieldData.DbColumnName);
								cmdText.Append(" in (");
								cmdText.Append("select ");
								cmdText.Append(relationTableName);
								cmdText.Append('.');
								cmdText.Append(m_mapper.GetRelationshipData(typeof(Relation), "m_targetItem").FkFieldData.DbColumnName);
								cmdText.Append(" from ");
								cmdText.Append(relationTableName);
								cmdText.Append(" where ");
								fieldData = m_mapper.GetFieldData(typeof(Relation), "m_relationType");
								CommandFactoryHelper.AddColumnAndParameter(cmd, cmdText, relationTableName, fieldData, relationLeaf.RelationType);
								cmdText.Append(" and ");
								AddRelationshipFilter(cmd, cmdText, typeof(Relation), "m_sourceItem", relationLeaf.SourceItem);
								cmdText.Append(')');
								break;
							}
						}

						cmdText.Append(")");
					}
					else
					{
						// Any node that is not a link, a negation or one of the three leaf kinds
						// ends up here.
						throw new DataAccessException("Unsupported search tree object " + node + ".");
					}

					cmdText.Append(")))");
				}
			}

			return cmdText;
		}

		/// <summary>
		/// Create a select command that gets one object that will be fed into the serialization system.
		/// </summary>
		/// <param name="conn">The connection that will be used to execute the query.</param>
		/// <param name="typeName">The simple type name of the serialization object we want to load.</param>
		/// <param name="objectName">The simple object name of the serialization object we want to load.</param>
		/// <returns>The configured command object.</returns>
		public virtual IDbCommand CreateSerializedObjectSelect(IDbConnection conn, string typeName, string objectName)
		{
			Type objectType = typeof(SerializedObject);

			IDbCommand cmd = CreateCommand(conn);

			bool success = false;
			try
			{
				StringBuilder sb = new StringBuilder(1024);
				sb.Append("select ");

				foreach (ClassMapper.FieldData fieldData in m_mapper.GetFieldData(objectType))
				{
					sb.Append(fieldData.DbColumnName);
					sb.Append(",");
				}
				// strip extra comma
				sb.Length -= 1;

				sb.Append(" from ");

				sb.Append(m_mapper.GetTableName(objectType));
				sb.Append(" where ");

				ClassMapper.FieldData typeNameFieldData = m_mapper.GetFieldData(objectType, "m_typeName");
				// The row is identified by type name and object name together.
				CommandFactoryHelper.AddColumnAndParameter(cmd, sb, m_mapper.GetTableName(objectType), typeNameFieldData, typeName);

				sb.Append(" and ");

				ClassMapper.FieldData objectNameFieldData = m_mapper.GetFieldData(objectType, "m_objectName");
				CommandFactoryHelper.AddColumnAndParameter(cmd, sb, m_mapper.GetTableName(objectType), objectNameFieldData, objectName);


				cmd.CommandText = sb.ToString();

				success = true;
				return cmd;
			}
			finally
			{
				if (false == success)
				{
					cmd.Dispose();
					cmd = null;
				}
			}
		}

		/// <summary>
		/// Create a insert style command.  DAO should cause the row to be flushed from the cache concurrently.
		/// </summary>
		/// <param name="conn">The connection that will be used to execute the query.</param>
		/// <param name="objectType">The type of object corresponding to the obj to insert.</param>
		/// <param name="obj">Object to insert.  Note that internal references may be modified by this call (e.g. version fields).</param>
		/// <returns>The configured command object.</returns>
		public virtual IDbCommand CreateInsert(IDbConnection conn, Type objectType, object obj)
		{
			IDbCommand cmd = CreateCommand(conn);

			bool success = false;
			try
			{
				StringBuilder sb = new StringBuilder(1024);
				sb.Append("insert into ");
				sb.Append(m_mapper.GetTableName(objectType));
				sb.Append(" (");

				ICollection fieldDataCollection = m_mapper.GetFieldData(objectType);
				// The array is indexed by position in the first pass over the field data. The
				// second pass, which builds the values list, uses the same index. Both
				// enumerations of GetFieldData must therefore return the fields in the same order,
				// or values land under the wrong columns.
				object[] unboxedFieldValues = new object[fieldDataCollection.Count];
				int fieldIndex;

				// get params
				fieldIndex=0;
				foreach (ClassMapper.FieldData fieldData in fieldDataCollection)
				{
					unboxedFieldValues[fieldIndex] = fieldData.FieldInfo.GetValue(obj);
	
					// Database-generated columns are skipped in both the column list and the
					// values list, so the two lists stay the same length. The value is still read
					// above, which keeps fieldIndex aligned.
					if (false == fieldData.IsDbGenerated)
					{
						sb.Append(fieldData.DbColumnName);
						sb.Append(",");
					}

					++fieldIndex;
				}

				// strip extra comma
				if (sb[sb.Length - 1] == ',')
				{
					sb.Length -= 1;
				}

				sb.Append(") values (");

				// add param placeholders
				fieldIndex=0;
				foreach (ClassMapper.FieldData fieldData in m_mapper.GetFieldData(objectType))
				{
					if (false == fieldData.IsDbGenerated)
					{
						// convert to simple types if needed
						if (fieldData.Nullable)
						{
							// Nullable field values are converted to plain values or null before
							// they become parameters.
							unboxedFieldValues[fieldIndex] = NullableHelper.ConvertFromNullableType(unboxedFieldValues[fieldIndex]);
						}
						
						CommandFactoryHelper.AddParameter(cmd, sb, fieldData, unboxedFieldValues[fieldIndex]);
						sb.Append(",");
					}

					++fieldIndex;
				}
				// strip extra comma
				if (sb[sb.Length - 1] == ',')
				{
					sb.Length -= 1;
				}

				ClassMapper.FieldData primaryKeyData = m_mapper.GetPKFieldData(objectType);

				// ok for transaction to be lost due to unwritten rows
				// but we need to return the generated identity column
				sb.Append("); select cast(scope_identity() as ");
				sb.Append(primaryKeyData.SqlDbType);
				sb.Append(")");

				cmd.CommandText = sb.ToString();

				success = true;
				return cmd;
			}
			finally
			{
				if (false == success)
				{
					cmd.Dispose();
					cmd = null;
				}
			}
		}
	
		/// <summary>
		/// Creates a simple check whether a row has been updated by checking the version field, update should faile if <pre>false</pre> is returned.
		/// </summary>
		/// <param name="conn">The connection that will be used to execute the query.</param>
		/// <param name="objectType">The type of object corresponding to the <pre>obj</pre> to delete.</param>
		/// <param name="obj">Object to update.  Note that internal references may be modified by this call (e.g. version fields).</param>
		/// <returns>The configured command object whoose <pre>ExecuteScalar</pre> call will return an integer being the count of the number of rows matching the specified primary key and version.</returns>
		public virtual IDbCommand CreateSelectVersionCheck(IDbConnection conn, Type objectType, object obj)
		{
			IDbCommand cmd = CreateCommand(conn);

			bool success = false;
			try
			{
				StringBuilder sb = new StringBuilder(1024);

				// Counts rows with this key and version. A result of 0 means the stored row no
				// longer carries the version this object was read at.
				sb.Append("select count(");

				ClassMapper.FieldData primaryKeyData = m_mapper.GetPKFieldData(objectType);
				sb.Append(primaryKeyData.DbColumnName);
				
				sb.Append(") from ");

				sb.Append(m_mapper.GetTableName(objectType));
				sb.Append(" where ");

				ClassMapper.FieldData pkFieldData = m_mapper.GetPKFieldData(objectType);
				CommandFactoryHelper.AddColumnAndParameter(cmd, sb, m_mapper.GetTableName(objectType), pkFieldData, pkFieldData.FieldInfo.GetValue(obj));

				ClassMapper.FieldData versionFieldData = m_mapper.GetVersionFieldData(objectType);
				if (versionFieldData != null)
				{
					sb.Append(" and ");
					// The current, not yet bumped, version is compared here. This method does not
					// modify the object.
					int oldVersion = (int)versionFieldData.FieldInfo.GetValue(obj);
					CommandFactoryHelper.AddColumnAndParameter(cmd, sb, m_mapper.GetTableName(objectType), versionFieldData, oldVersion);
				}
				else
				{
					// Throwing here leaves success false, so the finally block disposes the
					// half-built command.
					throw new DataAccessException("CreateSelectVersionCheck requires an object type that has a version field - " + objectType.FullName + " does not.");
				}

				cmd.CommandText = sb.ToString();

				success = true;
				return cmd;
			}
			finally
			{
				if (false == success)
				{
					cmd.Dispose();
					cmd = null;
				}
			}
		}

		/// <summary>
		/// Creates a standard update command using the version field if it exists to create an optimistic update.
		/// </summary>
		/// <param name="conn">The connection that will be used to execute the query.</param>
		/// <param name="objectType">The type of object corresponding to the <pre>obj</pre> to update.</param>
		/// <param name="obj">Object to update.  Note that internal references may be modified by this call (e.g. version fields).</param>
		/// <returns>The configured command object whoose <pre>ExecuteScalar</pre> call will return an integer being the count of the number of rows invalidated.</returns>
		public virtual IDbCommand CreateUpdate(IDbConnection conn, Type objectType, object obj)
		{
			IDbCommand cmd = CreateCommand(conn);

			bool success = false;
			try
			{
				StringBuilder sb = new StringBuilder(1024);

				// UPDATE table SET col=val,col=val,... WHERE pkcol=pk AND versioncol=version | WHERE pkcol=pk
				sb.Append("update ");

				sb.Append(m_mapper.GetTableName(objectType));
				sb.Append(" set ");

				ClassMapper.FieldData versionFieldData = m_mapper.GetVersionFieldData(objectType);
				int oldVersion = 0;
				if (versionFieldData != null)
				{
					// The version field must hold a boxed int. Any other type makes this unboxing
					// cast throw, and the finally block then disposes the command.
					oldVersion = (int)versionFieldData.FieldInfo.GetValue(obj);
					// modify for ourselves
					versionFieldData.FieldInfo.SetValue(obj, oldVersion + 1);
				}
				foreach (ClassMapper.FieldData fieldData in m_mapper.GetFieldData(objectType))
				{
					object fieldValue = fieldData.FieldInfo.GetValue(obj);
					// The primary key is never placed in the set list. It only appears in the
					// where clause below.
					if (false == fieldData.IsPrimaryKey)
					{
						// convert to simple types if needed
						if (fieldData.Nullable)
						{
							// The same nullable conversion as in CreateInsert, applied before the
							// value is bound.
							fieldValue = NullableHelper.ConvertFromNullableType(fieldValue);
						}
						CommandFactoryHelper.AddColumnAndParameter(cmd, sb, m_mapper.GetTableName(objectType), fieldData, fieldValue);
						sb.Append(",");
					}
				}
				// strip extra comma
				if (sb[sb.Length - 1] == ',')
				{
					sb.Length -= 1;
				}

				// If a version field exists, the where clause matches both key and old version.
				// Zero affected rows then means the row was changed or deleted by someone else.
				sb.Append(" where "); 
	
				ClassMapper.FieldData pkFieldData = m_mapper.GetPKFieldData(objectType);
				CommandFactoryHelper.AddColumnAndParameter(cmd, sb, m_mapper.GetTableName(objectType), pkFieldData, pkFieldData.FieldInfo.GetValue(obj));

				if (versionFieldData != null)
				{
					sb.Append(" and ");
					CommandFactoryHelper.AddColumnAndParameter(cmd, sb, m_mapper.GetTableName(objectType), versionFieldData, oldVersion);
				}

				cmd.CommandText = sb.ToString();

				success = true;
				return cmd;
			}
			finally
			{
				if (false == success)
				{
					cmd.Dispose();
					cmd = null;
				}
			}
		}

		/// <summary>
		/// Creates an update command that simply bumps the version field.
		/// </summary>
		/// <param name="conn">The connection that will be used to execute the query.</param>
		/// <param name="objectType">The type of object corresponding to the <pre>obj</pre> to update.</param>
		/// <param name="obj">Object to update.  Note that internal references may be modified by this call (e.g. version fields).</param>
		/// <returns>The configured command object whoose <pre>ExecuteScalar</pre> call will return an integer being the count of the number of rows invalidated.</returns>
		public virtual IDbCommand CreateVersionBumpUpdate(IDbConnection conn, Type objectType, object obj)
		{
			IDbCommand cmd = CreateCommand(conn);

			bool success = false;
			try
			{
				StringBuilder sb = new StringBuilder(1024);

				// UPDATE table SET versioncol=version WHERE pkcol=pk AND versioncol=(version-1)
				sb.Append("update ");

				sb.Append(m_mapper.GetTableName(objectType));
				sb.Append(" set ");

				ClassMapper.FieldData versionFieldData = m_mapper.GetVersionFieldData(objectType);
				int oldVersion = 0;
				if (versionFieldData != null)
				{
					// The bump is applied to the object before any SQL runs. A caller that does
					// not execute the command, or whose update matches no row, is left holding the
					// incremented version.
					oldVersion = (int)versionFieldData.FieldInfo.GetValue(obj);
					// modify for ourselves
					versionFieldData.FieldInfo.SetValue(obj, oldVersion + 1);
				}
				else
				{
					throw new DataAccessException("CreateVersionBumpUpdate requires an object type that has a version field - " + objectType.FullName + " does not.");
				}
				// This reads the field after the bump above, so it writes oldVersion + 1. The
				// where clause below still matches oldVersion. For example, 7 becomes "set
				// version=8 where pk=... and version=7".
				CommandFactoryHelper.AddColumnAndParameter(cmd, sb, m_mapper.GetTableName(objectType), versionFieldData, versionFieldData.FieldInfo.GetValue(obj));
				
				sb.Append(" where ");

				ClassMapper.FieldData pkFieldData = m_mapper.GetPKFieldData(objectType);
				CommandFactoryHelper.AddColumnAndParameter(cmd, sb, m_mapper.GetTableName(objectType), pkFieldData, pkFieldData.FieldInfo.GetValue(obj));

				sb.Append(" and ");
				CommandFactoryHelper.AddColumnAndParameter(cmd, sb, m_mapper.GetTableName(objectType), versionFieldData, oldVersion);

				cmd.CommandText = sb.ToString();

				success = true;
				return cmd;
			}
			finally
			{
				if (false == success)
				{
					cmd.Dispose();
					cmd = null;
				}
			}
		}

		/// <summary>
		/// Creates a delete command.  DAO should cause the row to be flushed from the cache concurrently.  Use version field in where to provide optometric concurrency.
		/// </summary>
		/// <param name="conn">The connection that will be used to execute the query.</param>
		/// <param name="objectType">The type of object corresponding to the obj to delete.</param>
		/// <param name="deadObject">Object to delete.  Note that internal references may be modified by this call (e.g. version fields).</param>
		/// <returns>The configured command object whoose <pre>ExecuteScalar</pre> call will return an integer being the count of the number of rows invalidated.</returns>
		public virtual IDbCommand CreateDelete(IDbConnection conn, Type objectType, object deadObject)
		{
			IDbCommand cmd = CreateCommand(conn);

			bool success = false;
			try
			{
				StringBuilder sb = new StringBuilder(1024);
				
				// DELETE FROM table WHERE pkcol=pk AND versioncol=version | WHERE pkcol=pk
				sb.Append("delete ");

				sb.Append(m_mapper.GetTableName(objectType));
				sb.Append(" where ");

				ClassMapper.FieldData pkFieldData = m_mapper.GetPKFieldData(objectType);
				object pk = pkFieldData.FieldInfo.GetValue(deadObject);
				CommandFactoryHelper.AddColumnAndParameter(cmd, sb, m_mapper.GetTableName(objectType), pkFieldData, pk);

				ClassMapper.FieldData versionFieldData = m_mapper.GetVersionFieldData(objectType);
				// Types without a version field are deleted by key alone. With a version field, a
				// delete of a changed row matches nothing.
				if (versionFieldData != null)
				{
					object version = versionFieldData.FieldInfo.GetValue(deadObject);
					sb.Append(" and ");
					CommandFactoryHelper.AddColumnAndParameter(cmd, sb, m_mapper.GetTableName(objectType), versionFieldData, version);
				}

				cmd.CommandText = sb.ToString();

				success = true;
				return cmd;
			}
			finally
			{
				if (false == success)
				{
					cmd.Dispose();
					cmd = null;
				}
			}
		}

		/// <summary>
		/// This method adds an optional filter to the request, its typical usage is 'incremental' queries,
		/// i.e. fetching single chunks at a time.  
		/// using CreateItemSelect( conn, chunkSize, previousUniqueId ), where they ordering is by Item.UniqueID,
		/// Can be used where success/failures need to be reported to the user before continuing on with the
		/// next batch of items.  The previous unique id should be passed a
		/// null GUID to start from the beginning of the table.
		/// </summary>
		/// <param name="cmd">Where to add the fields to.</param>
		/// <param name="objectType">The type of object corresponding to the cmd, note cmd may contain joins.</param>
		/// <param name="fieldName">The field to filter on - must be ASCII String, Int32 or Int64 valued - alternatively null to not apply any filtering.</param>
		/// <param name="fieldValue">Only used if filterFieldName is non null - must be single valued - e.g. not a 
		/// relationship - filter compare value.</param>
		/// <param name="ct">The sql conjunction type to use.</param>
		public virtual void AddFieldFilter(IDbCommand cmd, Type objectType, string fieldName, object fieldValue, SqlConjunctionType ct)
		{
			// For this search we can just deal with direct fields.
			ClassMapper.FieldData fieldData = m_mapper.GetFieldData(objectType, fieldName);

			// The text is rebuilt and reassigned to cmd.CommandText. The command must already hold
			// its text before this is called.
			StringBuilder sb = new StringBuilder(cmd.CommandText.Length + 100);
			sb.Append(cmd.CommandText);

			// The choice between " where " and a conjunction depends only on whether the text
			// "where" already appears anywhere in the current command text.
			if (-1 == cmd.CommandText.IndexOf("where"))
			{
				sb.Append(" where ");
			}
			else if (ct == SqlConjunctionType.AND)
			{
				sb.Append(" and ");
			}
			else
			{
				sb.Append(" or ");
			}
			CommandFactoryHelper.AddColumnAndParameter(cmd, sb, m_mapper.GetTableName(objectType), fieldData, fieldValue);

			cmd.CommandText = sb.ToString();
		}
		
		/// <summary>
		/// This method adds an optional filter to the request, its typical usage is 'incremental' queries,
		/// i.e. fetching single chunks at a time.  
		/// using CreateItemSelect( conn, chunkSize, previousUniqueId ), where they ordering is by Item.UniqueID,
		/// Can be used where success/failures need to be reported to the user before continuing on with the
		/// next batch of items.  The previous unique id should be passed a
		/// null GUID to start from the beginning of the table.
		/// </summary>
		/// <param name="cmd">Where to add the fields to.</param>
		/// <param name="cmdText">What the command text will be.</param>
		/// <param name="objectType">The type of object corresponding to the cmd, note cmd may contain joins.</param>
		/// <param name="fieldName">The field to filter on - must be ASCII String, Int32 or Int64 valued - alternatively null to not apply any filtering.</param>
		/// <param name="fieldValue">Only used if filterFieldName is non null - must be single valued - e.g. not a 
		/// relationship - filter compare value.</param>
		public virtual void AddFieldFilter(IDbCommand cmd, StringBuilder cmdText, Type objectType, string fieldName, object fieldValue)
		{
			// For this search we can just deal with direct fields.
			ClassMapper.FieldData fieldData = m_mapper.GetFieldData(objectType, fieldName);

			// Same rule as above. If "where" appears anywhere in the built text, the filter is
			// joined with " and ". Here there is no OR option.
			if (-1 == cmdText.ToString().IndexOf("where"))
			{
				cmdText.Append(" where ");
			}
			else
			{
				cmdText.Append(" and ");
			}

			CommandFactoryHelper.AddColumnAndParameter(cmd, cmdText, m_mapper.GetTableName(objectType), fieldData, fieldValue);
		}

		/// <summary>
		/// This method adds a filter related to Relationship types, for example if you queried
		/// for a ProjectFolder type and specified the member ProjectFolder.m_projectRef and then
		/// specified a particular project instance, e.g. project uniqueID 1234, then the generated SQL will be
		/// 'where ... projectfolder.m_projectrefformatstringid = 1234 ...'.
		/// </summary>
		/// <param name="cmd">What to add the filter to.</param>
		/// <param name="cmdText">What the command text will be.</param>
		/// <param name="objectType">The non array one-to-one/one-to-many object type being searched if filtering.</param>
		/// <param name="relationshipRefFieldName">The member field name containing the relationship type, e.g. ProjectFolder.m_projectRef.</param>
		/// <param name="relationshipRefObject">The referenced object that the filter must be applied with, e.g. the instance of the project.  This
		/// cannot be null and if specified it should be a valid ClassMapper.ClassData registered object
		/// (we use this to determine the primaryKeyData when generating the SQL).</param>
		private void AddRelationshipFilter(IDbCommand cmd, StringBuilder cmdText, Type objectType, string relationshipRefFieldName, object relationshipRefObject)
		{
			ClassMapper.RelationshipData relationshipData = m_mapper.GetRelationshipData(objectType, relationshipRefFieldName);

			ClassMapper.FieldData primaryKeyData = m_mapper.GetPKFieldData(relationshipData.TargetType);

			// The referenced object's primary key is read by reflection on the relationship's
			// target type. It becomes the value compared against the foreign key column on
			// objectType's table.
			object fieldValue = primaryKeyData.FieldInfo.GetValue(relationshipRefObject);
			
			// NOTE: since one-to-one is not currently supported, this is safe
			// to use instead of add column and parameter as the one-to-one references
			// cannot be null
			CommandFactoryHelper.AddColumnAndParameter(cmd, cmdText, m_mapper.GetTableName(objectType), relationshipData.FkFieldData, fieldValue);
		}

		public virtual IDbCommand CreateBulkDelete(IDbConnection conn, Type objectType)
		{
			IDbCommand cmd = CreateCommand( conn );

			bool success = false;
			try
			{
				StringBuilder sb = new StringBuilder( 1024 );

				// DELETE table
				sb.Append( "delete " );
				// No where clause is added, so executing this removes every row in the table.
				sb.Append( m_mapper.GetTableName( objectType ) );

				// no where clause
				cmd.CommandText = sb.ToString();

				success = true;
				return cmd;
			}
			finally
			{
				if ( false == success )
				{
					cmd.Dispose();
					cmd = null;
				}
			}
		}

		#endregion DbCommandFactory members

		/// <summary>
		/// How a filter is joined to an existing where clause.
		/// </summary>
		public enum SqlConjunctionType : int
		{
			/// <summary>
			/// Only these two values exist. AddFieldFilter treats anything other than AND as OR.
			/// </summary>
			AND = 0,
			OR = 1,
		}
	}
}

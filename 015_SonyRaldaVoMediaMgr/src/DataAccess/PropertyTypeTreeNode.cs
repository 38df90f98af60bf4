/*
 * Holds one node of a property-type tree, with left and right values and a tree version that
 * callers may read and change. A node comes either from a query row, which fills the integer
 * fields, or from a PropertyType object, which sets only the linked property type.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using log4net;     
using NullableTypes;

using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.MediaMgr.DataAccess
{
    /// <summary>
    /// Summary description for PropertyTypeTreeNode.
    /// </summary>
    public class PropertyTypeTreeNode : PersistentObject
    {

        #region Data members

        private int m_dbPrimaryKey;
        private int m_leftValue;
        private int m_rightValue;
        private int m_treeVersion;
        private int m_dbPropertyTypeId; // foreign key to property type
        private PropertyType m_propertyType; // foreign peer
        #pragma warning disable 169
        private void BogusMethodToShutupWarningCS0169( ref int ii, ref bool bb )
        {
            this.m_dbPrimaryKey = ii;
            this.m_dbPropertyTypeId = ii;
            throw new Exception( "BogusMethodToShutupWarningCS0169 is never meant to be called!" );
        }
        #pragma warning restore 169

        #endregion

        #region Constructors - no default

        /// <summary>
        /// Construct a PropertyTypeTreeNode for the supplied property.
        /// </summary>
        /// <param name="dataReader">Raw reader for query.</param>
        /// <remarks>This consructor reads the media information only.</remarks>
        public PropertyTypeTreeNode( IDataReader dataReader ) 
        {
            object temp = null;

            // Columns are read by position, so the query must return left value, right value, tree
            // version, property type id and primary key in exactly that order. Each unboxing cast
            // throws InvalidCastException if a column is not an int, for example when it holds
            // DBNull.
            temp = dataReader[0];
            this.m_leftValue = (int) temp;

            temp = dataReader[1];
            this.m_rightValue = (int) temp;

            temp = dataReader[2];
            this.m_treeVersion = (int) temp;

            temp = dataReader[3];
            this.m_dbPropertyTypeId = (int) temp;

            temp = dataReader[4];
            this.m_dbPrimaryKey = (int) temp;
        }


        /// <summary>
        /// Construct a PropertyTypeTreeNode for the supplied property.
        /// </summary>
        /// <param name="pt">The PropertyType for this node</param>
        public PropertyTypeTreeNode( PropertyType pt ) 
        {
            // Only the property type is set here, so every integer field keeps its default of zero
            // until a setter assigns it.
            this.m_propertyType = pt;
        }

        #endregion

        #region Public properties

        public int LeftValue
        {
            get { return this.m_leftValue; }
            set { this.m_leftValue = value; }
        }

        public int RightValue
        {
            get { return this.m_rightValue; }
            set { this.m_rightValue = value; }
        }

        /// <summary>
        /// There is no setter, so a node built from a reader keeps a null property type.
        /// </summary>
        public PropertyType PropertyType
        {
            get { return m_propertyType; }
        }

        public int TreeVersion
        {
            get { return this.m_treeVersion; }
            set { this.m_treeVersion = value; }
        }

        #endregion 
    }
}

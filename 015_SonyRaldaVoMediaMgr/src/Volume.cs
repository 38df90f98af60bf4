using System;
using System.Reflection;
using System.Data;
using log4net;
using Sony.RaldaVo.Tools;
using Sony.RaldaVo.MediaMgr.DataAccess;


namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	///   A Volume is a grouping of files.  Every media file has a volume that
	///   it is part of.  Attributes in items can be subject to access restrictions
	///   in that not all clients may be allwoed to see them.  A volume groups items
	///   into sets that are classifed together.
	/// </summary>
	public class Volume : PersistentObject, IVolume
	{
        /// <summary>
        ///   database represantatation of the Primary Key
        /// </summary>
        private int     m_dbPrimaryKey;
        
		private int		m_serialNumber;

		private string	m_displayName;

		private string	m_rootPath;

        private string m_volumeName;

        private bool m_offline;

        private void BogusMethodToShutupWarningCS0169( ref int ii, ref bool bb )
        {
            m_dbPrimaryKey = ii;

            throw new Exception("BogusMethodToShutupWarningCS0169 is never meant to be called!");
        }


        /// <summary>
        /// This constructor leaves the root path null and the primary key 0.
        /// </summary>
        public Volume( string displayName, int serialNumber, string volumeName,
            bool isOffline )
        {
            m_displayName = displayName;
            m_serialNumber = serialNumber;
            m_volumeName = volumeName;
            m_offline = isOffline;
        }

        /// <summary>
        /// Volume class constructor used when loading a Volume from a database.
        /// </summary>
        public Volume( IDataReader dataReader )
        {
            // The columns are read strictly by position: offline, display name, serial number,
            // primary key, root path, volume name. The query must return them in exactly this
            // order.
            object o = null;
            int field = 0;

            // Load offline state from the current record in the DataReader
            o = dataReader[ field++ ];
            // Offline, serial number and primary key are cast directly, so those columns must not
            // be NULL.
            m_offline = ( bool )o;

            // Load displayName from the current record in the DataReader, doing NULL conversion
            o = dataReader[ field++ ];
            // String columns pass through NullableHelper first, because a direct string cast of
            // DBNull throws.
            o = NullableHelper.ConvertToNullableType( typeof( string ), o );
            m_displayName = ( string )o;

            // Load serialNumber from the current record in the DataReader
            o = dataReader[ field++ ];
            m_serialNumber = ( int )o;

            // Load Primary Key
            o = dataReader[ field++ ]; m_dbPrimaryKey = ( int )o;

            // Load rootPath from the current record in the DataReader, doing NULL conversion
            o = dataReader[ field++ ];
            o = NullableHelper.ConvertToNullableType( typeof( string ), o );
            m_rootPath = ( string )o;

            // Load volumeName
            o = dataReader[ field++ ];
            o = NullableHelper.ConvertToNullableType( typeof( string ), o );
            m_volumeName = ( string )o;

        }

        /// <summary>
        ///   Returns the serial number for the volume.  This serial number is the
        ///   unique identified used by windows based on the combination of hardware
        ///   and formatting configuration of the volume.
        /// </summary>
        public int SerialNumber
        {
            get
            {
                return m_serialNumber;
            }
        }


        /// <summary>
        ///   Returns/sets the name of the volume that displayed to the user.  This is the
        ///   volumelabel/name that is shown when a volume is viewed on the Windows Explorer.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return m_displayName;
            }

            set
            {
                m_displayName = value;
            }
        }

        public string RootPath
        {
            get
            {
                return m_rootPath;
            }

            set
            {
                m_rootPath = value;
            }
        }

        /// <summary>
        ///   Returns the name of the volume, as it is shown under the Remote file
        ///   entry of a media file.
        /// </summary>
        public string VolumeName
        {
            get
            {
                return m_volumeName;
            }
        }


        /// <summary>
        ///   Determines whether the volume is offline or not.  Offline volumes will
        ///   not show any media files that have it for a volume identifier as online
        ///   ones.
        /// </summary>
        public bool Offline
        {
            get
            {
                return m_offline;
            }
        }

        public override string ToString()
        {
            // The display name is not included. Example: "Volume(D:\,DATA,12345,online)".
            return string.Format( "Volume({0},{1},{2},{3})", m_rootPath, m_volumeName, m_serialNumber,
               m_offline?"offline":"online" );
        }

        public override object GetDbIdentity( FieldInfo fieldInfo )
        {
            // The same key is returned whatever fieldInfo is passed.
            return m_dbPrimaryKey;
		
		} // end GetDBIdentity
	} // end Volume
} // end namespace

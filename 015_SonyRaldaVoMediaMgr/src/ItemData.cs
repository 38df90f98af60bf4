/*
 * Holds one item's data blob together with its format and its location, given as a volume plus a
 * path relative to that volume's root. DataFormat is stored as a nullable integer, so the enum's
 * Null member maps to a database null.
 */
namespace Sony.RaldaVo.MediaMgr
{
    using NullableTypes;
    using NullableTypes.HelperFunctions;
    using System;

    public class ItemData
    {
        private int m_dbPrimaryKey;
        private int m_dbVersion;
        private int m_dbItemId;
        private IItem m_item;
        /// <summary>
        /// Null when the format is DataFormat.Null; otherwise it holds the enum's integer value.
        /// </summary>
        private NullableTypes.NullableInt32 m_dataFormat;
        private byte[] m_data;
        private NullableTypes.NullableInt32 m_dbVolumeId;
        private IVolume m_volume;
        private string m_volRelativePath;

        private void BogusMethodToShutupWarningCS0169( ref int ii, ref bool bb )
        {
            this.m_dbPrimaryKey = ii;
            this.m_dbVersion = ii;
            this.m_dbItemId = ii;
            this.m_dbVolumeId = ii;
            throw new Exception("BogusMethodToShutupWarningCS0169 is never meant to be called!");
        }

        public IItem Item
        {
            get
            {
                return this.m_item;
            }
            set
            {
                this.m_item = value;
            }
        }

        public Sony.RaldaVo.MediaMgr.DataFormat DataFormat
        {
            get
            {
                // A database null reads back as DataFormat.Null, so callers always get an enum
                // value.
                if( this.m_dataFormat.IsNull )
                {
                    return Sony.RaldaVo.MediaMgr.DataFormat.Null;
                }
                return (Sony.RaldaVo.MediaMgr.DataFormat) this.m_dataFormat.Value;
            }
            set
            {
                // Writing DataFormat.Null stores a null rather than that member's integer value,
                // so only one form ever marks a missing format.
                if( value == Sony.RaldaVo.MediaMgr.DataFormat.Null )
                {
                    this.m_dataFormat = DBNullConvert.ToNullableInt32( null );
                }
                else
                {
                    this.m_dataFormat = DBNullConvert.ToNullableInt32( (int) value );
                }
            }
        }

        public byte[] Data
        {
            get
            {
                return this.m_data;
            }
            set
            {
                this.m_data = value;
            }
        }

        public IVolume Volume
        {
            get
            {
                return this.m_volume;
            }
            set
            {
                this.m_volume = value;
            }
        }

        public string VolRelativePath
        {
            get
            {
                return this.m_volRelativePath;
            }
            set
            {
                this.m_volRelativePath = value;
            }
        }

        /// <summary>
        /// Plain concatenation with no separator inserted, so the root or the relative path must
        /// supply one; for example, root "X:\" plus "Loops\a.wav" gives "X:\Loops\a.wav". Reading
        /// it with no volume set throws.
        /// </summary>
        public string FullPath
        {
            get
            {
                return ( this.m_volume.RootPath + this.m_volRelativePath );
            }
        }
    }
}

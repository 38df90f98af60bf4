using System;
using System.Data;
using System.Drawing;
using System.IO;

using NullableTypes;

using Sony.RaldaVo.MediaMgr;
using Sony.RaldaVo.MediaMgr.DataAccess;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	///  Product is a value object representation of a row from the Media.Products database table
	/// </summary>
	public class Product : PersistentObject
	{
		/// <summary>
		/// Primary key.
		/// </summary>
		private int						m_dbPrimaryKey;
		/// <summary>
		/// Used for optimistic locking.  This is used to determine whether the row
		/// in the database has changed since the last time we loaded it.  If it
		/// has changed, we throw an OptimisticLockingException.
		/// </summary>
		private int						m_dbVersion;
		/// <summary>
		/// A generic product title value.
		/// </summary>
		private string					m_title;
		/// <summary>
		/// A generic description string.
		/// </summary>
		private string					m_description;
		/// <summary>
		/// The display name for the URL.
		/// </summary>
		private string					m_urlDisplayName;
		/// <summary>
		/// A generic URL string.
		/// </summary>
		private string					m_url;
		/// <summary>
		/// A generic byte array that can house serialized bitmap data.
		/// </summary>
		private byte[]					m_bitmapData;
		
		/// <summary>
		/// Stores the tag text of our tag in the format documented in PropertyType.TagFormat.
		/// </summary>
		/// <remarks>
		/// Products can have at most one tag.  We enforce this by allowing this Product
		/// object to store its own tag.  The data access layer will handle this object
		/// appropriately.
		/// </remarks>
		private string					m_tag;
		/// <summary>
		/// Stores the database foreign key pointing to which PropertyType object
		/// to use for our tag.
		/// </summary>
		private NullableInt32			m_dbTagPropTypeId;
		/// <summary>
		/// Stores a reference to the actual PropertyType object that our
		/// m_dbTagPropTypeId references.
		/// </summary>
		private PropertyType			m_tagPropType;

		private void BogusMethodToShutupWarningCS0169( ref int ii, ref bool bb )
		{
			//the only thing this method does is use the unused member variables 
			//to prevent a useless warning that they are never accessed.
			m_dbPrimaryKey = ii;
			m_dbVersion = ii;
			m_dbTagPropTypeId = ii;
			
			throw new Exception( "BogusMethodToShutupWarningCS0169 is never meant to be called!" );
		}

		/// <summary>
		/// Default constructor for a new Product.  Use this constructor when creating new products to save them to the database.
		/// </summary>
		public Product( string title, string description )
		{
			m_title = title;
			m_description = description;
		}

		/// <summary>
		/// This constructor is called by the data access layer when it loads
		/// products from the db.  Because we explicitly use database indexes
		/// (read, NOT column names) in the bodies of this constructor to ensure
		/// the correct members are loaded with the value from the correct db
		/// columns, we require that you load a predetermined set of columns here.
		/// The column names aren't important, but the order is and that column
		/// LoadQualifiedColumnNames are listed in property.mapping is.
		/// To load the data properly in this constructor:
		/// Column index   Property name
		///     0          m_urlDisplayName
		///     1          m_tag
		///     2          m_dbVersion
		///     3          m_url
		///     4          m_title
		///     5          m_bitmapData
		///     6          m_dbPrimaryKey
		///     7          m_description
		///     8          m_dbTagPropTypeId
		/// </summary>
		/// <param name="dataReader">that is pointing at the current row to load</param>
		public Product( System.Data.IDataReader dataReader )
		{
			// Columns are read by position, so the mapping's column list must keep the order in
			// the summary above.
			object val;
						
			val = dataReader[ 0 ];
			// The helper is applied only to nullable columns, so that DBNull can be cast to the
			// target type.
			val = NullableHelper.ConvertToNullableType(typeof(string), val);
			m_urlDisplayName = ( string ) val;
			
			val = dataReader[ 1 ];
			val = NullableHelper.ConvertToNullableType(typeof(string), val);
			m_tag = ( string ) val;
			
			val = dataReader[ 2 ];
			// This column and columns 4, 6 and 7 are cast directly, so they must never be DBNull.
			m_dbVersion = ( int ) val;
			
			val = dataReader[ 3 ];
			val = NullableHelper.ConvertToNullableType(typeof(string), val);
			m_url = ( string ) val;
			
			val = dataReader[ 4 ];
			m_title = ( string ) val;

			val = dataReader[ 5 ];
			val = NullableHelper.ConvertToNullableType(typeof(byte[]), val);
			m_bitmapData = (byte[])val;

			val = dataReader[ 6 ];
			m_dbPrimaryKey = ( int ) val;
			
			val = dataReader[ 7 ];
			m_description = ( string ) val;
			
			val = dataReader[ 8 ];
			// The tag type key may be null when the product has no tag.
			val = NullableHelper.ConvertToNullableType(typeof(NullableInt32), val);
			m_dbTagPropTypeId = ( NullableInt32 ) val;
		}
		
		/// <summary>
		/// Gets or sets the title of this product
		/// </summary>
		/// <value>The title of this product</value>
		public string Title
		{
			get
			{
				return m_title;
			}
			set
			{
				m_title = value;
			}
		} // Title

		/// <summary>
		/// Gets or sets the description of this product
		/// </summary>
		/// <value>The description of this product</value>
		public string Description
		{
			get
			{
				return m_description;
			}
			set
			{
				m_description = value;
			}
		} // Description
		
		/// <summary>
		/// Gets or sets the display name for the URL
		/// </summary>
		/// <value>The URL display name of this product</value>
		public string URLDisplayName
		{
			get
			{
				return m_urlDisplayName;
			}
			set
			{
				m_urlDisplayName = value;
			}
		} // URLDisplayName

		/// <summary>
		/// Gets or sets the URL of this product
		/// </summary>
		/// <value>The URL of this product</value>
		public string URL
		{
			get
			{
				return m_url;
			}
			set
			{
				m_url = value;
			}
		} // URL

		/// <summary>
		/// Sets the BitmapData of this product by loading in a given file and storing the bytes from the stream.
		/// </summary>
		/// <param name="filename">The filename of the image to store.</param>
		/// <returns>Void</returns>
		public void SetBitmapFromFile( string filename )
		{
			using ( FileStream fs = new FileStream( filename, FileMode.Open, FileAccess.Read, FileShare.Read ) )
			{
				// The whole file is loaded into memory in one array, so files of 2 GB or more
				// cannot be held.
				m_bitmapData = new byte[ fs.Length ];
				// Only one Read call is made. If it returns fewer bytes than the file length, an
				// IOException is thrown.
				long lNumBytesRead = fs.Read( m_bitmapData, 0, m_bitmapData.Length );
				if ( lNumBytesRead != fs.Length )
				{
					throw new IOException( "Could not read entire bitmap file - " + ( fs.Length - lNumBytesRead ) + " bytes short on file " + filename );
				}
				
			} // using
		}

		/// <summary>
		/// Gets the bitmap built from the stored bitmap data by using the standard System.Drawing.Image method.
		/// </summary>
		/// <value>The Bitmap contained in this product</value>
		public Bitmap Bitmap
		{
			get
			{
				if ( null != m_bitmapData )
				{
					// The stream stays open because GDI+ needs it for the lifetime of the image.
					// Data that decodes to a non-Bitmap image, such as a metafile, throws
					// InvalidCastException on the cast.
					return ( Bitmap ) Image.FromStream( new MemoryStream( m_bitmapData ) );
				}
				else
				{
					return null;
				}
			}
		} // Bitmap

		/// <summary>
		/// Gets or sets the tag of this product.
		/// </summary>
		/// <value>The tag of this product</value>
		public string Tag
		{
			get
			{
				return m_tag;
			}
			set
			{
				m_tag = value;
			}
		} // Tag
		
		/// <summary>
		/// Gets or sets a reference to the tag's PropertyType.
		/// </summary>
		/// <value>The tag's PropertyType of this product</value>
		public PropertyType TagPropertyType
		{
			get
			{
				return m_tagPropType;
			}
			set
			{
				m_tagPropType = value;
			}
		} // TagPropertyType

		/// <summary>
		/// Displays the title of the product.
		/// </summary>
		/// <returns>The title</returns>
		public override string ToString()
		{
			// A product created without a title falls back to the type name.
			return (m_title != null) ? m_title : base.ToString();
		} // ToString
		
	} // Product
} // MediaMgr

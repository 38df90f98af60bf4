/*
 * Converts values between NullableTypes wrappers and the DBNull form used by ADO.NET, so data
 * access code can pass parameters out and read column values back. ConvertFromNullableType picks a
 * conversion from the runtime type of an outgoing value, and ConvertToNullableType picks one from
 * the declared target type of an incoming value. Guid.Empty is paired with DBNull, while strings
 * and byte arrays pair null with DBNull. Any type outside these cases throws DataAccessException.
 */
using System;
using log4net;
using NullableTypes;
using NullableTypes.HelperFunctions;

namespace Sony.RaldaVo.MediaMgr.DataAccess
{
	/// <summary>
	/// NullableHelper converts between 
	/// NullableTypes and the DBNull concept of null.
	/// </summary>
	public class NullableHelper
	{
		public static object ConvertFromNullableType (object value)
		{
			// A bare null becomes DBNull before any type check, whatever type the column was meant
			// to hold.
			if (value == null)
			{
				value = Convert.DBNull;
			}
			else
			{
				switch (value.GetType().FullName)
				{
					// Strings and byte arrays go to the database unchanged.
					case "System.Byte[]":
					case "System.String":
						break;
					case "NullableTypes.NullableDateTime":
						value = DBNullConvert.From((NullableDateTime)value);
						break;
					case "NullableTypes.NullableBoolean":
						value = DBNullConvert.From((NullableBoolean)value);
						break;
					case "NullableTypes.NullableDouble":
						value = DBNullConvert.From((NullableDouble)value);
						break;
					case "NullableTypes.NullableInt32":
						value = DBNullConvert.From((NullableInt32)value);
						break;
					case "NullableTypes.NullableInt64":
						value = DBNullConvert.From((NullableInt64)value);
						break;
					case "System.Guid":
						// Guid.Empty acts as the null marker for Guid columns;
						// ConvertToNullableType turns DBNull back into Guid.Empty.
						if ((Guid)value == Guid.Empty)
						{
							value=Convert.DBNull;
						}
						break;
					// Unlisted types throw here, including plain Int32 or DateTime values.
					default:
						throw (new DataAccessException("Unsupported nullable type " + value.GetType().FullName + "."));
				}
			}
			return (value);
		}

		public static object ConvertToNullableType(Type targetType, object value)
		{
		    // Dispatches on the target type, not on the value, because a value read from the
		    // database may be DBNull whatever the column type.
		    switch (targetType.FullName)
		    {
		        case "NullableTypes.NullableDateTime":
		            value=DBNullConvert.ToNullableDateTime(value);
		            break;
		        case "NullableTypes.NullableBoolean":
		            value=DBNullConvert.ToNullableBoolean(value);
		            break;
		        case "NullableTypes.NullableDouble":
		            value=DBNullConvert.ToNullableDouble(value);
		            break;
		        case "NullableTypes.NullableInt32":
		            value=DBNullConvert.ToNullableInt32(value);
		            break;
		        case "NullableTypes.NullableInt64":
		            value=DBNullConvert.ToNullableInt64(value);
		            break;
		        case "System.String":
		            // Convert.DBNull is the single DBNull instance, so this reference comparison
		            // detects a database null.
		            if (value == Convert.DBNull)
		            {
		                value = null;
		            }
		            break;
		        case "System.Byte[]":
		            if (value == Convert.DBNull)
		            {
		                value = null;
		            }
		            break;
		        case "System.Guid":
		            if (value == Convert.DBNull)
		            {
		                value=Guid.Empty;
		            }
		            break;
		        default:
		           throw (new DataAccessException("Unsupported nullable type " + targetType.FullName + "."));
		    }
		    return (value);
		}
	}
}

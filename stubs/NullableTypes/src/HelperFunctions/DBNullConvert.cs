// Stand-in for the NullableTypes library (nullable value structs used by part 015); own code.
using System;

namespace NullableTypes.HelperFunctions
{
    /// <summary>
    /// Converts between the nullable structs and database values, where null is DBNull.Value.
    /// </summary>
    public sealed class DBNullConvert
    {
        private DBNullConvert()
        {
        }

        private static bool IsDbNull(object value)
        {
            return value == null || value is DBNull;
        }

        public static object From(NullableInt32 x)
        {
            return x.IsNull ? (object)DBNull.Value : x.Value;
        }

        public static object From(NullableInt64 x)
        {
            return x.IsNull ? (object)DBNull.Value : x.Value;
        }

        public static object From(NullableDouble x)
        {
            return x.IsNull ? (object)DBNull.Value : x.Value;
        }

        public static object From(NullableDateTime x)
        {
            return x.IsNull ? (object)DBNull.Value : x.Value;
        }

        public static object From(NullableBoolean x)
        {
            return x.IsNull ? (object)DBNull.Value : x.Value;
        }

        public static NullableInt32 ToNullableInt32(object value)
        {
            if (IsDbNull(value)) return NullableInt32.Null;
            if (value is NullableInt32) return (NullableInt32)value;
            return new NullableInt32(Convert.ToInt32(value));
        }

        public static NullableInt64 ToNullableInt64(object value)
        {
            if (IsDbNull(value)) return NullableInt64.Null;
            if (value is NullableInt64) return (NullableInt64)value;
            return new NullableInt64(Convert.ToInt64(value));
        }

        public static NullableDouble ToNullableDouble(object value)
        {
            if (IsDbNull(value)) return NullableDouble.Null;
            if (value is NullableDouble) return (NullableDouble)value;
            return new NullableDouble(Convert.ToDouble(value));
        }

        public static NullableDateTime ToNullableDateTime(object value)
        {
            if (IsDbNull(value)) return NullableDateTime.Null;
            if (value is NullableDateTime) return (NullableDateTime)value;
            return new NullableDateTime(Convert.ToDateTime(value));
        }

        public static NullableBoolean ToNullableBoolean(object value)
        {
            if (IsDbNull(value)) return NullableBoolean.Null;
            if (value is NullableBoolean) return (NullableBoolean)value;
            return new NullableBoolean(Convert.ToBoolean(value));
        }
    }
}

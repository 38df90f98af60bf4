// Stand-in for the NullableTypes library (nullable value structs used by part 015); own code.
using System;

namespace NullableTypes
{
    /// <summary>A long value that may also be Null.</summary>
    [Serializable]
    public struct NullableInt64 : INullable, IComparable
    {
        private readonly long _value;
        private readonly bool _notNull;

        public static readonly NullableInt64 Null = new NullableInt64();

        public NullableInt64(long value)
        {
            _value = value;
            _notNull = true;
        }

        public bool IsNull
        {
            get { return !_notNull; }
        }

        public long Value
        {
            get
            {
                if (IsNull) throw new NullableNullValueException();
                return _value;
            }
        }

        public static implicit operator NullableInt64(long x)
        {
            return new NullableInt64(x);
        }

        public static explicit operator long(NullableInt64 x)
        {
            return x.Value;
        }

        public static implicit operator NullableInt64(NullableInt32 x)
        {
            return x.IsNull ? Null : new NullableInt64(x.Value);
        }

        public static NullableBoolean operator ==(NullableInt64 x, NullableInt64 y)
        {
            return (x.IsNull || y.IsNull) ? NullableBoolean.Null : new NullableBoolean(x._value == y._value);
        }

        public static NullableBoolean operator !=(NullableInt64 x, NullableInt64 y)
        {
            return !(x == y);
        }

        public static NullableBoolean operator <(NullableInt64 x, NullableInt64 y)
        {
            return (x.IsNull || y.IsNull) ? NullableBoolean.Null : new NullableBoolean(x._value < y._value);
        }

        public static NullableBoolean operator >(NullableInt64 x, NullableInt64 y)
        {
            return (x.IsNull || y.IsNull) ? NullableBoolean.Null : new NullableBoolean(x._value > y._value);
        }

        public static NullableBoolean operator <=(NullableInt64 x, NullableInt64 y)
        {
            return (x.IsNull || y.IsNull) ? NullableBoolean.Null : new NullableBoolean(x._value <= y._value);
        }

        public static NullableBoolean operator >=(NullableInt64 x, NullableInt64 y)
        {
            return (x.IsNull || y.IsNull) ? NullableBoolean.Null : new NullableBoolean(x._value >= y._value);
        }

        public static NullableInt64 operator +(NullableInt64 x, NullableInt64 y)
        {
            if (x.IsNull || y.IsNull) return Null;
            return new NullableInt64((long)(x._value + y._value));
        }

        public static NullableInt64 operator -(NullableInt64 x, NullableInt64 y)
        {
            if (x.IsNull || y.IsNull) return Null;
            return new NullableInt64((long)(x._value - y._value));
        }

        public static NullableInt64 operator *(NullableInt64 x, NullableInt64 y)
        {
            if (x.IsNull || y.IsNull) return Null;
            return new NullableInt64((long)(x._value * y._value));
        }

        public static NullableInt64 operator /(NullableInt64 x, NullableInt64 y)
        {
            if (x.IsNull || y.IsNull) return Null;
            return new NullableInt64((long)(x._value / y._value));
        }

        /// <summary>Null sorts before every value.</summary>
        public int CompareTo(object value)
        {
            if (value == null) return IsNull ? 0 : 1;
            if (!(value is NullableInt64)) throw new ArgumentException("value is not a NullableInt64");
            NullableInt64 other = (NullableInt64)value;
            if (IsNull) return other.IsNull ? 0 : -1;
            if (other.IsNull) return 1;
            return _value.CompareTo(other._value);
        }

        /// <summary>Two Nulls are equal here, unlike with the == operator.</summary>
        public override bool Equals(object value)
        {
            if (!(value is NullableInt64)) return false;
            NullableInt64 other = (NullableInt64)value;
            if (IsNull || other.IsNull) return IsNull && other.IsNull;
            return _value.Equals(other._value);
        }

        public override int GetHashCode()
        {
            return IsNull ? 0 : _value.GetHashCode();
        }

        public override string ToString()
        {
            return IsNull ? "Null" : _value.ToString();
        }

        public static NullableInt64 Parse(string s)
        {
            if (s == null || s == "Null") return Null;
            return new NullableInt64(long.Parse(s));
        }
    }
}

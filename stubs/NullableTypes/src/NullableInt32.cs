// Stand-in for the NullableTypes library (nullable value structs used by part 015); own code.
using System;

namespace NullableTypes
{
    /// <summary>A int value that may also be Null.</summary>
    [Serializable]
    public struct NullableInt32 : INullable, IComparable
    {
        private readonly int _value;
        private readonly bool _notNull;

        public static readonly NullableInt32 Null = new NullableInt32();

        public NullableInt32(int value)
        {
            _value = value;
            _notNull = true;
        }

        public bool IsNull
        {
            get { return !_notNull; }
        }

        public int Value
        {
            get
            {
                if (IsNull) throw new NullableNullValueException();
                return _value;
            }
        }

        public static implicit operator NullableInt32(int x)
        {
            return new NullableInt32(x);
        }

        public static explicit operator int(NullableInt32 x)
        {
            return x.Value;
        }

        public static explicit operator NullableInt32(NullableInt64 x)
        {
            return x.IsNull ? Null : new NullableInt32(checked((int)x.Value));
        }

        public static NullableBoolean operator ==(NullableInt32 x, NullableInt32 y)
        {
            return (x.IsNull || y.IsNull) ? NullableBoolean.Null : new NullableBoolean(x._value == y._value);
        }

        public static NullableBoolean operator !=(NullableInt32 x, NullableInt32 y)
        {
            return !(x == y);
        }

        public static NullableBoolean operator <(NullableInt32 x, NullableInt32 y)
        {
            return (x.IsNull || y.IsNull) ? NullableBoolean.Null : new NullableBoolean(x._value < y._value);
        }

        public static NullableBoolean operator >(NullableInt32 x, NullableInt32 y)
        {
            return (x.IsNull || y.IsNull) ? NullableBoolean.Null : new NullableBoolean(x._value > y._value);
        }

        public static NullableBoolean operator <=(NullableInt32 x, NullableInt32 y)
        {
            return (x.IsNull || y.IsNull) ? NullableBoolean.Null : new NullableBoolean(x._value <= y._value);
        }

        public static NullableBoolean operator >=(NullableInt32 x, NullableInt32 y)
        {
            return (x.IsNull || y.IsNull) ? NullableBoolean.Null : new NullableBoolean(x._value >= y._value);
        }

        public static NullableInt32 operator +(NullableInt32 x, NullableInt32 y)
        {
            if (x.IsNull || y.IsNull) return Null;
            return new NullableInt32((int)(x._value + y._value));
        }

        public static NullableInt32 operator -(NullableInt32 x, NullableInt32 y)
        {
            if (x.IsNull || y.IsNull) return Null;
            return new NullableInt32((int)(x._value - y._value));
        }

        public static NullableInt32 operator *(NullableInt32 x, NullableInt32 y)
        {
            if (x.IsNull || y.IsNull) return Null;
            return new NullableInt32((int)(x._value * y._value));
        }

        public static NullableInt32 operator /(NullableInt32 x, NullableInt32 y)
        {
            if (x.IsNull || y.IsNull) return Null;
            return new NullableInt32((int)(x._value / y._value));
        }

        /// <summary>Null sorts before every value.</summary>
        public int CompareTo(object value)
        {
            if (value == null) return IsNull ? 0 : 1;
            if (!(value is NullableInt32)) throw new ArgumentException("value is not a NullableInt32");
            NullableInt32 other = (NullableInt32)value;
            if (IsNull) return other.IsNull ? 0 : -1;
            if (other.IsNull) return 1;
            return _value.CompareTo(other._value);
        }

        /// <summary>Two Nulls are equal here, unlike with the == operator.</summary>
        public override bool Equals(object value)
        {
            if (!(value is NullableInt32)) return false;
            NullableInt32 other = (NullableInt32)value;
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

        public static NullableInt32 Parse(string s)
        {
            if (s == null || s == "Null") return Null;
            return new NullableInt32(int.Parse(s));
        }
    }
}

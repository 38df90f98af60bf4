// Stand-in for the NullableTypes library (nullable value structs used by part 015); own code.
using System;

namespace NullableTypes
{
    /// <summary>A DateTime value that may also be Null.</summary>
    [Serializable]
    public struct NullableDateTime : INullable, IComparable
    {
        private readonly DateTime _value;
        private readonly bool _notNull;

        public static readonly NullableDateTime Null = new NullableDateTime();

        public NullableDateTime(DateTime value)
        {
            _value = value;
            _notNull = true;
        }

        public bool IsNull
        {
            get { return !_notNull; }
        }

        public DateTime Value
        {
            get
            {
                if (IsNull) throw new NullableNullValueException();
                return _value;
            }
        }

        public static implicit operator NullableDateTime(DateTime x)
        {
            return new NullableDateTime(x);
        }

        public static explicit operator DateTime(NullableDateTime x)
        {
            return x.Value;
        }

        public static NullableBoolean operator ==(NullableDateTime x, NullableDateTime y)
        {
            return (x.IsNull || y.IsNull) ? NullableBoolean.Null : new NullableBoolean(x._value == y._value);
        }

        public static NullableBoolean operator !=(NullableDateTime x, NullableDateTime y)
        {
            return !(x == y);
        }

        public static NullableBoolean operator <(NullableDateTime x, NullableDateTime y)
        {
            return (x.IsNull || y.IsNull) ? NullableBoolean.Null : new NullableBoolean(x._value < y._value);
        }

        public static NullableBoolean operator >(NullableDateTime x, NullableDateTime y)
        {
            return (x.IsNull || y.IsNull) ? NullableBoolean.Null : new NullableBoolean(x._value > y._value);
        }

        public static NullableBoolean operator <=(NullableDateTime x, NullableDateTime y)
        {
            return (x.IsNull || y.IsNull) ? NullableBoolean.Null : new NullableBoolean(x._value <= y._value);
        }

        public static NullableBoolean operator >=(NullableDateTime x, NullableDateTime y)
        {
            return (x.IsNull || y.IsNull) ? NullableBoolean.Null : new NullableBoolean(x._value >= y._value);
        }

        /// <summary>Null sorts before every value.</summary>
        public int CompareTo(object value)
        {
            if (value == null) return IsNull ? 0 : 1;
            if (!(value is NullableDateTime)) throw new ArgumentException("value is not a NullableDateTime");
            NullableDateTime other = (NullableDateTime)value;
            if (IsNull) return other.IsNull ? 0 : -1;
            if (other.IsNull) return 1;
            return _value.CompareTo(other._value);
        }

        /// <summary>Two Nulls are equal here, unlike with the == operator.</summary>
        public override bool Equals(object value)
        {
            if (!(value is NullableDateTime)) return false;
            NullableDateTime other = (NullableDateTime)value;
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

        public static NullableDateTime Parse(string s)
        {
            if (s == null || s == "Null") return Null;
            return new NullableDateTime(DateTime.Parse(s));
        }
    }
}

// Stand-in for the NullableTypes library (nullable value structs used by part 015); own code.
using System;

namespace NullableTypes
{
    /// <summary>A double value that may also be Null.</summary>
    [Serializable]
    public struct NullableDouble : INullable, IComparable
    {
        private readonly double _value;
        private readonly bool _notNull;

        public static readonly NullableDouble Null = new NullableDouble();

        public NullableDouble(double value)
        {
            _value = value;
            _notNull = true;
        }

        public bool IsNull
        {
            get { return !_notNull; }
        }

        public double Value
        {
            get
            {
                if (IsNull) throw new NullableNullValueException();
                return _value;
            }
        }

        public static implicit operator NullableDouble(double x)
        {
            return new NullableDouble(x);
        }

        public static explicit operator double(NullableDouble x)
        {
            return x.Value;
        }

        public static implicit operator NullableDouble(NullableInt32 x)
        {
            return x.IsNull ? Null : new NullableDouble(x.Value);
        }

        public static implicit operator NullableDouble(NullableInt64 x)
        {
            return x.IsNull ? Null : new NullableDouble(x.Value);
        }

        public static NullableBoolean operator ==(NullableDouble x, NullableDouble y)
        {
            return (x.IsNull || y.IsNull) ? NullableBoolean.Null : new NullableBoolean(x._value == y._value);
        }

        public static NullableBoolean operator !=(NullableDouble x, NullableDouble y)
        {
            return !(x == y);
        }

        public static NullableBoolean operator <(NullableDouble x, NullableDouble y)
        {
            return (x.IsNull || y.IsNull) ? NullableBoolean.Null : new NullableBoolean(x._value < y._value);
        }

        public static NullableBoolean operator >(NullableDouble x, NullableDouble y)
        {
            return (x.IsNull || y.IsNull) ? NullableBoolean.Null : new NullableBoolean(x._value > y._value);
        }

        public static NullableBoolean operator <=(NullableDouble x, NullableDouble y)
        {
            return (x.IsNull || y.IsNull) ? NullableBoolean.Null : new NullableBoolean(x._value <= y._value);
        }

        public static NullableBoolean operator >=(NullableDouble x, NullableDouble y)
        {
            return (x.IsNull || y.IsNull) ? NullableBoolean.Null : new NullableBoolean(x._value >= y._value);
        }

        public static NullableDouble operator +(NullableDouble x, NullableDouble y)
        {
            if (x.IsNull || y.IsNull) return Null;
            return new NullableDouble((double)(x._value + y._value));
        }

        public static NullableDouble operator -(NullableDouble x, NullableDouble y)
        {
            if (x.IsNull || y.IsNull) return Null;
            return new NullableDouble((double)(x._value - y._value));
        }

        public static NullableDouble operator *(NullableDouble x, NullableDouble y)
        {
            if (x.IsNull || y.IsNull) return Null;
            return new NullableDouble((double)(x._value * y._value));
        }

        public static NullableDouble operator /(NullableDouble x, NullableDouble y)
        {
            if (x.IsNull || y.IsNull) return Null;
            return new NullableDouble((double)(x._value / y._value));
        }

        /// <summary>Null sorts before every value.</summary>
        public int CompareTo(object value)
        {
            if (value == null) return IsNull ? 0 : 1;
            if (!(value is NullableDouble)) throw new ArgumentException("value is not a NullableDouble");
            NullableDouble other = (NullableDouble)value;
            if (IsNull) return other.IsNull ? 0 : -1;
            if (other.IsNull) return 1;
            return _value.CompareTo(other._value);
        }

        /// <summary>Two Nulls are equal here, unlike with the == operator.</summary>
        public override bool Equals(object value)
        {
            if (!(value is NullableDouble)) return false;
            NullableDouble other = (NullableDouble)value;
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

        public static NullableDouble Parse(string s)
        {
            if (s == null || s == "Null") return Null;
            return new NullableDouble(double.Parse(s));
        }
    }
}

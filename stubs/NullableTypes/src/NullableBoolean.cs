// Stand-in for the NullableTypes library (nullable value structs used by part 015); own code.
using System;

namespace NullableTypes
{
    /// <summary>A three-valued boolean: True, False or Null.</summary>
    [Serializable]
    public struct NullableBoolean : INullable, IComparable
    {
        // 0 = Null, 1 = False, 2 = True
        private readonly byte _state;

        public static readonly NullableBoolean Null = new NullableBoolean();
        public static readonly NullableBoolean True = new NullableBoolean(true);
        public static readonly NullableBoolean False = new NullableBoolean(false);

        public NullableBoolean(bool value)
        {
            _state = value ? (byte)2 : (byte)1;
        }

        public NullableBoolean(int value)
            : this(value != 0)
        {
        }

        public bool IsNull
        {
            get { return _state == 0; }
        }

        public bool IsTrue
        {
            get { return _state == 2; }
        }

        public bool IsFalse
        {
            get { return _state == 1; }
        }

        public bool Value
        {
            get
            {
                if (IsNull) throw new NullableNullValueException();
                return IsTrue;
            }
        }

        public static implicit operator NullableBoolean(bool x)
        {
            return new NullableBoolean(x);
        }

        public static explicit operator bool(NullableBoolean x)
        {
            return x.Value;
        }

        public static bool operator true(NullableBoolean x)
        {
            return x.IsTrue;
        }

        public static bool operator false(NullableBoolean x)
        {
            return x.IsFalse;
        }

        public static NullableBoolean operator !(NullableBoolean x)
        {
            return x.IsNull ? Null : new NullableBoolean(!x.IsTrue);
        }

        /// <summary>False wins over Null; otherwise Null makes Null.</summary>
        public static NullableBoolean operator &(NullableBoolean x, NullableBoolean y)
        {
            if (x.IsFalse || y.IsFalse) return False;
            if (x.IsNull || y.IsNull) return Null;
            return True;
        }

        /// <summary>True wins over Null; otherwise Null makes Null.</summary>
        public static NullableBoolean operator |(NullableBoolean x, NullableBoolean y)
        {
            if (x.IsTrue || y.IsTrue) return True;
            if (x.IsNull || y.IsNull) return Null;
            return False;
        }

        public static NullableBoolean operator ==(NullableBoolean x, NullableBoolean y)
        {
            return (x.IsNull || y.IsNull) ? Null : new NullableBoolean(x._state == y._state);
        }

        public static NullableBoolean operator !=(NullableBoolean x, NullableBoolean y)
        {
            return !(x == y);
        }

        public int CompareTo(object value)
        {
            if (value == null) return IsNull ? 0 : 1;
            if (!(value is NullableBoolean)) throw new ArgumentException("value is not a NullableBoolean");
            return _state.CompareTo(((NullableBoolean)value)._state);
        }

        public override bool Equals(object value)
        {
            return value is NullableBoolean && ((NullableBoolean)value)._state == _state;
        }

        public override int GetHashCode()
        {
            return _state;
        }

        public override string ToString()
        {
            return IsNull ? "Null" : IsTrue.ToString();
        }

        public static NullableBoolean Parse(string s)
        {
            if (s == null || s == "Null") return Null;
            return new NullableBoolean(bool.Parse(s));
        }
    }
}

// Stand-in for the NullableTypes library (nullable value structs used by part 015); own code.
using System;

namespace NullableTypes
{
    /// <summary>A value that can be Null.</summary>
    public interface INullable
    {
        bool IsNull { get; }
    }

    /// <summary>Thrown when the Value of a Null instance is read.</summary>
    [Serializable]
    public class NullableNullValueException : InvalidOperationException
    {
        public NullableNullValueException()
            : base("Data is Null. This method or property cannot be called on Null values.")
        {
        }
    }
}

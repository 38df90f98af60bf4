/*
 * Row of values kept in a sorted list keyed by a double position, with hooks that subclasses
 * override to blend and compare values; the base versions do no blending.
 */
using System;
using System.Xml.Serialization;
using Sony.RaldaVo.TextGen.CorePrimitives;
namespace Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary
{
    /// <summary>
    /// XmlInclude lets XmlColorFloat values stored as object in Points be serialized.
    /// </summary>
    [XmlInclude(typeof(XmlColorFloat))]
    public class ObjectRow : IRow
    {
        private bool lockFirstPoint;
        /// <summary>
        /// Not serialized; it is only set by the constructor or by subclasses.
        /// </summary>
        [XmlIgnore]
        public bool LockFirstPointAtOrigin {
            get { return lockFirstPoint; }
            protected set { lockFirstPoint = value; }
        }
        public SerializableSortedList<double, Object> Points {
            get { return points; }
            set { points = value; }
        }
        /// <summary>
        /// Ignores value1 and t. Returns null for null, a clone for ICloneable values and the boxed
        /// value itself for value types, and throws for any other reference type.
        /// </summary>
        public virtual Object Interpolate(Object value0, Object value1, double t) {
            if (value0 == null) {
                return null;
            }
            if (value0 is ICloneable) {
                ICloneable cloneable = (ICloneable)value0;
                return cloneable.Clone();
            }
            else {
                if (value0.GetType().IsValueType) {
                    return value0;
                }
                else {
                    throw new NotImplementedException("Reference type objects that aren't cloneable must implement a custom interpolator");
                }
            }
        }
        /// <summary>
        /// Equivalence means CompareTo returns 0, and value0 must be IComparable.
        /// </summary>
        public virtual bool IsEquivalent(Object value0, Object value1) {
            if (value0 is IComparable) {
                IComparable iComparable = (IComparable)value0;
                int result = iComparable.CompareTo(value1);
                return result == 0;
            }
            throw new NotImplementedException("Objects that aren't IComparable must implement a custom equivalence test");
        }
        private SerializableSortedList<double, Object> points = new SerializableSortedList<double, Object>();
        public ObjectRow() {
        }
        public ObjectRow(bool lockFirstPoint) {
            this.lockFirstPoint = lockFirstPoint;
        }
    }
}

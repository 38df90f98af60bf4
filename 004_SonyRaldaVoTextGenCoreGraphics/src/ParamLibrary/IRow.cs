using System.Xml.Serialization;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary
{
    /// <summary>
    /// A row of points whose values can be interpolated.
    /// </summary>
    [XmlInclude(typeof(ObjectRow))]
    public interface IRow
    {
        bool LockFirstPointAtOrigin { get; }
        /// <summary>
        /// Points are keyed by position in a sorted list, so each position holds one value.
        /// </summary>
        SerializableSortedList<double, object> Points { get; set; }

        /// <summary>
        /// t is the fraction between value0 and value1.
        /// </summary>
        object Interpolate(object value0, object value1, double t);
        bool IsEquivalent(object value0, object value1);
    }
}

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
        /// t is the fraction between obj0 and obj1.
        /// </summary>
        object Interpolate(object obj0, object obj1, double t);
        bool IsEquivalent(object obj0, object obj1);
    }
}

/*
 * Declares the editing contract for a curve whose points are addressed by index. Points can be
 * added at a position, removed, moved or copied within bounds, and queried for position, value and
 * tangent display.
 */
using System.Xml.Serialization;

namespace Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary
{
    /// <summary>
    /// A curve whose points can be edited.
    /// </summary>
    [XmlInclude(typeof(ObjectRow))]
    public interface IEditableCurve
    {
        bool LockFirstPointAtOrigin { get; set; }
        int PointCount { get; }
        string ValueBinding { get; }
        string LeftControlBinding { get; }
        string RightControlBinding { get; }
        string LockedTangentBinding { get; }

        int AddPointAt(double position);
        void RemovePoint(int index);
        double PointPosition(int index);
        double PointValue(int index);
        object PointObject(int index);
        int IndexOfPoint(object point);
        /// <summary>
        /// MovePoint and CopyPoint take a point object rather than an index, and IndexOfPoint
        /// converts a point object back into an index.
        /// </summary>
        double MovePoint(object point, double position, bool constrainToNeighbors, double min, double max);
        double CopyPoint(object point, double newPosition, double min, double max);
        void QueryShowTangents(int index, out bool left, out bool right, out bool showAdjustment);
    }
}

using System;
using System.Xml.Serialization;
using System.Collections.Generic;

using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;
using Sony.RaldaVo.TextGen.CorePrimitives;



namespace Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary
{
    public class IRowHelper
    {
        public static IRow CreateRowContainer(Type type, bool lockFirstPoint)
        {
            if (type.Equals(typeof(XmlColorFloat)))
            {
                // use the special gradient editor row
                return new GradientRow(lockFirstPoint);
            }
            else if (type.IsEnum)
            {
                return new ObjectRow(lockFirstPoint);
            }

            // Types other than colours and enums get no row container, and callers receive null.
            return null;
        }


        /// <summary>
        /// Add a control point to the row at the given time - return null if it already exists
        /// </summary>
        /// <returns></returns>
        public static object AddPoint(IRow irow, double t)
        {
            // Keys within 1e-09 of t count as the same point.
            int index = Macro.FindIndexOf(irow.Points.Keys, t, 1e-09);

            if (index >= 0)
                return (null);

            object obj = GetValue(irow, t);
            irow.Points.Add(t, obj);

            return (obj);
        }


        /// <summary>
        /// Set the value of the control point at an exact time - create a new point if need be
        /// </summary>        
        public static void SetValue(IRow irow, object val, double t)
        {
            int index = Macro.FindIndexOf(irow.Points.Keys, t, 1e-09);

            if (index >= 0)
                irow.Points[irow.Points.Keys[index]] = val;
            else
                irow.Points.Add(t, val);
        }

        /// <summary>
        /// Return the value of itself within a narrow epsilon, otherwise return the interpolated value
        /// </summary>        
        public static object GetValue(IRow irow, double t)
        {
            if (irow.Points.ContainsKey(t))
            {
                // An exact key is still passed through Interpolate with t = 0 so the row produces
                // its value in its own way.
                return irow.Interpolate(irow.Points[t], irow.Points[t], 0.0);
            }
            else
            {
                KeyValuePair<double, object> prev = new KeyValuePair<double, object>(0.0, null);
                object result = null;

                foreach (KeyValuePair<double, object> pair in irow.Points)
                {
                    if (pair.Key > t)
                    {
                        // no key previous to this, use this key, otherwise start lerping between two keys
                        if (prev.Value == null)
                        {
                            result = irow.Interpolate(pair.Value, pair.Value, 0.0);
                            break;
                        }
                        else
                        {
                            // The fraction is taken within the bracketing pair; keys at 0.2 and
                            // 0.6 with t = 0.3 give 0.25.
                            double t0 = (t - prev.Key) / (pair.Key - prev.Key);
                            result = irow.Interpolate(prev.Value, pair.Value, t0);
                            break;
                        }
                    }
                    prev = pair;
                }

                // Past the last key, that key's value is held. If the row has no points,
                // Interpolate receives two nulls.
                if (result == null)
                    result = irow.Interpolate(prev.Value, prev.Value, 0);

                return result;
            }
        }


        /// <summary>
        /// Move a point from an original key position to another position. Locking the first point
        /// will cause the first point to not move
        /// </summary>
        /// <param name="key"></param>
        /// <param name="position"></param>
        /// <param name="constrainToNeighbors"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static double MovePoint(IRow irow, double key, double position, bool constrainToNeighbors, double min, double max)
        {
            int index = Macro.FindIndexOf(irow.Points.Keys, (double)key, 1e-09);
            if (index < 0)
                throw new Exception("point not found");

            // A locked first point stays at the origin and the move is ignored.
            if (index == 0 && irow.LockFirstPointAtOrigin)
                return 0.0;

            if (constrainToNeighbors)
            {
                // if not the first point, adjust the minimum
                if (index >= 1)
                    min = Math.Max(irow.Points.Keys[index - 1], min);

                // if not the last point, adjust the maximum
                if (index < irow.Points.Count - 1)
                    max = Math.Min(irow.Points.Keys[index + 1], max);
            }

            // remove it before reordering it in the list
            object p = irow.Points.Values[index];
            irow.Points.RemoveAt(index);

            position = Macro.bound(position, min + 1e-09, max - 1e-09);

            // Removal comes first so the point cannot collide with its own old key; stepping by
            // 1e-09 keeps keys unique.
            while (irow.Points.ContainsKey(position))
                position += 1e-09;

            irow.Points.Add(position, p);

            return (position);
        }
    }
}

/*
 * Holds a curve defined by TCBValue points in a list sorted by position. It evaluates dt by
 * locating the two keys around it and passing them, their outer neighbours and the key gaps to
 * TCBValue.Evaluate. Editing members address points either by index in that list or by the
 * TCBValue instance itself, so inserting or moving a point can shift the index of every later
 * point. ReverseLookup inverts the curve by scanning key pairs and bisecting with Evaluate.
 * InitialValue reads the first point but writes the point at position 0.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary
{
    public class Spline : Evaluator, IEditableCurve
    {
        public enum SplineType { CatmullRom, TCB };

        private SplineType type;				// 0=catmull-rom, 1=TCB
        private bool lockFirstPointAtOrigin = false;
        /// <summary>
        /// Keys are positions and values are the point objects. PointObject and AddPoint hand out
        /// the live instances, so editing their fields changes the curve directly.
        /// </summary>
        private SerializableSortedList<double, TCBValue> sortedList = new SerializableSortedList<double, TCBValue>();

        /// <summary>
        /// Creates the spline.
        /// </summary>
        /// <param name="type">The type.</param>
        public Spline(SplineType type)
        {
            this.type = type;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Spline"/> class.
        /// </summary>
        public Spline()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Spline"/> class.
        /// </summary>
        /// <param name="initialValue">The point placed at position 0.</param>
        /// <param name="lockAtOrigin">if set to <c>true</c> the first point is locked at the origin.</param>
        public Spline(TCBValue initialValue, bool lockAtOrigin)
            : this(SplineType.TCB)
        {
            this.AddValue(0, initialValue);
            lockFirstPointAtOrigin = lockAtOrigin;
        }

        [XmlAttribute("type")]
        public SplineType Type
        {
            get { return this.type; }
            set { this.type = value; }
        }

        public override string ToString()
        {
            return ResManager.GetDisplayString(typeof(Spline), "_Spline");
        }

        /// <summary>
        /// Adds the value.
        /// </summary>
        /// <param name="dt">The position.</param>
        /// <param name="val">The value.</param>
        public void AddValue(double dt, double val)
        {
            this.sortedList.Add(dt, new TCBValue(val, 0, 0, 0));
        }

        public void AddValue(double dt, double val, double tension, double continuity, double bias)
        {
            this.sortedList.Add(dt, new TCBValue(val, tension, continuity, bias));
        }

        public void AddValue(double dt, double val, double tension)
        {
            this.sortedList.Add(dt, new TCBValue(val, tension, 0, 0));
        }

        /// <summary>
        /// Adds the value.
        /// </summary>
        /// <param name="dt">The position.</param>
        /// <param name="tcb">The TCB value, which is copied.</param>
        public void AddValue(double dt, TCBValue tcb)
        {
            this.sortedList.Add(dt, tcb.Clone());
        }

        [XmlAttribute("lockfirstpoint")]
        public bool LockFirstPointAtOrigin
        {
            get
            {
                return lockFirstPointAtOrigin;
            }
            set
            {
                lockFirstPointAtOrigin = value;
            }
        }

        [XmlIgnoreAttribute]
        public int PointCount
        {
            get
            {
                return sortedList.Count;
            }
        }

        [XmlIgnore]
        public string ValueBinding
        {
            // Names the TCBValue property that holds a point's value. The other bindings are
            // empty, matching QueryShowTangents, which reports no tangents.
            get
            {
                return "Value";
            }
        }
        public string LeftControlBinding
        {
            get
            {
                return String.Empty;
            }
        }
        public string RightControlBinding
        {
            get
            {
                return String.Empty;
            }
        }

        public string LockedTangentBinding
        {
            get
            {
                return String.Empty;
            }
        }

        public int AddPointAt(double position)
        {
            // Macro.FindIndexOf looks for an existing key within PositionEpsilon of position, and
            // a negative result means there is none. A point is inserted only in that case, so two
            // calls at the same position return the same index.
            int index = Sony.RaldaVo.TextGen.CorePrimitives.Macro.FindIndexOf(this.sortedList.Keys, position, PositionEpsilon);
            if (index < 0)
            {
                TCBValue newTCB = new TCBValue();
                // The value is read from Evaluate before insertion, so the curve keeps that value
                // at this key, but neighbouring segments can change shape because their tangents
                // now use this point.
                newTCB.Value = Evaluate(position);
                newTCB.Tension = 0;
                newTCB.Continuity = 0;
                newTCB.Bias = 0;
                sortedList.Add(position, newTCB);
                // Insertion shifts indexes, so the new point's index is looked up again by its
                // exact key.
                index = this.sortedList.IndexOfKey(position);
            }
            return index;
        }

        public void RemovePoint(int index)
        {
            // A negative index, such as the one IndexOfPoint returns for an unknown point, is
            // ignored; any other index goes straight to RemoveAt.
            if (index >= 0)
                sortedList.RemoveAt(index);
        }

        public object PointObject(int index)
        {
            return sortedList.Values[index];
        }

        public double PointValue(int index)
        {
            return sortedList.Values[index].Value;
        }

        public double PointPosition(int index)
        {
            return sortedList.Keys[index];
        }

        public int IndexOfPoint(object point)
        {
            // TCBValue does not override Equals, so this matches the same instance rather than
            // another point with equal fields; −1 means not found.
            return ((IList<TCBValue>)sortedList.Values).IndexOf((TCBValue)point);
        }

        public double MovePoint(object pointObj, double position, bool constrainToNeighbors, double min, double max)
        {
            TCBValue val = (TCBValue)pointObj;
            int index = this.Points.IndexOfValue(val);
            if (index < 0) throw new Exception("point not found");
            if (this.Points.Keys[index] == position)
            {
                return position;
            }
            // Example: with neighbours at 0.2 and 0.6 and min 0, max 1, the range passed to
            // Macro.bound narrows to 0.2..0.6.
            if (constrainToNeighbors)
            {
                if (index >= 1)
                {
                    min = Math.Max(this.Points.Keys[index - 1], min);
                }
                if (index < this.Points.Count - 1)
                {
                    max = Math.Min(this.Points.Keys[index + 1], max);
                }
            }

            // The point is removed first so that its own old key does not count as taken in the
            // ContainsKey loop.
            this.Points.RemoveAt(index);
            position = Macro.bound(position, min + PositionEpsilon, max - PositionEpsilon);
            // Each pass adds PositionEpsilon until the key is free, so the position returned can
            // differ from the one requested, and callers must use the return value.
            while (this.Points.ContainsKey(position))
            {
                position += PositionEpsilon;
            }

            this.Points.Add(position, val);
            return position;
        }

        public double CopyPoint(object pointObj, double newPosition, double min, double max)
        {
            TCBValue val = (TCBValue)pointObj;
            TCBValue newVal = val.Clone();
            // MovePoint can only find the clone once it is in the list, so the clone is parked at
            // max + 1, outside the allowed range, and then moved into place without neighbour
            // limits.
            this.Points.Add(max + 1, newVal);
            return this.MovePoint(newVal, newPosition, false, min, max);
        }

        public void QueryShowTangents(int index, out bool left, out bool right, out bool showAdjustments)
        {
            // This curve has no tangent handles, so all three flags are always false.
            left = false;
            right = false;
            showAdjustments = false;
        }

        [XmlElement("points")]
        public SerializableSortedList<double, TCBValue> Points
        {
            get
            {
                return this.sortedList;
            }
            set
            {
                this.sortedList = value;
            }
        }

        public TCBValue AddPoint(double position)
        {
            int newIndex = this.AddPointAt(position);
            return this.sortedList.Values[newIndex];
        }

        /// <summary>
        /// Searches between two positions for the position whose value on the spline is within error of val.
        /// </summary>
        /// <param name="key0">The lower position.</param>
        /// <param name="key1">The upper position.</param>
        /// <param name="val">The value searched for.</param>
        /// <param name="error">The allowed error.</param>
        /// <returns>The position found, or key0 if val lies outside the range.</returns>
        private double BinarySearch(double key0, double key1, double val, double error)
        {
            // Each call halves [key0, key1] and evaluates the curve three times. The branch tests
            // assume the curve rises across the interval, so a value on a falling stretch, or one
            // equal to v0, ends at key0.
            double keyMid = (key0 + key1) / 2;

            double v0 = Evaluate(key0);
            double vmid = Evaluate(keyMid);
            double v1 = Evaluate(key1);

            if (Macro.IsWithinEpsilon(vmid, val, error))
            {
                return keyMid;
            }
            else if (val > v0 && val <= vmid)
            {
                return BinarySearch(key0, keyMid, val, error);
            }
            else if (val > vmid && val <= v1)
            {
                return BinarySearch(keyMid, key1, val, error);
            }
            return key0;
        }

        /// <summary>
        /// Reverses the lookup of the time(X) given the specified value(Y).
        /// </summary>
        /// <param name="valueOnSpline">The value.</param>
        /// <returns>The position of the value.</returns>
        public double ReverseLookup(double valueOnSpline)
        {
            // Needs at least one point, since an empty list makes count − 1 equal to −1. With a
            // single point the loop never runs and that point's position is returned.
            int count = this.sortedList.Count;
            TCBValue val1 = this.sortedList.Values[count - 1];
            double key1 = this.sortedList.Keys[count - 1];

            // optimize end case
            if (valueOnSpline == val1.Value)
            {
                return key1;
            }
            for (int loop = count - 2; loop >= 0; loop--)
            {
                // Pairs are checked from the last toward the first, so the latest matching
                // position wins. Only a pair whose first value is below the target and whose
                // second value is above it gets bisected; for points (0, 0) and (1, 10), a target
                // of 5 searches 0..1 with error 0.001.
                TCBValue val0 = this.sortedList.Values[loop];
                double key0 = this.sortedList.Keys[loop];

                // check for exact match
                if (val0.Value == valueOnSpline)
                {
                    return key0;
                }

                // if we found a pair of parameter values where the data value of one
                // is less than and the other is more than our search value, we have our spot
                if ((val0.Value < valueOnSpline) && (val1.Value > valueOnSpline))
                {
                    // see if we can do a binary search
                    return this.BinarySearch(key0, key1, valueOnSpline, 0.001);
                }
                val1 = val0;
                key1 = key0;
            }
            // If nothing matched, key1 now holds the first point's position.
            return key1;
        }

        [XmlIgnore]
        public override double InitialValue
		{
			get 
            {
                // Reads the point with the smallest position, which need not be at 0, whereas the
                // setter writes the point at exactly 0.
                if (this.sortedList.Count > 0)
                {
                    return this.sortedList.Values[0].Value;
                }
                return base.InitialValue; 
            }
			set 
            { 
                // The base value is always set. With no points, it is all the getter returns,
                // because no point is created for an empty curve.
                base.InitialValue = value;
                if (this.sortedList.Count > 0)
                {
                    TCBValue val;
                    if ( sortedList.TryGetValue(0, out val))
                    {
                        val.Value = value;
                        return;
                    }
                    // A point added here becomes the first point only if no key is negative. Any
                    // exception from AddValue is discarded, and the base value still stands.
                    try
                    {
                        // no point at 0 yet, add one
                        this.AddValue(0, value);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
		}


        public override double EvaluateInner(double dt)
        {
            int beginKeyIndex;
            double progress;
            // GetSegment returns the segment's first key as midKeyIndex and its second as
            // beginKeyIndex, as the gap Keys[begin] − Keys[mid] shows, plus progress within that
            // gap. A negative midKeyIndex makes the result 0.
            int midKeyIndex = Evaluator.GetSegment(this.sortedList, dt, out beginKeyIndex, out progress);
            if (midKeyIndex >= 0)
            {
                TCBValue val0 = this.sortedList.Values[midKeyIndex];
                // Without a second key the curve holds the first key's value.
                if (beginKeyIndex < 0)
                {
                    return val0.Value;
                }
                TCBValue val1 = this.sortedList.Values[beginKeyIndex];
                double d0 = val0.Value;
                double d1 = val1.Value;
                double dn = this.sortedList.Keys[beginKeyIndex] - this.sortedList.Keys[midKeyIndex];
                double d0n, d1n;

                // At an end of the list the outer value stays the segment's own, and the missing
                // gap becomes dn, giving a tangent factor of 1. With keys 0, 1, 3 and 4 and dt in
                // 1..3, dn = 2 and d0n = d1n = 1, so both tangents are scaled by 2·2/(1 + 2) =
                // 4/3.
                if (midKeyIndex > 0)
                {
                    TCBValue midV0 = this.sortedList.Values[midKeyIndex - 1];
                    d0 = midV0.Value;
                    d0n = this.sortedList.Keys[midKeyIndex] - this.sortedList.Keys[midKeyIndex - 1];
                }
                else
                    d0n = dn;

                if ((beginKeyIndex + 1) < this.sortedList.Count)
                {
                    TCBValue val2 = this.sortedList.Values[beginKeyIndex + 1];
                    d1 = val2.Value;
                    d1n = this.sortedList.Keys[beginKeyIndex + 1] - this.sortedList.Keys[beginKeyIndex];
                }
                else
                    d1n = dn;

                return TCBValue.Evaluate(d0, val0, val1, d1, progress, d0n, dn, d1n);
            }
            return 0;
        }

    }
}

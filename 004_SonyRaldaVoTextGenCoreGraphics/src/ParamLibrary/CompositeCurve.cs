using System;
using System.Xml.Serialization;
using Sony.RaldaVo.TextGen.CorePrimitives;


namespace Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary
{
	/// <summary>
	/// A curve made of control values whose segments are tangent based.
	/// The point accessors pull the positions from the ordered list.
	/// </summary>
	public class CompositeCurve : Evaluator, IEditableCurve 
	{
		// curve locking
		private bool lockFirstPointAtOrigin = false;
		
		// values
		private SerializableSortedList<double,ControlValue> sortedList = new SerializableSortedList<double,ControlValue>();



		/// <summary>
		/// Holds no points; InitialValue then falls back to the base until a point is added.
		/// </summary>
		public CompositeCurve()
		{
		}

		public CompositeCurve(ControlValue initialValue, bool lockAtOrigin) : this()
		{
			// first point
			this.AddValue(0.0, (ControlValue) initialValue.Clone() );
			lockFirstPointAtOrigin = lockAtOrigin;
		}

		public override string ToString() 
		{
			return ResManager.GetDisplayString(typeof(Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary.CompositeCurve), "_Composite_Curve");
		}

		// all values must be added through these methods
		public void AddValue(double dt, double val) 
		{
			ControlValue val2 = new ControlValue(); // adding a simple value to a composite curve
			val2.Value = val;
			this.AddValue(dt, val2);
		}

		public void AddValue(double dt, ControlValue value) 
		{
			this.sortedList.Add(dt, value);
		}

		[XmlAttributeAttribute("lockfirstpoint")]
		public bool LockFirstPointAtOrigin
		{
			get { return this.lockFirstPointAtOrigin; }
			set { this.lockFirstPointAtOrigin = value; }
		}


		#region IEditableCurve Members

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public int PointCount
		{
			get
			{
				return sortedList.Count;
			}
		}
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public string ValueBinding
		{
			get { return "Value"; }
		}
		public string LeftControlBinding
		{
			get { return "Incoming"; }
		}
		public string RightControlBinding
		{
			get { return "Outgoing"; }
		}
		public string LockedTangentBinding
		{
			get { return "LockedTangents"; }
		}

		public int AddPointAt(double position)
		{
			// An existing key within PositionEpsilon of the position counts as a match, so no
			// near-duplicate key is added and that key's index is returned.
			int index = Macro.FindIndexOf(sortedList.Keys, position, PositionEpsilon);
			if (index < 0)
			{
				ControlValue val = new ControlValue();
				// The value is read from the curve before insertion so that adding a point leaves
				// the curve's shape at that position unchanged.
				val.Value = this.Evaluate(position);
				this.AddValue(position, val);
				index = sortedList.IndexOfKey(position);

				// The new point takes the segment type of the point on its left; a new first point
				// keeps the ControlValue default.
				if (index > 0)
				{
					ControlValue leftValue = sortedList.Values[index-1];
					val.Type = leftValue.Type;
				}
			}
			return index;
		}
		public void RemovePoint(int index)
		{
			if (index >= 0)
				sortedList.RemoveAt(index);
		}
		public object PointObject(int index)
		{
			return sortedList.Values[index] as object;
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
			return sortedList.IndexOfValue( (ControlValue) point);
		}
		public double MovePoint(Object pointObj, double position, bool constrainToNeighbors, double min, double max)
		{
			ControlValue point = (ControlValue) pointObj;
			
			int index = this.Points.IndexOfValue(point);
			
			if (index < 0)
				throw new Exception("point not found");
			
			// Returning here leaves the list untouched when the point is dropped where it already
			// sits.
			if ( this.Points.Keys[index] == position )
				return (position);
			
			if (constrainToNeighbors)
			{
				// if not the first point, adjust the minimum
				if (index >= 1)
					min = Math.Max( this.Points.Keys[index-1], min );
			
				// if not the last point, adjust the maximum
				if (index < this.Points.Count - 1)
					max = Math.Min( this.Points.Keys[index+1], max );
			}

			// remove it before reordering it in the list
			this.Points.RemoveAt(index);

			// bound the input position.
			position = Macro.bound(position, min+PositionEpsilon, max-PositionEpsilon);

			// Removal comes first so the point cannot collide with its own old key; stepping by
			// PositionEpsilon then keeps keys unique, since the sorted list rejects duplicate
			// keys.
			while (this.Points.ContainsKey(position))
				position += PositionEpsilon;

			this.AddValue(position, point);
			return (position);
		}
		public double CopyPoint(Object pointObj, double newPosition, double min, double max)
		{
			ControlValue point = (ControlValue) pointObj;

			ControlValue newPoint = (ControlValue) point.Clone();
			// A key of max+1 is above every allowed position, so the clone has a unique temporary
			// key until MovePoint bounds it back into range.
			this.Points.Add( max+1, newPoint );	// need  new entry with unique key
			return this.MovePoint(newPoint, newPosition, false, min, max);
		}

		public void QueryShowTangents(int index, out bool left, out bool right, out bool showAdjustments)
		{
			left = false;
			right = false;
			showAdjustments = false;		

			ControlValue val = sortedList.Values[index];

			// show tangents only on adjustable or split-adjustable segments.
			if (val.Type == ControlValue.SegmentType.Adjustable ||
				val.Type == ControlValue.SegmentType.SplitAdjustable)
			{
				// is there are control on the left side?
				if (index != 0)
				{
					// A left handle is shown only when the previous segment uses tangents, which
					// includes Linear, whose tangents are derived.
					ControlValue valLeft = sortedList.Values[index-1];
					if (valLeft.Type == ControlValue.SegmentType.Adjustable ||
						valLeft.Type == ControlValue.SegmentType.SplitAdjustable ||
						valLeft.Type == ControlValue.SegmentType.Linear) 
					{
						left = true;
					}
				}

				// is there control on the right side?
				if (index != sortedList.Count - 1)
				{
					right = true;
				}

				showAdjustments = true;
			}			
		}
		#endregion

		[XmlElement("points")]
		public SerializableSortedList<double,ControlValue> Points
		{
			set { this.sortedList = value; }
			get { return this.sortedList; }
		}

		public ControlValue AddPoint(double position) 
		{
			int index = this.AddPointAt(position);
			return this.sortedList.Values[index];
		}

		[XmlIgnoreAttribute()]
		public override double InitialValue
		{
			set
			{
				base.InitialValue = value;

				if (sortedList.Count > 0)
				{
					// A key below PositionEpsilon is treated as the time-zero point and updated in
					// place rather than duplicated.
					if (sortedList.Keys[0] < PositionEpsilon)
					{
						// there is a first entry, update it's value and don't add anything.
						ControlValue item = sortedList.Values[0];
						item.Value = value;
					}
					else
					{
						// just add this value at time 0
						this.AddValue(0.0, value);
					}
				}
			}
			get
			{
				// get the first value
				if (sortedList.Count > 0)
					return sortedList.Values[0].Value;

				// nothing has been initialized, return the base
				return (base.InitialValue);
			}
		}


		private void GetSegmentArgs(int ix, int ixNext, out double d0, out double d3, out double n0, out double n, out double n1)
		{
			d0 = sortedList.Values[ix].Value;
			d3 = sortedList.Values[ixNext].Value;
			n = sortedList.Keys[ixNext] - sortedList.Keys[ix];

			// d0 and d3 are replaced by the outer neighbours' values when they exist; at either
			// end the segment's own value and length stand in, so n0 or n1 equals n.
			if (ix > 0)
			{
				ControlValue prev = sortedList.Values[ix-1];
				d0 = prev.Value;
				n0 = sortedList.Keys[ix] - sortedList.Keys[ix-1];
			}
			else
			{
				n0 = n;
			}
			
			if (ixNext + 1 < sortedList.Count)
			{
				ControlValue next = sortedList.Values[ixNext+1];
				d3 = next.Value;
				n1 = sortedList.Keys[ixNext+1] - sortedList.Keys[ixNext];
			}
			else
			{
				n1 = n;
			}
		}

		// calculates the tangents with respect to a segment
		public void GetTangents(int segment, out double t0, out double t1, bool normalize)
		{
			// The last point starts no segment, so both tangents are zero.
			if (segment != sortedList.Count - 1)
			{
				ControlValue val0 = sortedList.Values[segment];
				ControlValue val1 = sortedList.Values[segment+1];

				double d0, d3, d, n0, n, n1;
				GetSegmentArgs(segment, segment+1, out d0, out d3, out n0, out n, out n1);
				ControlValue.GetTangents(d0, val0, val1,  d3, n0, n, n1,  out t0, out t1, normalize);
			}
			else
			{
				// last sample
				t0 = 0.0;
				t1 = 0.0;
			}
		}

		public void GetTangents(ControlValue controlPt, out double incoming, out double outgoing)
		{
			if (controlPt.Type == ControlValue.SegmentType.Adjustable || controlPt.Type == ControlValue.SegmentType.SplitAdjustable)
			{
				incoming = controlPt.Incoming; outgoing = controlPt.Outgoing;
			}
			else if (controlPt.Type == ControlValue.SegmentType.Linear)
			{
				int ix = sortedList.IndexOfValue(controlPt);
				double t0, t1;

				this.GetTangents(ix, out t0, out t1, false);
				outgoing = t0;
				// The first point has no incoming segment, so it mirrors its outgoing tangent.
				if (ix == 0)
				{
					incoming = outgoing;
				}
				else
				{
					this.GetTangents(ix-1, out t0, out t1, false);
					// The incoming tangent comes from the previous segment's end tangent, negated
					// to point back along the curve.
					incoming = -t1;
				}
			}
			else
			{
				incoming = 0;
				outgoing = 0;
			}
		}

		// evaluate inner is given an abstract time (0 to 1.0)
		public override double EvaluateInner(double dt)
		{
			int ix; double tremaining;
			int segment = GetSegment<ControlValue>(this.sortedList, dt, out ix, out tremaining);

			if (segment >= 0)
			{
				ControlValue val = sortedList.Values[segment];
				
				// A negative next index means dt lies outside all segments, so the nearest point's
				// value is held.
				if (ix < 0)
					return val.Value; // outside range of all segments - just return value

				ControlValue nextVal = sortedList.Values[ix];

				if (val.Type == ControlValue.SegmentType.Auto
					|| val.Type == ControlValue.SegmentType.Adjustable
					|| val.Type == ControlValue.SegmentType.SplitAdjustable)
				{
					double d0, d3, t0, t1, n0, n, n1;

					this.GetSegmentArgs(segment, ix, out d0, out d3, out n0, out n, out n1);
					return ControlValue.Evaluate( d0, val, nextVal, d3, tremaining, n0, n, n1);
					
				}
				else 
				{
					// use the simple
					return ControlValue.EvaluateSimple( val, nextVal, tremaining);
				}
			}
			// Only reached when GetSegment finds no segment, as with an empty list.
			return 0;
		}

		/// <summary>
		/// This function finds the start and end points and chooses the first point that falls in that range.
		/// </summary>
		/// <param name="start"></param>
		/// <param name="end"></param>
		/// <param name="position"></param>
		/// <returns></returns>
		public override bool GetControlPointPosition(double start, double end, ref double position)
		{
			foreach (double key in sortedList.Keys)
			{
				double point = (double) key;

				// Returns the first key in ascending order within PositionEpsilon of the range,
				// not the closest one.
				if (point >= start - PositionEpsilon && point <= end + PositionEpsilon)
				{
					position = point;	// save it off.
					return (true);
				}
			}
			return (false);
		}
	}
}

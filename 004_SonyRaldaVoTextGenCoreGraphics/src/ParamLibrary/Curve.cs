using System;
using System.Xml.Serialization;

using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary
{
	/// <summary>
	/// This is an object layer above the BezierCurve interface
	/// </summary>
	public class Curve : Evaluator, IEditableCurve  
	{
		// curve locking
		private bool lockFirstPointAtOrigin = false;
		
		// values
		private SerializableSortedList<double,BezierValue> sortedList = new SerializableSortedList<double,BezierValue>();



		#region constructors
		public Curve()
		{
		}

		public Curve(BezierValue bzPt, bool lockAtOrigin) : this()
		{
			// first point
            sortedList.Add(0.0, bzPt);
			lockFirstPointAtOrigin = lockAtOrigin;
		}
		#endregion

		public override string ToString() 
		{
			return ("Curve");
		}

		// all values must be added through these methods
		public void AddValue(double dt, BezierValue bzPt) 
		{
			this.sortedList.Add(dt, bzPt);
		}

		[XmlAttributeAttribute("lockfirstpoint")]
		public bool LockFirstPointAtOrigin 
		{
			set { this.lockFirstPointAtOrigin = value; }
			get { return(this.lockFirstPointAtOrigin); }
		}

		#region IEditableCurve Members

		[XmlIgnoreAttribute()]
		public int PointCount
		{
			get
			{
				return sortedList.Count;
			}
		}
		[XmlIgnoreAttribute()]
		public string ValueBinding
		{
			get { return "Value"; }
		}
		public string LeftControlBinding 
		{
			get { return "LeftControl"; }
		}
		public string RightControlBinding 
		{
			get { return "RightControl"; }
		}
		public string LockedTangentBinding
		{
			get { return string.Empty; }
		}

		public int AddPointAt(double position)
		{
			int index = Macro.FindIndexOf(sortedList.Keys, position, PositionEpsilon);
			if (index < 0)
			{
				BezierValue val = new BezierValue();
				val.Value = this.Evaluate(position);
				val.LeftControl = val.RightControl = 0.0;

				// A new point has zero controls, so it flattens the curve's slope at that
				// position.
				sortedList.Add(position, val);
				index = sortedList.IndexOfKey(position);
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

		// this method finds the index of a point given the point object
		public int IndexOfPoint(object point)
		{
			return sortedList.IndexOfValue( (BezierValue) point);
		}
		public double MovePoint(Object pointObj, double position, bool constrainToNeighbors, double min, double max)
		{
			BezierValue point = (BezierValue) pointObj;

			int index = this.Points.IndexOfValue(point);

			if (index < 0)
				throw new Exception("point not found");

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

			// Removal comes first so the point cannot collide with its own old key; stepping keeps
			// keys unique for the sorted list.
			while (this.Points.ContainsKey(position))
				position += PositionEpsilon;

			this.Points.Add(position, point);

			return (position);
		}

		public double CopyPoint(Object pointObj, double newPosition, double min, double max)
		{
			BezierValue point = (BezierValue) pointObj;

			BezierValue newPoint = point.Clone();
			// max+1 sits beyond every allowed position, so the temporary key is unique until
			// MovePoint places the copy.
			this.Points.Add( max+1, newPoint );	// need  new entry with unique key
			return this.MovePoint(newPoint, newPosition, false, min, max);
		}

		// returns whether adjustment handles are present
		public void QueryShowTangents(int index, out bool left, out bool right, out bool showAdjustments)
		{
			// This curve never shows tangent handles in the editor.
			left = false;
			right = false;
			showAdjustments = false;
		}

		#endregion

		[XmlElementAttribute("points")]
		public SerializableSortedList<double,BezierValue> Points
		{
			set { this.sortedList = value; }
			get { return(this.sortedList); }
		}

		public BezierValue AddPoint(double position) 
		{
			int index = this.AddPointAt(position);
	
			return this.sortedList.Values[index];
		}

		// evaluate inner is given an abstract time (0 to 1.0)
		public override double EvaluateInner(double dt)
		{
            int ixNext; double tremaining;
			int segment = Evaluator.GetSegment<BezierValue>(this.sortedList, dt, out ixNext, out tremaining);

			if (segment >= 0)
			{
				BezierValue val = sortedList.Values[segment];
				
				if (ixNext < 0)
					return (val.Value  * this.Level); // outside range of all segments - just return value

				BezierValue nextVal = sortedList.Values[ixNext];

				double d1 = sortedList.Keys[segment];
				double d2 = sortedList.Keys[ixNext];

				double d0 = val.Value;
				// Stored controls are offsets from their point's value; for example, a value of 2
				// with a RightControl of 0.5 gives an absolute control of 2.5.
				double ctl1 = d0 + val.RightControl;
				double ctl2 = nextVal.Value + nextVal.LeftControl;


				{
					//Work out the polynomial
					return (BezierValue.Evaluate(d0, ctl1, ctl2, nextVal.Value, tremaining) * this.Level);
				}
			}
			return (0.0);
		}

	}

}

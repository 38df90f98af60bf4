/*
 * Models a text path as a chain of cubic Bezier segments, each built from one BezierPoint's value
 * and right handle plus the next point's left handle and value. CalculateDistanceMaps must run
 * before PathValueFromPosition. It samples each segment into a table of cumulative chord length
 * against t, stored on the segment's first point, so a distance along the path can be turned back
 * into a point and tangent. Hit testing maps a screen point into path space and recursively halves
 * segments until they are flat enough to treat as straight lines. Insert then splits a segment at
 * a hit's t to add a node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Drawing2D = System.Drawing.Drawing2D;
using System.Xml.Serialization;
using System.ComponentModel;
                
using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;

namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary.MetaText
{
	/// <summary>
	/// One node of the path. x and y each carry a value plus left and right handle coordinates, and
	/// the mapping caches the arc-length table for the segment that starts at this node.
	/// </summary>
	public class BezierPoint : ICloneable
	{
		private BezierValue x;
		private BezierValue y;
		private bool lockedHandles = true;
		private SegmentMap mapping = new SegmentMap();

		/// <summary>
		/// Arc-length table for one segment: Map holds ascending (distance, t) pairs, and Distance
		/// holds the summed chord length of the whole segment.
		/// </summary>
		public class SegmentMap
		{

			public double Distance;
			public List<KeyValuePair<double,double>> Map;

			// make a distance-from-t mapping

			public void CalculateMap(BezierPoint bzPt, BezierPoint bzPtNext, int subdivisions)
			{
				// Builds the table onto bzPt rather than this instance; an existing list is
				// cleared and reused instead of being reallocated.
				if (bzPt.Mapping.Map == null)
					bzPt.Mapping.Map = new List<KeyValuePair<double, double>>(subdivisions+1);
				else
					bzPt.Mapping.Map.Clear();

				double distance = 0;
				double x = bzPt.X.Value;
				double y = bzPt.Y.Value;
				double t = 0;

				// go through spline, capturing distance-t pairs
				for (int i = 0; i<subdivisions; i++)
				{
					bzPt.Mapping.Map.Add(new KeyValuePair<double, double>(distance, t));
					double nextT = (double)(i+1) / (double)subdivisions;
					double xN = BezierValue.Evaluate(bzPt.X.Value, bzPt.X.RightControl, bzPtNext.X.LeftControl, bzPtNext.X.Value, nextT);
					double yN = BezierValue.Evaluate(bzPt.Y.Value, bzPt.Y.RightControl, bzPtNext.Y.LeftControl, bzPtNext.Y.Value, nextT);
					distance += Math.Sqrt((xN-x)*(xN-x)+(yN-y)*(yN-y));
					x = xN;
					y = yN;
					t = nextT;
				}

				bzPt.Mapping.Map.Add(new KeyValuePair<double, double>(distance, 1));
				bzPt.Mapping.Distance = distance;
			}

			/// <summary>
			/// Recursive search over count entries from ix for the entry whose key is at or below
			/// value while the next key is above it; a single remaining entry is returned
			/// unchecked. Example: keys 0, 2, 5, 9 with value 6 give midIx 2, and 5 ≤ 6 &lt; 9, so
			/// 2.
			/// </summary>
			private int BinarySearch(List<KeyValuePair<double, double>> list, int ix, int count, double value)
			{
				int midIx = ix + count/2;

				if (count == 1)
					return midIx; // good enough

				int idx = midIx + 1;
				double t = list[midIx].Key;
				
				// check if we're in our lane - either bigger that current or smaller than next
				if ((value >= t) && (idx < list.Count) && (value < list[idx].Key))
					return midIx;


				// The left half ends before midIx; the right half starts at midIx itself, so the
				// middle entry stays a candidate.
				if (t > value)
					return BinarySearch(list, ix, midIx - ix, value);
				else if (idx > 0)
					return BinarySearch(list, midIx, ix + count - midIx, value);
				else
					return -1; // no t found?!?!?!
			}

			// get the relative T from the distance around the curve

			public double TFromDistance(double distance)
			{
				// Keeps distance within 0..Distance so it falls inside the table's key range
				// before searching.
				distance = Macro.bound(distance, 0, Distance);

				int ix = BinarySearch(Map, 0, Map.Count, distance);

				if (ix >= 0 && ix < (Map.Count-1))
				{
					// interpolate values for better precision
					KeyValuePair<double, double> mapping = Map[ix];
					KeyValuePair<double, double> nextMapping = Map[ix+1];
					// Blends the two sampled t values by how far distance lies between their keys:
					// keys 2 and 5 with distance 3.5 give the fraction (3.5−2)/(5−2) = 0.5.
					return Macro.Lerp(mapping.Value, nextMapping.Value, (distance - mapping.Key) / (nextMapping.Key - mapping.Key));
				}
				else if (ix >= 0)
				{
					// The last entry has no successor to interpolate with, so its own t is used.
					return Map[ix].Value;
				}
				else
				{
					return 1;
				}
			}
		
		}

		public BezierValue X {get{return this.x;}
								set{this.x=value;}}

		/// <summary>
		/// Center, Left and Right pair the x and y coordinates of the value and each handle into
		/// points.
		/// </summary>
		public PointD Center {get{return PointD.FromXY(this.x.Value, this.y.Value);}}

		public PointD Left {get{return PointD.FromXY(this.x.LeftControl, this.y.LeftControl);}}

		public PointD Right {get{return PointD.FromXY(this.x.RightControl, this.y.RightControl);}}

		public BezierValue Y {get{return this.y;}
								set{this.y=value;}}

		/// <summary>
		/// Serialized as the "locked" attribute; with DefaultValue(true), XmlSerializer omits it
		/// when it is true.
		/// </summary>
		[XmlAttribute("locked")]
		[DefaultValue(true)]
		public bool LockedHandles {get{return this.lockedHandles;}
										set{this.lockedHandles=value;}}

		/// <summary>
		/// Not serialized, so the table is empty after loading until CalculateMap runs again.
		/// </summary>
		[XmlIgnore]
		public SegmentMap Mapping{get{return mapping;}}

		public BezierPoint(BezierValue x, BezierValue y, bool lockedHandles)
		{
			this.x = x;
			this.y = y;
			this.lockedHandles = lockedHandles;
		}

		/// <summary>
		/// Used by XmlSerializer; x and y stay null until their setters run.
		/// </summary>
		public BezierPoint()
		{
		}

		/// <summary>
		/// Copies both coordinate sets, but the clone gets a fresh, empty SegmentMap rather than
		/// this node's table.
		/// </summary>
		public BezierPoint Clone()
		{
			return new BezierPoint(this.x.Clone(), this.y.Clone(), this.lockedHandles);
		}
		object ICloneable.Clone()
		{
			return this.Clone();
		}


		/// <summary>
		/// Moves the value and both handles together. When relativeTranslation is false, x and y
		/// are a target position and are first turned into an offset: a node at (10,5) sent to
		/// (12,5) shifts everything by (2,0).
		/// </summary>
		public void Translate(double x, double y, bool relativeTranslation)
		{

			if (!relativeTranslation)
			{
				x -= this.x.Value;
				y -= this.y.Value;
			}

			this.x.Value += x;
			this.x.LeftControl += x;
			this.x.RightControl += x;

			this.y.Value += y;
			this.y.LeftControl += y;
			this.y.RightControl += y;
		}

		public static PointD Evaluate(BezierPoint bzPt, BezierPoint bzPtNext, double t)
		{
			double x = BezierValue.Evaluate(bzPt.X.Value, 
											bzPt.X.RightControl, 
											bzPtNext.X.LeftControl, 
											bzPtNext.X.Value, t);
			double y = BezierValue.Evaluate(bzPt.Y.Value, 
											bzPt.Y.RightControl, 
											bzPtNext.Y.LeftControl, 
											bzPtNext.Y.Value, t);
			return new PointD(x,y);
		}

		public static PointD Evaluate(BezierPoint bzPt, BezierPoint bzPtNext, double t, out PointD derivative)
		{
			PointD result = Evaluate(bzPt, bzPtNext, t);

			// derivative calculation - split derivative calc into 3 components for x/y
			double b0 = 3.0*(bzPt.x.RightControl - bzPt.x.Value);
			double b1 = 3.0*(bzPtNext.x.LeftControl - bzPt.x.RightControl);
			double b2 = 3.0*(bzPtNext.x.Value - bzPtNext.x.LeftControl);
			double c0 = 3.0*(bzPt.y.RightControl - bzPt.y.Value);
			double c1 = 3.0*(bzPtNext.y.LeftControl - bzPt.y.RightControl);
			double c2 = 3.0*(bzPtNext.y.Value - bzPtNext.y.LeftControl);
			double dx = BezierValue.EvaluateQuad(b0, b1, b2, t);
			double dy = BezierValue.EvaluateQuad(c0, c1, c2, t);
			derivative = new PointD(dx, dy);
			return result;
		}

		/// <summary>
		/// Creates the node at t between the two points through BezierValue.Split on each axis; the
		/// new node always has locked handles.
		/// </summary>
		public static BezierPoint Split(BezierPoint bzPt0, BezierPoint bzPt1, double t)
		{
			BezierValue x = BezierValue.Split(bzPt0.x, bzPt1.x, t);
			BezierValue y = BezierValue.Split(bzPt0.y, bzPt1.y, t);

			return new BezierPoint(x, y, true);
		}

		/// <summary>
		/// Projects pt onto the segment, clamps the parameter to 0..1 and returns the distance to
		/// that nearest point. A squared length under 1e-7 is treated as a single point with t 0.
		/// Example: segment (0,0)–(10,0) and pt (4,3) give t 0.4, length 10 and distance 3.
		/// </summary>
		private static double SegmentDistance(PointD seg0, PointD seg1, PointD pt, out double t, out double segmentLength)
		{
			PointD vec = seg1 - seg0;
			double lenSq = vec.X*vec.X + vec.Y*vec.Y;

			if (lenSq < 0.0000001)
			{
				t = 0.0;
			}
			else
			{
				t = ((pt.X-seg0.X)*vec.X + (pt.Y-seg0.Y)*vec.Y)/lenSq;
				t = Macro.bound(t, 0.0, 1.0);
			}	

			segmentLength = Math.Sqrt(lenSq);

			return pt.DistanceTo(PointD.FromXY((1.0-t)*seg0.X+t*seg1.X,(1.0-t)*seg0.Y+t*seg1.Y));
		}

		/// <summary>
		/// Range spanned along one axis by the segment's four control coordinates.
		/// </summary>
		private static void GetMinMax(BezierValue bz0, BezierValue bz1, out double min, out double max)
		{
			min = bz0.RightControl;
			max = bz0.RightControl;

			min = Math.Min(min, bz0.Value);
			max = Math.Max(max, bz0.Value);

			min = Math.Min(min, bz1.LeftControl);
			max = Math.Max(max, bz1.LeftControl);

			min = Math.Min(min, bz1.Value);
			max = Math.Max(max, bz1.Value);
		}

		/// <summary>
		/// Tests the axis-aligned box around the four control points, grown by slop. A cubic never
		/// leaves its control points' hull, so a point outside this box is farther than slop from
		/// the curve.
		/// </summary>
		private static bool IsInsideConvexHull(BezierPoint bzPt0, BezierPoint bzPt1, PointD pt, double slop)
		{
			double xMin, xMax;
			GetMinMax(bzPt0.x, bzPt1.x, out xMin, out xMax);
			double yMin, yMax;
			GetMinMax(bzPt0.y, bzPt1.y, out yMin, out yMax);

			xMin -= slop;
			yMin -= slop;
			xMax += slop;
			yMax += slop;

			return pt.X >= xMin && pt.X <= xMax && pt.Y >= yMin && pt.Y <= yMax;
		}

		/// <summary>
		/// Flatness test: 3·P1 − 2·P0 − P3 is zero when P1 lies one third of the way along the
		/// chord, and likewise for P2 from the far end. The larger squared deviation per axis is
		/// summed and compared with (4·tolerance)²; tolerance 0.5 allows a sum of 4.
		/// </summary>
		private static bool IsFlat(BezierPoint bzPt0, BezierPoint bzPt1, double tolerance)
		{
			tolerance *= 4.0;
			tolerance *= tolerance;

		
			double d3x = bzPt0.x.RightControl*3.0 - bzPt0.x.Value*2.0 - bzPt1.x.Value;
			double d3y = bzPt0.y.RightControl*3.0 - bzPt0.y.Value*2.0 - bzPt1.y.Value;

			double d4x = bzPt1.x.LeftControl*3.0 - bzPt1.x.Value*2.0 - bzPt0.x.Value;
			double d4y = bzPt1.y.LeftControl*3.0 - bzPt1.y.Value*2.0 - bzPt0.y.Value;

			return (Math.Max(d3x*d3x, d4x*d4x) + Math.Max(d3y*d3y, d4y*d4y)) <= tolerance; 
		}

		// adapted from "Intersection of a Point and Bezier Curve"
		public static double GetIntersection(BezierPoint bzPt0, BezierPoint bzPt1, PointD pt, double slop, double flatness, double tstart, double tlength, out double T)
		{
			// Returns the distance from pt to this piece and, through T, where the nearest point
			// lies on the whole original segment. tstart and tlength give the t range this piece
			// covers; after two halvings, a piece may span 0.25 to 0.5. A point outside the box
			// returns Double.MaxValue with T = tstart.
			if (IsInsideConvexHull(bzPt0, bzPt1, pt, slop))
			{
				if (IsFlat(bzPt0, bzPt1, flatness))
				{
					double t; // split point
					double segmentLength;
					double distance = SegmentDistance(bzPt0.Center, bzPt1.Center, pt, out t, out segmentLength);

					// calculate T-value
					bzPt0.mapping.CalculateMap(bzPt0, bzPt1, Math.Max(10, (int)(segmentLength/0.01)));

					// Converts the chord fraction into a length along the piece, then uses a table
					// sampled about every 0.01 units (at least 10 samples) to turn that length
					// into curve t. The table is written onto the cloned bzPt0, leaving the path's
					// own tables untouched.
					t = bzPt0.mapping.TFromDistance(t*segmentLength);
					// Maps the local t into the original segment: tstart 0.5, tlength 0.25 and
					// local t 0.4 give T 0.6.
					double finalT = tstart + tlength*t;

					T = finalT;
					return distance;
				}
				else
				{
					// Halves the piece and searches both halves on clones, each covering half the
					// t range. The nearer half wins, and a tie goes to the second half.
					BezierPoint mid = Split(bzPt0, bzPt1, 0.5);
					double lenDiv2 = tlength / 2.0;
					double t1;
					double d1 = GetIntersection(bzPt0.Clone(), mid.Clone(), pt, slop, flatness, tstart, lenDiv2, out t1);
					double t2;
					double d2 = GetIntersection(mid.Clone(), bzPt1.Clone(), pt, slop, flatness, tstart + lenDiv2, lenDiv2, out t2);
				
					if (d1 < d2)
					{
						T = t1;
						return d1;
					}
					else
					{
						T = t2;
						return d2;
					}
				}
			}
			else
			{
				T = tstart;
				return Double.MaxValue;
			}
		}

		public static double Hittest(BezierPoint bzPt0, BezierPoint bzPt1, PointD pt, double slop, double flatness, out double T)
		{
			// hittest is a destructive algorithm, so we clone before using
			return GetIntersection(bzPt0.Clone(), bzPt1.Clone(), pt, slop, flatness, 0.0, 1.0, out T);
		}
	}

	/// <summary>
	/// Ordered nodes where each consecutive pair forms one segment, so n points give n−1 segments.
	/// </summary>
	public class MetaTextPath 
	{
		private double position;
		private double tolerance;
		private bool enabled;

		/// <summary>
		/// Total length, which stays 0 until CalculateDistanceMaps runs.
		/// </summary>
		private double distance;
		private List<BezierPoint> points = new List<BezierPoint>();

		private bool wrap;

		public MetaTextPath(double tolerance)
		{
			this.tolerance = tolerance;
		}

		public MetaTextPath() : this(0.25)
		{
		}

		public MetaTextPath(bool createDefaultPath) : this()
		{
			// Two-node path built from a size of 18, with handle offsets of 0.3 × size, which is
			// 5.4.
			if (createDefaultPath)
			{
				double size = 18.0;
				points.Add(new BezierPoint(
									new BezierValue(0, 0, size*0.3), 
									new BezierValue(0, 0, -size*0.3), true)
							);

				points.Add(new BezierPoint(
									new BezierValue(size, size - size*0.3, 0), 
									new BezierValue(0, size*0.3, 0), true)
							);
			}
		}

		[XmlAttribute("enabled")]
		public bool Enabled{get{return this.enabled;}
							set{this.enabled=value;}}

		[XmlAttribute("position")]
		[DefaultValue(0.0)]
		[Display("_Position_on_path", 0)]
		[Number(minVal:-3, maxVal:3, step:0)]
		public double NormalizedPositionOnPath{get{return this.position;}
								set{this.position=value;}}

		public List<BezierPoint> Points{get{return this.points;}}

		[XmlAttribute("wrap")]
		[DefaultValue(false)]
		[Display("_Wrap_around", 1)]
		public bool WrapAround{get{return this.wrap;}
							set{this.wrap=value;}}

		public double Distance { get { return this.distance; } }

		/// <summary>
		/// Adds one cubic per consecutive node pair with coordinates cast to float; fewer than two
		/// nodes give an empty path.
		/// </summary>
		public System.Drawing.Drawing2D.GraphicsPath CreateGraphicsPath()
		{
			Drawing2D.GraphicsPath path = new Drawing2D.GraphicsPath();

			int ptCount = points.Count;

			for (int i = 1; i<ptCount; i++)
			{
				BezierPoint ptPrev = points[i-1];
				BezierPoint pt = points[i];

				path.AddBezier(  (float)ptPrev.X.Value, (float)ptPrev.Y.Value,
								(float)ptPrev.X.RightControl, (float)ptPrev.Y.RightControl,
								(float)pt.X.LeftControl, (float)pt.Y.LeftControl,
								(float)pt.X.Value, (float)pt.Y.Value);
			}

			return path;
		}

		/// <summary>
		/// Samples each segment 1000 times and stores the sum. The last node starts no segment, so
		/// its table is left as it was; rerun this after editing points.
		/// </summary>
		public void CalculateDistanceMaps()
		{
			double totalDistance = 0.0;
			for (int i = 0; i < points.Count-1; i++)
			{
				BezierPoint pt = points[i];
				BezierPoint ptNext = points[i+1];

				// distance maps to t get pretty slow once we get to about 1000.. yeah.
				pt.Mapping.CalculateMap(pt, ptNext, 1000); 
	
				totalDistance += pt.Mapping.Distance;
			}

			this.distance = totalDistance; // store total
		}

		/// <summary>
		/// position is a length along the path in the same units as Distance, and the path needs at
		/// least two nodes. Before the start or past the end, the point is extended straight along
		/// the end tangent; otherwise segments are walked, summing lengths until one contains
		/// position.
		/// </summary>
		public PointD PathValueFromPosition(double position, out PointD derivative)
		{
			// this is 100% wrong when on wrap calls, but good enough for our purposes

			if (this.wrap)
			{
				// With Distance 100, position −30 gives −30 % 100 = −30, which is raised to 70.
				position %= distance;
				if (position < 0.0)
					position += distance;
			}

			if (position < 0) // handle negative position
			{
				// The tangent is normalised to unit length, and because position is negative,
				// adding it times position goes backwards: −5 lands 5 units before the start. The
				// returned derivative stays unnormalised.
				PointD p0 = BezierPoint.Evaluate(points[0], points[1], 0.0, out derivative);
				PointD d = derivative;
				d /= d.Magnitude;
				return p0 + d*position;
			}
			else if (position >= distance)
			{
				PointD p0 = BezierPoint.Evaluate(points[points.Count-2], points[points.Count-1], 1.0, out derivative);
				PointD d = derivative;
				d /= d.Magnitude;
				return p0 + d*(position-distance);
			}
			else // good-ol index into path
			{
				double totalDistance = 0.0;
				for (int i = 0; i < points.Count-1; i++)
				{
					BezierPoint pt = points[i];
				
					if ((position >= totalDistance) && (position < totalDistance + pt.Mapping.Distance))
					{
						double pointT = pt.Mapping.TFromDistance(position - totalDistance);
						return BezierPoint.Evaluate(pt, points[i+1], pointT, out derivative);
					}

					totalDistance += pt.Mapping.Distance;
				}

				// Reached only if no segment's range contains position; returns the origin with a
				// zero derivative.
				derivative = new PointD(0, 0);
				return new PointD(0, 0);
			}
		}

		/// <summary>
		/// Segment i runs from points[i] to points[i+1]; T is the parameter within that segment.
		/// </summary>
		public class Hit
		{
			public readonly PointD Position;
			public readonly int Segment;
			public readonly double T;

			public Hit(PointD position, int segment, double t)
			{
				this.Position = position;
				this.Segment = segment;
				this.T = t;
			}
		}

		/// <summary>
		/// x and y are in the space mtx maps to. The inverse brings the point into path space, the
		/// inflation radius becomes slop, and the length of 2 transformed units becomes the
		/// flatness limit. A segment closer than the current slop replaces the result and shrinks
		/// slop, so the nearest segment wins; the result is null if none is within reach.
		/// </summary>
		public Hit Hittest(Matrix2D mtx, double x, double y, double inflation)
		{
			Matrix2D inverse = mtx.Clone();
			inverse.Invert();
			PointD ptInverse = inverse.TransformPoint(new PointD(x,y));

			Hit result = null;

			double t;
			PointD inflateVec = inverse.TransformVector(new PointD(0, inflation));
			double slop = inflateVec.Magnitude;
			double flatness = inverse.TransformVector(new PointD(0, 2)).Magnitude;

			for (int i = 0; i < points.Count-1; i++)		
			{
				BezierPoint pt0 = points[i];
				BezierPoint pt1 = points[i+1];

				double distance = BezierPoint.Hittest(pt0, pt1, ptInverse, slop, flatness, out t);
				if (distance < slop)
				{
					PointD position = BezierPoint.Evaluate(pt0, pt1, t);
					result = new Hit(position, i, t);
					slop = distance;
				}
			}

			return result;		
		}
										 

		/// <summary>
		/// Removes by reference; neighbouring distance tables are not recalculated here.
		/// </summary>
		public void Delete(BezierPoint bzPoint)
		{
			this.points.Remove(bzPoint);
		}

		/// <summary>
		/// Places the split node between the hit segment's ends. Distance tables are not refreshed
		/// here, so CalculateDistanceMaps must run again before PathValueFromPosition.
		/// </summary>
		public BezierPoint Insert(Hit hit)
		{
			BezierPoint pt = BezierPoint.Split(points[hit.Segment], points[hit.Segment+1], hit.T);
			this.points.Insert(hit.Segment+1, pt);
			return pt;
		}
	}
}

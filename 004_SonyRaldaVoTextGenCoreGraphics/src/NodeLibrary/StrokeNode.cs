/*
 * Stores stylus samples keyed by timestamp and smooths them into a chain of cubic Bezier segments.
 * The node then draws them either as a round-capped pen line or as a filled ribbon whose width
 * varies with pressure. Samples pass through PreProcessSamples, which drops near-duplicates, then
 * GenerateBezierPath, which builds tangents with GenerateDerivative, then GenerateSamplesPath,
 * which builds the GDI+ path. In Pen style, the path is flattened into device space and
 * GenerateTessellatedStroke builds quads whose width comes from GetPressure. GetPressure reads the
 * Pressure evaluator when one is set, and otherwise interpolates the raw sample pressures.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;
using System.Collections.Generic;

using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics;
using Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;

namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary
{
	public class StrokeNode : Node
	{
		ShapeNodeStyle style = new ShapeNodeStyle();
		double strokeWidth = 0.03;

		bool   showHandles;
		bool 	 showTessellation;
		StrokeStyleType strokeStyle = StrokeStyleType.Pen;

		#region Constructor
		
		public StrokeNode()
		{
			// Drawing happens only through the Draw event inherited from Node; no draw method is
			// called directly.
			Draw +=new DrawHandler(StrokeNode_Draw);

		}
		
		#endregion
		
		[XmlElement("style")]
		public ShapeNodeStyle Style {
			get { 
				return style;
			}
			set {
				style = value;
			}
		}

		[XmlAttribute("strokeWidth")]
		public double StrokeWidth {
			get {
				return strokeWidth;
			}
			set {
				strokeWidth = value;		
			}
		}
		
    /// <summary>
    /// Not serialized. Once set, GetPressure reads widths from this evaluator instead of from the
    /// raw samples. Assigning null throws ArgumentException.
    /// </summary>
    [XmlIgnore]
    public Evaluator Pressure {
      get { 
		    return pressure;
 		  }
  		set {
			  if (value == null) {
			    throw new ArgumentException("null pressure evaluator");		    
            }
			  pressure = value;
		  }
		
    }
		
		/// <summary>
		/// Turns the sample pressures into a Curve keyed by normalized time. For keys 2 and 2.5,
		/// the span 0.5 is raised to 1, so the keys land at 0 and 0.5. With no samples, an empty
		/// curve is still assigned.
		/// </summary>
		public void BakeInPressure() {
			
			Curve pressureCurve = new Curve();
			if (samples.Count > 0) {
			double tmin, tmax, range;
			tmin = samples.Keys[0];
			tmax = samples.Keys[samples.Count-1];

			range = tmax - tmin;

			// The floor of 1 also prevents a division by zero when there is a single sample and
			// the span is 0.
			range = Math.Max(range, 1);			
			
			for (int i = 0; i < samples.Count; i++) {
				StylusSample s = (StylusSample)(samples.Values[i]);
				double t = samples.Keys[i];


				BezierValue segment = new BezierValue(s.Pressure, 0, 0);
				pressureCurve.AddValue((t - tmin) / range, segment);
			
				}
			}
			
			this.Pressure = pressureCurve;
		}
	
		/// <summary>
		/// Static counters shared by every StrokeNode instance, updated only in AddRawSample.
		/// </summary>
		private static int added = 0;
		private static int dupe = 0;

		/// <summary>
		/// Keys are timestamps, kept sorted and unique by SortedList.
		/// </summary>
		SortedList<double, StylusSample> samples = new SortedList<double, StylusSample>();
		
		Evaluator pressure;
		
	  [XmlIgnore]
      public SortedList<double, StylusSample> RawSamples {
        get {
		  return samples;
 		}
 		set {
		  samples = value;		    
        }
		
      }
		
		
	  /// <summary>
	  /// This is the serialization view of the samples. The getter returns copies whose _Timestamp
	  /// comes from the list key, and returns null when the list is empty. The setter rebuilds the
	  /// list keyed by each _Timestamp, and SortedList.Add throws on a repeated timestamp.
	  /// </summary>
	  [XmlElement("samples", IsNullable=true)]
      public StylusSample[] _samples {
	      get {
		  if (samples.Count > 0) {
		
		   StylusSample[] array = new StylusSample[samples.Count];
		   
		   for (int i = 0; i < samples.Count; i++) {
			StylusSample s = samples.Values[i];
			double t = (double)(samples.Keys[i]);
			
			array[i] = new StylusSample(s.Pos.X, s.Pos.Y, s.Pressure);
			array[i]._Timestamp = t;
			}
			return array;
		  }
		  
		  return null;
		}
		set {
			samples.Clear();
			if (value != null) {
			foreach (StylusSample sample in value) {
			   samples.Add(sample._Timestamp, sample);
			   }
			}
		}
      }
      
      /// <summary>
      /// Both the path and the tested points are scaled by 50, which keeps the test consistent.
      /// CloseFigure makes the area between the stroke's two ends count as inside. Returns true at
      /// the first point that hits, and false when the path is empty.
      /// </summary>
      public bool Contains(PointF[] pts) {
		ArrayList list = GenerateBezierPath();
		
		bool visible = false;
		
		using (GraphicsPath path = GenerateSamplesPath(list, 50)) {
		path.CloseFigure();
		
		foreach (PointF p in pts) {
		PointF scaledPt = new PointF((float)(50 * p.X), (float)(50*p.Y));
		if (path.IsVisible(scaledPt)) {
		visible = true;
		break;
		}
		}
		}
		
		return visible;
      }

      /// <summary>
      /// A sample with the same timestamp is removed first, so a repeated dt replaces the old
      /// sample instead of throwing as SortedList.Add would.
      /// </summary>
      public void AddRawSample(double dt, StylusSample sample) {
		int i = samples.IndexOfKey(dt);
		if (i >= 0) {
		samples.RemoveAt(i);
		dupe++;
		}

		added++;
		
		samples.Add(dt, sample);
      }

      
	  [XmlAttribute("showhandles")]
      public bool ShowHandles {
	      get {
		  return showHandles;
		}
		set {
		  showHandles = value;
		}
      }

	  [XmlAttribute("showtessellation")]
      public bool ShowTessellation {
	      get {
		  return showTessellation;
		}
		set {
		  showTessellation = value;
		}
      }
		[XmlElement("strokestyle")]
      public StrokeStyleType StrokeStyle {
	      get {
		  return strokeStyle;
		}
		set {
		  strokeStyle = value;
		}
      }
      
      /// <summary>
      /// Deep copy. StylusSample.Clone does not copy _Timestamp, but each clone keeps its timing
      /// through the list key.
      /// </summary>
      public SortedList<double, StylusSample> CloneSamples() {
		SortedList<double, StylusSample> list = new SortedList<double, StylusSample>(samples.Count);
		for (int i = 0; i < samples.Count; i++) {
			double timestamp = samples.Keys[i];
			StylusSample sample = samples.Values[i];
			
			list.Add(timestamp, sample.Clone());
			}
		
		return list;
      }
      
      
      /// <summary>
      /// Length of each control arm as a fraction of the segment length; for a segment 0.4 long,
      /// the arms are 0.1.
      /// </summary>
      const double tangentScale = 0.25;
      /// <summary>
      /// Applies a scaling operation to the stroke
      /// </summary>
      /// <param name="xscale">x scaling factor</param>
      /// <param name="yscale">y scaling factor</param>
      public void ScaleStroke(double xscale, double yscale) {
		
		// Pos is read, scaled and written back, so this works whether PointD is a value type or a
		// reference type. StrokeWidth is not scaled.
		foreach (StylusSample s in samples.Values) {
		PointD p = s.Pos;
		p.Scale(xscale, yscale);
		s.Pos = p;
		}
      }

      /// <summary>
      /// The tangent at an endpoint is the difference to its single neighbour. At an interior point
      /// it is the difference of the unit vectors toward the next and previous samples. For (0,0),
      /// (1,0), (2,0), the unit vectors at (1,0) are (-1,0) and (1,0), giving (2,0). The result is
      /// then resized to length scale. A zero result, or a neighbour within 1e-5, yields a zero
      /// arm.
      /// </summary>
      PointD GenerateDerivative(ArrayList samples, int ix, double scale) {
		int n = samples.Count;
		
		if (n < 2) {
		throw new Exception("We need at least two samples");
		}
		
		PointD result = PointD.FromXY(0,0);
		
		if (ix == 0) {
		StylusSample s0 = (StylusSample)(samples[0]);
		StylusSample s1 = (StylusSample)(samples[1]);

		result = (s1.Pos - s0.Pos);
		}
		else if (ix == n-1) {
		StylusSample s0 = (StylusSample)(samples[ix]);
		StylusSample s1 = (StylusSample)(samples[ix-1]);

		result = (s0.Pos - s1.Pos);		
		}
		else {
		StylusSample sample0 = (StylusSample)(samples[ix-1]);
		StylusSample sample1 = (StylusSample)(samples[ix]);
		StylusSample sample2 = (StylusSample)(samples[ix+1]);
		
		PointD p1, p2;
		
		p1 	= sample0.Pos - sample1.Pos;
		p2 	= sample2.Pos - sample1.Pos;
		
		double m1, m2;
		m1 = p1.Magnitude;
		m2 = p2.Magnitude;

		// normalize
		if (m1 > 1e-5 && m2 > 1e-5)
		{
		  p1 /= m1;
		  p2 /= m2;

		  result = p2 - p1;
		}
		}

		double magnitude = result.Magnitude;
		if (magnitude > 1e-6) {
		result *= (scale / magnitude);
		}
		else {
		result = PointD.FromXY(0, 0);

		}

		return result;
      }

	  /// <summary>
	  /// Preprocessing to avoid using points that are too close to each other. 
	  /// Verify that the minimum segment length is at least epsilon, within
	  /// which we avoid taking into account the endpoint.
	  /// </summary>
	  /// <returns>validated ArrayList of samples</returns>
	  ArrayList PreProcessSamples(SortedList<double, StylusSample> samples) {
		ArrayList list = new ArrayList();
		
		if (samples.Count > 1) {
		list.Add(samples.Values[0]);
		
		// The first kept sample also comes up in this loop, but it equals the last kept one and is
		// skipped. With fewer than two samples the list stays empty, so nothing is drawn.
		foreach (StylusSample s in samples.Values) {
		StylusSample last = (StylusSample)(list[list.Count-1]);

		// points too close to the last one are skipped
		if (!Macro.IsWithinEpsilon(last.Pos.X, s.Pos.X, epsilon) ||
		    !Macro.IsWithinEpsilon(last.Pos.Y, s.Pos.Y, epsilon))
		{
		  list.Add(s);
		}
		}
		}
		
		return list;
	  }
	  
	  /// <summary>
	  /// Builds one segment per consecutive pair of kept samples. Both arms are sized from that
	  /// segment's own length, and the control points are p0+d0 and p1-d1, so the curve leaves and
	  /// enters each sample along its tangent.
	  /// </summary>
	  ArrayList GenerateBezierPath() {
		ArrayList keptSamples = PreProcessSamples(samples);
		
		ArrayList segments = new ArrayList();
		
		for (int ix = 0; ix < keptSamples.Count - 1; ix++) {
		StylusSample p0 = (StylusSample)(keptSamples[ix]);
		StylusSample p1 = (StylusSample)(keptSamples[ix + 1]);
		
		PointD diff = p0.Pos - p1.Pos;
		
		double scale = diff.Magnitude * tangentScale;
		
		PointD d0 = GenerateDerivative(keptSamples, ix, scale);
		PointD d1 = GenerateDerivative(keptSamples, ix + 1, scale);
		
		BezierSegment segment = new BezierSegment(p0, p0.Pos+d0, p1.Pos-d1, p1);
		segments.Add(segment);
		}
		
		return segments;
	  }

	  /// <summary>
	  /// Multiplies every coordinate by scale. The caller owns the returned path and must dispose
	  /// it.
	  /// </summary>
	  GraphicsPath GenerateSamplesPath(ArrayList bzPath, double scale) {
		GraphicsPath gp = new GraphicsPath(FillMode.Winding);

		foreach (BezierSegment segment in bzPath) {
		gp.AddBezier(
		  (float)(segment.s0.Pos.X * scale), 
		  (float)(segment.s0.Pos.Y * scale), 
 		  (float)(segment.s0C.X * scale), 
		  (float)(segment.s0C.Y * scale), 
		  (float)(segment.s1C.X * scale), 
		  (float)(segment.s1C.Y * scale), 
		  (float)(segment.s1.Pos.X * scale), 
		  (float)(segment.s1.Pos.Y * scale));
		}

		return gp;
	  }

	  /// <summary>
	  /// For each segment, adds a circle at its start point, plus a line and a circle for each
	  /// control point. The end of one segment is the start of the next, so only the stroke's final
	  /// endpoint gets no circle.
	  /// </summary>
	  GraphicsPath GenerateHandles(ArrayList bzPath, float radius) {
	  GraphicsPath path = new GraphicsPath();

	  foreach (BezierSegment segment in bzPath) {
	  path.StartFigure();

	  path.AddEllipse(
		   (float)(segment.s0.Pos.X - radius), 
		   (float)(segment.s0.Pos.Y - radius),
		   (float)(radius * 2), 
		   (float)(radius * 2)
		   );
	  path.StartFigure();
	  
	  path.AddLine( 
		   (float)(segment.s0.Pos.X), 
		   (float)(segment.s0.Pos.Y),
		   (float)(segment.s0C.X), 
		   (float)(segment.s0C.Y)
		   );
		   
		   
		   
	  path.AddEllipse(
		   (float)(segment.s0C.X - radius), 
		   (float)(segment.s0C.Y - radius),
		   (float)(radius * 2), 
		   (float)(radius * 2)
		   );

	  path.StartFigure();		   

	  path.AddLine( 
		   (float)(segment.s1.Pos.X), 
		   (float)(segment.s1.Pos.Y),
		   (float)(segment.s1C.X), 
		   (float)(segment.s1C.Y)
		   );

	  path.AddEllipse(
		   (float)(segment.s1C.X - radius), 
		   (float)(segment.s1C.Y - radius),
		   (float)(radius * 2), 
		   (float)(radius * 2)
		   );
	  }
	  
	  return path;
	  }
	  
	  /// <summary>
	  /// Returns the unit vector from pt0 to pt1. It throws when the points are closer than
	  /// epsilon, which GetValidatedSegments rules out beforehand.
	  /// </summary>
	  PointF UnitSegment(PointF pt0, PointF pt1) {
	  double dx = pt1.X - pt0.X;
	  double dy = pt1.Y - pt0.Y;

	  double dist = Math.Sqrt(dx * dx + dy * dy);
	  
	  // lame numerical exception
	  if (dist < epsilon) {
	  throw new Exception("numerical exception in the partitioning algorithm");
	  }
	  
	  return new PointF((float)(dx/dist), (float)(dy/dist));
	  }
	  
	  /// <summary>
	  /// Takes the tangent at index and rotates it 90 degrees, then scales each axis. A tangent
	  /// (1,0) with scales 2 gives (0,2). The last point reuses the direction of its incoming
	  /// segment, and at least two points are needed.
	  /// </summary>
	  PointF SegmentNormal(PointF[] pts, int index, float xscale, float yscale) {
	  int c = pts.Length;
	  PointF unTangent;
	  
	  if (index == 0 || index == c-1) {
	  unTangent = (index == 0 ? 
	    this.UnitSegment(pts[1], pts[0]) : 
	    UnitSegment(pts[index], pts[index-1]));
	  }
	  else {
	  unTangent = UnitSegment(pts[index+1], pts[index]);
	  }
	 
	 return new PointF(-unTangent.Y * xscale, unTangent.X * yscale);
	  }
	  
   	 
	  const double epsilon = 1e-6;

	  /// <summary>
	  /// Keeps only points more than epsilon from the last kept one. A path with fewer than two
	  /// points gives an empty array.
	  /// </summary>
	  PointF[] GetValidatedSegments(GraphicsPath segmentedPath) {
		ArrayList list = new ArrayList();
		
		if (segmentedPath.PointCount > 1) {
		PointF[] pts = segmentedPath.PathPoints;
		
		PointF last = pts[0];
		
		list.Add(pts[0]);
		
		for (int i = 1; i < pts.Length; i++) {
		float dx = 	pts[i].X - last.X;
		float dy = 	pts[i].Y - last.Y;
		
		double delta = Math.Sqrt(dx * dx + dy * dy);
				if (delta > epsilon) {
				   list.Add(pts[i]);
					last = pts[i];
				}
		}			
		}

		return (PointF[])(list.ToArray(typeof(PointF)));
	  }
	  
	  /// <summary>
	  /// progress runs from 0 to 1. Without an evaluator, it maps to timestamp tmin +
	  /// progress*span, and the result is interpolated as gradient*(p1-p0)+p0. For keys 0 and 10
	  /// with pressures 0.2 and 0.6, progress 0.5 gives t=5, and a gradient of 0.5 gives 0.4. An
	  /// oldIx below 0 returns s0's pressure, and no samples give 0.
	  /// </summary>
	  float GetPressure(double progress) {
             if (pressure != null) {
			  return (float)pressure.Evaluate(progress);
		    }
		    else if (samples.Count > 0) {
			    
		    double tmin = (double)(samples.Keys[0]);
		    double tmax = (double)(samples.Keys[samples.Count-1]);
			    
		    double normalizer = Math.Max(tmax - tmin, 1);

		    double t = tmin + progress * normalizer;
		    
		    // now, interpolate based on this value
		    int oldIx;
		    double gradient;
		    int ix = Evaluator.GetSegment<StylusSample>(samples, t, out oldIx, out gradient);
		    
		    StylusSample s0 = (StylusSample)samples.Values[ix];
		    if (oldIx < 0) {
		    return (float)s0.Pressure;
		    }
		    else {
		    StylusSample s1 = (StylusSample)samples.Values[oldIx];

		    double value = gradient * (s1.Pressure - s0.Pressure) + s0.Pressure;
		    
		    return (float)value;
		    }
		    }
			    
			    return 0;    
		}
	  
	  /// <summary>
	  /// Builds one quad per consecutive pair of points, offset by the normals at both ends, whose
	  /// half widths are thickness/2 times the local pressure. It also adds a round cap at every
	  /// point whose half width exceeds 0.01. Winding fill mode merges the overlapping pieces into
	  /// one ribbon.
	  /// </summary>
	  GraphicsPath GenerateTessellatedStroke(GraphicsPath segmentedPath, float thickness) {
	  GraphicsPath path = new GraphicsPath(FillMode.Winding);
	  

	  PointF[] pts = GetValidatedSegments(segmentedPath);
	  
	  if (pts.Length > 1) {
	  PointF[] tesselation = new PointF[4];
	 
	  for (int i = 0; i < pts.Length; i++) {
	   // Progress is the point's index over the last index; five points give 0, 0.25, 0.5, 0.75
	   // and 1.
	   float pressure = GetPressure((double)i/(double)(pts.Length-1));
	   
	   float halfStrokeWidth = thickness/2 * pressure;
	   
	  if (i < pts.Length-1) {
	    float nextPressure = GetPressure((double)(i+1)/(double)(pts.Length-1));
	   
	   float nextHalfStrokeWidth = thickness/2 * nextPressure;

	  PointF n = SegmentNormal(pts, i, halfStrokeWidth, halfStrokeWidth);
	  // Both normals are taken at index i and differ only in width, so the quad's sides stay
	  // parallel to segment i.
	  PointF next_n = SegmentNormal(pts, i, nextHalfStrokeWidth, nextHalfStrokeWidth);

	  tesselation[0] 	= new PointF(pts[i].X-n.X, pts[i].Y-n.Y);
	  tesselation[1] 	= new PointF(pts[i].X+n.X, pts[i].Y+n.Y);
	  tesselation[2] 	= new PointF(pts[i+1].X+next_n.X, pts[i+1].Y+next_n.Y);
	  tesselation[3] 	= new PointF(pts[i+1].X-next_n.X, pts[i+1].Y-next_n.Y);
	  
	  path.AddPolygon(tesselation);
	  }
	  
	  // add an ellipse that caps the top/bottom point of the stroke.	    
	  if (halfStrokeWidth > .01) {
	  path.AddEllipse(pts[i].X - halfStrokeWidth, pts[i].Y - halfStrokeWidth, 
		   halfStrokeWidth*2, halfStrokeWidth*2);
	  }
	  }
	  }
	  
	  return path;
	  }
	  
	  private void StrokeNode_Draw(GraphicsState gs) {
		ArrayList bzPath = GenerateBezierPath();

		switch (strokeStyle) {
		case StrokeStyleType.Brush:	
		{
		// Brush style draws one pen line of strokeWidth with round caps, and ignores pressure.
		using (Pen strokePen = new Pen(this.style.Stroke.Color, (float)strokeWidth)) {		
		if (strokePen != null) {
		 strokePen.StartCap = LineCap.Round;  
		 strokePen.EndCap = LineCap.Round;
		 
		 using (GraphicsPath gp = this.GenerateSamplesPath(bzPath, 1)) {
		gs.Graphics.DrawPath(strokePen, gp);
		}
		
		}
		}
		}
		break;
		
		case StrokeStyleType.SimpleStroke:
		case StrokeStyleType.Pen:
		default:
		{
		using (GraphicsPath gp = this.GenerateSamplesPath(bzPath, 1)) {
		
		// Fill in the actual stroke
		using (Brush brush = this.style.CreateFillBrush(this)) {
		// The fill must come before the Flatten below, because Flatten rewrites gp in place into
		// device coordinates.
		if (brush != null)
		  gs.Graphics.FillPath(brush, gp);
		}
	
		// the way this works is is that we project the stroke width into
		// ndc space, flatten it and re-project it into world space.

		// Projecting world space to ndc is as simple as generating
		// and drawing a polygon path, which is what we do.

		// Flattening the polygon requires that we get the current t
		// matrix from the current graphics pipe and apply it to the
		// path.  The final step is to project it back by saving and 
		// resetting the world matrix

		gp.Flatten(gs.Graphics.Transform, 0.25f);

		// Now, we're dealing with the screen space coordinates.  Transform
		// the horizontal delta (thickness, 0) into screen space.

		  PointF[] points = new PointF[1] { 
			  new PointF((float)strokeWidth, 0),
		  };

		// TransformVectors ignores translation, so under a uniform scale of 100 a width of 0.03
		// becomes 3 device units.
		gs.Graphics.Transform.TransformVectors(points);

		// now, extract the magnitude on the transformed point.
		// this represents the estimated stroke width in screen
		// space.

		float thickness = (float)Math.Sqrt(points[0].X * points[0].X + points[0].Y * points[0].Y);
		
		// we're done with t matrix
		gs.PushMatrix();
		// The ribbon is already in device coordinates, so it is drawn with an identity matrix;
		// PopMatrix below restores the saved one.
		gs.Matrix.Reset();

		using (GraphicsPath brush = GenerateTessellatedStroke(gp, thickness))  {

		using (SolidBrush sbrush = new SolidBrush(this.style.Stroke.Color))
		  gs.Graphics.FillPath(sbrush, brush);
		  
		// Optional outline of the tessellated ribbon, drawn with a 2-unit blue pen.
		if (this.showTessellation) {
		  using (Pen dbg = new Pen(Color.FromArgb(255, 64, 64, 255), 2)) {
			gs.Graphics.DrawPath(dbg, brush);
		  }	
		  }
		}

		gs.PopMatrix();
		

		}
		
		}
		break;
		}

		// Handles are drawn after PopMatrix, in world units, with a width and radius of
		// strokeWidth/5, whichever style is used.
		if (this.showHandles) {
		using (Pen penh = new Pen(Color.FromArgb(128, 255, 200, 64), (float)(strokeWidth / 5))) {
		using (GraphicsPath gph = GenerateHandles(bzPath, (float)(strokeWidth/5))) {
			gs.Graphics.DrawPath(penh, gph);
		}
		}
		}
		}
		
		/// <summary>
		/// The default pressure of 0.5 is set only by the parameterless constructor, which
		/// XmlSerializer uses. Clone copies position and pressure but not _Timestamp.
		/// </summary>
		public class StylusSample : ICloneable
		{
			PointD pos;
			double pressure;
			double _timestamp;
			
			[XmlElement("position")]
			public PointD Pos {
				get {
					return pos;
				}
				set {
					pos = value;
				}
			}
			
			[XmlAttribute("pressure")]
			public double Pressure {
				get {
					return pressure;
				}
				set {
					pressure = value;
				}
			}
			
			[XmlAttribute("timestamp")]
			public double _Timestamp {
				get {
					return _timestamp;
				}
				set {
					_timestamp = value;
				}
			}
			
			public StylusSample() {
				pressure = 0.5;
			}
			
			public StylusSample(double x, double y, double pressure) {
				Pos = PointD.FromXY(x, y);
				Pressure = pressure;
			}
			
			public StylusSample Clone() {
				return new StylusSample(Pos.X, Pos.Y, Pressure);
			}
			
			object ICloneable.Clone() {
				return Clone();
			}
		}
		
		public class BezierSegment
		{
			public StylusSample s0;
			public PointD s0C;
			public StylusSample s1;
			public PointD s1C;
			
			public BezierSegment(StylusSample sample0, PointD sample0Control, PointD sample1Control, StylusSample sample1) {
				s0 = sample0;
				s0C = sample0Control;
				s1 = sample1;
				s1C = sample1Control;
			}
		}
		
		/// <summary>
		/// SimpleStroke and Pen share the same ribbon drawing; only Brush draws differently.
		/// </summary>
		public enum StrokeStyleType
		{
			SimpleStroke = 0,
			Pen = 1,
			Brush = 2,
		}
	}
}

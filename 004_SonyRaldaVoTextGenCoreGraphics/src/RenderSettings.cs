namespace Sony.RaldaVo.TextGen.CoreGraphics
{
	using System;
	using System.Drawing;
	using System.Xml.Serialization;

	using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;
	using Sony.RaldaVo.TextGen.CorePrimitives;

	/// <summary>
	/// When rendering images, RenderSettings provides interfaces for controlling how vector graphics
	/// are positioned for display.
	/// </summary>
	public class RenderSettings : ICloneable
	{
		double width;
		double height;
		double pixelAspect = 1;
		Color background = Color.FromArgb( 0, 0, 0, 0 );

		double zoom = 1;
		PointD offset = PointD.FromXY( 0, 0 );

		/// <summary>
		/// Zoom is clamped to 0.1 to 15 and each offset axis to plus or minus 15 by the property
		/// setters; the constructor and Clone set zoom directly and skip the clamp.
		/// </summary>
		double zoomMin = 0.1;
		double zoomMax = 15;
		double offsetRange = 15;

		double emScale = 0.1;

		public RenderSettings( double width, double height, double pixelAspect, double zoom )
		{
			this.width = width;
			this.height = height;
			this.zoom = zoom;
			this.pixelAspect = pixelAspect;
		}

		#region ICloneable Members

		public RenderSettings Clone()
		{
			RenderSettings clone = new RenderSettings( width, height, pixelAspect, zoom );
			clone.offset = offset;
			clone.background = background;
			clone.emScale = emScale;
			return clone;
		}

		object ICloneable.Clone()
		{
			return this.Clone();
		}
		#endregion //ICloneable Members

		#region PROPERTIES

		public double Width
		{
			get
			{
				return width;
			}
			set
			{
				width = value;
			}
		}

		public double Height
		{
			get
			{
				return height;
			}
			set
			{
				height = value;
			}
		}

		public double PixelAspect
		{
			get
			{
				return pixelAspect;
			}
			set
			{
				pixelAspect = value;
			}
		}

		public double EmScale
		{
			get
			{
				return emScale;
			}
			set
			{
				emScale = value;
			}
		}

		public Color Background
		{
			get
			{
				return background;
			}
			set
			{
				background = value;
			}
		}

		public PointD Offset
		{
			get
			{
				return offset;
			}
			set
			{
				OffsetX = value.X;
				OffsetY = value.Y;
			}
		}

		public double OffsetX
		{
			get
			{
				return offset.X;
			}
			set
			{
				// Every offset write passes through this clamp, including writes made through
				// Offset.
				offset.X = Macro.bound( value, -offsetRange, offsetRange );
			}
		}

		public double OffsetY
		{
			get
			{
				return offset.Y;
			}
			set
			{
				offset.Y = Macro.bound( value, -offsetRange, offsetRange );
			}
		}

		public double Zoom
		{
			get
			{
				return zoom;
			}
			set
			{
				zoom = Macro.bound( value, zoomMin, zoomMax );
			}
		}

		public double ZoomMin
		{
			get
			{
				return zoomMin;
			}
		}

		public double ZoomMax
		{
			get
			{
				return zoomMax;
			}
		}
		#endregion // PROPERTIES

		/// <summary>
		/// Maps normalized canvas units, where height spans -1 to +1 around the centre, into
		/// pixels. With a 1920 by 1080 frame, square pixels and zoom 1, the unit scaler is 540, so
		/// the point (0,0) lands at the frame centre (960, 540).
		/// </summary>
		public Matrix2D CreateRenderingMatrix( bool applyEmScale )
		{
			Matrix2D viewMatrix = new Matrix2D();

			// The normalized and centered 
			// y-axis coordinates have the range [ -0.5, +0.5 ].
			// The uncentered coordinates have the range [ 0,   +1.0 ].
			// The vertical dimension is always centered at the origin, (0,0).
			// In the pixel dimensions, the range is [ 0, +height ].

			// The x-axis coordinates have the range [ -width/height * 0.5,  +width/height * 0.5]
			// before taking into account any differences between the height and width scalings.
			// The centered x-axis coordinate starts at -xrange/2 and goes to +xrange/2.
			double range = width * pixelAspect / height;

			// the unit scales the coordinates
			double unitScaler = height / 2;

			// em scu be scaled 
			double emValue = applyEmScale ? emScale : 1;

			// combine all transormation from lower right to upper left
			// set up so that length scalar are fewest in last transformation.
			

			// 5. Apply the scaling from the pixel aspect.
			//    This is specific to the current display; and, should be used whenever the canvas
			//    is conmverted to a display.
			viewMatrix.Scale( (float)( 1 / pixelAspect ), 1 );

			// apply translation
			viewMatrix.Translate( (float)( range * unitScaler ), (float)( 1 * unitScaler ) );

			// zoom and scale to the DisplayHeight->
			viewMatrix.Scale( (float)( unitScaler * zoom * emValue ), (float)( unitScaler * zoom * emValue ) );

			// 4. Apply the offset.
			viewMatrix.Translate( (float)( offset.X / emValue ), (float)( offset.Y / emValue ) );

			return viewMatrix;
		}

		public double UnitScaler
		{
			get
			{
				// This is half the height times zoom; the em scale is not included.
				return height / 2 * zoom;
			}
		}

		public RectangleF GetCanvasRectangle( double canvasAspect, bool normalize )
		{
			Matrix2D m = CreateRenderingMatrix( false );
			if( normalize )
			{
				// When normalized, the rectangle is returned as fractions of the frame size rather
				// than in pixels.
				m.Scale( (float)( 1.0 / width ), (float)( 1.0 / height ) );
			}
			PointF p1 = m.TransformPoint( new PointF( (float)-canvasAspect, -1 ) );
			PointF p2 = m.TransformPoint( new PointF( (float)canvasAspect, 1 ) );
			RectangleF rect = new RectangleF( p1.X, p1.Y, p2.X - p1.X, p2.Y - p1.Y );
			return rect;
		}

		/// <summary>
		/// Zooms while keeping the canvas point under pixel (x, y) in the same place. Returns false
		/// when the clamped zoom is already within 1e-5 of the current zoom.
		/// </summary>
		public bool ZoomAbout( double x, double y, double zoom )
		{
			zoom = Macro.bound( zoom, zoomMin, zoomMax );
			if( Macro.IsWithinEpsilon( this.zoom, zoom, 1e-5 ) )
				return false;

			// Calculate the current view matrix
			Matrix2D m = this.CreateRenderingMatrix( false );
			m.Invert();

			// get the coordinate at the center of zooming (normalized)
			PointD p = PointD.FromXY( x / width, y / height );

			// transform the corner points into pixel space
			PointD p0 = PointD.FromPointF( m.TransformPoint( new PointF( 0f, 0f ) ) );
			PointD p1 = PointD.FromPointF( m.TransformPoint( new PointF( (float)width, (float)height ) ) );

			// calculate difference
			PointD sizeA = p1 - p0;

			// calculate the expected new size
			PointD sizeB = sizeA * this.zoom / zoom;

			// calculate the point under the normalized center of zoom
			PointD pp = p0 + p * sizeA - p * sizeB;

			// calculate the offset to center the 
			double range = width * pixelAspect / height;
			PointD whv = PointD.FromXY( range, 1 );
			// Offset is assigned before Zoom; both go through their clamping setters.
			Offset = whv / -zoom - pp;
			Zoom = zoom;
			return true;
		}

	}
}

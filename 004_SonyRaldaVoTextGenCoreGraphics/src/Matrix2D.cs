using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;
using System.Threading;
using System.Globalization;
using Sony.RaldaVo.TextGen.CorePrimitives;
namespace Sony.RaldaVo.TextGen.CoreGraphics
{
	/// <summary>
	/// A 3x2 matrix class based on svg standards.
	/// uses a transformation pattern matching compatible with svg 1.1 transform values
	///  ----m11-m12--
	/// |    m21-m22  |
	///  ----m31-m32--
	/// </summary>
	public class Matrix2D: ICloneable
	{
		
		/// <summary>
		/// m11 coefficient of 3x2 matrix.
		/// </summary>
		float m11;
		
		/// <summary>
		/// m12 coefficient of 3x2 matrix.
		/// </summary>
		float m12;
		
		/// <summary>
		/// m21 coefficient of 3x2 matrix.
		/// </summary>
		float m21;
		
		/// <summary>
		/// m22 coefficient of 3x2 matrix.
		/// </summary>
		float m22;
		
		/// <summary>
		/// m31 coefficient of 3x2 matrix.
		/// </summary>
		float m31;
		
		/// <summary>
		/// m32 coefficient of 3x2 matrix.
		/// </summary>
		float m32;
		
		#region F/G events

		/// <summary>
		/// handler called when the matrix changes.
		/// </summary>
		public delegate void ChangeHandler();
		ChangeHandler changeHandler;



		#endregion		
		/// <summary>
		/// creates a new 3x2 matrix from the six specified elements
		/// in the order m11,m12,m21,m22,m31,m32.
		/// </summary>
		public  Matrix2D(float[] elms)
		{
			this.m11=elms[0];
			this.m12=elms[1];
			this.m21=elms[2];
			this.m22=elms[3];
			this.m31=elms[4];
			this.m32=elms[5];
		}
		
				
		/// <summary>
		/// creates a new 3x2 matrix , with the X and Y offsets of 0 and X and Yscale of 1
		/// ---1.0,0.0--
		///|  0.0,1.0    |
		/// ----0---0----
		/// </summary>
		public Matrix2D()
		{			
			m11=1.0f;
			m12=0.0f;
			m21=0.0f;
			m22=1.0f;
			m31=0.0f;
			m32=0.0f;
		}
		/// <summary>
		/// creates a new matrix object with an initial value of the specified matrix object
		/// </summary>
		/// <param name="mtx">matrix to copy</param>
		public Matrix2D(Matrix2D mtx)
		{
			m11=mtx.m11;
			m12=mtx.m12;
			m21=mtx.m21;
			m22=mtx.m22;
			m31=mtx.m31;
			m32=mtx.m32;
		}
		
		/// <summary>
		/// constructor initializes a a new matrix with the specified arguments
		/// </summary>
		/// <remarks>
		/// ----m11---m12----
		///|      m21---m22   |
		/// ------m31---m32---
		/// </remarks>
		public Matrix2D (float m11,float m12,float m21, float m22, float m31, float m32)
		{
			this.m11=m11; this.m12=m12;
			this.m21=m21; this.m22=m22;
			this.m31=m31; this.m32=m32;			
		}
		
		/// <summary>
		/// gets or sets  the matrix using a text format.
		/// the getter writes a matrix(...) transform, the setter applies transforms that conform to SVG's standard.
		/// </summary>
		[XmlText()]  
			public string _matrix
		{
			get
			{
				//we try that all integers and doubles are passed in with a "." as the decimal point - regardless
				//of the culture. since this the XML that we write out:
				return "matrix(" + m11.ToString(CultureInfo.InvariantCulture) + " " + 
					m12.ToString(CultureInfo.InvariantCulture) + " " +
					m21.ToString(CultureInfo.InvariantCulture) + " "+
					m22.ToString(CultureInfo.InvariantCulture) + " "+
					m31.ToString(CultureInfo.InvariantCulture) + " "+
					m32.ToString(CultureInfo.InvariantCulture) + ")";
			}
			set
			{
				// An empty string leaves the matrix unchanged; the transforms in the text are
				// applied on top of the current values, not after a reset.
				if(value!=String.Empty)
				{
					String currStr=value.Trim().ToLower();
					while (currStr.Length>0)
					{
						int parenthPos = currStr.IndexOf(")");
						// Each pass takes one "name(...)" group up to the next ")"; a ")" at
						// position 0 or 1 cannot follow a name and ends parsing, so text after it
						// is ignored.
						if (parenthPos > 1)
						{
							this.applyTransform(currStr.Substring(0,parenthPos+1));
							currStr = currStr.Substring(parenthPos+1).TrimStart(' ',',','\t','\r','\n');
						}
						else
							break;
					}
				}
			}
		}

		
		/// <summary>
		/// creates a .NET matrix object from the elements of this matrix.
		/// if the elements contain NaN values or the matrix is not invertible, a near-zero scale matrix is returned instead.
		/// </summary>
		public System.Drawing.Drawing2D.Matrix CreateStandardMatrix()
		{
			System.Drawing.Drawing2D.Matrix mtx;
			
			//some times people use illegal floating points values to indicate uninitialized constructs and objects.
			//so we build in some conversions for this case.
			try
			{
				// NaN elements and singular matrices both become a tiny uniform scale, so callers
				// always receive an invertible GDI+ matrix.
				if(float.IsNaN(m11)||float.IsNaN(m12)||float.IsNaN(m21)||float.IsNaN(m22)
					||float.IsNaN(m31)||float.IsNaN(m32))
				{
					//try to throw an exception so that we may clearly indicate the problem we want to handle.
					throw new Exception("NaN elements in the matrix");
				}
				
				mtx=new System.Drawing.Drawing2D.Matrix(m11,m12,m21,m22,m31,m32);
			
				if(!mtx.IsInvertible)
				{
					// A scale of 0.0001 is invertible, so the later Invert call succeeds and still
					// shrinks drawing to near nothing.
					mtx=new System.Drawing.Drawing2D.Matrix(0.0001f,0f,0f,0.0001f,0f,0f);
				}
			}
			catch(Exception)
			{
				mtx=new System.Drawing.Drawing2D.Matrix(0.0001f,0f,0f,0.0001f,0f,0f);
			}

			return mtx;
		}
		
		#region ICloneable Members
		/// <summary>
		/// Fires when result of operation on the matrix causes the matrix to change.
		/// </summary>
		public event ChangeHandler Changed
		{
			add
			{
				// Lock-free add: the combined delegate is only stored if no other thread changed
				// the handler meanwhile, otherwise it retries.
				ChangeHandler oldc=this.changeHandler;
				ChangeHandler c;
				do
				{
					c=oldc;
					ChangeHandler combined=(ChangeHandler)Delegate.Combine(c,value);
					oldc=Interlocked.CompareExchange(ref this.changeHandler,combined,c);
				}
				while(oldc!=c);
			}
			
			remove
			{
				// Lock-free remove, using the same compare-and-retry loop as add.
				ChangeHandler oldd=this.changeHandler;
				ChangeHandler d;
				do
				{
					d=oldd;
					ChangeHandler removed=(ChangeHandler)Delegate.Remove(d,value);
					oldd=Interlocked.CompareExchange(ref this.changeHandler,removed,d);
				}
				while(oldd!=d);
			}
		}
		/// <summary>
		/// returns a copy of this matrix object with the same values.
		/// the change handlers of this matrix are copied to the clone.
		/// </summary>
		/// <returns>a copy of this matrix object with the same values.</returns>
		public Matrix2D Clone()
		{
			Matrix2D mm=new Matrix2D(this);
			// The clone shares this matrix's subscribers, so changing either matrix calls the same
			// handlers.
			mm.changeHandler=changeHandler;
			return mm;
		}
		
		object ICloneable.Clone()
		{
			return this.Clone();
		}

		#endregion

#region matrix functions
		//those mostly conform to the NET matrix funcitons standards:
		
		/// <summary>
		/// inverts the 3x2 matrix mathematically
		/// </summary>
		/// <remarks>
		/// The invert operation attempts to invert the mathematically. 
		/// the inverse of a matrix performs the opposite transformation of the original matrix.        
		/// </remarks>		
		public void Invert()
		{
			using (System.Drawing.Drawing2D.Matrix object_mtx = CreateStandardMatrix())
			{
			
				object_mtx.Invert();

				#region set expected matrix coefficients
				float[] f=object_mtx.Elements;
				this.m11=f[0];
				this.m12=f[1];
				this.m21=f[2];
				this.m22=f[3];
				this.m31=f[4];
				this.m32=f[5];
				#endregion set expected matrix coefficients
			}
			if(changeHandler!=null)
				changeHandler();
		}

		
		
		/// <summary>
		/// pre-multiplies this matrix by the specified matrix
		/// </summary>
		/// <remarks>
		/// the pre-multiplication operation means that a transformation is applied to
		/// the prepended matrix. a prepend operation would produce a transformation that is
		/// equivalent to first applying the translation and then applying the prepended matrix
		/// we like to implement pre-multiplications through out the class functions so the 
		/// code would work and support skewing, should raster calculations supports it.
		/// pre-multiplication: this*mtx = |this.m11  this.m12| * |mtx.m11 mtx.m12|
		///                                |this.m21  this.m22|   |mtx.m21 mtx.m22|
		///                                |this.m31  this.m32|   |mtx.m31 mtx.m32|
		/// </remarks>
		/// <param name="mtx">matrix to multiply by</param>
		public void Multiply(Matrix2D mtx)
		{
			// All six results are worked out before any field is written, because each formula
			// reads the old values.
			float new_m11= this.m11*mtx.m11+this.m21*mtx.m12;
			float new_m21= this.m11*mtx.m21+this.m21*mtx.m22;
			// Only the old m31 and m32 are added back as translation; mtx's translation goes
			// through this matrix's linear part.
			float new_m31= this.m11*mtx.m31+this.m21*mtx.m32+this.m31;
			float new_m12= this.m12*mtx.m11+this.m22*mtx.m12;
			float new_m22= this.m12*mtx.m21+this.m22*mtx.m22;
			float new_m32= this.m12*mtx.m31+this.m22*mtx.m32+this.m32;
			
			this.m11=new_m11;this.m12=new_m12;
			this.m21=new_m21;this.m22=new_m22;
			this.m31=new_m31;this.m32=new_m32;
			
			if(changeHandler!=null)
				changeHandler();
		}

		
		/// <summary>
		/// copies the parameter mtx into this matrix
		/// </summary>
		/// <remarks>
		/// sets the new values of the matrix according to existing mtx elements 
		/// </remarks>
		/// <param name="mtx">matrix to copy</param>
		public void Set(Matrix2D mtx)
		{
			this.m11=mtx.m11;
			this.m12=mtx.m12;
			this.m21=mtx.m21;
			this.m22=mtx.m22;
			this.m31=mtx.m31;
			this.m32=mtx.m32;
			
			if(changeHandler!=null)
				changeHandler();
		}
		
		/// <summary>
		/// postmultiplies  the existing by the specified matrix.
		/// member only to mathematically fit NET.Matrix interface model of transformations
		/// </summary>
		/// <param name="mtx">matrix to append</param>
		public void Append(Matrix2D mtx)
		{
			// Unlike Multiply, mtx is applied after this matrix, matching Append in
			// System.Drawing.
			this._Append(mtx);// this = this * mtx
						
			if(changeHandler!=null)
				changeHandler();
		}
		
		
		/// <summary>
		/// resets the matrix to identity
		/// </summary>
		public void Reset()
		{
			m11=1.0f;
			m12=0.0f;
			m21=0.0f;
			m22=1.0f;
			m31=0.0f;
			m32=0.0f;
			if(changeHandler!=null)
				changeHandler();
		}
		
		/// <summary>
		/// applies the specified rotation to this matrix
		/// </summary>
		/// <param name="degrees">rotation angle in degrees</param>
		public void Rotate(float degrees)
		{			
			_Rotate(degrees);			
			if(changeHandler!=null)
				changeHandler();
		}
		
		/// <summary>
		/// applies the specified rotation at the specified point to this matrix	
		/// </summary>
		/// <param name="degrees">rotation angle in degrees</param>
		/// <param name="x">rotation point x</param>
		/// <param name="y">rotation point y</param>
		public void RotateAt(float degrees, float x,float y)
		{			
			_RotateAt(degrees,x,y);			
			if(changeHandler!=null)
				changeHandler();
		}


		/// <summary>
		/// prepends the specified scale to this matrix
		/// </summary>
		/// <param name="xScale">scale x</param>
		/// <param name="yScale">scale y</param>
		public void Scale(float xScale, float yScale)
		{
			_Scale(xScale,yScale);			
			if(changeHandler!=null)
				changeHandler();
		}


		/// <summary>
		/// prepends the specified shear to this matrix
		/// </summary>
		/// <param name="x">shear x</param>
		/// <param name="y">shear y</param>
		public void Shear(float x, float y)
		{
			_Shear(x,y);			
			if(changeHandler!=null)
				changeHandler();
		}


		
		/// <summary>
		/// translates the matrix in X and Y by the specified values
		/// </summary>
		/// <param name="xOffset">offset x</param>
		/// <param name="yOffset">offset y</param>
		public void Translate(float xOffset, float yOffset)
		{
			_Translate(xOffset,yOffset);			
			if(changeHandler!=null)
				changeHandler();
		}
		
		
		/// <summary>
		/// checks if this matrix is an identity matrix with the numeric epsilon factor of 1e-08.
		/// </summary>
		/// <returns>true if identity, false otherwise.</returns>
		public bool IsIdentity
		{
			get
			{
				// The float elements are compared with a tolerance of 1e-8, far below float
				// precision near 1, so this is close to exact equality.
				return (Macro.IsWithinEpsilon(m11,1,1e-8)&&
					Macro.IsWithinEpsilon(m12,0,1e-8)&&
					Macro.IsWithinEpsilon(m21,0,1e-8)&&
					Macro.IsWithinEpsilon(m22,1,1e-8)&&
					Macro.IsWithinEpsilon(m31,0,1e-8)&&
					Macro.IsWithinEpsilon(m32,0,1e-8));
				
			}
		}
		
		/// <summary>
		/// transforms the specified point by this matrix
		/// </summary>
		/// <param name="ptf">input/output point</param>
		/// <returns>transformed value as a new PointF</returns>
		public PointF TransformPoint(PointF ptf)
		{
			// Row-vector form: the point is [x y 1] times the matrix, so m31 and m32 hold the
			// translation.
			float newx=m11*ptf.X+m21*ptf.Y+m31;
			float newy=m12*ptf.X+m22*ptf.Y+m32;
			return new PointF(newx,newy);
		}

		/// <summary>
		/// transforms the specified vector from this matrix 
		/// </summary>
		/// <param name="ptf">input/output vector</param>
		/// <returns>transformed value as a new PointF</returns>
		public PointF TransformVector(PointF ptf)
		{
			// Vectors ignore translation; only the 2x2 part applies.
			float newx=m11*ptf.X+m21*ptf.Y;
			float newy=m12*ptf.X+m22*ptf.Y;
			return new PointF(newx,newy);
		}
		
		/// <summary>
		/// transforms the specified point by this matrix
		/// </summary>
		/// <param name="ptd">input/output point</param>
		/// <returns>transformed value as a new PointD</returns>
		public PointD TransformPoint(PointD ptd)
		{
			// Coefficients are float, so the products are widened to double before adding.
			double newx=m11*ptd.X+m21*ptd.Y+m31;
			double newy=m12*ptd.X+m22*ptd.Y+m32;
			return new PointD(newx,newy);
		}

		/// <summary>
		/// transforms the specified vector from this matrix 
		/// </summary>
		/// <param name="ptd">input/output vector</param>
		/// <returns>transformed value as a new PointD</returns>
		public PointD TransformVector(PointD ptd)
		{
			double newx=m11*ptd.X+m21*ptd.Y;
			double newy=m12*ptd.X+m22*ptd.Y;
			return new PointD(newx,newy);
		}

		
		/// <summary>
		/// transform a series of point
		/// </summary>
		/// <param name="pts">input/output points</param>
		public void TransformPoints(PointF[] pts)
		{
			for (int i=0,l=pts.Length;i<l;i++)
			{
				pts[i]=this.TransformPoint(pts[i]);
			}
		}

		/// <summary>
		/// transform a series of vectors
		/// </summary>
		/// <param name="pts">input/output vectors</param>
		public void TransformVectors(PointF[] pts)
		{
			for (int i=0,l=pts.Length;i<l;i++)
			{
				pts[i]=this.TransformVector(pts[i]);
			}
		}

		#region equals
		/// <summary>
		///impl of equals method:
		/// checks if the specified matrix is equal mathematically to this matrix
		/// </summary>
		/// <param name="mtx"><paramref name="mtx" /></param>
		/// <returns>true if equal, false otherwise.</returns>
		public bool IsEqual(Matrix2D mtx)
		{
			return (Macro.IsWithinEpsilon(m11,mtx.m11,1e-8)&&
				Macro.IsWithinEpsilon(m12,mtx.m12,1e-8)&&
				Macro.IsWithinEpsilon(m21,mtx.m21,1e-8)&&
				Macro.IsWithinEpsilon(m22,mtx.m22,1e-8)&&
				Macro.IsWithinEpsilon(m31,mtx.m31,1e-8)&&
				Macro.IsWithinEpsilon(m32,mtx.m32,1e-8));
		}
		
		#endregion equals
#endregion matrix functions
		
		
#region private implementations
		
		/// <summary>
		/// pre-multiplies this matrix by the matrix with the specified coefficients
		/// </summary>
		/// <remarks>
		/// the pre-multiplication operation means that a transformation is applied to
		/// the prepended matrix. a prepend operation would produce a transformation that is
		/// equivalent to first applying the translation and then applying the prepended matrix
		/// </remarks>
		private void _Multiply(float _m11,float _m12,float _m21,float _m22,float _m31,float _m32)
		{
			//save to temp:
			float new_m11= this.m11*_m11+this.m21*_m12;
			float new_m21= this.m11*_m21+this.m21*_m22;
			float new_m31= this.m11*_m31+this.m21*_m32+this.m31;
			float new_m12= this.m12*_m11+this.m22*_m12;
			float new_m22= this.m12*_m21+this.m22*_m22;
			float new_m32= this.m12*_m31+this.m22*_m32+this.m32;

			//transform matrix or affine mapping   
			//is the process of changing the coordinate system attached to the points of the vector space.
			  
			this.m11=new_m11;this.m12=new_m12;
			this.m21=new_m21;this.m22=new_m22;
			this.m31=new_m31;this.m32=new_m32;
		}
		

		/// <summary>
		/// postmultiplies the parameter matrix by this
		/// </summary>
		/// <param name="mtx">matrix to append</param>
		private void _Append(Matrix2D mtx)
		{
			//save to temp:
			float new_m11= mtx.m11*this.m11+mtx.m21*this.m12;
			float new_m21= mtx.m11*this.m21+mtx.m21*this.m22;
			float new_m31= mtx.m11*this.m31+mtx.m21*this.m32+mtx.m31;
			float new_m12= mtx.m12*this.m11+mtx.m22*this.m12;
			float new_m22= mtx.m12*this.m21+mtx.m22*this.m22;
			float new_m32= mtx.m12*this.m31+mtx.m22*this.m32+mtx.m32;

			//transform matrix or affine mapping   
			//is the process of changing the coordinate system attached to the points of the vector space.
			 
			this.m11=new_m11;this.m12=new_m12;
			this.m21=new_m21;this.m22=new_m22;
			this.m31=new_m31;this.m32=new_m32;
		}


		
		/// <summary>
		/// prepends a rotation 
		/// </summary>
		/// <param name="degrees">rotation angle In degrees</param>
		private void _Rotate(float degrees)
		{
	        double rad=(degrees/180.0)* Math.PI;//convert angle to radians       

			float sin_r=(float)Math.Sin(rad);
			float cos_r=(float)Math.Cos(rad);
			
	    	// For example, 90 degrees gives cos 0 and sin 1, which turns the x axis onto +y.
	    	this._Multiply(cos_r,sin_r,-sin_r,cos_r,0f,0f);
		}
		
		/// <summary>
		/// translates  this matrix by a vector.
		/// </summary>
		/// <param name="x">distance to translate x</param>
		/// <param name="y">distance to translate y</param>
		private void _Translate(float x, float y)
		{
			this._Multiply(1f,0f,0f,1f,x,y);
		}
		
		
		/// <summary>
		/// prepends rotation about the point (x,y). 
		/// </summary>
		/// <param name="degrees">rotation angle in degrees</param>
		/// <param name="x">rotation point x</param>
		/// <param name="y">rotation point y</param>
		private void _RotateAt(float degrees, float x, float y)
		{
			//translate to the rotation center:
		    _Translate(x,y);
	        //apply rotation
	    	_Rotate(degrees);
	        //translate back - 
	        _Translate(-x,-y);			
		}


		/// <summary>
		/// prepends the scale vector (x,y) to this matrix
		/// </summary>
		/// <param name="x">scaleX</param>
		/// <param name="y">scaleY</param>
		public void _Scale(float x, float y)
		{			
			this._Multiply(x,0,0,y,0,0);
		}
		
		
		/// <summary>
		/// prepends the shear vector (x,y) to this matrix
		/// </summary>
		/// <param name="x">shearX</param>
		/// <param name="y">shearY</param>
		public void _Shear(float x, float y)
		{
			// Takes the shear factors as they are, not angles; skew angles are converted to
			// factors by the caller.
			this._Multiply(1,y,x,1,0,0);
		}


		private void applyTransform(string transform)
		{
			float[] numberSeries=parseNumbers(transform);

			
			if (numberSeries.Length>0)
			{
				
				// The string was lower-cased by the setter, so these prefix checks are
				// case-insensitive; an unknown name parses its numbers and does nothing.
				if (transform.StartsWith("matrix"))
				{
					if (numberSeries.Length==6)
					{
						this._Multiply(numberSeries[0], numberSeries[1], numberSeries[2],numberSeries[3],numberSeries[4],numberSeries[5]);
					}
					else
					{
						throw new Exception("transform parser error (matrix)");
					}
				}

				if (transform.StartsWith("translate"))
				{
					// SVG translate with one number leaves y at 0.
					this._Translate(numberSeries[0], numberSeries.Length>1?numberSeries[1]:0);
				}
			
				if (transform.StartsWith("rotate"))
				{
					// rotate takes only 1 or 3 numbers; 2 or more than 3 throw.
					if (numberSeries.Length==1)
					{
						this._Rotate(numberSeries[0]);
					}
					else if (numberSeries.Length==3)
					{
						this._RotateAt(numberSeries[0],numberSeries[1],numberSeries[2]);
					}
					else
					{
						throw new Exception("transform parser error (rotate)");
					}
				} 

				if (transform.StartsWith("scale"))
				{
					// SVG scale with one number scales both axes the same.
					this._Scale(numberSeries[0],(numberSeries.Length>1)?numberSeries[1]:numberSeries[0]);
				}

				//transforms are lower-cased before they are applied
				if (transform.StartsWith("skewx"))
				{
					this._Shear((float)Math.Tan(numberSeries[0]*Math.PI/180.0),0);
				}

				if (transform.StartsWith("skewy"))
				{
					this._Shear(0,(float)Math.Tan(numberSeries[0]*Math.PI/180.0));
				}
			}
			else
			{
				// Empty brackets such as "scale()" throw here, since no number was parsed.
				throw new Exception("transform parser error");
			}
		}

		private float[] parseNumbers(string numberGroup)
		{
			int begin= numberGroup.IndexOf("(");
			int end= numberGroup.IndexOf(")");

			// Takes the first bracketed group; a group with no "(" has begin -1, so its name text
			// becomes part of the numbers and float.Parse throws.
			string matrixString = numberGroup.Substring(begin+1,end-begin-1).Trim();

			//should contain numbers seperated by spaces start here
			string[] numbers = matrixString.Split(new Char[]{' ',',','\t'},StringSplitOptions.RemoveEmptyEntries); //commas are allowed in svg.
			
			float[] retValue = new float[numbers.Length];

			int i = 0;
			foreach(String number in numbers)
			{
				retValue[i++] = float.Parse(number,CultureInfo.InvariantCulture);
			}
			return retValue;
		}
#endregion private methods
	}
}

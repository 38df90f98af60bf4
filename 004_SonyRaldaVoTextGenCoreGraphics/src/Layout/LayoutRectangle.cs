using System;
using System.Drawing;
using System.Xml.Serialization;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.Layout
{
	/// <summary>
	/// The LayoutRectangle class provides the layout engine with the information necessary to position and size objects in a document.
	/// LayoutRectangle class specifies the position of an object absolutely, by using distances from specific sides of the enclosing container (a page, another object etc)
	/// a rectangle has a left, top, bottom, right edge.
	/// a rectangle has width and height properties.
	///the class also provides for a relative declaration of the same properties.
	///That is, instead of specifying the absolute dimension of the rectangle, specify it relative to the font size, or the absolute dimensions of its container.
	///the LayoutRectangle class also provides a number of preset layouts which should cover most described-by-text scenarios.
	/// LayoutRectangle defaults to device resolution independence. it can be set to be device resolution dependent by changing the UnitType of each property of the class.
	/// the width and height propeties can be defaulted to be dependent on their content dimesions. in this case, the width and height should be set to NULL.
	/// </summary>
	public class LayoutRectangle : ICloneable
	{
		#region fields
		
		/// <summary>
		/// the distance from the rectangle top edge to its container edge.
		/// </summary>
		LayoutValue top;
		
		/// <summary>
		/// the distance from the rectangle left edge to its container edge.
		/// </summary>
		LayoutValue left;
		
		/// <summary>
		///the distance from rectangle bottom edge to its container edge.
		/// </summary>
		LayoutValue bottom;
		
		/// <summary>
		/// the distance from rectangle right edge to its container edge.
		/// </summary>
		LayoutValue right;
		
		/// <summary>
		/// rectangle width.
		/// </summary>
		LayoutValue width;
		
		/// <summary>
		/// rectangle height.
		/// </summary>
		LayoutValue height;
		
		#endregion fields
		
		/// <summary>
		/// Instantiates a new, empty LayoutRectangle object.
		/// </summary>
		public LayoutRectangle()
		{
		}
		
		/// <summary>
		/// Instantiates a new LayoutRectangle object with the specified width and height. Edges are unspecified.
		/// </summary>
		public LayoutRectangle(LayoutValue width, LayoutValue height)
		{
			this.width=width;
			this.height=height;
		}
		
		
		/// <summary>
		/// Instantiates a new LayoutRectangle object with the specified top,right,bottom,left edges.
		/// </summary>
		public LayoutRectangle(LayoutValue top, LayoutValue right, LayoutValue bottom, LayoutValue left)
		{
			this.top=top;
			this.right=right;
			this.bottom=bottom;
			this.left=left;
		}
		
		/// <summary>
		/// Instantiates a new LayoutRectangle object with the specified top,left,width,height parameters
		/// </summary>
		public LayoutRectangle(double left,double top, double width, double height)
		{
			this.top=new LayoutValue(top,LayoutValue.UnitType.Pixel);
			this.left=new LayoutValue(left,LayoutValue.UnitType.Pixel);
			// Stores the size as right and bottom edges, so left 10 and width 100 give right 110;
			// Width and Height stay null.
			this.bottom=new LayoutValue(top+height,LayoutValue.UnitType.Pixel);
			this.right=new LayoutValue(left+width,LayoutValue.UnitType.Pixel);
		}

		public LayoutRectangle Clone()
		{
			LayoutRectangle lr=new LayoutRectangle();
			
			// A deep copy of each edge and dimension, so editing the clone never changes this
			// rectangle.
			lr.top=(this.top==null?null:this.top.Clone());
			lr.right=(this.right==null?null:this.right.Clone());
			lr.bottom=(this.bottom==null?null:this.bottom.Clone());
			lr.left=(this.left==null?null:this.left.Clone());
			lr.width=(this.width==null?null:this.width.Clone());
			lr.height=(this.height==null?null:this.height.Clone());
			
			return lr;
		}


		#region System.ICloneable Members

		object System.ICloneable.Clone()
		{
			return this.Clone();
		}

		#endregion
		
		/// <summary>
		/// rectangle can use one of the predefined presets. default is unspecified.
		/// </summary>
		public enum Preset
		{
			/// <summary>
			/// sets width and height  to 100% of the content size.
			/// </summary>
			Full,
				
			/// <summary>
			///sets rectangle edges to be at 0% for top and left and 100% for right and bottom.
			///</summary>
			FullWithPinnedCorners			
		}
		
		#region constructors
		
		/// <summary>
		/// Instantiates a LayoutRectangle object with the specified preset.
		/// </summary>
		public LayoutRectangle(Preset preset)
		{
			applyPreset(preset);
		}
		
		/// <summary>
		/// Instantiates a LayoutRectangle object with the specified preset. epsion version for calculating width/height
		/// </summary>
		public LayoutRectangle(Preset preset, double xepsilon,double yepsilon)
		{
			applyPreset(preset);
			// Full is the only preset that sets width and height; with FullWithPinnedCorners they
			// stay null and the epsilons are not applied.
			if(width!=null)
			{
				width.Offset=xepsilon;
				width.OffsetType=LayoutValue.UnitType.Pixel;
			}
			if(height!=null)
			{
				height.Offset=yepsilon;
				height.OffsetType=LayoutValue.UnitType.Pixel;
			}
		}
		
		
		private void applyPreset(LayoutRectangle.Preset preset)
		{
			switch(preset)
			{
			case Preset.Full:
				// 1 means 100% because percent values are kept as fractions, matching how
				// LayoutValue reads "100%".
				width = new LayoutValue(1,LayoutValue.UnitType.Percent);
				height = new LayoutValue(1,LayoutValue.UnitType.Percent);
				break;
			case Preset.FullWithPinnedCorners:
				top = new LayoutValue(0,LayoutValue.UnitType.Percent);
				right = new LayoutValue(1,LayoutValue.UnitType.Percent);
				bottom = new LayoutValue(1,LayoutValue.UnitType.Percent);
				left = new LayoutValue(0,LayoutValue.UnitType.Percent);
				break;				
			default:
				break;				   
			}
		}
		
		#endregion constructors
		#region properties
		/// <summary>
		/// Specifies the top edge of this LayoutRectangle.
		/// </summary>
		[XmlElement("top")]
			public LayoutValue Top
			{
			get{return this.top;}
			set{this.top = value;}
			}
		
		
		/// <summary>
		/// Specifies the bottom edge of this LayoutRectangle.
		/// </summary>
		[XmlElement("bottom")]
			public LayoutValue Bottom
			{
			get{return this.bottom;}
			set{this.bottom = value;}
			}
		
		/// <summary>
		/// Specifies the left edge of this LayoutRectangle.
		/// </summary>
		[XmlElement("left")]
			public LayoutValue Left
			{
			get{return this.left;}
			set{this.left = value;}
			}
		
		/// <summary>
		/// Specifies the right edge of this LayoutRectangle.
		/// </summary>
		[XmlElement("right")]
			public LayoutValue Right
			{
			get{return this.right;}
			set{this.right = value;}
			}
		
		/// <summary>
		/// Specifies the width of this LayoutRectangle.
		/// </summary>
		[XmlElement("width")]
			public LayoutValue Width
			{
			get{return this.width;}
			set{this.width = value;}
			}
		
		/// <summary>
		/// Specifies the height of this LayoutRectangle.
		/// </summary>
		[XmlElement("height")]
			public LayoutValue Height
			{
			get{return this.height;}
			set{this.height = value;}
			}
		
		
		[XmlIgnore]
			public bool HasDefinedPosition
			{
			get{
				// True when any single edge is set; width and height alone do not count as a
				// position.
				bool has=
					(left!=null||
					 right!=null||
					 top!=null||
					 bottom!=null)?true:false;
				return has;
			}
			}
		#endregion properties
		
		/// <summary>
		/// Returns undefinedValue when Width is null, letting the caller choose the content-driven
		/// fallback.
		/// </summary>
		public double GetWidth(double em,double referenceWidth,double undefinedValue)
		{
			if(this.Width!=null)
			{
				//reference width may be infinite or not a number
				//if such a reference dimension is used with percent units, the undefined value is returned
				if(double.IsInfinity(referenceWidth)||(referenceWidth.IsNaN()))
				{
					if(this.Width.Type==LayoutValue.UnitType.Percent)
					{
						return undefinedValue;
					}
				}
				return this.Width.GetValue(LayoutValue.UnitType.Pixel,em,referenceWidth);
			}
			return undefinedValue;
		}
		
		
		public double GetHeight(double em,double referenceHeight, double undefinedValue)
		{
			if(this.Height!=null)
			{
				// Same rule as GetWidth: percent heights need a finite reference height, otherwise
				// undefinedValue is returned.
				if(double.IsInfinity(referenceHeight)||(referenceHeight.IsNaN()))
				{
					if(this.Height.Type==LayoutValue.UnitType.Percent)
					{
						//if such a reference dimension is used with percent units, the undefined value is returned
						return undefinedValue;
					}
				}
				return this.Height.GetValue(LayoutValue.UnitType.Pixel,em,referenceHeight);
			}
			return undefinedValue;
		}
		
		/// <summary>
		/// computes LayoutRectangle from the set properties(Top,right,bottom,left,width,height), font em size and canvas dimensions.
		/// </summary>
		/// <param name="em">font size em</param>
		/// <param name="canvasWidth">canvas width</param>
		/// <param name="canvasHeight">canvas height</param>
		/// <param name="contentSize">content size used when width or height are not set</param>
		/// <returns>a RectangleF representing the layout rectangle object.</returns>
		public RectangleF GetRectangle(double em,double canvasWidth, double canvasHeight,SizeF contentSize)
		{
			LayoutValue.UnitType targetType=LayoutValue.UnitType.Pixel;
			bool hasTop=(top!=null);
			bool hasRight=(right!=null);
			bool hasBottom=(bottom!=null);
			bool hasLeft=(left!=null);
			
			// An edge that is null counts as 0 here, but the later steps recompute every missing
			// edge, so this 0 is never used for a missing edge.
			double topValue=hasTop?this.top.GetValue(targetType,em,canvasHeight):0;
			double rightValue=hasRight?this.right.GetValue(targetType,em,canvasWidth):0;
			double bottomValue=hasBottom?this.bottom.GetValue(targetType,em,canvasHeight):0;
			double leftValue=hasLeft?this.left.GetValue(targetType,em,canvasWidth):0;
			
			//the rectangle has four definitions- top-left-bottom-right
			//rectangle may have defined only width-height
			//rectangle may have defined top,left,height,width
			//rectangle may have defined top,left,right,height
			//rectangle may have defined top,left,right,bottom
			//rectangle may have defined left,bottom,right,height
			//rectangle may have defined right,bottom,height,width
			//rectangle may have defined top,right,height,width
			//rectangle may have defined top,height,width
			//rectangle may have defined bottom,width,height
			//rectangle may have defined bottom,right,width
			//rectangle may have defined right,top,width
			//rectangle may have defined right,height,width
			//rectangle may have defined top,left,width
			//rectangle may have defined bottom,left,width
			//rectangle may have defined top,left,height
			//rectangle may have defined bottom,left,height			
			double rheight=contentSize.Height;
			double rwidth=contentSize.Width;
			
			// Width and height fall back to the content size; an explicit width or height replaces
			// it, and two opposite edges replace both.
			if(height!=null)
			{
				rheight=this.height.GetValue(targetType,em,canvasHeight);
			}
			
			if(width!=null)
			{
				rwidth=this.width.GetValue(targetType,em,canvasWidth);
			}
			
			//if top and bottom defined
			if(hasTop)
			{
				// When both top and bottom are set they win over Height, so a rectangle with top
				// 10, bottom 50 and height 100 is 40 high.
				if(hasBottom)
					rheight=bottomValue-topValue;
			
			}
			
			// When both left and right are set they win over Width, e.g. left 20 and right 120
			// give a width of 100 whatever Width holds.
			if(hasLeft)
			{
				if(hasRight)
					rwidth=rightValue-leftValue;
			}
			
			if(!hasLeft)
			{
				// With no left edge the box hangs from the right edge, or is centred when neither
				// edge is set: canvas 800 and width 200 give left 300.
				leftValue=hasRight?rightValue-rwidth:(canvasWidth-rwidth)/2;				
			}
			
			if(!hasRight)
			{
				// With neither edge set this stores the centred left position rather than a right
				// edge; rightValue is not used in the result, so this has no effect.
				rightValue=hasLeft?leftValue+rwidth:(canvasWidth-rwidth)/2;					
			}
			
			if(!hasTop)
			{
				// With no top edge the box sits above the bottom edge, or is centred vertically:
				// canvas 600 and height 100 give top 250.
				topValue=hasBottom?bottomValue-rheight:(canvasHeight-rheight)/2;							
			}
			
			if(!hasBottom)
			{
				bottomValue=hasTop?topValue+rheight:(canvasHeight-rheight)/2;				
			}

			// Only left, top, width and height go into the result; the computed right and bottom
			// values only serve the steps above.
			return new RectangleF((float)leftValue,(float)topValue,(float)rwidth,(float)rheight);
			
		}
	}
}

/*
 * Holds a stroke's color, thickness and enabled flag, serializes them as XML attributes, and turns
 * them into GDI+ pens. The color is stored as an XmlColor and serialized through its color string.
 * When the color names a URL, CreateStroke looks up that gradient node under the context node and
 * uses the color of its first stop.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Xml.Serialization;
using System.Drawing.Imaging;

using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics;

namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary
{
	public class StrokeStyle : System.ICloneable
	{
		#region Constructors
	    public StrokeStyle() {
	      
	    }
	    
	    public StrokeStyle Clone() {
	    return new StrokeStyle(xclrStroke.Color, 
		   strokeThickness, enabled);
	    }
	    
	    object System.ICloneable.Clone() {
	    return Clone();
	    }

		public StrokeStyle(Color stroke, float strokeThickness, bool enabled) {
		  this.xclrStroke = XmlColor.FromArgb(stroke.A, stroke.R, stroke.G, stroke.B);
		  this.strokeThickness = strokeThickness;
		  this.enabled = enabled;
		}
		
		/// <summary>
		/// Equal references match at once. Otherwise the styles need the same enabled flag, an
		/// exactly equal color, and thicknesses within 1e-5.
		/// </summary>
		public bool IsEquivalent(StrokeStyle style) {
		  if (this == style) {
		    return true;
		  }
		   
		  if (this.enabled != style.enabled)
		    return false;

		  if (xclrStroke.Color != style.xclrStroke.Color)
		    return false;
		  
		  if (Macro.IsOutsideEpsilon(
		          (double)strokeThickness, 
		          (double)style.StrokeThickness, 
		          1e-5))
		    return false;

		  return true;
		}
		#endregion
	    
		/// <summary>
		/// The default stroke has alpha 0, so it is fully transparent.
		/// </summary>
		XmlColor xclrStroke = XmlColor.FromArgb(0, 0, 0, 0);
		float strokeThickness = 1;
		
		/// <summary>
		/// This attribute carries the color in XML, while Stroke itself is ignored by the
		/// serializer.
		/// </summary>
		[XmlAttribute("stroke")]
		public string _strokeString {
		  get {
		    return xclrStroke._colorstring;
		  }
		  set {
		    xclrStroke._colorstring = value;
		  }
		}
		

		[DisplayAttribute("_Color", 1)]
		[XmlIgnore]
		public XmlColor Stroke {
			get { 
				return xclrStroke; 
			}
			
			set {
				xclrStroke = value;	
			}
			
		}
		
		bool enabled = true;
		
		[XmlAttribute("enabled")]
		public bool Enabled {
		  get {
		    return enabled;
		  }
		  set {
		    enabled = value;
		  }
		}

		[DisplayAttribute("_Thickness", 2)]
		[XmlAttribute("stroke-thickness")]
		[Number(0.0, 0.25, 0.0, DisplayScaler=4)]
		public float StrokeThickness {
			get {
				return strokeThickness;
			}
			set {
				strokeThickness = value;		
			}
		}
		
		/// <summary>
		/// False when the style is disabled or the thickness is zero or less.
		/// </summary>
		[XmlIgnore]
		public bool Visible {
			get {
				return (enabled && StrokeThickness > 0);
			}
		}
		
		/// <summary>
		/// Returns null when thickness or level is not positive, or when the URL resolves to
		/// neither gradient type. A gradient contributes only its first stop, and that color, like
		/// a plain color, is multiplied by level. The caller owns and must dispose the pen.
		/// </summary>
		public static Pen CreateStroke(Node contextNode, XmlColor color, float thickness, double level) {
		Pen pen = null;

		if (thickness > 0 && level > 0) {
		if (!String.IsNullOrEmpty(color.Url)) {
			
			Node node = contextNode.FindChildById(color.Url);

			if (node is RadialGradientNode) {
			  RadialGradientNode rg = (RadialGradientNode)node;
			
			  GradientStop resultValue = (GradientStop)(rg.Stops[0]);
			  pen = new Pen((resultValue.Color * level).Color, thickness);
			}
			else if (node is GradientNode) {
			  GradientNode rg = (GradientNode)node;
			
			  GradientStop resultValue = (GradientStop)(rg.Stops[0]);
			  pen = new Pen((resultValue.Color * level).Color, thickness);
			}
		}
		else {
		  pen = new Pen((color * level).Color, thickness);
		}
		}
		
		return pen;
		}

		/// <summary>
		/// Uses this style's own color and thickness; the overload below fixes level at 1.
		/// </summary>
		public Pen CreateStroke(Node contextNode, double level) {
		  return CreateStroke(contextNode, xclrStroke, strokeThickness, level);
		}

		public Pen CreateStroke(Node contextNode) {
		  return CreateStroke(contextNode, xclrStroke, strokeThickness, 1);
		}
	}
	
}

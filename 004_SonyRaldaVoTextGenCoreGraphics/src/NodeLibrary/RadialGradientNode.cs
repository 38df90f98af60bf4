/*
 * Holds the five float values cx, cy, radius, fx and fy for a radial gradient, each zero by
 * default and read or written as an XML attribute of the same name; the type itself does no
 * drawing. The parameterized constructor sets the inherited Id together with all five values.
 */
using System.Xml.Serialization;
using System.Drawing.Drawing2D;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary
{
	public class RadialGradientNode : GradientNode
	{
		float cx = 0.0F;
		float cy = 0.0F;
		float radius = 0.0F;
		float fx = 0.0F;
		float fy = 0.0F;

		public RadialGradientNode()
            : base()
		{
		}

		public RadialGradientNode(string id, float cx, float cy, float radius, float fx, float fy)
			: base()
		{
			Id = id;
			this.cx = cx;
			this.cy = cy;
			this.radius = radius;
			this.fx = fx;
			this.fy = fy;
		}

		#region xml properties

		[XmlAttribute("cx")]
		public float Cx
		{
			get
			{
				return cx;
			}
			set
			{
				cx = value;
			}
		}

		[XmlAttribute("cy")]
		public float Cy
		{
			get
			{
				return cy;
			}
			set
			{
				cy = value;
			}
		}

		[XmlAttribute("radius")]
		public float Radius
		{
			get
			{
				return radius;
			}
			set
			{
				radius = value;
			}
		}

		[XmlAttribute("fx")]
		public float Fx
		{
			get
			{
				return fx;
			}
			set
			{
				fx = value;
			}
		}

		[XmlAttribute("fy")]
		public float Fy
		{
			get
			{
				return fy;
			}
			set
			{
				fy = value;
			}
		}
		#endregion
	}
}

using System.Xml.Serialization;
using System.Drawing.Drawing2D;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary
{
	/// <summary>
	/// Linear gradient settings serialized as XML attributes: the gradient runs from (x1, y1) to
	/// (x2, y2). As in SVG, the defaults run from (0, 0) to (1, 0), left to right across the
	/// bounding box.
	/// </summary>
	public class LinearGradientNode : GradientNode
	{
		float x1 = 0.0F;
		float y1 = 0.0F;
		float x2 = 1.0F;
		float y2 = 0.0F;

		public LinearGradientNode()
            : base()
		{
		}

		public LinearGradientNode(string id, float x1, float y1, float x2, float y2)
			: base()
		{
			Id = id;
			this.x1 = x1;
			this.y1 = y1;
			this.x2 = x2;
			this.y2 = y2;
		}

		#region xml properties

		[XmlAttribute("x1")]
		public float X1
		{
			get
			{
				return x1;
			}
			set
			{
				x1 = value;
			}
		}

		[XmlAttribute("y1")]
		public float Y1
		{
			get
			{
				return y1;
			}
			set
			{
				y1 = value;
			}
		}

		[XmlAttribute("x2")]
		public float X2
		{
			get
			{
				return x2;
			}
			set
			{
				x2 = value;
			}
		}

		[XmlAttribute("y2")]
		public float Y2
		{
			get
			{
				return y2;
			}
			set
			{
				y2 = value;
			}
		}
		#endregion
	}
}

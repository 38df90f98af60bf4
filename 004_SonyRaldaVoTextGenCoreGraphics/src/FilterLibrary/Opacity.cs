/*
 * A filter that multiplies the image by a single opacity value through the base filter's
 * ProcessCore callback, working directly on the locked source image and returning that same lock.
 */
using Sony.RaldaVo.TextGen.CorePrimitives;
using System.Xml.Serialization;

namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
	public class Opacity : StandardFilter
	{
		private double opacity = 1.0;

		public Opacity()
		{
			this.ProcessCore += new ProcessCallback(this.Opacity_ProcessCore);
		}

		public Opacity(double opacity)
			: this()
		{
			this.Value = opacity;
		}

		[Display("_Opacity", 0)]
		public double Value
		{
			get { return opacity; }
			set { opacity = value; }
		}

		public override string ToString()
		{
			return ResManager.GetDisplayString(typeof(Opacity), "_Opacity");
		}

		public override bool HasEffect
		{
			// Active only below 1.0: a value of 0.5 reports an effect, while 1.0 or 1.2 does not.
			get { return opacity < 1.0; }
		}

		private ImageLock Opacity_ProcessCore(ImageLock imageSrc, double pixelAspect)
		{
			Composite.Multiply(imageSrc,opacity,false);
			return imageSrc;
		}
	}
}

/*
 * Produces a vignette by blending an exterior image into the source through a softened mask. The
 * process callback builds the exterior as either a solid fill or a filtered clone. It then runs a
 * white image through the mask filter, an inverted ellipse or rounded rectangle. Below full
 * Strength it scales that mask through a LUT. Finally it calls the native MaskedFade, which writes
 * into the source image. Setting ExteriorEffectType rebuilds the exterior filter and setting
 * MaskType may rebuild the mask, which is why the constructor assigns both.
 */
namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
	using System;
	using System.Runtime.InteropServices;
	using System.Xml.Serialization;

	using Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;
	using Sony.RaldaVo.TextGen.CorePrimitives;

	/// <summary>
	/// Provides a filter that can be used alone or composited with other filters,
	/// adding a vignette effect around an image.
	/// </summary>
	public class Vignette : StandardFilter
	{
		/// <summary>
		/// Defines the effects that can be applied outside the ellipse or rectangle.
		/// </summary>
		public enum EffectType
		{
			[Display( "_None", 0 )]
			None,
			[Display( "_Blur", 0 )]
			Blur,
			/// <summary>
			/// The explicit 4 fixes the numeric values: None 0, Blur 1, Black 4, White 5,
			/// Transparent 6.
			/// </summary>
			[Display( "_Black", 0 )]
			Black = 4,
			[Display( "_White", 0 )]
			White,
			[Display( "_Transparent", 0 )]
			Transparent ,
		}

		public enum VignetteMaskType
		{
			[Display( "_Ellipse", 0 )]
			Ellipse,
			[Display( "_Rectangle", 0 )]
			Rectangle,
		}

		private EffectType exteriorType = EffectType.Blur;
		private StandardFilter exterior;
		private double strength = 1;
		/// <summary>
		/// This is the value the MaskType setter compares against when it decides whether to
		/// rebuild the mask.
		/// </summary>
		public VignetteMaskType maskType = VignetteMaskType.Rectangle;
		private StandardFilter mask;

		public Vignette()
			: base()
		{
			this.ProcessCore += new ProcessCallback( Vignette_ProcessCore );
			// Assigning through the property runs CreateEffect, so exterior is never left null
			// after construction.
			this.ExteriorEffectType = exteriorType;
			// mask is still null here, so the setter builds a rectangle mask even though the value
			// matches the field's default.
			this.MaskType = VignetteMaskType.Rectangle;
			this.FloatProcessingCapable = true;
		}

		public Vignette( bool enabled )
			: this()
		{
			this.Enabled = enabled;
		}


		#region PROPERTIES

		[PeerModifier]
		[Display( "_Exterior_effect", 0 )]
		public EffectType ExteriorEffectType
		{
			get
			{
				return this.exteriorType;
			}
			set
			{
				this.exteriorType = value;
				// Replaces any filter previously assigned through ExteriorEffect.
				this.exterior = this.CreateEffect( exteriorType );
			}
		}

		[Display( "_Strength", 1 )]
		[Number( 0, 1, 0, 0, 100 )]
		public double Strength
		{
			get
			{
				return strength;
			}
			set
			{
				strength = value;
			}
		}

		[Display( "", 2, Tags = "topleading" )]
		public StandardFilter ExteriorEffect
		{
			get
			{
				return exterior;
			}
			set
			{
				this.exterior = value;
			}


		}

		[Display( "_Vignette_shape", 3 )]
		public VignetteMaskType MaskType
		{
			get
			{
				return maskType;
			}
			set
			{
				try
				{
					// Rebuilds only when the shape changes or no mask exists yet. Setting the same
					// shape again keeps a customised mask.
					if( maskType != value || mask == null )
					{
						if(value == VignetteMaskType.Ellipse)
						{
							EllipseMask ellipseMask = new EllipseMask();
							ellipseMask.Inverted = true;
							ellipseMask.Blur = 0.2;
							ellipseMask.Width = 0.8;
							ellipseMask.Height = 0.8;
							mask  = ellipseMask;
						}
						else
						{
							RectangleMask rectangleMask = new RectangleMask();
							rectangleMask.Inverted = true;
							rectangleMask.Blur = 0.2;
							rectangleMask.Width = 0.8;
							rectangleMask.Height = 0.8;
							rectangleMask.CornerRadius = 0.15;
							mask  = rectangleMask;
						}
					}
				}
				catch( Exception ex )
				{
					throw ex;
				}
				maskType = value;
			}
		}

		[Display( "", 4, Tags = "topleading" )]
		public StandardFilter VignetteMask
		{
			get
			{
				return mask;
			}
			set
			{
				mask = value;
			}
		}

		#endregion // Properties


		/// <summary>
		/// Provides the human readable name
		/// </summary>
		/// <returns>The name of the Vignette class.</returns>
		public override string ToString()
		{
			return ResManager.GetDisplayString( typeof( Vignette ), "_Vignette" );
		}

		ImageLock Vignette_ProcessCore( ImageLock imageSrc, double pixelAspect )
		{
			ImageLock ext = null;
			ImageLock ret = imageSrc;

			switch( exteriorType )
			{
				// Black, White and Transparent use a solid image in the source's format, so the
				// exterior filter is not used. Blur falls to the default branch.
				case EffectType.Black:
					ext = ImageManager.Instance.GetFilledImageLock( imageSrc.Width, imageSrc.Height, imageSrc.PixelFormat, System.Drawing.Color.FromArgb( 255, 0, 0, 0 ) );
					break;
				case EffectType.White:
					ext = ImageManager.Instance.GetFilledImageLock( imageSrc.Width, imageSrc.Height, imageSrc.PixelFormat, System.Drawing.Color.FromArgb( 255, 255, 255, 255 ) );
					break;
				case EffectType.Transparent:
					ext = ImageManager.Instance.GetFilledImageLock( imageSrc.Width, imageSrc.Height, imageSrc.PixelFormat, System.Drawing.Color.FromArgb( 0, 0, 0, 0 ) );
					break;
				case EffectType.None:
					// With no exterior effect, the source is returned untouched and no mask is
					// built.
					return imageSrc;
				default:
					//apply exterior effect to a clone
					ext = ImageManager.Instance.Clone( imageSrc );
					ext = exterior.Process( ext, pixelAspect );
					break;
			}

			//use a white picture as the mask
			ImageLock maskImage = ImageManager.Instance.GetFilledImageLock( imageSrc.Width, imageSrc.Height,PixelFormat.PArgb32bpp ,System.Drawing.Color.FromArgb( 255, 255, 255, 255));
			// The mask filter shapes the white image into per-pixel weights that MaskedFade reads
			// from the 32bpp mask.
			maskImage = mask.Process( maskImage, pixelAspect );

			if( strength < 1 )
			{
				Gradient gradient = new Gradient();
				// Example: strength 0.5 gives Math.Round(127.5) = 128. The LUT ramps from 0 to
				// 128, so a full-white mask pixel is scaled to 128.
				int strengthValue =(int)(Math.Round(strength * 255));
				gradient.AddGradientPoint( 0.0, XmlColorFloat.FromArgb( 0, 0, 0, 0 ) );
				gradient.AddGradientPoint( 1, XmlColorFloat.FromArgb( strengthValue, strengthValue, strengthValue, strengthValue) );
				Vignette.LutNative( maskImage.Scan0, maskImage.Stride, maskImage.Width, maskImage.Height, gradient.GetLUT( 256 ) );
			}

			// The blend writes into ret, which is the source image, using ret's bytes per pixel.
			// The exterior has the same size and format as the source.
			Vignette.MaskedFadeNative( ret.Scan0, ret.Stride, ext.Scan0, ext.Stride, ret.BytesPerPixel, maskImage.Scan0, maskImage.Stride, ext.Width, ext.Height );
			// Only the temporary exterior and mask images are released; the caller keeps the
			// source.
			ext.Dispose();
			maskImage.Dispose();
			return ret;
		}

		/// <summary>
		/// Only Blur gets a real filter, a 0.1 Gaussian blur. Every other type gets a plain
		/// StandardFilter, which the process callback never uses for the solid-fill types.
		/// </summary>
		StandardFilter CreateEffect( EffectType effect )
		{
			StandardFilter filter = null;
			switch( effect )
			{
				case EffectType.Blur:
					filter = new GaussianBlur( 0.1, 0.1, ColorChannel.All );
					break;
				default:
					filter = new StandardFilter();
					break;
			}
			return filter;
		}

		#region Native Methods
		
		[DllImport("CoreGraphics.Native.dll", EntryPoint = "MaskedFade")]
		static extern bool MaskedFadeNative( IntPtr ptr0, int cbScan0, IntPtr ptr1, int cbScan1, int cbPixelImages, IntPtr maskPtr, int cbScanMask, int width, int height );
		
		[DllImport("CoreGraphics.Native.dll", EntryPoint = "Lut")]
		static extern bool LutNative( IntPtr ptr, int cbScan, int width, int height, ARGBPACKED[] lut );
		
		#endregion
	}
}

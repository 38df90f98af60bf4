/*
 * An in-place filter that runs up to three stages in order: a brightness stretch, an overlay of a
 * processed copy, then a vignette. For the overlay, a 32bpp copy of the image is desaturated,
 * optionally blurred, reshaped by a spline curve, and optionally tinted. It is converted to float
 * when the target is float, then composited back with Overlay mode at Strength opacity. The
 * embedded Vignette starts with exterior type None, so its stage is skipped until that type is
 * changed through VignetteEffect.
 */
namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
	using System;
	using System.Runtime.InteropServices;
	using System.Text;
	using System.Xml.Serialization;

	using Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;
	using Sony.RaldaVo.TextGen.CorePrimitives;

	/// <summary>
	/// Softlight class provides an high-level Effect that can be used on an upstream image.
	/// </summary>
	public class Softlight : StandardFilter
	{
		double diffusion = 0.2;
		double stretch = 0;
		double strength = 0.5;
		double lowTrim = 0;
		double highTrim = 0;
		double saturation = 0;
		double hue = 0.3;

		Vignette vignette = new Vignette();

		public Softlight()
			: base()
		{
			// Work happens in the in-place callback, so the filter modifies the image it is given.
			this.InplaceProcessCore += new InplaceProcessCallback( Softlight_InplaceProcessCore );
			// Keeps the vignette stage inactive by default; see the check at the end of the
			// process callback.
			vignette.ExteriorEffectType = Vignette.EffectType.None;
			this.FloatProcessingCapable = true;
		}



		#region  EFFECT PROPERTIES

		[Display( "_Stretch_range", 0, Category = "_Effect" )]
		[Number( 0, 1, 0, 0, 100 )]
		public double Stretch
		{
			get
			{
				return stretch;
			}
			set
			{
				stretch = value;
			}
		}

		[Display( "_Contrast", 1, Category = "_Effect" )]
		[Number( 0, 1, 0.5, 0, 100 )]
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

		[Number( 0, 0.5, 0.2, 0, 200 )]
		[Display( "_Diffusion", 2, Category = "_Effect" )]
		public double Diffusion
		{
			get
			{
				return diffusion;
			}
			set
			{
				diffusion = value;
			}
		}

		[Display( "_Low_trim", 3, Category = "_Effect" )]
		[Number( 0, 1, 0, 0, 100 )]
		public double LowTrim
		{
			get
			{
				return lowTrim;
			}
			set
			{
				lowTrim = value;
			}
		}

		[Number( 0, 1, 0, 0, 100 )]
		[Display( "_High_trim", 4, Category = "_Effect" )]
		public double HighTrim
		{
			get
			{
				return highTrim;
			}
			set
			{
				highTrim = value;
			}
		}

		[Number( 0, 1, 0, 0, 100 )]
		[Display( "_Tint", 5, Category = "_Effect" )]
		public double Saturation
		{
			get
			{
				return saturation;
			}
			set
			{
				saturation = value;
			}
		}

		[Display( "_Correction_hue", 6, Category = "_Effect" )]
		[Number( 0, 1, 0.3, 0, 360, NumberAttribute.NumericCategory.Linear )]
		public double Hue
		{
			get
			{
				return hue;
			}
			set
			{
				hue = value;
			}
		}

		#endregion //EFFECT PROPERTIES

		#region  VIGNETTE PROPERTIES
		[Display( "", 9, Category = "_Vignette" )]
		public StandardFilter VignetteEffect
		{
			get
			{
				return vignette;
			}
			set
			{
				// Anything assigned must be a Vignette, or the cast throws. A null value passes
				// the cast.
				vignette = (Vignette)value;
			}
		}
		#endregion  //VIGNETTE PROPERTIES

		public override string ToString()
		{
			return ResManager.GetDisplayString( typeof( Softlight ), "_Soft_Contrast" );
		}


		#region Efeect Overides

		#region Native Methods

		[DllImport( "CoreGraphics.Native.dll", EntryPoint = "LutWithAlphaClamp" )]
		static extern bool LutWithAlphaClampNative( IntPtr ptr, int cbScan, int width, int height, ARGBPACKED[] lut );
		#endregion //Native Methods

		void Softlight_InplaceProcessCore( ImageLock image, double pixelAspect )
		{
			if( stretch > 0 )
			{
				// Float images are scaled directly. Example: stretch 1 multiplies every channel by
				// 1.2.
				if( image.PixelFormat == PixelFormat.PArgbFloat )
				{
					// Linear stretch
					Composite.Multiply( image, 1 + stretch * 0.2, true );
				}
				else	// 8bpp
				{
					ARGBPACKED[] lut = new ARGBPACKED[ 256 ];
					for( int idx = 0; idx < 256; idx++ )
					{
						// Example with stretch 1: idx 200 gives 200*1.2+0.5 = 240.5, stored as
						// 240. idx 220 gives 264.5, which Math.Min caps at 255. Alpha maps to
						// itself.
						byte val = (byte)( Math.Min( idx * ( 1 + stretch * 0.2 ) + 0.5, 255 ) );
						lut[ idx ].b = val;
						lut[ idx ].g = val;
						lut[ idx ].r = val;
						lut[ idx ].a = (byte)idx;
					}

					LutWithAlphaClampNative( image.Scan0, image.Stride, image.Width, image.Height, lut );
				}
			}

			if( strength > 0 )
			{
				Desaturate desaturate = new Desaturate();


				// Every sub-filter works on this 32bpp copy, never on the original. The using
				// block releases the copy when the stage ends.
				using( ImageLock clone = ImageManager.Instance.Clone( image, PixelFormat.PArgb32bpp ) )
				{
					ImageLock buffer = desaturate.Process( clone, pixelAspect );

					if( diffusion > 0 )
					{
						GaussianBlur blur = new GaussianBlur( diffusion, diffusion, ColorChannel.All );
						buffer = blur.Process( buffer, pixelAspect );
					}

					if( lowTrim > 0 || highTrim > 0 )
					{
						// Generate Luts for the sub-filters

						Spline spline1 = new Spline( Spline.SplineType.TCB );
						double tension1 = 0;
						double bias1 = -1;
						// The trims pull the curve's ends toward the middle. Example: lowTrim 1
						// and highTrim 1 give p0 0.25 and p1 0.75, so the curve runs (0, 0.25),
						// (0.5, 0.5), (1, 0.75) and the gray range narrows to about 64..191.
						double p0 = 0.0 + lowTrim * 0.25;
						double p1 = 1 - highTrim * 0.25;

						spline1.AddValue( 0, p0, tension1, bias1, 0 );
						spline1.AddValue( 0.5, 0.5, tension1, 0, 0 );
						spline1.AddValue( 1, p1, tension1, bias1, 0 );

						ARGBPACKED[] lut1 = new ARGBPACKED[ 256 ];
						for( int idx = 0; idx < 256; idx++ )
						{
							double val = spline1.Evaluate( (double)idx / 255.0 );
							// Spline output can overshoot, so it is bounded to 0..255 before the
							// byte cast.
							byte valByte = (byte)Macro.bound( val * 255 + 0.5, 0, 255 );
							lut1[ idx ].b = valByte;
							lut1[ idx ].g = valByte;
							lut1[ idx ].r = valByte;
							lut1[ idx ].a = (byte)idx;
						}

						LutWithAlphaClampNative( buffer.Scan0, buffer.Stride, buffer.Width, buffer.Height, lut1 );
					}

					if( saturation > 0 )
					{
						//add gradient filter to change desaturate
						HslAdjust hueMap = new HslAdjust();
						hueMap.Mode = HslAdjust.AdjustmentMode.Tint;
						// Hue takes effect only here, so it changes nothing while Saturation is 0.
						hueMap.TintHue = (float)hue;
						hueMap.TintSaturation = (float)saturation;

						buffer = hueMap.Process( buffer, pixelAspect );
					}

					// The processed buffer is 32bpp. It is converted so both operands of the
					// composite share the float format.
					if( image.PixelFormat == PixelFormat.PArgbFloat )
					{
						buffer = ImageManager.Instance.Convert( buffer, PixelFormat.PArgbFloat );
					}

					// Strength sets the overlay opacity; 0 skips this whole stage through the
					// check above.
					Composite.CompositeOp( image, buffer, Composite.CompositeMode.Overlay, strength );
					buffer.Dispose();


				}
			}

			// The vignette runs only when it exists and its exterior type is not None.
			if( vignette != null && vignette.ExteriorEffectType != Vignette.EffectType.None )
			{
				image = vignette.Process( image, pixelAspect );
			}
		}
		#endregion // Efeect Overides
	}
}

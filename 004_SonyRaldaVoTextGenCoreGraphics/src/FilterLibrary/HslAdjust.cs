/*
 * A colour filter that hooks its processing routine into the base filter's ProcessCore callback in
 * its constructor. Each call builds a fresh colour matrix from the current mode and settings, then
 * returns that matrix applied to the source image. The properties only store fields that are read
 * at processing time, so a change takes effect on the next call. A second routine hands the scale
 * and offset values to a native in-place HSL routine instead of using a matrix.
 */
using System;
using Sony.RaldaVo.TextGen.CorePrimitives;

using System.Runtime.InteropServices;

namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
	public class HslAdjust : StandardFilter
	{
		/// <summary>
		/// Defaults to Tint, so a new instance with zero tint saturation simply removes all colour.
		/// </summary>
		private AdjustmentMode mode = AdjustmentMode.Tint;
		private float rotation;
		private float tintHue;
		private float tintSaturation;
		private Hsl offset;
		private Hsl scale;

		public HslAdjust()
		{
			this.ProcessCore += new ProcessCallback(this.HslAdjust_ProcessCore);
		}

		[Display("_Mode", 0)]
		public AdjustmentMode Mode
		{
			get
			{
				return mode;
			}
			set
			{
				mode = value;
			}
		}

		[Display("_Tint_hue", 1)]
		public float TintHue
		{
			get	
			{ 
				return tintHue; 
			}
			set	
			{ 
				tintHue = value; 
			}
		}

		[Display("_Tint_saturation", 2)]
		public float TintSaturation
		{
			get	
			{ 
				return tintSaturation;
			}
			set	
			{ 
				tintSaturation = value;
			}
		}

		[Display("_Offset", 3)]
		public Hsl Offset
		{
			get	
			{ 
				return offset;
			}
			set	
			{ 
				offset = value;
			}
		}

		[Display("_Scale", 4)]
		public Hsl Scale
		{
			get	
			{ 
				return scale;
			}
			set	
			{ 
				scale = value;
			}
		}

		[Display("_Rotation", 5)]
		public float Rotation
		{
			get	
			{ 
				return rotation; 
			}
			set	
			{ 
				rotation = value;
			}
		}

		public override string ToString()
		{
			return ResManager.GetDisplayString(typeof(HslAdjust),"_HSL_Adjust");
		}

		#region StandardFilter overrides

		/// <summary>
		/// True for every mode and value, including settings that may leave the image unchanged.
		/// </summary>
		public override bool HasEffect
		{
			get { return true; }
		}

		private ImageLock HslAdjust_ProcessCore(ImageLock imageSrc, double pixelAspect)
		{
			ColorMatrixClass mat = new ColorMatrixClass();
			switch (mode)
			{
				case AdjustmentMode.Rotate:
					// Rotation is held in degrees and converted to radians here; for example, 90
					// becomes about 1.5708.
					mat.HueRotate((float)(rotation*Math.PI/180.0),true);
					// Saturation runs after the hue rotation on the same matrix; a factor of one
					// keeps the rotated colours at their saturation.
					mat.Saturation(1.0f);
					break;
				case AdjustmentMode.Tint:
					// Tint first drains all saturation. Only when tintSaturation is positive is
					// the grey result recoloured toward tintHue; zero or a negative value leaves a
					// plain greyscale image.
					mat.Saturation(0.0f);
					if (tintSaturation > 0)
					{
						mat.Colorize(tintHue,tintSaturation * 0.299f);
					}
					break;
				case AdjustmentMode.ScaleOffset:
					mat.HueRotate(+(float)Math.PI / 3.0f, false);
					break;

			}
			// The matrix is applied once, after every step for the chosen mode has been added to
			// it.
			return mat.TransformImage(imageSrc,true);
		}
		#endregion
		#region Optimized codepath
		private void HslAdjust_InplaceProcessCore(ImageLock imageLock)
		{
			switch (mode)
			{
				case AdjustmentMode.ScaleOffset:
					HslScaleOffsetNative(imageLock.Scan0,imageLock.Stride,imageLock.Width,imageLock.Height,
						scale.hue,scale.saturation,scale.lightness,
						offset.hue,offset.saturation,offset.lightness);
					break;
				case AdjustmentMode.Tint:
					// In this path Tint uses zero hue and saturation scales and a lightness scale
					// of 1, then offsets by tintHue and tintSaturation.
					HslScaleOffsetNative(imageLock.Scan0,imageLock.Stride,imageLock.Width,imageLock.Height,
						0,0,1.0,
						tintHue,tintSaturation,0.0);
					break;
			}
		}

		[DllImport("CoreGraphics.Native.dll", EntryPoint = "HslScaleOffset")]
		private static extern bool HslScaleOffsetNative(IntPtr ptr, int cbScan, 
			int width, int height,double h_scale,double s_scale,double l_scale,double h_offset,double s_offset,double l_offset);
		#endregion

		public enum AdjustmentMode
		{
			Rotate,
			Tint,
			ScaleOffset
		};
	}
}

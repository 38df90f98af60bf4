/*
 * Runs image filters on locked images: a base class calls whichever processing delegate a subclass
 * registered, and two filters are built on it. Process prefers an in-place delegate, cloning
 * read-only locks first, and otherwise uses a copying delegate, disposing the input whenever a
 * different lock comes back. The base also blends parameters between two filters of the same type
 * through reflection, clones through XML serialization, lists and loads presets from resources,
 * and converts percent or pixel values with pixel-aspect correction. Defocus convolves tiles with
 * a rendered iris in FFT space on queued jobs, and Desaturate calls a native routine in place.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;
using Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
	/// <summary>
	/// Generic filter interface
	/// </summary>
	[XmlInclude(typeof(SimpleMask)), XmlInclude(typeof(Opacity)), XmlInclude(typeof(Titler)), XmlInclude(typeof(Desaturate)), XmlInclude(typeof(DropShadow)), XmlInclude(typeof(GaussianBlur))]
	[XmlInclude(typeof(DirectionalBlur)), XmlInclude(typeof(Glow)), XmlInclude(typeof(Defocus)), XmlInclude(typeof(FillLight)), XmlInclude(typeof(Softlight))]
	[XmlInclude(typeof(HslAdjust)), XmlInclude(typeof(Glint)), XmlInclude(typeof(Starburst)), XmlInclude(typeof(Vignette)), XmlInclude(typeof(Rays))]
	public class StandardFilter : IStandardFilter, IFilter, ICloneable
	{
		/// <summary>
		/// Provides presets for specifing the value as percent (which takes
		/// the image size into account) and as absolute pixel values.
		/// </summary>
		public enum FilterUnit
		{
			/// <summary>
			/// In GetPixelValue a Percent value is multiplied by the image width, or by
			/// ReferenceScale when that is set.
			/// </summary>
			Percent,
			/// <summary>
			/// A Pixel value is used as given, apart from the pixel-aspect correction.
			/// </summary>
			Pixel
		}

		/// <summary>
		/// In-place callbacks write into the lock they receive; Process hands them a writable lock.
		/// </summary>
		protected delegate void InplaceProcessCallback(ImageLock image, double pixelaspect);
		/// <summary>
		/// Copying callbacks return a result; if it is a different lock, Process disposes the
		/// input.
		/// </summary>
		protected delegate ImageLock ProcessCallback(ImageLock imageSrc, double pixelaspect);

		int secondarySortingKey;
		bool enabled = true;
		bool expandBoundingBox = true;
		bool floatProcessingCapable;
		/// <summary>
		/// GetPixelValue uses this in place of the width unless Macro.IsNaN reports it as not a
		/// number.
		/// </summary>
		double referenceScale = -9.999999999999998E+14;
		/// <summary>
		/// Filled on the first PresetDescriptions read and kept afterwards, keyed and sorted by
		/// preset index.
		/// </summary>
		SortedList presetDescriptions;
		ProcessCallback m_ProcessCore;
		InplaceProcessCallback m_InplaceProcessCore;
		/// <summary>
		/// Defaults to Percent, the enum's zero member, which matches the DefaultValue on
		/// DefaultUnitType.
		/// </summary>
		FilterUnit unitType;

		public StandardFilter()
		{
		}

		/// <summary>
		/// Process passes PArgbFloat images through untouched unless a subclass sets this in its
		/// constructor.
		/// </summary>
		[XmlIgnore]
		public bool FloatProcessingCapable
		{
			get
			{
				return floatProcessingCapable;
			}
			protected set
			{
				floatProcessingCapable = value;
			}
		}

		/// <summary>
		/// Extending classes override will implement their filter
		/// functionality here.
		/// </summary>
		protected event ProcessCallback ProcessCore
		{
			// Lock-free add: the combine is retried until no other thread swapped the delegate
			// between the read and the exchange.
			add
			{
				ProcessCallback prevHandler;
				ProcessCallback newHandler;
				do
				{
					prevHandler = m_ProcessCore;
					newHandler = (ProcessCallback)Delegate.Combine(prevHandler, value);
				} while (System.Threading.Interlocked.CompareExchange(ref m_ProcessCore, newHandler, prevHandler) != prevHandler);
			}
			remove
			{
				ProcessCallback prevHandler;
				ProcessCallback newHandler;
				do
				{
					prevHandler = m_ProcessCore;
					newHandler = (ProcessCallback)Delegate.Remove(prevHandler, value);
				} while (System.Threading.Interlocked.CompareExchange(ref m_ProcessCore, newHandler, prevHandler) != prevHandler);
			}
		}

		protected event InplaceProcessCallback InplaceProcessCore
		{
			add
			{
				InplaceProcessCallback prevHandler;
				InplaceProcessCallback newHandler;
				do
				{
					prevHandler = m_InplaceProcessCore;
					newHandler = (InplaceProcessCallback)Delegate.Combine(prevHandler, value);
				} while (System.Threading.Interlocked.CompareExchange(ref m_InplaceProcessCore, newHandler, prevHandler) != prevHandler);
			}
			remove
			{
				InplaceProcessCallback prevHandler;
				InplaceProcessCallback newHandler;
				do
				{
					prevHandler = m_InplaceProcessCore;
					newHandler = (InplaceProcessCallback)Delegate.Remove(prevHandler, value);
				} while (System.Threading.Interlocked.CompareExchange(ref m_InplaceProcessCore, newHandler, prevHandler) != prevHandler);
			}
		}

		/// <summary>
		/// The caller hands over ownership of image: the returned lock is either the same object or
		/// a new one, and the input is then disposed.
		/// </summary>
		public virtual ImageLock Process(ImageLock image, double pixelaspect)
		{
			ImageLock ret = image;
			// When the filter is disabled or reports no effect, the input is returned as is and is
			// not disposed.
			if (Enabled && HasEffect)
			{
				try
				{
					if (image.PixelFormat == PixelFormat.PArgbFloat && !FloatProcessingCapable)
					{
						// don't attempt filters which are not FloatProcessingCapable
						return ret;
					}

					// When both delegates are registered, only the in-place one runs.
					if (m_InplaceProcessCore != null)
					{
						ImageLock dup;

						// A read-only lock must not be written, so a writable clone replaces it.
						// The original is disposed here, and ret follows the clone so that the
						// finally block leaves it alone.
						if (image.LockType == ImageManager.LockType.ReadOnly)
						{
							dup = ImageLock.Clone(image, ImageManager.Instance);
							image.Dispose();
							image = dup;
							ret = image;
						}

						m_InplaceProcessCore(image, pixelaspect);
					}
					else if (m_ProcessCore != null)
					{
						// The delegate may return its input unchanged, as Defocus does for tiny
						// apertures, or a new lock.
						ret = m_ProcessCore(image, pixelaspect);
					}
				}
				catch (Exception ex)
				{
					throw ex;
				}
				finally
				{
					// If the delegate throws before ret changes, ret still equals image and the
					// input is not disposed here.
					if (ret != image) image.Dispose();
				}
			}
			return ret;
		}

		/// <summary>
		/// The base leaves the bounds unchanged; a filter that spreads pixels outward can grow the
		/// rectangle here.
		/// </summary>
		public virtual RectangleF ModifyBoundingRect(RectangleF rect, double pixelAspect)
		{
			return rect;
		}

		/// <summary>
		/// Blends this filter's parameters toward filterTo in place and leaves filterTo untouched;
		/// filters of different runtime types are ignored.
		/// </summary>
		public virtual void Interpolate(StandardFilter filterTo, double progress)
		{
			Type typeFrom = GetType();
			if (typeFrom != filterTo.GetType()) return;

			PropertyInfo[] mis = typeFrom.GetProperties();
			foreach (PropertyInfo mi in mis)
			{
				// Only readable and writable properties marked with DisplayAttribute take part.
				// Others, such as XMLDump, are still skipped below because they are neither double
				// nor StandardFilter.
				if (!(mi.CanRead && mi.CanWrite)) continue;
				if (mi.PropertyType.FullName == typeof(System.Object).FullName) continue;

				DisplayAttribute[] da = (DisplayAttribute[])mi.GetCustomAttributes(typeof(DisplayAttribute), true);
				if (da == null || da.Length < 1) continue; // don't treat non-param properties
				// Any failure while reading or writing a property is swallowed, so that property
				// keeps its value and the loop moves on.
				try
				{
					if (mi.PropertyType.FullName == typeof(System.Double).FullName)
					{
						double val1 = (double)DataBinding.GetProperty(this, mi.Name);
						double val2 = (double)DataBinding.GetProperty(filterTo, mi.Name);
						NumberAttribute[] na = (NumberAttribute[])mi.GetCustomAttributes(typeof(NumberAttribute), true);

						double progress2 = progress;
						// With Quantum 0.25 and progress 0.6, progress2 becomes floor(2.4) * 0.25
						// = 0.5, so the value moves in steps instead of continuously.
						if (na != null && na.Length > 0) // round the movement if we are using the quantum feature
						{
							double quant = na[0].Quantum;
							if (quant > 0)
								progress2 = Math.Floor(progress / quant) * quant;
						}
						// Linear blend: val1 10, val2 20 and progress2 0.5 give 15.
						double rev = val1 * (1 - progress2) + val2 * progress2;
						bool suspended;
						DataBinding.SetProperty(this, mi.Name, rev, out suspended);
					}
					else if (typeof(StandardFilter).IsAssignableFrom(mi.PropertyType))
					{
						StandardFilter val1 = (StandardFilter)DataBinding.GetProperty(this, mi.Name);
						StandardFilter val2 = (StandardFilter)DataBinding.GetProperty(filterTo, mi.Name);
						val1.Interpolate(val2, progress);
					}
				}
				catch (Exception)
				{
				}
			}
		}


		/// <summary>
		/// Copies by round-tripping through SerializerCache's XML serialization rather than copying
		/// fields.
		/// </summary>
		public virtual StandardFilter Clone()
		{
			return (StandardFilter)SerializerCache.CloneUsingXmlSerialization(this);
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		/// <summary>
		/// If this is false, the image being operated on will remain unchanged
		/// </summary>
		public bool Enabled
		{
			get
			{
				return enabled;
			}
			set
			{
				enabled = value;
			}
		}

		/// <summary>
		/// Debug switch shown as a parameter: setting it to true writes this filter to xmldump.xml.
		/// It always reads false, so the setting is never stored.
		/// </summary>
		[XmlIgnore, Display("Generate XML(Dbg)", 999, Tags = "Debug", Category = "*")]
		public bool XMLDump
		{
			get
			{
				return false;
			}
			set
			{
				if (value)
				{
					SerializerCache.Serialize(this, "xmldump.xml", true);
				}
			}
		}

		/// <summary>
		/// Indicates whether the filter causes any image change at all.
		/// Most filters will always return true regardless of filter parameters.
		/// </summary>
		public virtual bool HasEffect
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Stored as an XML attribute; with DefaultValue true the serializer can leave it out when
		/// it is true.
		/// </summary>
		[XmlAttribute("expandboundingbox")]
		[DefaultValue(true)]
		public bool ExpandBoundingBox
		{
			get
			{
				return expandBoundingBox;
			}
			set
			{
				expandBoundingBox = value;
			}
		}

		/// <summary>
		/// used for filters with the same assembly precendence
		/// to determine which goes first.
		/// </summary>
		[XmlIgnore]
		public int SecondarySortingKey
		{
			get
			{
				return secondarySortingKey;
			}
			set
			{
				secondarySortingKey = value;
			}
		}

		/// <summary>
		/// Used by GetPixelValue as the base for percent values in place of the scene width.
		/// </summary>
		[XmlIgnore]
		public double ReferenceScale
		{
			get
			{
				return referenceScale;
			}
			set
			{
				referenceScale = value;
			}
		}

		/// <summary>
		/// Resource names are searched for the resource path plus the type name plus ".Preset.".
		/// The remainder must split into exactly three dot parts: index, description and extension.
		/// For example, "Glow.Preset.2.Soft.xml" gives index 2 and "Soft", while a description
		/// containing a dot is skipped.
		/// </summary>
		public string[] PresetDescriptions
		{
			get
			{
				if (presetDescriptions == null)
				{
					presetDescriptions = new SortedList();
					string[] names = ResManager.GetResourceNames(this);
					string prefix = ResManager.ResourcePath(this, string.Empty) + GetType().Name + ".Preset.";
					foreach (string name in names)
					{
						int pos = name.IndexOf(prefix);
						if (pos >= 0)
						{
							string rest = name.Substring(pos + prefix.Length);
							string[] parts = rest.Split('.');
							if (parts.Length == 3)
							{
								// The index must parse as an invariant-culture integer and be
								// unique; otherwise int.Parse or SortedList.Add throws.
								int index = int.Parse(parts[0], CultureInfo.InvariantCulture);
								presetDescriptions.Add(index, parts[1]);
							}
						}
					}
				}

				// A fresh array is returned on each call, ordered by index; it is empty when no
				// resource matches.
				string[] ret = new string[presetDescriptions.Count];
				if (presetDescriptions.Count > 0)
					presetDescriptions.Values.CopyTo(ret, 0);
				return ret;
			}
		}

		/// <summary>
		/// Builds the same name pattern that PresetDescriptions parses, so Glow with index 2 and
		/// "Soft" gives "Glow.Preset.2.Soft.xml". Any failure yields null instead of an exception.
		/// </summary>
		public static StandardFilter CreateFromPreset(Type type, int index, string description)
		{
			try
			{
				string name = type.Name + ".Preset." + index.ToString(CultureInfo.InvariantCulture) + "." + description + ".xml";
				return (StandardFilter)SerializerCache.Deserialize(type, name, type);

			}
			catch (Exception)
			{
			}
			return null;
		}

		/// <summary>
		/// Provides presets for specifing the value as percent (which takes
		/// the image size into account) or as absolute pixel values.
		/// </summary>
		[DefaultValue(FilterUnit.Percent)]
		public FilterUnit DefaultUnitType
		{
			get
			{
				return unitType;
			}
			set
			{
				unitType = value;
			}
		}

		/// <summary>
		/// This function takes a value and returns the absolute scene scale.
		/// </summary>
		/// <param name="val">Value to translate to scene scale</param>
		/// <param name="width">Scene width in pixels</param>
		/// <param name="height">Scene height in pixels</param>
		/// <param name="pixelAspect">Pixel aspect ratio</param>
		/// <param name="vertical">Is specifying a vertical value described by
		/// the height parameter or a horizontal value described by the
		/// width parameter.</param>
		public double GetPixelValue(Double val, Double width, Double height, Double pixelAspect, bool vertical = false)
		{
			// Example with val 0.1, width 1920 and Percent: at pixel aspect 1 the result is 192
			// either way. At aspect 2 horizontal values are halved to 96 and vertical values stay
			// 192. At aspect 0.5 horizontal values stay 192 and vertical values become 96.
			double retVal = val;

			switch(unitType)
			{
				case FilterUnit.Percent:
					double usewidth = Macro.IsNaN(referenceScale) ? width : referenceScale;
					if (pixelAspect >= 1.0)
					{
						retVal = (val * usewidth)/(vertical ? 1.0 : pixelAspect);
					}
					else
					{
						retVal = val * usewidth * (vertical ? pixelAspect : 1.0);
					}
					break;
				// Pixel values get only the aspect correction: at aspect 2, a horizontal 10
				// becomes 5.
				case FilterUnit.Pixel:
					if (pixelAspect >= 1.0)
					{
						retVal = val/(vertical ? 1.0 : pixelAspect);
					}
					else
					{
						retVal = val * (vertical ? pixelAspect : 1.0);
					}
					break;
			}
			return retVal;
		}

	}


	/// <summary>
	/// Defocus applies an oval or polygon defocus
	/// </summary>
	public class Defocus : StandardFilter
	{
		/// <summary>
		/// Simulated iris shape
		/// </summary>
		public enum IrisShape
		{
			/// <summary>
			/// Round
			/// </summary>
			[DisplayAttribute("_Circle", 0)]
			Circle = 0,

			/// <summary>
			/// Pentagon has five sides
			/// </summary>
			[Display("_Pentagon", 0)]
			Pentagon = 5,

			/// <summary>
			/// Hextagon has six sides
			/// </summary>
			[Display("_Hexagon", 0)]
			Hexagon = 6,

			/// <summary>
			/// Heptagon has seven sides
			/// </summary>
			[Display("_Heptagon", 0)]
			Heptagon = 7,

			/// <summary>
			/// Octagon has eight sides
			/// </summary>
			[Display("_Octagon", 0)]
			Octagon = 8
		}

		/// <summary>
		/// A fraction of the larger image side, with the width scaled by pixel aspect: 0.02 on
		/// 1920x1080 at aspect 1 gives 38.4 pixels.
		/// </summary>
		private double apertureRadius = 2.0E-2;
		private double curvature;
		private IrisShape irisShape = IrisShape.Circle;
		private double orientation;
		/// <summary>
		/// Bloom threshold and strength are passed to FFTImage.SetImage for every tile.
		/// </summary>
		private double bloomThreshold = 0.99;
		private double bloomStrength = 2.0;
		private bool reduceFlicker;
		private bool tileoverlay;
		private bool kerneloverlay;

		/// <summary>
		/// Used only for ReduceFlicker; it writes a 3x3 blur of the source buffer into the
		/// destination buffer.
		/// </summary>
		[DllImport("CoreGraphics.Native.dll", EntryPoint = "Blur3x3")]
		private static extern bool Blur3x3Native(IntPtr ptrDst, Int32 cbScanDst, IntPtr ptr, Int32 cbScan, Int32 cbPixel, Int32 width, Int32 height);
		/// <summary>
		/// Matches Defocus_AsyncCore so that the tile work can be queued on AsyncJobs.
		/// </summary>
		private delegate void _Defocus_AsyncCore(ImageLock imageSrc, int ix, int iy, int tilesize, int overlap, ImageLock imageOut, FFTImage iris);



		/// <summary>
		/// Filter Constructor
		/// </summary>
		public Defocus()
		{
			FloatProcessingCapable = true;
			// Registers a copying callback, so Process lets Defocus return a new lock.
			this.ProcessCore += new ProcessCallback(Defocus_ProcessCore);
		}

		/// <summary>
		/// Size of blur
		/// </summary>
		[Display("_Radius", 0)]
		[NumberAttribute(0.0, 0.1, 0.02, 0.0, 100.0)]
		public double ApertureRadius
		{
			get
			{
				return apertureRadius;
			}
			set
			{
				apertureRadius = value;
			}
		}

		/// <summary>
		/// Shape of iris
		/// </summary>
		[Display("_Iris_shape", 1)]
		public IrisShape Iris
		{
			get
			{
				return irisShape;
			}
			set
			{
				irisShape = value;
			}
		}

		/// <summary>
		/// Angle of irises or orientation of irisShape
		/// </summary>
		[Display("_Orientation", 2)]
		[NumberAttribute(0.0, 360.0, 0.0, 0.0, 1.0)]
		public double Orientation
		{
			get
			{
				return orientation;
			}
			set
			{
				orientation = value;
			}
		}

		/// <summary>
		/// Curvature of individual iris
		/// </summary>
		[Display("_Disc_curvature", 3)]
		[NumberAttribute(-1.0, 1.0, 0.0, 0.0, 100.0)]
		public double Curvature
		{
			get
			{
				return curvature;
			}
			set
			{
				curvature = value;
			}
		}

		/// <summary>
		/// Brightness threshold at which to start bloom
		/// </summary>
		[NumberAttribute(0.5, 1.0, 1.0, 0.0, 100.0)]
		[Display("_Bloom_threshold", 4)]
		public double BloomThreshold
		{
			get
			{
				return bloomThreshold;
			}
			set
			{
				bloomThreshold = value;
			}
		}

		/// <summary>
		/// Increase blur for values over threshold of this much
		/// </summary>
		[Display("_Bloom_strength", 5)]
		[NumberAttribute(1.0, 50.0, 2.0, 0.0, 1.0)]
		public double BloomStrength
		{
			get
			{
				return bloomStrength;
			}
			set
			{
				bloomStrength = value;
			}
		}

		/// <summary>
		/// Prevent flickering of defocus while running
		/// </summary>
		[Display("_Reduce_flicker", 6)]
		public bool ReduceFlicker
		{
			get
			{
				return reduceFlicker;
			}
			set
			{
				reduceFlicker = value;
			}
		}

		/// <summary>
		/// Animation debugging aid: shows tile boundaries
		/// </summary>
		[Display("Tile Overlay(Dbg)", 7, Tags = "Debug")]
		public bool TileOverlay
		{
			get
			{
				return tileoverlay;
			}
			set
			{
				tileoverlay = value;
			}
		}

		/// <summary>
		/// Animation debugging aid: shows the kernel in the top left corner of the image
		/// </summary>
		[Display("Kernel Overlay(Dbg)", 8, Tags = "Debug")]
		public bool KernelOverlay
		{
			get
			{
				return kerneloverlay;
			}
			set
			{
				kerneloverlay = value;
			}
		}

		public override string ToString()
		{
			return ResManager.GetDisplayString(typeof(Defocus), "_Defocus");
		}

		/// <summary>
		/// Renders the convolution kernel: a transparent width x height image with a shape of
		/// diameter 2 * radius at its centre, filled with a radial gradient whose profile comes
		/// from the curvature.
		/// </summary>
		private ImageLock GetIris(double radius, int width, int height, double pixelAspect)
		{
			ImageLock ret = ImageManager.Instance.GetFilledImageLock(width, height, PixelFormat.PArgb32bpp, Color.FromArgb(0, 0, 0, 0));
			try
			{
				RadialGradientNode grad = new RadialGradientNode("gradient", 0.5f, 0.5f, 0.5f, 0.0f, 0.0f);
				grad.Visible = true;
				grad.CoordinateSpaceUnits = Node.CoordinateSpace.NormalizedBoundingBox;

				// Approximate the curve at 1/254 separation
				Curve fadeCurve = new Curve();
				// Negative curvature bends further: curvature -1 gives midOffset 0.6, curvature 1
				// gives 1.25, and 0 gives 1.
				double maxCurve = curvature < 0 ? 0.4 : 0.25;
				double midOffset = 1 + (curvature * maxCurve);
				fadeCurve.AddValue(0, new BezierValue(midOffset,     0, 0));
				fadeCurve.AddValue(1, new BezierValue(1,     -(1 - midOffset), 0));
				// 255 stops sampled at i/254. Curve output is scaled by 200 and clamped to 0..255,
				// so an output of 1 gives intensity 200 in all four channels.
				for (int i = 0; i < 255; i++)
				{
					double ord = i / 254.0;
					double pos = fadeCurve.Evaluate(ord);
					int intensity = Macro.bound((int)Math.Round(pos * 200.0), 0, 255);
					grad.Stops.Add(new GradientStop((float)ord, XmlColor.FromArgb(intensity, intensity, intensity, intensity)));
				}

				double irisWidth = 1.0;
				double irisHeight = 1.0;
				// Counters non-square pixels so that the iris looks round on screen: aspect 2
				// halves the width and aspect 0.5 halves the height. Aspects within 0.001 of 1 are
				// left alone.
				if (!Macro.IsWithinEpsilon(pixelAspect, 1.0, 0.001))
				{
					if (pixelAspect > 1.0)
						irisWidth /= pixelAspect;
					else
						irisHeight *= pixelAspect;
				}
				// Together these steps centre the unit-square shape on the tile, size it to the
				// aperture diameter and rotate it by Orientation degrees.
				Matrix2D transform = new Matrix2D();
				transform.Translate((float)(width / 2.0), (float)(height / 2.0));
				transform.Rotate((float)orientation);
				transform.Scale((float)(radius * 2.0 * irisWidth), (float)(radius * 2.0 * irisHeight));
				transform.Translate(-0.5f, -0.5f);


				ShapeNode shape = null;
				// Circle draws an ellipse; every other shape draws a polygon whose point count is
				// the enum's numeric value, for example Hexagon = 6.
				switch (Iris)
				{
					case IrisShape.Circle:
						var ell = new EllipseNode();
						ell.RectangleF = new RectangleF(0.0f, 0.0f, 1.0f, 1.0f);

						shape = ell;
						break;
					default:
						var star = new StarShape();
						star.PolygonMode = true;
						star.Points = (int)Iris;
						shape = star.BaseNode;
						break;
				}

				shape.Visible = true;
				shape.Add(grad);
				// The fill refers to the gradient by the id "gradient" that was given to its
				// constructor.
				shape.Style._fillString = "url(#gradient)";

				shape.DrawTo(ret, transform);
			}
			catch (Exception ex)
			{
				// The image created above is released before rethrowing, so a failed render does
				// not leak it.
				ret.Dispose();
				throw ex;
			}
			return ret;
		}

		/// <summary>
		/// Convolves one tile on a worker. The kernel must already be tilesize square, because the
		/// FFT multiply pairs the two transforms element by element.
		/// </summary>
		private void Defocus_AsyncCore(
			ImageLock imageSrc,
			int ix,
			int iy,
			int tilesize,
			int overlap,
			ImageLock imageOut,
			FFTImage iris)
		{
			// Assume that image sizes are all the same (due to our tiling restrictions)
			if (iris.Width != tilesize || iris.Height != tilesize)
			{
				throw new System.ArgumentException("tile size mismatch");
			}
			using (FFTImage fftimg = new FFTImage())
			{
				// Convolve image with iris
				fftimg.SetImage(imageSrc, ix, iy, tilesize, tilesize, false, bloomThreshold, bloomStrength, FFTImage.ImageType.MergedChannels);
				fftimg.Multiply(iris);

				// Extract a tile. the inset removes the blur that was eaten up in the corners
				int inset = overlap / 2;
				// The convolution smears into the tile edges, so only the inner square is written
				// back: tilesize 512 with overlap 64 gives a 448 square at inset 32.
				fftimg.GetImage(imageOut, ix, iy, inset, inset, tilesize - overlap, tilesize - overlap);
			}
		}

		private void Defocus_Core(ImageLock imageSrc, int ix, int iy, int tilesize, int overlap, params object[] args)
		{
			// The argument order must match the extra arguments that Defocus_ProcessCore passes to
			// IterateThroughTiles: job list, destination, kernel.
			ArrayList list = (ArrayList)args[0];
			ImageLock imageOut = (ImageLock)args[1];
			FFTImage iris = (FFTImage)args[2];

			AsyncJobs.Job job = AsyncJobs.Instance.CreateAndQueueJob(
				new _Defocus_AsyncCore(Defocus_AsyncCore),
				new object[] { imageSrc, ix, iy, tilesize, overlap, imageOut, iris });

			// Each job is recorded so that the caller can wait for all of them and collect their
			// errors.
			list.Add(job);
		}

		private void Defocus_TileOverlay(ImageLock imageSrc, int ix, int iy, int tilesize, int overlap, params object[] args)
		{
			RectangleNode rectnode = new RectangleNode();
			rectnode.Visible = true;
			rectnode.RectangleF = new RectangleF(ix, iy, tilesize, tilesize);
			rectnode.Style = new ShapeNodeStyle(
				Color.FromArgb(0, 128, 64, 64),
				Color.FromArgb(128, 128, 128, 255),
				2);

			// The destination is the only extra argument; each tile is drawn as a 2-pixel outline
			// on top of it.
			ImageLock imageDst = (ImageLock)args[0];
			rectnode.DrawTo(imageDst, null);
		}

		private ImageLock Defocus_ProcessCore(ImageLock imageSrc, double pixelAspect)
		{
			// we want pixelAspect to be included here so that the iris shape remains circular
			double diagonalSize = Math.Max(imageSrc.Width * pixelAspect, imageSrc.Height);
			double apertureSize = this.apertureRadius * diagonalSize;
			// Below half a pixel the blur would be invisible, so the input is returned without
			// being disposed.
			if (apertureSize < 0.5)
				return imageSrc;

			// The kernel is rendered at this tile size, which meets the size check in
			// Defocus_AsyncCore.
			int tileSize = FFTImage.GetBestTileSize(apertureSize, imageSrc.Width, imageSrc.Height);
			ImageLock imageDst = ImageManager.Instance.GetImageLock(imageSrc.Width, imageSrc.Height, imageSrc.PixelFormat);
			try
			{
				using (ImageLock imageKernel = GetIris(apertureSize, tileSize, tileSize, pixelAspect))
				{
					using (FFTImage kernel = new FFTImage(imageKernel, 0, 0, tileSize, tileSize, true))
					{
						ArrayList jobs = new ArrayList();

						// The pre-blur replaces the source: the original is disposed here and the
						// blurred copy is disposed by the finally block below.
						if (reduceFlicker)
						{
							ImageLock imageTmp = ImageManager.Instance.GetImageLock(imageSrc.Width, imageSrc.Height, imageSrc.PixelFormat);
							Blur3x3Native(imageTmp.Scan0, imageTmp.Stride, imageSrc.Scan0, imageSrc.Stride, imageSrc.BytesPerPixel, imageSrc.Width, imageSrc.Height);
							imageSrc.Dispose();
							imageSrc = imageTmp;
						}

						// Queues one convolution job per tile; tiles write to separate regions of
						// imageDst in parallel.
						FFTImage.IterateThroughTiles(imageSrc, apertureSize, (FFTImage.TileHandler)Defocus_Core, jobs, imageDst, kernel);

						// Every job is waited on before any error is raised, so no job is still
						// writing to imageDst or reading the kernel when they are disposed.
						foreach (AsyncJobs.Job job in jobs)
						{
							job.WaitForCompletion();
						}
						// Only the first failing job's exception, in queue order, is rethrown.
						foreach (AsyncJobs.Job job in jobs)
						{
							if (job.RuntimeException != null)
							{
								throw job.RuntimeException;
							}
						}
					}

					// overlay tile boundaries
					if (tileoverlay)
					{
						// Drawn after the convolution so that the outlines sit on top of the
						// result.
						FFTImage.IterateThroughTiles(imageSrc, apertureSize, (FFTImage.TileHandler)Defocus_TileOverlay, imageDst);
					}

					// overlay kernel by compisiting the kernel on top
					if (kerneloverlay && imageSrc.PixelFormat != PixelFormat.PArgbFloat)
					{
						Composite.Draw(imageDst, imageKernel, new RectangleF(0, 0, imageKernel.Width, imageKernel.Height), new Matrix2D(), CompositingMode.SourceCopy, InterpolationMode.Bilinear);
					}
				}
			}
			catch (Exception ex)
			{
				// The partly filled result is released; the source is still disposed by the
				// finally block.
				imageDst.Dispose();
				throw ex;
			}
			finally
			{
				// Defocus disposes its source on every path after the aperture check, including
				// the blurred copy made for ReduceFlicker.
				imageSrc.Dispose();
			}
			return imageDst;
		}
	}



	/// <summary>Desaturate</summary>
	public class Desaturate : StandardFilter
	{
		/// <summary>
		/// Works directly on the destination buffer using its stride and bytes per pixel;
		/// convertToMask receives GenerateLumaMask.
		/// </summary>
		[DllImport("CoreGraphics.Native.dll", EntryPoint = "Desaturate")]
		private static extern bool DesaturateNative(IntPtr ptrDst, Int32 cbScanDst, Int32 cbPixel, Int32 width, Int32 height, bool convertToMask);

		private bool lumaMask;

		/// <summary>Constructor</summary>
		public Desaturate()
		{
			// Registered as in-place, so Process clones read-only locks before this runs and lets
			// float images through.
			this.InplaceProcessCore += new InplaceProcessCallback(Desaturate_InplaceProcessCore);
			FloatProcessingCapable = true;
		}

		/// <summary>Constructor</summary>
		public Desaturate(bool lumaMask)
			: this()
		{
			GenerateLumaMask = lumaMask;
		}

		public bool GenerateLumaMask
		{
			get
			{
				return lumaMask;
			}
			set
			{
				lumaMask = value;
			}
		}

		public override string ToString()
		{
			return ResManager.GetDisplayString(typeof(Desaturate), "_Desaturate");
		}

		void Desaturate_InplaceProcessCore(ImageLock image, double pixelAspect)
		{
			// Rewrites the pixels of the lock it is given and allocates no new image.
			DesaturateNative(image.Scan0, (Int32)image.Stride, image.BytesPerPixel, image.Width, image.Height, lumaMask);
		}
	}
}

using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Sony.RaldaVo.TextGen.CoreGraphics;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary.MetaText;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;
using Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary;
using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;
using Sony.RaldaVo.TextGen.OFXInterop.Rtf;

namespace Sony.RaldaVo.TextGen.OFXInterop
{
	public class FilterObject : IFilterObject, IFilterFloatFormatExecute, ISimpleTextFilter, IFilterOpenCLFormatExecute
	{
		private FilterNode fnode = null;
		private ImageNode image = null;
		private ColorMatrixClass ColorMatrix = null;
		private System.Drawing.Color BackgroundFill = System.Drawing.Color.FromArgb(0, 0, 0, 0);
		// Values of path points and keyframes as they were before setParameters first moved them.
		private readonly ConditionalWeakTable<object, double[]> originalValues = new ConditionalWeakTable<object, double[]>();
		
		public FilterObject(FilterNode fnode)			
		{	
	        this.fnode=fnode;
			image = new ImageNode();
			fnode.Visible = true;
			image.Visible = true;
			fnode.Add(image); 
		}
		
		private void ApplyColorMatrix(ImageLock image, ColorMatrixClass matrix)
		{
			// The colour-matrixed copy is written back over the same image. SourceCopy replaces
			// alpha as well instead of blending over the original pixels.
			using (ImageLock texture = matrix.TransformImage(image, false))
			{
				// convert back to .NET
				using (System.Drawing.Bitmap bitmap = ImageManager.Instance.BitmapFromImageLock(image))
				{
					using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
					{
						using (System.Drawing.Bitmap srcBitmap = ImageManager.Instance.BitmapFromImageLock(texture))
						{
							g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
							g.DrawImage(srcBitmap, new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), 0, 0, srcBitmap.Width, srcBitmap.Height, System.Drawing.GraphicsUnit.Pixel);
						}
					}
				}
			}
		}
				
		/// <summary>
		/// Renders the filter into the destination image
		/// </summary>
		/// <param name="scanDst">pointer to image to process</param>
		/// <param name="cbScanDst">address offset to the next line</param>
		/// <param name="scanSrc">pointer to second image (for generator)</param>
		/// <param name="cbScanSrc">address offset to the next line of second image</param>
		/// <param name="width">image(s) width</param>
		/// <param name="height">image(s) height</param>
		/// <param name="pixelAspect">pixel aspect</param>
		/// <param name="progress">animation progress 0..1</param>
		public void Execute(System.IntPtr scanDst, int cbScanDst, System.IntPtr scanSrc, int cbScanSrc, int width, int height, double pixelAspect, double progress)
		{
			// Rendering, serialization and the text setters share this lock, so the filter is
			// never swapped or edited mid-frame.
			lock(this)
			{
				try
				{
					// detect direct render mode
					if (fnode.StandardFilter is Titler)
					{
					    Titler titler = (Titler)fnode.StandardFilter;
					    // With an infinite range there is no fixed length to map progress onto, so
					    // the timeline time is left unchanged.
					    if  (double.IsInfinity(titler.AnimationTimeline.Range) == false)
					    {
					        titler.AnimationTimeline.UpdateTime(titler.AnimationTimeline.Range * progress, true);
					    }
					    
						// The bitmap wraps the host's destination buffer directly, so rendering
						// writes into host memory without a copy. cbScanDst must be the host
						// stride.
						using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(width, height, cbScanDst, System.Drawing.Imaging.PixelFormat.Format32bppPArgb, scanDst))
						{
							using (ImageLock image = ImageManager.Instance.ConvertToImageLock(ImageManager.LockType.ReadWrite, bitmap, false))
							{
								// The destination is cleared to the background colour first,
								// because titler output is composited over it with SourceOver.
								Composite.Fill(image, BackgroundFill);
								RenderSettings rs = new RenderSettings(width, height, pixelAspect, 1.0f);
								rs.Background = System.Drawing.Color.FromArgb(0, 0, 0, 0);
								titler.RenderTo(image, rs, System.Drawing.Drawing2D.CompositingMode.SourceOver);

								// The matrix pass must follow the render, since it remaps the
								// placeholder colours chosen in setParameters.
								if (ColorMatrix != null)
								{
									ApplyColorMatrix(image, ColorMatrix);
								}
							}
						}
					}
					else
					{
						// create bitmap from native (Premultiplied 32-bit)
						using (System.Drawing.Bitmap dst = new System.Drawing.Bitmap(width, height, cbScanDst, System.Drawing.Imaging.PixelFormat.Format32bppPArgb, scanDst))
						{
							// get graphics object
							using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(dst))
							{
								// initial scaling matrix
								GraphicsState gs = new GraphicsState(graphics);
								// The source also wraps host memory. AutoDispose is turned off so
								// the node never disposes a bitmap it does not own.
								using (System.Drawing.Bitmap src = new System.Drawing.Bitmap(width, height, cbScanSrc, System.Drawing.Imaging.PixelFormat.Format32bppPArgb, scanSrc))
						        {						
									image.AutoDispose = false;
									image.Image = src;
									image.RectfSrc = new System.Drawing.RectangleF(0F, 0F, width, height);
									image.RectfDst = new System.Drawing.RectangleF(0F, 0F, width, height);
									
									gs.PushCompositingMode(System.Drawing.Drawing2D.CompositingMode.SourceOver);
									gs.PixelAspect = pixelAspect;
									fnode.OnDraw(gs);
									gs.PopCompositingMode();
									
									// The reference is dropped while the wrapper is still alive,
									// so the node cannot reach host memory after this call
									// returns.
									image.Image = null; // give up the bitmap...
						        }
							}
						}
					}
				}
				catch (Exception e)
				{
					throw e;
				}
			}
		}
		
		/// <summary>
		/// Loads the configuration from a stream
		/// </summary>
		/// <param name="stream">stream holding the serialized configuration</param>
		/// <param name="cbStream">byte length of stream</param>
		public void Deserialize(UCOMIStream stream, int cbStream)
		{
			try
			{
				// Deserialization happens outside the lock, and only the swap of the finished
				// filter is locked, keeping render stalls short.
				object serializeObject = FilterFactory3.Deserialize(fnode.StandardFilter.GetType(), stream, cbStream);
				lock (this)
				{
					fnode.StandardFilter = (StandardFilter)serializeObject;
				}
			}
			catch (Exception e) 
			{
				throw e;
			}
			finally
			{
				// always release stream, the host will not do so
				if (Marshal.IsComObject(stream)) Marshal.ReleaseComObject(stream);
			}
		}
		
		/// <summary>
		/// Interpolate two streams together
		/// </summary>
		/// <param name="strmOut">fade result</param>
		/// <param name="strmFrom">source stream</param>
		/// <param name="cbStreamFrom">source stream length</param>
		/// <param name="strmTo">destination stream</param>
		/// <param name="cbStreamTo">destination stream length</param>
		/// <param name="progress">fade progress 0..1</param>
		public void Interpolate(UCOMIStream strmOut, UCOMIStream strmFrom, int cbStreamFrom, UCOMIStream strmTo, int cbStreamTo, double progress)
		{
			try
			{
				lock (this)
				{
					// local copies of each source
					Type type = fnode.StandardFilter.GetType();
					// Both keyframes are deserialized as the current filter type.
					StandardFilter sourcefrom = (StandardFilter)FilterFactory3.Deserialize(type, strmFrom, cbStreamFrom);
					StandardFilter sourceto = (StandardFilter)FilterFactory3.Deserialize(type, strmTo, cbStreamTo);
					
					// local interpolate with result to target
					sourcefrom.Interpolate(sourceto, progress);
					
					// re-serialize copy
					FilterFactory3.Serialize(sourcefrom, strmOut);
				}
			}
			catch (Exception e) 
			{
				throw e;
			}
			finally
			{
				// always release stream, the host will not do so
				if (Marshal.IsComObject(strmOut)) Marshal.ReleaseComObject(strmOut);
				if (Marshal.IsComObject(strmFrom)) Marshal.ReleaseComObject(strmFrom);
				if (Marshal.IsComObject(strmTo)) Marshal.ReleaseComObject(strmTo);
			}
		}
		
		/// <summary>
		/// Serialize the current configuration
		/// </summary>
		/// <param name="stream">stream to receive data</param>
		public void Serialize(UCOMIStream stream)
		{
			try
			{
				lock (this)
				{
					FilterFactory3.Serialize(fnode.StandardFilter, stream);					
				}
			}
			catch (Exception e) 
			{
				throw e;
			}
			finally
			{
				// always release stream, the host will not do so
				if (Marshal.IsComObject(stream)) Marshal.ReleaseComObject(stream);
			}
		}
		/// <summary>
		/// Applies the filter to images in 128-bit float format
		/// </summary>
		/// <param name="scanDst">pointer to image to receive the result</param>
		/// <param name="cbScanDst">address offset to the next line</param>
		/// <param name="scanSrc">pointer to image to process</param>
		/// <param name="cbScanSrc">address offset to the next line of second image</param>
		/// <param name="width">image(s) width</param>
		/// <param name="height">image(s) height</param>
		/// <param name="pixelAspect">pixel aspect</param>
		/// <param name="progress">unused</param>
	    public void FloatFormatExecute(System.IntPtr scanDst, int cbScanDst, System.IntPtr scanSrc, int cbScanSrc, int width, int height, double pixelAspect, double progress)
		{
			try
			{
				// Both wrappers point at host memory in 128-bit float ARGB. No lock is taken on
				// this path.
				RawBitmap rawsrc = new RawBitmap(scanSrc, cbScanSrc, width, height, Sony.RaldaVo.TextGen.CoreGraphics.PixelFormat.PArgbFloat);
				RawBitmap rawdst = new RawBitmap(scanDst, cbScanDst, width, height, Sony.RaldaVo.TextGen.CoreGraphics.PixelFormat.PArgbFloat);
				
				using (ImageLock srcToProcess = new ImageLock(rawsrc, ImageManager.LockType.ReadOnly, null))
				{
					using (ImageLock resultImage = fnode.StandardFilter.Process(srcToProcess, pixelAspect))
					{
						using (ImageLock dstToResult = new ImageLock(rawdst, ImageManager.LockType.ReadWrite, null))
						{
							// The result image is copied into the host destination, then both
							// wrappers are released.
							dstToResult.Copy(resultImage);
						}
					}
				}
			}
			catch (Exception e) 
			{
				throw e;
			}
		}

/// <summary>
/// Provides information on the OpenCL platform to use.  Must be called prior to OpenCLFormatExecute.
/// </summary>
/// <remarks>
/// If this method is provided then its result is sufficient to replace FloatFormatExecute.  In this
/// case FloatFormatExecute will never be called.
/// </remarks>
/// <param name="clPlatform">Provides the cl_platform_id to be used.</param>
/// <param name="clContext">Provides the cl_context to be used.</param>
/// <param name="clDeviceID">Provides the cl_device_id to be used.</param>
/// <param name="clCommandQueue">Provides the cl_command_queue that must be used for submitting all work.</param>
/// <param name="pCompileProgram">A function pointer that can be passed to clCreateProgramWithSource().</param>
public void SetContext(IntPtr clPlatform, IntPtr clContext, IntPtr clDeviceID, IntPtr clCommandQueue, IntPtr pCompileProgram)
{
    OpenCLContext.Instance.SetContext(clPlatform, clContext, clDeviceID, clCommandQueue, pCompileProgram);
}

/// <summary>
/// Applies the filter to an image in OpenCL format.  SetContext() must be called before this function will succeed.
/// </summary>
/// <param name="scanDst">A pointer to the device memory where the processed image should be written to.</param>
/// <param name="scanSrc">A pointer to the device memory where the input image is.</param>
/// <param name="width">The width of the image in pixels.</param>
/// <param name="height">The height of the image in pixels.</param>
/// <param name="pixelAspect">The pixel aspect ratio as width/height.</param>
/// <param name="progress">The playhead position of the timeline.</param>
public void OpenCLFormatExecute(IntPtr scanDst, IntPtr scanSrc, int width, int height, double pixelAspect, double progress)
{
	try
	{
		lock(this)
		{
			if (fnode.StandardFilter is Titler)
			{
				Titler titler = (Titler)fnode.StandardFilter;
				if (double.IsInfinity(titler.AnimationTimeline.Range) == false)
				{
					titler.AnimationTimeline.UpdateTime(titler.AnimationTimeline.Range * progress, true);
				}

				// The title is rendered into a managed bitmap and then uploaded to device memory
				// with a flipped copy.
				using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb))
				{
					using (ImageLock dsm = ImageManager.Instance.ConvertToImageLock(ImageManager.LockType.ReadWrite, bitmap, false))
					{
						Composite.Fill(dsm, BackgroundFill);
						RenderSettings rs = new RenderSettings(width, height, pixelAspect, 1.0f);
						rs.Background = System.Drawing.Color.FromArgb(0, 0, 0, 0);
						titler.RenderTo(dsm, rs, System.Drawing.Drawing2D.CompositingMode.SourceOver);

						if (ColorMatrix != null)
						{
							ApplyColorMatrix(dsm, ColorMatrix);
						}

						OpenCLImage clim = new OpenCLImage(scanDst, width, height);
						clim.FlipCopyFromMemory(dsm.Scan0, dsm.Stride, dsm.Width, dsm.Height);
					}
				}
			}
			else
			{
				OpenCLImage srcim = new OpenCLImage( scanSrc, width, height);
				OpenCLImage dstim = new OpenCLImage(scanDst, width, height);

				// create bitmap from native (Premultiplied 32-bit)
				using (System.Drawing.Bitmap dst = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb))
				{
					// get graphics object
					using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(dst))
					{
						// initial scaling matrix
						GraphicsState gs = new GraphicsState(graphics);
						// The source is downloaded from device memory to a managed bitmap, drawn
						// on, and the finished bitmap is uploaded to scanDst.
						using (System.Drawing.Bitmap src = srcim.CopyToMemory())
						{						
							image.AutoDispose = false;
							image.Image = src;
							image.RectfSrc = new System.Drawing.RectangleF(0F, 0F, width, height);
							image.RectfDst = new System.Drawing.RectangleF(0F, 0F, width, height);
							
							gs.PushCompositingMode(System.Drawing.Drawing2D.CompositingMode.SourceOver);
							gs.PixelAspect = pixelAspect;
							fnode.OnDraw(gs);
							gs.PopCompositingMode();
							
							image.Image = null; // give up the bitmap...
						}
					}
					dstim.CopyFromMemory(dst);
				}
			}
		}
	}
	catch (Exception e) 
	{
		throw e;
	}
}
		
		private void CreateBaseNodeIfNeeded(Titler titler)
		{
			// Create new node if empty
			if (titler.MetaTextNodes.Count == 0)
			{
				MetaTextSpan span = new MetaTextSpan("Sample Text");
				MetaTextSource source = new MetaTextSource(span);

				// Create a new text node
				MetaTextNode newNode = new MetaTextNode(source);
				newNode.Visible = true;
				titler.MetaTextNodes.Add(newNode);
				// Prepare runs after the node is added to the titler.
				((IPrepareForDisplay)newNode).Prepare();
			}
		}
		
		/// <summary>
		/// Called to get the width and height of the text
		/// </summary>
		/// <remarks>
		/// The renderer will be set to a certain resolution and the width and
		/// height of the text at that resolution will be calculated.  Then the
		/// scale on the text will be set to 10 and the text will be measured
		/// again.
		/// </remarks>
		/// <param name="render_width">Current rendering width.</param>
		/// <param name="render_height">Current rendering height.</param>
		/// <param name="render_aspect">Current rendering aspect.</param>
		/// <param name="width">Text width at the rendering resolution.</param>
		/// <param name="height">Text height at the rendering resolution.</param>
		/// <param name="width10">Text width at a resolution of 10x.</param>
		/// <param name="height10">Text height at a resolution of 10x.</param>
		public void getTextSize(int render_width, int render_height, double render_aspect, ref double width, ref double height, ref double width10, ref double height10) {
			// Only process if there is a titler
			if (!(fnode.StandardFilter is Titler))
				return;
			lock (this)
			{
				Titler titler = (Titler)fnode.StandardFilter;

				// Make sure we have a text node indexed at 0
				CreateBaseNodeIfNeeded(titler);
							
				RenderSettings rs = new RenderSettings(render_width, render_height, render_aspect, 1);
				titler.SetScale(rs);
				// Sizes are measured at half the animation range. The original time is restored
				// afterwards.
				double old_time = titler.AnimationTimeline.Time;
				titler.AnimationTimeline.UpdateTime(0.5*titler.AnimationTimeline.Range, true);

				MetaTextNode mtn = titler.MetaTextNodes[0];

				width = mtn.BoundingRectangle.Width;
				height = mtn.BoundingRectangle.Height;

				// The scale stays at 10 when this returns; a later setParameters call sets it
				// again.
				mtn.EdTransform.Scale.X = 10;
				mtn.EdTransform.Scale.Y = 10;
				mtn.UpdateSubNodeMatrices();

				width10 = mtn.BoundingRectangle.Width;
				height10 = mtn.BoundingRectangle.Height;


				titler.AnimationTimeline.UpdateTime(old_time, true);
			}
		}

		/// <summary>
		/// Called to set the text
		/// </summary>
		/// <param name="text">The new text.</param>
		public void setText(string text)
		{
			// Only process if there is a titler
			if (!(fnode.StandardFilter is Titler))
				return;
			lock (this)
			{
				Titler titler = (Titler)fnode.StandardFilter;

				// Make sure we have a text node indexed at 0
				CreateBaseNodeIfNeeded(titler);

				// The text goes only to the first span, so at least one span has to exist.
				titler.MetaTextNodes[0].TextSource.Spans[0].Text = text;
				titler.MetaTextNodes[0].BuildHierarchy(true);
			}
		}
		

		public void setTextRtf(string text)
		{
			// Only process if there is a titler
			if (!(fnode.StandardFilter is Titler))
				return;
			lock (this)
			{
				Titler titler = (Titler)fnode.StandardFilter;

				// Make sure we have a text node indexed at 0
				CreateBaseNodeIfNeeded(titler);

				Group p = RtfLibrary.ParseRtf(text);
				Rtf.Block block = TextFormat.TextFromRtf(p);

				// Setting the RTF clears all the style
				MetaTextSource ts = titler.MetaTextNodes[0].TextSource;
				// Replacing the spans drops all earlier styling, and setParameters must be called
				// again to restore colours.
				ts.Spans.Clear();
				
				foreach (Line line in block.Lines)
				{
					foreach (var span in line.Spans)
					{						
						MetaTextSpan mtspan = new MetaTextSpan(span.Text);

						mtspan.Properties.FontFamily = span.State.FontFamily;
						// The RTF font size is divided by 10 to get the em size.
						mtspan.Properties.EmSize = span.State.FontSize / 10.0;
						mtspan.Properties.FontWeight = span.State.Bold ? MetaTextSpanProperties.FontWeightEnum.Bold : MetaTextSpanProperties.FontWeightEnum.Normal;
					    mtspan.Properties.FontStyle = span.State.Italic ? MetaTextSpanProperties.FontStyleEnum.Italic : MetaTextSpanProperties.FontStyleEnum.Normal; 
					    // Alignments other than these three keep the span's default.
					    switch (span.State.Alignment)
						{
							case TextAlignment.LeftAligned:
						        mtspan.Properties.LineAlignment = MetaTextSpanProperties.Alignment.Near;
								break;
							case TextAlignment.Centered:
						        mtspan.Properties.LineAlignment = MetaTextSpanProperties.Alignment.Center;
								break;
							case TextAlignment.RightAligned:
						        mtspan.Properties.LineAlignment = MetaTextSpanProperties.Alignment.Far;
								break;
						}
						
						ts.AddSpan(mtspan);
					}
				}
				titler.MetaTextNodes[0].BuildHierarchy(true);
			}
		}

		/// <summary>
		/// Called to set the font and size
		/// </summary>
		/// <param name="font">The new font.</param>
		/// <param name="size">The new size.</param>
		public void setStyle(string font, double size)
		{
			// Only process if there is a titler
			if (!(fnode.StandardFilter is Titler))
				return;
			Titler titler = (Titler)fnode.StandardFilter;

			// Make sure we have a text node indexed at 0
			CreateBaseNodeIfNeeded(titler);

			titler.MetaTextNodes[0].TextSource.Spans[0].Properties.FontFamily = font;
			titler.MetaTextNodes[0].TextSource.Spans[0].Properties.EmSize = size;
		}

		private Sony.RaldaVo.TextGen.CoreGraphics.XmlColor ConvertColor(ColorD c)
		{
			// Components in 0..1 are truncated to bytes. For example, 0.5 becomes 127 and 1.0
			// becomes 255.
			Sony.RaldaVo.TextGen.CoreGraphics.XmlColor color = Sony.RaldaVo.TextGen.CoreGraphics.XmlColor.FromArgb((int)(c.A * 255), (int)(c.R * 255), (int)(c.G * 255), (int)(c.B * 255));
			return color;
		}
	
		private Sony.RaldaVo.TextGen.CoreGraphics.XmlColorFloat ConvertColorFloat(ColorD c)
		{
			XmlColorFloat color = Sony.RaldaVo.TextGen.CoreGraphics.XmlColorFloat.FromArgb((float)c.A, (float)c.R, (float)c.G, (float)c.B);
			return color;
		}
		
		/// <summary>
		/// Adds a default effect list and a DropShadow if absent, so the result is never null.
		/// </summary>
		public DropShadow FindDropShadow(MetaTextNode mtn)
		{
			// If no list, create one
			if(mtn.ImageEffects == null)
				mtn.ImageEffects = MetaTextSubNode.CreateDefaultImageEffects();
			
			// Find the existing DropShadow
			foreach (StandardFilter sf in mtn.ImageEffects)
			{
				if (sf is DropShadow)
					return (DropShadow)sf;
			}
			// If none found, create one
			DropShadow ds = new DropShadow();
			mtn.ImageEffects.Add(ds);
			return ds;
		}

		public void setParameters(TextParameters parameters)
		{
			// Only process if there is a titler
			if (!(fnode.StandardFilter is Titler))
				return;
			lock (this)
			{
				Titler titler = (Titler)fnode.StandardFilter;

				// Make sure we have a text node indexed at 0
				CreateBaseNodeIfNeeded(titler);

				// Copy parameteres and convert to native format
				XmlColor background = ConvertColor(parameters.BackgroundColor);
				
				// A fully transparent background turns into a transparent fill whatever its RGB.
				BackgroundFill = background.Color.A > 0 ? background.Color : System.Drawing.Color.FromArgb(0,0,0,0);
				
				XmlColor text = ConvertColor(parameters.TextColor);
				XmlColor outline = ConvertColor(parameters.OutlineColor);
				
				// Use a matrix to apply oplacity because the native code doesn't use alpha
				if (background.Color.A > 0)
				{
					if (text.Color.A < 255 || outline.Color.A < 255)
					{
						// Channel-remapping matrix. The title is drawn with pure red for the
						// background, pure green for the text and pure blue for the outline. Red
						// then becomes the background colour, green the text colour and blue the
						// outline colour, each with its own alpha. Source alpha feeds nothing, and
						// the last row holds the zero translation.
						float[,] matrix =
						{
							{ background.XmlColorFloat.Red, background.XmlColorFloat.Green, background.XmlColorFloat.Blue, background.XmlColorFloat.Alpha, 0.0f}, // red values will be maped to red, green, blue, alpha
							{ text.XmlColorFloat.Red, text.XmlColorFloat.Green, text.XmlColorFloat.Blue, text.XmlColorFloat.Alpha, 0.0f}, // green values will be mapped to red, green, blue, alpha
							{ outline.XmlColorFloat.Red, outline.XmlColorFloat.Green, outline.XmlColorFloat.Blue, outline.XmlColorFloat.Alpha, 0.0f}, // blue values will be mapped to red, green, blue, alpha
							{ 0.0f, 0.0f, 0.0f, 0.0f, 0.0f}, 				  // alpha values will not be modified
							{ 0.0f, 0.0f, 0.0f, 0.0f, 1.0f}
						 };
						
						ColorMatrix = new ColorMatrixClass(matrix);
						
						// Placeholder colours must stay the pure primaries the matrix rows expect.
						// Any other value would mix the three target colours.
						background = Sony.RaldaVo.TextGen.CoreGraphics.XmlColor.FromArgb(255, 255, 0, 0);
						BackgroundFill = System.Drawing.Color.FromArgb(255, 255, 0, 0);
						
						text = Sony.RaldaVo.TextGen.CoreGraphics.XmlColor.FromArgb(255, 0, 255, 0);
						outline = Sony.RaldaVo.TextGen.CoreGraphics.XmlColor.FromArgb(255, 0, 0, 255);
						
						// A real drop shadow would be drawn in the placeholder colours and
						// remapped by the matrix, so it is switched off here, before the shadow
						// settings below read ShadowEnabled.
						parameters.ShadowEnabled = 0; // Disable real drop shadow (bitmap shadow can be used)
					}
					else
						ColorMatrix = null;
				}
				else
					ColorMatrix = null;
				
				foreach (MetaTextSpan mts in titler.MetaTextNodes[0].TextSource.Spans)
				{
					mts.Properties.Style.Fill = text;
					mts.Properties.Style.StrokeThickness = (float)parameters.OutlineWidth;
					mts.Properties.Style.Stroke = outline;
					mts.Properties.BackgroundStyle.Enabled = false; 
				}
				
				MetaTextNode mtn = titler.MetaTextNodes[0];
				
				mtn.EdTransform.Scale.X = parameters.Scale;
				mtn.EdTransform.Scale.Y = parameters.Scale;
				
				mtn.Tracking = parameters.Tracking;
				mtn.LineSpacingScaler = parameters.LineSpacing;
				
				mtn.UpdateSubNodeMatrices();
				
				double locX = parameters.LocationX;
				double locY = parameters.LocationY;
				
				if (parameters.LocationSizeX != 0 && parameters.LocationSizeY != 0)
				{
					var line0 = mtn.Lines[0];
					
					// Fraction of the first line's height lying above the baseline (0 - MinY over
					// the full height), halved and scaled to the 20-unit frame. For example, MinY
					// -8 and MaxY 2 give 8 / 10 / 2 * 20 = 8, which then multiplies LocationSizeY
					// for the top anchors.
					double distanceFromTop = (0 - line0.MinY) / (line0.MaxY - line0.MinY) / 2.0 * 20.0;
					
					switch(mtn.EdTransform.Center)
					{
						case EditableMatrix.CenterPosition.NearCenter: // middle left
							locX = parameters.LocationX - parameters.LocationSizeX;
							break;
						
						case EditableMatrix.CenterPosition.NearTop: // top left
							locX = parameters.LocationX - parameters.LocationSizeX;
							locY = parameters.LocationY - (parameters.LocationSizeY * distanceFromTop);
							break;
						
						case EditableMatrix.CenterPosition.CenterTop: // top center
							locY = parameters.LocationY - (parameters.LocationSizeY * distanceFromTop);
							break;
						
						case EditableMatrix.CenterPosition.FarTop: // top right
							locX = parameters.LocationX + parameters.LocationSizeX;
							locY = parameters.LocationY - (parameters.LocationSizeY * distanceFromTop);
							break;
						
						case EditableMatrix.CenterPosition.FarCenter: // middle right
							locX = parameters.LocationX + parameters.LocationSizeX;
							break;
						
						case EditableMatrix.CenterPosition.FarBaseline: // bottom right
							locX = parameters.LocationX + parameters.LocationSizeX;
							locY = parameters.LocationY + parameters.LocationSizeY;
							break;
						
						case EditableMatrix.CenterPosition.CenterBaseline: // bottom center
							locY = parameters.LocationY + parameters.LocationSizeY;
							break;
						
						case EditableMatrix.CenterPosition.NearBaseline: // bottom left
							locX = parameters.LocationX - parameters.LocationSizeX;
							locY = parameters.LocationY + parameters.LocationSizeY;
							break;
					}
				}
				
				mtn.EdTransform.Offset.X = locX;
				mtn.EdTransform.Offset.Y = locY;
				
				// scale off screen offset out to title safe zone
				if (mtn.Path.Enabled)
				{
					// Horizontal off-screen push, in frame units corrected for aspect. For
					// example, LocationSizeX 0.1 at 1920x1080 gives 0.1 * 20 * 1920 / 1080 ≈ 3.56.
					double offscreen_x_offset = parameters.LocationSizeX * 20.0 * parameters.RenderWidth / parameters.RenderHeight;
					
					
					foreach (var section in mtn.Path.Points)
					{
						// Points beyond ±10 are off screen. They move further outwards, together
						// with both control handles so the curve shape is kept. Points inside the
						// range stay put.
						double[] orig;
						if (!originalValues.TryGetValue(section.X, out orig))
						{
							orig = new double[] { section.X.Value, section.X.LeftControl, section.X.RightControl };
							originalValues.Add(section.X, orig);
						}
						if (orig[0] < -10.0)
						{
							section.X.Value = orig[0] - offscreen_x_offset;
							section.X.LeftControl = orig[1] - offscreen_x_offset;
							section.X.RightControl = orig[2] - offscreen_x_offset;
						}
						else if (orig[0]  > 10.0)
						{
							section.X.Value = orig[0] + offscreen_x_offset;
							section.X.LeftControl = orig[1] + offscreen_x_offset;
							section.X.RightControl = orig[2] + offscreen_x_offset;
						}
					}

				}
				
				DropShadow ds = FindDropShadow(mtn);
				
				if (ds != null)
				{
					Sony.RaldaVo.TextGen.CoreGraphics.XmlColorFloat c = ConvertColorFloat(parameters.ShadowColor);
					ds.Enabled = parameters.ShadowEnabled != 0;
					ds.Color = c;
					// Host shadow values are divided by 10. For example, an offset of 25 becomes
					// 2.5.
					ds.HorizontalOffset = parameters.ShadowOffsetX / 10.0;
					ds.VerticalOffset = parameters.ShadowOffsetY / 10.0;
					ds.Amount = parameters.ShadowBlur / 10.0;
				}
				
				// OFFSET ANIMATION ITSELF
				// Due to fundamental differences in texgen's internals, offsets need to be added to all offsets
				// on locX and locY, and shifted on interior offsets to prevent the title from moving
				OffsetAnimation(titler, locX, locY, parameters.LocationSizeX*20.0, parameters.LocationSizeY*20.0);
			}
		}

#region Offsetting Animation Code
		// Apply an offset to a value row animation, with specified offscreen offset
		private void OffsetTimelineRow(Sony.RaldaVo.TextGen.CoreGraphics.Timeline.Row row, double offset, double offscreen_offset)
		{
			// Skip region invalid or not a value row
			if (row == null || !(row is Timeline.ValueRow))
				return;
			
			Timeline.ValueRow valueRow = (Timeline.ValueRow)row;
			if (valueRow.BlockContainer.Function is CompositeCurve)
			{
				CompositeCurve cc = (CompositeCurve)valueRow.BlockContainer.Function;
				// Apply adjustment to all values
				foreach(double time in cc.Points.Keys)
				{
					// Keyframes inside (-10, 10) are on-screen positions and get the location
					// offset. A value of exactly -10 or 10 counts as off screen and is pushed
					// outwards by offscreen_offset.
					double[] orig;
					if (!originalValues.TryGetValue(cc.Points[time], out orig))
					{
						orig = new double[] { cc.Points[time].Value };
						originalValues.Add(cc.Points[time], orig);
					}
					if (orig[0] > -10.0 && orig[0] < 10.0)
					{
						cc.Points[time].Value = orig[0] + offset;
					}
					else if (orig[0] < 0) // left side offscreen
					{
						cc.Points[time].Value = orig[0] - offscreen_offset;
					}
					else // right side offscreen
					{
						cc.Points[time].Value = orig[0] + offscreen_offset;
					}
				}
			}
		}

		// Offset the animation itself
		private void OffsetAnimation(Titler titler, double offsetx, double offsety, double width, double height)
		{
			int index = 0; // Should only be index 0, I think
			
			// Only the first text node's offset rows are adjusted.
			var row = titler.AnimationTimeline.RowContainer.FindRow(titler, "MetaTextNodes." + DataBinding.IndexPropertyString(null, index) + ".EdTransform.Offset.X", true);
			OffsetTimelineRow(row, offsetx, width);
			
			row = titler.AnimationTimeline.RowContainer.FindRow(titler, "MetaTextNodes." + DataBinding.IndexPropertyString(null, index) + ".EdTransform.Offset.Y", true);
			OffsetTimelineRow(row, offsety, height);
		}
#endregion
		
#region Effect and Collection Code

		// Apply the specified text effect or collection effect to the text
		private void ApplyTextEffect(Titler titler, MetaTextEffect effect, int ixPos)
		{
			// The effect's node is cloned so the shared library entry is not changed. The current
			// text source is carried over so the text and its spans survive the swap.
			MetaTextNode node = (MetaTextNode)effect.TextNode.Clone();
			MetaTextSource textSrc = titler.MetaTextNodes[ixPos].TextSource;
			node.TextSource = textSrc;
			node.Selected = false;
			// Reload the metatext node
			titler.MetaTextNodes[ixPos] = node;
			titler.MetaTextNodes[ixPos].BuildHierarchy(true);
			
			var row = effect.TimelineRow.Clone();
			row.DataContext = titler;
			// Effect rows are stored with index -1 and get rebound to the target node position.
			row.ReplaceIndices("MetaTextNodes", -1, ixPos);
			
			// Clear old animation
			titler.AnimationTimeline.RowContainer.RemoveRow(titler, "MetaTextNodes." + DataBinding.IndexPropertyString(null, ixPos), true, false);
			// Add new animation
			titler.AnimationTimeline.RowContainer.AddRow(titler, row);
			
			// Force a refresh by using updatetime to 0 and back
			double oldTime = titler.AnimationTimeline.Time;
			// Moving to 0 and back forces the timeline to re-evaluate every row at the current
			// time.
			titler.AnimationTimeline.UpdateTime(0.0, true);
			titler.AnimationTimeline.UpdateTime(oldTime, true);
		}

		// Clear texts of all effects
		private void ClearTextEffect(Titler titler, int ixPos)
		{
			MetaTextSource textSrc = titler.MetaTextNodes[ixPos].TextSource;
			
			MetaTextNode node = new MetaTextNode(textSrc);
			node.Visible = true;
			
			// A reset node is centred, and that centre drives the anchor switch in setParameters.
			node.EdTransform.Center = EditableMatrix.CenterPosition.Center;
			
			titler.MetaTextNodes[ixPos] = node;
			titler.MetaTextNodes[ixPos].BuildHierarchy(true);
			
			// Clear old animation
			titler.AnimationTimeline.RowContainer.RemoveRow(titler, "MetaTextNodes." + DataBinding.IndexPropertyString(null, ixPos), true, false);
		}
		
		// Find a named text effect, either in the "Text" or in the custom category
		private MetaTextEffect FindNamedEffect(string name)
		{
			string name_lower = name.ToLower();
			var textCollection = LocalMetaTextCollection.Instance;
			
			foreach (var title in textCollection.Items) // "Titles" folder
			{
				// Matching ignores case. Preset items match on ID and custom items on Description,
				// and the first match wins.
				if (title.ID.ToLower() == name_lower)
					return title.Item.Effect;
			}
			
			foreach(var customitem in textCollection.CustomItems) // "Text" folder
			{
				if (customitem.Description.ToLower() == name_lower)
					return customitem.Effect;
			}
			
			return null;
		}
		
		public void applyCollection(string collection)
		{
			// Only process if there is a titler
			if (!(fnode.StandardFilter is Titler))
				return;
			lock (this)
			{
				Titler titler = (Titler)fnode.StandardFilter;

				// Make sure we have a text node indexed at 0
				CreateBaseNodeIfNeeded(titler);
				
				MetaTextEffect effect = FindNamedEffect(collection);
				// An unknown name, "_None" included, resets the node and removes its animation
				// instead of failing.
				if (effect != null) ApplyTextEffect(titler, effect, 0);
				else ClearTextEffect(titler, 0);
			}
		}
#endregion
		
#region Collection Count
		public int getNumberOfCollections()
		{
			var textCollection = LocalMetaTextCollection.Instance;
            // Collections, Custom Text
            return textCollection.Items.Count + textCollection.CustomItems.Count + 1;
		}
		
		public void getCollectionName(int index, out string name, out string id)
		{
            string none = ResManager.GetDisplayString(typeof(LocalMetaTextCollection), "_None");
			
			// Index 0 is always the "_None" entry. Preset items follow, then custom items, which
			// is why getNumberOfCollections adds 1.
			if (index == 0)
			{
				name = none;
				id = "_None";
				return;
			}
			index--;

			var textCollection = LocalMetaTextCollection.Instance;
			if (index < textCollection.Items.Count)
			{
				name = textCollection.Items[index].Description; // Description/"Fade In" etc is the name we want
				id = textCollection.Items[index].ID;            // ID is the Resource ID used to look up a string
				return;
			}
			// Custom items have no ID, so their Description serves as both name and id.
			// applyCollection's lookup also matches custom items by Description.
			if (index - textCollection.Items.Count < textCollection.CustomItems.Count) // Special handling for custom, which has no ID...
			{
				name = textCollection.CustomItems[index - textCollection.Items.Count].Description;
				id = textCollection.CustomItems[index- textCollection.Items.Count].Description; // This basically becomes unused...
				return;
			}
			// Shouldn't ever get here but just in case...
			name = none;
			id = "_None";
		}
#endregion
	}
}

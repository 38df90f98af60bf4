/*
 * CanvasNode is a rectangle node that also works as a layout container. It keeps a size (sizef), a
 * LayoutBox with margins, padding, border, minimums and a content rectangle, and an em size used
 * to resolve layout values. GenerateLayout flows visible child canvases into rows, places
 * explicitly positioned children afterwards, and then sets its own Dimensions, which may raise
 * DimensionChanged and the scroll events. Resize and ResizeNode both lead into GenerateLayout. A
 * size change inside the tree travels upward through ApplyLayoutChange and UpdateLayout, and is
 * stopped early by a fully clipped canvas. The clip flags shape both the drawn clip region and the
 * reported bounding box, and a skin (loaded or imported from SVG) is kept as a child canvas.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;
using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics.Layout;
using System.Collections.Generic;


namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary
{
	/// <summary>
	/// Laid out in pixels; values in other units are resolved against EmSize and the size of the
	/// containing canvas.
	/// </summary>
	public class CanvasNode : RectangleNode
	{
		public delegate void DimensionChangeHandler(CanvasNode canvas);
		public delegate void DynamicLayoutHandler(CanvasNode canvas, double layoutWidth, double layoutHeight);
		public delegate void AddScrollHandler(CanvasNode canvas, double heightInner, double heightOuter);
		public delegate void RemoveScrollHandler(CanvasNode canvas);
		public delegate void ScrollVisibilityChangeHandler(bool visible, double scrollWidth, LayoutValue.UnitType unit);
		/// <summary>
		/// Private parameterless type used only to wrap ApplyLayoutChange in
		/// ApplyLayoutChangeDelegate.
		/// </summary>
		private delegate void _applyLayoutChange();

		#region Members
		
		/// <summary>
		/// Last SvgImport given to ImportSvg, kept even when its import was deferred so
		/// PostDeserialize can finish it.
		/// </summary>
		SvgImport svg;

		/// <summary>
		/// Drives GenerateLayout: its content rectangle, margins, Min size and the Inlined,
		/// Overlay, ScaleOnly and explicit-position flags decide where children go.
		/// </summary>
		LayoutBox box = new LayoutBox();

		/// <summary>
		/// Backing size for Dimensions, RectangleF, BoundingBox and Contains; starts at 100 x 100.
		/// Writing the field directly, as the RectangleF setter does, raises no DimensionChanged.
		/// </summary>
		SizeF sizef = new SizeF(100.0f, 100.0f);

		/// <summary>
		/// Current skin child; SetSkin removes it by its Id before adding a replacement.
		/// </summary>
		CanvasNode skin = null;

		/// <summary>
		/// The four edge flags trim the bounding box in ModifyBoundingBox and clip drawing in
		/// OnInnerDraw. When all four are set, HandleLayoutChange stops upward propagation.
		/// </summary>
		bool clipLeft = false;

		bool clipRight = false;

		bool clipTop = false;

		bool clipBottom = false;

		/// <summary>
		/// When set, OnInnerDraw clips to the node's own path, and the edge flags are then not used
		/// for drawing.
		/// </summary>
		bool clipShape = false;

		bool autoscroll = false;

		bool autohover = false;

		bool autopress = false;

		/// <summary>
		/// When set, BoundingBox grows to include this point and it is passed to the drawing
		/// routine.
		/// </summary>
		LayoutPosition bubbleTail = null;

		LayoutPosition bubbleCenter = null;

		double bubbleSweep = 20.0;

		/// <summary>
		/// Em size handed to every LayoutValue conversion made by this node and its layout of
		/// children.
		/// </summary>
		double emSize = 10.0;

		/// <summary>
		/// Subscribers are called at the start of each non-scale-only GenerateLayout.
		/// </summary>
		DynamicLayoutHandler dynamicLayout = null;

		/// <summary>
		/// Static, so it counts GenerateLayout calls across all CanvasNode instances.
		/// </summary>
		private static int GenerateLayoutCalls = 0;

		DimensionChangeHandler dimensionChanged = null;

		AddScrollHandler addScroll = null;

		RemoveScrollHandler removeScroll = null;

		ScrollVisibilityChangeHandler scrollVisibilityChanged = null;

		#endregion

		#region Constructors

		/// <summary>
		/// Both constructors hook the same Draw and PreDraw handlers; an object built either way
		/// draws identically.
		/// </summary>
		public CanvasNode()
		{
			Draw += new DrawHandler(CanvasNode_Draw);
			PreDraw += new DrawHandler(CanvasNode_PreDraw);
		}

		public CanvasNode(string id, bool visible)
		{
			this.Id = id;
			this.Visible = visible;
			Draw += new DrawHandler(CanvasNode_Draw);
			PreDraw += new DrawHandler(CanvasNode_PreDraw);
		}

		#endregion

		#region Delegates & Events

		/// <summary>
		/// Lock-free accessor: it reads the current delegate, builds the combined or reduced one,
		/// and stores it only if the field still holds what was read. Otherwise it retries, so
		/// concurrent subscribers are not lost.
		/// </summary>
		public event DynamicLayoutHandler DynamicLayout
		{
			add
			{
				DynamicLayoutHandler o;
				DynamicLayoutHandler n;
				do
				{
					o = this.dynamicLayout;
					n = (DynamicLayoutHandler)System.Delegate.Combine(o, value);
				} while (System.Threading.Interlocked.CompareExchange(ref this.dynamicLayout, n, o) != o);
			}
			remove
			{
				DynamicLayoutHandler o;
				DynamicLayoutHandler n;
				do
				{
					o = this.dynamicLayout;
					n = (DynamicLayoutHandler)System.Delegate.Remove(o, value);
				} while (System.Threading.Interlocked.CompareExchange(ref this.dynamicLayout, n, o) != o);
			}
		}

		/// <summary>
		/// Raised by the Dimensions setter after a real size change, including the sizes written by
		/// GenerateLayout and SetSkin.
		/// </summary>
		public event DimensionChangeHandler DimensionChanged
		{
			add
			{
				DimensionChangeHandler o;
				DimensionChangeHandler n;
				do
				{
					o = this.dimensionChanged;
					n = (DimensionChangeHandler)System.Delegate.Combine(o, value);
				} while (System.Threading.Interlocked.CompareExchange(ref this.dimensionChanged, n, o) != o);
			}
			remove
			{
				DimensionChangeHandler o;
				DimensionChangeHandler n;
				do
				{
					o = this.dimensionChanged;
					n = (DimensionChangeHandler)System.Delegate.Remove(o, value);
				} while (System.Threading.Interlocked.CompareExchange(ref this.dimensionChanged, n, o) != o);
			}
		}

		/// <summary>
		/// Raised by GenerateLayout when the laid-out content height exceeds the available finite
		/// height, with content height first and available height second.
		/// </summary>
		public event AddScrollHandler AddScroll
		{
			add
			{
				AddScrollHandler o;
				AddScrollHandler n;
				do
				{
					o = this.addScroll;
					n = (AddScrollHandler)System.Delegate.Combine(o, value);
				} while (System.Threading.Interlocked.CompareExchange(ref this.addScroll, n, o) != o);
			}
			remove
			{
				AddScrollHandler o;
				AddScrollHandler n;
				do
				{
					o = this.addScroll;
					n = (AddScrollHandler)System.Delegate.Remove(o, value);
				} while (System.Threading.Interlocked.CompareExchange(ref this.addScroll, n, o) != o);
			}
		}

		/// <summary>
		/// Raised by GenerateLayout when the height is finite and the content fits within it plus
		/// 0.01.
		/// </summary>
		public event RemoveScrollHandler RemoveScroll
		{
			add
			{
				RemoveScrollHandler o;
				RemoveScrollHandler n;
				do
				{
					o = this.removeScroll;
					n = (RemoveScrollHandler)System.Delegate.Combine(o, value);
				} while (System.Threading.Interlocked.CompareExchange(ref this.removeScroll, n, o) != o);
			}
			remove
			{
				RemoveScrollHandler o;
				RemoveScrollHandler n;
				do
				{
					o = this.removeScroll;
					n = (RemoveScrollHandler)System.Delegate.Remove(o, value);
				} while (System.Threading.Interlocked.CompareExchange(ref this.removeScroll, n, o) != o);
			}
		}

		/// <summary>
		/// Not raised by layout here; NotifyScrollVisibilityChange forwards to it.
		/// </summary>
		public event ScrollVisibilityChangeHandler ScrollVisibilityChanged
		{
			add
			{
				ScrollVisibilityChangeHandler o;
				ScrollVisibilityChangeHandler n;
				do
				{
					o = this.scrollVisibilityChanged;
					n = (ScrollVisibilityChangeHandler)System.Delegate.Combine(o, value);
				} while (System.Threading.Interlocked.CompareExchange(ref this.scrollVisibilityChanged, n, o) != o);
			}
			remove
			{
				ScrollVisibilityChangeHandler o;
				ScrollVisibilityChangeHandler n;
				do
				{
					o = this.scrollVisibilityChanged;
					n = (ScrollVisibilityChangeHandler)System.Delegate.Remove(o, value);
				} while (System.Threading.Interlocked.CompareExchange(ref this.scrollVisibilityChanged, n, o) != o);
			}
		}
		
		#endregion

		#region Methods

		/// <summary>
		/// Passes the arguments straight to subscribers and does nothing when there are none.
		/// </summary>
		public void NotifyScrollVisibilityChange(bool visible, double scrollbarWidth, LayoutValue.UnitType unit)
		{
			if (this.scrollVisibilityChanged != null)
				this.scrollVisibilityChanged(visible, scrollbarWidth, unit);
		}

		#endregion

		#region Properties

		[XmlAttribute("autoscroll")]
		public bool AutoScroll
		{
			get { return this.autoscroll; }
			set { this.autoscroll = value; }
		}

		[XmlAttribute("autohover")]
		public bool AutoHover
		{
			get { return this.autohover; }
			set { this.autohover = value; }
		}

		[XmlAttribute("autopress")]
		public bool AutoPress
		{
			get { return this.autopress; }
			set { this.autopress = value; }
		}

		[XmlElement("dimensions")]
		public SizeF Dimensions 
		{ 
			get { return this.sizef; } 
			set 
			{ 
				// Tolerance used to decide whether an incoming size differs from the stored one.
				float epsilon = 0.0000001f;

				// The size is stored and the event raised only when Macro.IsOutsideEpsilon reports
				// a difference in width or height. This keeps repeated layouts at the same size
				// from re-raising DimensionChanged.
				if (Macro.IsOutsideEpsilon(this.sizef.Width, value.Width, epsilon) || Macro.IsOutsideEpsilon(this.sizef.Height, value.Height, epsilon))
				{
					this.sizef = value;

					if (this.dimensionChanged != null)
						this.dimensionChanged(this);
				}
			}
		}

		[XmlElement("bubble-tail")]
		public LayoutPosition BubbleTail
		{
			get { return this.bubbleTail; }
			set { this.bubbleTail = value; }
		}

		[XmlElement("bubble-center")]
		public LayoutPosition BubbleCenter
		{
			get { return this.bubbleCenter; }
			set { this.bubbleCenter = value; }
		}

		[XmlElement("bubble-sweep")]
		public double BubbleSweep
		{
			get { return this.bubbleSweep; }
			set { this.bubbleSweep = value; }
		}

		[XmlAttribute("emsize")]
		public double EmSize
		{
			get { return this.emSize; }
			set { this.emSize = value; }
		}

		/// <summary>
		/// The getter returns the full 0,0,width,height rectangle adjusted by the box's padding,
		/// resolved in pixels against the current size. The setter keeps only Width and Height,
		/// discards X and Y, and raises no DimensionChanged.
		/// </summary>
		[XmlElement("rect")]
		public override RectangleF RectangleF
		{
			get
			{
				LayoutValue.UnitType unit = LayoutValue.UnitType.Pixel;
				CookedMargin cm = box.GetCookedMargin(unit, EmSize, sizef.Width, sizef.Height, LayoutBox.MarginType.Padding);

				return cm.ApplyToRectangle(new RectangleF(0, 0, sizef.Width, sizef.Height));
			}
			set
			{
				sizef = new SizeF(value.Width, value.Height);
			}
		}

		[XmlElement("layout")]
		public LayoutBox Box
		{
			get
			{
				return box;
			}
			set
			{
				box = value;
			}
		}

		/// <summary>
		/// The getter always returns null, so XmlSerializer writes no svgimport element. The setter
		/// imports through ImportSvg with this node as the resource space, honouring the import's
		/// DelayedImport flag.
		/// </summary>
		[XmlElement("svgimport")]
		public SvgImport Import
		{
			get
			{
				return null;
			}
			set
			{
				ImportSvg(value, this, false);
			}
		}

		[XmlAttribute("clipleft")]
		public bool ClipLeft
		{
			get { return this.clipLeft; }
			set { this.clipLeft = value; }
		}

		[XmlAttribute("clipright")]
		public bool ClipRight
		{
			get { return this.clipRight; }
			set { this.clipRight = value; }
		}

		[XmlAttribute("cliptop")]
		public bool ClipTop
		{
			get { return this.clipTop; }
			set { this.clipTop = value; }
		}

		[XmlAttribute("clipbottom")]
		public bool ClipBottom
		{
			get { return this.clipBottom; }
			set { this.clipBottom = value; }
		}

		[XmlAttribute("clipshape")]
		public bool ClipShape
		{
			get { return this.clipShape; }
			set { this.clipShape = value; }
		}
		
		#endregion

		#region ImportSvg

		/// <summary>
		/// Imports right away unless the SvgImport asks for delayed import and importNow is false.
		/// The imported canvas is marked ScaleOnly, so GenerateLayout only rescales it, and it is
		/// installed as the skin with id svgskin.
		/// </summary>
		public void ImportSvg(SvgImport svg, object resourceSpace, bool importNow)
		{
			try
			{
				if (!svg.DelayedImport || importNow)
				{
					CanvasNode canvasNode = svg.Import(true, resourceSpace);

					canvasNode.box.ScaleOnly = true;

					SetSkin(canvasNode, "svgskin");
				}

				// Stored in both cases so a deferred import can be completed later by
				// PostDeserialize.
				this.svg = svg;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		
		#endregion

		#region Resizing

		/// <summary>
		/// With an empty Dimensions (0 x 0), the new size is also used as the old one. Both
		/// branches end in Resize(SizeF, SizeF), which lays out at the new size.
		/// </summary>
		public void Resize(float width, float height)
		{
			if (Dimensions.IsEmpty)
				Resize(new SizeF(width, height), new SizeF(width, height));
			else
				Resize(Dimensions, new SizeF(width, height));
		}

		/// <summary>
		/// Exposes ApplyLayoutChange as an untyped Delegate created from the private parameterless
		/// delegate type.
		/// </summary>
		public Delegate ApplyLayoutChangeDelegate
		{
			get
			{
				return (_applyLayoutChange)ApplyLayoutChange;
			}
		}

		/// <summary>
		/// Walks up through ancestor canvases and skips those whose box has no defined size. At the
		/// first one that has a defined size, it invalidates, re-lays out that ancestor, and
		/// invalidates again. If no ancestor qualifies, nothing happens.
		/// </summary>
		public void ApplyLayoutChange()
		{
			CanvasNode ancestorCanvas = (CanvasNode)this.GetParentOfType(typeof(CanvasNode));

			while (ancestorCanvas != null)
			{
				// -- Check if this CanvasNode parent is really a parent.  A CanvasNode
				// -- node may not be a layout container if it does not have a defined size.
				if (ancestorCanvas.Box != null && ancestorCanvas.Box.HasDefinedSize)
				{
					// -- We found our first ancestoral container.  We need to make sure that
					// -- we remove this whole tree in case our parent's layout changes too.
					CanvasNode containerCanvas = ancestorCanvas;

					// -- If we're explicitly positioned, don't affect parent layout
					if (box.IsExplicitlyPositioned)
						containerCanvas = this;

					// -- Find the parent tree, which will include our parent layout
					// -- and strip off display lists
					containerCanvas.Invalidate();

					// -- Update the layout of our ancester
					ancestorCanvas.UpdateLayout();

					// -- Invalidate the tree again in case the layout grew
					// -- larger than the display lists were created
					containerCanvas.Invalidate();

					// -- We're done, don't check higher hierarchies
					break;
				}

				// Climbs one canvas level when the current ancestor is not a sized container.
				ancestorCanvas = (CanvasNode)ancestorCanvas.GetParentOfType(typeof(CanvasNode));
			}
		}

		/// <summary>
		/// Updates layout caused by a change in size of a sub-container
		/// </summary>
		private void UpdateLayout()
		{
			// -- Calculate the bounding of my parent
			Matrix2D matrix = new Matrix2D();

			// Combines the node matrices between this node and Root, so both bounding boxes are
			// measured in the same space.
			ConcatenateNodeMatrices(matrix, 27u, this.Root);
			
			GraphicsState graphicsState = new GraphicsState(matrix);

			// Bounding box before re-layout, kept for comparison after layout.
			RectangleF boundingBox1 = CalculateBoundingBox(graphicsState, true, false, null);

			// -- Layout my children
			this.GenerateLayout(this.Dimensions.Width, this.Dimensions.Height, true);
			
			// -- Recalculate the bounding box
			RectangleF boundingBox2 = CalculateBoundingBox(graphicsState, true, true, null);

			// -- Inflate the inner boundary by epsilon
			boundingBox2.Inflate(0.01f, 0.01f);

			// -- If our new bounding box contains our first and did not grow past it, the container didn't change size
			RectangleF outerBox1 = boundingBox1;
			// The new box is grown by 0.01 and the old box by 0.02, so a size change is reported
			// only beyond that tolerance. Example: with an old box 0,0,100,50, a new right edge of
			// 100.005 fits both tests and returns, while 100.02 becomes 100.03 after inflation,
			// overflows the outer box, and propagates.
			outerBox1.Inflate(0.02f, 0.02f);

			// Contained both ways within tolerance means the size did not change, so ancestors are
			// not disturbed.
			if (boundingBox2.Contains(boundingBox1) && outerBox1.Contains(boundingBox2))
				return;
			
			// -- Size change, update parent
			this.HandleLayoutChange(this);
		}

		#endregion

		#region Node Members

		/// <summary>
		/// Clamps each flagged side of rect to this node's rectangle. Example: rect spanning x 0 to
		/// 200 with this node at 0 to 100 and ClipRight set gives 0 to 100. Unflagged sides pass
		/// through unchanged.
		/// </summary>
		public override RectangleF ModifyBoundingBox(RectangleF rect, RectangleF rectThisNode, double pixelAspect)
		{
			if (ClipLeft || ClipRight || ClipTop || ClipBottom)
			{
				float boundsLeft = rect.Left, boundsRight = rect.Right, boundsBottom = rect.Bottom, boundsTop = rect.Top;

				if (ClipLeft)
					boundsLeft = Math.Max(boundsLeft, rectThisNode.Left);

				if (ClipRight)
					boundsRight = Math.Min(boundsRight, rectThisNode.Right);

				if (ClipTop)
					boundsTop = Math.Max(boundsTop, rectThisNode.Top);

				if (ClipBottom)
					boundsBottom = Math.Min(boundsBottom, rectThisNode.Bottom);

				rect = new RectangleF(boundsLeft, boundsTop, boundsRight - boundsLeft, boundsBottom - boundsTop);
			}

			return rect;
		}

		/// <summary>
		/// Hook into node layout change by ancestors node to handle being clipped inside of the bounds
		/// of the clip region
		/// </summary>
		protected override void HandleLayoutChange(Node node)
		{
			// A canvas clipped on all four sides cannot grow outward, so the change is absorbed
			// here and base is never called. Only its own bounding box is recomputed, and only
			// when the notice came from another node.
			if (this.ClipLeft && this.ClipRight && this.ClipTop && this.ClipBottom)
			{
				// -- Fetch our matrix
				if (this != node)
				{
					Matrix2D matrix = new Matrix2D();

					this.ConcatenateNodeMatrices(matrix, 27u, this.Root);

					// -- Calculate the box with our new clip rectangle
					GraphicsState graphicsState = new GraphicsState(matrix);
					this.CalculateBoundingBox(graphicsState, true, true, null);
				}
			}
			else
			{
				base.HandleLayoutChange(node);
			}
		}

		#endregion

		#region Positioning

		/// <summary>
		/// Stores the position as pixel Top and Left on the content rectangle, creating one if
		/// needed, so layout keeps it. It then replaces the layout transform with a plain
		/// translation. Example: Pin(10, 20) leaves Top=20px, Left=10px and a translation of 10,
		/// 20.
		/// </summary>
		public void Pin(float xpos, float ypos)
		{
			LayoutValue ly = new LayoutValue(ypos, LayoutValue.UnitType.Pixel);
			LayoutValue lx = new LayoutValue(xpos, LayoutValue.UnitType.Pixel);

			if (this.box.ContentRectangle == null)
				this.box.ContentRectangle = new LayoutRectangle() { Top = ly, Left = lx };
			else
			{
				this.box.ContentRectangle.Top  = ly;
				this.box.ContentRectangle.Left = lx;
			}

			this.LayoutTransform.Reset();
			this.LayoutTransform.Translate(xpos, ypos);
		}

		/// <summary>
		/// Reads the position back from the content rectangle. It gives 0,0 unless both Top and
		/// Left exist and are in pixels.
		/// </summary>
		public PointF PinnedPosition
		{
			get
			{
				if (this.box.ContentRectangle == null || this.box.ContentRectangle.Top == null || this.box.ContentRectangle.Left == null
					|| this.box.ContentRectangle.Top.Type != LayoutValue.UnitType.Pixel || this.box.ContentRectangle.Left.Type != LayoutValue.UnitType.Pixel)
					return new PointF(0.0f, 0.0f);
				else
					return new PointF((float)this.box.ContentRectangle.Left.Value, (float)this.box.ContentRectangle.Top.Value);
			}
		}

		#endregion

		#region Skin

		public CanvasNode Skin
		{
			get { return this.skin; }
		}

		/// <summary>
		/// Replaces any earlier skin child, which it finds by Id, and renames the new one to id. A
		/// skin without a content rectangle gets the Full preset and also imposes its own size on
		/// this canvas through Dimensions, which may raise DimensionChanged.
		/// </summary>
		protected virtual void SetSkin(CanvasNode canvas, string id)
		{
			if (this.skin != null)
			{
				RemoveChildById(skin.Id);
				this.skin = null;
			}
			
			this.skin = canvas;
			this.skin.Id = id;

			if (this.skin.box.ContentRectangle == null)
			{
				this.skin.Box.ContentRectangle = new LayoutRectangle(LayoutRectangle.Preset.Full);
				Dimensions = this.skin.Dimensions;
			}

			this.Add(this.skin);
		}

		#endregion

		#region LoadSkin, Serialization and Other Methods

		/// <summary>
		/// With a resource space the skin is deserialized from a stream opened by ResManager for
		/// path; without one, path is given directly to Node.Deserialize. The result must be a
		/// CanvasNode for the cast to succeed.
		/// </summary>
		public void LoadSkin(object resourceSpace, string path, string id)
		{
			CanvasNode canvasNode = null;

			if (resourceSpace != null)
				canvasNode = (CanvasNode)Node.Deserialize(ResManager.GetStream(resourceSpace, path), resourceSpace, true, Host);
			else
				canvasNode = (CanvasNode)Node.Deserialize(path, Host);

			SetSkin(canvasNode, id);
		}

		[XmlAttribute("visible")]
		public override bool Visible
		{
			get { return base.Visible; }
			set
			{
				// Only a real change triggers work: layout is invalidated first, so the parent can
				// reflow around the shown or hidden node, and then the node is redrawn.
				if (this.Visible != value)
				{
					base.Visible = value;
					InvalidateLayout();
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Forwards a layout invalidation to the nearest canvas with a defined size that contains
		/// node. If none has one, the search stops at the topmost canvas. When that canvas is node
		/// itself, base handling runs. Otherwise the container's InvalidateLayout is called.
		/// </summary>
		protected override void HandleLayoutInvalidation(Node node)
		{
			if (this.NotificationEnabled)
			{
				Node originalNode = node;
				CanvasNode layoutContainer = (CanvasNode)node.ContainingNodeOfType(typeof(CanvasNode));

				// -- Make sure that we have a layout container, which is not only a CanvasNode, but
				// -- a CanvasNode with an explicity defined layout box.
				while (layoutContainer != null && !layoutContainer.box.HasDefinedSize)
				{
					CanvasNode tmpLayoutContainer = (CanvasNode)layoutContainer.GetParentOfType(typeof(CanvasNode));

					if (tmpLayoutContainer == null)
						break;

					layoutContainer = tmpLayoutContainer;
				}

				// -- If our node and our layout container are the same, invalidate our layout
				if ((object)layoutContainer == (object)originalNode)
					base.HandleLayoutInvalidation(originalNode);
				else if (layoutContainer != null)
					layoutContainer.InvalidateLayout();
			}
			else
			{
				base.HandleLayoutInvalidation(node);
			}
		}

		protected override void PostDeserialize(object host, object resourceSpace)
		{
			// Base runs first so the resource space is in place before any deferred SVG import
			// needs it.
			base.PostDeserialize(host, resourceSpace);

			// -- we handle delayed import after deserialization to make sure that the resource space has
			// -- been set
			if (this.svg != null && this.svg.DelayedImport)
				ImportSvg(this.svg, resourceSpace, true);
		}

		#endregion

		#region Drawing Methods

		/// <summary>
		/// Turns a scale into a new layout size, then returns Terminate. Example: 200 x 100 scaled
		/// by 0.5 and 2 lays out at 100 x 200.
		/// </summary>
		public override ResizeResult ResizeNode(float scaleX, float scaleY)
		{
			GenerateLayout(Dimensions.Width * scaleX, Dimensions.Height * scaleY, false);
			return Node.ResizeResult.Terminate;
		}

		/// <summary>
		/// Lays out at newSize; oldSize is not used.
		/// </summary>
		public override void Resize(SizeF oldSize, SizeF newSize)
		{
			GenerateLayout(newSize.Width, newSize.Height, false);
		}

		/// <summary>
		/// Starts from the size grown by the stroke thickness on every side. A bubble tail then
		/// stretches the box to include the tail point. Example: 100 x 50 with stroke 2 gives
		/// -2,-2,104,54; a tail at 150,80 makes it -2,-2,152,82.
		/// </summary>
		public override RectangleF BoundingBox
		{
			get
			{
				RectangleF box = new RectangleF(0, 0, sizef.Width, sizef.Height);

				box.Inflate(Style.StrokeThickness, Style.StrokeThickness);

				if (bubbleTail != null)
				{
					// The tail coordinates resolve against the stroke-inflated width and height.
					double tailX = bubbleTail.X.GetValue(LayoutValue.UnitType.Pixel, emSize, box.Width);
					double tailY = bubbleTail.Y.GetValue(LayoutValue.UnitType.Pixel, emSize, box.Height);

					float xleft = (float)Math.Min(tailX, box.Left);
					float xright = (float)Math.Max(tailX, box.Right);
					float ybottom = (float)Math.Max(tailY, box.Bottom);
					float ytop = (float)Math.Min(tailY, box.Top);

					box = new RectangleF(xleft, ytop, xright - xleft, ybottom - ytop);
				}

				return box;
			}
		}

		/// <summary>
		/// Hit testing uses only the plain size grown by HitInflate plus the per-axis extra, so
		/// stroke and bubble tail are not hit areas.
		/// </summary>
		public override bool Contains(float x, float y)
		{
			RectangleF box = new RectangleF(0, 0, sizef.Width, sizef.Height);

			box.Inflate((float)(HitInflate + HitInflate_X), (float)(HitInflate + HitInflate_Y));

			return box.Contains(x, y);
		}

		public override void OnInnerDraw(GraphicsState gs, bool skipTopMostChildren, bool isometric, int ixlevel, float separation)
		{
			// -- If we have any clipping we need to apply a region clip
			bool bClipping = this.clipShape || this.clipRight || this.clipLeft || this.clipTop || this.ClipBottom;

			// -- Clip if required
			if (bClipping)
			{
				// The pushed clip is popped after the base draw below, so children are clipped and
				// siblings are not.
				gs.PushClipRegion();

				if (clipShape)
				{
					using (System.Drawing.Drawing2D.GraphicsPath path = GetPath(true))
					{
						using (Region region = new Region(path))
						{
							gs.Graphics.IntersectClip(region);
						}
					}
				}
				else
				{
					// Each flagged edge intersects the clip with a large rectangle anchored at
					// that edge of RectangleF, which is the padded content area and not the full
					// size.
					if (clipRight)
						gs.Graphics.IntersectClip(new RectangleF(RectangleF.Right, -6000, -12000, 12000));

					if (clipBottom)
						gs.Graphics.IntersectClip(new RectangleF(-6000, RectangleF.Bottom, 12000, -12000));

					if (clipLeft)
						gs.Graphics.IntersectClip(new RectangleF(RectangleF.Left, -6000, 12000, 12000));

					if (clipTop)
						gs.Graphics.IntersectClip(new RectangleF(-6000, RectangleF.Top, 12000, 12000));
				}
			}

			// Children and shape are drawn inside whatever clip was set up above.
			base.OnInnerDraw(gs, skipTopMostChildren, isometric, ixlevel, separation);

			if (bClipping)
				gs.PopClipRegion();
		}

		#endregion

		#region Layout Properties

		/// <summary>
		/// Combines two adjacent margins. Same signs keep the larger magnitude with that sign, and
		/// mixed signs are summed. Examples: 10 and 6 give 10, -4 and -8 give -8, 10 and -4 give 6.
		/// Zero counts as positive.
		/// </summary>
		private double CollapseMargins(double previous, double current)
		{
			// -- If the margins we're trying to collapse have different signs, they must
			// -- be summed
			double ret = previous;

			bool bPrevNeg = previous < 0.0;
			bool bCurrNeg = current < 0.0;

			if (bPrevNeg != bCurrNeg)
			{
				ret = previous + current;
			}
			else
			{
				// -- The signs are the same, we must find the greater absolute value of the two and apply
				// -- it's appropriate sign
				ret = Math.Max(Math.Abs(previous), Math.Abs(current)) * (bPrevNeg ? -1.0 : 1.0);
			}

			return ret;
		}

		/// <summary>
		/// Resolves the target size and flows ordinary child canvases into rows, left to right,
		/// breaking lines when a child is not inlined or does not fit. It then settles its own
		/// size, raising scroll events, and finally places explicitly positioned and scale-only
		/// children. Infinite width or height means size to content. skipAutoMeasurement skips the
		/// content-rectangle measuring and blocks a second widening pass.
		/// </summary>
		protected void GenerateLayout(double width, double height, bool skipAutoMeasurement)
		{
			GenerateLayoutCalls++;

			if (box.ScaleOnly)
			{
				// Scale-only nodes only get a scale factor of requested size over current size,
				// applied to the existing transform, and keep their Dimensions. Example: 100 x 50
				// asked for 200 x 50 scales by 2 and 1.
				LayoutTransform.Scale((float)(width / Dimensions.Width), (float)(height / Dimensions.Height));
				return;
			}
			
			// -- Enable avatar override of size
			if (this.dynamicLayout != null)
				this.dynamicLayout(this, width, height);
			
			LayoutValue.UnitType defaultUnits = LayoutValue.UnitType.Pixel;

			if (!skipAutoMeasurement && box.ContentRectangle != null)
			{
				// The content rectangle turns the requested size into this node's own size, given
				// an infinite maximum.
				height = box.ContentRectangle.GetHeight(EmSize, height, double.PositiveInfinity);
				width = box.ContentRectangle.GetWidth(EmSize, width, double.PositiveInfinity);
			}

			// Minimums raise finite sizes only; an infinite size stays open so it can be sized to
			// content below.
			if (box.Min != null)
			{
				if (box.Min.Width != null && !Double.IsInfinity(width))
					width = Math.Max(box.Min.Width.GetValue(defaultUnits, EmSize, width), width);

				if (box.Min.Height != null && !Double.IsInfinity(height))
					height = Math.Max(box.Min.Height.GetValue(defaultUnits, EmSize, height), height);
			}

			double containerHeight = 0.0;
			double containerWidth = 0.0;

			bool bColumnLayout = true;

			double elementTop = 0.0, elementLeft = 0.0,
					elementContainerHeight = 0.0, columnHeight = 0.0,
					separationHeight = 0.0;

			int count = 0;

			double elementRight = 0.0;

			double rowBottom = 0.0;

			CanvasNode cn;

			CookedMargin cookedMargin;
			CookedMargin cookedPadding;
			CookedMargin cookedBorder;
			CookedMargin totalBoxModel;

			foreach (Node node in Children)
			{
				cn = node as CanvasNode;

				// A FilterNode wrapping exactly one CanvasNode is laid out as that canvas.
				if (bColumnLayout && cn == null && node is FilterNode && node.Children.Count == 1 && node.Children[0] is CanvasNode)
					cn = (CanvasNode)node.Children[0];

				// Explicitly positioned, scale-only and hidden children take no part in the flow;
				// the second loop handles the first two.
				if (cn != null && !cn.box.IsExplicitlyPositioned && !cn.box.ScaleOnly && cn.Visible)
				{
					cookedMargin = cn.box.GetCookedMargin(defaultUnits, EmSize, width, height, LayoutBox.MarginType.Margin);
					cookedPadding = cn.box.GetCookedMargin(defaultUnits, EmSize, width, height, LayoutBox.MarginType.Padding);
					cookedBorder = cn.box.GetCookedMargin(defaultUnits, EmSize, width, height, LayoutBox.MarginType.Border);

					totalBoxModel = cookedBorder + cookedPadding;

					// -- Collapse our left margin
					separationHeight = this.CollapseMargins(separationHeight, cookedMargin.Left);

					// -- If our node can be inlined and there's space left for it on the netLayout rectangle,
					// -- enable column layout.
					bool bIncludeNode = true;

					// Trial for an inline child on a row that has room: it is laid out against the
					// remaining width. If it then comes out wider than its minimum width (1 by
					// default) by more than 0.01, the full-width layout below is skipped and it
					// keeps this fitted size.
					if (cn.box.Inlined && !Double.IsInfinity(width) && count > 0 &&
						elementRight + separationHeight + cookedMargin.Right < width)
					{
						System.Diagnostics.Debug.IndentLevel++;
						cn.GenerateLayout(width - elementRight, height, false);
						System.Diagnostics.Debug.IndentLevel--;
						double minWidth = 1.0;

						if (cn.box.Min != null && cn.box.Min.Width != null)
							minWidth = cn.box.Min.Width.GetValue(defaultUnits, EmSize, 0.0);

						SizeF dims = cn.Dimensions;

						if (dims.Width - 0.01 > minWidth)
							bIncludeNode = false;
					}

					// -- Layout our child  
					if (bIncludeNode)
					{
						System.Diagnostics.Debug.IndentLevel++;
						cn.GenerateLayout(width, height, false);
						System.Diagnostics.Debug.IndentLevel--;
					}

					SizeF size = cn.Dimensions;

					// Children with no area take no space and do not count toward the row.
					if (size.Width > 0.0 && size.Height > 0.0)
					{
						// -- Our width includes the container's border and padding
						float adjustedWidth = size.Width + (totalBoxModel.Left + totalBoxModel.Right);
						float adjustedHeight = size.Height + (totalBoxModel.Top + totalBoxModel.Bottom);

						if (count > 0)
						{
							// Breaks the line when the child is not inlined or its right edge plus
							// margin passes the width by more than 0.01. Example: width 300,
							// elementRight 200, gap 10, adjusted width 100 gives 310, so a new row
							// starts.
							if (!cn.box.Inlined || elementRight + separationHeight + adjustedWidth + cookedMargin.Right > (width + 0.01))
							{
								// -- our current margin matters after a newline break.
								elementRight = 0.0;
								// The new row starts at the previous row's bottom without bottom
								// margins. rowBottom keeps the bottom including margins, so that
								// margin collapses with this child's top margin.
								elementTop = elementContainerHeight;
								rowBottom = columnHeight;

								count = 0;

								separationHeight = cookedMargin.Left;
							}
						}

						// -- Calculate current combined margin above our element
						double margin = this.CollapseMargins(rowBottom - elementTop, cookedMargin.Top);

						double newTop = elementTop + margin + totalBoxModel.Top;

						// -- bottom of the my container is equal to the top, plus my margin plus my border plus padding
						cn.LayoutTransform.Reset();

						// Placed after the collapsed horizontal gap and its left border and
						// padding; the transform is reset so repeated layouts do not accumulate.
						cn.LayoutTransform.Translate((float)(elementRight + separationHeight + totalBoxModel.Left), (float)newTop);

						// -- Save our cooked right margin for use in A: the next layout element, and B the width of the entire block if
						// -- the next element is not inlined
						elementRight += adjustedWidth + separationHeight;
						separationHeight = cookedMargin.Right;

						// -- elementheight is used to set our own height, taking into account margins
						elementContainerHeight = Math.Max(newTop + size.Height + totalBoxModel.Bottom, elementContainerHeight);
						// columnHeight includes the bottom margin and becomes the content height,
						// while elementContainerHeight excludes it.
						columnHeight = Math.Max(newTop + size.Height + totalBoxModel.Bottom + cookedMargin.Bottom, columnHeight);

						count++;

						// Overlay children are positioned but do not widen the container.
						if (!cn.box.Overlay)
							containerWidth = Math.Max(containerWidth, elementRight);
					}
				}
			}

			containerHeight = columnHeight;

			bool bRecalculate = false;

			// An infinite height sizes to the content. Overflowing content leaves the height
			// unchanged and requests scrolling, and content that fits lets subscribers remove
			// scrolling.
			if (Double.IsInfinity(height))
				height = containerHeight;
			else if (containerHeight > height + 0.01)
			{
				// -- Enable scrollbars!
				if (this.addScroll != null)
					this.addScroll(this, containerHeight, height);
			}
			else if (this.removeScroll != null)
			{
				this.removeScroll(this);
			}

			// An infinite width sizes to content. Wider content widens the node and forces a
			// re-layout at the new width.
			if (Double.IsInfinity(width))
			{
				width = containerWidth;
			}
			else if (containerWidth > width + 0.01)
			{
				width = containerWidth;
				bRecalculate = true;
			}
			
			// The re-layout runs with skipAutoMeasurement set, so another overflow cannot recurse
			// again; at most one extra pass happens.
			if (!bRecalculate || !skipAutoMeasurement)
			{
				// -- If we resized, we need to re-layout so that everything is up-to-date
				if (bRecalculate)
				{
					System.Diagnostics.Debug.IndentLevel++;
					GenerateLayout(width, height, true);
					System.Diagnostics.Debug.IndentLevel--;
					return;
				}
			}

			// -- Avoid divide by 0 by setting width, height minimums to 1
			if (height == 0 || width == 0)
			{
				Dimensions = new SizeF((float)Math.Max(width, 1), 1);
				return;
			}

			SizeF oldSize;
			oldSize = Dimensions;

			// May raise DimensionChanged; oldSize is kept so plain child nodes can be resized from
			// it.
			Dimensions = new SizeF((float)width, (float)height);

			foreach (Node node in Children)
			{
				cn = node as CanvasNode;

				if (bColumnLayout && cn == null && node is FilterNode && node.Children.Count == 1 && node.Children[0] is CanvasNode)
					cn = (CanvasNode)node.Children[0];

				if (cn != null)
				{
					if (cn.box.IsExplicitlyPositioned || cn.box.ScaleOnly)
					{
						// Positions come from the child's own box, resolved against this node's
						// new size and the child's current size.
						RectangleF rect = cn.box.GetContentRectangle(EmSize, Dimensions.Width, Dimensions.Height, cn.Dimensions, true);

						// Children whose rectangle has no area are left where they were.
						if (rect.Width > 0 && rect.Height > 0)
						{
							// -- Explicitly positioned containers are layed out after I layout their child elements.
							cn.LayoutTransform.Reset();
							cn.LayoutTransform.Translate(rect.Left, rect.Top);
							System.Diagnostics.Debug.IndentLevel++;
							cn.GenerateLayout(rect.Width, rect.Height, true);
							System.Diagnostics.Debug.IndentLevel--;
						}
					}
				}
				else
				{
					// Plain nodes receive the size change from oldSize to the new Dimensions.
					node.Resize(oldSize, Dimensions);
				}
			}
		}

		#endregion

		#region Default Painting Behavior

		/// <summary>
		/// Paints the frame between the two rectangles as up to four bands. Top and bottom span the
		/// full outer width, while left and right span only the inner height, so corners are
		/// painted once. A side where inner reaches outer paints nothing.
		/// </summary>
		private void FillOuterRectangle(System.Drawing.Graphics g, Color clr, RectangleF rectOuter, RectangleF rectInner)
		{
			using (Brush br = new SolidBrush(clr))
			{
				if (rectOuter.Top < rectInner.Top)
					g.FillRectangle(br, rectOuter.Left, rectOuter.Top, rectOuter.Width, rectInner.Top - rectOuter.Top);

				if (rectOuter.Bottom > rectInner.Bottom)
					g.FillRectangle(br, rectOuter.Left, rectInner.Bottom, rectOuter.Width, rectOuter.Bottom - rectInner.Bottom);

				if (rectOuter.Left    < rectInner.Left)
					g.FillRectangle(br, rectOuter.Left, rectInner.Top, rectInner.Left - rectOuter.Left, rectInner.Height);

				if (rectOuter.Right   > rectInner.Right)
					g.FillRectangle(br, rectInner.Right, rectInner.Top, rectOuter.Right - rectInner.Right, rectInner.Height);
			}
		}

		#endregion

		#region Default Event Handling Behavior

		private void CanvasNode_PreDraw(GraphicsState gs)
		{
			
		}

		private void CanvasNode_Draw(GraphicsState gs)
		{
			// Draws the rectangle with this node's bubble tail, center, sweep and em size.
			RectangleNode_DrawEx(gs, this.bubbleTail, this.bubbleCenter, this.bubbleSweep, this.emSize);
		}


		#endregion
	}
}

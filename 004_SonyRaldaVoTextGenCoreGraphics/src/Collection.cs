/*
 * Defines a gradient entry that pairs a GradientProperty with a description, plus a single shared
 * collection of such entries. The collection's private constructor adds four built-in gradients
 * and then calls LoadCustomItems to append stored ones. The one instance is built by the nested
 * class's static constructor, which C# runs the first time Instance is read. DrawItem previews an
 * entry as a horizontal gradient bar across the middle third of the canvas.
 */
namespace Sony.RaldaVo.TextGen.CoreGraphics
{
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Xml.Serialization;

	using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;
	using Sony.RaldaVo.TextGen.CorePrimitives;

	public class GradientCollectionItem : CollectionItem, IPostDeserialize
	{
		NodeLibrary.GradientProperty gradient;

		public GradientCollectionItem()
			: base()
		{
		}

		public GradientCollectionItem( NodeLibrary.GradientProperty gradient, string description )
			: this()
		{
			this.gradient = gradient;
			this.Description = description;
		}

		[XmlElement( "gradient", IsNullable = true )]
		public NodeLibrary.GradientProperty Gradient
		{
			get
			{
				return gradient;
			}
			set
			{
				gradient = value;
			}
		}

		public override object InnerItem
		{
			get
			{
				return this.gradient;
			}
		}

		public override object Clone()
		{
			// The copy gets its own gradient from GradientProperty.Clone instead of sharing the
			// reference. An item made with the parameterless constructor has a null gradient, so
			// cloning it throws.
			GradientCollectionItem clone = new GradientCollectionItem( this.gradient.Clone(), this.Description );
			return clone;
		}

		/// <summary>
		/// Does nothing here; it exists to satisfy IPostDeserialize.
		/// </summary>
		public void PostDeserialize()
		{
		}
	}

	public class GradientCollection : Collection<GradientCollectionItem>
	{
		/// <summary>
		/// Private, so the only instance is the one the nested StaticConstructor creates.
		/// </summary>
		private GradientCollection()
		{
			Description = ResManager.GetDisplayString( typeof( GradientCollection ), "_Gradients" );

			//add default items
			NodeLibrary.GradientProperty g = new  NodeLibrary.GradientProperty();
			g.Gradient.AddPoint( 0, XmlColorFloat.FromArgb( 255, 0, 0, 0 ) );
			g.Gradient.AddPoint( 1, XmlColorFloat.FromArgb( 255, 255, 255, 255 ) );
			this.Items.Add( new GradientCollectionItem( g, ResManager.GetDisplayString( typeof( GradientCollection ), "_Black_to_White" ) ) );

			g = new  NodeLibrary.GradientProperty();
			g.Gradient.AddPoint( 0, XmlColorFloat.FromArgb( 0, 255, 255, 255 ) );
			g.Gradient.AddPoint( 1, XmlColorFloat.FromArgb( 255, 255, 255, 255 ) );
			this.Items.Add( new GradientCollectionItem( g, ResManager.GetDisplayString( typeof( GradientCollection ), "_Transparent_to_White" ) ) );

			g = new  NodeLibrary.GradientProperty();
			g.Gradient.AddPoint( 0, XmlColorFloat.FromArgb( 255, 250, 250, 240 ) );
			g.Gradient.AddPoint( 1, XmlColorFloat.FromArgb( 255, 237, 118, 39 ) );
			this.Items.Add( new GradientCollectionItem( g, ResManager.GetDisplayString( typeof( GradientCollection ), "_White_to_Orange" ) ) );

			g = new  NodeLibrary.GradientProperty();
			// Unlike the other built-ins, this entry gets a single point, at position 0.
			g.Gradient.AddPoint( 0, XmlColorFloat.FromArgb( 255, 40, 40, 80 ) );
			this.Items.Add( new GradientCollectionItem( g, ResManager.GetDisplayString( typeof( GradientCollection ), "_Soft_Blue" ) ) );

			//load custom item previously stored in user or common folder
			LoadCustomItems( typeof( GradientCollectionItem ) );
		}

		public static GradientCollection Instance
		{
			get
			{
				return StaticConstructor.Instance;
			}
		}

		/// <summary>
		/// The item must be a GradientCollectionItem, or the cast throws InvalidCastException.
		/// Example: a 300x90 canvas gives barHeight 30, so the bar fills y 30 to 60 across the full
		/// width.
		/// </summary>
		public override void DrawItem( GraphicsState gs, CanvasNode canvas, ICollectionItem item, double progress )
		{
			GradientCollectionItem gradientItem = ( (GradientCollectionItem)item );
			float w = canvas.Dimensions.Width;
			float h = canvas.Dimensions.Height;
			float barHeight = h/3;

			// The brush spans x from 0 to the canvas width, matching the bar. The using block
			// disposes it after the fill.
			using( Brush gradBrush = gradientItem.Gradient.Gradient.CreateBrush( 0, canvas.Dimensions.Width ) )
			{
				gs.Graphics.FillRectangle( gradBrush, 0, (h/2)-(barHeight/2), w, barHeight );
			}
		}

		class StaticConstructor
		{
			internal readonly static GradientCollection Instance;

			/// <summary>
			/// Runs once, on first access to StaticConstructor.Instance, so the collection and its
			/// custom-item load are deferred until Instance is first used.
			/// </summary>
			static StaticConstructor()
			{
				Instance = new  GradientCollection();
			}
		}

	}
}

namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Xml.Serialization;

	using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;
	using Sony.RaldaVo.TextGen.CorePrimitives;

	/// <summary>
	/// Provides the means to draw one or more MetaText objects with
	/// automatic coordination between edit view and full screen view.
	/// </summary>
	public class Titler : StandardFilter, IPostDeserialize
	{
		private List<MetaTextNode> metaTextNodes = new List<MetaTextNode>();
		private UISettings uiSettings = new UISettings();

		MetaTextNode activeMetaText;
		Timeline timeline;

		public Titler()
			: this( null )
		{
		}

		/// <summary>
		/// Creates a Titler with the given MetaText object.
		/// </summary>
		public Titler( MetaTextNode metaText )
			: base()
		{
			// A text passed in is made visible and becomes the active text.
			if( metaText != null )
			{
				metaText.Visible = true;
				metaTextNodes.Add( metaText );
				this.activeMetaText = metaText;
			}

			this.AnimationTimeline = new Timeline();
			this.ProcessCore += new ProcessCallback( Titler_ProcessCore );
		}

		/// <summary>
		/// Overriden to provide the human readable name of this Titler class.
		/// </summary>
		/// <returns>A string describing this Titler.</returns>
		public override string ToString()
		{
			return ResManager.GetDisplayString( typeof( Titler ), "_Titler" );
		}

		/// <summary>
		/// Gets a value determining whether the titler has a viable effect.
		/// </summary>
		/// <remarks>
		/// This is an override from StandardFilter.
		/// </remarks>
		public override bool HasEffect
		{
			get
			{
				return true;
			}
		}

		#region SERIALIZATION

		/// <summary>
		/// Gets the list of texts to be rendered by this titler.
		/// </summary>
		[XmlElement("textnode")]
		[Display( "", 0 )]	// To simplify UI: hide the contents on this level and display the sub entries.
		public List<MetaTextNode> MetaTextNodes
		{
			get
			{
				return metaTextNodes;
			}
		}

		/// <summary>
		/// Gets or sets the timeline for animations.
		/// </summary>
		[XmlElement( "timeline",IsNullable=true )]
		[Display( "", 0 )]	// To simplify UI: hide the contents on this level and display the sub entries.
		public Timeline AnimationTimeline
		{
			get
			{
				return timeline;
			}
			set
			{
				timeline = value;
			}
		}

		/// <summary>
		/// Gets or sets the file format version.
		/// </summary>
		[XmlAttribute( "version" )]
		public string Version
		{
			get
			{
				// Always written as "1.0"; whatever value is read back in is ignored.
				return "1.0";
			}
			set
			{
				// Only accepts "1.0" regardless of the attribute value
			}
		}

		/// <summary>
		/// This object is deprecated.  Retrieve UI settings from the TitleController.
		/// </summary>
		[XmlElement( "uisettings" )]
		public UISettings UserInterfaceSettings
		{
			get
			{
				return this.uiSettings;
			}
			set
			{
				this.uiSettings = value;
			}
		}


		/// <summary>
		/// After XML loading, each text gets its own fixup first, and then the timeline rows are
		/// re-parented and bound back to this titler.
		/// </summary>
		public void PostDeserialize()
		{
			foreach( MetaTextNode item in metaTextNodes )
			{
				item.PostDeserialize();
			}

			if( this.AnimationTimeline != null )
			{
				this.AnimationTimeline.RowContainer.FixupParentage( null );
				this.AnimationTimeline.RowContainer.DataContext = this;
			}
		}

		#endregion // SERIALIZATION

		#region RENDERING


		/// <summary>
		/// Process the image by rendering all the MetaText objects into it.
		/// </summary>
		ImageLock Titler_ProcessCore( ImageLock imageSrc, double pixelAspect )
		{
			// Full-frame rendering always uses zoom 1 and no offset, whatever the edit view is
			// showing.
			RenderSettings settings = new RenderSettings( imageSrc.Width, imageSrc.Height, pixelAspect, 1.0 );
			this.RenderTo( imageSrc, settings );
			return imageSrc;
		}

		/// <summary>
		/// Draws the MetaText objects into the given ImageLock with proper 
		/// scaling for the current render settings.
		/// </summary>
		/// <param name="imageLock">An image surface on which to draw.</param>
		/// <param name="settings">Rendering settings.</param>
		public void RenderTo( ImageLock imageLock, RenderSettings settings )
		{
			RenderTo(imageLock, settings, CompositingMode.SourceOver);
		}

		/// <summary>
		/// Draws the MetaText objects into the given ImageLock with proper 
		/// scaling for the current render settings.
		/// </summary>
		/// <param name="imageLock">An image surface on which to draw.</param>
		/// <param name="settings">Rendering settings.</param>
		public void RenderTo(ImageLock imageLock, RenderSettings settings, CompositingMode compositingMode)
		{
			Matrix2D viewMatrix = settings.CreateRenderingMatrix( true );
			// The reference scale is width times zoom, unlike UnitScaler, which uses half the
			// height times zoom.
			double unitScaler = settings.Width * settings.Zoom;

			// A fully transparent background leaves the incoming frame untouched beneath the text.
			if (settings.Background.A > 0)
				Composite.Fill( imageLock, settings.Background );

			// Texts draw in list order, so later entries are painted over earlier ones.
			foreach( MetaTextNode meta in metaTextNodes )
			{
				meta.ReferenceScale = unitScaler;
				meta.ViewMatrix = viewMatrix;
				meta.DrawTo( imageLock, viewMatrix, compositingMode);
			}
		}

		/// <summary>
		/// Gives each text the same scale and matrix as RenderTo without drawing, so measurements
		/// match what will be rendered.
		/// </summary>
		public void SetScale( RenderSettings settings )
		{
			Matrix2D viewMatrix = settings.CreateRenderingMatrix( true );
			double unitScaler = settings.Width * settings.Zoom;

			foreach( MetaTextNode meta in metaTextNodes )
			{
				meta.ReferenceScale = unitScaler;
				meta.ViewMatrix = viewMatrix;
			}
		}
		#endregion // RENDERING

		#region SUPPORTING CLASSES

		/// <summary>
		/// Encapsulates the user preferences for this titler.
		/// </summary>
		public class Preferences
		{
			public enum BackgroundType
			{
				[Display( "_Black", 0 )]
				Black,
				[Display( "_White", 1 )]
				White,
				[Display( "_Custom", 2 )]
				Custom,
			}

			BackgroundType background;
			XmlColorFloat custom = XmlColorFloat.FromArgb( 255, 80, 70, 64 );
			double safearea = 0.1;
			string fontFamily = "Arial";
			double emSize = 2;
			bool lockAspect = true;
			double splitterOffset;

			/// <summary>
			/// For serialization
			/// </summary>
			public Preferences()
			{
			}

			[Display( "_Background", 0, Category = "_Preview" )]
			public BackgroundType Background
			{
				get
				{
					return background;
				}
				set
				{
					background = value;
				}
			}

			[Display( "_Custom_color", 1, Category = "_Preview" )]
			public XmlColorFloat CustomColor
			{
				get
				{
					return custom;
				}
				set
				{
					custom = value;
				}
			}
		
			[Display( "_Safe_area", 2, Category = "_Preview" )]
			[Number( 0, 0.2, 0.1, DisplayScaler=200 )]
			public double SafeArea
			{
				get
				{
					return safearea;
				}
				set
				{
					safearea = value;
				}
			}

			/// <summary>
			/// Throws for any value outside the three defined members.
			/// </summary>
			public System.Drawing.Color BackgroundColor
			{
				get
				{
					Color ret;
					switch( this.Background )
					{
						case BackgroundType.White:
							ret = Color.FromArgb( 255, 240, 240, 240 );
							break;
						case BackgroundType.Black:
							ret = Color.FromArgb( 255, 0x0, 0x0, 0x0 );
							break;
						case BackgroundType.Custom:
							ret = this.CustomColor.XmlColor.Color;
							break;
						default:
							throw new NotImplementedException( "Background type" );
					}

					return ret;
				}
			}

			[XmlAttribute( "lockaspect" )]
			public bool LockAspect
			{
				get
				{
					return lockAspect;
				}
				set
				{
					lockAspect = value;
				}
			}

			/// <summary>
			/// Gets or sets the font family to use by default in this titler.
			/// </summary>
			[Display( "_Font_family", 10, Category = "_Defaults" )]
			[XmlAttribute( "fontfamily" )]
			public string FontFamily
			{
				get
				{
					return fontFamily;
				}
				set
				{
					fontFamily = value;
				}
			}

			[XmlAttribute( "emsize" )]
			[Number( 0.2, 10, 1 )]
			[Display( "_Font_size", 11, Category = "_Defaults" )]
			public double EmSize
			{
				get
				{
					return emSize;
				}
				set
				{
					emSize = value;
				}
			}

			[XmlAttribute( "splitteroffset" )]
			public double SplitterOffset
			{
				get
				{
					return splitterOffset;
				}
				set
				{
					splitterOffset = value;
				}
			}
		}

		public class UISettings
		{
			double timelineVerticalScroll;
			Range timelineView = new Range( 0, 1 );
			PointD viewOffset = new PointD( 0, 0 );
			double viewZoom = 1;
			string activeSubPane = String.Empty;

			public UISettings()
			{

			}

			[XmlAttribute( "activesubpane" )]
			public string ActiveSubPane
			{
				get
				{
					return activeSubPane;
				}
				set
				{
					activeSubPane = value;
				}
			}

			[XmlElement( "timelineview" )]
			public Range TimelineView
			{
				get
				{
					return timelineView;
				}
				set
				{
					timelineView = value;
				}
			}

			[XmlAttribute( "timelinevscroll" )]
			public double TimelineVerticalScroll
			{
				get
				{
					return timelineVerticalScroll;
				}
				set
				{
					timelineVerticalScroll = value;
				}
			}

			[XmlElement( "viewoffset" )]
			public PointD ViewOffset
			{
				get
				{
					return viewOffset;
				}
				set
				{
					viewOffset = value;
				}
			}

			[XmlAttribute( "viewzoom" )]
			public double ViewZoom
			{
				get
				{
					return viewZoom;
				}
				set
				{
					viewZoom = value;
				}
			}
		}

		#endregion // SUPPORTING CLASSES
	}
}

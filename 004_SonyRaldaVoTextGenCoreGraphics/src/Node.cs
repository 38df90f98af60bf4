/*
 * Builds a tree of display nodes whose children stay in ascending z-order, with each node holding
 * a standard, a layout and an animation matrix whose product is cached in mtxComposite and pushed
 * during bounding-box calculation, drawing and hit testing. Invalidation, layout-invalidation and
 * layout-change notices climb the parent chain until a node with a subscriber takes them. A node
 * with notification off counts them instead and resends each kind once when it is turned back on.
 * PrepForDraw stores per-node bounding boxes for the current matrix, which OnDraw and onHittest
 * reuse for culling and then recompute when the matrix differs. OnDraw wraps a node with active
 * effects in a temporary chain of filter nodes, then raises PreDraw, Draw, the children and
 * PostDraw in that order. Trees are written with a shared XmlSerializer and read back through a
 * serializer cache, after which parent pointers, host and z-order are rebuilt; Clone reuses this
 * round trip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Threading;
using System.Text.RegularExpressions;
using Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary;
using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;

namespace Sony.RaldaVo.TextGen.CoreGraphics
{
	/// <summary>
	/// Node is the base class for all graphical objects in the
	/// TextGen framework, except for the DataContext node -- which runs
	/// parallel to the display hierarchy.
	/// 
	/// The base class implements most of the infrastructure
	/// required for a full object, so implementing a new display object is easy.
	/// 
	/// To implement drawing, you do not need to override OnDraw, you likely
	/// want to handle the PreDraw, Draw and/or PostDraw handlers to draw content
	/// to support layout and animation.
	/// </summary>
	[XmlInclude(typeof(ImageNode))]
	[XmlInclude(typeof(PathNode))]
	[XmlInclude(typeof(CanvasNode))]
	[XmlInclude(typeof(FilterNode))]
	[XmlRoot("node")]
	[XmlInclude(typeof(LineNode))]
	[XmlInclude(typeof(RectangleNode))]
	[XmlInclude(typeof(TextNode))]
	[XmlInclude(typeof(LinearGradientNode))]
	[XmlInclude(typeof(MetaTextNode))]
	[XmlInclude(typeof(RadialGradientNode))]
	[XmlInclude(typeof(EllipseNode))]
	[XmlInclude(typeof(StrokeNode))]
	[XmlInclude(typeof(ShapeNode))]
	public class Node : ICloneable
	{
		/// <summary>
		/// Queue used by the breadth first search for child ids.
		/// </summary>
		static Queue<SearchQueueItem> SearchQueue = new Queue<SearchQueueItem>();
		/// <summary>
		/// Pairs a queued node with the node it was reached from, so BreathFirstSearch can report
		/// the parent of the node it finds.
		/// </summary>
		class SearchQueueItem
		{
			public readonly Node Item;
			public readonly Node Parent;
			public SearchQueueItem( Node parent, Node node )
			{
				Item = node;
				Parent = parent;
			}
		}

		// used for synchronized access to the xml serializer
		static object serializationLock = new Object();

		// used for efficiency to serialize nodes constantly
		static XmlSerializer serializer = null; 

		/// <summary>
		/// When set to a node's Id, OnDraw breaks into the attached debugger as it reaches that
		/// node; an empty or null value turns the check off.
		/// </summary>
		public static string NodeDrawBreak = string.Empty;
		public static string NodeDrawTrace = string.Empty;

		/// <summary>
		/// Coordinate spaces.
		/// </summary>
		public enum CoordinateSpace
		{
			Current = 0,
			NormalizedBoundingBox = 1,
		}
		/// <summary>
		/// Bit flags for ConcatenateNodeMatrices and Convert: Standard, Layout and Animation pick
		/// which per-node matrices are appended, Invert makes Convert invert the product, Vector
		/// makes it ignore translation, and SkipCurrentNode leaves out the starting node's own
		/// matrices.
		/// </summary>
		public const uint ConversionMask_Standard				= 0x00000001;
		public const uint ConversionMask_Layout					= 0x00000002;
		public const uint ConversionMask_Animation				= 0x00000008;
		public const uint ConversionMask_Invert					= 0x00000010;
		public const uint ConversionMask_Vector					= 0x00000020;
		public const uint ConversionMask_SkipCurrentNode		= 0x00000040;			
		/// <summary>
		/// HostToNode and NodeToHost differ only in the Invert bit, which concatenateNodeMatrices
		/// ignores, so both build the same product and only Convert treats them differently.
		/// </summary>
		public const uint ConversionMask_HostToNode				= ConversionMask_Standard | ConversionMask_Layout | ConversionMask_Animation | ConversionMask_Invert;
		public const uint ConversionMask_NodeToHost				= ConversionMask_Standard | ConversionMask_Layout | ConversionMask_Animation;

		/// <summary>
		/// Gates the tracing block inside OnDraw; it is a private constant-initialised flag.
		/// </summary>
		private static bool traceDrawing = false;
		/// <summary>
		/// Gates the body of DebugHittest, which itself compiles only in DEBUG builds.
		/// </summary>
		private static bool debugHittesting = false;

		private Node parent = null;
		/// <summary>
		/// Kept sorted ascending by zorder by AddAt and ZSort, except after Insert with skipsort
		/// true, where the caller must call Resort.
		/// </summary>
		private ArrayList children = new ArrayList();

		private delegate void _invalidate();

		/// <summary>
		/// Each of the three matrices calls UpdateCompositeMatrix when edited in place, so
		/// mtxComposite follows any change without an explicit refresh.
		/// </summary>
		public Node()
		{
			mtx.Changed += new Matrix2D.ChangeHandler( UpdateCompositeMatrix );
			mtxLayout.Changed += new Matrix2D.ChangeHandler( UpdateCompositeMatrix );
			edmtxAnimation.Changed += new EditableMatrix.ChangeHandler( UpdateCompositeMatrix );
		}

		/// <summary>
		/// The Conditional attribute removes calls to this check outside DEBUG builds; it throws
		/// when a non-empty id is already used by a sibling.
		/// </summary>
		[System.Diagnostics.Conditional( "DEBUG" )]
		private void ValidateNodeInsertion( Node node )
		{
			foreach ( Node n in children )
			{
				if ( n.Id != null && node.Id != null && n.Id != string.Empty && n.Id == node.Id )
				{
					throw new Exception( "duplicate id under a common parent" + node.Id );
				}
			}
		}

		/// <summary>
		/// Bubble sort, which is stable, so siblings with equal zorder keep their insertion order;
		/// a pass with no swap ends the loop early. Example with zorders [2,0,1]: the first pass
		/// swaps twice to give [0,1,2], the second pass makes no swap and breaks.
		/// </summary>
		private void ZSort() 
		{
			int j = children.Count;
			// sort ascending (from furthest to closest to the user)
			// known as the painter's algorithm..., eg painting the farthest stuff first.
			while (--j>0) 
			{
				int didswap= 0;
				for( int i=0; i < j; i++ ) 
				{
					Node n1 = (Node)children[i];
					Node n2 = (Node)children[i+1];
					if (n1.zorder > n2.zorder) 
					{
						Node node = n1;
						children[i] = children[i+1];
						children[i+1] = node;
						didswap++;
					}
				}
				if (didswap == 0)
				{
					// nothing was re-arranged in this pass, exit
					break;
				}
			}
		}

		/// <summary>
		/// Host and parent are set before inserting; setting Host pushes it down the whole subtree
		/// and raises HostChanged on each node. A negative index appends. Because the re-sort runs
		/// afterwards, the node may not stay at the requested index.
		/// </summary>
		private void AddAt( int index, Node node, bool skipsort )
		{
			node.Host = host;
			node.parent = this;
			if ( index >= 0 )
			{
				children.Insert( index, node );
			}
			else
			{
				children.Add( node );
			}
			if (!skipsort)
			{
				ZSort();
			}
		}
		/// <summary>
		/// Detaches the subtree from its host (raising HostChanged down the subtree); only Host is
		/// cleared here, the node's parent field keeps its value.
		/// </summary>
		private void RemoveAt( int index )
		{
			Node node = (Node)children[index];
			children.RemoveAt( index );
			node.Host = null;
		}
		/// <summary>
		/// Appending and then stable-sorting leaves the new node after every sibling whose zorder
		/// is less than or equal to its own.
		/// </summary>
		public void Add( Node node )
		{
			AddAt( -1, node, false );
		}

		// add a node after another node reference
		public bool AddAfter(Node nodeToAdd, Node nodeReference )
		{
			for ( int i = 0; i < children.Count; i++ )
			{
				Node testnode = (Node)children[i];
				if ( testnode == nodeReference )
				{
					AddAt( i + 1, nodeToAdd, false );
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Moves every current child into container, walking from last to first and inserting each
		/// at index 0 without sorting, so order is kept: [a,b,c] becomes [c], then [b,c], then
		/// [a,b,c]. The container then becomes this node's only child, and any children it already
		/// had end up after the moved ones.
		/// </summary>
		public void AddContainer( Node container )
		{
			for ( int i = children.Count - 1; i >= 0 ; i-- )
			{
				Node node = (Node)children[i];
				RemoveAt(i);
				container.AddAt( 0, node, true );
			}
			this.Add( container );
		}

		public void Prepend( Node node )
		{
			AddAt( 0, node, false );
		}

		/// <summary>
		/// With skipsort true the list may be out of z-order until Resort is called.
		/// </summary>
		public void Insert( int ix, Node node, bool skipsort ) 
		{
			AddAt(ix,node,skipsort);
		}

		public void Resort() 
		{
			ZSort();
		}

		/// <summary>
		/// The replacement is inserted at the old child's index and then re-sorted; OnDraw relies
		/// on this to splice its filter chain in and out. Throws ArgumentException when child is
		/// not a direct child.
		/// </summary>
		public void SwapChild( Node child, Node newChild )
		{
			int index = children.IndexOf( child );
			if ( index >= 0 )
			{
				RemoveAt( index );
				AddAt( index, newChild, false );
			}
			else
			{
				throw new ArgumentException( "Not a child of this node" ); 
			}
		}
		/// <summary>
		/// Drops the children without clearing their Host, unlike RemoveAll, which goes through
		/// RemoveAt.
		/// </summary>
		public void Clear()
		{
			children.Clear();
		}

		/// <summary>
		/// Returns a new delegate bound to the parameterless Invalidate on each call.
		/// </summary>
		public Delegate InvalidationDelegate
		{
			get { return new _invalidate (Invalidate); }
		}

		/// <summary>
		/// Sends RectangleF.Empty as the area and false for updateNow.
		/// </summary>
		public void Invalidate()
		{
			HandleInvalidation( this, RectangleF.Empty, false );
		}

		public void Invalidate( RectangleF rectf )
		{
			HandleInvalidation( this, rectf, false );
		}

    /// <summary>
    /// updateNow is true; when invalidate is false the notice carries a null node instead of this
    /// one.
    /// </summary>
    public void Update( bool invalidate )
    {
      HandleInvalidation(invalidate ? this : null, RectangleF.Empty, true);
    }

		/// <summary>
		/// For any node that is not a CanvasNode this call does nothing.
		/// </summary>
		public void InvalidateLayout()
		{
			// only canvas nodes invalidate layouts like this
			if ( this is CanvasNode )
				HandleLayoutInvalidation(this);
		}
		
		// events & invalidations.... special destinations for the global events


		public delegate void InvalidationHandler( Node node, RectangleF rectf, bool updateNow );
		private InvalidationHandler invalidated;
		/// <summary>
		/// Add and remove swap the delegate with Interlocked.CompareExchange and retry if another
		/// thread changed it in between, so concurrent subscriptions are not lost; every event in
		/// this class uses the same pattern.
		/// </summary>
		public event InvalidationHandler Invalidated
		{
			add
			{
				InvalidationHandler oldValue;
				InvalidationHandler newValue;
				do
				{
					oldValue = this.invalidated;
					newValue = (InvalidationHandler)Delegate.Combine ( oldValue, value );
				}
				while ( (object)( Interlocked.CompareExchange ( ref this.invalidated, newValue, oldValue ) ) != oldValue );
			}
			remove
			{
				InvalidationHandler oldValue;
				InvalidationHandler newValue;
				do
				{
					oldValue = this.invalidated;
					newValue = (InvalidationHandler)Delegate.Remove ( oldValue, value );
				}
				while ( (object)( Interlocked.CompareExchange ( ref this.invalidated, newValue, oldValue ) ) != oldValue );
			}
		}

		public delegate void LayoutInvalidationHandler( Node node );
		private LayoutInvalidationHandler layoutInvalidated;
		public event LayoutInvalidationHandler LayoutInvalidated
		{
			add
			{
				LayoutInvalidationHandler oldValue;
				LayoutInvalidationHandler newValue;
				do
				{
					oldValue = this.layoutInvalidated;
					newValue = (LayoutInvalidationHandler)Delegate.Combine ( oldValue, value );
				}
				while ( (object)( Interlocked.CompareExchange ( ref this.layoutInvalidated, newValue, oldValue ) ) != oldValue );
			}
			remove
			{
				LayoutInvalidationHandler oldValue;
				LayoutInvalidationHandler newValue;
				do
				{
					oldValue = this.layoutInvalidated;
					newValue = (LayoutInvalidationHandler)Delegate.Remove ( oldValue, value );
				}
				while ( (object)( Interlocked.CompareExchange ( ref this.layoutInvalidated, newValue, oldValue ) ) != oldValue );
			}
		}

		public delegate void LayoutChangeHandler( Node node );
		private LayoutChangeHandler layoutChanged;
		public event LayoutChangeHandler LayoutChanged
		{
			add
			{
				LayoutChangeHandler oldValue;
				LayoutChangeHandler newValue;
				do
				{
					oldValue = this.layoutChanged;
					newValue = (LayoutChangeHandler)Delegate.Combine ( oldValue, value );
				}
				while ( (object)( Interlocked.CompareExchange ( ref this.layoutChanged, newValue, oldValue ) ) != oldValue );
			}
			remove
			{
				LayoutChangeHandler oldValue;
				LayoutChangeHandler newValue;
				do
				{
					oldValue = this.layoutChanged;
					newValue = (LayoutChangeHandler)Delegate.Remove ( oldValue, value );
				}
				while ( (object)( Interlocked.CompareExchange ( ref this.layoutChanged, newValue, oldValue ) ) != oldValue );
			}
		}

		/// <summary>
		/// The first node up the chain that has subscribers receives the notice and forwarding
		/// stops there; a root with no subscribers drops it. The originating node is passed up
		/// unchanged. If any node on the way has notification off, the notice is counted at that
		/// node and goes no further.
		/// </summary>
		protected virtual void HandleInvalidation( Node node, RectangleF rectf, bool updateNow )
		{
			if ( notificationEnabled )
			{
				if ( null != invalidated )
				{
					invalidated( node, rectf, updateNow );
				}
				else if ( null != parent )
				{
					parent.HandleInvalidation( node, rectf, updateNow );
				}
			}
			else
			{
				missedInvalidations++;
			}
		}
		/// <summary>
		/// Same routing as HandleInvalidation, but for layout invalidation and counted in
		/// missedLayoutInvalidations.
		/// </summary>
		protected virtual void HandleLayoutInvalidation( Node node )
		{
			if ( notificationEnabled )
			{
				if ( null != layoutInvalidated )
				{
					layoutInvalidated( node );
				}
				else if ( null != parent )
				{
					parent.HandleLayoutInvalidation( node );
				}
			}
			else
			{
				missedLayoutInvalidations++;
			}
		}
		/// <summary>
		/// Same routing as HandleInvalidation, but for layout changes and counted in
		/// missedLayoutChanges.
		/// </summary>
		protected virtual void HandleLayoutChange( Node node )
		{
			if ( notificationEnabled )
			{
				if ( null != layoutChanged )
				{
					layoutChanged( node );
				}
				else if ( null != parent )
				{
					parent.HandleLayoutChange( node );
				}
			}
			else
			{
				missedLayoutChanges++;
			}
		}


		private bool notificationEnabled = true;
		/// <summary>
		/// Counts of notices suppressed while notificationEnabled was false; NotificationEnabled
		/// resets each to zero after resending.
		/// </summary>
		private int missedInvalidations = 0;
		private int missedLayoutInvalidations = 0;
		private int missedLayoutChanges = 0;

		[XmlIgnore]
		public bool NotificationEnabled
		{
			// Turning notification back on sends each kind of missed notice once, with this node
			// as source and an empty area, however many were missed: three missed invalidations
			// give one invalidation. Invalidation is sent first, then layout invalidation, then
			// layout change. Setting the same value again does nothing.
			set
			{
				if ( notificationEnabled != value )
				{
					notificationEnabled = value;
					if ( value )
					{
						if ( missedInvalidations > 0 )
						{
							HandleInvalidation( this, System.Drawing.RectangleF.Empty, false );
							missedInvalidations = 0;
						}
						if ( missedLayoutInvalidations > 0 )
						{
							HandleLayoutInvalidation( this );
							missedLayoutInvalidations = 0;
						}
						if ( missedLayoutChanges > 0 )
						{
							HandleLayoutChange( this );
							missedLayoutChanges = 0;
						}
					}
				}
			}
			get
			{
				return notificationEnabled;
			}
		}

		#region add criteria

		private bool bypassFilterNodes = false;
		[XmlIgnore]
		public bool ByPassFilterNodes
		{
			set
			{
				bypassFilterNodes = value;
			}
			get
			{
				return bypassFilterNodes;
			}
		}

		private bool tabstop = false;
		[XmlIgnore]
		public bool TabStop
		{
			set
			{
				tabstop = value;
			}
			get
			{
				return tabstop;
			}
		}
		#endregion

		#region animation disable
		// these states are important to preserve even in copies.. setting them false will
		// make sure that cloning preserves the value without a cancellation problem
		// the hover state uses this mechanism to postpone animation during heavy
		// moments when it actually would slow down the UI
		private int cDisableAnimations = 0;
		#endregion

		#region hover support
		// the hover delay -- how long until the state is considered hovered
		// if it's negative, it's considered not active in deserialization
		private double hoverdelay = -9.999999999999998e+14;
		/// <summary>
		/// The same value is the DefaultValue of each hover property, so a hover field left at it
		/// is omitted when serialized.
		/// </summary>
		private double hoverpersist = -9.999999999999998e+14;
		private double hoverfadein = -9.999999999999998e+14;
		private double hoverfadeout = -9.999999999999998e+14;
		#endregion

		#region effects
		/// <summary>
		/// Keyed by effect id; OnDraw enumerates the values to build the filter chain for each
		/// draw.
		/// </summary>
		[XmlIgnore] 
		public Dictionary<string, StandardFilter> Effects
		{
			get
			{
				return effects;
			}
		}

		private Dictionary<string, StandardFilter> effects = new Dictionary<string, StandardFilter>();

		private bool enableEffects = true;
		[XmlIgnore]
		public bool EnableEffects
		{
			get
			{
				return enableEffects;
			}
			set 
			{
				enableEffects = value;
			}
		}

    [XmlIgnore]
    public double Opacity
    {
      // Returns the Opacity effect's value, or the same sentinel the hover fields use when no
      // Opacity effect exists.
      get
      {
        if (effects.ContainsKey("Opacity"))
        {
          Opacity o = (Opacity)effects["Opacity"];
          return o.Value;
        }
        return -9.999999999999998e+14;
      }
      // A value above 0.9999999 does not create an Opacity effect when none exists, but once one
      // exists every value is stored, including 1. AddEffect with a null filter is safe here
      // because "Opacity" is a built-in id.
      set
      {
        if (!effects.ContainsKey("Opacity") && value > 0.9999999)
          return;
        this.AddEffect("Opacity", null);
        Opacity o = (Opacity)this.Effects["Opacity"];
        o.Value = value;
      }
    }
		#endregion

	  [DefaultValue(false)]
    [XmlAttribute("topmost")]
		public bool TopMost
		{
			get
			{
				return topMost;
			}
			set
			{
				topMost = value;
			}
		}

		/// <summary>
		/// CalculateBoundingBox collects visible topmost nodes into PrepForDraw's list, and
		/// OnInnerDraw skips them when skipTopMostChildren is true.
		/// </summary>
		private bool topMost = false;

		// some reasonable counters to track additions to our effect stack
		// note that they should never be reset since the index order of the sorting preserved
		// is what we're trying to control.. [otherwise you could get changes]
		private int customEffectsCount = 0;
		/// <summary>
		/// Creates the built-in filter for "Opacity" (sorting key 0) or "Blur" (sorting key 1),
		/// enabled, and stores it; any other id returns false and adds nothing.
		/// </summary>
		private bool AddKnownEffect( string effect )
		{
			StandardFilter filter = null;

			switch ( effect )
			{
          case "Opacity":
          {
            filter = new Opacity( 1 );
            filter.SecondarySortingKey = 0;
          }
          break;
				case "Blur":
				{
					filter = new GaussianBlur( 0, 0, ColorChannel.All );
					filter.SecondarySortingKey = 1;
				}	
				break;
			}

			if ( filter != null )
			{
				filter.Enabled = true;
				Effects.Add( effect, filter );
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Returns true only when effectId was not present before. Built-in ids ignore filter.
		/// Other new ids need a non-null filter (else ArgumentNullException) and get sorting keys
		/// from 32 upward: the first custom effect gets 32, the next 33. An id already present
		/// leaves the dictionary unchanged and the filter argument unused.
		/// </summary>
		public bool AddEffect( string effectId, StandardFilter filter )
		{
			bool addfilter = !Effects.ContainsKey( effectId );
			if ( addfilter )
			{
				if ( !AddKnownEffect( effectId ) )
				{
					if ( null == filter )
						throw new ArgumentNullException( "filter" );
					else
					{
						filter.SecondarySortingKey = 32 + customEffectsCount;
						Effects.Add( effectId, filter );
						customEffectsCount++;
					}
				}
			}
			return addfilter;
		}

		#region find
		/// <summary>
		/// Despite the parameter name, the text is a case-insensitive regular expression tested
		/// against slash-joined id paths (see the private Find); the node the search starts from is
		/// never matched itself.
		/// </summary>
		public Node Find( string xpath )
		{
			string str = xpath;
			string regpattern = str;
			Regex regex = new Regex ( regpattern , RegexOptions.IgnoreCase );
			Node parent = null;
			Node node = Find( string.Empty, regex, ref parent );
			return node;
		}

		public Node FindChildById ( string id, bool recursive )
		{
			Node parent = null;
			return FindChildById ( id, ref parent, recursive );
		}

		/// <summary>
		/// Recursive search by default.
		/// </summary>
		public Node FindChildById ( string id )
		{
			return FindChildById( id, true );
		}

		/// <summary>
		/// Compares ids with string equality, so a null id matches a child whose id is null. Direct
		/// children are checked first. The recursive fallback starts its breadth-first search at
		/// this node itself, so it can return this node when its own id matches; in that case
		/// parent keeps the value passed in.
		/// </summary>
		public Node FindChildById( string id, ref Node parent, bool recursive )
		{
			Node foundit = null;
			foreach( Node child in children )
			{
				if ( child.id == id )
				{
					parent = this;
					foundit = child;
					break;
				}
			}
			// do the breath first postponed search
			if ( foundit == null )
			{
				if ( recursive )
				{
					foundit = BreathFirstSearch( id, ref parent, this );
				}
			}
			return foundit;
		}

		/// <summary>
		/// The queue is one static instance shared by all searches, so Monitor serialises them. It
		/// is cleared at the start because a search that returns early leaves items behind. Levels
		/// are visited nearest first, and parent receives the node from which the match was
		/// enqueued.
		/// </summary>
		private static Node BreathFirstSearch( string id, ref Node parent, Node start )
		{
			bool lockTaken = false;
			try
			{
				Monitor.Enter( SearchQueue, ref lockTaken );
				Queue<SearchQueueItem> search = SearchQueue;
				search.Clear( );
				search.Enqueue( new SearchQueueItem(parent, start) );
				while ( search.Count > 0 )
				{
					SearchQueueItem popItem = search.Dequeue ( );
					if ( popItem.Item.id == id )
					{
						parent = popItem.Parent;
						return popItem.Item;
					}
					foreach ( Node node in popItem.Item.children )
					{
						search.Enqueue( new SearchQueueItem(popItem.Item, node) );
					}
				}
			}
			finally
			{
				if (lockTaken) Monitor.Exit(SearchQueue);
			}
			return null;
		}
		#endregion


		#region remove
		/// <summary>
		/// Removes every node whose path matches the pattern, together with its subtree. The search
		/// restarts from this node after each removal, since removing shifts the children lists
		/// being walked.
		/// </summary>
		public void Remove( string xpath )
		{
			string str = xpath;
			string regpattern = str;
			Regex regex = new Regex ( regpattern, RegexOptions.IgnoreCase );
			Node parent = null;
			Node node = Find( string.Empty, regex, ref parent );
			while( node != null )
			{
				parent.RemoveAt( parent.children.IndexOf( node ) );
				parent = null;
				node = Find( string.Empty, regex, ref parent );
				if ( node == this )
				{
					throw new Exception( @"Parsing error ???" );
				}
			}
		}

		/// <summary>
		/// Uses the recursive id search and removes the match from the parent that search reports;
		/// returns false when nothing matches.
		/// </summary>
		public bool RemoveChildById( string id )
		{
			Node parent = null;
			Node child = FindChildById ( id, ref parent, true );
			if ( child != null )
			{
				parent.RemoveAt ( parent.children.IndexOf ( child ) );
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Walks backwards so the remaining indexes stay valid; each removed subtree gets its Host
		/// cleared.
		/// </summary>
		public void RemoveAll()
		{
			for ( int i = children.Count - 1; i >= 0; i-- )
			{
				RemoveAt ( i );
			}
		}

		/// <summary>
		/// Removes children whose id is idPrefix followed by text int.Parse accepts: with prefix
		/// "row", "row3" and "row-1" go, while "rowA" and "row" stay because parsing throws and is
		/// swallowed. i is decremented so the child that slides into slot i is checked next. The
		/// remaining children are then processed recursively.
		/// </summary>
		public void RemoveChildSequence( string idPrefix )
		{
			for ( int i = 0; i < children.Count; i++ )
			{
				Node child = children [ i ] as Node;
				if ( child.id != null && child.id.StartsWith ( idPrefix ) )
				{
					string postfix = child.id.Remove ( 0, idPrefix.Length );
					try
					{
						int.Parse ( postfix );
						RemoveAt ( i );
						i--;
					}
					catch { }
				}
			}
			foreach ( Node child in children )
			{
				child.RemoveChildSequence ( idPrefix );
			}
		}
		#endregion

		#region base properties
		/// <summary>
		/// Defaults to false, so a new node is hidden until shown. Hiding invalidates before the
		/// flag changes and showing after it, so each notice is sent while the node still counts as
		/// visible.
		/// </summary>
		private bool visible = false;
		[XmlAttribute("visible")]
		[DefaultValue(false)]
		public virtual bool Visible
		{
			set
			{
				if ( visible != value )
				{
					if ( visible )
					{
						Invalidate();
					}
					visible = value;
					if ( visible )
					{
						Invalidate();
					}
				}
			}
			get
			{
				return visible;
			}
		}


		private string id = null;
		[XmlAttribute("id")]
		public string Id
		{
			// The value must be non-null, since IndexOf is called on it; a '.' anywhere throws
			// ArgumentException.
			set
			{
				if ( value.IndexOf(".") >= 0 )
				{
					throw new ArgumentException( "id strings cannot contain '.'s" );
				}
				id = value;
			}
			get
			{
				return id;
			}
		}
		private string binding = string.Empty;
		[XmlAttribute("binding")]
		[DefaultValue("")]
		public string Binding
		{
			set
			{
				binding = value;
			}
			get
			{
				return binding;
			}
		}
		private bool hittarget = false;
		[XmlAttribute("hittarget")]
		[DefaultValue(false)]
		public bool HitTarget
		{
			set
			{
				hittarget = value;
			}
			get
			{
				return hittarget;
			}
		}
		/// <summary>
		/// Added to both axes in CalculateBoundingBox, on top of the per-axis extras below:
		/// HitInflate 2 with HitInflate_X 1 grows the box 3 units on the left and on the right, 6
		/// in width.
		/// </summary>
		private double hitinflate = 0;
		[XmlAttribute("hitinflate")]
		[DefaultValue(0)]
		public double HitInflate
		{
			set
			{
				hitinflate = value;
			}
			get
			{
				return hitinflate;
			}
		}
		private double hitinflate_x = 0;
		[XmlAttribute("hitinflate_x")]
		[DefaultValue(0)]
		public double HitInflate_X
		{
			set
			{
				hitinflate_x = value;
			}
			get
			{
				return hitinflate_x;
			}
		}
		private double hitinflate_y = 0;
		[XmlAttribute("hitinflate_y")]
		[DefaultValue(0)]
		public double HitInflate_Y
		{
			set
			{
				hitinflate_y = value;
			}
			get
			{
				return hitinflate_y;
			}
		}

		/// <summary>
		/// Changing ZOrder does not reorder the parent's children; call Resort on the parent
		/// afterwards.
		/// </summary>
		private int zorder = 0;
		[XmlAttribute("zorder")]
		[DefaultValue(0)]
		public int ZOrder
		{
			set
			{
				zorder = value;
			}
			get
			{
				return zorder;
			}
		}
		private string displayName = string.Empty;
		[XmlAttribute("displayName")]
		public string DisplayName
		{
			set
			{
				displayName = value;
			}
			get
			{
				return displayName;
			}
		}

		private bool noclip = false;
		[XmlAttribute("noclip")]
		[DefaultValue(false)]
		public bool NoClip
		{
			set
			{
				noclip = value;
			}
			get
			{
				return noclip;
			}
		}

		[XmlAttribute("hoverdelay")]
		[DefaultValue(-9.999999999999998e+14)]
		public double HoverDelay
		{
			set
			{
				hoverdelay = value;
			}
			get
			{
				return hoverdelay;	
			}
		}

		[XmlAttribute("hoverfadein")]
		[DefaultValue(-9.999999999999998e+14)]
		public double HoverFadeIn
		{
			set
			{
				hoverfadein = value;
			}
			get
			{
				return hoverfadein;
			}
		}
		[XmlAttribute("hoverfadeout")]
		[DefaultValue(-9.999999999999998e+14)]
		public double HoverFadeOut
		{
			set
			{
				hoverfadeout = value;
			}
			get
			{
				return hoverfadeout;
			}
		}

		[XmlAttribute("hoverpersist")]
		[DefaultValue(-9.999999999999998e+14)]
		public double HoverPersist
		{
			set
			{
				hoverpersist = value;
			}
			get
			{
				return hoverpersist;
			}
		}

		/// <summary>
		/// Stored in a Tags object; the property exposes only its TagString, which is what gets
		/// serialized.
		/// </summary>
		private Tags activationTags = new Tags();
		[XmlElement("activationTags")]
		[DefaultValue("")]
		public string ActivationTags
		{
			set
			{
				activationTags.TagString = value;
			}
			get
			{
				return activationTags.TagString;
			}
		}

		private string hoverChain = string.Empty;
		[DefaultValue("")]
		[XmlAttribute("hoverchain")]
		public string HoverChain
		{
			set
			{
				hoverChain = value;
			}
			get
			{
				return hoverChain;
			}
		}

		private string hoverCursor = string.Empty;
		[DefaultValue("")]
		[XmlAttribute("hovercursor")]
		public string HoverCursor
		{
			set
			{
				hoverCursor = value;
			}
			get
			{
				return hoverCursor;
			}
		}

		[XmlElement( "transform" )]
		public Matrix2D Transform
		{
			get { return mtx; }
			// The new matrix is subscribed so later in-place edits refresh mtxComposite, and the
			// composite is recomputed once right away.
			set
			{ 
				if ( mtx != value )
				{
					mtx = value;
					mtx.Changed += new Matrix2D.ChangeHandler( UpdateCompositeMatrix );
					UpdateCompositeMatrix();
				}
			}
		}

	  [XmlIgnore]
		public EditableMatrix AnimationTransform
		{
			get { return edmtxAnimation; }
			// Same handling as Transform; this matrix is XmlIgnore, so it is not serialized and a
			// clone gets a fresh one.
			set
			{ 
				if ( edmtxAnimation != value )
				{
					edmtxAnimation = value;
					edmtxAnimation.Changed += new EditableMatrix.ChangeHandler( UpdateCompositeMatrix );
					UpdateCompositeMatrix();
				}
			}
		}

		/// <summary>
		/// Each child is written as a "node" element, and the XmlInclude list on the class lets
		/// subclasses round-trip. The setter replaces the list without touching parent or Host;
		/// Deserialize restores both afterwards.
		/// </summary>
		[XmlElement( "node", typeof(Node) )]
		public ArrayList Children
		{
			get
			{
				return children;
			}
			set
			{
				children = value;
			}
		}
		#endregion

		#region some special handling
		private HostChangedHandler hostChanged = null;
		public delegate void HostChangedHandler();
		public event HostChangedHandler HostChanged
		{
			add
			{
				HostChangedHandler oldValue;
				HostChangedHandler newValue;
				do
				{
					oldValue = this.hostChanged;
					newValue = (HostChangedHandler)Delegate.Combine ( oldValue, value );
				}
				while ( (object)( Interlocked.CompareExchange ( ref this.hostChanged, newValue, oldValue ) ) != oldValue );
			}
			remove
			{
				HostChangedHandler oldValue;
				HostChangedHandler newValue;
				do
				{
					oldValue = this.hostChanged;
					newValue = (HostChangedHandler)Delegate.Remove ( oldValue, value );
				}
				while ( (object)( Interlocked.CompareExchange ( ref this.hostChanged, newValue, oldValue ) ) != oldValue );
			}
		}

		[XmlIgnore]
		public object Host
		{
			// Pushes the value down the whole subtree, children first, and raises HostChanged at
			// each node even when the value is unchanged.
			set
			{
				host = value;
				foreach ( Node node in children )
				{
					node.Host = value;
				}
				if ( null != hostChanged )
				{
					hostChanged();
				}
			}
			get
			{
				return host;
			}
		}

		private object host = null;
		/// <summary>
		/// True when this node or any ancestor has an outstanding DisableAnimations(true).
		/// </summary>
		public bool AnimationDisabled
		{
			get
			{
				bool disabled = ( cDisableAnimations > 0 );
				if ( !disabled && parent != null )
				{
					return parent.AnimationDisabled;
				}
				return disabled;
			}
		}
		/// <summary>
		/// A counter rather than a flag, so nested disable/enable pairs work; each true call needs
		/// a matching false call.
		/// </summary>
		public void DisableAnimations( bool disable )
		{
			if ( disable )
			{
				cDisableAnimations++;
			}
			else
			{
				cDisableAnimations--;
			}
		}
		[XmlIgnore]
		public virtual object DataContext
		{
			// typechange is false only when the value the binding resolves to has the same runtime
			// type as the last non-null result. A string after a string gives false; a null result
			// gives true and keeps the stored type. Animations are disabled around Prepare and
			// OnDataContextChange, so content set up there does not animate.
			set
			{
        bool typechange = true;
        Type ptype = null;
        if (value != null)
        {
          object obj = DataBinding.GetProperty(value, binding);
          if (obj != null)
          {
            ptype = obj.GetType();
            if (previousType != null && previousType.Equals(ptype))
              typechange = false;
          }
        }
        datacontext = value;
        if (ptype != null)
          previousType = ptype;

        // push notifications out of the picture during initialization of the contents
        // as long as that binding hasn't changed...
        DisableAnimations(true);
        if (datacontext is IPrepareForDisplay)
				  ((IPrepareForDisplay)datacontext).Prepare();
        OnDataContextChange( typechange ); // updates values that may be defaults..
        DisableAnimations(false);
			}
			get
			{
				return datacontext;
			}
		}
		private object datacontext = null;
    /// <summary>
    /// Runtime type of the last non-null binding result, compared by the DataContext setter.
    /// </summary>
    Type previousType = null;
		/// <summary>
		/// This is the closest data context at or above this node.
		/// </summary>
		[XmlIgnore]
		public object ActiveDataContext
		{
			get
			{
				// Returns this node's own context or the nearest ancestor's, or null when none is
				// set up to the root.
				return ( datacontext != null) ? datacontext : ( parent != null ) ? parent.ActiveDataContext : null;
			}
		}

		[XmlIgnore]
		public bool IsRoot
		{
			get { return parent == null ? true : false; }
		}
		[XmlIgnore]
		public Node Parent
		{
			get
			{
				return parent;
			}
		}
		[XmlIgnore]
		public Node Root
		{
			get
			{
				return parent != null ? parent.Root : this;
			}
		}

		[XmlIgnore]
		public int Depth
		{
			get
			{
        // The root has depth 0, its children 1, and so on.
        return parent == null ? 0 : 1 + parent.Depth;
			}
		}


		[XmlElement("layouttransform")]
		public Matrix2D LayoutTransform
		{
			get { return mtxLayout; }
			set
			{ 
				if ( mtxLayout != value )
				{
					mtxLayout = value;
					mtxLayout.Changed += new Matrix2D.ChangeHandler( UpdateCompositeMatrix );
					UpdateCompositeMatrix();
				}
			}
		}

		#endregion

		#region transforms

		/// <summary>
		/// Appends the node's standard, layout and animation matrices in that order, as the mask
		/// allows; SkipCurrentNode suppresses all three, and the Invert and Vector bits are not
		/// read here.
		/// </summary>
		private static void concatenateNodeMatrices( Node node, Matrix2D mtx, uint mask )
		{
			if ((mask & ConversionMask_SkipCurrentNode) == 0)
			{
				if ((mask & ConversionMask_Standard) != 0) mtx.Append(node.mtx);
				if ((mask & ConversionMask_Layout) != 0) mtx.Append(node.mtxLayout);
				if ((mask & ConversionMask_Animation) != 0) mtx.Append(node.edmtxAnimation.GetMatrix());
			}
		}

		private Matrix2D mtx = new Matrix2D();
		private Matrix2D mtxLayout = new Matrix2D();

		private Matrix2D mtxComposite = new Matrix2D();
		/// <summary>
		/// Holds only this node's own three matrices, with no ancestors, because drawing and
		/// bounding-box code push it onto the parent's current matrix.
		/// </summary>
		private void UpdateCompositeMatrix()
		{
			mtxComposite.Reset();
			concatenateNodeMatrices(this, mtxComposite, ConversionMask_HostToNode );
		}

		private EditableMatrix edmtxAnimation = new EditableMatrix();

		/// <summary>
		/// becomes part of a public call to convert/manipulate node positions given a typed matrix, 
		/// until it reaches a targetnode (or returns has no target is specified, and has reached
		/// the root).
		/// </summary>
		/// <param name="mtx"></param>
		/// <param name="mask"></param>
		/// <param name="nodeTarget"></param>
		public void ConcatenateNodeMatrices( Matrix2D mtx, uint mask, Node nodeTarget )
		{
			concatenateNodeMatrices( this, mtx, mask );
			if ( parent == null && nodeTarget != null )
			{
				throw new ArgumentException( "target not found", "nodeTarget" );
			}
			if ( nodeTarget != null )
			{
				if ( parent == nodeTarget )
				{
					return;
				}
			}
			if ( parent != null )
			{
				parent.ConcatenateNodeMatrices( mtx, mask&~ConversionMask_SkipCurrentNode, nodeTarget );
			}
		}

		/// <summary>
		/// Starts at the parent, so this node is never returned; null when no ancestor matches.
		/// </summary>
		public Node GetParentOfType( Type type )
		{
			if ( parent == null )
			{
				return null;
			}
			if ( type.IsInstanceOfType( parent ) )
			{
				return parent;
			}
			return parent.GetParentOfType( type );
		}

		/// <summary>
		/// Like GetParentOfType but tests this node first.
		/// </summary>
		public Node GetContainerOfType( Type type )
		{
			if ( type.IsInstanceOfType ( this ) )
			{
				return this;
			}
			if ( parent == null )
			{
				return null;
			}
			return parent.GetContainerOfType( type );
		}

		/// <summary>
		/// A node is not its own descendant; a null argument returns true, since the walk reaches a
		/// null parent at the root.
		/// </summary>
		public bool IsDescendantOf( Node parentTest )
		{
			if ( parent == parentTest )
				return true;
			if ( parent != null )
				return parent.IsDescendantOf( parentTest );
			return false;
		}
		/// <summary>
		/// Builds a fresh product up the tree, inverts it when the Invert bit is set, and
		/// transforms the point either as a position or, with the Vector bit, as a direction that
		/// ignores translation.
		/// </summary>
		public PointF Convert( PointF ptf, uint mask, Node hostNode )
		{
			Matrix2D mtx = new Matrix2D();
			ConcatenateNodeMatrices( mtx, mask, hostNode);		
			if (( mask & ConversionMask_Invert ) != 0)
			{
				mtx.Invert();
			}
			PointF[] ptfs = { ptf };
			if (( mask & ConversionMask_Vector ) != 0)
				mtx.TransformVectors( ptfs );
			else
				mtx.TransformPoints( ptfs );

			return ptfs[0];
		}

		public PointF Convert( PointF ptf, uint mask )
		{
			return Convert( ptf, mask, null );
		}
		public PointF Convert( Point pt, uint mask )
		{
			return Convert( new PointF( (float)pt.X, (float)pt.Y ), mask, null );
		}
		public PointF Convert( Point pt, uint mask, Node hostNode )
		{
			return Convert( new PointF( (float)pt.X, (float)pt.Y ), mask, hostNode );
		}

		/// <summary>
		/// The location is mapped as a point and the size as a vector, so this is not a bounding
		/// box: under a 90° rotation a w by h size becomes (-h, w), giving a negative width.
		/// </summary>
		public RectangleF Convert( RectangleF rect, uint mask, Node hostNode )
		{
			PointF ptf = rect.Location;

			PointF ptsz = new PointF( rect.Size.Width, rect.Size.Height );

			ptf = Convert( ptf, mask&~ConversionMask_Vector, hostNode );
			ptsz = Convert( ptsz, mask|ConversionMask_Vector, hostNode );
			return new RectangleF( ptf.X, ptf.Y, ptsz.X, ptsz.Y );
		}

		public RectangleF Convert( RectangleF rect, uint mask )
		{
			return Convert( rect, mask, null );
		}

		#endregion

		#region serialization

		/// <summary>
		/// Same walk as GetContainerOfType, tested with IsAssignableFrom on the node's runtime
		/// type.
		/// </summary>
		public Node ContainingNodeOfType( Type type ) 
		{
			if ( type.IsAssignableFrom( GetType() ) )
			{
				return this;
			}
			if ( this.Parent != null )
			{
				return this.Parent.ContainingNodeOfType ( type );
			}
			return null;
		}

		/// <summary>
		/// This functions sets up all the bounding boxes for primitives (which at this time is stored per-context)
		/// </summary>
		/// <param name="gs"></param>
		/// <param name="applyModifiers"></param>
		/// <returns></returns>
		public RectangleF CalculateBoundingBox( GraphicsState gs, bool applyModifiers )
		{
			// Computes without storing results and without collecting topmost nodes.
			return CalculateBoundingBox( gs, applyModifiers, false, null );
		}
		
		/// <summary>
		/// This is  preparefordraw, for the newest version of the object hierarchy.
		/// </summary>
		/// <param name="gs"></param>
		/// <param name="topMostNodes"></param>
		public void PrepForDraw( GraphicsState gs, List<Node> topMostNodes )
		{
			// remove any associations with the old list
			topMostNodes.Clear();
			// Stores each visible node's box and matrix context so GetBoundingBox can reuse them
			// during the next draw and hit test.
			CalculateBoundingBox( gs, true, true, topMostNodes );
		}

		/// <summary>
		/// A hidden node returns an empty box and its subtree is skipped, leaving any earlier
		/// stored box in place. The box is in the coordinate space of gs at entry, because the
		/// node's composite is pushed before its own box is transformed and popped before storing;
		/// the stored context is therefore the parent-level matrix GetBoundingBox compares against.
		/// </summary>
		protected RectangleF CalculateBoundingBox( GraphicsState gs, bool applyModifiers, bool storeCalculatedValue, List<Node> topMostNodes )
		{
			RectangleF boundingBox = new RectangleF( 0, 0, 0, 0 );

			if ( Visible )
			{
				if ( topMostNodes != null && topMost )
				{
					topMostNodes.Add( this );
				}

				// pushes & pops are automatically free & nop'd if the 
				// matrix is the same -- therefore we don't have to optimize
				// the push/pop
				
				gs.PushMatrix( mtxComposite, false );

				// filter nodes may not be enabled, but we want to include their boundaries
				// in the calculation..... in this way filters include their margins for blurs & stuff =)
				bool include = true;
				// A node implementing IFilter contributes its own box only while enabled; its
				// children are merged either way.
				if ( this is IFilter )
				{
					IFilter ifilter = (IFilter)this;
					include = ifilter.Enabled;
				}

				RectangleF thisBoundingBox = new RectangleF ( 0, 0, 0, 0);
				if ( include )
				{
				  // calculate the bounding box for this node, and transform it
				  thisBoundingBox = BoundingBox;
				  // there may need to be a border around the bounding box
				  thisBoundingBox.Inflate ( (float)(hitinflate+hitinflate_x ), (float)(hitinflate+hitinflate_y ) );
				  boundingBox = TransformBoundingBox( thisBoundingBox, gs.Matrix );
				}

				// The node's own transformed box before children are merged, handed to
				// ModifyBoundingBox as the node-only box.
				RectangleF currentTransformedBBox = boundingBox;

				ArrayList children = Children;
				foreach( Node child in children )
				{
					if ( child.Visible )
					{	
						boundingBox = MergeBoundingBox( child.CalculateBoundingBox ( gs, applyModifiers, storeCalculatedValue, topMostNodes ), boundingBox );
					}
				}
			
				// Modifiers run only on a non-empty result, after every child has been merged.
				if ( !boundingBox.IsEmpty )
				{
					if ( applyModifiers )
					{
						// these modifiers impact the way the node is shown and
						// should run after all childrens bounding boxes have been determined
						boundingBox = ModifyBoundingBox( boundingBox, currentTransformedBBox, gs.PixelAspect ); 
					}
				}

				gs.PopMatrix();
				
				if ( storeCalculatedValue)
				{
					preCalculatedBoundingBox = boundingBox;
					preCalculatedBoundingBoxContext = gs.Matrix.Clone();
				}
			}

		return boundingBox;
		}
		private RectangleF preCalculatedBoundingBox = RectangleF.Empty;
		private Matrix2D preCalculatedBoundingBoxContext = null;

		/// <summary>
		/// Reuses the stored box only when it is non-empty and was computed under an equal matrix;
		/// otherwise it recomputes with modifiers and stores the new result.
		/// </summary>
		private RectangleF GetBoundingBox( GraphicsState gs )
		{
			if ( preCalculatedBoundingBox.IsEmpty
				|| preCalculatedBoundingBoxContext == null 
				|| !gs.Matrix.IsEqual( preCalculatedBoundingBoxContext ) )
			{
				return CalculateBoundingBox ( gs, true, true, null );
			}
			else
			{
				return preCalculatedBoundingBox;
			}
		}
				
		/// <summary>
		/// Requires an exact match of both flags, so visible=false selects only hidden nodes, plus
		/// a type the node's runtime type is assignable to.
		/// </summary>
		private bool passesCriteria( Type type, bool visible, bool tabstop )
		{
			if ( type.IsAssignableFrom( GetType() ) && Visible == visible && TabStop == tabstop )
			{
				return true;
			}
			return false;
		}

		public delegate bool NodeHandler( Node node, params object[] args );

		/// <summary>
		/// With depthFirst false the handler runs before the children (pre-order), and returning
		/// false skips this node's subtree while siblings still run. With depthFirst true it runs
		/// after the children and its result is ignored. visibleOnly skips hidden nodes and their
		/// whole subtrees.
		/// </summary>
		public void Traverse( NodeHandler handler, bool depthFirst, bool visibleOnly, params object[] args )
		{
			if ( ( Visible && visibleOnly ) || ( !visibleOnly ) )
			{
				bool continueTraversal;
				if ( !depthFirst )
				{
					continueTraversal = handler( this, args );
					if ( !continueTraversal )
						return;
				}

				ArrayList children = Children;
				foreach ( Node node in children )
				{
					if ( ( node.Visible && visibleOnly ) || ( !visibleOnly ) )
						node.Traverse( handler, depthFirst, visibleOnly, args );
				}

				if ( depthFirst )
				{
					handler( this, args );
				}
			}
		}

		/// <summary>
		/// Counts matching nodes in pre-order and returns obj's zero-based position among them, or
		/// -1: with matches A, B, C and obj C, occurrences reaches 3 and 2 is returned. When
		/// visible is requested, a non-matching hidden node cuts off its subtree.
		/// </summary>
		private int findIndexByCriteria( Type type, bool visible, bool tabstop, object obj, ref int occurrences )
		{
			if ( passesCriteria( type, visible, tabstop ) )
			{
				occurrences ++;
				if ( obj == this )
				{
					return occurrences - 1;
				}
			}
			else if ( visible )
			{
				// well visible means about downstream impact -> if it's not visible it has no 
				// effect downstream anyway
				if ( !Visible )
				{
					return -1;
				}
			}
			ArrayList children = Children;
			for ( int i = 0; i < children.Count; i++ )
			{
				Node node = children [ i ] as Node;
				int index = node.findIndexByCriteria( type, visible, tabstop, obj, ref occurrences );
				if ( index >= 0 )
					return index;
			}
			return -1;
		}

		/// <summary>
		/// target is one-based and counted in the same pre-order with the same pruning as
		/// findIndexByCriteria; the first node reaching it ends the search.
		/// </summary>
		private object findByCriteria( Type type, bool visible, bool tabstop, ref int matches, int target )
		{
			object obj = null;
			if ( passesCriteria( type, visible, tabstop ) )
			{
				matches++;
				if ( matches == target )
				{
					obj = this;
				}
			}
			else if ( visible )
			{
				if ( !Visible )
				{
					return null;
				}
			}
			if ( obj == null )
			{
				ArrayList children = Children;
				foreach ( Node node in children )
				{
					obj = node.findByCriteria ( type, visible, tabstop, ref matches, target );
					if ( obj != null )
						break;
				}
			}
			return obj;
		}

		/// <summary>
		/// Zero-based index that FindByCriteria accepts back, so
		/// FindByCriteria(FindIndexByCriteria(obj)) returns obj when obj matches.
		/// </summary>
		public int FindIndexByCriteria( Type type, bool visible, bool tabstop, object obj )
		{
			int count = 0;
			return findIndexByCriteria( type, visible, tabstop, obj, ref count );
		}

		/// <summary>
		/// Same criteria and pruning as the index search, summed over the subtree.
		/// </summary>
		public int FindCountByCriteria( Type type, bool visible, bool tabstop )
		{
			int count = 0;
			if ( passesCriteria( type, visible, tabstop ) )
			{
				count++;
			}
			else if ( visible )
			{
				// well visible means about downstream impact -> if it's not visible it has no 
				// effect downstream anyway
				if ( !Visible )
				{
					return 0;
				}
			}
			ArrayList children = Children;
			foreach ( Node node in children )
			{
				count += node.FindCountByCriteria( type, visible, tabstop );
			}
			return count;
		}

		public object FindByCriteria( Type type, bool visible, bool tabstop, int ix )
		{
			int count = 0;
			// Turns the zero-based ix into the one-based target: ix 0 returns the first match.
			return findByCriteria( type, visible, tabstop, ref count, (int)ix + 1 );
		}

		public void Serialize( Stream stream )
		{
			bool lockTaken = false;
			try
			{
				// One serializer is built lazily and shared; the lock covers both its creation and
				// every Serialize call, so only one tree is written at a time.
				Monitor.Enter( serializationLock, ref lockTaken );

				if ( serializer == null )
				{
					XmlAttributeOverrides overrides = new XmlAttributeOverrides ( );
					XmlAttributes sizeoverride = new XmlAttributes ( );
					sizeoverride.XmlIgnore = true;
					// RectangleF exposes Location and Size alongside X, Y, Width and Height;
					// ignoring the two composite properties keeps each rectangle written once as
					// its four numbers.
					overrides.Add ( typeof ( RectangleF ), "Size", sizeoverride );
					overrides.Add ( typeof ( RectangleF ), "Location", sizeoverride );
					serializer = new XmlSerializer ( typeof ( Node ), overrides );
				}
				serializer.Serialize ( stream, this );
			}
			finally
			{
				if (lockTaken) Monitor.Exit(serializationLock);
			}
		}

		public void Serialize( string path )
		{
			FileStream filestream = null;
			try
			{
				// FileMode.Create truncates an existing file; the stream is closed in finally
				// whether or not writing succeeds.
				filestream = new FileStream ( path, FileMode.Create, FileAccess.ReadWrite, FileShare.None );
				Serialize ( filestream );
			}
			catch ( Exception ex )
			{
				throw ex;
			}
			finally
			{
				if ( filestream != null )
					filestream.Close ( );
			}
		}

		/// <summary>
		/// Deep copy by XML round trip, so only serialized state is copied: XmlIgnore members such
		/// as effects, host, data context, animation matrix, notification state and event handlers
		/// come back at their defaults. The copy is a new root with no parent.
		/// </summary>
		public Node Clone()
		{
			Node node = null;
			try
			{
				MemoryStream stream = new MemoryStream ( );
				this.Serialize ( stream );
				stream.Seek ( 0, SeekOrigin.Begin );
				node = Node.Deserialize ( stream, null, true, null );
			}
			catch ( Exception ex )
			{
				throw ex;
			}
			return node;
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		#endregion

		#region resizing

		/// <summary>
		/// Returned by ResizeNode: Continue lets Resize and Scale descend into the children,
		/// Terminate stops there.
		/// </summary>
		public enum ResizeResult
		{
			Continue = 0,
			Terminate = 1,
		}
		/// <summary>
		/// The base node scales its layout matrix and stops; a subclass returns Continue to pass
		/// the change to its children.
		/// </summary>
		public virtual ResizeResult ResizeNode ( float scaleX, float scaleY )
		{
			this.LayoutTransform.Scale ( scaleX, scaleY );
			return ResizeResult.Terminate;
		}
		public virtual void Resize ( SizeF oldSize, SizeF newSize )
		{
			// Factors are new size over old size: 100 to 150 wide gives 1.5. A zero old width or
			// height gives an infinite or NaN factor under float division.
			ResizeResult result = ResizeNode ( newSize.Width  / oldSize.Width, newSize.Height / oldSize.Height );
			if ( result == ResizeResult.Continue )
			{
				// do the children as well.
				foreach ( Node node in children )
				{
					node.Resize ( oldSize, newSize );
				}
			}
		}
		/// <summary>
		/// This function is intended to support the 
		/// "Stretch An Asset By Hand directly in the layout window".. it adjusts (scales) the rendering
		/// region (which is different for each node type) appropriately.
		/// </summary>
		/// <param name="xscale"></param>
		/// <param name="yscale"></param>
		public void Scale ( float xscale, float yscale )
		{
			// Unlike Resize, the same factors are passed unchanged to every level that returns
			// Continue.
			ResizeResult result = ResizeNode( xscale, yscale );
			if ( result == ResizeResult.Continue )
			{
				foreach( Node node in children )
				{
					node.Scale( xscale, yscale );
				}
			}
		}

		#endregion

		#region misc virtuals
		public virtual void OnBindingPropertyChanged ( object sender, PropertyChangedEventArgs e )
		{
			// Any bound property change invalidates the whole node, without looking at which
			// property changed.
			Invalidate();
		}

		// Could be root node, could be an imagelayoutnode
		public virtual void OnDataContextChange( bool typechange ) {}
		#endregion

		#region draw
		// draw
		public delegate void DrawHandler( GraphicsState gs );

		private DrawHandler predraw;
		private DrawHandler draw;
		private DrawHandler postdraw;

		public event DrawHandler PreDraw
		{
			add
			{
				DrawHandler oldValue;
				DrawHandler newValue;
				do
				{
					oldValue = this.predraw;
					newValue = (DrawHandler)Delegate.Combine ( oldValue, value );
				}
				while ( (object)( Interlocked.CompareExchange ( ref this.predraw, newValue, oldValue ) ) != oldValue );
			}
			remove
			{
				DrawHandler oldValue;
				DrawHandler newValue;
				do
				{
					oldValue = this.predraw;
					newValue = (DrawHandler)Delegate.Remove ( oldValue, value );
				}
				while ( (object)( Interlocked.CompareExchange ( ref this.predraw, newValue, oldValue ) ) != oldValue );
			}
		}

		public event DrawHandler Draw
		{
			add
			{
				DrawHandler oldValue;
				DrawHandler newValue;
				do
				{
					oldValue = this.draw;
					newValue = (DrawHandler)Delegate.Combine ( oldValue, value );
				}
				while ( (object)( Interlocked.CompareExchange ( ref this.draw, newValue, oldValue ) ) != oldValue );
			}
			remove
			{
				DrawHandler oldValue;
				DrawHandler newValue;
				do
				{
					oldValue = this.draw;
					newValue = (DrawHandler)Delegate.Remove ( oldValue, value );
				}
				while ( (object)( Interlocked.CompareExchange ( ref this.draw, newValue, oldValue ) ) != oldValue );
			}
		}

		public event DrawHandler PostDraw
		{
			add
			{
				DrawHandler oldValue;
				DrawHandler newValue;
				do
				{
					oldValue = this.postdraw;
					newValue = (DrawHandler)Delegate.Combine ( oldValue, value );
				}
				while ( (object)( Interlocked.CompareExchange ( ref this.postdraw, newValue, oldValue ) ) != oldValue );
			}
			remove
			{
				DrawHandler oldValue;
				DrawHandler newValue;
				do
				{
					oldValue = this.postdraw;
					newValue = (DrawHandler)Delegate.Remove ( oldValue, value );
				}
				while ( (object)( Interlocked.CompareExchange ( ref this.postdraw, newValue, oldValue ) ) != oldValue );
			}
		}

		/// <summary>
		/// Draws visible children in list order, so higher zorder paints later and on top; topmost
		/// children are skipped when skipTopMostChildren is set. From level 3 of an isometric draw
		/// the matrix is shifted by 7×separation before the push and before each child, so the
		/// shifts accumulate within the push/pop and siblings stack diagonally: with separation 2
		/// each step is 14 units.
		/// </summary>
		public virtual void OnInnerDraw( GraphicsState gs, bool skipTopMostChildren, bool isometric, int ixlevel, float separation )
		{
			ArrayList children = Children;
			if ( isometric && ixlevel > 2 )
				gs.Matrix.Translate ( 7 * separation, 7 * separation );
			gs.PushMatrix();
			for( int ix = 0; ix < children.Count; ix++ )
			{
				Node node = (Node)children[ix];
				if ( node.visible && ( !node.topMost || !skipTopMostChildren ) )
				{
					if ( isometric && ixlevel > 2 )
						gs.Matrix.Translate ( 7 * separation, 7 * separation );
					node.OnDraw( gs, skipTopMostChildren, isometric, ixlevel, separation );
				}
			}
			gs.PopMatrix();
		}

		public void OnDraw ( GraphicsState gs )
		{
			// Skips topmost children and draws without isometric offsets.
			OnDraw ( gs, true, false, 0, 0.0f );
		}

		/// <summary>
		/// With active effects, each filter whose HasEffect is true becomes a FilterNode nested in
		/// the previous one, and this node is added as the innermost child. The chain takes this
		/// node's place in the parent, is drawn, and is swapped back. Add(this) points this node's
		/// parent and Host at the chain; swapping back restores parent through AddAt, and for a
		/// root the parent is reset explicitly.
		/// </summary>
		public void OnDraw( GraphicsState gs, bool skipTopMostChildren, bool isometric, int ixlevel, float separation )
		{
			// check against pre-draw effects -- it substantially impacts the draw performance on account of the
			// realtime nature the system process
			// this replaces a node with a few new constructed nodes on the heap during every draw...
			// but avoids excess checks in the critical moments of the draw pipeline.. ( no twiddling with anything or restoring it
			// everything is one one-time process and one garbage generation )
			if ( Effects.Count > 0 && EnableEffects )
			{
				FilterNode noFilterGraph = null;
				FilterNode lastFilterNode = null;
				foreach( StandardFilter filter in effects.Values )
				{
					if ( filter.HasEffect )
					{
						FilterNode filterNode = new FilterNode(filter);		
						filterNode.Visible = true;	
						if ( noFilterGraph == null )
						{
							noFilterGraph = filterNode;
							lastFilterNode = filterNode;
						}
						else
						{
							lastFilterNode.Add ( filterNode );
							lastFilterNode = filterNode;
						}
					}
				}
				if ( noFilterGraph != null )
				{
					// replace it.
					Node parent = this.parent;
					// Draw-time effects: this node is swapped out of its parent for a chain of
					// filter nodes built from its effects, then drawn through that chain, then
					// swapped back. A root node has no parent, so the chain only takes its host
					// and is drawn directly.
					if ( parent != null )
						parent.SwapChild ( this, noFilterGraph );
					else
						noFilterGraph.Host = host;
					bool _topMost = topMost;
					// EnableEffects is cleared so the nested OnDraw of this node draws normally
					// instead of building another chain; topMost is cleared so the chain's
					// OnInnerDraw does not skip this node.
					EnableEffects = false;
					topMost = false;
					lastFilterNode.Add ( this );
					noFilterGraph.OnDraw( gs, skipTopMostChildren, isometric, ixlevel, separation );
					topMost = _topMost;
					EnableEffects = true;
					if ( parent != null )
						parent.SwapChild ( noFilterGraph, this );
					else
					{
						lastFilterNode.Clear ( );
						this.parent = null;
					}
					return;
				}
			}

			if ( ( NodeDrawBreak != null) && ( NodeDrawBreak != string.Empty ) && NodeDrawBreak == this.Id )
			{
				System.Diagnostics.Debugger.Break();
			}

			if ( Visible )
			{
				// change the clipping region to make sure that output
				// is confined to the boudning box passed on from above.
				bool noClip = NoClip || isometric;

				// Isometric drawing always runs unclipped; the previous clip is pushed and
				// restored after the node and its children are drawn.
				if ( noClip )
				{
					gs.PushClipRegion();
					// make unbounded on the way into the node renderer
					Region region = new Region();
					region.MakeInfinite();
					gs.Graphics.Clip = region;
				}

				// Culling compares the node's stored or recomputed box with the current clip
				// bounds mapped through gs.Matrix. An empty box is always drawn, and a box outside
				// the clip skips the node's handlers and its entire subtree.
				RectangleF boundingBox = isometric ? RectangleF.Empty : GetBoundingBox( gs );
				RectangleF thisBoundingBox = isometric ? RectangleF.Empty : TransformBoundingBox ( gs.Graphics.ClipBounds, gs.Matrix );
				if ( boundingBox.IsEmpty || thisBoundingBox.IntersectsWith( boundingBox ) )
				{
					// The node's own composite is pushed so the handlers and children draw in this
					// node's coordinates.
					gs.PushMatrix( mtxComposite, false );

					#region debug
					if ( traceDrawing )
					{
						string name = id != null && id != string.Empty ? id : string.Empty;
						string pad = string.Empty;
						for ( int i = 0; i < ixlevel; i++ )
						{
							pad = pad + "-";
						}
					}
					#endregion

					// At the outermost level of an isometric draw, paints a translucent backdrop
					// and tilts the whole view with a shear scaled by separation.
					if ( isometric && ixlevel == 0 )
					{
						using ( System.Drawing.SolidBrush blusolidBrush = new SolidBrush( System.Drawing.Color.FromArgb( 80, 128, 128, 200 ) ) )
						{
							gs.Graphics.FillRectangle( blusolidBrush, 0, 0, 2000, 2000 );
						}
						gs.Matrix.Translate ( 450 - separation * 40, 100 - separation * 60  );
						gs.Matrix.Scale ( .65f, .65f );
						gs.Matrix.Translate ( 600 - separation * 150, 0 );
						gs.Matrix.Shear ( 0, -0.25f * separation );
						gs.Matrix.Translate ( -600, 0 );
					}

					if ( predraw != null )
					{
						predraw( gs );
					}

					if ( draw != null )
					{			
						draw( gs );
					}

					OnInnerDraw( gs, skipTopMostChildren, isometric, ixlevel+1, separation );

					if ( postdraw != null )
					{
						postdraw( gs );
					}

					gs.PopMatrix();
				}

				if ( noClip )
				{
					gs.PopClipRegion();
				}

			}
		}

		public void DrawTo ( ImageLock imageLock, Matrix2D mtx, CompositingMode compositingMode )
		{
			// The bitmap and Graphics are disposed when drawing ends; the given matrix is
			// multiplied onto the fresh state before OnDraw, which skips topmost children.
			using ( Bitmap bm = ImageManager.Instance.BitmapFromImageLock ( imageLock ) )
			{
				using ( Graphics g = Graphics.FromImage ( bm ) )
				{
					GraphicsState newGs = new GraphicsState ( g );
					newGs.PushCompositingMode ( compositingMode );
					if ( mtx != null )
					{
						newGs.Matrix.Multiply( mtx );
					}
					OnDraw ( newGs );
					newGs.PopCompositingMode ( );
				}
			}
			
		}

		public void DrawTo ( ImageLock imageLock, Matrix2D mtx )
		{
			DrawTo( imageLock, mtx, CompositingMode.SourceOver );
		}

		#endregion


		#region hittesting
		/// <summary>
		/// The base node is never hit by itself; onHittest passes coordinates already mapped into
		/// the node's local space.
		/// </summary>
		public virtual bool Contains ( float x, float y ) 
		{
			return false;
		}
		/// <summary>
		/// This function can be overridden to promote children hits to an asset..
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public virtual Node PromoteSubhit ( Node node, bool dragDropTest )
		{
			return node;
		}

		/// <summary>
		/// Counts levels up to the root, added to the starting depth.
		/// </summary>
		private int NodeDepth ( int depth )
		{
			if ( IsRoot )
				return depth;

			return parent.NodeDepth ( depth + 1 );	
		}

		[System.Diagnostics.Conditional( "DEBUG" )]
		private void DebugHittest( Node node, int x, int y, bool hit )
		{
			if ( debugHittesting )
			{
				string name = node.Id != null ? node.Id : string.Empty;
				string dname = node.displayName != null ? node.displayName : string.Empty;
				int depth = node.NodeDepth ( 0 );
				string pad = string.Empty;
				for ( int i = 0; i < depth; i++ )
				{
					pad = pad+"-";
				}
			}
		}

		/// <summary>
		/// Collects the ancestors' matrices, excluding this node's own (skip bit) and stopping
		/// below Root. The Invert bit is not read by ConcatenateNodeMatrices, so no inversion
		/// happens here; onHittest inverts only for its own Contains test.
		/// </summary>
		public Node OnHittest( int x, int y, bool dragdropTest )
		{
			Matrix2D mtx = new Matrix2D();
			if ( parent != null )
			{
				ConcatenateNodeMatrices( mtx, ConversionMask_Standard | ConversionMask_Layout | ConversionMask_Animation | ConversionMask_Invert | ConversionMask_SkipCurrentNode, Root );
			}
			return onHittest( x, y, dragdropTest, mtx );
		}

		/// <summary>
		/// Children are tested from last to first, so the one drawn on top is tried first, and a
		/// child is entered only if its box, computed or reused for the matrix including this
		/// node's composite, contains the point. The first non-null hit is passed through
		/// PromoteSubhit. Only without a child hit is this node tested itself, and only when
		/// visible and HitTarget.
		/// </summary>
		public Node onHittest ( int x, int y, bool dragdropTest, Matrix2D mtxInitial )
		{
			Node result = null;

			// this is needed to work in a variety of contexts..
			Matrix2D mtx = mtxInitial.Clone();
			mtx.Multiply( mtxComposite );

			ArrayList nodeChildren = Children;

			for ( int i = nodeChildren.Count - 1; i >= 0; i-- )
			{
				Node child = (Node)nodeChildren[i];
				if ( child.Visible )
				{
					GraphicsState gs = new GraphicsState ( mtx );
					RectangleF boundingBox = child.GetBoundingBox( gs );

					if ( boundingBox.Contains ( new PointF ( x, y ) ) )
					{
						result = child.onHittest ( x, y, dragdropTest, mtx );
						if ( result != null )
						{
							break;
						}
					}
				}
			}
			if ( result != null )
			{
				result = PromoteSubhit ( result, dragdropTest );
			}
			if ( result == null && Visible && HitTarget )
			{
				// Inverting maps the test point from the outer coordinates into this node's local
				// space before Contains.
				mtx.Invert();
				PointF pt = mtx.TransformPoint( new PointF( x, y ) );
				if ( Contains( pt.X, pt.Y ) )
				{
					result = this; 
				}
			}
	
			DebugHittest( this, x, y, result != null );

			return result;			
		}
		#endregion

		#region postdeserialization
		/// <summary>
		/// Children run first so their sort happens before this node sorts its own list.
		/// </summary>
		protected virtual void PostDeserialize( object host, object resourceSpace )
		{
			foreach ( Node node in children )
			{
				node.PostDeserialize ( host, resourceSpace );
			}
			// do zsort after deserialization, since that process does no layout checks
			ZSort();
		}
		#endregion
		
		#region manipulation
		// virtuals 
		/// <summary>
		/// Override this to declare the boundaries for the node.. all coordinate space
		/// operations ( contains, scaling, etc. ) will be globally mapped about that gadget.
		/// </summary>
		public virtual RectangleF BoundingBox
		{
			get
			{
				return new RectangleF(0, 0, 0, 0 );
			}
		}

		/// <summary>
		/// Receives the merged box and the node-only box, both already transformed, and may widen
		/// or replace the result; the base returns the merged box.
		/// </summary>
		public virtual RectangleF ModifyBoundingBox( RectangleF rect, RectangleF rectThisNode, double pixelAspect )
		{
			// empty implementation defined for virtual scope
			return rect;
		}

		/// <summary>
		/// This function returns the object that the canvas node should use to attempt a
		/// binding against.
		/// </summary>
		public virtual object PrimaryObject
		{
			get
			{
				return this;
			}
		}
		#endregion

		#region misc functions
		/// <summary>
		/// An empty rectangle is treated as absent; otherwise returns the smallest rectangle
		/// covering both: (0,0,10,10) with (5,5,10,10) gives (0,0,15,15).
		/// </summary>
		protected static Rectangle MergeBoundingBox( Rectangle rect1, Rectangle rect2 )
		{
			if ( rect1.IsEmpty )
			{
				return rect2;
			}
			if ( rect2.IsEmpty )
			{
				return rect1;
			}
			int minx = Math.Min( rect1.Left, rect2.Left );
			int miny = Math.Min( rect1.Top, rect2.Top );
			int maxx = Math.Max( rect1.Right, rect2.Right );
			int maxy = Math.Max( rect1.Bottom, rect2.Bottom );
			return new Rectangle ( minx, miny, maxx - minx, maxy - miny );
		}

		/// <summary>
		/// Float version of the same merge; RectangleF counts zero or negative width or height as
		/// empty, so such a rectangle is ignored.
		/// </summary>
		public static RectangleF MergeBoundingBox( RectangleF rect1, RectangleF rect2 )
		{
			if ( rect1.IsEmpty )
			{
				return rect2;
			}
			if ( rect2.IsEmpty )
			{
				return rect1;
			}
			float minx = Math.Min( rect1.Left, rect2.Left );
			float miny = Math.Min( rect1.Top, rect2.Top );
			float maxx = Math.Max( rect1.Right, rect2.Right );
			float maxy = Math.Max( rect1.Bottom, rect2.Bottom );
			return new RectangleF ( minx, miny, maxx - minx, maxy - miny );
		}

		/// <summary>
		/// Rounds outward to whole pixels: (0.5,0.5,2,2) has right and bottom 2.5, giving
		/// (0,0,3,3).
		/// </summary>
		public static Rectangle ConvertToBoundingRectangle( RectangleF rectf )
		{
			int floorx = (int)Math.Floor( (double)rectf.Left );
			int floory = (int)Math.Floor( (double)rectf.Top );
			int ceilx = (int)Math.Ceiling( (double)rectf.Right );
			int ceily = (int)Math.Ceiling( (double)rectf.Bottom );
			Rectangle rect = new Rectangle ( floorx, floory, ceilx - floorx, ceily - floory );
			return rect;
		}
		
		public static RectangleF ConvertToRectangle( Rectangle rect )
		{
			return new RectangleF ( (float)rect.Left, (float)rect.Top, (float)rect.Width, (float)rect.Height );
		}


		/// <summary>
		/// This function will loop through a passed in rect, and return the largest bounding
		/// box around the node.. it is a region that could be affected by the layout..., or you could
		/// use the bounding box methods in GG to get a different value... 
		/// </summary>
		/// <param name="rect1"></param>
		/// <param name="mtx"></param>
		/// <returns></returns>
		public static RectangleF TransformBoundingBox( RectangleF rect1, Matrix2D mtx )
		{
			// the bounding box may be zero in an async load..
			if ( Macro.IsOutsideEpsilon ( rect1.Width, 0, .00000001 ) && Macro.IsOutsideEpsilon ( rect1.Height, 0, .00000001 ) )
			{
				// manipulate the bounding boxes in the current context
				// set a rectf through the matrix
				PointF [] ptfsNormalize = { new PointF ( rect1.Left, rect1.Top ), new PointF ( rect1.Right, rect1.Top ), new PointF ( rect1.Right, rect1.Bottom ), new PointF ( rect1.Left, rect1.Bottom ) };
				mtx.TransformPoints ( ptfsNormalize );
				float minx = float.MaxValue;
				float miny = float.MaxValue;
				float maxx = float.MinValue;
				float maxy = float.MinValue;
				foreach ( PointF ptf in ptfsNormalize )
				{
					minx = Math.Min ( ptf.X, minx );
					miny = Math.Min ( ptf.Y, miny );
					maxx = Math.Max ( ptf.X, maxx );
					maxy = Math.Max ( ptf.Y, maxy );
				}
				return new RectangleF ( minx, miny, maxx - minx, maxy - miny );
			}
			else
			{
				return rect1;
			}
		}
		

		/// <summary>
		/// Builds each node's path as its ancestors' ids joined with "/", beginning with the start
		/// node's id. A node matches when the pattern's last match ends at the end of that path:
		/// "menu/item1" matches "scene/menu/item1", while "menu" does not. The start node is
		/// skipped because parent is null there; the search is pre-order and parent ends up as the
		/// match's parent.
		/// </summary>
		private Node Find( string parentPath, Regex regex, ref Node parent )
		{
			string testString = parentPath + id;
			if ( parent != null && regex.IsMatch ( testString ) )
			{
				MatchCollection matches = regex.Matches ( testString );
				Match match = matches[matches.Count-1];
				if ( match.Index + match.Length == testString.Length )
				{
					return this;
				}
			}
			Node node = null;
			foreach ( Node child in children )
			{
				parent = this;
				node = child.Find( testString + @"/", regex, ref parent );
				if ( node != null )
				{
					break;
				}
			}
			return node;
		}

		//Once we'd deserialized the file, we need to go through and fix the parentage of all the nodes in it
		private void FixParentage(Node parent)
		{
			// The root receives the null passed in; Host is set separately by Deserialize after
			// this pass.
			this.parent = parent;
			foreach(Node child in children)
				child.FixParentage(this);
		}

		/// <summary>
		/// Builds one instance of each type listed in the class's XmlInclude attributes under a
		/// plain root, each labelled with its full type name. Every listed type needs a public
		/// parameterless constructor, and a filter node gets a Glow filter so it has one to hold.
		/// </summary>
		public static Node CreateReferenceGraph()
		{
			Node node = new Node();
			node.DisplayName = node.GetType().FullName;
			object [] objects = node.GetType().GetCustomAttributes( false );
			foreach ( object o in objects )
			{
				if ( o is XmlIncludeAttribute )
				{
					XmlIncludeAttribute xmlInclude = (XmlIncludeAttribute)o;
					ConstructorInfo info = xmlInclude.Type.GetConstructor( new Type[0] );
					Node n = (Node)info.Invoke( new object [] {} );
					n.DisplayName = n.GetType().FullName;
					if ( n is FilterNode )
					{
						FilterNode fn = (FilterNode)n;
						fn.StandardFilter = new Glow();
					}
					node.Add ( n );
				}
			}
			return node;
		}
		#endregion

		#region base class serialization

		/// <summary>
		/// The cached serializer is returned and, when closeStream is set, the stream closed even
		/// if reading fails. After reading, parent pointers are rebuilt, then Host is pushed down
		/// the tree, then PostDeserialize re-sorts every children list.
		/// </summary>
		public static Node Deserialize( Stream stream, object resourceSpace, bool closeStream, object host = null )
		{
			Node node = null;

			// cache a serializer so creation does not incur overhead
			Sony.RaldaVo.TextGen.CorePrimitives.SerializerCache.SerializerElement element = null;

			try
			{
				element = Sony.RaldaVo.TextGen.CorePrimitives.SerializerCache.Instance.GetSerializer(typeof(Node));
				node = (Node)element.Serializer.Deserialize(stream);
				// this function goes down the tree, and puts in parent pointers...
				node.FixParentage(null);
				node.Host = host;
				node.PostDeserialize( host, resourceSpace );
			}
			catch ( Exception exception )
			{
				throw exception;
			}
      finally
      {
        // return serializer
        if (element != null)
          Sony.RaldaVo.TextGen.CorePrimitives.SerializerCache.Instance.ReturnSerializer(element);

        if (closeStream)
          stream.Close();
      }

			return node;
		}

		public static Node Deserialize( string path, object host = null )
		{
			Node node = null;
			// Opened read-only with shared read; the stream is closed by the inner Deserialize
			// because closeStream is true.
			FileStream filestream = new FileStream ( path, FileMode.Open, FileAccess.Read, FileShare.Read );
			// watch out for the filehandle..
			node = Deserialize ( filestream, null, true, host );
			return node;
		}

		#endregion
	}
}

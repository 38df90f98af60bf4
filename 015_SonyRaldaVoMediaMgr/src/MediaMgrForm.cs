/*
 * Holds the main control's two splitter positions as local persistent configuration, plus the
 * argument objects that media-manager events carry. MainControlState is read back through its
 * static Load and keyed by one constant. The remaining classes are plain field bags: query,
 * vector, tagging, removal and selection data. Their constructors prefill list fields with empty
 * ArrayLists so that handlers can append without null checks.
 */
using System;

using System.Windows.Forms;
using System.Data.OleDb;
using System.ServiceProcess;
using System.Collections;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Resources;
using System.Security.AccessControl;

using Syncfusion;
using Syncfusion.Drawing;
using Syncfusion.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Windows.Forms.Tools;


using Sony.RaldaVo.Kernel;
using System.Collections.Generic;


namespace Sony.RaldaVo.MediaMgr
{
	/////////////////////////////////////////////////////////////////////////////////////

	#region MainControlState

	[Serializable]
	public class MainControlState : PersistentState
	{
		#region Public Methods

		public static MainControlState Load(IConfigMgr configMgr)
		{
			// Delegates to the base PersistentState loader with local affinity and this type, then
			// casts the returned object back to MainControlState.
			return (MainControlState)Load(configMgr, ConfigAffinity.Local, typeof(MainControlState), CONFIG_DATA_KEY);
		}

		#endregion

		#region Public Properties

		public int SplitterLeftPosition
		{
			get { return m_splitterLeftPosition; }
			set { m_splitterLeftPosition = value; }
		}

		public int SplitterRightPosition
		{
			get { return m_splitterRightPosition; }
			set { m_splitterRightPosition = value; }
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Returns the same constant that Load passes, so the key used here and the key used for
		/// loading stay in step.
		/// </summary>
		protected override string ConfigDataKey { get { return CONFIG_DATA_KEY; } }

		#endregion

		#region Private Data Members

		/// <summary>
		/// Both positions stay -1 unless a setter or a loaded state replaces them.
		/// </summary>
		private int m_splitterLeftPosition = -1;
		private int m_splitterRightPosition = -1;

		private const string CONFIG_DATA_KEY = "MainControlState";

		#endregion

	}

	#endregion MainControlState
	//////////////////////////////////////////////////////////////////////////////////
		#region QueryEventArgs

	public class QueryEventArgs : EventArgs
	{
		public SearchNode	SearchNode;
		public int			MaxItems;

		/// <summary>
		/// SearchNode is left null and MaxItems left 0 until the raiser assigns them.
		/// </summary>
		public QueryEventArgs()
		{
		}
	}
		#endregion
	/////////////////////////////////////////////////////////////////////////////////
		#region VectorQueryEventArgs

	public class VectorQueryEventArgs : EventArgs
	{
		public SearchNode		SearchNode;
		/// <summary>
		/// VectorEventArgs does not derive from EventArgs, so it travels inside this wrapper.
		/// </summary>
		public VectorEventArgs	VectorInfo;

		public VectorQueryEventArgs()
		{
		}
	}
		#endregion

	/////////////////////////////////////////////////////////////////////////////////

		#region VectorEventArgs
	public class VectorEventArgs
	{
		/// <summary>
		/// Copies each argument into its public field unchanged; there is no validation and null is
		/// accepted.
		/// </summary>
		public VectorEventArgs( PropertyType editorPropType ,
								Object		 editorPropValue,
								SearchNode	 searchNode,
								string		 name , 
								VectorEventInvoker invoker)
		{
			EditorPropertyType = editorPropType;
			EditorPropertyValue = editorPropValue;
			SearchNodeVector =  searchNode;
			VectorInvoker = invoker ;
			VectorName = name;
		}
			// Data members ****************************************
		public SearchNode			SearchNodeVector;
		public VectorEventInvoker	VectorInvoker;
		public string				VectorName;
		public PropertyType         EditorPropertyType;
		public Object				EditorPropertyValue;

	}
		#endregion


		#region ItemTagEventArgs

	public class ItemTagEventArgs : EventArgs
	{
		public TagOperation	TagOperation;
		public IList		TagPropertyTypes;
		public IList		Items;
		public IList		Paths;  // added for auto-location
		public IList        SmartItems;  // added for smart-tagging

		/// <summary>
		/// All four lists start empty. An ItemTagEventArgs built here never has null lists unless a
		/// caller later reassigns them.
		/// </summary>
		public ItemTagEventArgs(TagOperation operation)
		{
			this.TagOperation = operation;
			this.TagPropertyTypes = new ArrayList();
			this.Items = new ArrayList();
			this.Paths = new ArrayList();
			this.SmartItems = new ArrayList();
		}
	}
		#endregion

	///////////////////////////////////////////////////////////////////////////////////
		#region Smart Item
	// class for smart tagging
	public class SmartItem
	{
		/// <summary>
		/// Pairs an item's Guid with the string ID of the media library that holds it.
		/// </summary>
		public Guid ItemUniqueID;		
		public string MediaLibraryUniqueID;
	}

	#endregion //Smart Item

		#region ItemRemoveEventArgs

	public class ItemRemoveEventArgs : EventArgs
	{
		public IList	Items;
		public bool		DeleteDiskFiles;

		/// <summary>
		/// Items starts empty, and DeleteDiskFiles defaults to false unless the raiser sets it.
		/// </summary>
		public ItemRemoveEventArgs()
		{
			this.Items = new ArrayList();
		}
	}
		#endregion

		#region TagEventArgs

	public class TagEventArgs : EventArgs
	{
		public TagOperation TagOperation;
		public IList		TagPropertyTypes;
		/// <summary>
		/// TagPropertyTypes starts as an empty ArrayList, as in ItemTagEventArgs.
		/// </summary>
		public TagEventArgs(TagOperation operation)
		{
			this.TagOperation = operation;
			this.TagPropertyTypes = new ArrayList();
		}
	}
		#endregion

		#region SelectionChangedEventArgs

	public class SelectionChangedEventArgs : EventArgs
	{
		public SelectionChangedEventArgs(IList items)
		{
			// Keeps the caller's list reference rather than a copy, so later changes to that list
			// show through ItemList.
			ItemList = items;
		}
		public IList ItemList;
	}
		#endregion
}

#region Using Directives

using System;
using System.Drawing;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;
using Syncfusion.Windows.Forms.Grid;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Tools;

#endregion

namespace Sony.RaldaVo.MediaMgr.UI.Resolver
{
	/*
	 * Represents a GUI tot display and allow the users to resolve offline
	 * assets.   The intent of this form is to display offline assets with their
	 * online equivalent ( in the form of a file path ).  Items that currently
	 * don't have a matched pair can be pared by manually selecting the replacement
	 * file or a file can be removed from the selection set.   What makes this class
	 * interesting is the used of the Syncfusion Grid ( a 2D matrix ) to provide 
	 * display of data.  Only very simple data is used in this 2D matrix;  So 
	 * the GridControl is not setup to be used like a standard 2d grid, but is 
	 * manually configured to achieve a very simplistic usage.
	 */
	public class UIOMRMatchUp : Form
	{
		/* Public clients can use these column indicies to access cell methods 
		 * directly */
		internal const int COL_STATUS = 1;
		internal const int COL_OFFLINEFILE = 2;
		internal const int COL_REPLACEMENTFILE = 3;
		private const int COL_MINWIDTH = 20;
		private const int COL_OFFLINE_MINWIDTH = 150;
		private const int COL_REPLACEMENT_MINWIDTH = 150;

		private GridControl gridControl1;
		private Button buttonCancel;
		private Container components = null;

		private ArrayList m_OMRItems;  
		private ImageList m_statusImages;
		private bool m_IsAscending;
		private GroupBox groupBox1;
		private Button buttonBrowse;
        private Button buttonRemove;
        private Button buttonFind;
		private Button buttonResolve;
		private int m_SortedColumn;
		private SuccessfulPathTransformsStrategy m_pathTransformStrategy;
		private bool m_autoSizingColumns;
		private GroupBox groupBox2;
		private Button buttonIgnore;
        private Label label1;
		private UIOMRMatchUpState m_state;

		/* 
		 * Creates an instance of this form and sets its data-store to
		 * have the specified offline items in their unaltered state.
		 */
		public UIOMRMatchUp( IList offlineItems )
		{
			EnableDoubleBuffering();
			// Loaded before the form is built; OnLoad applies the saved size.
			m_state = UIOMRMatchUpState.Load(); 
			InitializeComponent();

			m_pathTransformStrategy = new SuccessfulPathTransformsStrategy();

			m_OMRItems = new ArrayList( offlineItems.Count );
			SetupOfflineDataStructures( offlineItems );
			m_statusImages = UISharedResources.GetInstance().MainGlyphImageList;

			// -1 means no header shows a sort glyph. Because the direction starts false, the first
			// header click sorts ascending.
			m_IsAscending = false;
			m_SortedColumn = -1;

			gridControl1.BeginUpdate();

			gridControl1.BaseStylesMap[ "Column Header" ].StyleInfo.Font.Bold = false;
			gridControl1.ControllerOptions = GridControllerOptions.All &
				~GridControllerOptions.OleDataSource;

			// With column selection removed, selections are whole rows. The button handlers only
			// act on Row ranges.
			gridControl1.AllowSelection &=
				~GridSelectionFlags.Column;

			gridControl1.ResetVolatileData();

			gridControl1.QueryColCount += new GridRowColCountEventHandler( gridControl1_QueryColCount );
			gridControl1.QueryCellInfo += new GridQueryCellInfoEventHandler( gridControl1_QueryCellInfo );
			gridControl1.QueryRowCount += new GridRowColCountEventHandler( gridControl1_QueryRowCount );
			gridControl1.QueryRowHeight+=new GridRowColSizeEventHandler(gridControl1_QueryRowHeight);
			gridControl1.ColWidthsChanged += new GridRowColSizeChangedEventHandler( gridControl1_ColWidthsChanged );
			gridControl1.SelectionChanged += new GridSelectionChangedEventHandler( gridControl1_SelectionChanged );
			gridControl1.CurrentCellActivating += new GridCurrentCellActivatingEventHandler( gridControl1_CurrentCellActivating );
			gridControl1.CellDrawn += new GridDrawCellEventHandler( gridControl1_CellDrawn );
			gridControl1.CellClick += new GridCellClickEventHandler( gridControl1_CellClick );
			gridControl1.KeyDown+=new KeyEventHandler(gridControl1_KeyDown);
			gridControl1.ResizingColumns+=new GridResizingColumnsEventHandler(gridControl1_ResizingColumns);

			// Header cells of the sorted column use this cell type in QueryCellInfo, so it must be
			// registered before the grid paints.
			gridControl1.CellModels.Add( "ColumnHeaderCell", new GridSortColumnHeaderCellModel( gridControl1.Model ) );

			gridControl1.ColWidths[COL_STATUS] = 100;
			gridControl1.ColWidths[COL_OFFLINEFILE] = 100;
			gridControl1.Model.ColWidths.ResizeToFit( 
				GridRangeInfo.Cols( COL_STATUS, COL_REPLACEMENTFILE ),
				GridResizeToFitOptions.IgnoreWidthsSmallerThanHeader );

			gridControl1.EndUpdate();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);

			// The offline column takes what status and replacement leave, less 4 pixels. For
			// example, a 700 pixel grid with widths 100 and 150 gives 446.
			int offlineColWidth = gridControl1.Width - ( gridControl1.ColWidths[ COL_STATUS ] + gridControl1.ColWidths[ COL_REPLACEMENTFILE ] );
			offlineColWidth = offlineColWidth -= 4;
			gridControl1.ColWidths[ COL_OFFLINEFILE ] = offlineColWidth;
		}

		private void EnableDoubleBuffering()
		{
			// Set the value of the double-buffering style bits to true.
			this.SetStyle(ControlStyles.UserPaint |
				ControlStyles.AllPaintingInWmPaint |
				ControlStyles.DoubleBuffer,
				true);
			this.UpdateStyles();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Builds the dialog's controls and applies their localized layout resources.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UIOMRMatchUp));
			this.gridControl1 = new Syncfusion.Windows.Forms.Grid.GridControl();
			this.buttonResolve = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonBrowse = new System.Windows.Forms.Button();
			this.buttonRemove = new System.Windows.Forms.Button();
			this.buttonFind = new System.Windows.Forms.Button();
			this.buttonIgnore = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// gridControl1
			// 
			this.gridControl1.AllowSelection = ((Syncfusion.Windows.Forms.Grid.GridSelectionFlags)((((((Syncfusion.Windows.Forms.Grid.GridSelectionFlags.Row | Syncfusion.Windows.Forms.Grid.GridSelectionFlags.Table) 
            | Syncfusion.Windows.Forms.Grid.GridSelectionFlags.Multiple) 
            | Syncfusion.Windows.Forms.Grid.GridSelectionFlags.Shift) 
            | Syncfusion.Windows.Forms.Grid.GridSelectionFlags.Keyboard) 
            | Syncfusion.Windows.Forms.Grid.GridSelectionFlags.AlphaBlend)));
            resources.ApplyResources(this.gridControl1, "gridControl1");
            this.gridControl1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.gridControl1.ColCount = 3;
            this.gridControl1.EnterKeyBehavior = Syncfusion.Windows.Forms.Grid.GridDirectionType.None;
            this.gridControl1.HorizontalThumbTrack = true;
            this.gridControl1.HScrollBehavior = Syncfusion.Windows.Forms.Grid.GridScrollbarMode.Enabled;
            this.gridControl1.HScrollPixel = true;
            this.gridControl1.ListBoxSelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.RowCount = 1;
            this.gridControl1.SmartSizeBox = false;
            this.gridControl1.ThemesEnabled = true;
            this.gridControl1.VerticalThumbTrack = true;
            this.gridControl1.VScrollBehavior = Syncfusion.Windows.Forms.Grid.GridScrollbarMode.Enabled;
            this.gridControl1.VScrollPixel = true;
            // 
            // buttonResolve
            // 
            resources.ApplyResources(this.buttonResolve, "buttonResolve");
            this.buttonResolve.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonResolve.Name = "buttonResolve";
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonBrowse
            // 
            resources.ApplyResources(this.buttonBrowse, "buttonBrowse");
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // buttonRemove
            // 
            resources.ApplyResources(this.buttonRemove, "buttonRemove");
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // buttonFind
            // 
            resources.ApplyResources(this.buttonFind, "buttonFind");
            this.buttonFind.Name = "buttonFind";
            this.buttonFind.Click += new System.EventHandler(this.buttonFind_Click);
            // 
            // buttonIgnore
            // 
            resources.ApplyResources(this.buttonIgnore, "buttonIgnore");
            this.buttonIgnore.Name = "buttonIgnore";
            this.buttonIgnore.Click += new System.EventHandler(this.buttonIgnore_Click);
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.buttonBrowse);
            this.groupBox1.Controls.Add(this.buttonFind);
            this.groupBox1.Controls.Add(this.buttonIgnore);
            this.groupBox1.Controls.Add(this.buttonRemove);
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.gridControl1);
            this.groupBox2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // UIOMRMatchUp
            // 
            this.AcceptButton = this.buttonResolve;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonResolve);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UIOMRMatchUp";
            this.ShowInTaskbar = false;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.UIOMRMatchUp_Closing);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);

		}

		/*
		 * Reports the fixed number of columns to the grid.
		 */
		private void gridControl1_QueryColCount( object sender, GridRowColCountEventArgs e )
		{
			// Must agree with ColCount and the COL_ constants 1..3. Column 0 is the row header.
			e.Count = 3;
			e.Handled = true;
		}

		/*
		 * Dictates what the underlying cell data will return for a particular
		 * cell.   This is where the text values are set and determines cell
		 * appearence based upon cell index ( row, col ) which really is just
		 * a position in a 2d matrix.   Each OMRItem has a positional index into
		 * the display grid.
		 */
		private void gridControl1_QueryCellInfo( object sender, GridQueryCellInfoEventArgs e )
		{
			ResourceFactory factory = ResourceFactory.GetInstance();

			if ( e.ColIndex<0 || e.RowIndex<0 )
			{
				return;
			}

			/* 
			 * The first row contains the column headers so update those nasty 
			 * things here by strategy of logic based upon ColIndex only.
			 */
			if ( e.RowIndex==0 )
			{
				switch( e.ColIndex )
				{
					case COL_STATUS:
					{
						e.Style.ReadOnly = true;
						e.Style.Text			= factory.GetString("omrStatus");
						if ( m_SortedColumn == 0 )
						{
							e.Style.Tag = m_IsAscending ? ListSortDirection.Ascending : ListSortDirection.Descending;
							e.Style.CellType =  "ColumnHeaderCell";
						}
						else
						{
							e.Style.CellType =  "Header";
						}

						e.Handled = true;
					}
					break;
					case COL_OFFLINEFILE:
					{
						e.Style.ReadOnly = true;
						e.Style.Text = factory.GetString("omrOfflineHeader");
						if ( m_SortedColumn == 1 )
						{
							e.Style.Tag = m_IsAscending ? ListSortDirection.Ascending : ListSortDirection.Descending;
							e.Style.CellType =  "ColumnHeaderCell";
						}
						else
						{
							e.Style.CellType =  "Header";
						}
						e.Handled = true;
					}
					break;
					case COL_REPLACEMENTFILE:
					{
						e.Style.ReadOnly = true;
						e.Style.Text = factory.GetString("omrReplace");
						if ( m_SortedColumn == 2 )
						{
							e.Style.Tag = m_IsAscending ? ListSortDirection.Ascending : ListSortDirection.Descending;
							e.Style.CellType =  "ColumnHeaderCell";
						}
						else
						{
							e.Style.CellType =  "Header";
						}
						e.Handled = true;
					}
					break;
				}
			}
			else
			{
				// Rows 1..Count map to list entries 0..Count-1. Rows past the end are left
				// unstyled.
				if ( e.RowIndex <= m_OMRItems.Count ) /* Protect the list index */
				{
					/* 
					 * Rows below the header map to an OMRItem, offset by one.
					 */
					OMRItem item = (OMRItem)m_OMRItems[ e.RowIndex-1 ];

					switch( e.ColIndex )
					{
						case COL_STATUS:
						{
							// The enum value is used as the image index here and in CellDrawn, so
							// OMRItemOperation values must follow the image order in
							// MainGlyphImageList.
							e.Style.ImageIndex = (int)item.Operation;
							// Leaves room on the left for the glyph drawn in CellDrawn.
							e.Style.TextMargins.Left = m_statusImages.ImageSize.Width;
							e.Style.ReadOnly = true;
							e.Style.CellType = "Static";
							e.Style.Text = OperationToString( item.Operation );
							e.Style.CellTipText = e.Style.Text;
							e.Handled = true;
						}
						break;
						case COL_OFFLINEFILE:
						{
							e.Style.ReadOnly = true;
							e.Style.CellType = "Static";
							e.Style.Text = item.OfflineItem.FullPath;
							e.Style.CellTipText = e.Style.Text;
							e.Handled = true;
						}
						break;
						case COL_REPLACEMENTFILE:
						{
							e.Style.ReadOnly = true;
							e.Style.CellType = "Static";
							e.Style.Text = item.ResolvedFile != String.Empty ? item.ResolvedFile : String.Empty;
							e.Style.CellTipText = e.Style.Text;
							e.Handled = true;
						}
						break;
					}
				}
			}
		}

		/*
		 * Returns the number of data rows for this table, one per OMRItem.
		 */
		private void gridControl1_QueryRowCount( object sender, GridRowColCountEventArgs e )
		{
			// Only data rows are counted. The header row 0 is added by the grid.
			e.Count = m_OMRItems.Count;
			e.Handled = true;
		}

		/*
		 * The normal row height is a good enough this.
		 */
		private void gridControl1_QueryRowHeight( object sender, GridRowColSizeEventArgs e )
		{
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Size.Empty means no size was saved, so the designer size is kept.
			if (m_state.LastSize != System.Drawing.Size.Empty)
			{
				Size = m_state.LastSize;
			}
			MediaMgrController controller = MediaMgrController.GetInstance();
			Icon titleIcon = NativeWin32.GetWindowTitleIcon(controller.AppFrameWindow);
			if (null != titleIcon)
			{
				Icon = titleIcon;
			}
			// Every row starts selected, so the action buttons apply to all items until the user
			// narrows the selection.
			SelectAll();
		}

		/*
		 * Sets the status of each of the OMRItems associated with the currently
		 * selected rows back to offline.
		 */
		private void buttonIgnore_Click(object sender, System.EventArgs e)
		{
			GridRangeInfoList selection = gridControl1.Selections.GetSelectedRows( true, false );
			
			if ( selection!=null && selection.Count>0 )
			{
				foreach(  GridRangeInfo range in selection )
				{
					if ( range.RangeType == GridRangeInfoType.Row )
					{
						for( int i=range.Top; i<=range.Bottom; i++ )
						{
							// Grid row i holds list entry i-1 because row 0 is the header.
							int index = i-1;
							OMRItem item = (OMRItem)m_OMRItems[ index ];
							item.Operation = OMRItemOperation.Offline;
						}
					}
				}

				gridControl1.ResetVolatileData();
				gridControl1.Refresh();
			}
		}

		/*
		 * Extracts the currently selected OMR items into their own arraylist 
		 * struct.
		 */
		private IList GetSelectedOMRItems()
		{
			IList items = new ArrayList();
			GridRangeInfoList selection = gridControl1.Selections.GetSelectedRows( true, false );

			if ( selection!=null && selection.Count>0 )
			{
				foreach(  GridRangeInfo range in selection )
				{
					if ( range.RangeType == GridRangeInfoType.Row )
					{
						for( int i=range.Top; i<=range.Bottom; i++ )
						{
							int index = i-1;
							OMRItem item = (OMRItem) m_OMRItems[ index ];
							items.Add( item );
						}
					}
				}
			}

			return( items );
		}

		/*
		 * Initiates a smart-search for the currently selected items.   All search
		 * directory hints are taken from the complete selection of offline items.
		 */
		private void buttonFind_Click(object sender, System.EventArgs e)
		{
			IList selectedOMRs = GetSelectedOMRItems();
			if ( selectedOMRs.Count>0 )
			{
				// Directories of items already Found, across all items and not only the selected
				// ones, become search hints. The set keeps first-seen order without duplicates.
				IOrderedSet searchDirectories = new OrderedHashSetDecorator( new ArrayList() );
				foreach( OMRItem item in m_OMRItems )
				{
					if ( item.Operation==OMRItemOperation.Found )
					{
						string directory = System.IO.Path.GetDirectoryName( item.ResolvedFile );
						if ( !searchDirectories.Contains(directory) )
						{
							searchDirectories.Add( directory );
						}
					}
				}
				using( UIOMRSmartSearch search = new UIOMRSmartSearch( selectedOMRs, searchDirectories, m_pathTransformStrategy ) )
				{
					search.ShowDialog();
				}
				// The smart-search dialog changes the selected OMRItems in place, so the cached
				// cell data must be dropped before repainting.
				gridControl1.ResetVolatileData();
                gridControl1.Refresh();
			}
		}
		/// <summary>
		/// Feedback for the search run after a browse. It never cancels and ignores progress, since
		/// no progress UI is shown then.
		/// </summary>
		private class NullStrategyFeedback: IStrategyFeedback
		{
			public bool HasCanceled()
			{
				return false;
			}

			public void DispatchProgress( string offlineFile, string currentDirectory )
			{
			}
		}

		/*
		 * This does something strange by finding the deepest existing path
		 * for any currently selected asset and then identifying all asset selected
		 * as matches that are in the absolute same subpath relative to that
		 * deepest existing path.
		 */
		private void buttonBrowse_Click(object sender, System.EventArgs e)
		{
			GridRangeInfoList selection = gridControl1.Selections.GetSelectedRows( true, false );
			
			if ( selection!=null && selection.Count>0 )
			{
				foreach(  GridRangeInfo range in selection )
				{
					if ( range.RangeType == GridRangeInfoType.Row )
					{
						// Only the top row of a range is browsed.
						int i = range.Top-1;
						OMRItem item = (OMRItem)m_OMRItems[ i ];
						string initialDirectory = StrategyPath.DeepestExistingPath( item.OfflineItem.FullPath );

						using( OpenFileDialog dialog = new OpenFileDialog() )
						{
							dialog.Title = ResourceFactory.GetInstance().GetString("omrBrowseDlgTitle", item.OfflineItem.DisplayName );
							dialog.CheckFileExists = true;
							dialog.Multiselect = false;
							dialog.InitialDirectory = initialDirectory;

							if ( DialogResult.OK==dialog.ShowDialog() )
							{
								item.ResolvedFile = dialog.FileName;
								item.Operation = OMRItemOperation.Found;
								// The chosen pair is recorded before the loop below, so
								// FindOffLineItem can apply the same path change to the other
								// selected items.
								m_pathTransformStrategy.AddSuccesfulPathTransform( item );
								Cursor = Cursors.WaitCursor;
								NullStrategyFeedback feedback = new NullStrategyFeedback();
								IList selected = GetSelectedOMRItems();
								foreach( OMRItem omr in selected )
								{
									// Only items still Offline are retried. Found, CheckThis and
									// Remove items keep their state.
									if (	omr.Operation == OMRItemOperation.Offline )
									{
										string foundItem = m_pathTransformStrategy.FindOffLineItem( omr.OfflineItem, feedback );
										// An empty result means no match. A hit is marked
										// CheckThis rather than Found, so the user can still
										// confirm it.
										if ( foundItem.Length > 0 )
										{
											omr.ResolvedFile = foundItem;
											omr.Operation = OMRItemOperation.CheckThis;
										}
									}
								}
								Cursor = Cursors.Default;
								gridControl1.ResetVolatileData();
								gridControl1.Refresh();
							}
							// Leaves after the first row range, whether or not a file was chosen,
							// so each click shows at most one dialog.
							break;
						}
					}
				}
			}
		}

		/*
		 * Selected OMRItems will be removed entirely from this replacement option
		 * set and thus left as offline.
		 */
		private void buttonRemove_Click(object sender, System.EventArgs e)
		{
			GridRangeInfoList selection = gridControl1.Selections.GetSelectedRows( true, false );
			
			if ( selection!=null && selection.Count>0 )
			{
				foreach(  GridRangeInfo range in selection )
				{
					if ( range.RangeType == GridRangeInfoType.Row )
					{
						for( int i=range.Top; i<=range.Bottom; i++ )
						{
							int index = i-1;
							OMRItem item = (OMRItem)m_OMRItems[ index ];
							item.Operation = OMRItemOperation.Remove;
						}
					}
				}
				gridControl1.ResetVolatileData();
                gridControl1.Refresh();
			}
		}

		private void gridControl1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch ( e.KeyCode )
			{
				case Keys.A:
				{
					/*  CTRL-A == Select All, use selection logic over hardcoded logic */
					if ( e.Control )
					{
						SelectAll();
						e.Handled = true;
					}
				}
				break;
				case Keys.Tab:
				{
						/* Shift modifer provides reverse tabbing */
					if ( e.Shift )
					{
						// Tab leaves the grid instead of moving between cells. Shift+Tab goes to
						// Cancel and Tab goes to Find.
						buttonCancel.Focus();
						e.Handled = true;
					}
					else
					{
						buttonFind.Focus();
						e.Handled = true;
					}
				}
				break;
			}
		}

		private void gridControl1_CellDrawn( object sender, GridDrawCellEventArgs e )
		{
			// If the cell holds a valid image index just draw it with this
			// knowledge at hand.   Cell has no BackGround image.
			if ( e.Style.ImageIndex!=-1 && e.RowIndex>0 )
			{
				OMRItem item = (OMRItem)m_OMRItems[ e.RowIndex-1 ];
				Image bmp = m_statusImages.Images[ (int)item.Operation ];

				if ( bmp!=null )
				{
					Rectangle clip = gridControl1.RangeInfoToRectangle( GridRangeInfo.Cell( e.RowIndex, e.ColIndex ) );
					Region oldclip = e.Graphics.Clip;
					e.Graphics.Clip = new Region(clip);
					m_statusImages.Draw( e.Graphics, e.Bounds.X, e.Bounds.Y, bmp.Width, bmp.Height, (int)item.Operation );
					e.Graphics.Clip = oldclip;
				}
			}

			// If there is a selection and this is the current cell,
			// fill it with the AlphaBlend color
			if ( gridControl1.HasCurrentCellInfo )
			{
				GridCurrentCell curCell = gridControl1.CurrentCell;
				// Column 0 and row 0 are the row and column headers and never get the selection
				// fill.
				if ( e.ColIndex==curCell.ColIndex && e.RowIndex==curCell.RowIndex && e.ColIndex!=0 && e.RowIndex!=0 )
				{
					bool inselection = gridControl1.Selections.Ranges.AnyRangeContains( GridRangeInfo.Cell(e.RowIndex, e.ColIndex));
					if ( inselection )
					{
						if (!curCell.IsEditing )
						{
							using (SolidBrush brBack = new SolidBrush(gridControl1.AlphaBlendSelectionColor))
							{
								e.Graphics.FillRectangle(brBack, e.Bounds);
							}
						}
					}
				}
			}
		}

		private void gridControl1_CurrentCellActivating( object sender, GridCurrentCellActivatingEventArgs e )
		{
			if ( e.RowIndex==0 )
			{
				// The header row can never become the current cell, so clicks on it only sort.
				e.Cancel = true;
			}
		}

		private void gridControl1_SelectionChanged( object sender, GridSelectionChangedEventArgs e)
		{
			// The action buttons are enabled only while at least one row is selected.
			GridRangeInfoList selection = gridControl1.Selections.GetSelectedRows( true, false );
			bool selections = selection!=null && selection.Count>0;
			buttonBrowse.Enabled = selections;
			buttonRemove.Enabled = selections;
			buttonFind.Enabled = selections;
			buttonIgnore.Enabled = selections;
		}

		/*
		 * Resizing a column with this control usually results in an enw column width of 
		 * the event specified size.   This method is overriden to completely ignored the
		 * mouse-driven resizing behaviour and use a total-control paradigm.
		 */
		private void gridControl1_ColWidthsChanged( object sender, GridRowColSizeChangedEventArgs e )
		{
			if (!m_autoSizingColumns)
			{
				// Setting ColWidths below can raise this event again; the flag makes those nested
				// calls skip the rebalancing so it runs once per user change.
				m_autoSizingColumns = true;

				// The 4 pixels are the same slack OnResize leaves. For example, with a 600 pixel
				// grid and widths 100, 300 and 150, usedSpace is 554 and diff is 46.
				int usedSpace = gridControl1.ColWidths[ COL_STATUS ] + 
						gridControl1.ColWidths[ COL_OFFLINEFILE ] + 
						gridControl1.ColWidths[ COL_REPLACEMENTFILE ] + 
						4;

				int diff = gridControl1.Width - usedSpace;

				if ( diff > 0 )
                {
					// When the resized columns do not include the replacement column, the slack
					// goes to that column. Otherwise it goes to the offline column, so the column
					// the user just dragged keeps its new width.
					if ( e.From>COL_REPLACEMENTFILE || e.To<COL_REPLACEMENTFILE )
					{
						gridControl1.ColWidths[ COL_REPLACEMENTFILE ] +=  diff;
					}
					else
					{
						gridControl1.ColWidths[ COL_OFFLINEFILE ] += diff;
					}

				}
				else
				{
					diff = Math.Abs( diff );
					if ( e.From>COL_REPLACEMENTFILE || e.To<COL_REPLACEMENTFILE )
					{
						// remainder is the part of the shrink the replacement column cannot absorb
						// without going under its 150 pixel minimum. For example, diff 80 with
						// width 200 gives remainder 30: replacement drops to 150 and offline loses
						// 30.
						int remainder = diff - ( gridControl1.ColWidths[ COL_REPLACEMENTFILE ] - COL_REPLACEMENT_MINWIDTH );
						gridControl1.ColWidths[ COL_REPLACEMENTFILE ] = Math.Max( COL_REPLACEMENT_MINWIDTH, gridControl1.ColWidths[ COL_REPLACEMENTFILE ] -  diff );
						if ( remainder > 0 ) /* unable to satisfy the full width constraints of the window */
						{
							gridControl1.ColWidths[ COL_OFFLINEFILE ] -= remainder;
						}
					}
					else
					{
						// Same split as above with the roles swapped, using the offline column's
						// 150 pixel minimum.
						int remainder = diff - ( gridControl1.ColWidths[ COL_OFFLINEFILE ] - COL_OFFLINE_MINWIDTH );
						gridControl1.ColWidths[ COL_OFFLINEFILE ] = Math.Max( COL_OFFLINE_MINWIDTH, gridControl1.ColWidths[ COL_OFFLINEFILE ] -  diff );
						if ( remainder > 0 ) /* unable to satisfy the full width constraints of the window */
						{
							gridControl1.ColWidths[ COL_REPLACEMENTFILE ] -= remainder;
						}
					}
				}
				m_autoSizingColumns = false;
			}
		}

		/*
		 * Handles resizing of columns.   Double-click is intercepted here to
		 * be a column auto-size event.   Here direct control is also 
		 * exercised to determine if the grid's content column ( offline file ) can
		 * actually display its entire length (and is not under offline minimum
		 * column threshold).   If this is the case we wish to display the column
		 * sorting image AND the entire width of the column to be readily available
		 * under the desired 'auto' setting configuration.
		 */
		private void gridControl1_ResizingColumns(object sender, Syncfusion.Windows.Forms.Grid.GridResizingColumnsEventArgs e)
		{
			if ( e.Reason == Syncfusion.Windows.Forms.Grid.GridResizeCellsReason.DoubleClick )
			{
				gridControl1.BeginUpdate();
				GridRangeInfo autoSizeRange = gridControl1.ViewLayout.VisibleCellsRange.IntersectRange( e.Columns );
				gridControl1.ColWidths.ResizeToFit( autoSizeRange, GridResizeToFitOptions.IgnoreWidthsSmallerThanHeader );

				for( int i=autoSizeRange.Left; i<=autoSizeRange.Right; i++ )
				{
					// m_SortedColumn is zero-based while grid columns start at 1, hence i-1. Only
					// the sorted column gets room for its direction glyph.
					if ( (i-1)==m_SortedColumn ) /* Offset of 1 */
					{
						gridControl1.ColWidths[ i ] += 15; /* SOrted images are roughly 15 pixels wide */
					}
				}
                gridControl1.EndUpdate(true);
				
				// Cancelling stops the grid's own double-click sizing from overriding the fit done
				// here. The width clamps below still run.
				e.Cancel = true;
			}

			if ( e.Columns.Contains( GridRangeInfo.Col( COL_REPLACEMENTFILE ) ) &&  
			     e.Width < COL_REPLACEMENT_MINWIDTH )
            {
				e.Width = COL_REPLACEMENT_MINWIDTH;
			}

			if ( e.Columns.Contains( GridRangeInfo.Col( COL_OFFLINEFILE ) ) &&  
				e.Width < COL_OFFLINE_MINWIDTH )
			{
				e.Width = COL_OFFLINE_MINWIDTH;
			}

			// This floor applies to every column, including status, and runs after the per-column
			// minimums.
			if ( e.Width<COL_MINWIDTH )
			{
				e.Width = COL_MINWIDTH;
			}

			// Checks that the proposed width still leaves room for the other columns. The 1 is for
			// this column's border. Each untouched column adds its minimum (offline or
			// replacement), or its current width (status), plus one for its border.
			int requestedWidth = e.Width + 1;
			
			for( int i=COL_STATUS; i<=COL_REPLACEMENTFILE; i++ )
			{
				if ( !e.Columns.Contains( GridRangeInfo.Col(i) ) )
				{
					if ( i == COL_OFFLINEFILE ) 
					{
						requestedWidth += COL_OFFLINE_MINWIDTH;
					}
					else if ( i == COL_REPLACEMENTFILE )
					{
						requestedWidth += COL_REPLACEMENT_MINWIDTH;
					}
					else
					{
						requestedWidth += gridControl1.ColWidths[ i ];
					}
					requestedWidth++; /* Extra fudge for interior cell border. This is a hack */
				}
			}

			// For example, in a 500 pixel grid, dragging status to 250 asks for 251 + 151 + 151 =
			// 553. The overage is 53, so the width is trimmed to 197.
			int overage = requestedWidth - gridControl1.Width;
			if ( overage > 0 )
			{
				e.Width -= overage;
			}
		}

		/*
		 * Dispatches click events on header cells into the column sort routine.
		 */
		private void gridControl1_CellClick(object sender, Syncfusion.Windows.Forms.Grid.GridCellClickEventArgs e)
		{
			if ( e.MouseEventArgs.Button == MouseButtons.Left && e.RowIndex==0 && e.ColIndex >0 )
			{
				m_IsAscending = !m_IsAscending;
				// Stored zero-based. QueryCellInfo compares it with 0, 1 and 2, and
				// OMRItemInstanceSortHelper receives the same value. The direction flips on every
				// header click, even when a different column is clicked.
				m_SortedColumn = e.ColIndex -1; /* Row/Col starts at 1 offset */
				SortCol( m_SortedColumn );
			}
		}

		/*
		 * For the specified column sorts m_OMRItems and does a model refresh.
		 */
		private void SortCol( int col )
		{
			gridControl1.BeginUpdate();
			OMRItemInstanceSortHelper helper = new OMRItemInstanceSortHelper( col, m_IsAscending );
			// Sorts the list in place. Grid rows are only reread after ResetVolatileData, so row
			// numbers then point to the new order.
			m_OMRItems.Sort( helper );
			gridControl1.EndUpdate(true);
			gridControl1.ResetVolatileData();
			gridControl1.Refresh();
		}

		/*
		 * Selects all cells in model.  Except the header.
		 */
		private void SelectAll()
		{
			// Rows start at 1 so the header row is never selected.
			GridRangeInfo range = Syncfusion.Windows.Forms.Grid.GridRangeInfo.Rows(1, m_OMRItems.Count);
			gridControl1.Selections.Clear();
			gridControl1.Selections.Add(range);
		}

		/*
		 * Return a string literal for the internal enum status' passedin as an arg.
		 */
		private string OperationToString(OMRItemOperation operation)
		{
			ResourceFactory factory = ResourceFactory.GetInstance();
			string value = String.Empty;

			switch ( operation )
			{
				case OMRItemOperation.CheckThis:
				{
					value = factory.GetString("omrMatch");
				}
				break;
				case OMRItemOperation.Found:
				{
					value = factory.GetString("omrFound");
				}
				break;
				case OMRItemOperation.Offline:
				{
					value = factory.GetString("omrOfflineStatus");
				}
				break;
				case OMRItemOperation.Remove:
				{
					value = factory.GetString("omrRemove");
				}
				break;
			}
			return value;
		}

		private void SetupOfflineDataStructures(IList items)
		{
			foreach( IItem item in items )
			{
				// Every item starts Offline until browse or search changes it.
				OMRItem omr = new OMRItem( OMRItemOperation.Offline, item );
				m_OMRItems.Add( omr );
			}
		}

		private void UIOMRMatchUp_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Runs on every close, including Cancel, so the size is always saved.
			m_state.LastSize = Size;
			m_state.Save(MediaMgrController.GetInstance().MediaMgrConfigMgr);
		}

		public IList OMRItems
		{
			get
			{
				return( m_OMRItems );
			}
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			 /* Clear the OMR so it looks like the user took no action.   Callers
                  * will have the option,  now, to detect if any action was taken
                  * after this interactive UI returns. */
			m_OMRItems = new ArrayList( 0 );
		}
	}
}

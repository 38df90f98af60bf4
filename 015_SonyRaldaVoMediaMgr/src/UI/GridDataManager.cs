/*
 * Turns a set of found items and an ordered list of column descriptors into per-cell display data
 * for a grid, and writes cell edits back to the items. Columns start either as a fixed default
 * layout, built when a library is active at construction, or from state saved in the active
 * library through LoadFromLibrary. GetRowItemInfo resolves a row to an Item and a column to a
 * ColumnHeaderInfo, then GenerateRowItem builds a RowItemInfo. SetRowItemInfo goes the other way
 * through PersistRowItem and the controller's worker calls. Rows exist only after SetFoundItems,
 * and all row and column indexes refer to m_Items.Objects and m_Columns as they stand.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using System.IO;
using System.Data;
using System.Drawing;
using System.Text;
using Syncfusion.Windows.Forms.Grid;

using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Tools;

namespace Sony.RaldaVo.MediaMgr.UI
{
	public class GridDataManager
	{
		#region Member Variables
		/// <summary>
		/// Current result set; null until SetFoundItems is called, which makes RowCount zero and
		/// row lookups return null.
		/// </summary>
		FindResults					m_Items;
		/// <summary>
		/// Ordered ColumnHeaderInfo entries; the position in this list is the grid column index
		/// used by every column method.
		/// </summary>
		ArrayList					m_Columns;
		/// <summary>
		/// Property types offered for columns, whether visible or not; AddColumn appends any type
		/// it is given that is not already here.
		/// </summary>
		ArrayList					m_AllPropertyTypes;
		/// <summary>
		/// Row header width in pixels, persisted with the columns; 40 unless loaded or set.
		/// </summary>
		int							m_RowHeaderWidth;
		MediaMgrController			m_Controller;
		PropertyFace				m_propertyFace;
		ShellHelper					m_shellHelper;
		/// <summary>
		/// Cache of shell icons keyed by file extension, filled lazily by the DisplayName cell case
		/// so each extension is fetched from the shell once.
		/// </summary>
		System.Collections.IDictionary m_extensionImages;
		ResourceFactory				m_rf;

		/// <summary>
		/// Localized strings shown for boolean property values, read once here rather than per
		/// cell.
		/// </summary>
		string						m_trueStr;
		string						m_falseStr;
		#endregion

		#region Constructors
		public GridDataManager()
		{
			m_rf = ResourceFactory.GetInstance();
			m_trueStr = m_rf.GetString("true");
			m_falseStr = m_rf.GetString("false");

			m_shellHelper = new ShellHelper();
			m_extensionImages = new System.Collections.Hashtable();

			m_Controller = MediaMgrController.GetInstance();

			m_propertyFace = new PropertyFace();

			m_Items = null;
			// Same default as GridPersistToLibrary, so a missing saved value and a fresh manager
			// agree.
			m_RowHeaderWidth = 40;

			m_AllPropertyTypes = new ArrayList();
			m_Columns = new ArrayList();
			// Without an active library no property types can be looked up, so both column lists
			// stay empty until LoadFromLibrary or AddColumn fills them.
			if(m_Controller.MediaLibraryManager.GetActiveLibrary() != null)
			{
				SetupAllPossiblePropertyTypes();
				SetupDefaultVisibleColumns();
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Genre and TagSummary columns are reported as not sortable; every other property type is
		/// sortable.
		/// </summary>
		bool IsPropertyTypeSortable(PropertyType pt)
		{
			bool rv = true;
			PropertyTypeEnum ptEnum = pt.PropertyTypeEnum;
			if(ptEnum == PropertyTypeEnum.Genre || ptEnum == PropertyTypeEnum.TagSummary)
				rv = false;
			return rv;
		}

		/// <summary>
		/// Copies the current column order into an array and stores it with the row header width
		/// under the GridPersistToLibrary identifier; does nothing when no library is active.
		/// </summary>
		public void SaveToLibrary()
		{
			if(m_Controller.MediaLibraryManager.GetActiveLibrary() != null)
			{
				ColumnHeaderInfo[] ar = new ColumnHeaderInfo[m_Columns.Count];
				m_Columns.CopyTo(ar);

				GridPersistToLibrary gdm = new GridPersistToLibrary();
				gdm.Columns = ar;
				gdm.RowHeaderWidth = this.m_RowHeaderWidth;
				// The saved ColumnHeaderInfo objects are the live ones, so later edits to them do
				// not change what was already stored.
				m_Controller.ItemManager.SaveStateData(GridPersistToLibrary.Identifier, gdm);
			}
		}
		/// <summary>
		/// Replaces the column list with the saved layout, but only when saved state is found; with
		/// no active library or no saved data the current columns are kept.
		/// </summary>
		public void LoadFromLibrary()
		{
			if(m_Controller.MediaLibraryManager.GetActiveLibrary() != null)
			{
				object obj = m_Controller.ItemManager.LoadStateData(typeof(GridPersistToLibrary), GridPersistToLibrary.Identifier);
				if(obj != null)
				{
					// Cleared only after the saved object is found, so a failed lookup leaves the
					// existing layout in place.
					m_Columns.Clear();
					GridPersistToLibrary gdm = (GridPersistToLibrary)obj;
					m_RowHeaderWidth = gdm.RowHeaderWidth;
					for(int i = 0; i < gdm.Columns.Length; i++)
					{
						ColumnHeaderInfo chi = gdm.Columns[i];
						PropertyType pt = null;

						// Built-in types are matched by their enum value; user-defined types share
						// one enum value and are told apart by GUID.
						if(chi.PropertyTypeEnum != PropertyTypeEnum.UserDefined)
							pt = this.m_Controller.ItemManager.FindPropertyType(chi.PropertyTypeEnum);
						else
							pt = this.m_Controller.ItemManager.FindUserDefinedPropertyType(chi.PropertyTypeGuid);
						
						// A saved column whose property type can no longer be found is skipped, so
						// the loaded layout may have fewer columns than were saved.
						if(pt != null)
						{
							// CellTextAlign is not serialized, so it is set here for these
							// text-valued types; other loaded columns keep whatever value
							// deserialization left.
							if(pt.PropertyTypeEnum == PropertyTypeEnum.TagSummary)
								chi.CellTextAlign = GridHorizontalAlignment.Left;

							// these are text and left aligned, too.
							if(pt.PropertyTypeEnum == PropertyTypeEnum.ACID_RootNote)
								chi.CellTextAlign = GridHorizontalAlignment.Left;
							if(pt.PropertyTypeEnum == PropertyTypeEnum.Channels)
								chi.CellTextAlign = GridHorizontalAlignment.Left;

							// Header text is refreshed from the property type, so a renamed or
							// localized display name replaces the saved text.
							chi.Text = pt.DisplayName;
							chi.PropertyType = pt;
							// The NonSerialized fields are rebuilt here from the resolved type; a
							// saved column is not usable until PropertyType is set.
							chi.Sortable = this.IsPropertyTypeSortable(pt);	
							m_Columns.Add(chi);
						}
						
					}
				}
			}
		}
		/// <summary>
		/// Returns the live list, so callers that change it change the manager's state.
		/// </summary>
		public ArrayList AllPossiblePropertyTypes
		{
			get
			{
				return m_AllPropertyTypes;
			}
		}
		public ArrayList AllVisibleColumns
		{
			get
			{
				return m_Columns;
			}
		}

		public int RowHeaderWidth
		{
			get
			{
				return m_RowHeaderWidth;
			}
			set
			{
				m_RowHeaderWidth = value;
			}
		}
		/// <summary>
		/// Setting a new result set changes RowCount and what every row index refers to; null
		/// empties the grid.
		/// </summary>
		public void SetFoundItems(FindResults value)
		{
			m_Items = value;
		}
		public int ColumnCount
		{
			get
			{
				return m_Columns.Count;
			}
		}

		/// <summary>
		/// Zero when no results are set; otherwise the count of found objects.
		/// </summary>
		public int RowCount
		{
			get
			{
				if(m_Items == null)
					return 0;
				return m_Items.Objects.Count;
			}
		}

		/// <summary>
		/// Inserts a 100-pixel column at columnIndex, shifting later columns right; the column
		/// sorts unless its type is TagSummary.
		/// </summary>
		public void AddColumn(int columnIndex, PropertyType pt)
		{
			ColumnHeaderInfo chi = new ColumnHeaderInfo(pt, 100, pt.DisplayName, pt.PropertyTypeEnum != PropertyTypeEnum.TagSummary);
			m_Columns.Insert(columnIndex, chi);
			bool alreadyInList = false;
			// Linear scan comparing with ==; the type is appended to the offered list only when
			// absent, so repeated adds do not duplicate it.
			foreach(PropertyType ept in m_AllPropertyTypes)
			{
				if(ept == pt)
				{
					alreadyInList = true;
					break;
				}
			}
			if(alreadyInList == false)
				m_AllPropertyTypes.Add(pt);
		}
		/// <summary>
		/// Moves one column so that it lands at indexToMoveTo in the final list. Example with
		/// [A,B,C,D]: moving 3 to 1 records A as the anchor, removes D giving [A,B,C], finds A at 0
		/// and inserts at 1, giving [A,D,B,C]. Moving 1 to 3 removes B giving [A,C,D] and inserts
		/// at 3, giving [A,C,D,B].
		/// </summary>
		public void MoveColumn(int indexToMove, int indexToMoveTo)
		{
			ColumnHeaderInfo chi = (ColumnHeaderInfo)m_Columns[indexToMove];
			if(indexToMove != indexToMoveTo)
			{
				// Moving to the front needs no anchor column, since there is nothing before index
				// 0.
				if(indexToMoveTo == 0)
				{
					m_Columns.Remove(chi);
					m_Columns.Insert(indexToMoveTo, chi);
				}
				else if(indexToMoveTo < indexToMove)
				{
					// The column just before the target is recorded before removal, and its new
					// index is looked up afterwards, so the insert point follows it.
					ColumnHeaderInfo chiToInsertAfter = (ColumnHeaderInfo)m_Columns[indexToMoveTo-1];
					m_Columns.RemoveAt(indexToMove);
					int index = m_Columns.IndexOf(chiToInsertAfter);
					m_Columns.Insert(index+1, chi);
				}
				else
				{
					// Moving right: after removal the later columns shift left by one, so
					// inserting at the target index places the column there in the final order.
					m_Columns.RemoveAt(indexToMove);
					m_Columns.Insert(indexToMoveTo, chi);
				}
			}
		}		
		/// <summary>
		/// Returns null for an index past the end instead of throwing; a negative index is passed
		/// to the list as is.
		/// </summary>
		public ColumnHeaderInfo GetColumnHeaderInfo(int headerIndex)
		{
			ColumnHeaderInfo chi = null;
			if(headerIndex < m_Columns.Count)
				chi = (ColumnHeaderInfo)m_Columns[headerIndex];
			else
				return null;
			return chi;
		}
		/// <summary>
		/// Returns null when the row index does not match a found item; otherwise builds the cell
		/// for the item and column.
		/// </summary>
		public RowItemInfo GetRowItemInfo(int rowIndex, int colIndex)
		{
			RowItemInfo rv = null;
			Item myItem = GetRowItem(rowIndex);
			if(myItem != null)
			{
				ColumnHeaderInfo chi = GetColumnHeaderInfo(colIndex);
				rv = GenerateRowItem(myItem, chi);
			}
			return rv;
		}
		/// <summary>
		/// Edits for rows without an item are ignored; unknown column indexes raise
		/// MediaMgrException through GetColumnPropertyType.
		/// </summary>
		public void SetRowItemInfo(int rowIndex, int colIndex, RowItemInfo persistRowItemInfo)
		{
			Item myItem = GetRowItem(rowIndex);
			if(myItem != null)
			{
				PropertyType pt = GetColumnPropertyType(colIndex);
				this.PersistRowItem(myItem, pt, persistRowItemInfo);
			}
		}
		/// <summary>
		/// Null when no results are set or the index is outside 0 to Count-1.
		/// </summary>
		public Item GetRowItem(int rowIndex)
		{
			Item rv = null;
			if(m_Items != null)
			{
				if(rowIndex >= 0 && rowIndex < m_Items.Objects.Count)
					rv = (Item)m_Items.Objects[rowIndex];
			}
			return rv;
		}
		/// <summary>
		/// Sets index to the item's row and returns true when found; otherwise index is -1 and the
		/// result is false.
		/// </summary>
		public bool GetItemRow(IItem myItem, ref int index)
		{
			index = -1;
			if(m_Items != null)
			{
				if(m_Items.Objects.Contains(myItem))
				{
					index = m_Items.Objects.IndexOf(myItem);
				}
			}
			return index != -1;
		}
		/// <summary>
		/// Removes the item from the shared result set itself, so later row indexes shift up by
		/// one.
		/// </summary>
		public void DeleteRow(int rowIndex)
		{
			if(rowIndex >= 0 && rowIndex < m_Items.Objects.Count)
			{
				m_Items.Objects.RemoveAt(rowIndex);
			}
		}

		/// <summary>
		/// Out-of-range indexes are ignored.
		/// </summary>
		public void DeleteColumn(int colIndex)
		{
			if(colIndex >= 0 && colIndex < m_Columns.Count)
			{
				m_Columns.RemoveAt(colIndex);
			}
		}

		
		#endregion

		#region Helper Methods

		/// <summary>
		/// Unlike GetColumnHeaderInfo, a missing column raises MediaMgrException rather than
		/// returning null.
		/// </summary>
		public PropertyType GetColumnPropertyType(int colIndex)
		{
			ColumnHeaderInfo chi = GetColumnHeaderInfo(colIndex);
			if(chi != null)
			{
				return chi.PropertyType;
			}
			else
			{
				string msg = string.Format("Column {0} has no header info.", colIndex);
				throw new MediaMgrException(msg);
			}
		}
		/// <summary>
		/// True when any visible column shows the given property type, compared with ==.
		/// </summary>
		public bool IsVisiblePropertyType(PropertyType ptQuery)
		{
			foreach(ColumnHeaderInfo chi in m_Columns)
				if(chi.PropertyType == ptQuery)
				{	return true;
				}
			return false;
		}
		/// <summary>
		/// Fills the offered list with every known property type, then takes out the FileFormat
		/// type so it is never offered as a column.
		/// </summary>
		void SetupAllPossiblePropertyTypes()
		{
			ICollection pt = MediaMgrController.GetInstance().ItemManager.FindAllPropertyTypes();
			foreach(PropertyType pType in pt)
				m_AllPropertyTypes.Add(pType);
			
			// if any of these exist, remove 'em
			PropertyType filePropType = MediaMgrController.GetInstance().ItemManager.FindPropertyType(PropertyTypeEnum.FileFormat);
			// ArrayList.Remove does nothing when the value is not in the list.
			m_AllPropertyTypes.Remove(filePropType);
		}
		/// <summary>
		/// Builds the default layout of fifteen columns in a fixed order with fixed widths; the
		/// explicit alignments below override the ones chosen by the ColumnHeaderInfo constructor
		/// from the value type.
		/// </summary>
		void SetupDefaultVisibleColumns()
		{
			PropertyType pt;
			ColumnHeaderInfo cihi;
			bool sortable;

			// Each block looks up a built-in property type by enum, asks for its sortability and
			// appends one column.
			pt = m_Controller.ItemManager.FindPropertyType(PropertyTypeEnum.DisplayName);
			sortable = this.IsPropertyTypeSortable(pt);
			cihi = new ColumnHeaderInfo(pt, 125, pt.DisplayName, sortable);
			m_Columns.Add(cihi);

			pt = m_Controller.ItemManager.FindPropertyType(PropertyTypeEnum.Rating);
			sortable = this.IsPropertyTypeSortable(pt);
			cihi = new ColumnHeaderInfo(pt, 100, pt.DisplayName, sortable);
			m_Columns.Add(cihi);

			pt = m_Controller.ItemManager.FindPropertyType(PropertyTypeEnum.Comments);
			sortable = this.IsPropertyTypeSortable(pt);
			cihi = new ColumnHeaderInfo(pt, 125, pt.DisplayName, sortable);
			m_Columns.Add(cihi);

			pt = m_Controller.ItemManager.FindPropertyType(PropertyTypeEnum.ACID_Type);
			sortable = this.IsPropertyTypeSortable(pt);
			cihi = new ColumnHeaderInfo(pt, 80, pt.DisplayName, sortable);
			m_Columns.Add(cihi);

			pt = m_Controller.ItemManager.FindPropertyType(PropertyTypeEnum.ACID_BeatCount);
			sortable = this.IsPropertyTypeSortable(pt);
			cihi = new ColumnHeaderInfo(pt, 80, pt.DisplayName, sortable);
			cihi.CellTextAlign = GridHorizontalAlignment.Right;
			m_Columns.Add(cihi);

			pt = m_Controller.ItemManager.FindPropertyType(PropertyTypeEnum.ACID_Tempo);
			sortable = this.IsPropertyTypeSortable(pt);
			cihi = new ColumnHeaderInfo(pt, 80, pt.DisplayName, sortable);
			cihi.CellTextAlign = GridHorizontalAlignment.Right;
			m_Columns.Add(cihi);

			pt = m_Controller.ItemManager.FindPropertyType(PropertyTypeEnum.ACID_RootNote);
			sortable = this.IsPropertyTypeSortable(pt);
			cihi = new ColumnHeaderInfo(pt, 80, pt.DisplayName, sortable);
			cihi.CellTextAlign = GridHorizontalAlignment.Left;
			m_Columns.Add(cihi);

			pt = m_Controller.ItemManager.FindPropertyType(PropertyTypeEnum.Samplerate);
			sortable = this.IsPropertyTypeSortable(pt);
			cihi = new ColumnHeaderInfo(pt, 80, pt.DisplayName, sortable);
			cihi.CellTextAlign = GridHorizontalAlignment.Right;
			m_Columns.Add(cihi);

			pt = m_Controller.ItemManager.FindPropertyType(PropertyTypeEnum.BitDepth);
			sortable = this.IsPropertyTypeSortable(pt);
			cihi = new ColumnHeaderInfo(pt, 80, pt.DisplayName, sortable);
			cihi.CellTextAlign = GridHorizontalAlignment.Right;
			m_Columns.Add(cihi);

			pt = m_Controller.ItemManager.FindPropertyType(PropertyTypeEnum.Channels);
			sortable = this.IsPropertyTypeSortable(pt);
			cihi = new ColumnHeaderInfo(pt, 80, pt.DisplayName, sortable);
			cihi.CellTextAlign = GridHorizontalAlignment.Left;
			m_Columns.Add(cihi);

			pt = m_Controller.ItemManager.FindPropertyType(PropertyTypeEnum.FileFormatString);
			sortable = this.IsPropertyTypeSortable(pt);
			cihi = new ColumnHeaderInfo(pt, 125, pt.DisplayName, sortable);
			m_Columns.Add(cihi);

			pt = m_Controller.ItemManager.FindPropertyType(PropertyTypeEnum.SizeInBytes);
			sortable = this.IsPropertyTypeSortable(pt);
			cihi = new ColumnHeaderInfo(pt, 125, pt.DisplayName, sortable);
			cihi.CellTextAlign = GridHorizontalAlignment.Right;
			m_Columns.Add(cihi);

			// IsPropertyTypeSortable returns false for TagSummary, so this default column does not
			// sort.
			pt = m_Controller.ItemManager.FindPropertyType(PropertyTypeEnum.TagSummary);
			sortable = this.IsPropertyTypeSortable(pt);
			cihi = new ColumnHeaderInfo(pt, 250, pt.DisplayName, sortable);
			m_Columns.Add(cihi);

			pt = m_Controller.ItemManager.FindPropertyType(PropertyTypeEnum.FullPath);
			sortable = this.IsPropertyTypeSortable(pt);
			cihi = new ColumnHeaderInfo(pt, 250, pt.DisplayName, sortable);
			m_Columns.Add(cihi);

			pt = m_Controller.ItemManager.FindPropertyType(PropertyTypeEnum.Copyright);
			sortable = this.IsPropertyTypeSortable(pt);
			cihi = new ColumnHeaderInfo(pt, 125, pt.DisplayName, sortable);
			m_Columns.Add(cihi);

		}
		/// <summary>
		/// Builds the display description for one cell. Offline items get gray text, edit
		/// permission comes from the property type, and a switch on the property type chooses the
		/// cell type name, text, image, tag and tooltip. A property type not listed returns the
		/// defaults from RowItemInfo's constructor.
		/// </summary>
		private RowItemInfo GenerateRowItem(Item myItem, ColumnHeaderInfo columnHeader)
		{
			RowItemInfo rowItemInfo = new RowItemInfo();

			if(myItem.IsOffline == true)
				rowItemInfo.TextColor = SystemColors.GrayText;

			PropertyType pt = columnHeader.PropertyType;
			// prop may be null when the item has no value for this type; most cases then show
			// empty text.
			Property prop = myItem.GetProperty(pt);
			rowItemInfo.ReadOnly = pt.IsReadOnly;

			switch(pt.PropertyTypeEnum)
			{
				case PropertyTypeEnum.UserDefined:
				{
					// User-defined columns are editable text for strings, a formatted number box
					// for Int64, and an empty static cell for other value types.
					if(pt.ValueType == ValueType.String)
					{
						rowItemInfo.CellType = "VectorCellButtonText";
						rowItemInfo.Text = (prop != null && prop.ValueAsString != null) ? prop.ValueAsString : string.Empty ;
					}
					else if(pt.ValueType == ValueType.Int64)
					{
						rowItemInfo.CellType = "TextBox";
						rowItemInfo.Text = prop != null ? m_propertyFace.GetFormattedInt(Convert.ToInt64(prop.Value)) : string.Empty; 
					}
					else	// undefined
					{
						rowItemInfo.CellType = "Static";
						rowItemInfo.Text = string.Empty;
					}
					break;

				}
				// The tooltip shows one tag per line: a summary "drums, loop" becomes "drums" and
				// "loop" on separate lines.
				case PropertyTypeEnum.TagSummary:
				{
					rowItemInfo.CellType = "Static";
					rowItemInfo.Text = myItem.TagSummary;
					rowItemInfo.ToolTipText = myItem.TagSummary.Replace(", ", "\r\n");
					break;
				}
				case PropertyTypeEnum.Channels:
				{
					rowItemInfo.CellType = "VectorCellButtonText";
					if(prop != null)
						rowItemInfo.Text = m_propertyFace.GetChannelText(prop.ValueAsInt);
					else
						rowItemInfo.Text = string.Empty;
					break;
				}
				// These integer types show their plain integer value without grouping or units.
				case PropertyTypeEnum.Samplerate:
				case PropertyTypeEnum.BitDepth:
				case PropertyTypeEnum.ACID_BeatCount:
				case PropertyTypeEnum.FrameWidth:
				case PropertyTypeEnum.FrameHeight:
				{
					rowItemInfo.CellType = "VectorCellButtonText";
					if(prop != null)
						rowItemInfo.Text = prop.ValueAsInt.ToString();
					else
						rowItemInfo.Text = string.Empty;
					break;
				}
				// Shows the play button image for the item being previewed; any other item shows
				// the shell icon for its name's extension.
				case PropertyTypeEnum.DisplayName:
				{
					rowItemInfo.CellType = "Static";
					rowItemInfo.Text = myItem.DisplayName;

					if(this.m_Controller.PreviewManager.PreviewingItem == myItem)
						rowItemInfo.Image = UISharedResources.GetInstance().PlayButton;
					else
					{
						// The extension comes from the display name, not the full path, and serves
						// as the key of the icon cache.
						string extension = Path.GetExtension(myItem.DisplayName);
						if(m_extensionImages.Contains(extension))
							rowItemInfo.Image = (Image)m_extensionImages[extension];
						else
						{
							// Fetched from the shell on a cache miss and stored, so later rows
							// with the same extension reuse the bitmap.
							Bitmap bitmap = m_shellHelper.GetShellBitmapForExtension(extension);
							m_extensionImages[extension] = bitmap;
							rowItemInfo.Image = bitmap;
						}
					}
					break;
				}
				case PropertyTypeEnum.FileFormatString:
				{
					rowItemInfo.CellType = "VectorCellButtonText";
					if(prop != null)
					{
						rowItemInfo.Text = prop.ValueAsString;
						PropertyType fileFormatPT = this.m_Controller.ItemManager.FindPropertyType(PropertyTypeEnum.FileFormat);
						rowItemInfo.Tag = null;
					}
					else
						rowItemInfo.Text = string.Empty;
					break;
				}
				// A null full path is replaced with an empty string so the cell text is never
				// null.
				case PropertyTypeEnum.FullPath:
				{
					rowItemInfo.CellType = "Static";
					rowItemInfo.Text = myItem.FullPath;
					if(rowItemInfo.Text == null)
						rowItemInfo.Text = string.Empty;
					break;
				}
				case PropertyTypeEnum.Comments:
				case PropertyTypeEnum.Copyright:
				case PropertyTypeEnum.Engineer:
				case PropertyTypeEnum.ArchivalLocation:
				case PropertyTypeEnum.Artist:
				case PropertyTypeEnum.Commissioned:
				case PropertyTypeEnum.Genre:
				case PropertyTypeEnum.Keywords:
				case PropertyTypeEnum.Subject:
				case PropertyTypeEnum.Title:
				case PropertyTypeEnum.Album:
				case PropertyTypeEnum.Composer:
				case PropertyTypeEnum.Year:
				case PropertyTypeEnum.FileExtension:
				case PropertyTypeEnum.TapeName:
				case PropertyTypeEnum.EXIF_Make:
				case PropertyTypeEnum.EXIF_Model:
				{
					rowItemInfo.CellType = "VectorCellButtonText";
					rowItemInfo.Tag = null;
					rowItemInfo.Text = (prop != null && prop.ValueAsString != null) ? prop.ValueAsString : string.Empty;
					break;
				}
				// The tag carries the item and property type so the rating cell can identify which
				// value it shows.
				case PropertyTypeEnum.Rating:
				{
					rowItemInfo.CellType = "RatingCell";
					rowItemInfo.Tag = new ValuePair(myItem, pt);
					rowItemInfo.Text = (prop != null && prop.ValueAsString != null) ? prop.ValueAsString : string.Empty;
					break;
				}
				case PropertyTypeEnum.SizeInBytes:
				{
					rowItemInfo.CellType = "Static";
					// SizeInBytes may be null; otherwise the byte count is turned into size text
					// by TextFormat.
					rowItemInfo.Text = myItem.SizeInBytes.IsNull ? string.Empty : TextFormat.GetByteSizeText(myItem.SizeInBytes.Value);
					break;
				}
				case PropertyTypeEnum.CreatedUtc:
				{
					rowItemInfo.CellType = "Static";
					// Stored in UTC and shown in local time with the current culture's default
					// DateTime format.
					rowItemInfo.Text = myItem.CreatedUtcRounded.IsNull ? string.Empty :  myItem.CreatedUtcRounded.Value.ToLocalTime().ToString();
					break;
				}
				case PropertyTypeEnum.LastModifiedUtc:
				{
					rowItemInfo.CellType = "Static";
					if(myItem.LastModifiedUtcRounded.IsNull == false)
						rowItemInfo.Text = myItem.LastModifiedUtcRounded.Value.ToLocalTime().ToString();
					else
						rowItemInfo.Text = string.Empty;
					break;
				}
				case PropertyTypeEnum.EXIF_DateOriginalUtc:
				{
					rowItemInfo.CellType = "Static";
					if(prop != null)
					{
						// The property value is unboxed directly as DateTime and converted from
						// UTC to local time.
						DateTime dt = (DateTime)prop.Value;
						rowItemInfo.Text = dt.ToLocalTime().ToString();
					}
					else
						rowItemInfo.Text = string.Empty;
					break;
				}
				case PropertyTypeEnum.ACID_Type:
				{
					rowItemInfo.CellType = "VectorCellButtonText";
					rowItemInfo.Tag = null;
					if(prop != null)
					{
						// The stored value is unboxed as the ACIDType enum and shown by its
						// display name.
						ACIDType acidType = (ACIDType)prop.Value;
						rowItemInfo.Text = m_propertyFace.GetDisplayNameForEnum(acidType);
					}
					else
						rowItemInfo.Text = string.Empty;
					break;
				}
				case PropertyTypeEnum.ACID_Tempo:
				{
					rowItemInfo.CellType = "Static";
					rowItemInfo.Text = prop != null ? m_propertyFace.GetTempoText(prop.ValueAsDouble) : string.Empty;
					break;
				}
				case PropertyTypeEnum.ACID_RootNote:
				{
					rowItemInfo.CellType = "VectorCellButtonText";
					rowItemInfo.Tag = null;
					if(prop != null)
						rowItemInfo.Text = m_propertyFace.GetRootNote(prop.ValueAsString);
					else
						rowItemInfo.Text = string.Empty;
					break;
				}
				// With no value, CellType and Text keep their constructor defaults.
				case PropertyTypeEnum.BitRate:
				{
					if(prop != null)
					{
						rowItemInfo.CellType = "Static";
						rowItemInfo.Text = m_propertyFace.GetBitRate(Convert.ToInt64(prop.Value));
					}
					break;
				}

				case PropertyTypeEnum.TrackNumber:
				case PropertyTypeEnum.DiscNumber:
				case PropertyTypeEnum.ThumbnailFrameIndex:
				case PropertyTypeEnum.FrameCount:
				{
					rowItemInfo.CellType = "TextBox";
					if(prop != null)
					{
						// Convert.ToInt64 accepts whatever integral type the value is boxed as
						// before formatting.
						long value = Convert.ToInt64(prop.Value);
						rowItemInfo.Text = m_propertyFace.GetFormattedInt(value);
					}
					else
						rowItemInfo.Text = string.Empty;
					break;
				}
				case PropertyTypeEnum.HasVideo:
				case PropertyTypeEnum.HasAudio:
				case PropertyTypeEnum.HasMIDI:
				case PropertyTypeEnum.HasImage:
				case PropertyTypeEnum.IsOffline:
				case PropertyTypeEnum.EXIF_FlashFired:
				{
					rowItemInfo.CellType = "Static";
					// Shows the localized true or false string read in the constructor.
					if(prop != null)
						rowItemInfo.Text = (prop.ValueAsBool == true) ? m_trueStr : m_falseStr;
					else
						rowItemInfo.Text = string.Empty;
					break;
				}
				// Duration is stored in nanoseconds and formatted by the host into a 50-character
				// buffer; without the host or a value the cell is empty.
				case PropertyTypeEnum.Duration:
				{
					rowItemInfo.CellType = "Static";
					IGeneralHost2 host2 = AssemblyLoad.GetInstance().IGeneralHost2;
					if(host2 != null && prop != null)
					{
						StringBuilder sb = new StringBuilder(50);
						long durationNanos = (long)prop.Value;
						host2.FormatNanosAsLength(durationNanos, sb, sb.Capacity);
						rowItemInfo.Text = sb.ToString();
					}
					else
						rowItemInfo.Text = string.Empty;
					break;
				}
				// Timecodes are nanosecond positions formatted by the host as positions rather
				// than lengths.
				case PropertyTypeEnum.TimecodeIn:
				case PropertyTypeEnum.TimecodeOut:
				{
					rowItemInfo.CellType = "Static";
					IGeneralHost2 host2 = AssemblyLoad.GetInstance().IGeneralHost2;
					if(host2 != null && prop != null)
					{
						StringBuilder sb = new StringBuilder(50);
						long timecode = (long)prop.Value;
						host2.FormatNanosAsPosition(timecode, sb, sb.Capacity);
						rowItemInfo.Text = sb.ToString();
					}
					else
						rowItemInfo.Text = string.Empty;
					break;
				}
				case PropertyTypeEnum.FrameRate:
				{
					rowItemInfo.CellType = "Static";
					rowItemInfo.Text = prop != null ? m_propertyFace.GetFrameRate(prop.ValueAsDouble) : string.Empty;
					break;

				}
				case PropertyTypeEnum.PixelAspectRatio:
				{
					rowItemInfo.CellType = "Static";
					rowItemInfo.Text = prop != null ? m_propertyFace.GetPixelAspectRatio(prop.ValueAsDouble) : string.Empty;
					break;
				}
				// With a value the cell shows the enum's display name; without one it becomes a
				// static empty cell.
				case PropertyTypeEnum.FieldOrder:
				{
					if(prop != null)
					{
						rowItemInfo.CellType = "VectorCellButtonText";
						rowItemInfo.Tag = null;
						FieldOrder fieldOrder = (FieldOrder)prop.Value;
						rowItemInfo.Text = m_propertyFace.GetDisplayNameForEnum(fieldOrder);
					}
					else
					{
						rowItemInfo.CellType = "Static";
						rowItemInfo.Text = string.Empty;
					}
					break;
				}
				case PropertyTypeEnum.AlphaChannelMode:
				{
					if(prop != null)
					{
						rowItemInfo.CellType = "VectorCellButtonText";
						rowItemInfo.Tag = null;
						AlphaChannelMode alphaChannelMode = (AlphaChannelMode)prop.Value;
						rowItemInfo.Text = m_propertyFace.GetDisplayNameForEnum(alphaChannelMode);
					}
					else
					{
						rowItemInfo.CellType = "Static";
						rowItemInfo.Text = string.Empty;
					}
					break;
				}
			}//switch
			// The switch has no default case, so unlisted types keep the empty defaults set above.
			return rowItemInfo;
		}

		/// <summary>
		/// Writes an edited cell back through the controller's worker methods. Only user-defined,
		/// free-text and track or disc number types are handled; edits to other types are ignored.
		/// </summary>
		private void PersistRowItem(Item myItem, PropertyType myPropertyType, RowItemInfo persistRowItemInfo)
		{
			PropertyTypeEnum ptEnum = myPropertyType.PropertyTypeEnum;
			switch(ptEnum)
			{
				case PropertyTypeEnum.UserDefined:
				{
					// String user-defined values are stored as entered; Int64 values are parsed
					// first, and an empty entry deletes the property.
					if(myPropertyType.ValueType == ValueType.String)
					{
						m_Controller.SetPropertyForItemsUsingWorker(new object[] { myItem }, myPropertyType, persistRowItemInfo.Text);
					}
					else if(myPropertyType.ValueType == ValueType.Int64)
					{
						bool success = false;
						try
						{
							// Empty text removes the property from the item instead of storing
							// zero.
							if(persistRowItemInfo.Text == string.Empty)
							{
								success = true;
								this.m_Controller.DeletePropertyForItemsUsingWorker(new object[] { myItem }, myPropertyType);
							}
							else
							{
								// success is set only after parsing, so a FormatException or
								// OverflowException from the parse leaves it false.
								long valueAsLong = m_propertyFace.ParseFormattedInt(persistRowItemInfo.Text);
								success = true;
								this.m_Controller.SetPropertyForItemsUsingWorker(new object[] { myItem }, myPropertyType, valueAsLong);
							}
						}
						catch(FormatException)
						{
						}
						catch(OverflowException)
						{
						}

						// A failed parse shows an error box quoting the text entered, and the
						// property is left unchanged.
						if(success == false)
						{
							ResourceFactory rf = ResourceFactory.GetInstance();
							MessageBoxCustom.Show(this.m_Controller.AppFrameWindow, rf.GetString("invalidNumber", new object[] { persistRowItemInfo.Text }), rf.GetString("msgBoxTitle"), MessageBoxCustomButtons.OK, MessageBoxCustomIcon.Error);
						}
					}
					break;
				}
				// Free-text properties are stored as the typed string, including an empty one.
				case PropertyTypeEnum.Comments:
				case PropertyTypeEnum.Copyright:
				case PropertyTypeEnum.Engineer:
				case PropertyTypeEnum.ArchivalLocation:
				case PropertyTypeEnum.Artist:
				case PropertyTypeEnum.Commissioned:
				case PropertyTypeEnum.Genre:
				case PropertyTypeEnum.Keywords:
				case PropertyTypeEnum.Subject:
				case PropertyTypeEnum.Title:
				case PropertyTypeEnum.Album:
				case PropertyTypeEnum.Composer:
				case PropertyTypeEnum.Year:
				case PropertyTypeEnum.TapeName:
				{
					m_Controller.SetPropertyForItemsUsingWorker(new object[] { myItem }, myPropertyType, persistRowItemInfo.Text);
					break;
				}
				// Same rule as Int64 user-defined values: empty deletes, otherwise the text must
				// parse as a formatted integer.
				case PropertyTypeEnum.TrackNumber:
				case PropertyTypeEnum.DiscNumber:
				{
					bool success = false;
					try
					{
						if(persistRowItemInfo.Text == string.Empty)
						{
							success = true;
							this.m_Controller.DeletePropertyForItemsUsingWorker(new object[] { myItem }, myPropertyType);
						}
						else
						{
							long valueAsLong = m_propertyFace.ParseFormattedInt(persistRowItemInfo.Text);
							success = true;
							this.m_Controller.SetPropertyForItemsUsingWorker(new object[] { myItem }, myPropertyType, valueAsLong);
						}
					}
					catch(FormatException)
					{
					}
					catch(OverflowException)
					{
					}

					// Reached only when parsing threw; the stored value is not touched.
					if(success == false)
					{
						ResourceFactory rf = ResourceFactory.GetInstance();
						MessageBoxCustom.Show(this.m_Controller.AppFrameWindow, rf.GetString("invalidNumber", new object[] { persistRowItemInfo.Text }), rf.GetString("msgBoxTitle"), MessageBoxCustomButtons.OK, MessageBoxCustomIcon.Error);
					}
					break;
				}
			}
		}
		#endregion

	}
}

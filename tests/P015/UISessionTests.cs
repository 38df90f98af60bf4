using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.MediaMgr;
using Sony.RaldaVo.MediaMgr.UI;
using Sony.RaldaVo.MediaMgr.UI.Resolver;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Windows.Forms.Tools;
using Sony.RaldaVo.MediaMgr.DataAccess;
using Xunit;

namespace Tests.P015
{
	/// <summary>
	/// Jobs done through the screens of a running media manager (the session fixture).
	/// </summary>
	[Collection("P015 media manager session")]
	public class UISessionTests
	{
		private readonly MediaManagerSessionFixture m_fx;

		public UISessionTests(MediaManagerSessionFixture fx)
		{
			m_fx = fx;
		}

		private static T Find<T>(Control parent, string name) where T : Control
		{
			return (T)parent.Controls.Find(name, true)[0];
		}

		/// <summary>
		/// Runs show, answering the dialog of type T it opens with act (on the dialog's modal loop);
		/// a failure in act closes the dialog and fails the test.
		/// </summary>
		private static void Answer<T>(Action show, Action<T> act) where T : Form
		{
			Exception failure = null;
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					if (form is T && form.Visible)
					{
						timer.Stop();
						try { act((T)form); }
						catch (Exception e) { failure = e; form.Close(); }
						return;
					}
				}
			};
			timer.Start();
			try { show(); }
			finally { timer.Dispose(); }
			if (failure != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
		}

		/// <summary>
		/// A media file of the name, added to the library as the editor adds it.
		/// </summary>
		private IItem NewItem(string name)
		{
			string file = Path.Combine(m_fx.Sql.Dir, name + "-" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".wav");
			File.WriteAllBytes(file, new byte[32]);
			m_fx.Load.AddMediaToCurrentLibrary(1, new string[] { file });
			m_fx.Controller.WaitForWorkerQueueToEmpty();
			return m_fx.Controller.ItemManager.FindItem(file);
		}

		/// <summary>
		/// Found items show in the grid, the list and the thumbnails, and the selection goes along
		/// from one view to the next.
		/// </summary>
		[Fact]
		public void ResultViews_ShowTheFoundItems_AndKeepTheSelection()
		{
			m_fx.OnUI(delegate
			{
				IItem a = NewItem("View A"), b = NewItem("View B"), c = NewItem("View C");
				UISearchResultsControl results = m_fx.Controller.UIObjects.SearchResultsControl;
				results.ChangeView(SearchResultsView.Grid);
				results.SetFoundItems(new FindResults(new OrderedHashSetDecorator(new ArrayList(new object[] { a, b, c })), false));
				Assert.Equal(3, Find<GridControl>(results, "gridControl1").RowCount);

				results.SelectedItems = new ArrayList(new object[] { b });
				results.ChangeView(SearchResultsView.List);
				Assert.Equal(3, Find<ListView>(results, "listView1").Items.Count);
				Assert.Equal(new object[] { b }, new ArrayList(results.SelectedItems).ToArray());

				results.ChangeView(SearchResultsView.Thumbnail);
				Assert.Equal(new object[] { b }, new ArrayList(results.SelectedItems).ToArray());
				results.ChangeView(SearchResultsView.Grid);
			});
		}

		/// <summary>
		/// Play previews the selected item through the editor's preview host, and "Add to
		/// project" hands its file to the editor.
		/// </summary>
		[Fact]
		public void SelectedItem_IsPreviewedAndAddedToTheProjectThroughTheHost()
		{
			m_fx.OnUI(delegate
			{
				IItem item = NewItem("tom");
				UISearchResultsControl results = m_fx.Controller.UIObjects.SearchResultsControl;
				results.ChangeView(SearchResultsView.Grid);
				results.SetFoundItems(new FindResults(new OrderedHashSetDecorator(new ArrayList(new object[] { item })), false));
				results.SelectedItems = new ArrayList(new object[] { item });

				BindingFlags priv = BindingFlags.Instance | BindingFlags.NonPublic;
				UIMainCenterControl center = Find<UIMainCenterControl>((Control)Control.FromHandle(m_fx.UIHandle), "uiMainCenterControl1");
				ToolBarButton play = (ToolBarButton)typeof(UIMainCenterControl).GetField("toolBarButtonPlay", priv).GetValue(center);
				m_fx.Editor.Previewed.Clear();
				typeof(UIMainCenterControl).GetMethod("toolBar1_ButtonClick", priv).Invoke(center, new object[] { null, new ToolBarButtonClickEventArgs(play) });
				Assert.Equal(new object[] { item.FullPath }, m_fx.Editor.Previewed.ToArray());

				object addToProject = typeof(UISearchResultsControl).GetField("menuItemAddToProject", priv).GetValue(results);
				typeof(UISearchResultsControl).GetMethod("menuItem_Click", priv).Invoke(results, new object[] { addToProject, EventArgs.Empty });
				Assert.Equal(new object[] { item.FullPath }, m_fx.Editor.Added.ToArray());
			});
		}

		/// <summary>
		/// A rating typed into the properties pane for the selected item is saved to the library.
		/// </summary>
		[Fact]
		public void Rating_EditedInThePropertiesPane_IsSavedForTheSelectedItem()
		{
			m_fx.OnUI(delegate
			{
				IItem item = NewItem("ride");
				UISearchResultsControl results = m_fx.Controller.UIObjects.SearchResultsControl;
				results.ChangeView(SearchResultsView.Grid);
				results.SetFoundItems(new FindResults(new OrderedHashSetDecorator(new ArrayList(new object[] { item })), false));
				results.SelectedItems = new ArrayList(new object[] { item });

				PropertyType rating = m_fx.Controller.ItemManager.FindPropertyType(PropertyTypeEnum.Rating);
				object bag = Find<PropertyGrid>(m_fx.Controller.UIObjects.PropertiesControl, "propertyGrid1").SelectedObject;
				System.ComponentModel.TypeDescriptor.GetProperties(bag)[rating.DisplayName].SetValue(bag, "4");

				IDataAccessMgr dam;
				using (IItemMgr itemMgr = m_fx.Sql.Open(m_fx.Controller.MediaLibraryManager.GetActiveLibrary(), out dam))
				{
					Assert.Equal(4L, Convert.ToInt64(itemMgr.FindItem(item.UniqueId).GetProperty(itemMgr.FindPropertyType(PropertyTypeEnum.Rating)).Value));
					dam.Dispose();
				}
			});
		}

		/// <summary>
		/// A property added in the custom properties dialog is saved to the library and becomes a
		/// grid column.
		/// </summary>
		[Fact]
		public void CustomProperty_AddedInTheDialog_IsSavedAndBecomesAColumn()
		{
			m_fx.OnUI(delegate
			{
				string name = "Mood " + Guid.NewGuid().ToString("N").Substring(0, 4);
				UIGridResults grid = Find<UIGridResults>(m_fx.Controller.UIObjects.SearchResultsControl, "uiGridResults1");
				int columns = Find<GridControl>(grid, "gridControl1").ColCount;

				Answer<UIUserDefinedProperties>(grid.ShowCustomProperties, delegate(UIUserDefinedProperties dialog)
				{
					Assert.True(dialog.AddProperty(name, Sony.RaldaVo.MediaMgr.ValueType.String));
					Assert.False(dialog.AddProperty(name.ToUpperInvariant(), Sony.RaldaVo.MediaMgr.ValueType.String));
					Find<Button>(dialog, "buttonOK").PerformClick();
				});
				// The grid's library refresh runs on the worker queue; read back once it is done.
				m_fx.Controller.WaitForWorkerQueueToEmpty();

				bool saved = false;
				foreach (PropertyType pt in m_fx.Controller.ItemManager.FindAllUserDefinedPropertyTypes())
				{
					saved |= pt.DisplayName == name && pt.ValueType == Sony.RaldaVo.MediaMgr.ValueType.String;
				}
				Assert.True(saved);
				Assert.Equal(columns + 1, Find<GridControl>(grid, "gridControl1").ColCount);
			});
		}

		/// <summary>
		/// A palette made from the search panel's menu is saved in the library.
		/// </summary>
		[Fact]
		public void NewTagPalette_MadeFromTheSearchPanel_IsSavedInTheLibrary()
		{
			m_fx.OnUI(delegate
			{
				string name = "Palette " + Guid.NewGuid().ToString("N").Substring(0, 4);
				UISearchControl search = m_fx.Controller.UIObjects.SearchControl;
				Answer<UINewPalette>(delegate
				{
					typeof(UISearchControl).GetMethod("menuItemNewPalette_Click", BindingFlags.Instance | BindingFlags.NonPublic)
						.Invoke(search, new object[] { null, EventArgs.Empty });
				}, delegate(UINewPalette dialog)
				{
					dialog.PaletteName = name;
					dialog.Rows = 2;
					dialog.Cols = 3;
					Find<Button>(dialog, "buttonOK").PerformClick();
				});
				m_fx.Controller.WaitForWorkerQueueToEmpty();

				TagPalette saved = null;
				foreach (TagPalette palette in m_fx.Controller.ItemManager.FindAllTagPalettes())
				{
					if (palette.Name == name)
					{
						saved = palette;
					}
				}
				Assert.NotNull(saved);
				Assert.Equal(6, saved.TagGuids.Count);
			});
		}
	
		/// <summary>
		/// A media file moved to a sibling folder is found again by the smart search of the
		/// offline media dialog.
		/// </summary>
		[Fact]
		public void OfflineItem_MovedToASiblingFolder_IsFoundBySmartSearch()
		{
			m_fx.OnUI(delegate
			{
				string root = Path.Combine(m_fx.Sql.Dir, "omr-" + Guid.NewGuid().ToString("N").Substring(0, 6));
				string oldPath = Path.Combine(Path.Combine(root, "takes"), "hat.wav");
				string newPath = Path.Combine(Path.Combine(root, "takes2"), "hat.wav");
				Directory.CreateDirectory(Path.GetDirectoryName(oldPath));
				Directory.CreateDirectory(Path.GetDirectoryName(newPath));
				File.WriteAllBytes(oldPath, new byte[48]);
				m_fx.Load.AddMediaToCurrentLibrary(1, new string[] { oldPath });
				m_fx.Controller.WaitForWorkerQueueToEmpty();
				IItem item = m_fx.Controller.ItemManager.FindItem(oldPath);
				Assert.NotNull(item);
				File.Move(oldPath, newPath);
				m_fx.Controller.WaitForWorkerQueueToEmpty();

				OMRItem omr = null;
				using (UIOMRMatchUp dialog = new UIOMRMatchUp(new ArrayList(new object[] { item })))
				{
					Answer<UIOMRMatchUp>(delegate { dialog.ShowDialog(); }, delegate(UIOMRMatchUp shown)
					{
						Find<GridControl>(shown, "gridControl1").Selections.Add(GridRangeInfo.Row(1));
						// Runs the smart search box until its search is done.
						Find<Button>(shown, "buttonFind").PerformClick();
						omr = (OMRItem)shown.OMRItems[0];
						shown.DialogResult = DialogResult.Cancel;
					});
				}
				Assert.Equal(OMRItemOperation.CheckThis, omr.Operation);
				Assert.Equal(newPath, omr.ResolvedFile);
			});
		}

		/// <summary>
		/// A new tag made in the tag tree and then edited in its properties box is saved under the
		/// name and icon chosen there.
		/// </summary>
		[Fact]
		public void Tag_EditedInItsPropertiesBox_IsSavedWithNameAndIcon()
		{
			m_fx.OnUI(delegate
			{
				UITagTreeControl tree = Find<UITagTreeControl>(m_fx.Controller.UIObjects.SearchControl, "uiTagTreeControl1");
				TreeViewAdv treeView = Find<TreeViewAdv>(tree, "treeViewAdv1");
				BindingFlags priv = BindingFlags.Instance | BindingFlags.NonPublic;
				typeof(UITagTreeControl).GetMethod("CreateANewNodeEditable", priv).Invoke(tree, new object[] { null });
				if (treeView.IsEditing)
				{
					treeView.EndEdit();
				}
				TreeNodeAdv node = treeView.SelectedNode;
				PropertyType tag = (PropertyType)node.Tag;

				string name = "Drums " + Guid.NewGuid().ToString("N").Substring(0, 4);
				Answer<UITagForm>(delegate
				{
					typeof(UITagTreeControl).GetMethod("EditANodeDlg", priv).Invoke(tree, new object[] { node });
				}, delegate(UITagForm dialog)
				{
					dialog.TagName = name;
					dialog.SelectedTag = 3;
					Find<Button>(dialog, "buttonOK").PerformClick();
				});
				m_fx.Controller.WaitForWorkerQueueToEmpty();
				Assert.Equal(name, node.Text);

				// read back through a session of its own
				IDataAccessMgr dam;
				using (IItemMgr itemMgr = m_fx.Sql.Open(m_fx.Controller.MediaLibraryManager.GetActiveLibrary(), out dam))
				{
					PropertyType saved = itemMgr.FindUserDefinedPropertyType(tag.GUID);
					Assert.Equal(name, saved.DisplayName);
					Assert.Equal(3, saved.ImageInternalId.Value);
					dam.Dispose();
				}
			});
		}

		/// <summary>
		/// Relations the editor reports through the adapter it gets for its relation host (two
		/// files used in one project, a file rendered to another) are found by the results'
		/// "Used with" and "Rendered to" menus.
		/// </summary>
		[Fact]
		public void Relations_ReportedByTheEditor_AreFoundByUsedWithAndRenderedTo()
		{
			m_fx.OnUI(delegate
			{
				IItem kick = NewItem("kick"), snare = NewItem("snare");
				string render = Path.Combine(m_fx.Sql.Dir, "mix-" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".wav");
				File.WriteAllBytes(render, new byte[32]);
				IRelationAdapter relations = m_fx.Load.HandShakeIRelationHost();
				relations.CreateRelation(RelationType.UsedInProject, kick.FullPath + "*" + snare.FullPath, Guid.NewGuid().ToString());
				relations.CreateRelation(RelationType.RenderedTo, kick.FullPath, render);
				m_fx.Controller.WaitForWorkerQueueToEmpty();

				BindingFlags priv = BindingFlags.Instance | BindingFlags.NonPublic;
				UISearchResultsControl results = m_fx.Controller.UIObjects.SearchResultsControl;
				results.ChangeView(SearchResultsView.Grid);
				foreach (string menu in new string[] { "menuItemUsedWith", "menuItemRenderedTo" })
				{
					results.SetFoundItems(new FindResults(new OrderedHashSetDecorator(new ArrayList(new object[] { kick })), false));
					results.SelectedItems = new ArrayList(new object[] { kick });
					((MenuItem)typeof(UISearchResultsControl).GetField(menu, priv).GetValue(results)).PerformClick();
					m_fx.Controller.WaitForWorkerQueueToEmpty();
					ArrayList found = new ArrayList();
					foreach (IItem item in ((FindResults)typeof(UISearchResultsControl).GetField("m_FoundItems", priv).GetValue(results)).Objects)
					{
						found.Add(item.FullPath);
					}
					found.Sort();
					string[] expected = menu == "menuItemUsedWith" ? new string[] { kick.FullPath, snare.FullPath } : new string[] { render };
					Array.Sort(expected);
					Assert.Equal(expected, found.ToArray());
				}
			});
		}

		/// <summary>
		/// An item search limit changed in the options dialog is kept in the UI state, which is
		/// saved to the configuration and read back as the next start does.
		/// </summary>
		[Fact]
		public void Preference_ChangedInTheOptionsDialog_IsSavedAndReadBack()
		{
			m_fx.OnUI(delegate
			{
				UIMainCenterControl center = Find<UIMainCenterControl>((Control)Control.FromHandle(m_fx.UIHandle), "uiMainCenterControl1");
				int limit = m_fx.Controller.UIState.ItemSearchLimit;
				try
				{
					Answer<UIPrefs>(delegate
					{
						typeof(UIMainCenterControl).GetMethod("menuItemOptions_Click", BindingFlags.Instance | BindingFlags.NonPublic)
							.Invoke(center, new object[] { null, EventArgs.Empty });
					}, delegate(UIPrefs dialog)
					{
						Find<TextBox>(dialog, "textBoxItemLimit").Text = "1,234";
						Find<Button>(dialog, "btnOK").PerformClick();
					});
					Assert.Equal(1234, m_fx.Controller.UIState.ItemSearchLimit);
					m_fx.Controller.UIState.Save(m_fx.Controller.MediaMgrConfigMgr);
					Assert.Equal(1234, UIState.Load(m_fx.Controller.MediaMgrConfigMgr).ItemSearchLimit);
				}
				finally
				{
					m_fx.Controller.UIState.ItemSearchLimit = limit;
				}
			});
		}

		/// <summary>
		/// Items dragged from the results onto a tag of the tag tree are tagged with it.
		/// </summary>
		[Fact]
		public void Items_DroppedOnATagInTheTagTree_AreTagged()
		{
			m_fx.OnUI(delegate
			{
				IItem a = NewItem("drag A"), b = NewItem("drag B");
				UITagTreeControl tree = Find<UITagTreeControl>(m_fx.Controller.UIObjects.SearchControl, "uiTagTreeControl1");
				TreeViewAdv treeView = Find<TreeViewAdv>(tree, "treeViewAdv1");
				BindingFlags priv = BindingFlags.Instance | BindingFlags.NonPublic;
				typeof(UITagTreeControl).GetMethod("CreateANewNodeEditable", priv).Invoke(tree, new object[] { null });
				if (treeView.IsEditing)
				{
					treeView.EndEdit();
				}
				m_fx.Controller.WaitForWorkerQueueToEmpty();
				TreeNodeAdv node = treeView.SelectedNode;
				PropertyType tag = (PropertyType)node.Tag;

				// what the result views put on a drag
				ArrayList smartItems = new ArrayList();
				foreach (IItem item in new IItem[] { a, b })
				{
					SmartItem smartItem = new SmartItem();
					smartItem.ItemUniqueID = item.UniqueId;
					smartItem.MediaLibraryUniqueID = m_fx.Controller.MediaLibraryManager.GetActiveLibrary().UniqueID;
					smartItems.Add(smartItem);
				}
				DataObject data = new DataObject(DataFormats.FileDrop, new string[] { b.FullPath, a.FullPath });
				data.SetData("Sony.RaldaVo.MediaMgr.SmartItems", smartItems);

				treeView.EnsureVisible(node);
				System.Drawing.Point onNode = treeView.PointToScreen(treeView.NodeToPoint(node) + new System.Drawing.Size(2, treeView.ItemHeight / 2));
				foreach (string step in new string[] { "OnDragEnter", "OnDragOver", "OnDragDrop" })
				{
					DragEventArgs e = new DragEventArgs(data, 0, onNode.X, onNode.Y, DragDropEffects.Copy, DragDropEffects.Copy);
					typeof(Control).GetMethod(step, priv).Invoke(treeView, new object[] { e });
					Assert.Equal(DragDropEffects.Copy, e.Effect);
				}
				m_fx.Controller.WaitForWorkerQueueToEmpty();

				IDataAccessMgr dam;
				using (IItemMgr itemMgr = m_fx.Sql.Open(m_fx.Controller.MediaLibraryManager.GetActiveLibrary(), out dam))
				{
					PropertyType saved = itemMgr.FindUserDefinedPropertyType(tag.GUID);
					Assert.NotNull(itemMgr.FindItem(a.UniqueId).GetProperty(saved));
					Assert.NotNull(itemMgr.FindItem(b.UniqueId).GetProperty(saved));
					dam.Dispose();
				}
			});
		}

		/// <summary>
		/// A click on the third star of an item's rating cell in the results grid rates it 3.
		/// </summary>
		[Fact]
		public void RatingCell_ClickedOnItsThirdStar_RatesTheItem()
		{
			m_fx.OnUI(delegate
			{
				IItem item = NewItem("star");
				UISearchResultsControl results = m_fx.Controller.UIObjects.SearchResultsControl;
				results.ChangeView(SearchResultsView.Grid);
				results.SetFoundItems(new FindResults(new OrderedHashSetDecorator(new ArrayList(new object[] { item })), false));
				results.SelectedItems = new ArrayList(new object[] { item });
				GridControl grid = Find<GridControl>(results, "gridControl1");
				int col = 1;
				while (grid.Model[1, col].CellType != "RatingCell")
				{
					col++;
				}
				grid.ScrollCellInView(GridRangeInfo.Cell(1, col));
				System.Drawing.Rectangle cell = grid.RangeInfoToRectangle(GridRangeInfo.Cell(1, col));
				// past the 10-pixel spacer and two 16-pixel stars
				MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, cell.Left + 10 + 16 * 2 + 8, cell.Top + cell.Height / 2, 0);
				BindingFlags priv = BindingFlags.Instance | BindingFlags.NonPublic;
				typeof(Control).GetMethod("OnMouseDown", priv).Invoke(grid, new object[] { e });
				typeof(Control).GetMethod("OnMouseUp", priv).Invoke(grid, new object[] { e });
				m_fx.Controller.WaitForWorkerQueueToEmpty();

				IDataAccessMgr dam;
				using (IItemMgr itemMgr = m_fx.Sql.Open(m_fx.Controller.MediaLibraryManager.GetActiveLibrary(), out dam))
				{
					Assert.Equal(3L, Convert.ToInt64(itemMgr.FindItem(item.UniqueId).GetProperty(itemMgr.FindPropertyType(PropertyTypeEnum.Rating)).Value));
					dam.Dispose();
				}
			});
		}

		/// <summary>
		/// The ellipsis button of a folder row in the scan for media dialog browses for the
		/// folder and puts the chosen one in the row.
		/// </summary>
		[Fact]
		public void FolderRow_EllipsisButton_BrowsesForTheFolder()
		{
			m_fx.OnUI(delegate
			{
				string from = Path.Combine(m_fx.Sql.Dir, "scan-" + Guid.NewGuid().ToString("N").Substring(0, 6));
				string to = from + "-to";
				Directory.CreateDirectory(from);
				Directory.CreateDirectory(to);
				BindingFlags priv = BindingFlags.Instance | BindingFlags.NonPublic;
				using (UIScanForMedia dialog = new UIScanForMedia(m_fx.Controller))
				{
					Answer<UIScanForMedia>(delegate { dialog.ShowDialog(); }, delegate(UIScanForMedia shown)
					{
						GridControl grid = Find<GridControl>(shown, "gridFolders");
						DataObject data = new DataObject(DataFormats.FileDrop, new string[] { from });
						typeof(Control).GetMethod("OnDragDrop", priv).Invoke(grid, new object[] { new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy) });
						int row = grid.RowCount;
						Assert.Equal(from, grid.Model[row, 1].Text);

						grid.ScrollCellInView(GridRangeInfo.Cell(row, 1));
						System.Drawing.Rectangle cell = grid.RangeInfoToRectangle(GridRangeInfo.Cell(row, 1));
						MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, cell.Right - 10, cell.Top + cell.Height / 2, 0);
						using (new Tests.P007.DialogDriver().PickFolder(to))
						{
							typeof(Control).GetMethod("OnMouseDown", priv).Invoke(grid, new object[] { e });
							typeof(Control).GetMethod("OnMouseUp", priv).Invoke(grid, new object[] { e });
						}
						Assert.Equal(to, grid.Model[row, 1].Text);
						shown.DialogResult = DialogResult.Cancel;
					});
				}
			});
		}
	}
}

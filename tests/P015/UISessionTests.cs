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
		/// Acts on the first shown dialog of type T once the modal loop that shows it runs.
		/// </summary>
		private static void WhenShown<T>(Action<T> act) where T : Form
		{
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					if (form is T && form.Visible)
					{
						timer.Stop();
						timer.Dispose();
						act((T)form);
						return;
					}
				}
			};
			timer.Start();
		}

		private IItem NewItem(string name)
		{
			MediaMgrController c = m_fx.Controller;
			IItem item = new ItemFactory(c.ItemManager).CreateVirtualItem(name, Guid.NewGuid());
			c.ItemManager.RegisterNewItemAndAllProperties(item, false);
			c.UnitOfWork.Commit();
			return item;
		}

		/// <summary>
		/// Found items show in the grid, the list and the thumbnails, and the selection goes along
		/// from one view to the next.
		/// </summary>
		[Fact]
		public void ResultViews_ShowTheFoundItems_AndKeepTheSelection()
		{
			IItem a = NewItem("View A"), b = NewItem("View B"), c = NewItem("View C");
			m_fx.Controller.WaitForWorkerQueueToEmpty();
			try
			{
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
				results.SetFoundItems(new FindResults(new OrderedHashSetDecorator(new ArrayList()), false));
			}
			finally
			{
				// The library is the user's default one: leave it as found.
				foreach (IItem item in new IItem[] { a, b, c })
				{
					m_fx.Controller.UnitOfWork.RegisterDeleted(item);
				}
				m_fx.Controller.UnitOfWork.Commit();
				m_fx.Controller.WaitForWorkerQueueToEmpty();
			}
		}

		/// <summary>
		/// A property added in the custom properties dialog is saved to the library and becomes a
		/// grid column.
		/// </summary>
		[Fact]
		public void CustomProperty_AddedInTheDialog_IsSavedAndBecomesAColumn()
		{
			string name = "Mood " + Guid.NewGuid().ToString("N").Substring(0, 4);
			UIGridResults grid = Find<UIGridResults>(m_fx.Controller.UIObjects.SearchResultsControl, "uiGridResults1");
			int columns = Find<GridControl>(grid, "gridControl1").ColCount;

			WhenShown<UIUserDefinedProperties>(delegate(UIUserDefinedProperties dialog)
			{
				Assert.True(dialog.AddProperty(name, Sony.RaldaVo.MediaMgr.ValueType.String));
				Assert.False(dialog.AddProperty(name.ToUpperInvariant(), Sony.RaldaVo.MediaMgr.ValueType.String));
				Find<Button>(dialog, "buttonOK").PerformClick();
			});
			grid.ShowCustomProperties();
			// The grid's library refresh runs on the worker queue; read back once it is done.
			m_fx.Controller.WaitForWorkerQueueToEmpty();

			bool saved = false;
			foreach (PropertyType pt in m_fx.Controller.ItemManager.FindAllUserDefinedPropertyTypes())
			{
				saved |= pt.DisplayName == name && pt.ValueType == Sony.RaldaVo.MediaMgr.ValueType.String;
			}
			Assert.True(saved);
			Assert.Equal(columns + 1, Find<GridControl>(grid, "gridControl1").ColCount);
		}

		/// <summary>
		/// A palette made from the search panel's menu is saved in the library.
		/// </summary>
		[Fact]
		public void NewTagPalette_MadeFromTheSearchPanel_IsSavedInTheLibrary()
		{
			string name = "Palette " + Guid.NewGuid().ToString("N").Substring(0, 4);
			WhenShown<UINewPalette>(delegate(UINewPalette dialog)
			{
				dialog.PaletteName = name;
				dialog.Rows = 2;
				dialog.Cols = 3;
				Find<Button>(dialog, "buttonOK").PerformClick();
			});
			UISearchControl search = m_fx.Controller.UIObjects.SearchControl;
			typeof(UISearchControl).GetMethod("menuItemNewPalette_Click", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(search, new object[] { null, EventArgs.Empty });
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
			m_fx.Controller.ItemManager.DeleteTagPalette(name);
		}
	
		/// <summary>
		/// A media file moved to a sibling folder is found again by the smart search of the
		/// offline media dialog.
		/// </summary>
		[Fact]
		public void OfflineItem_MovedToASiblingFolder_IsFoundBySmartSearch()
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
				WhenShown<UIOMRMatchUp>(delegate(UIOMRMatchUp shown)
				{
					Find<GridControl>(shown, "gridControl1").Selections.Add(GridRangeInfo.Row(1));
					// Runs the smart search box until its search is done.
					Find<Button>(shown, "buttonFind").PerformClick();
					omr = (OMRItem)shown.OMRItems[0];
					shown.DialogResult = DialogResult.Cancel;
				});
				dialog.ShowDialog();
			}
			Assert.Equal(OMRItemOperation.CheckThis, omr.Operation);
			Assert.Equal(newPath, omr.ResolvedFile);
		}

		/// <summary>
		/// A new tag made in the tag tree and then edited in its properties box is saved under the
		/// name and icon chosen there.
		/// </summary>
		[Fact]
		public void Tag_EditedInItsPropertiesBox_IsSavedWithNameAndIcon()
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
			WhenShown<UITagForm>(delegate(UITagForm dialog)
			{
				dialog.TagName = name;
				dialog.SelectedTag = 3;
				Find<Button>(dialog, "buttonOK").PerformClick();
			});
			typeof(UITagTreeControl).GetMethod("EditANodeDlg", priv).Invoke(tree, new object[] { node });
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
		}
	}
}

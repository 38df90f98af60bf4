using System;
using System.Collections;
using System.IO;
using Sony.RaldaVo.MediaMgr;
using Sony.RaldaVo.MediaMgr.DataAccess;
using Xunit;

namespace Tests.P015
{
	[Collection("P015 media library")]
	public class MediaLibraryTests
	{
		private readonly MediaLibraryFixture m_fx;

		public MediaLibraryTests(MediaLibraryFixture fx)
		{
			m_fx = fx;
		}

		private static string NewName()
		{
			return "Lib " + Guid.NewGuid().ToString("N").Substring(0, 8);
		}

		private static IItem AddVirtualItem(IItemMgr itemMgr, IDataAccessMgr dam, string name)
		{
			IItem item = new ItemFactory(itemMgr).CreateVirtualItem(name, Guid.NewGuid());
			itemMgr.RegisterNewItemAndAllProperties(item, false);
			dam.GetUnitOfWork().Commit();
			return item;
		}

		[Fact]
		public void NewLibrary_AddItem_ReadBackInNewSession()
		{
			MediaLibrary lib = m_fx.NewLibrary(NewName());
			Assert.True(File.Exists(Path.Combine(m_fx.Dir, lib.Name + ".mdf")));

			IDataAccessMgr dam;
			Guid id;
			using (IItemMgr itemMgr = m_fx.Open(lib, out dam))
			{
				id = AddVirtualItem(itemMgr, dam, "Clip One").UniqueId;
				dam.Dispose();
			}

			using (IItemMgr itemMgr = m_fx.Open(lib, out dam))
			{
				IItem found = itemMgr.FindItem(id);
				Assert.NotNull(found);
				Assert.Equal("Clip One", found.DisplayName);
				Assert.Equal(1, itemMgr.GetTotalItemCount());
				dam.Dispose();
			}
		}

		[Fact]
		public void SameItemTwice_SurfacesAsDataUniquenessException()
		{
			MediaLibrary lib = m_fx.NewLibrary(NewName());
			IDataAccessMgr dam;
			using (IItemMgr itemMgr = m_fx.Open(lib, out dam))
			{
				IItem item = AddVirtualItem(itemMgr, dam, "Clip");
				IDataAccessMgr dam2;
				using (IItemMgr itemMgr2 = m_fx.Open(lib, out dam2))
				{
					IItem copy = new ItemFactory(itemMgr2).CreateVirtualItem("Clip", item.UniqueId);
					itemMgr2.RegisterNewItemAndAllProperties(copy, false);
					Assert.ThrowsAny<DataUniquenessException>(() => dam2.GetUnitOfWork().Commit());
					dam2.Dispose();
				}
				dam.Dispose();
			}
		}

		[Fact]
		public void StaleCopyOfItem_UpdateFailsWithOptimisticLockException()
		{
			MediaLibrary lib = m_fx.NewLibrary(NewName());
			IDataAccessMgr dam;
			using (IItemMgr itemMgr = m_fx.Open(lib, out dam))
			{
				Guid id = AddVirtualItem(itemMgr, dam, "Original").UniqueId;

				IDataAccessMgr dam2;
				using (IItemMgr itemMgr2 = m_fx.Open(lib, out dam2))
				{
					IItem other = itemMgr2.FindItem(id);
					IItem mine = itemMgr.FindItem(id);

					other.DisplayName = "Changed elsewhere";
					dam2.GetUnitOfWork().RegisterDirty(other);
					dam2.GetUnitOfWork().Commit();

					mine.DisplayName = "Changed here";
					dam.GetUnitOfWork().RegisterDirty(mine);
					Assert.ThrowsAny<OptimisticLockException>(() => dam.GetUnitOfWork().Commit());
					dam2.Dispose();
				}
				dam.Dispose();
			}
		}

		[Fact]
		public void FindItems_ByDisplayName_ReturnsOnlyMatches()
		{
			MediaLibrary lib = m_fx.NewLibrary(NewName());
			IDataAccessMgr dam;
			using (IItemMgr itemMgr = m_fx.Open(lib, out dam))
			{
				AddVirtualItem(itemMgr, dam, "drum loop 50% b");
				AddVirtualItem(itemMgr, dam, "drum loop 50x b");
				AddVirtualItem(itemMgr, dam, "bass line");

				PredicateFactory factory = new PredicateFactory();
				PropertyLeafNode leaf = new PropertyLeafNode();
				leaf.PropertyType = itemMgr.FindPropertyType(PropertyTypeEnum.DisplayName);
				leaf.Operator = Operator.WildcardTextMatch;
				// '*' is the wildcard, '%' stays literal, unquoted [..] is a character class
				leaf.PropertyValue = "*50% [ab]*";
				factory.AddLeaf(leaf, LinkOperator.AND);

				FindResults results = itemMgr.FindItems(factory.Root, null, -1);
				Assert.Equal(1, results.Objects.Count);
				Assert.Equal("drum loop 50% b", ((IItem)results.Objects[0]).DisplayName);

				// negated: everything else
				leaf.NegateSearch = true;
				results = itemMgr.FindItems(factory.Root, null, -1);
				Assert.Equal(2, results.Objects.Count);
				dam.Dispose();
			}
		}

		[Fact]
		public void TagTree_MovedNode_IsSavedAndReloadedUnderItsNewParent()
		{
			MediaLibrary lib = m_fx.NewLibrary(NewName());
			IDataAccessMgr dam;
			using (IItemMgr itemMgr = m_fx.Open(lib, out dam))
			{
				PropertyType music = new PropertyType("Music", Sony.RaldaVo.MediaMgr.ValueType.Tag);
				PropertyType drums = new PropertyType("Drums", Sony.RaldaVo.MediaMgr.ValueType.Tag);
				PropertyType sfx = new PropertyType("Effects", Sony.RaldaVo.MediaMgr.ValueType.Tag);
				dam.GetUnitOfWork().RegisterNew(music);
				dam.GetUnitOfWork().RegisterNew(drums);
				dam.GetUnitOfWork().RegisterNew(sfx);

				TagTreeNode root = itemMgr.FindTagTree();
				TagTreeNode nMusic = new TagTreeNode(music);
				TagTreeNode nDrums = new TagTreeNode(drums);
				TagTreeNode nSfx = new TagTreeNode(sfx);
				root.Nodes.Add(nMusic);
				root.Nodes.Add(nSfx);
				nMusic.Nodes.Add(nDrums);
				itemMgr.SaveTagTree(root);
				dam.GetUnitOfWork().Commit();
				Assert.False(root.Changed);

				// move Drums from Music to Effects
				nSfx.Nodes.Add(nDrums);
				Assert.True(root.Changed);
				Assert.False(nMusic.Nodes.Contains(nDrums));
				itemMgr.SaveTagTree(root);
				dam.GetUnitOfWork().Commit();
				dam.Dispose();
			}

			using (IItemMgr itemMgr = m_fx.Open(lib, out dam))
			{
				TagTreeNode root = itemMgr.FindTagTree();
				Assert.Equal(2, root.Nodes.Count);
				TagTreeNode drums = null;
				foreach (TagTreeNode n in root.Nodes)
				{
					foreach (TagTreeNode c in n.Nodes)
						drums = c;
				}
				Assert.NotNull(drums);
				Assert.Equal("Drums", drums.PropertyType.DisplayName);
				Assert.Equal("Effects", drums.Parent.PropertyType.DisplayName);
				dam.Dispose();
			}
		}

		[Fact]
		public void AttachLibrary_WithoutDataFile_FailsWithDbFileNotFound()
		{
			MediaLibrary lib = new MediaLibrary(SqlMediaLibraryMgr.LOCAL_SQLSERVER_HOST, "SONY_MEDIAMGR", NewName(), m_fx.Dir, false);
			DatabaseAttachWorker worker = new DatabaseAttachWorker(lib, m_fx.ConnFactory);
			worker.Start(null, null);
			worker.WaitUntilDone();
			DbFileNotFoundException ex = Assert.IsType<DbFileNotFoundException>(worker.CompleteEventArgs.WorkerException);
			Assert.EndsWith(lib.Name + ".mdf", ex.FilePath);
		}
	}
}

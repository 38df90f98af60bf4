using System;
using System.Collections.Generic;
using System.IO;
using Sony.RaldaVo.MediaMgr;
using Sony.RaldaVo.MediaMgr.UI.Editors;
using Sony.RaldaVo.MediaMgr.UI.Resolver;
using Xunit;

namespace Tests.P015
{
	/// <summary>
	/// Keyword text with a group after two words, and the learned relocation of offline items
	/// between folders of different depth.
	/// </summary>
	public class SearchMendTests
	{
		private static void CollectWords(SearchNode node, List<string> words)
		{
			LinkNode link = node as LinkNode;
			if (link != null)
			{
				CollectWords(link.leftNode, words);
				CollectWords(link.rightNode, words);
			}
			else
				words.Add(((TextLeafNode)node).Value);
		}

		[Fact]
		public void Keywords_TwoWordsThenAGroup_KeepEveryWord()
		{
			List<string> words = new List<string>();
			CollectWords(new KeywordParser().Parse("beach sunset (dog)"), words);
			Assert.Equal(new string[] { "*beach*", "*sunset*", "*dog*" }, words.ToArray());
		}

		[Fact]
		public void PathTransform_LearnedFromADeeperFolder_FindsTheNextMovedFile()
		{
			string root = Path.Combine(Path.GetTempPath(), "p015move-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			string oldDir = Path.Combine(root, "A", "Media", "Clips");
			string newDir = Path.Combine(root, "B", "C", "Media", "Clips");
			Directory.CreateDirectory(newDir);
			try
			{
				File.WriteAllText(Path.Combine(newDir, "two.wav"), "x");
				SuccessfulPathTransformsStrategy strategy = new SuccessfulPathTransformsStrategy();
				Item first = new Item("one");
				first.FullPath = Path.Combine(oldDir, "one.wav");
				OMRItem resolved = new OMRItem(OMRItemOperation.Found, first);
				resolved.ResolvedFile = Path.Combine(newDir, "one.wav");
				strategy.AddSuccesfulPathTransform(resolved);

				Item second = new Item("two");
				second.FullPath = Path.Combine(oldDir, "two.wav");
				Assert.Equal(Path.Combine(newDir, "two.wav"), strategy.FindOffLineItem(second, null));
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}
	}

	/// <summary>
	/// The size editor a results cell opens (Spinoff) for an item's size in bytes.
	/// </summary>
	[Collection("P015 media manager session")]
	public class SizeEditorTests
	{
		private readonly MediaManagerSessionFixture m_fx;

		public SizeEditorTests(MediaManagerSessionFixture fx)
		{
			m_fx = fx;
		}

		private static void CollectValues(SearchNode node, List<object> values)
		{
			LinkNode link = node as LinkNode;
			if (link != null)
			{
				CollectValues(link.leftNode, values);
				CollectValues(link.rightNode, values);
			}
			else if (node != null)
				values.Add(((PropertyLeafNode)node).PropertyValue);
		}

		[Fact]
		public void SizeEditor_StartsAtTheItemsSize()
		{
			m_fx.OnUI(delegate
			{
				PropertyType size = m_fx.Controller.ItemManager.FindPropertyType(PropertyTypeEnum.SizeInBytes);
				EditorFactory factory = new EditorFactory();

				List<object> values = new List<object>();
				CollectValues(factory.CreateEditor(size, 2500000L).CreateSearchNode(), values);
				Assert.Equal(new object[] { 2500000, 2500000 }, values.ToArray());

				// a 3 GB file is past the editor's range: the editor opens, searching no bound
				Assert.Null(factory.CreateEditor(size, 3000000000L).CreateSearchNode());
			});
		}
	}
}

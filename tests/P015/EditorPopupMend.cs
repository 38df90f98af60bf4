using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using Sony.RaldaVo.MediaMgr;
using Sony.RaldaVo.MediaMgr.UI.Editors;
using Sony.RaldaVo.MediaMgr.UI.Resolver;
using Xunit;

namespace Tests.P015
{
	/// <summary>
	/// The range popup's typed value and disposal, and the order of the offline items' rows.
	/// </summary>
	[Collection("P015 UI")]
	public class EditorPopupMendTests
	{
		/// <summary>A range helper that reads plain numbers as they are typed.</summary>
		private class PlainHelper : IEditorRangeHelper
		{
			public SearchNode CreateSearchNode(object val, Operator op) { return null; }
			public string GetEditorRangeUnit() { return string.Empty; }
			public string GetEditorRangeHelperLabel(object val) { return val.ToString(); }
			public bool GetEditorRangeHelperNative(string val, ref int native) { return int.TryParse(val, out native); }
		}

		[Fact]
		public void RangePopup_TypedNumberPastTheRange_IsClampedOnReturn()
		{
			EditorRangeInfo eri = new EditorRangeInfo(EditorRangeType.Int64);
			eri.Min = 0;
			eri.Max = 10;
			eri.ValueMin = 3;
			eri.ValueMax = 3;
			eri.IRangeHelper = new PlainHelper();
			using (EditorRangePopup pop = new EditorRangePopup())
			{
				pop.EditorRangePopupInfo = new EditorRangePopupInfo(EditorRangePopupLocation.From, eri);
				pop.Done += delegate { };
				pop.Show();
				TextBox text = (TextBox)pop.Controls.Find("textBox1", true)[0];
				text.Text = "50";
				typeof(EditorRangePopup).GetMethod("textBox1_KeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
					.Invoke(pop, new object[] { text, new KeyEventArgs(Keys.Return) });
			}
			Assert.Equal(10, eri.ValueMin);
		}

		[Fact]
		public void RangePopup_DisposedWithoutBeingShown_DoesNotThrow()
		{
			new EditorRangePopup().Dispose();
		}

		[Fact]
		public void OfflineRows_SortedAscending_ComeOutAscending()
		{
			ArrayList rows = new ArrayList();
			foreach (string path in new string[] { "/b.wav", "/a.wav", "/c.wav" })
			{
				Item item = new Item(path);
				item.FullPath = path;
				rows.Add(new OMRItem(OMRItemOperation.Offline, item));
			}
			Type sorter = typeof(OMRItem).Assembly.GetType("Sony.RaldaVo.MediaMgr.UI.Resolver.OMRItemInstanceSortHelper");
			rows.Sort((IComparer)Activator.CreateInstance(sorter, 1, true));
			Assert.Equal("/a.wav", ((OMRItem)rows[0]).OfflineItem.FullPath);
			Assert.Equal("/c.wav", ((OMRItem)rows[2]).OfflineItem.FullPath);
		}
	}
}

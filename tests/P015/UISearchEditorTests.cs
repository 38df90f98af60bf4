using System;
using System.Collections;
using System.Windows.Forms;
using Sony.RaldaVo.MediaMgr;
using Sony.RaldaVo.MediaMgr.UI.Editors;
using Xunit;

namespace Tests.P015
{
	[Collection("P015 UI")]
	public class UISearchEditorTests
	{
		private static TextLeafNode Keyword(string word)
		{
			TextLeafNode node = new TextLeafNode();
			node.Operator = Operator.WildcardTextMatch;
			node.Value = word;
			return node;
		}

		/// <summary>
		/// A saved advanced search comes back with its rows and their checks; only checked rows
		/// make up the search.
		/// </summary>
		[Fact]
		public void AdvancedSearch_SavedStateRestoresRowsAndChecks()
		{
			string saved;
			using (Form form = new Form())
			{
				AdvancedSearchControl search = new AdvancedSearchControl();
				form.Controls.Add(search);
				search.AddStaticEditor("Related to A", Keyword("a"), true);
				search.AddStaticEditor("Related to B", Keyword("b"), false);
				saved = search.SaveStateDataToBase64();
			}
			Assert.NotNull(saved);

			using (Form form = new Form())
			{
				AdvancedSearchControl search = new AdvancedSearchControl();
				form.Controls.Add(search);
				Assert.True(search.RestoreStateDataFromBase64(saved));
				Assert.Equal(2, search.SaveStateData().EditorStateDataList.Count);

				bool stop;
				TextLeafNode node = Assert.IsType<TextLeafNode>(search.BuildAdvancedSearchNode(LinkOperator.AND, out stop));
				Assert.False(stop);
				Assert.Equal("a", node.Value);

				search.UncheckAllEditors();
				Assert.Null(search.BuildAdvancedSearchNode(LinkOperator.AND, out stop));
			}
		}

		/// <summary>
		/// A list editor with several choices searches for any of them: the OR of their nodes.
		/// </summary>
		[Fact]
		public void EnumEditor_SeveralChoicesSearchForAnyOfThem()
		{
			PropertyType pt = new PropertyType("Mood", Sony.RaldaVo.MediaMgr.ValueType.String);
			EditorEnumItem calm = new EditorEnumItem("calm", Keyword("calm"));
			EditorEnumItem dark = new EditorEnumItem("dark", Keyword("dark"));
			EditorEnumStateData state = new EditorEnumStateData();
			state.EditorType = EditorType.Enum;
			state.Checked = true;
			state.PropertyType = pt;
			state.Items = new ArrayList(new object[] { calm, dark });
			state.Selected = new ArrayList(new object[] { calm, dark });
			state.MultiSelect = true;

			using (Form form = new Form())
			{
				AdvancedSearchControl search = new AdvancedSearchControl();
				form.Controls.Add(search);
				search.AddEditor(state);
				bool stop;
				LinkNode node = Assert.IsType<LinkNode>(search.BuildAdvancedSearchNode(LinkOperator.AND, out stop));
				Assert.Equal(LinkOperator.OR, node.linkOperator);
				Assert.Equal("calm", ((TextLeafNode)node.leftNode).Value);
				Assert.Equal("dark", ((TextLeafNode)node.rightNode).Value);
			}
		}
	}
}

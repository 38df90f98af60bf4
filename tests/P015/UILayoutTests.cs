using System;
using System.Drawing;
using System.Windows.Forms;
using Sony.RaldaVo.MediaMgr;
using Sony.RaldaVo.MediaMgr.UI;
using Xunit;

namespace Tests.P015
{
	[CollectionDefinition("P015 UI", DisableParallelization = true)]
	public class P015UiCollection
	{
	}

	[Collection("P015 UI")]
	public class UILayoutTests
	{
		private static Control Child(Control parent, string name)
		{
			Control[] found = parent.Controls.Find(name, true);
			Assert.True(found.Length > 0, name + " not found");
			return found[0];
		}

		/// <summary>
		/// The main control is built from its designer layouts: search on the left, results in the
		/// middle, properties on the right, side by side over the full height.
		/// </summary>
		[Fact]
		public void MainControl_BuildsItsPanesSideBySide()
		{
			// Built (and disposed) as the designer does, without the controller a running host has.
			bool wasRunning = MediaMgrController.NotInVisualStudioDesignMode;
			MediaMgrController.NotInVisualStudioDesignMode = false;
			try
			{
				using (UIMainControl ui = new UIMainControl())
				{
					ui.Size = new Size(900, 500);
					ui.PerformLayout();

					Control left = Child(ui, "uiMainLeftControl1");
					Control center = Child(ui, "uiMainCenterControl1");
					Control right = Child(ui, "uiMainRightControl1");
					Assert.True(left.Right <= center.Left && center.Right <= right.Left);
					Assert.Equal(900, right.Right);
					Assert.Equal(500, center.Height);
					Assert.True(center.Width > 300);

					// The status line sits at the bottom of the results pane, under the results.
					Control results = Child(center, "uiSearchResultsControl1");
					Control status = Child(center, "uiStatusControl1");
					Assert.True(status.Top >= results.Bottom);
					Assert.Equal(center.Height, status.Bottom);
				}
			}
			finally
			{
				MediaMgrController.NotInVisualStudioDesignMode = wasRunning;
			}
		}

		/// <summary>
		/// The status line's "show all" link calls back the handler handed in with the text.
		/// </summary>
		[Fact]
		public void StatusControl_LinkCallsItsHandlerWithTheCookie()
		{
			using (UIStatusControl status = new UIStatusControl())
			{
				object got = null;
				status.SetTextRight("10 of 20 - show all", 11, 8, "cookie", delegate(object c) { got = c; });
				LinkLabel link = (LinkLabel)status.Controls.Find("linkLabelRight", false)[0];
				Assert.Equal("show all", link.Text);

				typeof(LinkLabel).GetMethod("OnLinkClicked", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
					.Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
				Assert.Equal("cookie", got);

				status.SetTextRight("20 items");
				Assert.Equal("20 items", status.StatusTextRight);
			}
		}
	}
}

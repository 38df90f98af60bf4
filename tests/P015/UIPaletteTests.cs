using System;
using System.Collections;
using Sony.RaldaVo.MediaMgr;
using Sony.RaldaVo.MediaMgr.UI;
using Xunit;

namespace Tests.P015
{
	[Collection("P015 UI")]
	public class UIPaletteTests
	{
		[Fact]
		public void NewPalette_TakesNameAndSizeWithEmptySlots()
		{
			using (UINewPalette dialog = new UINewPalette(new ArrayList(new string[] { "Drums" })))
			{
				dialog.PaletteName = "Guitars";
				dialog.Rows = 2;
				dialog.Cols = 3;
				TagPalette palette = dialog.NewPaletteFromSettings();
				Assert.Equal("Guitars", palette.Name);
				Assert.Equal(6, palette.TagGuids.Count);
				Assert.Equal(Guid.Empty, palette.TagGuids[5]);
			}
		}

		/// <summary>
		/// A name another palette has is refused (without case); an edited palette may keep its
		/// own name.
		/// </summary>
		[Fact]
		public void PaletteName_MustNotBeTakenByAnotherPalette()
		{
			TagPalette own = new TagPalette();
			own.Name = "Keys";
			own.Rows = 1;
			own.Cols = 1;
			own.FillWithEmptyGuids();
			using (UINewPalette dialog = new UINewPalette(new ArrayList(new string[] { "Drums", "Keys" }), own))
			{
				dialog.PaletteName = "drums";
				Assert.False(dialog.IsNameValid());
				dialog.PaletteName = "KEYS";
				Assert.True(dialog.IsNameValid());
				dialog.PaletteName = " ";
				Assert.False(dialog.IsNameValid());
			}
		}

		/// <summary>
		/// Resizing an edited palette keeps each tag at its row and column.
		/// </summary>
		[Fact]
		public void EditedPalette_KeepsTagsInTheirCellsWhenResized()
		{
			TagPalette palette = new TagPalette();
			palette.Name = "Mood";
			palette.Rows = 2;
			palette.Cols = 2;
			palette.FillWithEmptyGuids();
			Guid calm = Guid.NewGuid();
			Guid dark = Guid.NewGuid();
			palette.TagGuids[1] = calm;   // row 0, col 1
			palette.TagGuids[3] = dark;   // row 1, col 1

			using (UINewPalette dialog = new UINewPalette(new ArrayList(new string[] { "Mood" }), palette))
			{
				dialog.Rows = 3;
				dialog.Cols = 1;
				dialog.ApplySettings(palette);
			}
			Assert.Equal(3, palette.TagGuids.Count);
			Assert.Equal(Guid.Empty, palette.TagGuids[0]);   // column 1 is gone
			Assert.False(palette.TagGuids.Contains(calm));
			Assert.False(palette.TagGuids.Contains(dark));

			palette.Cols = 2; palette.Rows = 2; palette.FillWithEmptyGuids();
			palette.TagGuids[3] = dark;
			using (UINewPalette dialog = new UINewPalette(new ArrayList(), palette))
			{
				dialog.Rows = 3;
				dialog.Cols = 3;
				dialog.ApplySettings(palette);
			}
			Assert.Equal(9, palette.TagGuids.Count);
			Assert.Equal(dark, palette.TagGuids[1 * 3 + 1]);
		}
	}
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Tests.P007;
using Xunit;

namespace Tests.P021
{
    public partial class MobileSyncSession
    {
        static int Pixel(Point onScreen)
        {
            using (Bitmap shot = new Bitmap(1, 1)) {
                using (Graphics g = Graphics.FromImage(shot))
                    g.CopyFromScreen(onScreen, Point.Empty, shot.Size);
                return shot.GetPixel(0, 0).ToArgb();
            }
        }

        /// <summary>
        /// Invokes the command; once the list shows the thumbnail of each row whose name starts with
        /// tag, reads the screen at its middle ("name|ARGB" a row), selects the row named deleteRow,
        /// presses Delete Selected, then Done. Anything unexpected (a dialog, an error) follows.
        /// </summary>
        public string[] ManageOnScreen(string tag, string deleteRow)
        {
            List<string> result = new List<string>();
            Dictionary<string, string> rows = new Dictionary<string, string>();
            using (DialogDriver driver = new DialogDriver()) {
                driver.Then(delegate(Form form) {
                    if (form.GetType().Name != "ManageMobileSyncClipsDialog")
                        return false;
                    ListView list = (ListView)form.Controls.Find("mobileClipsListView", true)[0];
                    foreach (ListViewItem item in list.Items) {
                        if (!item.Text.StartsWith(tag) || rows.ContainsKey(item.Text))
                            continue;
                        // The folder may hold other clips: a row scrolled into view is read at the next tick.
                        Rectangle icon = item.GetBounds(ItemBoundsPortion.Icon);
                        item.EnsureVisible();
                        if (icon != item.GetBounds(ItemBoundsPortion.Icon))
                            return false;
                        icon = list.RectangleToScreen(icon);
                        int pixel = Pixel(new Point(icon.X + icon.Width / 2, icon.Y + icon.Height / 2));
                        // Not on the screen yet (black), or the row painted without its thumbnail.
                        if (pixel == Color.Black.ToArgb() || pixel == list.BackColor.ToArgb())
                            return false;
                        rows[item.Text] = item.Text + "|" + pixel.ToString("X8");
                    }
                    result.AddRange(rows.Values);
                    foreach (ListViewItem item in list.Items)
                        item.Selected = item.Text == deleteRow;
                    ((Button)form.Controls.Find("deleteSelectedButton", true)[0]).PerformClick();
                    ((Button)form.Controls.Find("doneButton", true)[0]).PerformClick();
                    return true;
                });
                myEditor.DomainManager.InvokeCustomCmdByName(Command);
                result.AddRange(driver.Shown);
            }
            foreach (string line in myEditor.Log)
                if (line.StartsWith("error"))
                    result.Add(line);
            return result.ToArray();
        }
    }

    public partial class MobileSyncTests
    {
        static void Thumbnail(string file, Color colour)
        {
            using (Bitmap bitmap = new Bitmap(160, 90)) {
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.Clear(colour);
                bitmap.Save(file, ImageFormat.Bmp);
            }
        }

        [Fact]
        public void TheListShowsEachClipWithItsThumbnailAndDeleteSelectedRemovesItsFiles()
        {
            mySession.PrepareClip(myTag + "Red.ehproj", Clip("red"));
            mySession.PrepareClip(myTag + "Blue.ehproj", Clip("blue"));
            Thumbnail(Synced(Clip("red") + ".bmp"), Color.Red);
            Thumbnail(Synced(Clip("blue") + ".bmp"), Color.Blue);

            List<string> rows = Ours(mySession.ManageOnScreen(myTag, myTag + "Red"));

            rows.Sort(StringComparer.Ordinal);
            Assert.Equal(new[] { myTag + "Blue|FF0000FF", myTag + "Red|FFFF0000" }, rows.ToArray());
            foreach (string ext in new[] { ".mp4", ".bmp", ".xml" }) {
                Assert.False(File.Exists(Synced(Clip("red") + ext)), ext);
                Assert.True(File.Exists(Synced(Clip("blue") + ext)), ext);
            }
        }
    }
}

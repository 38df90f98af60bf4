using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Sony.RaldaVo.Skins;
using Xunit;

namespace Tests.P017
{
    [CollectionDefinition("P017", DisableParallelization = true)]
    public class P017Collection { }

    /// <summary>
    /// The colour scheme and the skinned controls painting with it. Painting tests show the
    /// controls in a real window under X (xvfb-run) and read the screen back.
    /// </summary>
    [Collection("P017")]
    public class SkinsTests : IDisposable
    {
        public void Dispose()
        {
            Skins.UsingCustomColors = false;
        }

        // The pink palette of SetupDefaultColors: each role is easy to tell on screen.
        static SkinColors UsePinkScheme()
        {
            Skins.UsingCustomColors = true;
            SkinColors colors = new SkinColors();
            Skins.SetupDefaultColors(colors);
            Skins.Colors = colors;
            return colors;
        }

        class Spin : Sony.RaldaVo.Skins.UpDownBase
        {
            public Spin(SkinMode mode) : base(mode) { }
            public override void UpButton() { }
            public override void DownButton() { }
            protected override void UpdateEditText() { }
        }

        class Bar : Sony.RaldaVo.Skins.ToolBar
        {
            public void Click(System.Windows.Forms.ToolBarButton button) { OnButtonClick(new ToolBarButtonClickEventArgs(button)); }
        }

        static void OnUiThread(Action body)
        {
            Exception error = null;
            Thread t = new Thread(() => { try { body(); } catch (Exception e) { error = e; } });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        static void Pump(int ms)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>A form with the controls, shown at a fixed place; Shot reads what X shows.</summary>
        class Screen : IDisposable
        {
            public readonly Form Form;
            Bitmap shot;

            public Screen(params Control[] controls)
            {
                Cursor.Position = new Point(0, 0);
                Form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(700, 500), Size = new Size(460, 320), BackColor = Color.White, FormBorderStyle = FormBorderStyle.None };
                Form.Controls.AddRange(controls);
                Form.Show();
                Shoot();
            }

            public void Shoot()
            {
                Pump(800);
                if (shot != null)
                    shot.Dispose();
                shot = new Bitmap(Form.ClientSize.Width, Form.ClientSize.Height);
                using (Graphics g = Graphics.FromImage(shot))
                    g.CopyFromScreen(Form.PointToScreen(Point.Empty), Point.Empty, shot.Size);
            }

            public Color At(Control c, int x, int y)
            {
                Point window = Form.PointToClient(c.Parent.PointToScreen(c.Location));
                // x, y are from the control's window corner (its border included)
                return shot.GetPixel(window.X + x, window.Y + y);
            }

            public void Dispose()
            {
                Form.Dispose();
                shot.Dispose();
            }
        }

        static void AssertColor(Color expected, Color actual)
        {
            Assert.Equal(expected.ToArgb(), actual.ToArgb());
        }

        // A pixel of a glass fill that starts from the pink ButtonFace (R high, no green).
        static void AssertFacePink(Color actual)
        {
            Assert.True(actual.R > 0x90 && actual.G < 0x20, "not a ButtonFace glass pixel: " + actual);
        }

        [Fact]
        public void Colors_FollowTheModeAndKeepAnAssignedSchemeUntilTheModeChanges()
        {
            Skins.UsingCustomColors = true;
            AssertColor(Color.FromArgb(unchecked((int)0xff888888)), Skins.Colors.ButtonFace);

            SkinColors custom = new SkinColors();
            Skins.SetupDefaultColors(custom);
            Skins.Colors = custom;
            Assert.Same(custom, Skins.Colors);

            Skins.UsingCustomColors = false;
            Assert.NotSame(custom, Skins.Colors);
            AssertColor(SystemColors.ButtonFace, Skins.Colors.ButtonFace);
        }

        [Fact]
        public void SetupDefaultColors_IsItsOwnPaletteWhileClassicReadsTheSystemColours()
        {
            SkinColors pink = new SkinColors(), classic = new SkinColors();
            Skins.SetupDefaultColors(pink);
            Skins.SetupDefaultColorsClassic(classic);

            AssertColor(Color.FromArgb(0xff, 0x00, 0x80), pink.ButtonFace);
            AssertColor(SystemColors.ControlText, classic.ButtonText);
            AssertColor(SystemColors.Window, classic.WindowBackground);
        }

        [Fact]
        public void Button_PaintsItsRoundedGlassFaceInTheScheme()
        {
            OnUiThread(() =>
            {
                SkinColors colors = UsePinkScheme();
                var button = new Sony.RaldaVo.Skins.Button { Text = "OK", Bounds = new Rectangle(10, 10, 80, 25) };
                using (Screen screen = new Screen(button))
                {
                    AssertColor(colors.WindowBackground, screen.At(button, 0, 0));
                    AssertColor(colors.ButtonShadow, screen.At(button, 1, 1));
                    AssertFacePink(screen.At(button, 4, 12));
                }
            });
        }

        [Fact]
        public void ComboBox_DropDownList_PaintsAButtonEdgeInTheScheme()
        {
            OnUiThread(() =>
            {
                SkinColors colors = UsePinkScheme();
                var combo = new Sony.RaldaVo.Skins.ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(10, 10) };
                combo.Items.AddRange(new object[] { "One", "Two" });
                combo.SelectedIndex = 0;
                using (Screen screen = new Screen(combo))
                {
                    AssertColor(colors.WindowBackground, screen.At(combo, 0, 0));
                    AssertFacePink(screen.At(combo, 4, combo.Height / 2));
                }
            });
        }

        [Fact]
        public void ListView_DrawsItsFrameAndHeaderInTheScheme_AndLightsTheColumnUnderTheCursor()
        {
            OnUiThread(() =>
            {
                SkinColors colors = UsePinkScheme();
                var list = new Sony.RaldaVo.Skins.ListView { View = View.Details, Bounds = new Rectangle(10, 10, 220, 120) };
                list.Columns.Add("Alpha", 80);
                list.Columns.Add("Beta", 80);
                using (Screen screen = new Screen(list))
                {
                    AssertColor(colors.ButtonFace, screen.At(list, 0, 0));
                    AssertColor(colors.ControlDark, screen.At(list, 1, 1));
                    AssertFacePink(screen.At(list, 40, 4));
                    AssertFacePink(screen.At(list, 120, 4));

                    Cursor.Position = list.PointToScreen(new Point(120, 6));
                    list.Invalidate(true);
                    screen.Shoot();
                    AssertFacePink(screen.At(list, 40, 4));
                    Assert.True(screen.At(list, 120, 4).G > 0x40, "hot column not lit: " + screen.At(list, 120, 4));
                }
            });
        }

        [Fact]
        public void NumericUpDownAndUpDownBase_PaintTheirFrameFillAndSpinButtonsInTheScheme()
        {
            OnUiThread(() =>
            {
                SkinColors colors = UsePinkScheme();
                var numeric = new Sony.RaldaVo.Skins.NumericUpDown { Location = new Point(10, 10) };
                var spin = new Spin(Sony.RaldaVo.Skins.UpDownBase.SkinMode.Raised) { Location = new Point(10, 60) };
                using (Screen screen = new Screen(numeric, spin))
                {
                    foreach (Control c in new Control[] { numeric, spin })
                    {
                        AssertColor(colors.ButtonShadow, screen.At(c, 0, 0));
                        AssertColor(colors.ButtonHighlight, screen.At(c, 4, c.Height - 3));
                        Rectangle buttons = c.Controls[0].Bounds;
                        Point inWindow = c.Parent.PointToClient(c.PointToScreen(buttons.Location));
                        AssertFacePink(screen.At(c, inWindow.X - c.Left + 3, inWindow.Y - c.Top + 3));
                    }
                }
            });
        }

        [Fact]
        public void UpDownBase_SkinModes_DecideWhetherTheSchemeIsUsed()
        {
            OnUiThread(() =>
            {
                Skins.UsingCustomColors = false;
                Assert.True(new Spin(Sony.RaldaVo.Skins.UpDownBase.SkinMode.ForcedOn).UsingCustomColors);
                Assert.False(new Spin(Sony.RaldaVo.Skins.UpDownBase.SkinMode.Opaque).UsingCustomColors);

                Skins.UsingCustomColors = true;
                Assert.False(new Spin(Sony.RaldaVo.Skins.UpDownBase.SkinMode.Disabled).UsingCustomColors);
                Assert.True(new Spin(Sony.RaldaVo.Skins.UpDownBase.SkinMode.Dialog).UsingCustomColors);
            });
        }

        [Fact]
        public void Label_Fixed3D_GetsASunkenBorderInTheSchemeOnItsFace()
        {
            OnUiThread(() =>
            {
                SkinColors colors = UsePinkScheme();
                var label = new Sony.RaldaVo.Skins.Label { Text = "L", BorderStyle = BorderStyle.Fixed3D, Bounds = new Rectangle(10, 10, 80, 25) };
                using (Screen screen = new Screen(label))
                {
                    AssertColor(colors.ButtonShadow, screen.At(label, 0, 0));
                    AssertColor(colors.ButtonFace, screen.At(label, 60, 12));
                }
            });
        }

        [Fact]
        public void TextBox_IsHighlightWhenEnabledAndFaceWhenDisabled()
        {
            OnUiThread(() =>
            {
                SkinColors colors = UsePinkScheme();
                var on = new Sony.RaldaVo.Skins.TextBox { Text = "a", Location = new Point(10, 10) };
                var off = new Sony.RaldaVo.Skins.TextBox { Text = "b", Location = new Point(10, 50), Enabled = false };
                using (Screen screen = new Screen(on, off))
                {
                    AssertColor(colors.ButtonShadow, screen.At(on, 0, 0));
                    AssertColor(colors.ButtonHighlight, screen.At(on, 60, 10));
                    AssertColor(colors.ButtonFace, screen.At(off, 60, 10));
                }
            });
        }

        [Fact]
        public void Panels_FillWithTheirSchemeColourAndFixedSingleUsesBorderColor()
        {
            OnUiThread(() =>
            {
                SkinColors colors = UsePinkScheme();
                var panel = new Sony.RaldaVo.Skins.Panel { BorderStyle = BorderStyle.FixedSingle, BorderColor = Color.Blue, Bounds = new Rectangle(10, 10, 60, 40) };
                var light = new LightPanel { Bounds = new Rectangle(100, 10, 60, 40) };
                using (Screen screen = new Screen(panel, light))
                {
                    AssertColor(Color.Blue, screen.At(panel, 0, 0));
                    AssertColor(colors.ButtonFace, screen.At(panel, 30, 20));
                    AssertColor(colors.WindowBackground, screen.At(light, 30, 20));
                }
            });
        }

        [Fact]
        public void HorizontalRule_DrawsAnEtchedLineInTheScheme()
        {
            OnUiThread(() =>
            {
                SkinColors colors = UsePinkScheme();
                var rule = new HorizontalRule { Bounds = new Rectangle(10, 10, 100, 2) };
                using (Screen screen = new Screen(rule))
                {
                    AssertColor(colors.ButtonShadow, screen.At(rule, 50, 0));
                    AssertColor(colors.ButtonHighlight, screen.At(rule, 50, 1));
                }
            });
        }

        [Fact]
        public void TabControl_PaintsItsStripAndPagesInTheScheme()
        {
            OnUiThread(() =>
            {
                SkinColors colors = UsePinkScheme();
                var tabs = new Sony.RaldaVo.Skins.TabControl { Bounds = new Rectangle(10, 10, 240, 120) };
                tabs.TabPages.Add("First");
                tabs.TabPages.Add("Second");
                using (Screen screen = new Screen(tabs))
                {
                    AssertColor(colors.ButtonFace, screen.At(tabs, tabs.Width - 5, 5));
                    AssertColor(colors.ButtonFace, screen.At(tabs, tabs.Width / 2, tabs.Height / 2));
                    AssertFacePink(screen.At(tabs, tabs.GetTabRect(1).Left + 3, tabs.GetTabRect(1).Top + 3));
                }
            });
        }

        [Fact]
        public void RichTextBox_SelectionStyles_ChangeOnlyTheMaskedParts()
        {
            OnUiThread(() =>
            {
                var box = new Sony.RaldaVo.Skins.RichTextBox { Text = "hello world" };
                box.CreateControl();
                box.Select(0, 5);

                box.SetSelectionBoldOn();
                box.SetSelectionFontSize(15.5f);
                Assert.True(box.SelectionFont.Bold);
                Assert.Equal(15.5f, box.SelectionFont.SizeInPoints, 1);

                box.SetSelectionItalicOn();
                box.SetSelectionBoldOff();
                Assert.False(box.SelectionFont.Bold);
                Assert.True(box.SelectionFont.Italic);
                Assert.Equal(15.5f, box.SelectionFont.SizeInPoints, 1);
                box.Dispose();
            });
        }

        [Fact]
        public void ContextMenu_DrawsItemsInTheMenuSchemeAndSizesSeparatorsHalfAMenuRow()
        {
            SkinColors colors = UsePinkScheme();
            var menu = new Sony.RaldaVo.Skins.ContextMenu();
            MenuItem item = menu.MenuItems.Add("Item");
            item.Checked = true;
            MenuItem separator = menu.MenuItems.Add("-");

            using (Bitmap bmp = new Bitmap(120, 20))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                menu.DrawItem(new DrawItemEventArgs(g, SystemFonts.MenuFont, new Rectangle(0, 0, 120, 20), 0, DrawItemState.None), item);
                AssertColor(colors.MenuBackground, bmp.GetPixel(110, 10));
                menu.DrawItem(new DrawItemEventArgs(g, SystemFonts.MenuFont, new Rectangle(0, 0, 120, 20), 0, DrawItemState.Selected), item);
                AssertColor(colors.Highlight, bmp.GetPixel(110, 10));

                MeasureItemEventArgs e = new MeasureItemEventArgs(g, 1);
                menu.MeasureItem(e, separator);
                Assert.Equal(SystemInformation.MenuHeight / 2, e.ItemHeight);
            }
        }

        [Fact]
        public void ToolBar_ButtonClick_IsRaisedOnTheClickedButtonWithTheToolBarAsSender()
        {
            OnUiThread(() =>
            {
                var bar = new Bar();
                var button = new Sony.RaldaVo.Skins.ToolBarButton();
                bar.Buttons.Add(button);
                object sender = null;
                button.ButtonClick += (s, e) => sender = s;

                bar.Click(button);
                Assert.Same(bar, sender);
            });
        }
    }
}

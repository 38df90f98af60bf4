using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Sony.RaldaVo.VideoEffectsUI.OFXParam;

namespace Sony.RaldaVo.VideoEffectsUI
{
    /// <summary>
    /// Header row of a parameter group, drawn and clicked through IUIGenerator: a triangle that
    /// shows whether the group is expanded, and the group's label. A click toggles the group.
    /// </summary>
    public class GroupHeader : IUIGenerator
    {
        public GroupParamDescriptor Group;
        public RectangleF Bounds;
        /// <summary>0..1, faded by the panel's animator while the mouse is over the header.</summary>
        public float HoverLevel = 0;
        public Font Font;
        public delegate void ToggledDelegate(GroupHeader sender);
        public event ToggledDelegate Toggled;
        private Animate m_Animator;

        public GroupHeader(GroupParamDescriptor group, Font font, Animate animator)
        {
            Group = group;
            Font = font;
            m_Animator = animator;
        }

        public void Draw(Graphics g, RectangleF bounds, Animate animator)
        {
            Bounds = bounds;
            int a = (int)(60 * Utilities.Limit(HoverLevel, 0f, 1f));
            using (Brush b = new SolidBrush(Color.FromArgb(a, SystemColors.Highlight)))
                g.FillRectangle(b, bounds);
            float s = 8, x = bounds.Left + 4, y = bounds.Top + (bounds.Height - s) / 2;
            PointF[] tri = Group.Expanded
                ? new PointF[] { new PointF(x, y + 1), new PointF(x + s, y + 1), new PointF(x + s / 2, y + s) }
                : new PointF[] { new PointF(x + 1, y), new PointF(x + 1, y + s), new PointF(x + s, y + s / 2) };
            g.FillPolygon(SystemBrushes.ControlText, tri);
            g.DrawString(Group.Label ?? Group.Name, Font, SystemBrushes.ControlText, bounds.Left + 16, bounds.Top + (bounds.Height - Font.Height) / 2);
            g.DrawLine(SystemPens.ControlDark, bounds.Left, bounds.Bottom - 1, bounds.Right, bounds.Bottom - 1);
        }

        public void ResizeTo(Graphics g, RectangleF bounds, Animate animator)
        {
            Bounds = bounds;
        }

        public SizeF GetMinSize()
        {
            return new SizeF(16 + Font.Height * 4, Font.Height + 6);
        }

        public void UpdateUIItemLocations(int offsetx, int offsety)
        {
            Bounds.Offset(offsetx, offsety);
        }

        public void HandleMouseEnter(object sender, Point pt)
        {
            if (m_Animator != null) m_Animator.Start(this, "HoverLevel", 1f, 0.15f); else HoverLevel = 1;
        }

        public void HandleMouseLeave(object sender, Point pt)
        {
            if (m_Animator != null) m_Animator.Start(this, "HoverLevel", 0f, 0.15f); else HoverLevel = 0;
        }

        public void HandleMouseDown(object sender, Point pt)
        {
            if (Bounds.Contains(pt) && Toggled != null)
                Toggled(this);
        }

        public void HandleMouseUp(object sender, Point pt) { }
        public void HandleMouseMove(object sender, Point pt) { }
    }

    /// <summary>
    /// The controls of one effect's parameters, one row each in definition order: a label and
    /// the control for the type (slider, 2D slider or colour wheel, 3D slider, colour swatch with
    /// eyedropper, check box, list, text, button, picture). Rows of hidden parameters and of
    /// collapsed groups are left out of the layout. Edits go out through a ValueChangedEvents
    /// relay to the ParameterUI.
    /// </summary>
    public class ParameterPanel : UserControl, IStylableObject
    {
        public const int DefaultWidth = 320;

        [StyleProperty("label-width")]
        public int LabelWidth = 110;
        [StyleProperty("row-height")]
        public int RowHeight = 24;
        [StyleProperty("row-spacing")]
        public int RowSpacing = 3;

        public class ParamRow
        {
            public ParamDescriptor Desc;
            public Label Label;
            public Control Main;
            public TextBox Text;
            public Control Extra;
            public CheckBox Animate;
            public GroupHeader Header;
            public int Height;
            public bool Visible;
        }

        private ParameterUI m_Owner;
        private List<ParamRow> m_Rows = new List<ParamRow>();
        private Dictionary<string, ParamRow> m_RowsByName = new Dictionary<string, ParamRow>();
        private ValueChangedEvents m_Events = new ValueChangedEvents();
        private StyleManager m_StyleManager = null;
        private Animate m_Animator = new Animate();
        private Label m_Message = new Label();
        private bool m_Ignore = false;
        private GroupHeader m_HoverHeader = null;
        private Size m_PreferredSize = new Size(DefaultWidth, 0);

        public ParameterPanel(ParameterUI owner)
        {
            m_Owner = owner;
            AutoScroll = true;
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            m_Animator.Owner = this;
            m_Message.AutoSize = false;
            m_Message.Visible = false;
            m_Message.ForeColor = Color.DarkRed;
            Controls.Add(m_Message);
            Size = new Size(DefaultWidth, 100);

            m_Events.ValueChangedInt += delegate(String v, int x) { m_Owner.UserChanged(Desc(v), x); };
            m_Events.ValueChangedInt2D += delegate(String v, int x, int y) { m_Owner.UserChanged(Desc(v), x, y); };
            m_Events.ValueChangedInt3D += delegate(String v, int x, int y, int z) { m_Owner.UserChanged(Desc(v), x, y, z); };
            m_Events.ValueChangedDouble += delegate(String v, double x) { m_Owner.UserChanged(Desc(v), x); };
            m_Events.ValueChangedDouble2D += delegate(String v, double x, double y) { m_Owner.UserChanged(Desc(v), x, y); };
            m_Events.ValueChangedDouble3D += delegate(String v, double x, double y, double z) { m_Owner.UserChanged(Desc(v), x, y, z); };
            m_Events.ValueChangedColor += delegate(String v, double r, double g, double b, double a) { m_Owner.UserChanged(Desc(v), r, g, b, a); };
            m_Events.ValueChangedBool += delegate(String v, bool x) { m_Owner.UserChanged(Desc(v), x ? 1 : 0); };
            m_Events.ValueChangedEnum += delegate(String v, int ix, String s) { m_Owner.UserChanged(Desc(v), ix); };
            m_Events.ValueChangedString += delegate(String v, String s) { m_Owner.UserChangedString(Desc(v), s); };
            m_Events.ParameterGotFocus += delegate(String v) { m_Owner.UserActivated(Desc(v)); };
            m_Events.GetHostImage += delegate(String v, String host) { m_Owner.UserRequestedHostImage(Desc(v), host); };
        }

        private ParamDescriptor Desc(string name)
        {
            return m_Owner.Params.getParamDescriptor(name);
        }

        public int RowCount { get { return m_Rows.Count; } }
        public Size PreferredPanelSize { get { return m_PreferredSize; } }
        public ValueChangedEvents Events { get { return m_Events; } }

        /// <summary>
        /// The row of a parameter, or null.
        /// </summary>
        public ParamRow GetRow(string name)
        {
            ParamRow row;
            return m_RowsByName.TryGetValue(name, out row) ? row : null;
        }

        #region Style

        public string ComponentName { get { return "parameterpanel"; } }

        public void SetStyle(StyleInfo style)
        {
            StyleManager.ApplyStyleToObject(style, this);
        }

        public void UpdateStyle(StyleManager manager)
        {
            if (manager == null)
                return;
            m_StyleManager = manager;
            SetStyle(manager.GetStyle(null, ComponentName));
            foreach (ParamRow row in m_Rows)
                StyleRow(row);
        }

        private void StyleRow(ParamRow row)
        {
            if (m_StyleManager == null)
                return;
            Control c = row.Main;
            if (c is Slider) ((Slider)c).UpdateStyle(m_StyleManager);
            else if (c is Slider2D) ((Slider2D)c).UpdateStyle(m_StyleManager);
            else if (c is Slider3D) ((Slider3D)c).UpdateStyle(m_StyleManager);
            else if (c is ColorWheel) ((ColorWheel)c).UpdateStyle(m_StyleManager);
            else if (c is ColorSwatchDropDown) ((ColorSwatchDropDown)c).UpdateStyle(m_StyleManager);
            else if (c is Button) ((Button)c).UpdateStyle(m_StyleManager);
            if (row.Extra is Button) ((Button)row.Extra).UpdateStyle(m_StyleManager);
        }

        #endregion

        #region Building

        /// <summary>
        /// Creates the rows for the parameters defined so far.
        /// </summary>
        public void BuildRows()
        {
            SuspendLayout();
            foreach (ParamRow row in m_Rows)
                foreach (Control c in new Control[] { row.Label, row.Main, row.Text, row.Extra, row.Animate })
                    if (c != null) { Controls.Remove(c); c.Dispose(); }
            m_Rows.Clear();
            m_RowsByName.Clear();
            foreach (ParamDescriptor d in m_Owner.Params.Params)
            {
                ParamRow row = CreateRow(d);
                m_Rows.Add(row);
                m_RowsByName[d.Name] = row;
                foreach (Control c in new Control[] { row.Label, row.Main, row.Text, row.Extra, row.Animate })
                    if (c != null) Controls.Add(c);
                StyleRow(row);
                UpdateMetadata(d);
                UpdateValue(d.Name);
                UpdateParamState(d.Name);
            }
            ResumeLayout(false);
            UpdateMessage();
        }

        private ParamRow CreateRow(ParamDescriptor d)
        {
            ParamRow row = new ParamRow();
            row.Desc = d;
            row.Height = RowHeight;
            string name = d.Name;

            if (d is GroupParamDescriptor)
            {
                row.Header = new GroupHeader((GroupParamDescriptor)d, Font, m_Animator);
                row.Header.Toggled += delegate(GroupHeader h) { m_Owner.UserToggledGroup(h.Group); };
                return row;
            }
            if (d is PageParamDescriptor)
            {
                row.Height = 0;
                return row;
            }

            row.Label = new Label();
            row.Label.AutoEllipsis = true;
            row.Label.TextAlign = ContentAlignment.MiddleLeft;

            if (d is IntParamDescriptor || d is DoubleParamDescriptor)
            {
                Slider s = new Slider();
                s.ID = "param";
                row.Main = s;
                row.Text = new TextBox();
                s.AttachedTextBox = row.Text;
                bool isInt = d is IntParamDescriptor;
                if (isInt) s.SetIntegerMode();
                s.ValueChanged += delegate(object from, double v)
                {
                    if (m_Ignore) return;
                    if (isInt) m_Events.TriggerValueChangedInt(name, (int)Math.Round(v));
                    else m_Events.TriggerValueChangedDouble(name, v);
                };
                s.MouseDoubleClick += delegate(object sender, MouseEventArgs e) { s.Value = s.DefaultValue; };
            }
            else if (d is Double2DParamDescriptor && (((Double2DParamDescriptor)d).DoubleType == DoubleTypeEnum.Chrominance || ((Double2DParamDescriptor)d).DoubleType == DoubleTypeEnum.Polar))
            {
                ColorWheel w = new ColorWheel();
                w.ID = "colorwheel";
                row.Main = w;
                row.Text = new TextBox();
                w.AttachedTextBox = row.Text;
                row.Height = w.Height;
                w.ValueChangedDoubles += delegate(object from, double angle, double mag)
                {
                    if (!m_Ignore) m_Events.TriggerValueChangedDouble2D(name, angle, mag);
                };
            }
            else if (d is Int2DParamDescriptor || d is Double2DParamDescriptor)
            {
                Slider2D s = new Slider2D();
                s.ID = "param";
                s.Size = new Size(140, 140);
                row.Main = s;
                row.Text = new TextBox();
                s.AttachedTextBox = row.Text;
                row.Height = s.Height;
                bool isInt = d is Int2DParamDescriptor;
                if (isInt) s.SetIntegerMode();
                s.ValueChanged += delegate(object from, double x, double y)
                {
                    if (m_Ignore) return;
                    if (isInt) m_Events.TriggerValueChangedInt2D(name, (int)Math.Round(x), (int)Math.Round(y));
                    else m_Events.TriggerValueChangedDouble2D(name, x, y);
                };
            }
            else if (d is Int3DParamDescriptor || d is Double3DParamDescriptor)
            {
                Slider3D s = new Slider3D();
                s.ID = "param";
                row.Main = s;
                row.Text = new TextBox();
                s.AttachedTextBox = row.Text;
                row.Height = s.Height;
                bool isInt = d is Int3DParamDescriptor;
                if (isInt) s.SetIntegerMode();
                s.ValueChanged += delegate(object from, double x, double y, double z)
                {
                    if (m_Ignore) return;
                    if (isInt) m_Events.TriggerValueChangedInt3D(name, (int)Math.Round(x), (int)Math.Round(y), (int)Math.Round(z));
                    else m_Events.TriggerValueChangedDouble3D(name, x, y, z);
                };
            }
            else if (d is RGBAParamDescriptor || d is RGBParamDescriptor)
            {
                ColorSwatchDropDown sw = new ColorSwatchDropDown();
                sw.ID = "param";
                sw.ShowAlpha = d is RGBAParamDescriptor;
                row.Main = sw;
                sw.ValueChanged += delegate(object from, ColorValue c)
                {
                    if (!m_Ignore) m_Events.TriggerValueChangedColor(name, c.R, c.G, c.B, c.A);
                };
                Button pick = new Button();
                pick.ID = "poseyedropper";
                pick.Text = "Pick";
                pick.Size = new Size(40, RowHeight - 2);
                pick.Click += delegate(object sender, EventArgs e)
                {
                    ScreenEyedropper dropper = new ScreenEyedropper();
                    dropper.ColorPicked += delegate(ScreenEyedropper from, Color c)
                    {
                        ColorValue cv = new ColorValue(c.R / 255.0, c.G / 255.0, c.B / 255.0, sw.Value.A);
                        sw.Value = cv;
                        m_Events.TriggerValueChangedColor(name, cv.R, cv.G, cv.B, cv.A);
                    };
                    dropper.Show();
                };
                row.Extra = pick;
            }
            else if (d is BooleanParamDescriptor)
            {
                CheckBox cb = new CheckBox();
                row.Main = cb;
                cb.CheckedChanged += delegate(object sender, EventArgs e)
                {
                    if (!m_Ignore) m_Events.TriggerValueChangedBool(name, cb.Checked);
                };
            }
            else if (d is ChoiceParamDescriptor)
            {
                ComboBox combo = new ComboBox();
                combo.DropDownStyle = ComboBoxStyle.DropDownList;
                row.Main = combo;
                combo.SelectedIndexChanged += delegate(object sender, EventArgs e)
                {
                    if (!m_Ignore) m_Events.TriggerValueChangedEnum(name, combo.SelectedIndex, (string)combo.SelectedItem);
                };
            }
            else if (d is StringParamDescriptor)
            {
                StringParamDescriptor sd = (StringParamDescriptor)d;
                if (sd.StringType == StringTypeEnum.Label)
                {
                    row.Main = new Label();
                }
                else
                {
                    TextBox tb = new TextBox();
                    if (sd.StringType == StringTypeEnum.MultiLine || sd.StringType == StringTypeEnum.RichTextFormat)
                    {
                        tb.Multiline = true;
                        tb.ScrollBars = ScrollBars.Vertical;
                        row.Height = RowHeight * 3;
                    }
                    row.Main = tb;
                    EventHandler commit = delegate(object sender, EventArgs e)
                    {
                        if (!m_Ignore && tb.Modified)
                        {
                            tb.Modified = false;
                            m_Events.TriggerValueChangedString(name, tb.Text);
                        }
                    };
                    tb.LostFocus += commit;
                    tb.KeyDown += delegate(object sender, KeyEventArgs e)
                    {
                        if (e.KeyData == Keys.Return && !tb.Multiline) { commit(sender, e); e.Handled = true; }
                    };
                    if (sd.StringType == StringTypeEnum.FilePath || sd.StringType == StringTypeEnum.DirectoryPath)
                    {
                        Button browse = new Button();
                        browse.ID = "browse";
                        browse.Text = "...";
                        browse.Size = new Size(28, RowHeight - 2);
                        browse.Click += delegate(object sender, EventArgs e)
                        {
                            string path = Browse(sd, tb.Text);
                            if (path != null)
                            {
                                tb.Text = path;
                                m_Events.TriggerValueChangedString(name, path);
                            }
                        };
                        row.Extra = browse;
                    }
                }
            }
            else if (d is PushButtonParamDescriptor)
            {
                Button b = new Button();
                b.ID = "pushbutton";
                row.Main = b;
                b.Click += delegate(object sender, EventArgs e) { m_Owner.UserPressed(d); };
            }
            else if (d is ImageParamDescriptor)
            {
                PictureBox pb = new PictureBox();
                pb.SizeMode = PictureBoxSizeMode.Zoom;
                pb.BorderStyle = BorderStyle.FixedSingle;
                row.Main = pb;
                row.Height = RowHeight * 4;
                Button grab = new Button();
                grab.ID = "grab";
                grab.Text = "Grab";
                grab.Size = new Size(44, RowHeight - 2);
                grab.Click += delegate(object sender, EventArgs e) { m_Events.TriggerGetHostImage(name, "preview"); };
                row.Extra = grab;
            }

            if (row.Main != null)
                row.Main.Enter += delegate(object sender, EventArgs e) { m_Events.TriggerParameterGotFocus(name); };

            if (d is ValueParamDescriptor)
            {
                row.Animate = new CheckBox();
                row.Animate.Appearance = Appearance.Button;
                row.Animate.Text = "A";
                row.Animate.Size = new Size(20, 20);
                row.Animate.CheckedChanged += delegate(object sender, EventArgs e)
                {
                    if (!m_Ignore) m_Owner.UserToggledAnimation(d, row.Animate.Checked);
                };
            }
            return row;
        }

        private static string Browse(StringParamDescriptor sd, string current)
        {
            if (sd.StringType == StringTypeEnum.DirectoryPath)
            {
                using (FolderBrowserDialog fb = new FolderBrowserDialog())
                {
                    fb.SelectedPath = current;
                    return (fb.ShowDialog() == DialogResult.OK) ? fb.SelectedPath : null;
                }
            }
            using (FileDialog fd = sd.FilePathExists ? (FileDialog)new OpenFileDialog() : new SaveFileDialog())
            {
                fd.FileName = current;
                return (fd.ShowDialog() == DialogResult.OK) ? fd.FileName : null;
            }
        }

        #endregion

        #region Updating from the parameters

        /// <summary>
        /// Shows the parameter's stored value in its controls, without reporting it as an edit.
        /// </summary>
        public void UpdateValue(string name)
        {
            ParamRow row = GetRow(name);
            if (row == null || row.Main == null)
                return;
            PropertySet ps = m_Owner.Values;
            ParamDescriptor d = row.Desc;
            bool old = m_Ignore;
            m_Ignore = true;
            try
            {
                if (d is IntParamDescriptor) ((Slider)row.Main).Value = ps.GetInt(name);
                else if (d is DoubleParamDescriptor) ((Slider)row.Main).Value = ps.GetDouble(name);
                else if (row.Main is ColorWheel) { PropertySet.Double2DValue v = ps.GetDouble2D(name); ((ColorWheel)row.Main).SetValueAM(v.X, v.Y); }
                else if (d is Int2DParamDescriptor) { PropertySet.Int2DValue v = ps.GetInt2D(name); ((Slider2D)row.Main).ValueX = v.X; ((Slider2D)row.Main).ValueY = v.Y; }
                else if (d is Double2DParamDescriptor) { PropertySet.Double2DValue v = ps.GetDouble2D(name); ((Slider2D)row.Main).ValueX = v.X; ((Slider2D)row.Main).ValueY = v.Y; }
                else if (d is Int3DParamDescriptor) { PropertySet.Int3DValue v = ps.GetInt3D(name); ((Slider3D)row.Main).SetValue(v.X, v.Y, v.Z); }
                else if (d is Double3DParamDescriptor) { PropertySet.Double3DValue v = ps.GetDouble3D(name); ((Slider3D)row.Main).SetValue(v.X, v.Y, v.Z); }
                else if (row.Main is ColorSwatchDropDown) { PropertySet.ColorValue v = ps.GetColor(name); ((ColorSwatchDropDown)row.Main).Value = new ColorValue(v.R, v.G, v.B, v.A); }
                else if (d is BooleanParamDescriptor) ((CheckBox)row.Main).Checked = ps.GetBool(name);
                else if (d is ChoiceParamDescriptor)
                {
                    ComboBox combo = (ComboBox)row.Main;
                    int ix = ps.GetEnumIdx(name);
                    combo.SelectedIndex = (ix >= 0 && ix < combo.Items.Count) ? ix : -1;
                }
                else if (d is StringParamDescriptor)
                {
                    row.Main.Text = ps.GetString(name) ?? "";
                    if (row.Main is TextBox) ((TextBox)row.Main).Modified = false;
                }
                else if (d is ImageParamDescriptor) ((PictureBox)row.Main).Image = ps.GetImage(name);
            }
            catch (KeyNotFoundException)
            {
                // no value stored yet
            }
            finally
            {
                m_Ignore = old;
            }
        }

        /// <summary>
        /// Applies ranges, defaults, options, digits and subtypes of a parameter to its controls.
        /// </summary>
        public void UpdateMetadata(ParamDescriptor d)
        {
            ParamRow row = GetRow(d.Name);
            if (row == null)
                return;
            bool old = m_Ignore;
            m_Ignore = true;
            if (d is IntParamDescriptor)
            {
                IntParamDescriptor i = (IntParamDescriptor)d;
                Slider s = (Slider)row.Main;
                s.SetRange(i.RangeMin, i.RangeMax);
                s.SetDisplayRange(i.DisplayRangeMin, i.DisplayRangeMax);
                s.DefaultValue = i.Default;
            }
            else if (d is DoubleParamDescriptor)
            {
                DoubleParamDescriptor dd = (DoubleParamDescriptor)d;
                Slider s = (Slider)row.Main;
                s.SetRange(dd.RangeMin, dd.RangeMax);
                s.SetDisplayRange(dd.DisplayRangeMin, dd.DisplayRangeMax);
                s.DefaultValue = dd.Default;
                s.SmallChange = dd.Increment;
                s.Digits = dd.Digits;
            }
            else if (row.Main is ColorWheel)
            {
                Double2DParamDescriptor dd = (Double2DParamDescriptor)d;
                ((ColorWheel)row.Main).WheelColorLevel = (float)dd.ColorWheelLevel;
                ((ColorWheel)row.Main).SetDefault(dd.DefaultX, dd.DefaultY);
            }
            else if (d is Double2DParamDescriptor)
            {
                Double2DParamDescriptor dd = (Double2DParamDescriptor)d;
                Slider2D s = (Slider2D)row.Main;
                s.SetRange(dd.RangeMinX, dd.RangeMinY, dd.RangeMaxX, dd.RangeMaxY);
                s.SetDisplayRange(dd.DisplayRangeMinX, dd.DisplayRangeMinY, dd.DisplayRangeMaxX, dd.DisplayRangeMaxY);
                s.SmallChangeX = s.SmallChangeY = dd.Increment;
            }
            else if (d is Int2DParamDescriptor)
            {
                Int2DParamDescriptor i = (Int2DParamDescriptor)d;
                Slider2D s = (Slider2D)row.Main;
                s.SetRange(i.RangeMinX, i.RangeMinY, i.RangeMaxX, i.RangeMaxY);
                s.SetDisplayRange(i.DisplayRangeMinX, i.DisplayRangeMinY, i.DisplayRangeMaxX, i.DisplayRangeMaxY);
            }
            else if (d is Double3DParamDescriptor)
            {
                Double3DParamDescriptor dd = (Double3DParamDescriptor)d;
                Slider3D s = (Slider3D)row.Main;
                s.SetRange(dd.RangeMinX, dd.RangeMinY, dd.RangeMinZ, dd.RangeMaxX, dd.RangeMaxY, dd.RangeMaxZ);
                s.SetDisplayRange(dd.DisplayRangeMinX, dd.DisplayRangeMinY, dd.DisplayRangeMinZ, dd.DisplayRangeMaxX, dd.DisplayRangeMaxY, dd.DisplayRangeMaxZ);
                s.SetIncrement(dd.Increment);
                s.SetDefault(dd.DefaultX, dd.DefaultY, dd.DefaultZ);
                s.Digits = dd.Digits;
            }
            else if (d is Int3DParamDescriptor)
            {
                Int3DParamDescriptor i = (Int3DParamDescriptor)d;
                Slider3D s = (Slider3D)row.Main;
                s.SetRange(i.RangeMinX, i.RangeMinY, i.RangeMinZ, i.RangeMaxX, i.RangeMaxY, i.RangeMaxZ);
                s.SetDisplayRange(i.DisplayRangeMinX, i.DisplayRangeMinY, i.DisplayRangeMinZ, i.DisplayRangeMaxX, i.DisplayRangeMaxY, i.DisplayRangeMaxZ);
                s.SetDefault(i.DefaultX, i.DefaultY, i.DefaultZ);
            }
            else if (d is RGBAParamDescriptor)
                ((ColorSwatchDropDown)row.Main).ColorSpace = (((RGBAParamDescriptor)d).UIColorSpace == ColorSpace.Unknown) ? ColorSpace.HSVA : ((RGBAParamDescriptor)d).UIColorSpace;
            else if (d is RGBParamDescriptor)
                ((ColorSwatchDropDown)row.Main).ColorSpace = (((RGBParamDescriptor)d).UIColorSpace == ColorSpace.Unknown) ? ColorSpace.HSVA : ((RGBParamDescriptor)d).UIColorSpace;
            else if (d is ChoiceParamDescriptor)
            {
                ComboBox combo = (ComboBox)row.Main;
                combo.Items.Clear();
                foreach (string o in ((ChoiceParamDescriptor)d).Options)
                    combo.Items.Add(o);
            }
            else if (d is ImageParamDescriptor && row.Extra != null)
                row.Extra.Visible = !((ImageParamDescriptor)d).HideGrabControls;
            m_Ignore = old;
            if (d is ChoiceParamDescriptor)
                UpdateValue(d.Name);
            UpdateLabel(row);
        }

        public void UpdateParamState(string name)
        {
            ParamRow row = GetRow(name);
            if (row == null)
                return;
            foreach (Control c in new Control[] { row.Label, row.Main, row.Text, row.Extra, row.Animate })
                if (c != null) c.Enabled = row.Desc.Enabled;
            if (row.Animate != null)
            {
                bool old = m_Ignore;
                m_Ignore = true;
                row.Animate.Checked = row.Desc.IsAnimated;
                m_Ignore = old;
            }
        }

        private void UpdateLabel(ParamRow row)
        {
            string label = row.Desc.Label ?? row.Desc.Name;
            if (row.Desc is BooleanParamDescriptor)
            {
                row.Main.Text = label;
                row.Label.Text = "";
            }
            else if (row.Desc is PushButtonParamDescriptor)
            {
                row.Main.Text = label;
                row.Label.Text = "";
            }
            else if (row.Label != null)
                row.Label.Text = label;
            row.Desc.LabelDirty = false;
        }

        public void UpdateLabels()
        {
            foreach (ParamRow row in m_Rows)
                if (row.Label != null)
                    UpdateLabel(row);
            Invalidate();
        }

        public void UpdateMessage()
        {
            string msg = m_Owner.PersistentMessage;
            m_Message.Text = msg ?? "";
            m_Message.Visible = !String.IsNullOrEmpty(msg) && m_Owner.PersistentMessageType != (int)PersistentMessageType.None;
            LayoutRows();
        }

        #endregion

        #region Layout

        private bool IsShown(ParamDescriptor d)
        {
            if (d.IsSecret || d is PageParamDescriptor)
                return false;
            for (GroupParamDescriptor g = d.Parent; g != null; g = g.Parent)
                if (!g.Expanded || g.IsSecret)
                    return false;
            return true;
        }

        /// <summary>
        /// Places the rows of the shown parameters top to bottom and reports the new size to the
        /// owner when it changed.
        /// </summary>
        public void LayoutRows()
        {
            int width = Math.Max(200, ClientSize.Width);
            int y = RowSpacing - VerticalScroll.Value;
            if (m_Message.Visible)
            {
                m_Message.Bounds = new Rectangle(4, y, width - 8, RowHeight);
                y += RowHeight + RowSpacing;
            }
            foreach (ParamRow row in m_Rows)
            {
                row.Visible = IsShown(row.Desc);
                // whether the row shows its toggle and extra control: Control.Visible reads false
                // until the panel's form is shown, so the layout below tests these instead
                bool animate = row.Animate != null && m_Owner.ShowAnimationToggles && ((ValueParamDescriptor)row.Desc).Animates;
                bool extra = row.Extra != null && !(row.Desc is ImageParamDescriptor && ((ImageParamDescriptor)row.Desc).HideGrabControls);
                foreach (Control c in new Control[] { row.Label, row.Main, row.Text, row.Extra, row.Animate })
                    if (c != null) c.Visible = row.Visible && (c == row.Animate ? animate : (c != row.Extra || extra));
                if (!row.Visible)
                    continue;
                int indent = 4;
                for (GroupParamDescriptor g = row.Desc.Parent; g != null; g = g.Parent)
                    indent += 12;
                if (row.Header != null)
                {
                    row.Header.ResizeTo(null, new RectangleF(indent, y, width - indent - 4, RowHeight), m_Animator);
                    y += RowHeight + RowSpacing;
                    continue;
                }
                int x = indent;
                if (animate)
                {
                    row.Animate.Location = new Point(x, y + (RowHeight - row.Animate.Height) / 2);
                    x += row.Animate.Width + 2;
                }
                if (row.Label != null)
                    row.Label.Bounds = new Rectangle(x, y, Math.Max(10, LabelWidth - x), RowHeight);
                int left = LabelWidth + 4, right = width - 4;
                if (extra)
                {
                    right -= row.Extra.Width + 2;
                    row.Extra.Location = new Point(right + 2, y + 1);
                }
                int h = row.Height;
                if (row.Text != null)
                {
                    if (row.Main is Slider)
                    {
                        row.Text.Bounds = new Rectangle(right - 56, y, 56, RowHeight);
                        right -= 60;
                    }
                    else
                    {
                        row.Text.Bounds = new Rectangle(left, y + h + 2, right - left, RowHeight);
                        h += RowHeight + 2;
                    }
                }
                if (row.Main != null)
                {
                    if (row.Main is Slider2D || row.Main is Slider3D || row.Main is ColorWheel)
                        row.Main.Location = new Point(left, y);
                    else
                        row.Main.Bounds = new Rectangle(left, y, Math.Max(10, right - left), row.Height);
                }
                y += h + RowSpacing;
            }
            Size preferred = new Size(DefaultWidth, y + VerticalScroll.Value);
            Invalidate();
            if (preferred != m_PreferredSize)
            {
                m_PreferredSize = preferred;
                if (Dock == DockStyle.None && Parent == null)
                    Size = preferred;
                m_Owner.PanelSizeChanged(preferred);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (m_Rows.Count > 0)
                LayoutRows();
        }

        #endregion

        #region Group headers

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            foreach (ParamRow row in m_Rows)
                if (row.Header != null && row.Visible)
                    row.Header.Draw(e.Graphics, row.Header.Bounds, m_Animator);
        }

        private GroupHeader HeaderAt(Point pt)
        {
            foreach (ParamRow row in m_Rows)
                if (row.Header != null && row.Visible && row.Header.Bounds.Contains(pt))
                    return row.Header;
            return null;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            GroupHeader h = HeaderAt(e.Location);
            if (h != null)
                h.HandleMouseDown(this, e.Location);
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            GroupHeader h = HeaderAt(e.Location);
            if (h != null)
                h.HandleMouseUp(this, e.Location);
            base.OnMouseUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            GroupHeader h = HeaderAt(e.Location);
            if (h != m_HoverHeader)
            {
                if (m_HoverHeader != null) m_HoverHeader.HandleMouseLeave(this, e.Location);
                if (h != null) h.HandleMouseEnter(this, e.Location);
                m_HoverHeader = h;
            }
            if (h != null)
                h.HandleMouseMove(this, e.Location);
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            if (m_HoverHeader != null)
            {
                m_HoverHeader.HandleMouseLeave(this, Point.Empty);
                m_HoverHeader = null;
            }
            base.OnMouseLeave(e);
        }

        #endregion
    }
}

// Stand-in for the commercial WinForms grid/tools library used by part 015; own code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Grid
{
    /// <summary>
    /// The appearance and behaviour of a cell. A value not set here comes from the style's base style
    /// (BaseStyle, else the cell's default base style: "Column Header", "Row Header" or "Standard"),
    /// and in the end from the grid's TableStyle and built-in defaults.
    /// A style handed out by the grid for a cell (grid[row, col]) writes changes back to the cell.
    /// </summary>
    [Serializable]
    public class GridStyleInfo
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        [NonSerialized] internal GridModel model;
        internal string implicitBase;
        [NonSerialized] internal Action<GridStyleInfo, string> changed;
        internal int suppressChanged;

        public GridStyleInfo()
        {
        }

        public GridStyleInfo(GridStyleInfo style)
        {
            if (style != null)
                CopyFrom(style);
        }

        internal bool HasValue(string key)
        {
            object v;
            if (!values.TryGetValue(key, out v))
                return false;
            GridSubObject sub = v as GridSubObject;
            return sub == null || sub.IsChanged;
        }

        internal GridStyleInfo Fallback
        {
            get
            {
                if (model == null)
                    return null;
                object name;
                string baseName = values.TryGetValue("BaseStyle", out name) ? (string)name : implicitBase;
                if (baseName == null)
                    return this == model.TableStyle ? null : model.TableStyle;
                GridBaseStyle b = model.BaseStylesMap.Lookup(baseName);
                if (b == null || b.StyleInfo == this)
                    return this == model.TableStyle ? null : model.TableStyle;
                return b.StyleInfo;
            }
        }

        internal object Get(string key, object dflt)
        {
            GridStyleInfo s = this;
            for (int depth = 0; s != null && depth < 16; depth++)
            {
                object v;
                if (s.values.TryGetValue(key, out v) && !(v is GridSubObject))
                    return v;
                s = s.Fallback;
            }
            return dflt;
        }

        internal void Set(string key, object value)
        {
            values[key] = value;
            OnChanged(key);
        }

        internal void OnChanged(string key)
        {
            if (changed != null && suppressChanged == 0)
                changed(this, key);
        }

        internal T Sub<T>(string key) where T : GridSubObject, new()
        {
            object v;
            if (!values.TryGetValue(key, out v))
            {
                T t = new T();
                t.owner = this;
                t.key = key;
                values[key] = t;
                return t;
            }
            return (T)v;
        }

        /// <summary>The same sub-object of the style this one falls back to.</summary>
        internal GridSubObject SubFallback(string key)
        {
            GridStyleInfo f = Fallback;
            for (int depth = 0; f != null && depth < 16; depth++)
            {
                object v;
                if (f.values.TryGetValue(key, out v))
                    return (GridSubObject)v;
                f = f.Fallback;
            }
            return null;
        }

        internal object GetRaw(string key)
        {
            object v;
            values.TryGetValue(key, out v);
            return v;
        }

        internal void SetRaw(string key, object v)
        {
            GridSubObject sub = v as GridSubObject;
            if (sub != null)
            {
                GridSubObject copy = sub.CloneFor(this);
                values[key] = copy;
            }
            else
                values[key] = v;
        }

        internal IEnumerable<string> Keys
        {
            get { return new List<string>(values.Keys); }
        }

        /// <summary>Copies the values set in style over this style's values.</summary>
        public void CopyFrom(GridStyleInfo style)
        {
            suppressChanged++;
            try
            {
                foreach (KeyValuePair<string, object> kv in style.values)
                {
                    GridSubObject sub = kv.Value as GridSubObject;
                    if (sub != null && !sub.IsChanged)
                        continue;
                    SetRaw(kv.Key, kv.Value);
                }
                if (implicitBase == null)
                    implicitBase = style.implicitBase;
                if (model == null)
                    model = style.model;
            }
            finally
            {
                suppressChanged--;
            }
        }

        // ---- plain values ----

        public string BaseStyle
        {
            get { object v; return values.TryGetValue("BaseStyle", out v) ? (string)v : implicitBase; }
            set { Set("BaseStyle", value); }
        }

        public object CellValue
        {
            get { return Get("CellValue", null); }
            set { Set("CellValue", value); }
        }

        internal string Format
        {
            get { return (string)Get("Format", string.Empty); }
            set { Set("Format", value); }
        }

        /// <summary>The cell value as text; setting it sets the cell value.</summary>
        public string Text
        {
            get
            {
                object v = CellValue;
                if (v == null || v is DBNull)
                    return string.Empty;
                string fmt = Format;
                IFormattable f = v as IFormattable;
                if (f != null && !string.IsNullOrEmpty(fmt))
                    return f.ToString(fmt, null);
                return v.ToString();
            }
            set { Set("CellValue", value); }
        }

        public string CellType
        {
            get { return (string)Get("CellType", "TextBox"); }
            set { Set("CellType", value); }
        }

        public bool ReadOnly
        {
            get { return (bool)Get("ReadOnly", false); }
            set { Set("ReadOnly", value); }
        }

        internal bool Enabled
        {
            get { return (bool)Get("Enabled", true); }
            set { Set("Enabled", value); }
        }

        public object Tag
        {
            get { return Get("Tag", null); }
            set { Set("Tag", value); }
        }

        public string CellTipText
        {
            get { return (string)Get("CellTipText", string.Empty); }
            set { Set("CellTipText", value); }
        }

        public Color TextColor
        {
            get { return (Color)Get("TextColor", SystemColors.WindowText); }
            set { Set("TextColor", value); }
        }

        public bool HasTextColor
        {
            get
            {
                for (GridStyleInfo s = this; s != null; s = s.Fallback)
                {
                    if (s.HasValue("TextColor"))
                        return true;
                    if (s == s.Fallback)
                        break;
                }
                return false;
            }
        }

        public Color BackColor
        {
            get
            {
                object v = Get("BackColor", null);
                if (v != null)
                    return (Color)v;
                Syncfusion.Drawing.BrushInfo bi = Get("Interior", null) as Syncfusion.Drawing.BrushInfo;
                return bi != null ? bi.ForeColor : SystemColors.Window;
            }
            set { Set("BackColor", value); }
        }

        internal Syncfusion.Drawing.BrushInfo Interior
        {
            get
            {
                object v = Get("Interior", null);
                return v != null ? (Syncfusion.Drawing.BrushInfo)v : new Syncfusion.Drawing.BrushInfo(BackColor);
            }
            set { Set("Interior", value); }
        }

        public GridHorizontalAlignment HorizontalAlignment
        {
            get { return (GridHorizontalAlignment)Get("HorizontalAlignment", GridHorizontalAlignment.Left); }
            set { Set("HorizontalAlignment", value); }
        }

        public GridVerticalAlignment VerticalAlignment
        {
            get { return (GridVerticalAlignment)Get("VerticalAlignment", GridVerticalAlignment.Top); }
            set { Set("VerticalAlignment", value); }
        }

        public GridTextAlign TextAlign
        {
            get { return (GridTextAlign)Get("TextAlign", GridTextAlign.Default); }
            set { Set("TextAlign", value); }
        }

        public bool WrapText
        {
            get { return (bool)Get("WrapText", true); }
            set { Set("WrapText", value); }
        }

        public StringTrimming Trimming
        {
            get { return (StringTrimming)Get("Trimming", StringTrimming.None); }
            set { Set("Trimming", value); }
        }

        public bool Clickable
        {
            get { return (bool)Get("Clickable", true); }
            set { Set("Clickable", value); }
        }

        public GridShowButtons ShowButtons
        {
            get { return (GridShowButtons)Get("ShowButtons", GridShowButtons.Hide); }
            set { Set("ShowButtons", value); }
        }

        public bool Themed
        {
            get { return (bool)Get("Themed", true); }
            set { Set("Themed", value); }
        }

        public int ImageIndex
        {
            get { return (int)Get("ImageIndex", -1); }
            set { Set("ImageIndex", value); }
        }

        public ImageList ImageList
        {
            get { return (ImageList)Get("ImageList", null); }
            set { Set("ImageList", value); }
        }

        public GridImageSizeMode ImageSizeMode
        {
            get { return (GridImageSizeMode)Get("ImageSizeMode", GridImageSizeMode.Normal); }
            set { Set("ImageSizeMode", value); }
        }

        // ---- sub-objects, changed in place ----

        public GridFontInfo Font
        {
            get { return Sub<GridFontInfo>("Font"); }
            set { SetRaw("Font", value); OnChanged("Font"); }
        }

        public GridBordersInfo Borders
        {
            get { return Sub<GridBordersInfo>("Borders"); }
            set { SetRaw("Borders", value); OnChanged("Borders"); }
        }

        public GridMarginsInfo TextMargins
        {
            get { return Sub<GridMarginsInfo>("TextMargins"); }
            set { SetRaw("TextMargins", value); OnChanged("TextMargins"); }
        }

        public GridProgressBarInfo ProgressBar
        {
            get { return Sub<GridProgressBarInfo>("ProgressBar"); }
            set { SetRaw("ProgressBar", value); OnChanged("ProgressBar"); }
        }

        /// <summary>The text alignment as a StringFormat.</summary>
        internal StringFormat StringFormat
        {
            get
            {
                StringFormat f = new StringFormat();
                GridHorizontalAlignment h = HorizontalAlignment;
                if (TextAlign == GridTextAlign.Left) h = GridHorizontalAlignment.Left;
                else if (TextAlign == GridTextAlign.Right) h = GridHorizontalAlignment.Right;
                f.Alignment = h == GridHorizontalAlignment.Center ? StringAlignment.Center : h == GridHorizontalAlignment.Right ? StringAlignment.Far : StringAlignment.Near;
                GridVerticalAlignment v = VerticalAlignment;
                f.LineAlignment = v == GridVerticalAlignment.Middle ? StringAlignment.Center : v == GridVerticalAlignment.Bottom ? StringAlignment.Far : StringAlignment.Near;
                f.Trimming = Trimming;
                if (!WrapText)
                    f.FormatFlags |= StringFormatFlags.NoWrap;
                return f;
            }
        }
    }

    /// <summary>A part of a style (font, borders, margins...) whose unset values come from the base style.</summary>
    [Serializable]
    public abstract class GridSubObject
    {
        [NonSerialized] internal GridStyleInfo owner;
        internal string key;
        protected Dictionary<string, object> values = new Dictionary<string, object>();

        internal bool IsChanged { get { return values.Count > 0; } }

        protected object GetValue(string name, object dflt)
        {
            object v;
            if (values.TryGetValue(name, out v))
                return v;
            if (owner != null)
            {
                GridSubObject f = owner.SubFallback(key);
                if (f != null && f != this)
                    return f.GetValue(name, dflt);
            }
            return dflt;
        }

        protected void SetValue(string name, object value)
        {
            values[name] = value;
            if (owner != null)
                owner.OnChanged(key);
        }

        internal GridSubObject CloneFor(GridStyleInfo newOwner)
        {
            GridSubObject copy = (GridSubObject)MemberwiseClone();
            copy.values = new Dictionary<string, object>(values);
            copy.owner = newOwner;
            return copy;
        }
    }

    [Serializable]
    public class GridFontInfo : GridSubObject
    {
        [NonSerialized] private Font cached;
        private string cachedKey;

        public bool Bold { get { return (bool)GetValue("Bold", false); } set { SetValue("Bold", value); } }
        public bool Italic { get { return (bool)GetValue("Italic", false); } set { SetValue("Italic", value); } }
        public bool Underline { get { return (bool)GetValue("Underline", false); } set { SetValue("Underline", value); } }
        public bool Strikeout { get { return (bool)GetValue("Strikeout", false); } set { SetValue("Strikeout", value); } }
        public string Facename { get { return (string)GetValue("Facename", Control.DefaultFont.Name); } set { SetValue("Facename", value); } }
        public float Size { get { return (float)GetValue("Size", Control.DefaultFont.Size); } set { SetValue("Size", value); } }

        public FontStyle FontStyle
        {
            get
            {
                FontStyle s = FontStyle.Regular;
                if (Bold) s |= FontStyle.Bold;
                if (Italic) s |= FontStyle.Italic;
                if (Underline) s |= FontStyle.Underline;
                if (Strikeout) s |= FontStyle.Strikeout;
                return s;
            }
        }

        /// <summary>The font as a System.Drawing.Font.</summary>
        public Font GdipFont
        {
            get
            {
                string k = Facename + "|" + Size + "|" + FontStyle;
                if (cached == null || cachedKey != k)
                {
                    try
                    {
                        cached = new Font(Facename, Size, FontStyle);
                    }
                    catch (ArgumentException)
                    {
                        cached = new Font(Control.DefaultFont, FontStyle);
                    }
                    cachedKey = k;
                }
                return cached;
            }
        }
    }

    [Serializable]
    public class GridMarginsInfo : GridSubObject
    {
        public int Left { get { return (int)GetValue("Left", 0); } set { SetValue("Left", value); } }
        public int Top { get { return (int)GetValue("Top", 0); } set { SetValue("Top", value); } }
        public int Right { get { return (int)GetValue("Right", 0); } set { SetValue("Right", value); } }
        public int Bottom { get { return (int)GetValue("Bottom", 0); } set { SetValue("Bottom", value); } }
    }

    /// <summary>One side's border line.</summary>
    [Serializable]
    public class GridBorder
    {
        private readonly GridBorderStyle style;
        private readonly Color color;
        private readonly int weight;

        public GridBorder(GridBorderStyle style)
            : this(style, SystemColors.ControlDark, 1)
        {
        }

        public GridBorder(GridBorderStyle style, Color color)
            : this(style, color, 1)
        {
        }

        public GridBorder(GridBorderStyle style, Color color, int weight)
        {
            this.style = style;
            this.color = color;
            this.weight = weight;
        }

        public GridBorderStyle Style { get { return style; } }
        public Color Color { get { return color; } }
        public int Weight { get { return weight; } }
        public bool IsEmpty { get { return style == GridBorderStyle.None || style == GridBorderStyle.NotSet; } }
    }

    [Serializable]
    public class GridBordersInfo : GridSubObject
    {
        public GridBorder Left { get { return (GridBorder)GetValue("Left", null); } set { SetValue("Left", value); } }
        public GridBorder Top { get { return (GridBorder)GetValue("Top", null); } set { SetValue("Top", value); } }
        public GridBorder Right { get { return (GridBorder)GetValue("Right", null); } set { SetValue("Right", value); } }
        public GridBorder Bottom { get { return (GridBorder)GetValue("Bottom", null); } set { SetValue("Bottom", value); } }
    }

    /// <summary>The look of a progress bar cell ("ProgressBar" cell type).</summary>
    [Serializable]
    public class GridProgressBarInfo : GridSubObject
    {
        public int ProgressValue { get { return (int)GetValue("ProgressValue", 0); } set { SetValue("ProgressValue", value); } }
        public int Minimum { get { return (int)GetValue("Minimum", 0); } set { SetValue("Minimum", value); } }
        public int Maximum { get { return (int)GetValue("Maximum", 100); } set { SetValue("Maximum", value); } }
        public bool TextVisible { get { return (bool)GetValue("TextVisible", false); } set { SetValue("TextVisible", value); } }
        public bool TextShadow { get { return (bool)GetValue("TextShadow", false); } set { SetValue("TextShadow", value); } }
        public Color FontColor { get { return (Color)GetValue("FontColor", SystemColors.WindowText); } set { SetValue("FontColor", value); } }
        public Color ForegroundColor { get { return (Color)GetValue("ForegroundColor", SystemColors.Highlight); } set { SetValue("ForegroundColor", value); } }
        public Color BackgroundColor { get { return (Color)GetValue("BackgroundColor", SystemColors.Window); } set { SetValue("BackgroundColor", value); } }
        public Syncfusion.Windows.Forms.Tools.ProgressBarStyles ProgressStyle { get { return (Syncfusion.Windows.Forms.Tools.ProgressBarStyles)GetValue("ProgressStyle", Syncfusion.Windows.Forms.Tools.ProgressBarStyles.Constant); } set { SetValue("ProgressStyle", value); } }
        public Syncfusion.Windows.Forms.Tools.ProgressBarBackgroundStyles BackgroundStyle { get { return (Syncfusion.Windows.Forms.Tools.ProgressBarBackgroundStyles)GetValue("BackgroundStyle", Syncfusion.Windows.Forms.Tools.ProgressBarBackgroundStyles.None); } set { SetValue("BackgroundStyle", value); } }
    }

    /// <summary>A named style that cells and other styles name as their BaseStyle.</summary>
    [Serializable]
    public class GridBaseStyle
    {
        private string name = string.Empty;
        private GridStyleInfo styleInfo = new GridStyleInfo();

        public GridBaseStyle()
        {
        }

        public GridBaseStyle(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public GridStyleInfo StyleInfo
        {
            get { return styleInfo; }
            set { styleInfo = value; }
        }

    }

    /// <summary>The grid's named base styles.</summary>
    public class GridBaseStylesMap : IEnumerable
    {
        private readonly List<GridBaseStyle> styles = new List<GridBaseStyle>();
        private readonly GridModel model;

        internal GridBaseStylesMap(GridModel model)
        {
            this.model = model;
        }

        internal GridBaseStyle Lookup(string name)
        {
            foreach (GridBaseStyle s in styles)
                if (string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase))
                    return s;
            return null;
        }

        public GridBaseStyle this[string name]
        {
            get
            {
                GridBaseStyle s = Lookup(name);
                if (s == null)
                {
                    s = new GridBaseStyle(name);
                    Add(s);
                }
                return s;
            }
        }

        public int Count { get { return styles.Count; } }

        /// <summary>Adds the style; a style of the same name is replaced.</summary>
        public void Add(GridBaseStyle style)
        {
            GridBaseStyle old = Lookup(style.Name);
            if (old != null)
                styles.Remove(old);
            style.StyleInfo.model = model;
            style.StyleInfo.implicitBase = string.Equals(style.Name, "Standard", StringComparison.OrdinalIgnoreCase) ? null : "Standard";
            styles.Add(style);
            if (model != null)
                model.OnStylesChanged();
        }

        public void AddRange(GridBaseStyle[] range)
        {
            foreach (GridBaseStyle s in range)
                Add(s);
        }

        public bool Contains(string name)
        {
            return Lookup(name) != null;
        }

        public IEnumerator GetEnumerator()
        {
            return styles.GetEnumerator();
        }
    }
}

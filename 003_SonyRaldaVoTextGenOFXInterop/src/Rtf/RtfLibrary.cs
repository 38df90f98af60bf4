using System;
using System.Collections.Generic;
using System.Text;

namespace Sony.RaldaVo.TextGen.OFXInterop.Rtf
{
    // The RTF reader that TextFormat walks: RtfLibrary.ParseRtf turns RTF markup into a tree of
    // groups ({...}), control words (\b, \fs24, \u8364) and text runs. Text keeps the raw bytes
    // (\'hh escapes included) so the reader can decode them with the codepage of the current font.

    /// <summary>
    /// One item of an RTF group: a control word, a text run or a nested group.
    /// </summary>
    public abstract class RtfItem
    {
    }

    public class ControlWord : RtfItem
    {
        public ControlWord(String value)
        {
            Value = value;
        }

        public ControlWord(String value, int parameter)
        {
            Value = value;
            Parameter = parameter;
            ParameterSet = true;
        }

        /// <summary>
        /// The word without its backslash and parameter: "fs" for \fs24, "*" for \*.
        /// </summary>
        public String Value { get; private set; }
        public int Parameter { get; private set; }
        public Boolean ParameterSet { get; private set; }

        public override string ToString()
        {
            return "\\" + Value + (ParameterSet ? Parameter.ToString() : "");
        }
    }

    public class Text : RtfItem
    {
        private List<byte> m_bytes = new List<byte>();

        internal void Append(byte b)
        {
            m_bytes.Add(b);
        }

        /// <summary>
        /// The run decoded with the given codepage (1252 for Western fonts, 932 for Japanese...).
        /// </summary>
        public String GetValue(int codepage)
        {
            Encoding encoding;
            try
            {
                encoding = Encoding.GetEncoding(codepage);
            }
            catch (Exception)
            {
                encoding = Encoding.GetEncoding(1252);
            }
            return encoding.GetString(m_bytes.ToArray());
        }

        public override string ToString()
        {
            return GetValue(1252);
        }
    }

    public class Group : RtfItem
    {
        // Destinations whose content is not document text.
        private static readonly string[] s_destinations =
        {
            "colortbl", "stylesheet", "info", "pict", "object", "header", "headerl", "headerr", "headerf",
            "footer", "footerl", "footerr", "footerf", "footnote", "listtable", "listoverridetable", "rsidtbl"
        };

        private List<RtfItem> m_items = new List<RtfItem>();

        public List<RtfItem> Items
        {
            get { return m_items; }
        }

        private ControlWord FirstWord
        {
            get { return m_items.Count > 0 ? m_items[0] as ControlWord : null; }
        }

        /// <summary>
        /// True for the {\fonttbl ...} group.
        /// </summary>
        public Boolean IsFontTable
        {
            get { return FirstWord != null && FirstWord.Value == "fonttbl"; }
        }

        /// <summary>
        /// True for a group that is not document text: {\* ...} or a known destination such as
        /// {\colortbl ...}.
        /// </summary>
        public Boolean IsOtherDestination
        {
            get
            {
                ControlWord first = FirstWord;
                return first != null && (first.Value == "*" || Array.IndexOf(s_destinations, first.Value) >= 0);
            }
        }
    }

    public class FontInfo
    {
        public String Family { get; set; }
        public int Codepage { get; set; }
    }

    public class FontTable
    {
        private Dictionary<int, FontInfo> m_fonts = new Dictionary<int, FontInfo>();

        public Boolean ContainsFont(int index)
        {
            return m_fonts.ContainsKey(index);
        }

        public FontInfo this[int index]
        {
            get { return m_fonts[index]; }
        }

        /// <summary>
        /// Windows codepage for an RTF \fcharset value.
        /// </summary>
        private static int CodepageFromCharset(int charset)
        {
            switch (charset)
            {
                case 128: return 932;
                case 129: return 949;
                case 130: return 1361;
                case 134: return 936;
                case 136: return 950;
                case 161: return 1253;
                case 162: return 1254;
                case 163: return 1258;
                case 177: return 1255;
                case 178: return 1256;
                case 186: return 1257;
                case 204: return 1251;
                case 222: return 874;
                case 238: return 1250;
                default: return 1252;
            }
        }

        /// <summary>
        /// Reads a {\fonttbl ...} group. Fonts come either each in its own group
        /// ({\f0\fswiss\fcharset0 Arial;}) or one after another (\f0 Arial;\f1 Times;).
        /// </summary>
        public static FontTable FromRtf(Group g)
        {
            FontTable table = new FontTable();
            int index = -1;
            FontInfo font = null;
            StringBuilder name = new StringBuilder();
            AddItems(table, g, ref index, ref font, name);
            Finish(table, index, font, name);
            return table;
        }

        private static void AddItems(FontTable table, Group g, ref int index, ref FontInfo font, StringBuilder name)
        {
            foreach (RtfItem item in g.Items)
            {
                ControlWord cw = item as ControlWord;
                if (cw != null)
                {
                    if (cw.Value == "f" && cw.ParameterSet)
                    {
                        Finish(table, index, font, name);
                        index = cw.Parameter;
                        font = new FontInfo();
                        font.Family = String.Empty;
                        font.Codepage = 1252;
                        name.Length = 0;
                    }
                    else if (font != null && cw.Value == "fcharset" && cw.ParameterSet)
                    {
                        font.Codepage = CodepageFromCharset(cw.Parameter);
                    }
                    else if (font != null && cw.Value == "cpg" && cw.ParameterSet)
                    {
                        font.Codepage = cw.Parameter;
                    }
                }
                else if (item is Group)
                {
                    Group child = (Group)item;
                    if (!child.IsOtherDestination)
                    {
                        AddItems(table, child, ref index, ref font, name);
                    }
                }
                else if (item is Text && font != null)
                {
                    name.Append(((Text)item).GetValue(font.Codepage));
                }
            }
        }

        private static void Finish(FontTable table, int index, FontInfo font, StringBuilder name)
        {
            if (font == null)
                return;
            String family = name.ToString().Trim();
            if (family.EndsWith(";"))
                family = family.Substring(0, family.Length - 1).Trim();
            font.Family = family;
            table.m_fonts[index] = font;
        }
    }

    public static class RtfLibrary
    {
        /// <summary>
        /// Parses RTF markup into its group tree and returns the outermost group ({\rtf1 ...}).
        /// </summary>
        public static Group ParseRtf(String rtf)
        {
            Group root = new Group();
            Stack<Group> groups = new Stack<Group>();
            Group current = root;
            Text text = null;
            int pos = 0;

            while (pos < rtf.Length)
            {
                char c = rtf[pos];
                if (c == '{')
                {
                    Group g = new Group();
                    current.Items.Add(g);
                    groups.Push(current);
                    current = g;
                    text = null;
                    pos++;
                }
                else if (c == '}')
                {
                    if (groups.Count > 0)
                        current = groups.Pop();
                    text = null;
                    pos++;
                }
                else if (c == '\\')
                {
                    pos++;
                    if (pos >= rtf.Length)
                        break;
                    c = rtf[pos];
                    if (Char.IsLetter(c))
                    {
                        int start = pos;
                        while (pos < rtf.Length && Char.IsLetter(rtf[pos]))
                            pos++;
                        String word = rtf.Substring(start, pos - start);

                        int pstart = pos;
                        if (pos < rtf.Length && rtf[pos] == '-')
                            pos++;
                        while (pos < rtf.Length && Char.IsDigit(rtf[pos]))
                            pos++;
                        ControlWord cw;
                        int parameter;
                        if (pos > pstart && Int32.TryParse(rtf.Substring(pstart, pos - pstart), out parameter))
                            cw = new ControlWord(word, parameter);
                        else
                        {
                            pos = pstart;
                            cw = new ControlWord(word);
                        }
                        // A single space ends a control word and belongs to it.
                        if (pos < rtf.Length && rtf[pos] == ' ')
                            pos++;
                        current.Items.Add(cw);
                        text = null;
                    }
                    else if (c == '\'')
                    {
                        // \'hh: one byte in the codepage of the current font
                        int value;
                        if (pos + 2 < rtf.Length && Int32.TryParse(rtf.Substring(pos + 1, 2), System.Globalization.NumberStyles.HexNumber, null, out value))
                        {
                            if (text == null)
                            {
                                text = new Text();
                                current.Items.Add(text);
                            }
                            text.Append((byte)value);
                            pos += 3;
                        }
                        else
                            pos++;
                    }
                    else if (c == '\\' || c == '{' || c == '}')
                    {
                        if (text == null)
                        {
                            text = new Text();
                            current.Items.Add(text);
                        }
                        text.Append((byte)c);
                        pos++;
                    }
                    else if (c == '\r' || c == '\n')
                    {
                        // a backslash before a line break is a paragraph mark
                        current.Items.Add(new ControlWord("par"));
                        text = null;
                        pos++;
                    }
                    else
                    {
                        // other control symbols: \* \~ \- \_ \| \:
                        if (c == '~')
                        {
                            if (text == null)
                            {
                                text = new Text();
                                current.Items.Add(text);
                            }
                            text.Append(0xA0);
                        }
                        else
                        {
                            current.Items.Add(new ControlWord(c.ToString()));
                            text = null;
                        }
                        pos++;
                    }
                }
                else if (c == '\r' || c == '\n')
                {
                    // line breaks in the markup are not text
                    pos++;
                }
                else
                {
                    if (text == null)
                    {
                        text = new Text();
                        current.Items.Add(text);
                    }
                    // Characters above 255 do not occur in RTF markup; a string handed over with
                    // them is kept as ANSI where it can be.
                    foreach (byte b in Encoding.GetEncoding(1252).GetBytes(c.ToString()))
                        text.Append(b);
                    pos++;
                }
            }

            // The document is the one outermost group.
            if (root.Items.Count == 1 && root.Items[0] is Group)
                return (Group)root.Items[0];
            return root;
        }
    }
}

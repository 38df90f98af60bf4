/*
 * Converts a parsed RTF group tree into a Block of Lines of Spans, where each span holds text plus
 * its own snapshot of formatting state. TextFromRtf creates a TextFormat, whose constructor opens
 * the first line, and runs Parse recursively over the groups; it then drops a trailing empty line.
 * Parse changes a single current TextState from control words and saves and restores a copy around
 * each nested group, so formatting set inside a group ends with it. A font table group replaces
 * the table that \f looks up and resets the font from entry 0. PrintBlock renders a Block as
 * indented text.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Sony.RaldaVo.TextGen.OFXInterop.Rtf
{
    public enum TextAlignment
    {
        Centered,
        Justified,
        LeftAligned,
        RightAligned,
        Distributed
    }

    // this represents parsing state and default values

    // when we parse the RTF we will see things like
    // \f5 -> set the font
    // \b -> set bold
    // \i -> set italic
    // \b0 -> remove bold
    // \i0 -> remove italic

    // \f5 means a font table index, so we need to be able to look in the font table

    // \par means we need to start a new line
    // \qc, \qj, \ql, \qr or \qd change the alignment

    // the things that the RTF can contain are 
    // 1) settings (like font family)
    // 2) text (which are just words)
    // 3) other direct ones like \par (for new paragraph) and \u (unicode)


    public class TextState
    {
        public String FontFamily { get; set; }
        public double FontSize { get; set; }
        public Boolean Bold { get; set; }
        public Boolean Italic { get; set; }
        public int Codepage { get; set; }
        public TextAlignment Alignment { get; set; }

        /// <summary>
        /// These defaults hold until a font table or control word changes them; codepage 1252 is
        /// what Text items are decoded with until an \f or a font table supplies another.
        /// </summary>
        public TextState()
        {
            FontFamily = "Tahoma";
            FontSize = 9;
            Bold = false;
            Italic = false;
            Codepage = 1252;
            Alignment = TextAlignment.LeftAligned;
        }

        /// <summary>
        /// Every field is a value type or an immutable string, so this field-by-field copy is fully
        /// independent of ts.
        /// </summary>
        public TextState(TextState ts)
        {
            FontFamily = ts.FontFamily;
            FontSize = ts.FontSize;
            Bold = ts.Bold;
            Italic = ts.Italic;
            Codepage = ts.Codepage;
            Alignment = ts.Alignment;
        }

        public TextState Copy()
        {
            return new TextState(this);
        }
    }

    /// <summary>
    /// A parse state machine: one mutable current state, a stack of saved states, and the Block
    /// being built.
    /// </summary>
    public class TextFormat
    {
        /// <summary>
        /// Control words mutate this object in place, which is why every emitted span and every
        /// pushed state takes a Copy() rather than this reference.
        /// </summary>
        private TextState m_currentstate = new TextState();
        /// <summary>
        /// Stays null until a font table group is parsed, and \f control words are ignored until
        /// then.
        /// </summary>
        private FontTable m_fonttable = null;
        private List<TextState> m_statestack = new List<TextState>();
        private Block m_currentblock = new Block();
        private Line m_currentline = null;
        private int m_charstoeatafterunicode = 1;
        /// <summary>
        /// Pending number of characters to strip from the front of the next Text item; it is reset
        /// to 0 once that item is consumed.
        /// </summary>
        private int m_charstoeatnext = 0;

        public Block Block
        {
            get { return m_currentblock; }
        }


        /// <summary>
        /// Opening the first line here means m_currentline is never null, which Parse relies on
        /// when it adds spans.
        /// </summary>
        public TextFormat()
        {
            NewLine();
        }

        public static Block TextFromRtf(Group g)
        {
            TextFormat tf = new TextFormat();
            tf.Parse(g);

            // remove last empty line if necessary
            if (tf.Block.Count > 1 && tf.Block[tf.Block.Count - 1].Count == 0)
                tf.Block.Lines.RemoveAt(tf.Block.Count - 1);

            return tf.Block;
        }

        private void PushState()
        {
            m_statestack.Add(m_currentstate.Copy());
        }

        /// <summary>
        /// Restores the state saved by the matching PushState and discards changes made inside the
        /// group; Parse only calls the two as a pair around a child group, so the stack is not
        /// empty here.
        /// </summary>
        private void PopState()
        {
            m_currentstate = m_statestack[m_statestack.Count - 1];
            m_statestack.RemoveAt(m_statestack.Count - 1);
        }

        /// <summary>
        /// Closes the current line by appending a "\n" span carrying the current state, so each
        /// finished line ends with a newline span; the constructor's first call has no line yet and
        /// skips that step.
        /// </summary>
        private void NewLine()
        {
            if (m_currentline != null)
            {
                Span line = new Span(); 
                line.Text = "\n";
                line.State = m_currentstate.Copy();
                m_currentline.Add(line);
            }
            m_currentline = new Line();
            m_currentblock.Add(m_currentline);
        }


        /// <summary>
        /// Recursive over child groups; control words not listed in the switch fall through and are
        /// ignored.
        /// </summary>
        public void Parse(Group g)
        {
            foreach (var item in g.Items)
            {
                if (item is ControlWord)
                {
                    ControlWord controlword = item as ControlWord;
                    switch (controlword.Value)
                    {
                        case "par":  // means new line
                            NewLine();
                            break;

                        // \b with no parameter, or any parameter other than 0, turns bold on: \b
                        // and \b1 give true, and \b0 gives false.
                        case "b": 
                            if(controlword.ParameterSet && controlword.Parameter == 0) 
                                m_currentstate.Bold = false;
                            else
                                m_currentstate.Bold = true;
                            break;

                        case "i":
                            if (controlword.ParameterSet && controlword.Parameter == 0)
                                m_currentstate.Italic = false;
                            else
                                m_currentstate.Italic = true;
                            break;

                        case "f":
                            if (m_fonttable == null)
                                break;  // if we don't have a fonttable move along

                            // Selecting a font also switches the codepage used to decode later
                            // Text items.
                            FontInfo fi = m_fonttable[controlword.Parameter];
                            m_currentstate.FontFamily = fi.Family;
                            m_currentstate.Codepage = fi.Codepage;
                            break;

                        case "fs":
                            // \fs is in half-points, so \fs24 gives 12.
                            m_currentstate.FontSize = controlword.Parameter / (double)2;
                            break;

                        case "qc":
                            m_currentstate.Alignment = TextAlignment.Centered;
                            break;

                        case "qj":
                            m_currentstate.Alignment = TextAlignment.Justified;
                            break;

                        case "ql":
                            m_currentstate.Alignment = TextAlignment.LeftAligned;
                            break;

                        case "qr":
                            m_currentstate.Alignment = TextAlignment.RightAligned;
                            break;
                        case "qd":
                            m_currentstate.Alignment = TextAlignment.Distributed;
                            break;

                        // The quote control words each emit their typographic quote character as a
                        // separate span with the current state.
                        case "lquote":
                            Span lsq = new Span();
                            lsq.Text = "‘";
                            lsq.State = m_currentstate.Copy();
                            m_currentline.Add(lsq);
                            break;

                        case "rquote":
                            Span rsq = new Span();
                            rsq.Text = "’";
                            rsq.State = m_currentstate.Copy();
                            m_currentline.Add(rsq);
                            break;

                        case "ldblquote":
                            Span ldq = new Span();
                            ldq.Text = "“";
                            ldq.State = m_currentstate.Copy();
                            m_currentline.Add(ldq);
                            break;

                        case "rdblquote":
                            Span rdq = new Span();
                            rdq.Text = "”";
                            rdq.State = m_currentstate.Copy();
                            m_currentline.Add(rdq);
                            break;

                        case "uc":
                            m_charstoeatafterunicode = controlword.Parameter;
                            break;

                        case "u":
                            m_charstoeatnext = m_charstoeatafterunicode;
                            Span uc = new Span();
                            // RTF writes code points above 32767 as negative 16-bit values
                            uc.Text = Convert.ToChar(controlword.Parameter < 0 ? controlword.Parameter + 65536 : controlword.Parameter).ToString();
                            uc.State = m_currentstate.Copy();
                            m_currentline.Add(uc);
                            break;
                    }
                }
                else if (item is Group)
                {
                    Group childgroup = (Group)item;
                    // The font table is not parsed as text and not wrapped in Push/PopState, so
                    // the font 0 family and codepage it sets persist after the group.
                    if (childgroup.IsFontTable == true)
                    {
                        m_fonttable = FontTable.FromRtf(childgroup);

                        // now we have a font table we need to update the current state
                        if (m_fonttable != null && m_fonttable.ContainsFont(0))
                        {
                            FontInfo fi = m_fonttable[0];
                            m_currentstate.FontFamily = fi.Family;
                            m_currentstate.Codepage = fi.Codepage;
                        }
                    }
                    else if (childgroup.IsOtherDestination == false)
                    {
                        this.PushState();
                        Parse(childgroup);
                        this.PopState();
                    }

                }
                else if (item is Text)
                {
                    Text t = (Text)item;
                    Span s = new Span();
                    String value = t.GetValue(m_currentstate.Codepage);
                    // Math.Min prevents an out-of-range Substring: eating 1 from "?" leaves ""
                    // instead of throwing.
                    s.Text = value.Substring(Math.Min(m_charstoeatnext, value.Length));
                    m_charstoeatnext = 0;
                    s.State = m_currentstate.Copy();
                    m_currentline.Add(s);
                }
            }  
        }

        private static void PrintSpan(StringBuilder sb, Span s)
        {
            sb.AppendFormat("        font: '{0}' {1} {2} {3} {4}\n", s.State.FontFamily, s.State.FontSize, s.State.Bold ? "bold" : "", s.State.Italic ? "italic" : "", s.State.Alignment.ToString());
            sb.AppendFormat("          text: '{0}'\n", s.Text);
        }

        private static void PrintLine(StringBuilder sb, Line l)
        {
            sb.AppendFormat("    line\n");
            foreach (var span in l.Spans)
            {
                PrintSpan(sb, span);
            }
        }

        /// <summary>
        /// Output is "block", then "    line" for each line and two lines per span, font then text;
        /// a span that is neither bold nor italic leaves empty slots in the font line.
        /// </summary>
        public static String PrintBlock(Block b)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("block\n");
            foreach (var line in b.Lines)
            {
                PrintLine(sb, line);
            }
                
            return sb.ToString();
        }
    }

    /// <summary>
    /// State is a private copy taken when the span was made, so later state changes in the parser
    /// do not alter it.
    /// </summary>
    public class Span
    {
        public TextState State { get; set; }
        public String Text { get; set; }
    }

    public class Line
    {
        private List<Span> m_items = new List<Span>();

        public int Count
        {
            get { return m_items.Count; }
        }

        public Span this[int idx]
        {
            get { return m_items[idx]; }
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers can modify the line's contents directly.
        /// </summary>
        public List<Span> Spans
        {
            get { return m_items; }
        }

        public void Add(Span item)
        {
            m_items.Add(item);
        }
    }

    public class Block
    {
        private List<Line> m_items = new List<Line>();

        public int Count
        {
            get { return m_items.Count; }
        }

        public Line this[int idx]
        {
            get { return m_items[idx]; }
        }

        /// <summary>
        /// Returns the live list, which TextFromRtf uses to remove the trailing empty line in
        /// place.
        /// </summary>
        public List<Line> Lines
        {
            get { return m_items; }
        }

        public void Add(Line item)
        {
            m_items.Add(item);
        }
    }

}

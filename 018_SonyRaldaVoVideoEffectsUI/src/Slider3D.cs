/*
 * A three-axis value picker that pairs a two-axis slider (X and Y) with a one-axis slider (Z) and
 * shows all three as one value. A change from either slider raises ValueChanged with all three
 * current values and rewrites an optional attached text box. Text typed into that box is parsed
 * back into the sliders when Return is pressed or focus leaves. A double-click on either slider or
 * on the control itself restores the default triple, but only after SetDefault has been called.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Resources;
using System.Threading;


namespace Sony.RaldaVo.VideoEffectsUI
{
    public partial class Slider3D : UserControl
    {
        public delegate void ValueChangedDelegate(object from, double X, double Y, double Z);
        public string ID;
        /// <summary>
        /// Placeholder {3} is the number separator, passed in by UpdateAttachedTextBox. With X=1.5,
        /// Y=2, Z=0.25 and a "," separator, this format gives "1.50, 2.00, 0.25".
        /// </summary>
        const string TextBoxFormatDefaultFloat = "{0:0.00}{3} {1:0.00}{3} {2:0.00}";
        const string TextBoxFormatDefaultInteger = "{0}{3} {1}{3} {2}";

        double m_DefaultValueX = 0;
        double m_DefaultValueY = 0;
        double m_DefaultValueZ = 0;
        /// <summary>
        /// Tells an explicit default of (0, 0, 0) apart from no default, so double-clicks do
        /// nothing until SetDefault runs.
        /// </summary>
        bool m_DefaultValueSet = false;

        TextBox attachedTextBox = null;

        /// <summary>
        /// Text last written or accepted, so EvaluateTextBox can skip text that has not changed.
        /// </summary>
        string attachedTextBox_PreviousText = null;
        ValueChangedDelegate eb = null;
        public string TextBoxFormat = TextBoxFormatDefaultFloat;

        public double ValueX
        {
            get { return slider2D1.ValueX; }
            set { slider2D1.ValueX = value; }
        }

        public double ValueY
        {
            get { return slider2D1.ValueY; }
            set { slider2D1.ValueY = value; }
        }

        public double ValueZ
        {
            get { return slider1.Value; }
            set { slider1.Value = value; }
        }

        public Slider.DirectionType SliderZDirection
        {
            get { return slider1.Direction; }
            set { slider1.Direction = value; }
        }

        public Slider2D.ZeroCornerType SliderXYZeroCorner
        {
            get { return slider2D1.ZeroCorner; }
            set { slider2D1.ZeroCorner = value; }
        }

        public event ValueChangedDelegate ValueChanged
        {
            add
            {
                ValueChangedDelegate oldHandler, newHandler;
                // Lock-free subscribe: combine onto a snapshot and retry if another thread
                // replaced eb before the exchange.
                do
                {
                    oldHandler = eb;
                    newHandler = (ValueChangedDelegate)Delegate.Combine(oldHandler, value);
                } while (Interlocked.CompareExchange(ref eb, newHandler, oldHandler) != oldHandler);
            }
            remove
            {
                ValueChangedDelegate oldHandler, newHandler;
                do
                {
                    oldHandler = eb;
                    newHandler = (ValueChangedDelegate)Delegate.Remove(oldHandler, value);
                } while (Interlocked.CompareExchange(ref eb, newHandler, oldHandler) != oldHandler);
            }
        }

        private void TriggerValueChanged()
        {
            if (eb != null)
                eb(this, ValueX, ValueY, ValueZ);
        }

        public Slider3D()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so BottomToTop replaces the designer's TopToBottom;
            // swapping the two calls would bring TopToBottom back.
            SetStyle(ControlStyles.ContainerControl, true);

            slider1.Direction = Slider.DirectionType.BottomToTop;
        }

        public void UpdateStyle(StyleManager manager)
        {
            slider1.UpdateStyle(manager);
            slider2D1.UpdateStyle(manager);
        }

        public void SetValue(double X, double Y, double Z)
        {
            slider2D1.ValueX = X;
            slider2D1.ValueY = Y;
            slider1.Value = Z;
        }

        public void SetRange(double lowX, double lowY, double lowZ, double highX, double highY, double highZ)
        {
            slider2D1.SetRange(lowX, lowY, highX, highY);
            slider1.SetRange(lowZ, highZ);
        }

        public void SetDisplayRange(double lowX, double lowY, double lowZ, double highX, double highY, double highZ)
        {
            slider2D1.SetDisplayRange(lowX, lowY, highX, highY);
            slider1.SetDisplayRange(lowZ, highZ);
        }

        public void SetIncrement(double increment)
        {
            slider1.SmallChange = increment;
            slider2D1.SmallChangeX = increment;
            slider2D1.SmallChangeY = increment;
        }

        public void SetDefault(double valX, double valY, double valZ)
        {
            m_DefaultValueX = valX;
            m_DefaultValueY = valY;
            m_DefaultValueZ = valZ;

            m_DefaultValueSet = true;
        }

        public void SetIntegerMode()
        {
            slider1.SetIntegerMode();
            slider2D1.SetIntegerMode();
            TextBoxFormat = TextBoxFormatDefaultInteger;
        }

        public void SetFloatMode()
        {
            slider1.IsIntegerMode = false;
            slider2D1.IsIntegerMode = false;
            TextBoxFormat = TextBoxFormatDefaultFloat;
        }

        /// <summary>
        /// The getter reads only the Z slider; the setter switches both sliders and the text format
        /// together.
        /// </summary>
        public bool IsIntegerMode
        {
            get { return slider1.IsIntegerMode; }
            set { if (value) SetIntegerMode(); else SetFloatMode(); }
        }

        public int Digits
        {
            set
            {
                string format = Utilities.GetFormatString(value);

                // Keeps the default layout, X, Y and Z joined by the separator and a space, with
                // every part formatted alike.
                TextBoxFormat = "{0:" + format + "}{3} {1:" + format + "}{3} {2:" + format + "}";
            }
        }

        private void UpdateAttachedTextBox()
        {
            if (attachedTextBox != null)
            {
                attachedTextBox.Text = string.Format(TextBoxFormat, ValueX, ValueY, ValueZ, Utilities.GetNumberSeparator());
                // Recording the written text stops a later focus loss from parsing it back as if
                // it were user input.
                attachedTextBox_PreviousText = attachedTextBox.Text;
            }
        }

        public TextBox AttachedTextBox
        {
            get 
            {
                return attachedTextBox;
            }
            set
            {
                // Detaching unsubscribes from the current box before dropping it; attaching
                // subscribes and fills the box from the current values at once.
                if (value == null)
                {
                    if (attachedTextBox != null)
                    {
                        attachedTextBox.KeyDown -= new KeyEventHandler(attachedTextBox_KeyDown);
                        attachedTextBox.LostFocus -= new EventHandler(attachedTextBox_LostFocus);
                    }
                    attachedTextBox = value;
                }
                else
                {
                    attachedTextBox = value;
                    attachedTextBox.KeyDown += new KeyEventHandler(attachedTextBox_KeyDown);
                    attachedTextBox.LostFocus += new EventHandler(attachedTextBox_LostFocus);

                    UpdateAttachedTextBox();
                }

                
            }
        }

        private void EvaluateTextBox()
        {
            try
            {
                // Null previous text means nothing was recorded yet, so the box is parsed whatever
                // it holds.
                if (attachedTextBox_PreviousText == null || attachedTextBox.Text != attachedTextBox_PreviousText)
                {
                    string txt = attachedTextBox.Text.Trim().ToLower();

                    // Splits on the same separator the format writes, so "1.50, 2.00, 0.25" gives
                    // three parts; double.Parse accepts the leading spaces.
                    string[] txts = txt.Split(Utilities.GetNumberSeparator());
                    // With any count other than three the values stay as they are, yet the event
                    // is still raised and the text recorded.
                    if (txts.Length == 3)
                    {
                        ValueX = double.Parse(txts[0]);
                        ValueY = double.Parse(txts[1]);
                        ValueZ = double.Parse(txts[2]);
                    }

                    TriggerValueChanged();
                    attachedTextBox_PreviousText = attachedTextBox.Text;
                }
            }
            catch
            {
                // Any exception, such as a part that does not parse, resets the box to the current
                // slider values.
                UpdateAttachedTextBox();
            }
        }

        void attachedTextBox_LostFocus(object sender, EventArgs e)
        {
            EvaluateTextBox();
        }

        void attachedTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Return)
            {
                EvaluateTextBox();
                // Marks Return as handled so the key is not processed further once the text is
                // applied.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Both slider handlers report the full X, Y, Z triple, not only the axis that moved.
        /// </summary>
        private void slider2D1_ValueChanged(object from, double newvalueX, double newvalueY)
        {
            TriggerValueChanged();
            UpdateAttachedTextBox();
        }

        private void slider1_ValueChanged(object from, double newvalue)
        {
            TriggerValueChanged();
            UpdateAttachedTextBox();
        }

        /// <summary>
        /// Used by all three double-click handlers; SetValue writes straight to the child sliders.
        /// </summary>
        private void SetToDefault()
        {
            if (m_DefaultValueSet)
            {
                SetValue(m_DefaultValueX, m_DefaultValueY, m_DefaultValueZ);
            }
        }

        private void slider2D1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            SetToDefault();
        }

        private void slider1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            SetToDefault();
        }

        private void Slider3D_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            SetToDefault();
        }
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;
using clrshared;

namespace Sony.RaldaVo.VideoEffectsUI
{
    /// <summary>
    /// The drop-down colour picker of ColorSwatchDropDown: a hue slider, an area for the other
    /// two components of ColorSpace (HSLA: saturation and lightness, otherwise saturation and
    /// value), an alpha slider when ShowAlpha is set, and a text box that takes any colour text
    /// ColorTools reads. Every change raises ValueChanged with a new ColorValue. It closes when it
    /// loses focus.
    /// </summary>
    public class PopupColor : Form
    {
        public delegate void ValueChangedDelegate(object from, ColorValue color);
        public event ValueChangedDelegate ValueChanged;

        private ColorValue m_Value = new ColorValue();
        private ColorSpace m_ColorSpace = ColorSpace.HSVA;
        private bool m_ShowAlpha = false;
        private bool m_Ignore = false;
        private Bitmap m_Gradient = null;

        private Slider2D sliderXY;
        private Slider sliderHue;
        private Slider sliderAlpha;
        private TextBox textValue;

        public PopupColor()
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            ControlBox = false;
            Text = "";
            ClientSize = new Size(196, 190);

            sliderXY = new Slider2D();
            sliderXY.ID = "popupcolor";
            sliderXY.Bounds = new Rectangle(4, 4, 150, 150);
            sliderXY.ZeroCorner = Slider2D.ZeroCornerType.BottomLeft;
            sliderXY.ValueChanged += new Slider2D.ValueChangedDelegate(sliderXY_ValueChanged);

            sliderHue = new Slider();
            sliderHue.ID = "popupcolor_hue";
            sliderHue.Bounds = new Rectangle(158, 4, 16, 150);
            sliderHue.Direction = Slider.DirectionType.BottomToTop;
            sliderHue.SetRange(0, 360);
            sliderHue.SetDisplayRange(0, 360);
            sliderHue.SmallChange = 1;
            sliderHue.ValueChanged += new Slider.ValueChangedDelegate(slider_ValueChanged);

            sliderAlpha = new Slider();
            sliderAlpha.ID = "popupcolor_alpha";
            sliderAlpha.Bounds = new Rectangle(176, 4, 16, 150);
            sliderAlpha.Direction = Slider.DirectionType.BottomToTop;
            sliderAlpha.Visible = false;
            sliderAlpha.ValueChanged += new Slider.ValueChangedDelegate(slider_ValueChanged);

            textValue = new TextBox();
            textValue.Bounds = new Rectangle(4, 160, 188, 22);
            textValue.KeyDown += new KeyEventHandler(textValue_KeyDown);

            Controls.Add(sliderXY);
            Controls.Add(sliderHue);
            Controls.Add(sliderAlpha);
            Controls.Add(textValue);
        }

        public void UpdateStyle(StyleManager manager)
        {
            if (manager == null)
                return;
            sliderXY.UpdateStyle(manager);
            sliderHue.UpdateStyle(manager);
            sliderAlpha.UpdateStyle(manager);
        }

        public ColorValue Value
        {
            get { return m_Value; }
            set
            {
                m_Value = (value != null) ? value.Clone() : new ColorValue();
                UpdateControls();
            }
        }

        public bool ShowAlpha
        {
            get { return m_ShowAlpha; }
            set { m_ShowAlpha = value; sliderAlpha.Visible = value; UpdateControls(); }
        }

        public ColorSpace ColorSpace
        {
            get { return m_ColorSpace; }
            set { m_ColorSpace = value; UpdateControls(); }
        }

        private ColorSpace PickerSpace
        {
            get { return (m_ColorSpace == ColorSpace.HSLA) ? ColorSpace.HSLA : ColorSpace.HSVAd; }
        }

        /// <summary>
        /// Opens the picker at a screen position, owned by the form of the control.
        /// </summary>
        public void Show(Control parent, Point screenLocation)
        {
            Location = screenLocation;
            Form owner = (parent != null) ? parent.FindForm() : null;
            if (owner != null)
                Show(owner);
            else
                Show();
        }

        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            Close();
        }

        private void UpdateControls()
        {
            m_Ignore = true;
            double h, s, v;
            ColorTools.FromRGB(PickerSpace, m_Value.R, m_Value.G, m_Value.B, out h, out s, out v);
            // A grey has no hue of its own: the slider keeps the one it shows.
            if (s > 0)
                sliderHue.Value = h;
            sliderXY.ValueX = s;
            sliderXY.ValueY = v;
            sliderAlpha.Value = m_Value.A;
            textValue.Text = m_Value.GetString(m_ShowAlpha);
            m_Ignore = false;
            UpdateGradient();
        }

        private void UpdateGradient()
        {
            if (sliderXY.Width <= 0 || sliderXY.Height <= 0)
                return;
            if (m_Gradient == null || m_Gradient.Width != sliderXY.Width || m_Gradient.Height != sliderXY.Height)
                m_Gradient = new Bitmap(sliderXY.Width, sliderXY.Height);
            Gradient2D.CreateGradientXY(m_Gradient, PickerSpace, (float)sliderHue.Value);
            sliderXY.TrackImage = m_Gradient;
        }

        private void SetFromControls()
        {
            double r, g, b;
            ColorTools.ToRGB(PickerSpace, sliderHue.Value, sliderXY.ValueX, sliderXY.ValueY, out r, out g, out b);
            m_Value = new ColorValue(r, g, b, m_ShowAlpha ? sliderAlpha.Value : m_Value.A);
            m_Ignore = true;
            textValue.Text = m_Value.GetString(m_ShowAlpha);
            m_Ignore = false;
            TriggerValueChanged();
        }

        private void TriggerValueChanged()
        {
            if (ValueChanged != null)
                ValueChanged(this, m_Value.Clone());
        }

        private void sliderXY_ValueChanged(object from, double x, double y)
        {
            if (!m_Ignore)
                SetFromControls();
        }

        private void slider_ValueChanged(object from, double value)
        {
            if (from == sliderHue)
                UpdateGradient();
            if (!m_Ignore)
                SetFromControls();
        }

        private void textValue_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData != Keys.Return)
                return;
            e.Handled = true;
            try
            {
                Color c = ColorTools.ConvertFromString(textValue.Text);
                m_Value = new ColorValue(c);
                UpdateControls();
                TriggerValueChanged();
            }
            catch (Exception)
            {
                textValue.Text = m_Value.GetString(m_ShowAlpha);
            }
        }
    }
}

/*
 * A WinForms control that picks an angle and a magnitude on a polar 2D slider drawn over a hue
 * wheel, with an optional linked text box and two screen eyedroppers. The pair is kept in ValAngle
 * and ValMag, which map to a colour's hue, rotated by OffsetAngle, and to its second component in
 * UseColorSpace. The SetValue methods change the slider, the text box and the background without
 * raising ValueChangedDoubles. The slider, the text box, the eyedroppers and a double-click reset
 * do raise it. UpdateValues sets ignoreChanges so that pushing values into the slider does not
 * loop back through slider2D1_ValueChanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using clrshared;

namespace Sony.RaldaVo.VideoEffectsUI
{
    public class ColorWheel : UserControl
    {
        //localization
        public string TextBoxFormatAngle = "{0:0.0#}{2} {1:0.000#}";

        /// <summary>
        /// Degrees added to a hue to get the wheel angle. The gradient is drawn with the negative
        /// of this, and the colour labels are placed with it, so both line up with the stored
        /// angle.
        /// </summary>
        float OffsetAngle = 105;
        ColorSpace UseColorSpace = ColorSpace.HSLA;
        float m_WheelColorLevel = 0.75f;
        /// <summary>
        /// Passed to Gradient2D.CreateGradientPolar as the wheel's colour level. Setting it redraws
        /// the wheel bitmap at once.
        /// </summary>
        public float WheelColorLevel
        {
            set
            {
                this.m_WheelColorLevel = value;
                this.UpdateBackgroundXY();
            }
            get
            {
                return m_WheelColorLevel;
            }
        }

        public double ValAngle = 0;
        public double ValMag = 0;

        public delegate void ValueChangedDoublesDelegate(object from, double angle, double magnitude);
        public event ValueChangedDoublesDelegate ValueChangedDoubles;

        /// <summary>
        /// Listeners always get an angle of zero or more. SetValueNegRGBA can store a negative
        /// angle, and this adds 360 to it: -45 is reported as 315.
        /// </summary>
        private void TriggerValueChanged()
        {
            if (ValueChangedDoubles != null)
            {
                ValueChangedDoubles(this, (ValAngle < 0) ? ValAngle + 360 : ValAngle, ValMag);
            }
        }

        /// <summary>
        /// The colour is converted from RGBA to UseColorSpace, and the first result is the hue. A
        /// hue of 300 gives (300 + 105) % 360 = 45. The alpha argument is not used. No change event
        /// is raised; eyedropper_ColorPicked and EvaluateTextBox decide whether to raise one.
        /// </summary>
        public void SetValueRGBA(double r, double g, double b, double a)
        {
            float x = (float)r;
            float y =  (float)g;
            float z =  (float)b;
            ColorTools.ConvertColorSpace(ColorSpace.RGBA, this.UseColorSpace, ref x, ref y, ref z);
            this.ValAngle = (x != 0) ? (x + OffsetAngle) % 360 : 0;
            this.ValMag = y;
            UpdateValues();
            UpdateAttachedTextBox();
            UpdateBackgrounds();
        }

        /// <summary>
        /// Stores the angle opposite the colour's hue. C# % keeps the sign of the dividend, so a
        /// hue of 30 gives (30 - 180 + 105) % 360 = -45. It stays negative until the text box and
        /// the event add 360.
        /// </summary>
        public void SetValueNegRGBA(double r, double g, double b, double a)
        {
            float x = (float)r;
            float y =  (float)g;
            float z =  (float)b;
            ColorTools.ConvertColorSpace(ColorSpace.RGBA, this.UseColorSpace, ref x, ref y, ref z);
            this.ValAngle = (x != 0) ? (x - 180 + OffsetAngle) % 360 : 0;
            this.ValMag = y;
            UpdateValues();
            UpdateAttachedTextBox();
            UpdateBackgrounds();
        }

        /// <summary>
        /// Works like SetValueRGBA, but the input can come from any ColorSpace.
        /// </summary>
        public void SetValue(ColorSpace space, double x_in, double y_in, double z_in, double a)
        {
            float x = (float)x_in;
            float y =  (float)y_in;
            float z =  (float)z_in;
            ColorTools.ConvertColorSpace(space, this.UseColorSpace, ref x, ref y, ref z);
            this.ValAngle = (x != 0) ? (x + OffsetAngle) % 360 : 0;
            this.ValMag = y;
            UpdateValues();
            UpdateAttachedTextBox();
            UpdateBackgrounds();
        }

        /// <summary>
        /// Takes the angle and magnitude as they are, with no hue rotation and no clamping.
        /// </summary>
        public void SetValueAM(double angle_in, double mag_in)
        {
            this.ValAngle = angle_in;
            this.ValMag = mag_in;
            UpdateValues();
            UpdateAttachedTextBox();
            UpdateBackgrounds();
        }

        double m_DefaultValueAngle = 0, m_DefaultValueMag = 0;
        bool m_DefaultValueSet = false;
        /// <summary>
        /// Stores the values that SetToDefault restores when the slider is double-clicked. Until
        /// this is called, a double-click does nothing.
        /// </summary>
        public void SetDefault(double valAngle, double valMag)
        {
            m_DefaultValueAngle = valAngle;
            m_DefaultValueMag = valMag;
            m_DefaultValueSet = true;
        }

        /// <summary>
        /// Reverses the rotation used by the setters. The double modulo keeps a negative difference
        /// in range: ValAngle 45 gives 45 - 105 = -60, -60 % 360 = -60, and (-60 + 360) % 360 =
        /// 300. The third component is fixed at 1.0, so only the angle and magnitude carry over
        /// into the result.
        /// </summary>
        public void GetValueRGB(out double r, out double g, out double b)
        { 
            float x = (float)((((ValAngle - OffsetAngle) % 360) + 360) % 360);
            float y = (float)ValMag;
            float z = 1.0f;
            ColorTools.ConvertColorSpace(UseColorSpace, ColorSpace.RGBA, ref x, ref y, ref z);
            r = x;
            g = y;
            b = z;
        }

        TextBox attachedTextBox = null;
        /// <summary>
        /// The text last written or accepted. EvaluateTextBox compares against it and does nothing
        /// when the user has not changed the text.
        /// </summary>
        string attachedTextBox_PreviousText = null;
        public string ID;
        public TextBox AttachedTextBox
        {
            // Setting null unhooks the key and focus handlers from the current box. A non-null box
            // gets the handlers and is filled at once with the current values.
            set
            {
                if (value == null)
                {
                    if (attachedTextBox != null)
                    {
                        this.attachedTextBox.KeyDown -= new KeyEventHandler(attachedTextBox_KeyDown);
                        this.attachedTextBox.LostFocus -= new EventHandler(attachedTextBox_LostFocus);
                    }
                    attachedTextBox = value;
                }
                else
                {
                    attachedTextBox = value;
                    attachedTextBox.KeyDown +=new KeyEventHandler(attachedTextBox_KeyDown);
                    attachedTextBox.LostFocus += new EventHandler(attachedTextBox_LostFocus);
                    UpdateAttachedTextBox();
                }
            }
            get
            {
                return attachedTextBox;
            }
        }

        void UpdateAttachedTextBox()
        {
            if (attachedTextBox != null)
            {
                // The format puts the angle in slot 0, the magnitude in slot 1 and the number
                // separator in slot 2, after the angle. EvaluateTextBox's two-part split expects
                // this layout.
                attachedTextBox.Text = String.Format(TextBoxFormatAngle, (ValAngle < 0) ? (ValAngle + 360) : ValAngle, ValMag, Utilities.GetNumberSeparator());
                attachedTextBox_PreviousText = attachedTextBox.Text;
            }
        }

        private void EvaluateTextBox()
        {
            try
            {
                // Runs when the box was never filled or its text differs from the text last
                // written. Pressing Enter and then leaving the box parses only once.
                if ((attachedTextBox_PreviousText == null) || (attachedTextBox.Text != attachedTextBox_PreviousText))
                {
                    //parse text
                    string str = attachedTextBox.Text.Trim().ToLower();
                    string[] args = str.Split(Utilities.GetNumberSeparator());
                    // Colour-function text such as "rgb(...)" or "hsla(...)" is read into HSVA.
                    // Its X is a fraction of a full turn.
                    if ((str.StartsWith("rgb(") || str.StartsWith("rgba(") || str.StartsWith("hsl(") || str.StartsWith("hsla(") || str.StartsWith("hsv(") || str.StartsWith("hsva(")) && str.EndsWith(")"))
                    {
                        vec4 v = ColorTools.ConvertFromTypeStringLocale(ColorSpace.HSVA, str);
                        // The X of the HSVA result is scaled by 360 to give degrees and is
                        // rotated by OffsetAngle.
                        ValAngle = (v.X * 360 + OffsetAngle) % 360;
                        ValMag = v.Y;
                        UpdateAttachedTextBox();
                    }
                    else if (args.Length == 2)
                    {
                        double ax = double.Parse(args[0]);
                        ValAngle = ax;
                        double ay = double.Parse(args[1]);
                        ValMag = ay;
                    }
                    else
                    {
                        //validate
                        System.Drawing.Color c = ColorTools.ConvertFromString(str);
                        //determine Angle, Magnitude
                        double x = c.R / 255.0;
                        double y = c.G / 255.0;
                        double z = c.B / 255.0;
                        double a = c.A / 255.0;
                        SetValueRGBA(x, y, z, a);
                    }

                    //limit
                    bool limitedChange = false;
                    // Text input is clamped to 0..360 degrees and 0..1 magnitude. Entering an
                    // angle of 400 stores 360, and the box is rewritten to show the clamped value.
                    if (ValAngle < 0 || ValAngle > 360)
                    {
                        ValAngle = Utilities.Limit(ValAngle, 0, 360);
                        limitedChange = true;
                    }
                    if (ValMag < 0 || ValMag > 1)
                    {
                        ValMag = Utilities.Limit(ValMag, 0, 1);
                        limitedChange = true;
                    }
                    //update
                    UpdateValues();
                    UpdateBackgrounds();
                    //notify
                    TriggerValueChanged();
                    // The accepted text is recorded after notifying, so an unchanged box is not
                    // parsed again. It is then rewritten only if clamping changed the values.
                    this.attachedTextBox_PreviousText = attachedTextBox.Text;
                    if (limitedChange) UpdateAttachedTextBox();
                }
            }
            catch
            {
                //return to original
                UpdateAttachedTextBox();
            }
        }

        private void attachedTextBox_LostFocus(object sender, EventArgs e)
        {
            EvaluateTextBox();
        }
        private void attachedTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter commits. It is marked handled so the key does not go on to the form.
            if (e.KeyData == Keys.Return)
            {
                EvaluateTextBox();
                e.Handled = true;
            }
        }


        public ColorWheel()
        {
            InitializeComponent();
            UpdateBackgroundXY();
            // These IDs name the slider and the two eyedropper buttons. Their meaning lies in the
            // Slider2D and Button types.
            slider2D1.ID = "colorwheel";
            buttonEyedropper.ID = "poseyedropper";
            buttonNegEyedropper.ID = "negeyedropper";
            UpdateBackgroundXY();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            UpdateBackgrounds();
        }

        public void UpdateStyle(StyleManager manager)
        {
            slider2D1.UpdateStyle(manager);
            buttonEyedropper.UpdateStyle(manager);
            buttonNegEyedropper.UpdateStyle(manager);
        }


        Brush m_GradientBackground = null;
        private Brush GradientBackground
        { 
            set
            {
                m_GradientBackground = value;
            }
            get
            {
                return m_GradientBackground;
            }
        }

        Bitmap XYGradient = null; 
        int XYGradientWidth, XYGradientHeight;

        //true if the objects are to ignore change events
        bool ignoreChanges=false;

        //convert to ellipse
        float ConvertToX(float width, double theta, float r)
        {
            return (float)(width / 2 + r * width * Math.Cos(theta) / 2);
        }
        float ConvertToY(float height, double theta, float r)
        {
            // Y is subtracted because screen y grows downward. With height 200, theta pi/2 and r
            // 1, y is 0, the top edge.
            return (float)(height / 2 - r * height * Math.Sin(theta) / 2);
        }

        void DrawTextDecoration(Graphics g, float width, float height, Brush brush, string text, float angle, float r)
        {
            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;
            // The angle arrives in degrees and is converted to radians for ConvertToX and
            // ConvertToY.
            double theta = angle * 2 * Math.PI / 360;
            g.DrawString(text, this.Font, brush, ConvertToX(width, theta, r), ConvertToY(height, theta, r), format);
        }

        void UpdateBackgroundXY()
        {
            int width = slider2D1.Width, height = slider2D1.Height;
            // Returns early while the slider has no size. A zero-sized bitmap cannot be created.
            if (width == 0 || height == 0) return;

            // The bitmap is reused while the slider keeps its size and is only redrawn. A resize
            // allocates a new one.
            if (XYGradient == null || XYGradientHeight != height || XYGradientWidth != width )
            {
                XYGradient = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                XYGradientWidth = width;
                XYGradientHeight = height;
            }
            Gradient2D.CreateGradientPolar(XYGradient, UseColorSpace, -OffsetAngle, m_WheelColorLevel);

            Graphics G = Graphics.FromImage(XYGradient);

            float innerradius = 0.8f;
            float outerradius = 1.0f;
            // There are 24 ticks, one every 15 degrees. Every sixth tick (0, 90, 180 and 270
            // degrees) also draws an inner spoke from 0.10 to 0.35 and a longer rim tick from
            // 0.67. The others run from 0.80 to the rim.
            const int ANGLES = 24;
            double theta;
            for (int x = 0; x < ANGLES; x++)
            {
                theta = x * 2 * Math.PI / ANGLES;
                if (x % 6 == 0)
                {
                    innerradius = 0.10f;
                    outerradius = 0.35f;
                    G.DrawLine(Pens.Gray, ConvertToX(width, theta, innerradius), ConvertToY(height, theta, innerradius), ConvertToX(width, theta, outerradius), ConvertToY(height, theta, outerradius));
                    innerradius = 0.67f;
                    outerradius = 1.0f;
                }
                else
                {
                    innerradius = 0.80f;
                    outerradius = 1.0f;
                }
                G.DrawLine(Pens.Gray, ConvertToX(width, theta, innerradius), ConvertToY(height, theta, innerradius), ConvertToX(width, theta, outerradius), ConvertToY(height, theta, outerradius));
            }

            // The colour names are rotated by OffsetAngle to sit over their hues. The degree
            // labels below are not rotated, because they mark the stored angle itself.
            DrawTextDecoration(G, width, height, Brushes.Black, "R", 0 + OffsetAngle, 0.85f);
            DrawTextDecoration(G, width, height, Brushes.Black, "G", 135f + OffsetAngle, 0.85f);
            DrawTextDecoration(G, width, height, Brushes.Black, "B", 240f + OffsetAngle, 0.85f);
            DrawTextDecoration(G, width, height, Brushes.Black, "Yl", 60f + OffsetAngle, 0.85f);
            DrawTextDecoration(G, width, height, Brushes.Black, "Cy", 180f + OffsetAngle, 0.85f);
            DrawTextDecoration(G, width, height, Brushes.Black, "Mg", 315f + OffsetAngle, 0.85f);

            DrawTextDecoration(G, width, height, Brushes.Gray, "0°", 0, 0.5f);
            DrawTextDecoration(G, width, height, Brushes.Gray, "90°", 90, 0.5f);
            DrawTextDecoration(G, width, height, Brushes.Gray, "180°", 180f, 0.5f);
            DrawTextDecoration(G, width, height, Brushes.Gray, "270°", 270f, 0.5f);

            // The ellipse is shrunk by 2 pixels so its right and bottom edges stay inside the
            // bitmap.
            G.DrawEllipse(Pens.Black, 0, 0, width - 2, height - 2);

            G.Dispose();

            slider2D1.TrackImage = XYGradient;
        }

        void UpdateBackgrounds()
        {
            UpdateBackgroundXY();
        }

        /// <summary>
        /// The slider is in polar mode, so X is the angle and Y the magnitude. Its values are
        /// stored as it reports them, without clamping.
        /// </summary>
        private void slider2D1_ValueChanged(object from, double newvalueX, double newvalueY)
        {
            if (ignoreChanges) return;
            ValAngle = newvalueX;
            ValMag = newvalueY;
            UpdateAttachedTextBox();
            TriggerValueChanged();
        }

        /// <summary>
        /// The flag makes slider2D1_ValueChanged ignore any ValueChanged the slider raises while
        /// its values are set here. Without it, SetValue calls would rewrite the text box and raise
        /// ValueChangedDoubles.
        /// </summary>
        void UpdateValues()
        {
            //ignore changes
            ignoreChanges = true;

            slider2D1.ValueX = ValAngle;
            slider2D1.ValueY = ValMag;

            //start accepting changes
            ignoreChanges = false;
        }

        public delegate void ShowingEyedropperDelegate(object sender, EventArgs e);
        public event ShowingEyedropperDelegate ShowingEyedropper;

        public delegate void ClosingEyedropperDelegate(object sender, EventArgs e);
        public event ClosingEyedropperDelegate ClosingEyedropper;

        /// <summary>
        /// Raises ShowingEyedropper before a new screen eyedropper opens. Closing it raises
        /// ClosingEyedropper through eyedropper_EyedropperClosing.
        /// </summary>
        private void buttonEyedropper_Click(object sender, EventArgs e)
        {
            if (ShowingEyedropper != null) ShowingEyedropper(this, new EventArgs());

            ScreenEyedropper eyedropper = new ScreenEyedropper();
            eyedropper.ColorPicked += new ScreenEyedropper.ColorPickedDelegate(eyedropper_ColorPicked);
            eyedropper.EyedropperClosing += new ScreenEyedropper.EyedropperClosingDelegate(eyedropper_EyedropperClosing);
            eyedropper.Show(); //shows screen eyedropper
        }

        /// <summary>
        /// Works like buttonEyedropper_Click, but the picked colour goes through SetValueNegRGBA,
        /// which stores the opposite angle.
        /// </summary>
        private void buttonNegEyedropper_Click(object sender, EventArgs e)
        {
            if (ShowingEyedropper != null) ShowingEyedropper(this, new EventArgs());

            ScreenEyedropper eyedropper = new ScreenEyedropper();
            eyedropper.ColorPicked += new ScreenEyedropper.ColorPickedDelegate(eyedropper_NegColorPicked);
            eyedropper.EyedropperClosing += new ScreenEyedropper.EyedropperClosingDelegate(eyedropper_EyedropperClosing);
            eyedropper.Show(); //shows screen eyedropper
        }

        private void eyedropper_EyedropperClosing(object sender, EventArgs e)
        {
            if (ClosingEyedropper != null) ClosingEyedropper(this, new EventArgs());
        }

        void eyedropper_ColorPicked(ScreenEyedropper sender, System.Drawing.Color c)
        {
            // Bytes are scaled to 0..1 for the RGBA conversion. The event is raised here because
            // SetValueRGBA does not raise it.
            SetValueRGBA(c.R / 255.0f, c.G / 255.0f, c.B / 255.0f, c.A / 255.0f);
            TriggerValueChanged();
        }

        void eyedropper_NegColorPicked(ScreenEyedropper sender, System.Drawing.Color c)
        {
            SetValueNegRGBA(c.R / 255.0f, c.G / 255.0f, c.B / 255.0f, c.A / 255.0f);
            TriggerValueChanged();
        }

        private void SetToDefault()
        {
            // Without an earlier SetDefault call, a double-click changes nothing.
            if (m_DefaultValueSet)
            {                
                SetValueAM(m_DefaultValueAngle, m_DefaultValueMag);
                TriggerValueChanged();
            }
        }

        private void slider2D1_DoubleClick(object sender, EventArgs e)
        {
            SetToDefault();
        }

        private System.ComponentModel.IContainer components = null;
        private Slider2D slider2D1;
        private Button buttonEyedropper;
        private Button buttonNegEyedropper;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Puts the slider in polar mode with its zero corner at the bottom left, which
        /// slider2D1_ValueChanged relies on. Layout comes from the control's resources.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ColorWheel));
            this.buttonNegEyedropper = new Button();
            this.buttonEyedropper = new Button();
            this.slider2D1 = new Slider2D();
            this.SuspendLayout();
            // 
            // buttonNegEyedropper
            // 
            resources.ApplyResources(this.buttonNegEyedropper, "buttonNegEyedropper");
            this.buttonNegEyedropper.Name = "buttonNegEyedropper";
            this.buttonNegEyedropper.Click += new System.EventHandler(this.buttonNegEyedropper_Click);
            // 
            // buttonEyedropper
            // 
            resources.ApplyResources(this.buttonEyedropper, "buttonEyedropper");
            this.buttonEyedropper.Name = "buttonEyedropper";
            this.buttonEyedropper.Click += new System.EventHandler(this.buttonEyedropper_Click);
            // 
            // slider2D1
            // 
            resources.ApplyResources(this.slider2D1, "slider2D1");
            this.slider2D1.AttachedTextBox = null;
            this.slider2D1.CoordinateMode = Slider2D.CoordinateModeType.Polar;
            this.slider2D1.Name = "slider2D1";
            this.slider2D1.ValueX = 0D;
            this.slider2D1.ValueY = 0D;
            this.slider2D1.ZeroCorner = Slider2D.ZeroCornerType.BottomLeft;
            this.slider2D1.DoubleClick += new System.EventHandler(this.slider2D1_DoubleClick);
            this.slider2D1.ValueChanged += new Slider2D.ValueChangedDelegate(this.slider2D1_ValueChanged);
            // 
            // ColorWheel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.buttonNegEyedropper);
            this.Controls.Add(this.buttonEyedropper);
            this.Controls.Add(this.slider2D1);
            this.Name = "ColorWheel";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);
        }
    }
}

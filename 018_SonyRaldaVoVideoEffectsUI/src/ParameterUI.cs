using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Windows.Forms;
using Sony.RaldaVo.TextGen.OFXInterop.Rtf;
using Sony.RaldaVo.VideoEffectsUI.OFXParam;

namespace Sony.RaldaVo.VideoEffectsUI
{
    /// <summary>
    /// The parameter UI of one effect, the object the editor's effect manager creates and drives
    /// through IParameterInterface: it defines the parameters (a ParamSetDescriptor), keeps their
    /// values (a PropertySet, which is also what Serialize writes), builds the control panel on
    /// CreateControlUI and reports the user's edits to the owner (IParameterInterfaceOwner).
    /// Values set by the host update the controls without being reported back.
    /// </summary>
    [ComVisible(true)]
    [Guid("9E2C47A1-5B3D-4C8E-A0F6-2D7B91C4E835")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ParameterUI : IParameterInterface, ISetParamValue
    {
        private ParamSetDescriptor m_Params = new ParamSetDescriptor();
        private PropertySet m_Values = new PropertySet();
        private IParameterInterfaceOwner m_Owner = null;
        private ParameterPanel m_Panel = null;
        private int m_UpdateDepth = 0;
        private bool m_ShowAnimationToggles = false;
        private int m_ViewMode = 0;
        private Int32 m_MessageType = 0;
        private string m_Message = null;

        public string Company, PluginName, PluginGrouping, PluginDescription;
        public int VersionMajor, VersionMinor;

        public ParamSetDescriptor Params { get { return m_Params; } }
        public PropertySet Values { get { return m_Values; } }
        public IParameterInterfaceOwner Owner { get { return m_Owner; } }
        public ParameterPanel Panel { get { return m_Panel; } }
        public bool ShowAnimationToggles { get { return m_ShowAnimationToggles; } }
        public int ViewMode { get { return m_ViewMode; } }
        public string PersistentMessage { get { return m_Message; } }
        public Int32 PersistentMessageType { get { return m_MessageType; } }

        #region Definition

        private void Defined(ParamDescriptor d)
        {
            d.PropertySet = m_Values;
            d.MetadataDirty = true;
        }

        public void defineIntParam(String name) { Defined(m_Params.defineIntParam(name)); m_Values.SetInt(name, 0); }
        public void defineInt2DParam(String name) { Defined(m_Params.defineInt2DParam(name)); m_Values.SetInt2D(name, 0, 0); }
        public void defineInt3DParam(String name) { Defined(m_Params.defineInt3DParam(name)); m_Values.SetInt3D(name, 0, 0, 0); }
        public void defineDoubleParam(String name) { Defined(m_Params.defineDoubleParam(name)); m_Values.SetDouble(name, 0); }
        public void defineDouble2DParam(String name) { Defined(m_Params.defineDouble2DParam(name)); m_Values.SetDouble2D(name, 0, 0); }
        public void defineDouble3DParam(String name) { Defined(m_Params.defineDouble3DParam(name)); m_Values.SetDouble3D(name, 0, 0, 0); }
        public void defineRGBAParam(String name) { Defined(m_Params.defineRGBAParam(name)); m_Values.SetColor(name, 0, 0, 0, 1); }
        public void defineRGBParam(String name) { Defined(m_Params.defineRGBParam(name)); m_Values.SetColor(name, 0, 0, 0, 1); }
        public void defineBooleanParam(String name) { Defined(m_Params.defineBooleanParam(name)); m_Values.SetBool(name, false); }
        public void defineChoiceParam(String name) { Defined(m_Params.defineChoiceParam(name)); m_Values.SetEnum(name, 0, null); }
        public void defineGroupParam(String name) { Defined(m_Params.defineGroupParam(name)); }
        public void definePageParam(String name) { Defined(m_Params.definePageParam(name)); }
        public void definePushButtonParam(String name) { Defined(m_Params.definePushButtonParam(name)); }
        public void defineStringParam(String name) { Defined(m_Params.defineStringParam(name)); m_Values.SetString(name, ""); }
        public void defineImageParam(String name) { Defined(m_Params.defineImageParam(name)); }

        /// <summary>
        /// The descriptor of a defined parameter; an unknown name throws ArgumentException.
        /// </summary>
        public ParamDescriptor Get(string name)
        {
            ParamDescriptor d = m_Params.getParamDescriptor(name);
            if (d == null)
                throw new ArgumentException("unknown parameter: " + name);
            return d;
        }

        private T Get<T>(string name) where T : ParamDescriptor
        {
            T d = Get(name) as T;
            if (d == null)
                throw new ArgumentException("parameter has another type: " + name);
            return d;
        }

        private void MetadataChanged(ParamDescriptor d)
        {
            d.MetadataDirty = true;
            if (m_UpdateDepth == 0)
                updateParamMetadata(d.Name);
        }

        public void setLabels(String paramName, String label, String shortLabel, String longLabel)
        {
            if (Get(paramName).setLabels(label, shortLabel, longLabel))
                setLabel(paramName, label, m_UpdateDepth == 0);
        }

        public void setParentGroup(String paramName, String groupName)
        {
            ParamDescriptor d = Get(paramName);
            d.Parent = String.IsNullOrEmpty(groupName) ? null : Get<GroupParamDescriptor>(groupName);
            MetadataChanged(d);
        }

        public void setHint(String paramName, String hint)
        {
            ParamDescriptor d = Get(paramName);
            d.Hint = hint;
            MetadataChanged(d);
        }

        #endregion

        #region Ranges and setup

        public void setRangeInt(String paramName, int display_low, int display_high, int value_low, int value_high)
        {
            IntParamDescriptor d = Get<IntParamDescriptor>(paramName);
            d.setDisplayRange(display_low, display_high);
            d.setRange(value_low, value_high);
            MetadataChanged(d);
        }

        public void setRangeInt2D(String paramName, int display_lowX, int display_lowY, int display_highX, int display_highY, int value_lowX, int value_lowY, int value_highX, int value_highY)
        {
            Int2DParamDescriptor d = Get<Int2DParamDescriptor>(paramName);
            d.setDisplayRange(display_lowX, display_lowY, display_highX, display_highY);
            d.setRange(value_lowX, value_lowY, value_highX, value_highY);
            MetadataChanged(d);
        }

        public void setRangeInt3D(String paramName, int display_lowX, int display_lowY, int display_lowZ, int display_highX, int display_highY, int display_highZ, int value_lowX, int value_lowY, int value_lowZ, int value_highX, int value_highY, int value_highZ)
        {
            Int3DParamDescriptor d = Get<Int3DParamDescriptor>(paramName);
            d.setDisplayRange(display_lowX, display_lowY, display_lowZ, display_highX, display_highY, display_highZ);
            d.setRange(value_lowX, value_lowY, value_lowZ, value_highX, value_highY, value_highZ);
            MetadataChanged(d);
        }

        public void setRangeDouble(String paramName, double display_low, double display_high, double value_low, double value_high)
        {
            DoubleParamDescriptor d = Get<DoubleParamDescriptor>(paramName);
            d.setDisplayRange(display_low, display_high);
            d.setRange(value_low, value_high);
            MetadataChanged(d);
        }

        public void setRangeDouble2D(String paramName, double display_lowX, double display_lowY, double display_highX, double display_highY, double value_lowX, double value_lowY, double value_highX, double value_highY)
        {
            Double2DParamDescriptor d = Get<Double2DParamDescriptor>(paramName);
            d.setDisplayRange(display_lowX, display_lowY, display_highX, display_highY);
            d.setRange(value_lowX, value_lowY, value_highX, value_highY);
            MetadataChanged(d);
        }

        public void setRangeDouble3D(String paramName, double display_lowX, double display_lowY, double display_lowZ, double display_highX, double display_highY, double display_highZ, double value_lowX, double value_lowY, double value_lowZ, double value_highX, double value_highY, double value_highZ)
        {
            Double3DParamDescriptor d = Get<Double3DParamDescriptor>(paramName);
            d.setDisplayRange(display_lowX, display_lowY, display_lowZ, display_highX, display_highY, display_highZ);
            d.setRange(value_lowX, value_lowY, value_lowZ, value_highX, value_highY, value_highZ);
            MetadataChanged(d);
        }

        public void setIncrementDouble(String paramName, double increment)
        {
            BaseDoubleParamDescriptor d = Get<BaseDoubleParamDescriptor>(paramName);
            d.Increment = increment;
            MetadataChanged(d);
        }

        public void setDigitsDouble(String paramName, int digits)
        {
            BaseDoubleParamDescriptor d = Get<BaseDoubleParamDescriptor>(paramName);
            d.Digits = digits;
            MetadataChanged(d);
        }

        public void setDimensionLabel(String paramName, int dimension, String dimensionLabel)
        {
            ParamDescriptor d = Get(paramName);
            if (d is Double2DParamDescriptor)
            {
                Double2DParamDescriptor d2 = (Double2DParamDescriptor)d;
                if (dimension == 0) d2.DimensionLabelX = dimensionLabel; else d2.DimensionLabelY = dimensionLabel;
            }
            else if (d is Double3DParamDescriptor)
            {
                Double3DParamDescriptor d3 = (Double3DParamDescriptor)d;
                if (dimension == 0) d3.DimensionLabelX = dimensionLabel; else if (dimension == 1) d3.DimensionLabelY = dimensionLabel; else d3.DimensionLabelZ = dimensionLabel;
            }
            else if (d is Int2DParamDescriptor)
            {
                Int2DParamDescriptor i2 = (Int2DParamDescriptor)d;
                if (dimension == 0) i2.DimensionLabelX = dimensionLabel; else i2.DimensionLabelY = dimensionLabel;
            }
            else if (d is Int3DParamDescriptor)
            {
                Int3DParamDescriptor i3 = (Int3DParamDescriptor)d;
                if (dimension == 0) i3.DimensionLabelX = dimensionLabel; else if (dimension == 1) i3.DimensionLabelY = dimensionLabel; else i3.DimensionLabelZ = dimensionLabel;
            }
            MetadataChanged(d);
        }

        public void clearChoiceOptions(String paramName)
        {
            ChoiceParamDescriptor d = Get<ChoiceParamDescriptor>(paramName);
            d.resetOptions();
            MetadataChanged(d);
        }

        public void addChoiceOption(String paramName, String choice)
        {
            ChoiceParamDescriptor d = Get<ChoiceParamDescriptor>(paramName);
            d.appendOption(choice);
            MetadataChanged(d);
        }

        public void setDoubleSubType(String paramName, DoubleParamSubType subType)
        {
            BaseDoubleParamDescriptor d = Get<BaseDoubleParamDescriptor>(paramName);
            // Both enums list the same subtypes in the same order.
            d.DoubleType = (DoubleTypeEnum)(int)subType;
            MetadataChanged(d);
        }

        public void setStringSubType(String paramName, StringParamSubType subType)
        {
            StringParamDescriptor d = Get<StringParamDescriptor>(paramName);
            switch (subType)
            {
                case StringParamSubType.SingleLine: d.StringType = StringTypeEnum.SingleLine; break;
                case StringParamSubType.MultiLine: d.StringType = StringTypeEnum.MultiLine; break;
                case StringParamSubType.FilePathNew: d.StringType = StringTypeEnum.FilePath; d.FilePathExists = false; break;
                case StringParamSubType.FilePathExisting: d.StringType = StringTypeEnum.FilePath; d.FilePathExists = true; break;
                case StringParamSubType.DirectoryPathNew: d.StringType = StringTypeEnum.DirectoryPath; d.FilePathExists = false; break;
                case StringParamSubType.DirectoryPathExisting: d.StringType = StringTypeEnum.DirectoryPath; d.FilePathExists = true; break;
                case StringParamSubType.Label: d.StringType = StringTypeEnum.Label; break;
                case StringParamSubType.RichTextFormat: d.StringType = StringTypeEnum.RichTextFormat; break;
            }
            MetadataChanged(d);
        }

        public void setColorWheelLevel(String paramName, double level)
        {
            Double2DParamDescriptor d = Get<Double2DParamDescriptor>(paramName);
            d.ColorWheelLevel = level;
            MetadataChanged(d);
        }

        public void setColorColorSpace(String paramName, ColorParamColorSpace colorspace)
        {
            ColorSpace cs;
            switch (colorspace)
            {
                case ColorParamColorSpace.HSV: cs = ColorSpace.HSVA; break;
                case ColorParamColorSpace.HSL: cs = ColorSpace.HSLA; break;
                case ColorParamColorSpace.Lab: cs = ColorSpace.Lab; break;
                default: cs = ColorSpace.RGBA; break;
            }
            ParamDescriptor d = Get(paramName);
            if (d is RGBAParamDescriptor) ((RGBAParamDescriptor)d).UIColorSpace = cs;
            else Get<RGBParamDescriptor>(paramName).UIColorSpace = cs;
            MetadataChanged(d);
        }

        public void setImageHideGrabFromPreview(String paramName, Int32 hidepreviewbutton)
        {
            ImageParamDescriptor d = Get<ImageParamDescriptor>(paramName);
            d.HideGrabFromPreview = hidepreviewbutton != 0;
            MetadataChanged(d);
        }

        public void setImageHideGrabControls(String paramName, Int32 hide)
        {
            ImageParamDescriptor d = Get<ImageParamDescriptor>(paramName);
            d.HideGrabControls = hide != 0;
            MetadataChanged(d);
        }

        public void setImageGrabFromTrimmer(String paramName, bool bEnable)
        {
            ImageParamDescriptor d = Get<ImageParamDescriptor>(paramName);
            d.EnableGrabFromTrimmer = bEnable;
            MetadataChanged(d);
        }

        public void setParamIsAnimated(String paramName, Int32 animated)
        {
            Get(paramName).IsAnimated = animated != 0;
            if (m_Panel != null)
                m_Panel.UpdateParamState(paramName);
        }

        public void setParamCanAnimate(String paramName, Int32 cananimate)
        {
            ValueParamDescriptor d = Get<ValueParamDescriptor>(paramName);
            d.Animates = cananimate != 0;
            MetadataChanged(d);
        }

        #endregion

        #region Defaults

        public void setDefaultInt(String paramName, Int32 val) { Get<IntParamDescriptor>(paramName).Default = val; }
        public void setDefaultInt2D(String paramName, Int32 valX, Int32 valY)
        {
            Int2DParamDescriptor d = Get<Int2DParamDescriptor>(paramName);
            d.DefaultX = valX; d.DefaultY = valY;
        }
        public void setDefaultInt3D(String paramName, Int32 valX, Int32 valY, Int32 valZ)
        {
            Int3DParamDescriptor d = Get<Int3DParamDescriptor>(paramName);
            d.DefaultX = valX; d.DefaultY = valY; d.DefaultZ = valZ;
        }
        public void setDefaultDouble(String paramName, Double val) { Get<DoubleParamDescriptor>(paramName).Default = val; }
        public void setDefaultDouble2D(String paramName, Double valX, Double valY) { Get<Double2DParamDescriptor>(paramName).setDefaults(valX, valY); }
        public void setDefaultDouble3D(String paramName, Double valX, Double valY, Double valZ) { Get<Double3DParamDescriptor>(paramName).setDefaults(valX, valY, valZ); }
        public void setDefaultColor(String paramName, svfxColor val)
        {
            ParamDescriptor d = Get(paramName);
            if (d is RGBAParamDescriptor) ((RGBAParamDescriptor)d).setDefault(val.r, val.g, val.b, val.a);
            else Get<RGBParamDescriptor>(paramName).setDefault(val.r, val.g, val.b);
        }
        public void setDefaultBoolean(String paramName, Int32 val) { Get<BooleanParamDescriptor>(paramName).Default = val != 0; }
        public void setDefaultChoice(String paramName, Int32 val) { Get<ChoiceParamDescriptor>(paramName).Default = val; }
        public void setDefaultString(String paramName, String val) { Get<StringParamDescriptor>(paramName).Default = val; }

        /// <summary>
        /// Gives every value parameter its default value.
        /// </summary>
        public void SetValuesFromDefaults()
        {
            foreach (ParamDescriptor d in m_Params.Params)
            {
                if (d is IntParamDescriptor) setInt(d.Name, ((IntParamDescriptor)d).Default);
                else if (d is Int2DParamDescriptor) setInt2D(d.Name, ((Int2DParamDescriptor)d).DefaultX, ((Int2DParamDescriptor)d).DefaultY);
                else if (d is Int3DParamDescriptor) { Int3DParamDescriptor i3 = (Int3DParamDescriptor)d; setInt3D(d.Name, i3.DefaultX, i3.DefaultY, i3.DefaultZ); }
                else if (d is DoubleParamDescriptor) setDouble(d.Name, ((DoubleParamDescriptor)d).Default);
                else if (d is Double2DParamDescriptor) setDouble2D(d.Name, ((Double2DParamDescriptor)d).DefaultX, ((Double2DParamDescriptor)d).DefaultY);
                else if (d is Double3DParamDescriptor) { Double3DParamDescriptor d3 = (Double3DParamDescriptor)d; setDouble3D(d.Name, d3.DefaultX, d3.DefaultY, d3.DefaultZ); }
                else if (d is RGBAParamDescriptor) { RGBAParamDescriptor c = (RGBAParamDescriptor)d; setColor(d.Name, new svfxColor(c.DefaultR, c.DefaultG, c.DefaultB, c.DefaultA)); }
                else if (d is RGBParamDescriptor) { RGBParamDescriptor c = (RGBParamDescriptor)d; setColor(d.Name, new svfxColor(c.DefaultR, c.DefaultG, c.DefaultB, 1)); }
                else if (d is BooleanParamDescriptor) setBoolean(d.Name, ((BooleanParamDescriptor)d).Default ? 1 : 0);
                else if (d is ChoiceParamDescriptor) setChoice(d.Name, ((ChoiceParamDescriptor)d).Default);
                else if (d is StringParamDescriptor) setString(d.Name, ((StringParamDescriptor)d).Default ?? "");
            }
        }

        #endregion

        #region Values (host side, IParameterInterface)

        public void setInt(String paramName, Int32 val) { ((ISetParamValue)this).setInt(paramName, val); }
        public void getInt(String paramName, out Int32 val) { Get<IntParamDescriptor>(paramName); val = m_Values.GetInt(paramName); }
        public void setInt2D(String paramName, Int32 valX, Int32 valY) { ((ISetParamValue)this).setInt2D(paramName, valX, valY); }
        public void getInt2D(String paramName, out Int32 valX, out Int32 valY)
        {
            PropertySet.Int2DValue v = m_Values.GetInt2D(paramName);
            valX = v.X; valY = v.Y;
        }
        public void setInt3D(String paramName, Int32 valX, Int32 valY, Int32 valZ) { ((ISetParamValue)this).setInt3D(paramName, valX, valY, valZ); }
        public void getInt3D(String paramName, out Int32 valX, out Int32 valY, out Int32 valZ)
        {
            PropertySet.Int3DValue v = m_Values.GetInt3D(paramName);
            valX = v.X; valY = v.Y; valZ = v.Z;
        }
        public void setDouble(String paramName, Double val) { ((ISetParamValue)this).setDouble(paramName, val); }
        public void getDouble(String paramName, out Double val) { val = m_Values.GetDouble(paramName); }
        public void setDouble2D(String paramName, Double valX, Double valY) { ((ISetParamValue)this).setDouble2D(paramName, valX, valY); }
        public void getDouble2D(String paramName, out Double valX, out Double valY)
        {
            PropertySet.Double2DValue v = m_Values.GetDouble2D(paramName);
            valX = v.X; valY = v.Y;
        }
        public void setDouble3D(String paramName, Double valX, Double valY, Double valZ) { ((ISetParamValue)this).setDouble3D(paramName, valX, valY, valZ); }
        public void getDouble3D(String paramName, out Double valX, out Double valY, out Double valZ)
        {
            PropertySet.Double3DValue v = m_Values.GetDouble3D(paramName);
            valX = v.X; valY = v.Y; valZ = v.Z;
        }
        public void setColor(String paramName, svfxColor val) { ((ISetParamValue)this).setColor(paramName, val); }
        public void getColor(String paramName, out svfxColor val)
        {
            PropertySet.ColorValue v = m_Values.GetColor(paramName);
            val = new svfxColor(v.R, v.G, v.B, v.A);
        }
        public void setBoolean(String paramName, Int32 val) { ((ISetParamValue)this).setBoolean(paramName, val); }
        public void getBoolean(String paramName, out Int32 val) { val = m_Values.GetBool(paramName) ? 1 : 0; }
        public void setChoice(String paramName, Int32 val) { ((ISetParamValue)this).setChoice(paramName, val); }
        public void getChoice(String paramName, out Int32 val) { val = m_Values.GetEnumIdx(paramName); }
        public void setString(String paramName, String val) { ((ISetParamValue)this).setString(paramName, val); }

        /// <summary>
        /// Copies the host's pixels (32 bits per pixel, BGRA) into a bitmap of the parameter.
        /// </summary>
        public void setImage(String paramName, IntPtr ptrScan0, Int32 cx, Int32 cy, Int32 stride)
        {
            Bitmap bmp = null;
            if (ptrScan0 != IntPtr.Zero && cx > 0 && cy > 0)
            {
                bmp = new Bitmap(cx, cy, PixelFormat.Format32bppArgb);
                BitmapData bd = bmp.LockBits(new Rectangle(0, 0, cx, cy), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                byte[] row = new byte[cx * 4];
                for (int y = 0; y < cy; y++)
                {
                    Marshal.Copy(new IntPtr(ptrScan0.ToInt64() + (long)y * stride), row, 0, row.Length);
                    Marshal.Copy(row, 0, new IntPtr(bd.Scan0.ToInt64() + (long)y * bd.Stride), row.Length);
                }
                bmp.UnlockBits(bd);
            }
            ((ISetParamValue)this).setImage(paramName, bmp);
        }

        #endregion

        #region ISetParamValue

        private void Refresh(string paramName)
        {
            if (m_Panel != null)
                m_Panel.UpdateValue(paramName);
        }

        void ISetParamValue.setInt(string paramName, Int32 val) { Get<IntParamDescriptor>(paramName); m_Values.SetInt(paramName, val); Refresh(paramName); }
        void ISetParamValue.setInt2D(string paramName, Int32 valX, Int32 valY) { Get<Int2DParamDescriptor>(paramName); m_Values.SetInt2D(paramName, valX, valY); Refresh(paramName); }
        void ISetParamValue.setInt3D(string paramName, Int32 valX, Int32 valY, Int32 valZ) { Get<Int3DParamDescriptor>(paramName); m_Values.SetInt3D(paramName, valX, valY, valZ); Refresh(paramName); }
        void ISetParamValue.setDouble(string paramName, Double val) { Get<DoubleParamDescriptor>(paramName); m_Values.SetDouble(paramName, val); Refresh(paramName); }
        void ISetParamValue.setDouble2D(string paramName, Double valX, Double valY) { Get<Double2DParamDescriptor>(paramName); m_Values.SetDouble2D(paramName, valX, valY); Refresh(paramName); }
        void ISetParamValue.setDouble3D(string paramName, Double valX, Double valY, Double valZ) { Get<Double3DParamDescriptor>(paramName); m_Values.SetDouble3D(paramName, valX, valY, valZ); Refresh(paramName); }
        void ISetParamValue.setColor(string paramName, svfxColor val)
        {
            ParamDescriptor d = Get(paramName);
            if (!(d is RGBAParamDescriptor || d is RGBParamDescriptor))
                throw new ArgumentException("parameter has another type: " + paramName);
            m_Values.SetColor(paramName, val.r, val.g, val.b, (d is RGBAParamDescriptor) ? val.a : 1.0);
            Refresh(paramName);
        }
        void ISetParamValue.setBoolean(string paramName, Int32 val) { Get<BooleanParamDescriptor>(paramName); m_Values.SetBool(paramName, val != 0); Refresh(paramName); }
        void ISetParamValue.setChoice(string paramName, Int32 val)
        {
            ChoiceParamDescriptor d = Get<ChoiceParamDescriptor>(paramName);
            m_Values.SetEnum(paramName, val, (val >= 0 && val < d.Options.Count) ? d.Options[val] : null);
            Refresh(paramName);
        }
        void ISetParamValue.setString(string paramName, string val) { Get<StringParamDescriptor>(paramName); m_Values.SetString(paramName, val); Refresh(paramName); }
        void ISetParamValue.setImage(string paramName, Bitmap img) { Get<ImageParamDescriptor>(paramName); m_Values.SetImage(paramName, img); Refresh(paramName); }

        void ISetParamValue.setParamIsAnimated(string paramName, Int32 animated) { setParamIsAnimated(paramName, animated); }

        public void setParamEnable(string paramName, bool enable)
        {
            Get(paramName).Enabled = enable;
            if (m_Panel != null)
                m_Panel.UpdateParamState(paramName);
        }

        public void setParamVisible(string paramName, bool visible)
        {
            Get(paramName).IsSecret = !visible;
            updateControlsVisible();
        }

        void ISetParamValue.setGroupExpanded(string paramName, bool expanded)
        {
            Get<GroupParamDescriptor>(paramName).Expanded = expanded;
            updateControlsVisible();
        }

        void ISetParamValue.setParameterExpanded(string paramName, bool expanded)
        {
            Get(paramName).ParameterExpanded = expanded;
            updateControlsVisible();
        }

        void ISetParamValue.setPersistentMessage(Int32 type, string message)
        {
            m_MessageType = type;
            m_Message = message;
            if (m_Panel != null)
                m_Panel.UpdateMessage();
        }

        public void setLabel(string paramName, string label, bool updatelayout)
        {
            ParamDescriptor d = Get(paramName);
            d.Label = label;
            d.LabelDirty = true;
            if (updatelayout && m_Panel != null)
                m_Panel.UpdateLabels();
        }

        /// <summary>
        /// Applies changed ranges, options and labels of a parameter to its controls.
        /// </summary>
        public void updateParamMetadata(string paramName)
        {
            ParamDescriptor d = Get(paramName);
            if (m_Panel != null)
                m_Panel.UpdateMetadata(d);
            d.MetadataDirty = false;
        }

        public void updateControlsVisible()
        {
            if (m_Panel != null && m_UpdateDepth == 0)
                m_Panel.LayoutRows();
        }

        void ISetParamValue.setImageGrabFromTrimmer(string paramName, bool bGrabFromTrimmer) { setImageGrabFromTrimmer(paramName, bGrabFromTrimmer); }

        #endregion

        #region Settings

        public void setEnableParam(String paramName, Int32 val) { setParamEnable(paramName, val != 0); }
        public void setShowParam(String paramName, Int32 val) { setParamVisible(paramName, val != 0); }
        public void setGroupExpanded(String paramName, Int32 val) { ((ISetParamValue)this).setGroupExpanded(paramName, val != 0); }
        public void setParameterExpanded(String paramName, Int32 val) { ((ISetParamValue)this).setParameterExpanded(paramName, val != 0); }

        public void beginUIUpdate()
        {
            m_UpdateDepth++;
            if (m_Panel != null && m_UpdateDepth == 1)
                m_Panel.SuspendLayout();
        }

        /// <summary>
        /// Applies what changed since beginUIUpdate: metadata of the parameters marked dirty,
        /// labels, and the layout.
        /// </summary>
        public void endUIUpdate()
        {
            if (m_UpdateDepth == 0)
                return;
            m_UpdateDepth--;
            if (m_UpdateDepth > 0)
                return;
            if (m_Panel != null)
            {
                m_Panel.ResumeLayout(false);
                if (m_Panel.RowCount != m_Params.Params.Count)
                    m_Panel.BuildRows();
                foreach (ParamDescriptor d in m_Params.Params)
                    if (d.MetadataDirty)
                        updateParamMetadata(d.Name);
                m_Panel.UpdateLabels();
                m_Panel.LayoutRows();
            }
        }

        /// <summary>
        /// The owner may show its own about box; otherwise the header info is shown.
        /// </summary>
        public void ShowPluginAbout()
        {
            Int32 handled = 0;
            if (m_Owner != null)
                m_Owner.tryAboutOverride(out handled);
            if (handled == 0)
                MessageBox.Show(AboutText, PluginName ?? "");
        }

        public string AboutText
        {
            get
            {
                return String.Format("{0}\n{1}\n{2}\n{3} {4}.{5}", PluginName, Company, PluginDescription, PluginGrouping, VersionMajor, VersionMinor);
            }
        }

        public void setOwner(IParameterInterfaceOwner owner)
        {
            m_Owner = owner;
        }

        public void setShowAnimationToggles(int show)
        {
            m_ShowAnimationToggles = show != 0;
            if (m_Panel != null)
                m_Panel.LayoutRows();
        }

        public void setPersistentMessage(Int32 msgtype, String message)
        {
            ((ISetParamValue)this).setPersistentMessage(msgtype, message);
        }

        public void setHeaderInfo(String company, String pluginName, String pluginGrouping, String pluginDescription, int verMajor, int verMinor)
        {
            Company = company;
            PluginName = pluginName;
            PluginGrouping = pluginGrouping;
            PluginDescription = pluginDescription;
            VersionMajor = verMajor;
            VersionMinor = verMinor;
        }

        #endregion

        #region Window

        /// <summary>
        /// Builds the control panel (once) and gives its window handle.
        /// </summary>
        public void CreateControlUI(out IntPtr hwndChild)
        {
            if (m_Panel == null || m_Panel.IsDisposed)
            {
                m_Panel = new ParameterPanel(this);
                m_Panel.UpdateStyle(Controller.Styles);
                m_Panel.BuildRows();
            }
            hwndChild = m_Panel.Handle;
        }

        public void GetPreferredSize(out Int32 width, out Int32 height)
        {
            Size s = (m_Panel != null) ? m_Panel.PreferredPanelSize : new Size(ParameterPanel.DefaultWidth, 0);
            width = s.Width;
            height = s.Height;
        }

        public void SetViewMode(Int32 viewmode)
        {
            m_ViewMode = viewmode;
            if (m_Panel != null)
                m_Panel.LayoutRows();
        }

        /// <summary>
        /// Shows the controls in a dialog of their own; returns the DialogResult.
        /// </summary>
        public Int32 ShowDialog()
        {
            IntPtr hwnd;
            CreateControlUI(out hwnd);
            using (Form f = new Form())
            {
                f.Text = PluginName ?? "";
                f.FormBorderStyle = FormBorderStyle.SizableToolWindow;
                f.ClientSize = m_Panel.PreferredPanelSize;
                m_Panel.Dock = DockStyle.Fill;
                f.Controls.Add(m_Panel);
                int result = (int)f.ShowDialog();
                f.Controls.Remove(m_Panel);
                m_Panel.Dock = DockStyle.None;
                return result;
            }
        }

        /// <summary>
        /// Text to show for a string value in displaystringlength characters: rich text as its
        /// plain text, paths shortened in the middle, anything longer cut with "...".
        /// </summary>
        public String getDisplayString(String value, StringParamSubType subType, int displaystringlength)
        {
            if (value == null)
                return "";
            string text = value;
            if (subType == StringParamSubType.RichTextFormat && value.Trim().StartsWith("{\\rtf"))
            {
                try
                {
                    StringBuilder sb = new StringBuilder();
                    Block block = TextFormat.TextFromRtf(RtfLibrary.ParseRtf(value));
                    for (int n = 0; n < block.Lines.Count; n++)
                    {
                        if (n > 0)
                            sb.Append(' ');
                        foreach (Span s in block.Lines[n].Spans)
                            sb.Append(s.Text);
                    }
                    text = sb.ToString();
                }
                catch (Exception)
                {
                }
            }
            if (displaystringlength <= 0 || text.Length <= displaystringlength)
                return text;
            if (displaystringlength <= 3)
                return text.Substring(0, displaystringlength);
            switch (subType)
            {
                case StringParamSubType.FilePathNew:
                case StringParamSubType.FilePathExisting:
                case StringParamSubType.DirectoryPathNew:
                case StringParamSubType.DirectoryPathExisting:
                    int keep = displaystringlength - 3;
                    int tail = keep / 2 + keep % 2;
                    return text.Substring(0, keep - tail) + "..." + text.Substring(text.Length - tail);
                default:
                    return text.Substring(0, displaystringlength - 3) + "...";
            }
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Writes the values as the PropertySet's XML.
        /// </summary>
        public void Serialize(IStream stream)
        {
            MemoryStream ms = new MemoryStream();
            m_Values.Save(ms);
            byte[] data = ms.ToArray();
            stream.Write(data, data.Length, IntPtr.Zero);
        }

        /// <summary>
        /// Reads cbStream bytes of PropertySet XML and sets the values of the parameters they name
        /// (of the same type); values of unknown names are skipped. A malformed stream changes
        /// nothing.
        /// </summary>
        public void Deserialize(IStream stream, int cbStream)
        {
            byte[] data = new byte[Math.Max(0, cbStream)];
            int total = 0;
            IntPtr pcb = Marshal.AllocCoTaskMem(4);
            try
            {
                while (total < data.Length)
                {
                    byte[] chunk = new byte[data.Length - total];
                    stream.Read(chunk, chunk.Length, pcb);
                    int read = Marshal.ReadInt32(pcb);
                    if (read <= 0)
                        break;
                    Array.Copy(chunk, 0, data, total, read);
                    total += read;
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(pcb);
            }
            PropertySet loaded = PropertySet.Load(new MemoryStream(data, 0, total));
            if (loaded != null)
                ApplyValues(loaded);
        }

        /// <summary>
        /// Takes the values of another set for the parameters defined here.
        /// </summary>
        public void ApplyValues(PropertySet loaded)
        {
            for (int n = 0; n < loaded.NumberOfProperties; n++)
            {
                string name = loaded.GetPropertyByIndex(n);
                ParamDescriptor d = m_Params.getParamDescriptor(name);
                if (d == null)
                    continue;
                try
                {
                    switch (loaded.GetPropertyType(name))
                    {
                        case OFXParam.ParamTypeEnum.Int: setInt(name, loaded.GetInt(name)); break;
                        case OFXParam.ParamTypeEnum.Int2D: setInt2D(name, loaded.GetInt2D(name).X, loaded.GetInt2D(name).Y); break;
                        case OFXParam.ParamTypeEnum.Int3D: { PropertySet.Int3DValue v = loaded.GetInt3D(name); setInt3D(name, v.X, v.Y, v.Z); break; }
                        case OFXParam.ParamTypeEnum.Double: setDouble(name, loaded.GetDouble(name)); break;
                        case OFXParam.ParamTypeEnum.Double2D: setDouble2D(name, loaded.GetDouble2D(name).X, loaded.GetDouble2D(name).Y); break;
                        case OFXParam.ParamTypeEnum.Double3D: { PropertySet.Double3DValue v = loaded.GetDouble3D(name); setDouble3D(name, v.X, v.Y, v.Z); break; }
                        case OFXParam.ParamTypeEnum.RGBA: { PropertySet.ColorValue v = loaded.GetColor(name); setColor(name, new svfxColor(v.R, v.G, v.B, v.A)); break; }
                        case OFXParam.ParamTypeEnum.Boolean: setBoolean(name, loaded.GetBool(name) ? 1 : 0); break;
                        case OFXParam.ParamTypeEnum.Choice: setChoice(name, loaded.GetEnumIdx(name)); break;
                        case OFXParam.ParamTypeEnum.String: setString(name, loaded.GetString(name)); break;
                    }
                }
                catch (ArgumentException)
                {
                    // a value whose parameter is now of another type is skipped
                }
            }
        }

        #endregion

        #region User edits (from the panel)

        /// <summary>
        /// Stores a value the user changed and tells the owner.
        /// </summary>
        internal void UserChanged(ParamDescriptor d, params double[] v)
        {
            string name = d.Name;
            IParameterInterfaceOwner o = m_Owner;
            if (d is IntParamDescriptor) { m_Values.SetInt(name, (int)v[0]); if (o != null) o.valueChangedInt(name, (int)v[0]); }
            else if (d is Int2DParamDescriptor) { m_Values.SetInt2D(name, (int)v[0], (int)v[1]); if (o != null) o.valueChangedInt2D(name, (int)v[0], (int)v[1]); }
            else if (d is Int3DParamDescriptor) { m_Values.SetInt3D(name, (int)v[0], (int)v[1], (int)v[2]); if (o != null) o.valueChangedInt3D(name, (int)v[0], (int)v[1], (int)v[2]); }
            else if (d is DoubleParamDescriptor) { m_Values.SetDouble(name, v[0]); if (o != null) o.valueChangedDouble(name, v[0]); }
            else if (d is Double2DParamDescriptor) { m_Values.SetDouble2D(name, v[0], v[1]); if (o != null) o.valueChangedDouble2D(name, v[0], v[1]); }
            else if (d is Double3DParamDescriptor) { m_Values.SetDouble3D(name, v[0], v[1], v[2]); if (o != null) o.valueChangedDouble3D(name, v[0], v[1], v[2]); }
            else if (d is RGBAParamDescriptor || d is RGBParamDescriptor)
            {
                double a = (d is RGBAParamDescriptor) ? v[3] : 1.0;
                m_Values.SetColor(name, v[0], v[1], v[2], a);
                if (o != null) o.valueChangedColor(name, new svfxColor(v[0], v[1], v[2], a));
            }
            else if (d is BooleanParamDescriptor) { m_Values.SetBool(name, v[0] != 0); if (o != null) o.valueChangedBoolean(name, v[0] != 0 ? 1 : 0); }
            else if (d is ChoiceParamDescriptor)
            {
                ChoiceParamDescriptor c = (ChoiceParamDescriptor)d;
                int ix = (int)v[0];
                m_Values.SetEnum(name, ix, (ix >= 0 && ix < c.Options.Count) ? c.Options[ix] : null);
                if (o != null) o.valueChangedChoice(name, ix);
            }
            if (d is ValueParamDescriptor)
                ((ValueParamDescriptor)d).TriggerValueChange();
        }

        internal void UserChangedString(ParamDescriptor d, string value)
        {
            m_Values.SetString(d.Name, value);
            if (m_Owner != null)
                m_Owner.valueChangedString(d.Name, value);
            ((ValueParamDescriptor)d).TriggerValueChange();
        }

        internal void UserPressed(ParamDescriptor d)
        {
            if (m_Owner != null)
                m_Owner.buttonPressed(d.Name);
        }

        internal void UserToggledAnimation(ParamDescriptor d, bool on)
        {
            d.IsAnimated = on;
            if (m_Owner != null)
                m_Owner.toggleAnimation(d.Name, on ? 1 : 0);
        }

        internal void UserToggledGroup(GroupParamDescriptor g)
        {
            g.Expanded = !g.Expanded;
            if (m_Owner != null)
                m_Owner.toggleGroupExpand(g.Name, g.Expanded ? 1 : 0);
            updateControlsVisible();
        }

        internal void UserActivated(ParamDescriptor d)
        {
            if (m_Owner != null)
                m_Owner.activeParameterChanged(d.Name);
        }

        internal void UserRequestedHostImage(ParamDescriptor d, string host)
        {
            if (m_Owner != null)
                m_Owner.getHostImage(d.Name, host);
        }

        internal void PanelSizeChanged(Size s)
        {
            if (m_Owner != null)
                m_Owner.controlSizeChanged(s.Width, s.Height);
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Drawing;

namespace Sony.RaldaVo.VideoEffectsUI.OFXParam
{
    /// <summary>
    /// Serializable dictionary holding all properites in a plugin and 
    /// strongly typed notification methods.
    /// </summary>
    public class PropertySet
    {
        // Xml serialize elements in order
        [
            XmlElement("Int2D", typeof(Int2DValue)),
            XmlElement("Boolean", typeof(BoolValue)),
            XmlElement("Int", typeof(IntValue)),
            XmlElement("Color", typeof(ColorValue)),
            XmlElement("Double2D", typeof(Double2DValue)),
            XmlElement("Double3D", typeof(Double3DValue)),
            XmlElement("Double", typeof(DoubleValue)),
            XmlElement("Int3D", typeof(Int3DValue)),
            XmlElement("Choice", typeof(EnumValue)),
            XmlElement("String", typeof(StringValue))
        ]
        public List<PropertyValue> PropertiesInOrder = new List<PropertyValue>();

        // separate dictionary referencing the same properties by their unique name (filled after deserialization)
        private Dictionary<string, PropertyValue> PropertiesByName = new Dictionary<string,PropertyValue>();

        // key -> type mapping
        private Dictionary<string, ParamTypeEnum> PropertyTypes = new Dictionary<string, ParamTypeEnum>();

        // key -> value mappings
        private Dictionary<string, DoubleValue> DoubleValues = new Dictionary<string, DoubleValue>();
        private Dictionary<string, Double2DValue> Double2DValues = new Dictionary<string, Double2DValue>();
        private Dictionary<string, Double3DValue> Double3DValues = new Dictionary<string, Double3DValue>();
        private Dictionary<string, IntValue> IntValues = new Dictionary<string, IntValue>();
        private Dictionary<string, Int2DValue> Int2DValues = new Dictionary<string, Int2DValue>();
        private Dictionary<string, Int3DValue> Int3DValues = new Dictionary<string, Int3DValue>();
        private Dictionary<string, EnumValue> EnumValues = new Dictionary<string, EnumValue>();
        private Dictionary<string, StringValue> StringValues = new Dictionary<string, StringValue>();
        private Dictionary<string, ImageValue> ImageValues = new Dictionary<string, ImageValue>();
        private Dictionary<string, BoolValue> BoolValues = new Dictionary<string, BoolValue>();
        private Dictionary<string, ColorValue> ColorValues = new Dictionary<string, ColorValue>();

        /// <summary>
        /// Number of all properties
        /// </summary>
        [XmlIgnore]
        public int NumberOfProperties
        {
            // Counts every property of every type, including images.
            get { return PropertiesInOrder.Count; }
        }

        /// <summary>
        /// Get the unique name of a property
        /// </summary>
        /// <param name="idx">index from 0 to NumberOfProperties - 1</param>
        /// <returns>unique property name</returns>
        public string GetPropertyByIndex(int idx)
        {
            // An index outside 0..NumberOfProperties-1 throws ArgumentOutOfRangeException. The
            // order is the order of first Set, or the order of the elements in the loaded XML.
            return PropertiesInOrder[idx].Name;
        }

        /// <summary>
        /// Returns the type (enum) of the specified (unique) property 
        /// </summary>
        /// <param name="property">property to query</param>
        /// <returns>property type</returns>
        public ParamTypeEnum GetPropertyType(string property)
        {
            // An unknown name throws KeyNotFoundException.
            return PropertyTypes[property];
        }
        
        #region Notifications

        public delegate void ValueChangedDelegate(string variable);
        public delegate void ValueChangedDoubleDelegate(string variable, double newvalue);
        public delegate void ValueChangedDouble2DDelegate(string variable, double newvalueX, double newvalueY);
        public delegate void ValueChangedDouble3DDelegate(string variable, double newvalueX, double newvalueY, double newvalueZ);
        public delegate void ValueChangedIntDelegate(string variable, int newvalue);
        public delegate void ValueChangedInt2DDelegate(string variable, int newvalueX, int newvalueY);
        public delegate void ValueChangedInt3DDelegate(string variable, int newvalueX, int newvalueY, int newvalueZ);
        public delegate void ValueChangedEnumDelegate(string variable, int selectionidx, string selectionstr);
        public delegate void ValueChangedStringDelegate(string variable, string selectionstr);
        public delegate void ValueChangedImageDelegate(string variable, Image img);
        public delegate void ValueChangedBoolDelegate(string variable, bool newvalue);
        public delegate void ValueChangedColorDoublesDelegate(string variable, double r, double g, double b, double a);

        // Notification events
        public event ValueChangedDelegate ValueChanged;
        public event ValueChangedDoubleDelegate ValueChangedDouble;
        public event ValueChangedDouble2DDelegate ValueChangedDouble2D;
        public event ValueChangedDouble3DDelegate ValueChangedDouble3D;
        public event ValueChangedIntDelegate ValueChangedInt;
        public event ValueChangedInt2DDelegate ValueChangedInt2D;
        public event ValueChangedInt3DDelegate ValueChangedInt3D;
        public event ValueChangedEnumDelegate ValueChangedEnum;
        public event ValueChangedStringDelegate ValueChangedString;
        public event ValueChangedImageDelegate ValueChangedImage;
        public event ValueChangedBoolDelegate ValueChangedBool;
        public event ValueChangedColorDoublesDelegate ValueChangedColor;

        #endregion

        #region Native Properties/Notifications

        #region Doubles

        /// <summary>
        /// Set Double double
        /// </summary>
        /// <param name="variable">unique name of the property</param>
        /// <param name="newvalue">value to set</param>
        /// <remarks>When invoked, two notifications (events) are fired</remarks>
        public void SetDouble(string variable, double newvalue)
        {
            // An existing entry is updated in place. The property keeps its original position in
            // PropertiesInOrder, and objects already handed out by the getters see the new value.
            if (DoubleValues.ContainsKey(variable))
            {
                DoubleValues[variable].Value = newvalue;
            }
            else
            {
                // A new name is added to the typed map, the ordered list and PropertyTypes. A name
                // already used by another type makes PropertyTypes.Add throw, after the first two
                // have already been updated.
                DoubleValue val = new DoubleValue(variable, newvalue);
                DoubleValues.Add(variable, val);
                PropertiesInOrder.Add(val);
                // Names share one PropertyTypes map, so they must be unique across all value
                // types, not only within Double.
                PropertyTypes.Add(variable, ParamTypeEnum.Double);
            }

            // Both events fire on every call, even when the value did not change. The typed event
            // always fires before the generic one.
            if (ValueChangedDouble != null) ValueChangedDouble(variable, newvalue);
            if (ValueChanged != null) ValueChanged(variable);
        }

        /// <summary>
        /// Get Double property
        /// </summary>
        /// <param name="variable">unique name of the property</param>
        /// <returns>double value</returns>
        public double GetDouble(string variable)
        {
            // Throws KeyNotFoundException if the name was never set as a double, including when it
            // exists under another type.
            return DoubleValues[variable].Value;
        }

        #endregion

        #region Double2D

        /// <summary>
        /// Set Double2D values
        /// </summary>
        /// <param name="variable">unique name of the property</param>
        /// <param name="newvalueX">x value</param>
        /// <param name="newvalueY">y value</param>
        /// <remarks>When invoked, two notifications (events) are fired</remarks>
        public void SetDouble2D(string variable, double newvalueX, double newvalueY)
        {
            // Both coordinates are overwritten together, with no partial update.
            if (Double2DValues.ContainsKey(variable))
            {
                Double2DValues[variable].X = newvalueX;
                Double2DValues[variable].Y = newvalueY;
            }
            else
            {
                Double2DValue val = new Double2DValue(variable, newvalueX, newvalueY);
                Double2DValues.Add(variable, val);
                PropertiesInOrder.Add(val);
                PropertyTypes.Add(variable, ParamTypeEnum.Double2D);
            }

            if (ValueChangedDouble2D != null) ValueChangedDouble2D(variable, newvalueX, newvalueY);
            if (ValueChanged != null) ValueChanged(variable);
        }

        /// <summary>
        /// Get Double2D values
        /// </summary>
        /// <param name="variable">unique name of the property</param>
        /// <returns>Double2D values</returns>
        public Double2DValue GetDouble2D(string variable)
        {
            // Returns the stored object itself. Writing X or Y on it changes the set without
            // firing any event.
            return Double2DValues[variable];
        }

        #endregion

        #region Double3D

        /// <summary>
        /// Set Double3D values
        /// </summary>
        /// <param name="variable">unique name of the property</param>
        /// <param name="newvalueX">x value</param>
        /// <param name="newvalueY">y value</param>
        /// <param name="newvalueZ">z value</param>
        /// <remarks>When invoked, two notifications (events) are fired</remarks>
        public void SetDouble3D(string variable, double newvalueX, double newvalueY, double newvalueZ)
        {
            // All three coordinates are overwritten in place.
            if (Double3DValues.ContainsKey(variable))
            {
                Double3DValues[variable].X = newvalueX;
                Double3DValues[variable].Y = newvalueY;
                Double3DValues[variable].Z = newvalueZ;
            }
            else
            {
                Double3DValue val = new Double3DValue(variable, newvalueX, newvalueY, newvalueZ);
                Double3DValues.Add(variable, val);
                PropertiesInOrder.Add(val);
                PropertyTypes.Add(variable, ParamTypeEnum.Double3D);
            }

            if (ValueChangedDouble3D != null) ValueChangedDouble3D(variable, newvalueX, newvalueY, newvalueZ);
            if (ValueChanged != null) ValueChanged(variable);
        }

        /// <summary>
        /// Get Double3D
        /// </summary>
        /// <param name="variable">unique name of the property</param>
        /// <returns>Double3D</returns>
        public Double3DValue GetDouble3D(string variable)
        {
            // Returns the stored object. Changes made through it fire no event.
            return Double3DValues[variable];
        }

        #endregion

        #region Integers

        /// <summary>
        /// Set integer value
        /// </summary>
        /// <param name="variable">unique name of the property</param>
        /// <param name="newvalue">value to set</param>
        /// <remarks>When invoked, two notifications (events) are fired</remarks>
        public void SetInt(string variable, int newvalue)
        {
            if (IntValues.ContainsKey(variable))
            {
                IntValues[variable].Value = newvalue;
            }
            else
            {
                IntValue val = new IntValue(variable, newvalue);
                IntValues.Add(variable, val);
                PropertiesInOrder.Add(val);
                PropertyTypes.Add(variable, ParamTypeEnum.Int);
            }

            if (ValueChangedInt != null) ValueChangedInt(variable, newvalue);
            if (ValueChanged != null) ValueChanged(variable);
        }

        /// <summary>
        /// Get Integer property
        /// </summary>
        /// <param name="variable">unique name of the property</param>
        /// <returns>int value</returns>
        public int GetInt(string variable)
        {
            return IntValues[variable].Value;
        }

        #endregion

        #region Int2D

        /// <summary>
        /// Set Int2D values
        /// </summary>
        /// <param name="variable">unique name of the property</param>
        /// <param name="newvalueX">x value</param>
        /// <param name="newvalueY">y value</param>
        /// <remarks>When invoked, two notifications (events) are fired</remarks>
        public void SetInt2D(string variable, int newvalueX, int newvalueY)
        {
            if (Int2DValues.ContainsKey(variable))
            {
                Int2DValues[variable].X = newvalueX;
                Int2DValues[variable].Y = newvalueY;
            }
            else
            {
                Int2DValue val = new Int2DValue(variable, newvalueX, newvalueY);
                Int2DValues.Add(variable, val);
                PropertiesInOrder.Add(val);
                PropertyTypes.Add(variable, ParamTypeEnum.Int2D);
            }

            if (ValueChangedInt2D != null) ValueChangedInt2D(variable, newvalueX, newvalueY);
            if (ValueChanged != null) ValueChanged(variable);
        }

        /// <summary>
        /// Get Int2D values
        /// </summary>
        /// <param name="variable">unique name of the property</param>
        /// <returns>Int2D values</returns>
        public Int2DValue GetInt2D(string variable)
        {
            // Returns the stored object. Changes made through it fire no event.
            return Int2DValues[variable];
        }

        #endregion

        #region Int3D

        /// <summary>
        /// Set Int3D values
        /// </summary>
        /// <param name="variable">unique name of the property</param>
        /// <param name="newvalueX">x value</param>
        /// <param name="newvalueY">y value</param>
        /// <param name="newvalueZ">z value</param>
        /// <remarks>When invoked, two notifications (events) are fired</remarks>
        public void SetInt3D(string variable, int newvalueX, int newvalueY, int newvalueZ)
        {
            // All three coordinates are overwritten in place.
            if (Int3DValues.ContainsKey(variable))
            {
                Int3DValues[variable].X = newvalueX;
                Int3DValues[variable].Y = newvalueY;
                Int3DValues[variable].Z = newvalueZ;
            }
            else
            {
                Int3DValue val = new Int3DValue(variable, newvalueX, newvalueY, newvalueZ);
                Int3DValues.Add(variable, val);
                PropertiesInOrder.Add(val);
                PropertyTypes.Add(variable, ParamTypeEnum.Int3D);
            }

            if (ValueChangedInt3D != null) ValueChangedInt3D(variable, newvalueX, newvalueY, newvalueZ);
            if (ValueChanged != null) ValueChanged(variable);
        }

        /// <summary>
        /// Get Int3D
        /// </summary>
        /// <param name="variable">unique name of the property</param>
        /// <returns>Int3D</returns>
        public Int3DValue GetInt3D(string variable)
        {
            // Returns the stored object. Changes made through it fire no event.
            return Int3DValues[variable];
        }

        #endregion

        #region Enums

        /// <summary>
        /// Set enum selection (may also add enum if necessary)
        /// </summary>
        /// <param name="variable">unique name of the property</param>
        /// <param name="newidx">selection index</param>
        /// <param name="newsel">selection name</param>
        /// <remarks>When invoked, two notifications (events) are fired</remarks>
        public void SetEnum(string variable, int newidx, string newsel)
        {
            // Index and string are stored as given. Nothing checks that they name the same choice.
            if (EnumValues.ContainsKey(variable))
            {
                EnumValues[variable].Index = newidx;
                EnumValues[variable].Value = newsel;
            }
            else
            {
                EnumValue val = new EnumValue(variable, newidx, newsel);
                EnumValues.Add(variable, val);
                PropertiesInOrder.Add(val);
                PropertyTypes.Add(variable, ParamTypeEnum.Choice);
            }

            // Listeners receive both the index and the string exactly as passed in.
            if (ValueChangedEnum != null) ValueChangedEnum(variable, newidx, newsel);
            if (ValueChanged != null) ValueChanged(variable);
        }

        /// <summary>
        /// Get enum selection index
        /// </summary>
        /// <param name="variable">unique name of the property</param>
        /// <returns>currently selected enum index</returns>
        public int GetEnumIdx(string variable)
        {
            return EnumValues[variable].Index;
        }

        /// <summary>
        /// Get enum selection string
        /// </summary>
        /// <param name="variable">unique name of the property</param>
        /// <returns>currently selected enum string</returns>
        public string GetEnumStr(string variable)
        {
            // Returns the stored string, which is set independently of the index.
            return EnumValues[variable].Value;
        }

        #endregion

        #region Strings

        /// <summary>
        /// Set string
        /// </summary>
        /// <param name="variable">unique name of the property</param>
        /// <param name="newsel">new value</param>
        /// <remarks>When invoked, two notifications (events) are fired</remarks>
        public void SetString(string variable, string newsel)
        {
            // A null string is accepted and stored.
            if (StringValues.ContainsKey(variable))
            {
                StringValues[variable].Value = newsel;
            }
            else
            {
                StringValue val = new StringValue(variable, newsel);
                StringValues.Add(variable, val);
                PropertiesInOrder.Add(val);
                PropertyTypes.Add(variable, ParamTypeEnum.String);
            }

            if (ValueChangedString != null) ValueChangedString(variable, newsel);
            if (ValueChanged != null) ValueChanged(variable);
        }

        /// <summary>
        /// Get String property
        /// </summary>
        /// <param name="variable">unique name of the property</param>
        /// <returns>string value</returns>
        public string GetString(string variable)
        {
            return StringValues[variable].Value;
        }

        #endregion

        #region Images

        /// <summary>
        /// Set an image
        /// </summary>
        /// <param name="variable">unique name of the property</param>
        /// <param name="newsel">image</param>
        /// <remarks>When invoked, two notifications (events) are fired</remarks>
        public void SetImage(string variable, Bitmap newsel)
        {
            // The bitmap reference is stored, not a copy. Disposing it elsewhere affects the
            // stored value.
            if (ImageValues.ContainsKey(variable))
            {
                ImageValues[variable].Value = newsel;
            }
            else
            {
                ImageValue val = new ImageValue(variable, newsel);
                ImageValues.Add(variable, val);
                PropertiesInOrder.Add(val);
                PropertyTypes.Add(variable, ParamTypeEnum.Image);
            }

            // Listeners get the same instance that was stored.
            if (ValueChangedImage != null) ValueChangedImage(variable, newsel);
            if (ValueChanged != null) ValueChanged(variable);
        }

        /// <summary>
        /// Get image
        /// </summary>
        /// <param name="variable">unique name of the property</param>
        /// <returns>Bitmap</returns>
        public Bitmap GetImage(string variable)
        {
            // Returns the same Bitmap instance that was passed to SetImage.
            return ImageValues[variable].Value;
        }

        #endregion

        #region Booleans

        /// <summary>
        /// Set boolean
        /// </summary>
        /// <param name="variable">unique name of the property</param>
        /// <param name="newvalue">value to set</param>
        /// <remarks>When invoked, two notifications (events) are fired</remarks>
        public void SetBool(string variable, bool newvalue)
        {
            if (BoolValues.ContainsKey(variable))
            {
                BoolValues[variable].Value = newvalue;
            }
            else
            {
                BoolValue val = new BoolValue(variable, newvalue);
                BoolValues.Add(variable, val);
                PropertiesInOrder.Add(val);
                PropertyTypes.Add(variable, ParamTypeEnum.Boolean);
            }

            // The typed event fires before the generic ValueChanged, as in every setter.
            if (ValueChangedBool != null) ValueChangedBool(variable, newvalue);
            if (ValueChanged != null) ValueChanged(variable);
        }

        /// <summary>
        /// Get Boolean property
        /// </summary>
        /// <param name="variable">unique name of the property</param>
        /// <returns>bool value</returns>
        public bool GetBool(string variable)
        {
            return BoolValues[variable].Value;
        }

        #endregion

        #region Colors

        /// <summary>
        /// Set color
        /// </summary>
        /// <param name="variable">unique name of the property</param>
        /// <param name="r">red value [0..1]</param>
        /// <param name="g">green value [0..1]</param>
        /// <param name="b">blue value [0..1]</param>
        /// <param name="a">alpha value [0..1]</param>
        /// <remarks>When invoked, two notifications (events) are fired</remarks>
        public void SetColor(string variable, double r, double g, double b, double a)
        {
            // The documented [0..1] range is not enforced. Values outside it are stored and passed
            // to listeners unchanged.
            if (ColorValues.ContainsKey(variable))
            {
                ColorValues[variable].R = r;
                ColorValues[variable].G = g;
                ColorValues[variable].B = b;
                ColorValues[variable].A = a;
            }
            else
            {
                ColorValue val = new ColorValue(variable, r, g, b, a);
                ColorValues.Add(variable, val);
                PropertiesInOrder.Add(val);
                PropertyTypes.Add(variable, ParamTypeEnum.RGBA);
            }

            // Listeners receive the four doubles, not the ColorValue object.
            if (ValueChangedColor != null) ValueChangedColor(variable, r, g, b, a);
            if (ValueChanged != null) ValueChanged(variable);
        }

        /// <summary>
        /// Get color
        /// </summary>
        /// <param name="variable">unique name of the property</param>
        /// <returns>ColorValue</returns>
        public ColorValue GetColor(string variable)
        {
            // Returns the stored object. Changes made through it fire no event.
            return ColorValues[variable];
        }

        #endregion

        #endregion // Native properties

        #region Serialization logic

        /// <summary>
        /// Save serialized XML to file
        /// </summary>
        /// <param name="filename">filename</param>
        public void Save(string filename)
        {
            // The serializer is built from the runtime type, so a derived class is written with
            // its own fields.
            XmlSerializer x = new XmlSerializer(this.GetType());
            // FileMode.Create truncates an existing file, so the previous content is lost even if
            // Serialize then throws.
            FileStream stream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.Write);
            x.Serialize(stream, this);
            stream.Close();
        }

        /// <summary>
        /// Save serialized XML to stream
        /// </summary>
        public void Save(Stream stream)
        {
            XmlSerializer x = new XmlSerializer(this.GetType());
            // The caller keeps ownership of the stream. It is left open and positioned after the
            // written XML.
            x.Serialize(stream, this);
            // Note: We are not closing the stream here to give the caller control over this
        }

        /// <summary>
        /// call after deserialization to restore fast dictionary (access by unique name)
        /// </summary>
        protected void Restore()
        {
            foreach (PropertyValue val in PropertiesInOrder)
            {
                // Dictionary.Add throws ArgumentException on a repeated name, so a stream holding
                // two properties with the same Name fails here. Restore must run only once per
                // instance, because a second pass would try to add every name again.
                PropertiesByName.Add(val.Name, val);
                // The chain tests each concrete type exactly. ImageValue has no branch, and it has
                // no XmlElement entry either, so it never comes out of deserialization.
                if (val is DoubleValue) { DoubleValue dval = (DoubleValue)val; DoubleValues.Add(val.Name, dval); PropertyTypes.Add(val.Name, ParamTypeEnum.Double); }
                else if (val is Double2DValue) { Double2DValue d2dval = (Double2DValue)val; Double2DValues.Add(val.Name, d2dval); PropertyTypes.Add(val.Name, ParamTypeEnum.Double2D); }
                else if (val is Double3DValue) { Double3DValue d3dval = (Double3DValue)val; Double3DValues.Add(val.Name, d3dval); PropertyTypes.Add(val.Name, ParamTypeEnum.Double3D); }
                else if (val is IntValue) { IntValue ival = (IntValue)val; IntValues.Add(val.Name, ival); PropertyTypes.Add(val.Name, ParamTypeEnum.Int); }
                else if (val is Int2DValue) { Int2DValue i2dval = (Int2DValue)val; Int2DValues.Add(val.Name, i2dval); PropertyTypes.Add(val.Name, ParamTypeEnum.Int2D); }
                else if (val is Int3DValue) { Int3DValue i3dval = (Int3DValue)val; Int3DValues.Add(val.Name, i3dval); PropertyTypes.Add(val.Name, ParamTypeEnum.Int3D); }
                else if (val is EnumValue) { EnumValue eval = (EnumValue)val; EnumValues.Add(val.Name, eval); PropertyTypes.Add(val.Name, ParamTypeEnum.Choice); }
                else if (val is StringValue) { StringValue sval = (StringValue)val; StringValues.Add(val.Name, sval); PropertyTypes.Add(val.Name, ParamTypeEnum.String); }
                else if (val is BoolValue) { BoolValue boolval = (BoolValue)val; BoolValues.Add(val.Name, boolval); PropertyTypes.Add(val.Name, ParamTypeEnum.Boolean); }
                else if (val is ColorValue) { ColorValue colorval = (ColorValue)val; ColorValues.Add(val.Name, colorval); PropertyTypes.Add(val.Name, ParamTypeEnum.RGBA); }
            }
        }

        /// <summary>
        /// Create an XML reader that does not resolve DTDs or external entities
        /// </summary>
        /// <param name="stream">Stream</param>
        /// <returns>xml reader</returns>
        private static XmlReader CreateSafeReader(Stream stream)
        {
            // Both Load overloads read through this reader, so they share the same DTD and
            // resolver settings.
            XmlReaderSettings settings = new XmlReaderSettings();
            // DTDs are skipped rather than processed, and with no resolver no external entity or
            // schema is fetched while reading.
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.XmlResolver = null;
            return XmlReader.Create(stream, settings);
        }

        /// <summary>
        /// Load (deserialize) property set
        /// </summary>
        /// <param name="filename">file name</param>
        /// <returns>property set</returns>
        public static PropertySet Load(string filename)
        {
            XmlSerializer x = new XmlSerializer(typeof(PropertySet));
            FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
            PropertySet res = null;
            try
            {
                // Restore must follow Deserialize. XmlSerializer fills only PropertiesInOrder, and
                // every getter and setter reads the per-type maps.
                res = (PropertySet)x.Deserialize(CreateSafeReader(stream));
                res.Restore();
            }
            finally
            {
                // The file is closed even when deserialization or Restore throws. The exception
                // then still reaches the caller.
                stream.Close();
            }
            return res;
        }

        /// <summary>
        /// Load (deserialize) property set
        /// </summary>
        /// <param name="stream">Stream</param>
        /// <returns>property set</returns>
        public static PropertySet Load(Stream stream)
        {
            // Reading starts at the stream's current position, and the stream is left open.
            XmlSerializer x = new XmlSerializer(typeof(PropertySet));
            PropertySet res = null;
            try
            {
                // Any exception from Deserialize or Restore is caught below, so callers must check
                // the result for null.
                res = (PropertySet)x.Deserialize(CreateSafeReader(stream));
                res.Restore();
            }
            catch (Exception)
            {
            }

            // Null when Deserialize failed. If Restore failed part way, the set is returned with
            // its maps filled only up to the failing entry.
            return res;
        }

        #endregion

        #region Serializable properties

        /// <summary>
        /// Base of all stored values. Name is the unique key used by every map and is written as an
        /// XML attribute.
        /// </summary>
        public class PropertyValue
        {
            /// <summary>
            /// Stored as an attribute, so an element without it deserializes with a null Name.
            /// Restore then fails on the dictionary key.
            /// </summary>
            [XmlAttribute]
            public string Name;
        }

        public class DoubleValue : PropertyValue
        {
            [XmlAttribute]
            public double Value;
            /// <summary>
            /// XmlSerializer needs a public parameterless constructor for each value type it
            /// creates.
            /// </summary>
            public DoubleValue() {}
            public DoubleValue(string name, double val)
            {
                Name = name;
                Value = val;
            }
        }

        public class Double2DValue : PropertyValue
        {
            [XmlAttribute]
            public double X;
            [XmlAttribute]
            public double Y;
            public Double2DValue() {}
            public Double2DValue(string name, double x, double y)
            {
                Name = name;
                X = x;
                Y = y;
            }
        }

        public class Double3DValue : PropertyValue
        {
            [XmlAttribute]
            public double X;
            [XmlAttribute]
            public double Y;
            [XmlAttribute]
            public double Z;
            public Double3DValue() {}
            public Double3DValue(string name, double x, double y, double z)
            {
                Name = name;
                X = x;
                Y = y;
                Z = z;
            }
        }

        public class IntValue : PropertyValue
        {
            [XmlAttribute]
            public int Value;
            public IntValue() {}
            public IntValue(string name, int val)
            {
                Name = name;
                Value = val;
            }
        }

        public class Int2DValue : PropertyValue
        {
            [XmlAttribute]
            public int X;
            [XmlAttribute]
            public int Y;
            public Int2DValue() {}
            public Int2DValue(string name, int x, int y)
            {
                Name = name;
                X = x;
                Y = y;
            }
        }

        public class Int3DValue : PropertyValue
        {
            [XmlAttribute]
            public int X;
            [XmlAttribute]
            public int Y;
            [XmlAttribute]
            public int Z;
            public Int3DValue() {}
            public Int3DValue(string name, int x, int y, int z)
            {
                Name = name;
                X = x;
                Y = y;
                Z = z;
            }
        }

        public class BoolValue : PropertyValue
        {
            [XmlAttribute]
            public bool Value;
            public BoolValue() { }
            public BoolValue(string name, bool val)
            {
                Name = name;
                Value = val;
            }
        }

        public class StringValue : PropertyValue
        {
            [XmlAttribute]
            public string Value;
            public StringValue() { }
            public StringValue(string name, string val)
            {
                Name = name;
                Value = val;
            }
        }

        /// <summary>
        /// Value is XmlIgnore, so a bitmap is never written or read. Images live only in memory.
        /// </summary>
        public class ImageValue : PropertyValue
        {
            [XmlIgnore]
            public Bitmap Value;
            public ImageValue() { }
            public ImageValue(string name, Bitmap val)
            {
                Name = name;
                Value = val;
            }
        }

        public class ColorValue : PropertyValue
        {
            [XmlAttribute]
            public double R;
            [XmlAttribute]
            public double G;
            [XmlAttribute]
            public double B;
            [XmlAttribute]
            public double A;
            public ColorValue() { }
            public ColorValue(string name, double r, double g, double b, double a)
            {
                Name = name;
                R = r;
                G = g;
                B = b;
                A = a;
            }
        }

        public class EnumValue : PropertyValue
        {
            [XmlAttribute]
            public int Index;
            [XmlAttribute]
            public string Value;
            public EnumValue() { }
            public EnumValue(string name, int idx, string str)
            {
                Name = name;
                Index = idx;
                Value = str;
            }
        }

        #endregion

    }
}

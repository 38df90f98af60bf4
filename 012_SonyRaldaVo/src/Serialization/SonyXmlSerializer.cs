/*
 * Turns an object of one fixed type into XML and back by reflecting over its public instance
 * fields and properties, while IXmlSerializable types and types with a registered surrogate write
 * their own content. Create hands out one serializer per type from a static cache and registers
 * Point, Size and Rectangle surrogates when it first builds one. Serialize writes a root element
 * named after the type's full name, holding Fields and Properties children. WriteValue marks each
 * member element with attributes (type, isNull, arrayLength, list, xmlSerialized), and ReadValue
 * reads those attributes to decide how to rebuild the value. Serialize and Deserialize take one
 * lock on the class's Type object, which nested calls re-enter.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace Sony.RaldaVo.Serialization
{
	public class SonyXmlSerializer
	{
		/// <summary>
		/// Shared by all instances and keyed by the type's assembly-qualified name. It is created
		/// lazily inside Create's lock and is only touched under that lock.
		/// </summary>
		static Hashtable	cache;
		/// <summary>
		/// Maps an exact runtime Type to its surrogate. It is consulted for the root type and for
		/// every member value, so a surrogate also applies to nested values.
		/// </summary>
		IDictionary			m_surrogateMap;
		Type				m_type;
		/// <summary>
		/// Public instance fields without XmlIgnoreAttribute, looked up by element name while
		/// reading, so the order of elements does not matter.
		/// </summary>
		Dictionary<string, FieldInfo>	m_fieldNameMap;
		Dictionary<string, PropertyInfo>m_propNameMap;
		
		/// <summary>
		/// Returns the cached serializer for the type, building it on the first request. If the
		/// constructor throws, nothing is cached and the next call tries again.
		/// </summary>
		public static SonyXmlSerializer Create(Type type)
		{
			SonyXmlSerializer xmlSer;
			lock (typeof(SonyXmlSerializer))
			{	
				if (cache == null)
				{
					cache = new Hashtable();
				}
	
				// A Hashtable yields null for a missing key, which is how a cache miss shows here.
				xmlSer = (SonyXmlSerializer) cache[type.AssemblyQualifiedName];
				if (xmlSer == null)
				{	
					xmlSer = new SonyXmlSerializer(type);

					// Add some common surrogates.

					xmlSer.AddSurrogate(typeof(System.Drawing.Point), new PointSerializationSurrogate());
					xmlSer.AddSurrogate(typeof(System.Drawing.Size), new SizeSerializationSurrogate());
					xmlSer.AddSurrogate(typeof(System.Drawing.Rectangle), new RectangleSerializationSurrogate());
					// Calling AddSurrogate again for Point, Size or Rectangle on a cached instance
					// throws, because the map's Add rejects duplicate keys.
					cache[type.AssemblyQualifiedName] = xmlSer;
				}
				return xmlSer;
			}
		}
			
		/// <summary>
		/// Rejects types the format cannot hold: a public member of multi-dimensional array type
		/// (int[,] fails, while int[][] passes because each level has rank 1), and a type that
		/// neither implements IXmlSerializable nor is marked Serializable.
		/// </summary>
		private SonyXmlSerializer(Type type)
		{
			m_surrogateMap = new System.Collections.Specialized.HybridDictionary(2);
			m_type = type;

			FieldInfo[] fields  = m_type.GetFields(BindingFlags.Public | BindingFlags.Instance);
			PropertyInfo[] props = m_type.GetProperties(BindingFlags.Public | BindingFlags.Instance);

			this.m_fieldNameMap = new Dictionary<string,FieldInfo>(fields.Length);
			for (int i = 0; i < fields.Length; i++)
			{
				if (fields[i].FieldType.IsArray && fields[i].FieldType.GetArrayRank() > 1)
				{
					throw new SerializationException("Class " + m_type.Name + " has public field " + fields[i].Name + " with an unsupported type (multi-dimensional array).");
				}

				object[] customAtts = fields[i].GetCustomAttributes(true);
				if (customAtts.Length > 0)
				{
					foreach(System.Attribute att in customAtts)
					{
						if (att is XmlIgnoreAttribute)
						{
							// Nulling the slot marks the member as ignored, so the check below
							// leaves it out of the map.
							fields[i] = null;
							break;
						}
					}
				}

				if (fields[i] != null)
				{
					this.m_fieldNameMap.Add(fields[i].Name, fields[i]);
				}
			}

			this.m_propNameMap = new Dictionary<string,PropertyInfo>(props.Length);
			for (int i = 0; i < props.Length; i++)
			{
				if (props[i].PropertyType.IsArray && props[i].PropertyType.GetArrayRank() > 1)
				{
					throw new SerializationException("Class " + m_type.Name + " has public property " + props[i].Name + " with an unsupported type (multi-dimensional array).");
				}
				object[] customAtts = props[i].GetCustomAttributes(true);
				if (customAtts.Length > 0)
				{
					foreach(System.Attribute att in customAtts)
					{
						if (att is XmlIgnoreAttribute)
						{
							props[i] = null;
							break;
						}
					}
				}

				if (props[i] != null)
				{
					this.m_propNameMap.Add(props[i].Name, props[i]);
				}
			}

			Type iser = m_type.GetInterface("System.Xml.Serialization.IXmlSerializable");
			// Checked after the maps are built, so a type with a multi-dimensional member reports
			// that error first.
			if (iser == null && m_type.IsSerializable == false)
			{
				throw new SerializationException("Class " + m_type.Name + " does not have the Serializable attribute or implements IXmlSerializable.");
			}
 
		}

		/// <summary>
		/// Lookups use the value's GetType(), so a derived type does not pick up a surrogate
		/// registered for its base type.
		/// </summary>
		public void AddSurrogate(Type type, ISonyXmlSerializationSurrogate surrogate)
		{
			lock (typeof(SonyXmlSerializer))
			{
				m_surrogateMap.Add(type, surrogate);
			}
		}
		
		public void Serialize(TextWriter writer, object obj)
		{
			XmlWriter xtw = new XmlTextWriter(writer);
			try 
			{
				Serialize(xtw, obj);
			}
			finally 
			{
				// Runs even when serialization throws; Close flushes whatever was written.
				xtw.Close();
			}

		}

		public void Serialize(XmlWriter writer, object obj)
		{
			lock(typeof(SonyXmlSerializer))
			{
				if (obj == null)
				{
					throw new ArgumentNullException( "obj", "Cannot serialize a null object reference.");
				}

				// Requires an exact type match, so a subclass instance is rejected rather than
				// written as its base.
				if (obj.GetType() != m_type)
				{
					throw new SerializationException("Serializer was expecting type " + m_type.Name + ", not " + obj.GetType().Name + ".");
				}

				IXmlSerializable ixm = obj as IXmlSerializable;
				if (ixm != null)
				{
					// IXmlSerializable types get only the wrapper element and write their own
					// content inside it, without the serializer attribute.
					writer.WriteStartElement(m_type.FullName);
					ixm.WriteXml(writer);
					writer.WriteEndElement();
				}
				else
				{
					writer.WriteStartElement(m_type.FullName);
					// Deserialize compares the serializer attribute against this class's full
					// name; the assembly attribute is written but never read back.
					writer.WriteAttributeString("serializer", this.GetType().FullName);
					writer.WriteAttributeString("assembly", Assembly.GetExecutingAssembly().FullName);

					// A root type with a surrogate has its content written directly under the root
					// element instead of under Fields and Properties.
					ISonyXmlSerializationSurrogate surrogate = (ISonyXmlSerializationSurrogate)m_surrogateMap[m_type];
					if (surrogate != null)
					{
						surrogate.WriteXml(writer, m_type, obj);
					}
					else
					{
						// Write fields.
						writer.WriteStartElement("Fields");

						foreach(FieldInfo field in m_fieldNameMap.Values)
						{
							// NonSerialized fields stay in the map but are skipped here, so after
							// reading they keep whatever the default constructor set.
							if (field.IsNotSerialized == false)
							{
								writer.WriteStartElement(field.Name);
								object val = field.GetValue(obj);
								WriteValue(writer, val);
								writer.WriteEndElement();
							}
						}

						writer.WriteEndElement();

						// Write properties.

						writer.WriteStartElement("Properties");

						foreach(PropertyInfo prop in m_propNameMap.Values)
						{
							// Read-only properties and indexers are not written, because they
							// could not be set back or have no single value.
							if (prop.CanWrite == true && prop.CanRead && prop.GetIndexParameters().Length == 0)
							{
								writer.WriteStartElement(prop.Name);
								object val = prop.GetValue(obj, null);
								WriteValue(writer, val);
								writer.WriteEndElement();
							}
						}

						writer.WriteEndElement();
					}

					writer.WriteEndElement();
				}
			}
		}
	
		public object Deserialize(TextReader reader)
		{
			XmlTextReader xtw = new XmlTextReader(reader);
			// With no resolver, DTDs and entities that the text references are not fetched.
			xtw.XmlResolver = null;
			try 
			{
				return Deserialize(xtw);
			}
			finally 
			{
				xtw.Close();
			}
		}

		
		/// <summary>
		/// The reader must be fresh or already on the root element. A fresh reader is advanced only
		/// one node, so text that begins with an XML declaration or whitespace fails the serializer
		/// check.
		/// </summary>
		public object Deserialize(XmlReader reader)
		{
			lock(typeof(SonyXmlSerializer))
			{
				object retObj = null;
			
				if (reader.ReadState == ReadState.Initial)
				{
					reader.Read();
				}

				Type iser = m_type.GetInterface("System.Xml.Serialization.IXmlSerializable");

				if (iser != null)
				{
					// Needs a public parameterless constructor. ReadXml receives the reader on the
					// wrapper element, and nothing after it is read here.
					retObj = Activator.CreateInstance(m_type);
					IXmlSerializable val = retObj as IXmlSerializable;
					val.ReadXml(reader);
				}
				else
				{
					bool valid = false;
					if (reader.MoveToAttribute("serializer"))
					{
						valid = (reader.Value == "Sony.RaldaVo.Serialization.SonyXmlSerializer");
						reader.MoveToElement();
					}
					if (!valid)
					{
						throw new SerializationException("Xml text was not serialized with the SonyXmlSerializer.");
					}
					if (reader.Name != m_type.FullName)
					{
						throw new SerializationException("Unexpected element " + reader.Name);
					}
					// Moves from the root start tag to its first child, which is Fields or the
					// surrogate's first element.
					reader.Read();

					ISonyXmlSerializationSurrogate surrogate = (ISonyXmlSerializationSurrogate)m_surrogateMap[m_type];
					if (surrogate != null)
					{
						retObj = surrogate.ReadXml(reader, m_type);
					}
					else
					{
	
						retObj = Activator.CreateInstance(m_type);
	
						//Fields
						int depth = reader.Depth;
						reader.ReadStartElement("Fields");
		
						while (reader.Depth > depth && reader.NodeType == XmlNodeType.Element)
						{
							FieldInfo field = null;
							string name = reader.Name;
							this.m_fieldNameMap.TryGetValue(name, out field);
							if (field != null)
							{
								object fieldValue = ReadValue(reader, field.FieldType);
								field.SetValue(retObj, fieldValue);
							}
							else
							{
								// Elements with unknown names, such as those of ignored or removed
								// members, are skipped along with their whole subtree.
								reader.Skip();
							}
						}

						// An empty <Fields/> is fully consumed by ReadStartElement and has no end
						// tag, so the end tag is read only when the reader stands on it.
						if (reader.Depth == depth && reader.NodeType == XmlNodeType.EndElement)
						{
							reader.ReadEndElement();
						}
	
						//Properties
						reader.ReadStartElement("Properties");
						
						while (reader.Depth > depth && reader.NodeType == XmlNodeType.Element)
						{
							PropertyInfo prop = null;
							string name = reader.Name;

							this.m_propNameMap.TryGetValue(name, out prop);
							if (prop != null)
							{
								object propValue = ReadValue(reader, prop.PropertyType);
								// Elements that name a read-only property are parsed, and their
								// value is dropped.
								if (prop.CanWrite == true)
								{
									prop.SetValue(retObj, propValue, null);
								}
							}
							else
							{
								reader.Skip();
							}
						}

						if (reader.Depth == depth && reader.NodeType == XmlNodeType.EndElement)
						{
							reader.ReadEndElement();
						}
					}
					reader.ReadEndElement();		// End type name element.
				}

				return retObj;
			}
		}


		/// <summary>
		/// Writes into the element the caller has just opened, so every attribute must come before
		/// any content. The tests run in order: null, surrogate, array, IList, then text or nested
		/// object; because of that order, a string[] takes the array branch.
		/// </summary>
		private void WriteValue(XmlWriter writer, object value)
		{
			if (value == null)
			{
				writer.WriteAttributeString("isNull", "true");
				return;
			}

			Type type = value.GetType();
			// Only the full name is written, without the assembly, so ReadValue may have to search
			// all loaded assemblies.
			writer.WriteAttributeString("type", value.GetType().FullName);

			// Surrogate?
			ISonyXmlSerializationSurrogate surrogate = (ISonyXmlSerializationSurrogate)m_surrogateMap[type];
			if (surrogate != null)
			{
				surrogate.WriteXml(writer, type, value);
				return;
			}
			
			// Array?
			if (type.IsArray)
			{
				Array arrayVal = value as Array;
				// Example: new int[] {4, 7} gives arrayLength="2" and two Element children, each
				// with type="System.Int32", holding 4 and 7.
				writer.WriteAttributeString("arrayLength", arrayVal.Length.ToString());
				for (int i = 0; i < arrayVal.Length; i++)
				{
					writer.WriteStartElement("Element");
					WriteValue(writer, arrayVal.GetValue(i));
					writer.WriteEndElement();
				}
				return;
			}
			
			// IList?
			IList listVal = value as IList;
			if (listVal != null)
			{
				// No count is written for lists; ReadValue keeps adding elements until the
				// children run out.
				writer.WriteAttributeString("list", "true");
				foreach (object listObj in listVal)
				{
					writer.WriteStartElement("Element");
					WriteValue(writer, listObj);
					writer.WriteEndElement();
				}
				return;
			}


			// implicit conversion?
			try
			{
				string valueStr;
				bool isValid = TryFormatValue(value, out valueStr);
				if (isValid)
				{
					writer.WriteString(valueStr);
				}
				else
				{
					writer.WriteAttributeString("xmlSerialized", "true");
					// Built directly instead of through Create, so this serializer has no
					// surrogates, and its constructor throws for a type that is neither
					// Serializable nor IXmlSerializable.
					SonyXmlSerializer ser = new SonyXmlSerializer(value.GetType());
					ser.Serialize(writer, value);
				}
			}
			catch (InvalidCastException)
			{
			}
		}

		private object ReadValue(XmlReader reader)
		{
			return ReadValue(reader, typeof(object));
		}

		/// <summary>
		/// Finds T for a type that implements IList&lt;T&gt;, so List&lt;string&gt; gives string.
		/// ArrayList falls back to object.
		/// </summary>
		private static Type GetListElementType(Type listType)
		{
			foreach (Type iface in listType.GetInterfaces())
			{
				if (iface.IsGenericType && iface.GetGenericTypeDefinition() == typeof(IList<>))
				{
					return iface.GetGenericArguments()[0];
				}
			}
			return typeof(object);
		}

		/// <summary>
		/// expectedType is the declared member or element type and limits what the type attribute
		/// may name. The reader ends up just past the value's element.
		/// </summary>
		private object ReadValue(XmlReader reader, Type expectedType)
		{
			bool valNull = false;
			if (reader.MoveToAttribute("isNull"))
			{
				valNull = (reader.Value == "true");
				reader.MoveToElement();
			}

			object value = null;

			if (valNull)
			{
				// A null was written as an empty element carrying only isNull, so a single Read
				// moves past it.
				reader.Read();
			}
			else if (reader.MoveToAttribute("type"))
			{
				string typeStr = reader.Value;
				Type type = Type.GetType(reader.Value);
				// Type.getType will work if it is in the executing assembly.  
				// Otherwise, we need to search all the loaded files.
				if (type == null)
				{
					foreach (Assembly ass in System.AppDomain.CurrentDomain.GetAssemblies())
					{
						type = ass.GetType(typeStr);
						if (type != null)
						{
							break;
						}
					}
					if (type == null)
					{
						throw new SerializationException("Unable to deserialize since the type " + typeStr + " cannot be found in any loaded assembly.");
					}
				}

				// Only types from the declared type's assembly or the root type's assembly, or with
				// a surrogate, are read; the documents the program writes hold no others.
				if (!expectedType.IsAssignableFrom(type) || (type.Assembly != expectedType.Assembly && type.Assembly != m_type.Assembly && !m_surrogateMap.Contains(type)))
				{
					throw new SerializationException("Unable to deserialize since the type " + typeStr + " is not compatible with " + expectedType.FullName + ".");
				}

				reader.MoveToElement();

				// Surrogate?
				ISonyXmlSerializationSurrogate surrogate = (ISonyXmlSerializationSurrogate)m_surrogateMap[type];
				if (surrogate != null)
				{
					// The surrogate reads inside the member element and must stop on its end tag,
					// which is consumed next.
					reader.ReadStartElement();
					value = surrogate.ReadXml(reader, type);
					reader.ReadEndElement();						// Read off element end.	
					return value;
				}

				// Array?
				bool isArray = false;
				int arrayLength = 0;
				if (reader.MoveToAttribute("arrayLength"))
				{
					isArray = true;
					// If arrayLength exceeds the number of Elements, the trailing slots keep their
					// default. More Elements than arrayLength make SetValue throw.
					arrayLength = int.Parse(reader.Value);
					reader.MoveToElement();
				}

				if (isArray)
				{
					if (!type.IsArray)
					{
						throw new SerializationException("Unable to deserialize since the type " + typeStr + " is not an array type.");
					}
					// For an array type, Activator passes the length to the array constructor, so
					// Int32[] with 3 gives new int[3].
					Array arrayVal = (Array)Activator.CreateInstance(type, arrayLength);
					int depth = reader.Depth;
					reader.ReadStartElement();

					int arrayIndex = 0;
					while (reader.Depth > depth && reader.NodeType == XmlNodeType.Element)
					{
						object tmp = ReadValue(reader, type.GetElementType());
						arrayVal.SetValue(tmp, arrayIndex);
						arrayIndex++;
					}

					// A zero-length array is written as an empty element, which ReadStartElement
					// already consumed.
					if (reader.Depth == depth && reader.NodeType == XmlNodeType.EndElement)
					{
						reader.ReadEndElement();						// Read off element end.	
					}

					return arrayVal;

				}
				
				// IList?
				bool isList = false;
				if (reader.MoveToAttribute("list"))
				{
					isList = (reader.Value == "true");
					reader.MoveToElement();
				}

				if (isList)
				{
					if (!typeof(IList).IsAssignableFrom(type))
					{
						throw new SerializationException("Unable to deserialize since the type " + typeStr + " is not a list type.");
					}
					// The list type needs a public parameterless constructor.
					IList listVal = (IList)Activator.CreateInstance(type);
					Type elementType = GetListElementType(type);
					int depth = reader.Depth;
					reader.ReadStartElement();

					while (reader.Depth > depth && reader.NodeType == XmlNodeType.Element)
					{
						object tmp = ReadValue(reader, elementType);
						listVal.Add(tmp);
					}

					if (reader.Depth == depth && reader.NodeType == XmlNodeType.EndElement)
					{
						reader.ReadEndElement();						// Read off element end.	
					}

					return listVal;
				}

				bool isNested = false;
				if (reader.MoveToAttribute("xmlSerialized"))
				{
					isNested = (reader.Value == "true");
					reader.MoveToElement();
				}
				if (isNested)
				{
					reader.ReadStartElement();
					// ReadStartElement has just moved onto the nested root element, which is where
					// Deserialize expects the reader to be.
					SonyXmlSerializer ser = new SonyXmlSerializer(type);
					value = ser.Deserialize(reader);
					reader.ReadEndElement();						// Read off element end.	
					return value;
				}
				

				// string, IConvertible types.
				string valStr = reader.ReadElementString();
				try 
				{
					// Other failures, such as a FormatException from parsing a number, DateTime or
					// Guid, reach the caller unchanged.
					value = ParseString(valStr, type);
				}
				catch (InvalidCastException ice)
				{
					throw new SerializationException("Cannot convert string " + valStr + " to a " + type.FullName + " using System.Convert.ChangeType.", ice);
				}
			}
			else
			{
					// Every non-null value from WriteValue carries a type attribute.
					throw new SerializationException("Could not determine type of XmlElement.");
			}

			return value;
		}

		/// <summary>
		/// Returns false only for values that are not a string, DateTime, Guid or IConvertible;
		/// those are written as nested objects instead.
		/// </summary>
		private bool TryFormatValue(object value, out string result)
		{
			Type type = value.GetType();

			if (type == typeof(string))
			{
				result = value as string;
			}
			else if (type == typeof(DateTime))
			{
				DateTime dt = (DateTime)value;
				// The "s" pattern keeps whole seconds only, so fractional seconds and DateTimeKind
				// are lost; ParseString reads the same pattern.
				result = dt.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo);
			}
			else if (type == typeof(Guid))
			{
				Guid gid = (Guid)value;
				result = gid.ToString();
			}
			else 
			{
				IConvertible cvt = value as IConvertible;
				if (cvt != null)
				{
					// Numbers, bools, chars and enums arrive here. Convert.ChangeType formats with
					// the current culture and ParseString parses with it, so both sides need the
					// same culture.
					result = Convert.ChangeType(value, typeof(System.String)) as string;
				}
				else
				{
					result = String.Empty;
					return false;
				}
			}
			return true;
		}

		private object ParseString(string str, Type type)
		{
			if (type == typeof(string))
			{
				return str;
			}
			else if (type == typeof(DateTime))
			{
				return DateTime.ParseExact(str, "s", System.Globalization.DateTimeFormatInfo.InvariantInfo);
			}
			else if (type == typeof(Guid))
			{
				return new Guid(str);
			}
			else if (type.IsEnum)
			{
				// Enums were written as their names, or as comma-separated names for combined
				// flags, and Enum.Parse accepts both forms.
				return Enum.Parse(type, str);
			}
			return Convert.ChangeType(str, type);
		}
	}

	/// <summary>
	/// Writes X then Y, and ReadStartElement expects the elements back in that exact order.
	/// </summary>
	public class PointSerializationSurrogate : ISonyXmlSerializationSurrogate
	{

		public void WriteXml(XmlWriter writer, Type type, object obj)
		{
			if (typeof(System.Drawing.Point) != type)
			{
				throw new SerializationException("Point surrogate called for unexpected type " + type.FullName);
			}

			System.Drawing.Point pt = (System.Drawing.Point)obj;

			writer.WriteStartElement("X");
			writer.WriteString(pt.X.ToString());
			writer.WriteEndElement();

			writer.WriteStartElement("Y");
			writer.WriteString(pt.Y.ToString());
			writer.WriteEndElement();
		}

		public object ReadXml(XmlReader reader, Type type)
		{
			if (typeof(System.Drawing.Point) != type)
			{
				throw new SerializationException("Point surrogate called for unexpected type " + type.FullName);
			}

			System.Drawing.Point pt = new System.Drawing.Point(0, 0);

			reader.ReadStartElement("X");
			// int.Parse throws FormatException on text that is not a number.
			pt.X = int.Parse(reader.ReadString());
			reader.ReadEndElement();

			reader.ReadStartElement("Y");
			pt.Y = int.Parse(reader.ReadString());
			reader.ReadEndElement();


			return pt;
		}

	}

	/// <summary>
	/// Same shape as the Point surrogate, using Width then Height.
	/// </summary>
	public class SizeSerializationSurrogate : ISonyXmlSerializationSurrogate
	{

		public void WriteXml(XmlWriter writer, Type type, object obj)
		{
			if (typeof(System.Drawing.Size) != type)
			{
				throw new SerializationException("Size surrogate called for unexpected type " + type.FullName);
			}

			System.Drawing.Size sz = (System.Drawing.Size)obj;

			writer.WriteStartElement("Width");
			writer.WriteString(sz.Width.ToString());
			writer.WriteEndElement();

			writer.WriteStartElement("Height");
			writer.WriteString(sz.Height.ToString());
			writer.WriteEndElement();
		}

		public object ReadXml(XmlReader reader, Type type)
		{
			if (typeof(System.Drawing.Size) != type)
			{
				throw new SerializationException("Size surrogate called for unexpected type " + type.FullName);
			}

			System.Drawing.Size sz = new System.Drawing.Size(0, 0);

			reader.ReadStartElement("Width");
			sz.Width = int.Parse(reader.ReadString());
			reader.ReadEndElement();

			reader.ReadStartElement("Height");
			sz.Height = int.Parse(reader.ReadString());
			reader.ReadEndElement();


			return sz;
		}

	}

	/// <summary>
	/// Writes X, Y, Width and Height in that order, and reads them back in the same fixed order.
	/// </summary>
	public class RectangleSerializationSurrogate : ISonyXmlSerializationSurrogate
	{

		public void WriteXml(XmlWriter writer, Type type, object obj)
		{
			if (typeof(System.Drawing.Rectangle) != type)
			{
				throw new SerializationException("Rectangle surrogate called for unexpected type " + type.FullName);
			}

			System.Drawing.Rectangle rct = (System.Drawing.Rectangle)obj;

			writer.WriteStartElement("X");
			writer.WriteString(rct.X.ToString());
			writer.WriteEndElement();

			writer.WriteStartElement("Y");
			writer.WriteString(rct.Y.ToString());
			writer.WriteEndElement();

			writer.WriteStartElement("Width");
			writer.WriteString(rct.Width.ToString());
			writer.WriteEndElement();

			writer.WriteStartElement("Height");
			writer.WriteString(rct.Height.ToString());
			writer.WriteEndElement();

		}

		public object ReadXml(XmlReader reader, Type type)
		{
			if (typeof(System.Drawing.Rectangle) != type)
			{
				throw new SerializationException("Rectangle surrogate called for unexpected type " + type.FullName);
			}

			System.Drawing.Rectangle rct = new System.Drawing.Rectangle(0,0,0,0);

			reader.ReadStartElement("X");
			rct.X = int.Parse(reader.ReadString());
			reader.ReadEndElement();

			reader.ReadStartElement("Y");
			rct.Y = int.Parse(reader.ReadString());
			reader.ReadEndElement();

			reader.ReadStartElement("Width");
			rct.Width = int.Parse(reader.ReadString());
			reader.ReadEndElement();

			reader.ReadStartElement("Height");
			rct.Height = int.Parse(reader.ReadString());
			reader.ReadEndElement();

			return rct;
		}

	}
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Sony.RaldaVo.TextGen.CorePrimitives
{
    /// <summary>
    /// A SortedList that XmlSerializer can write and read. Each entry is an "item" element with
    /// the key in a "key" attribute and the value as a child element. A value whose runtime type
    /// differs from TValue carries its type name in a "type" attribute.
    /// </summary>
    public class SerializableSortedList<TKey, TValue> : SortedList<TKey, TValue>, IXmlSerializable
    {
        public SerializableSortedList()
        {
        }

        public SerializableSortedList(IDictionary<TKey, TValue> dictionary)
            : base(dictionary)
        {
        }

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            bool empty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (empty)
            {
                return;
            }

            reader.MoveToContent();
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    reader.Read();
                    reader.MoveToContent();
                    continue;
                }

                TKey key = (TKey)FromText(reader.GetAttribute("key"), typeof(TKey));
                string typeName = reader.GetAttribute("type");
                Type valueType = typeName != null ? ResolveType(typeName) : typeof(TValue);
                bool itemEmpty = reader.IsEmptyElement;
                reader.ReadStartElement("item");
                object value = null;
                if (!itemEmpty)
                {
                    reader.MoveToContent();
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        SerializerCache.SerializerElement element = SerializerCache.Instance.GetSerializer(valueType);
                        try
                        {
                            value = element.Serializer.Deserialize(reader);
                        }
                        finally
                        {
                            SerializerCache.Instance.ReturnSerializer(element);
                        }
                    }
                    reader.MoveToContent();
                    reader.ReadEndElement();
                }
                this.Add(key, (TValue)value);
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);
            foreach (KeyValuePair<TKey, TValue> pair in this)
            {
                writer.WriteStartElement("item");
                writer.WriteAttributeString("key", ToText(pair.Key));
                if (pair.Value != null)
                {
                    Type valueType = pair.Value.GetType();
                    if (valueType != typeof(TValue))
                    {
                        writer.WriteAttributeString("type", valueType.FullName + ", " + valueType.Assembly.GetName().Name);
                    }
                    SerializerCache.SerializerElement element = SerializerCache.Instance.GetSerializer(valueType);
                    try
                    {
                        element.Serializer.Serialize(writer, pair.Value, namespaces);
                    }
                    finally
                    {
                        SerializerCache.Instance.ReturnSerializer(element);
                    }
                }
                writer.WriteEndElement();
            }
        }

        private static Type ResolveType(string typeName)
        {
            Type type = Type.GetType(typeName, false);
            if (type == null)
            {
                string shortName = typeName.Split(',')[0].Trim();
                foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = assembly.GetType(shortName, false);
                    if (type != null)
                    {
                        break;
                    }
                }
            }
            if (type == null)
            {
                throw new XmlException("Unknown item type " + typeName);
            }
            return type;
        }

        private static string ToText(object value)
        {
            if (value is IFormattable)
            {
                string format = (value is double || value is float) ? "R" : null;
                return ((IFormattable)value).ToString(format, CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static object FromText(string text, Type type)
        {
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}

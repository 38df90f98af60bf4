using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Sony.RaldaVo.TextGen.CorePrimitives
{
    /// <summary>
    /// Keeps XmlSerializers per type, since building one is slow. A serializer is taken with
    /// GetSerializer and handed back with ReturnSerializer, so one instance never serves two
    /// threads at once. The static helpers read and write objects as XML and call
    /// IPostDeserialize.PostDeserialize on what they read.
    /// </summary>
    public class SerializerCache
    {
        public class SerializerElement
        {
            private readonly Type type;
            private readonly XmlSerializer serializer;

            internal SerializerElement(Type type)
            {
                this.type = type;
                this.serializer = new XmlSerializer(type);
            }

            public Type Type
            {
                get { return type; }
            }

            public XmlSerializer Serializer
            {
                get { return serializer; }
            }
        }

        private static readonly SerializerCache instance = new SerializerCache();
        private readonly Dictionary<Type, Stack<SerializerElement>> pool = new Dictionary<Type, Stack<SerializerElement>>();

        public static SerializerCache Instance
        {
            get { return instance; }
        }

        public SerializerElement GetSerializer(Type type)
        {
            lock (pool)
            {
                Stack<SerializerElement> stack;
                if (pool.TryGetValue(type, out stack) && stack.Count > 0)
                {
                    return stack.Pop();
                }
            }
            return new SerializerElement(type);
        }

        public void ReturnSerializer(SerializerElement element)
        {
            if (element == null)
            {
                return;
            }
            lock (pool)
            {
                Stack<SerializerElement> stack;
                if (!pool.TryGetValue(element.Type, out stack))
                {
                    stack = new Stack<SerializerElement>();
                    pool.Add(element.Type, stack);
                }
                stack.Push(element);
            }
        }

        public static void Serialize(object obj, Stream stream)
        {
            Serialize(obj, stream, false);
        }

        private static void Serialize(object obj, Stream stream, bool indent)
        {
            SerializerElement element = Instance.GetSerializer(obj.GetType());
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = indent;
                settings.Encoding = new UTF8Encoding(false);
                settings.CloseOutput = false;
                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    element.Serializer.Serialize(writer, obj);
                }
            }
            finally
            {
                Instance.ReturnSerializer(element);
            }
        }

        /// <summary>
        /// Writes obj to a file, replacing an existing one; indent lays the XML out one element per
        /// line.
        /// </summary>
        public static void Serialize(object obj, string path, bool indent)
        {
            using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                Serialize(obj, stream, indent);
            }
        }

        public static object Deserialize(Stream stream, bool closeStream, Type type)
        {
            object obj;
            SerializerElement element = Instance.GetSerializer(type);
            try
            {
                obj = element.Serializer.Deserialize(stream);
            }
            finally
            {
                Instance.ReturnSerializer(element);
                if (closeStream)
                {
                    stream.Close();
                }
            }

            if (obj is IPostDeserialize)
            {
                ((IPostDeserialize)obj).PostDeserialize();
            }
            return obj;
        }

        /// <summary>
        /// With a resource space, name is a resource next to it (see ResManager.GetStream);
        /// without one, name is a file path.
        /// </summary>
        public static object Deserialize(object resourceSpace, string name, Type type)
        {
            Stream stream;
            if (resourceSpace != null)
            {
                stream = ResManager.GetStream(resourceSpace, name);
                if (stream == null)
                {
                    throw new FileNotFoundException("Resource not found", ResManager.ResourcePath(resourceSpace, name));
                }
            }
            else
            {
                stream = new FileStream(name, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            return Deserialize(stream, true, type);
        }

        /// <summary>
        /// A deep copy made by writing obj as XML and reading it back, so only what is serialized
        /// is copied.
        /// </summary>
        public static object CloneUsingXmlSerialization(object obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                Serialize(obj, stream);
                stream.Seek(0, SeekOrigin.Begin);
                return Deserialize(stream, false, obj.GetType());
            }
        }
    }
}

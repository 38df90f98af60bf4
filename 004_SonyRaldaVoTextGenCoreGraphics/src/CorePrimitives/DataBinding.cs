using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Sony.RaldaVo.TextGen.CorePrimitives
{
    /// <summary>
    /// Reads and writes properties along a binding path. A path is made of segments joined by
    /// dots: a property name, or a list index in brackets. An index is "[n]", an inclusive range
    /// "[a:b]", a fractional range "[a~b]" (0 is the first item and 1 the last, so "[0~1]" is the
    /// whole list) or "[*]" for every item. A segment may start with one or more '&lt;', each of
    /// which steps back one segment before the rest of the segment applies: in
    /// "Lines.[2].&lt;[0~1]" the range applies to Lines, and in "Lines.[2].Words.&lt;&lt;Count" Count
    /// is read from Lines.
    /// </summary>
    public static class DataBinding
    {
        /// <summary>
        /// A binding resolved against a data context, one level per segment. Where a segment
        /// reaches several items, the chain follows the first one; IterateThroughTargets visits
        /// them all.
        /// </summary>
        public class PropertyChain
        {
            /// <summary>
            /// One resolved segment of a binding: where the value sits (a property of Owner, or an
            /// item of the list Owner) and how to read and write it.
            /// </summary>
            public class PropertyLevel
            {
                public enum PropertyClass
                {
                    Property,
                    ListItem
                }

                private object owner;
                private PropertyInfo info;
                private int listIndex = -1;
                private string path;
                private PropertyClass itemClass = PropertyClass.Property;
                private bool hasMultipleTargets;
                private bool missing;
                private PropertyLevel ownerLevel;
                internal List<int> Targets;

                internal PropertyLevel(string path, PropertyLevel ownerLevel, object owner)
                {
                    this.path = path;
                    this.ownerLevel = ownerLevel;
                    this.owner = owner;
                }

                internal PropertyLevel Copy(int index)
                {
                    PropertyLevel level = (PropertyLevel)this.MemberwiseClone();
                    level.listIndex = index;
                    level.Targets = null;
                    return level;
                }

                public string Path
                {
                    get { return path; }
                }

                internal void SetPath(string path)
                {
                    this.path = path;
                }

                public object Owner
                {
                    get { return owner; }
                }

                /// <summary>
                /// The property read at this level; null for a list item.
                /// </summary>
                public PropertyInfo Info
                {
                    get { return info; }
                    internal set { info = value; }
                }

                public int ListIndex
                {
                    get { return listIndex; }
                    internal set { listIndex = value; }
                }

                public PropertyClass ItemClass
                {
                    get { return itemClass; }
                    internal set { itemClass = value; }
                }

                /// <summary>
                /// True when the index is a range or wildcard; ListIndex is then its first item.
                /// </summary>
                public bool HasMultipleTargets
                {
                    get { return hasMultipleTargets; }
                    internal set { hasMultipleTargets = value; }
                }

                /// <summary>
                /// True when this segment could not be resolved.
                /// </summary>
                public bool IsMissing
                {
                    get { return missing; }
                    internal set { missing = value; }
                }

                /// <summary>
                /// True when the value here is a list, so the next segment indexes it.
                /// </summary>
                public bool IsContainer
                {
                    get
                    {
                        object value = GetProperty(typeof(object));
                        return new GenericList(value).IsList;
                    }
                }

                public Type PropertyType
                {
                    get
                    {
                        if (info != null)
                        {
                            return info.PropertyType;
                        }
                        object value = GetProperty(typeof(object));
                        if (value != null)
                        {
                            return value.GetType();
                        }
                        return new GenericList(owner).ElementType;
                    }
                }

                /// <summary>
                /// The value here, converted to type when it is a simple value of another type; null
                /// when it is missing or cannot be had as type.
                /// </summary>
                public object GetProperty(Type type)
                {
                    if (missing || owner == null)
                    {
                        return null;
                    }

                    object value;
                    if (info != null)
                    {
                        value = info.GetValue(owner, null);
                    }
                    else
                    {
                        GenericList list = new GenericList(owner);
                        if (!list.IsList || listIndex < 0 || listIndex >= list.Count)
                        {
                            return null;
                        }
                        value = list[listIndex];
                    }
                    return ConvertTo(value, type);
                }

                /// <summary>
                /// Writes value here, converting simple values to the property's type. A value-type
                /// owner is a copy, so it is written back to the level it came from.
                /// </summary>
                public void SetProperty(object value)
                {
                    if (missing || owner == null)
                    {
                        return;
                    }

                    if (info != null)
                    {
                        info.SetValue(owner, ConvertTo(value, info.PropertyType), null);
                    }
                    else
                    {
                        GenericList list = new GenericList(owner);
                        list[listIndex] = ConvertTo(value, list.ElementType);
                    }

                    if (owner.GetType().IsValueType && ownerLevel != null)
                    {
                        ownerLevel.SetProperty(owner);
                    }
                }

                public override string ToString()
                {
                    return path;
                }
            }

            public delegate void TargetHandler(PropertyLevel level, double rank, params object[] args);

            private readonly object dataContext;
            private readonly string[] segments;
            private readonly List<PropertyLevel> chain = new List<PropertyLevel>();
            private bool hasMissingLinks;

            public PropertyChain(object dataContext, string binding)
            {
                this.dataContext = dataContext;
                this.segments = Split(binding);

                object[] values = new object[segments.Length];
                PropertyLevel[] levels = new PropertyLevel[segments.Length];
                for (int i = 0; i < segments.Length; ++i)
                {
                    PropertyLevel level = Resolve(i, values, levels);
                    if (level.Targets != null && level.Targets.Count > 0)
                    {
                        level.ListIndex = level.Targets[0];
                    }
                    chain.Add(level);
                    levels[i] = level;
                    if (level.IsMissing)
                    {
                        hasMissingLinks = true;
                        // the rest of the path has nothing to stand on
                        for (int j = i + 1; j < segments.Length; ++j)
                        {
                            PropertyLevel rest = new PropertyLevel(segments[j], null, null);
                            rest.IsMissing = true;
                            chain.Add(rest);
                        }
                        break;
                    }
                    values[i] = level.GetProperty(typeof(object));
                }
            }

            public List<PropertyLevel> Chain
            {
                get { return chain; }
            }

            public bool HasMissingLinks
            {
                get { return hasMissingLinks; }
            }

            public PropertyLevel LastItem
            {
                get { return chain.Count > 0 ? chain[chain.Count - 1] : null; }
            }

            public Type LastPropertyType
            {
                get
                {
                    PropertyLevel last = LastItem;
                    if (last == null)
                    {
                        return dataContext != null ? dataContext.GetType() : typeof(object);
                    }
                    return last.PropertyType;
                }
            }

            /// <summary>
            /// The binding of length segments from start: FlatPath(0, 2) of "A.[1].B" is "A.[1]".
            /// </summary>
            public string FlatPath(int start, int length)
            {
                return string.Join(".", segments, start, length);
            }

            /// <summary>
            /// Calls handler once for every level the binding reaches, expanding every range and
            /// wildcard. The rank runs evenly from 0 for the first target to 1 for the last (0 when
            /// there is one), so later list items rank higher.
            /// </summary>
            public void IterateThroughTargets(TargetHandler handler, params object[] args)
            {
                List<PropertyLevel> targets = new List<PropertyLevel>();
                if (segments.Length > 0)
                {
                    Expand(0, new object[segments.Length], new PropertyLevel[segments.Length], targets);
                }
                for (int i = 0; i < targets.Count; ++i)
                {
                    double rank = targets.Count > 1 ? (double)i / (targets.Count - 1) : 0.0;
                    handler(targets[i], rank, args);
                }
            }

            private void Expand(int i, object[] values, PropertyLevel[] levels, List<PropertyLevel> targets)
            {
                PropertyLevel level = Resolve(i, values, levels);
                if (level.IsMissing)
                {
                    return;
                }

                List<PropertyLevel> branches = new List<PropertyLevel>();
                if (level.Targets != null)
                {
                    foreach (int index in level.Targets)
                    {
                        branches.Add(level.Copy(index));
                    }
                }
                else
                {
                    branches.Add(level);
                }

                foreach (PropertyLevel branch in branches)
                {
                    if (i == segments.Length - 1)
                    {
                        targets.Add(branch);
                        continue;
                    }
                    values[i] = branch.GetProperty(typeof(object));
                    levels[i] = branch;
                    if (values[i] != null)
                    {
                        Expand(i + 1, values, levels, targets);
                    }
                }
            }

            /// <summary>
            /// Resolves segment i against the values already found for the segments before it.
            /// </summary>
            private PropertyLevel Resolve(int i, object[] values, PropertyLevel[] levels)
            {
                string segment = segments[i];
                int back = 0;
                while (back < segment.Length && segment[back] == '<')
                {
                    ++back;
                }

                int baseIndex = i - 1 - back;
                object owner;
                PropertyLevel ownerLevel;
                if (baseIndex < 0)
                {
                    owner = baseIndex == -1 ? dataContext : null;
                    ownerLevel = null;
                }
                else
                {
                    owner = values[baseIndex];
                    ownerLevel = levels[baseIndex];
                }

                string rest = segment.Substring(back);
                if (owner == null || rest.Length == 0)
                {
                    PropertyLevel missing = new PropertyLevel(segment, ownerLevel, owner);
                    missing.IsMissing = true;
                    return missing;
                }

                if (rest.StartsWith("["))
                {
                    PropertyLevel level = ParseIndex(ownerLevel, owner, rest);
                    level.SetPath(segment);
                    return level;
                }

                PropertyLevel property = new PropertyLevel(segment, ownerLevel, owner);
                property.Info = FindProperty(owner.GetType(), rest);
                property.IsMissing = property.Info == null;
                return property;
            }

            /// <summary>
            /// Reads an index segment such as "[3]", "[1:4]", "[0~1]" or "[*]" against list. The
            /// level is a list item only when list is a list and the index is well formed; an
            /// index past the end, or a range holding no item, marks it missing.
            /// </summary>
            public static PropertyLevel ParseIndex(PropertyLevel ownerLevel, object list, string indexString)
            {
                PropertyLevel level = new PropertyLevel(indexString, ownerLevel, list);
                GenericList items = new GenericList(list);
                string text = indexString.Trim();
                if (!items.IsList || !text.StartsWith("[") || !text.EndsWith("]"))
                {
                    level.IsMissing = true;
                    return level;
                }

                text = text.Substring(1, text.Length - 2).Trim();
                int count = items.Count;
                List<int> targets = new List<int>();
                bool multiple = true;
                bool wellFormed = true;
                if (text == "*")
                {
                    for (int ix = 0; ix < count; ++ix)
                    {
                        targets.Add(ix);
                    }
                }
                else if (text.IndexOf(':') >= 0 || text.IndexOf('~') >= 0)
                {
                    bool fractional = text.IndexOf('~') >= 0;
                    string[] bounds = text.Split(fractional ? '~' : ':');
                    int first = 0, last = -1;
                    double a, b;
                    if (bounds.Length != 2
                        || !double.TryParse(bounds[0], NumberStyles.Float, CultureInfo.InvariantCulture, out a)
                        || !double.TryParse(bounds[1], NumberStyles.Float, CultureInfo.InvariantCulture, out b))
                    {
                        wellFormed = false;
                    }
                    else if (fractional)
                    {
                        first = (int)Math.Round(a * (count - 1));
                        last = (int)Math.Round(b * (count - 1));
                    }
                    else
                    {
                        first = (int)a;
                        last = (int)b;
                    }
                    for (int ix = Math.Max(first, 0); wellFormed && ix <= last && ix < count; ++ix)
                    {
                        targets.Add(ix);
                    }
                }
                else
                {
                    int index;
                    multiple = false;
                    if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
                    {
                        level.ListIndex = index;
                        if (index >= 0 && index < count)
                        {
                            targets.Add(index);
                        }
                    }
                    else
                    {
                        wellFormed = false;
                    }
                }

                if (!wellFormed)
                {
                    level.IsMissing = true;
                    return level;
                }

                level.ItemClass = PropertyLevel.PropertyClass.ListItem;
                level.HasMultipleTargets = multiple;
                if (targets.Count > 0)
                {
                    level.ListIndex = targets[0];
                }
                level.Targets = multiple ? targets : null;
                level.IsMissing = targets.Count == 0;
                return level;
            }
        }

        /// <summary>
        /// A list seen through one view whatever it is: a non-generic IList, a generic IList&lt;T&gt;
        /// only, or any other enumerable (read as a copy). IsList tells whether the object was a
        /// list at all.
        /// </summary>
        public class GenericList
        {
            private readonly object source;
            private readonly IList list;
            private readonly Type genericList;
            private readonly Type elementType = typeof(object);

            public GenericList(object list)
            {
                this.source = list;
                if (list == null || list is string)
                {
                    this.list = new ArrayList();
                    return;
                }

                Type type = list.GetType();
                foreach (Type face in type.GetInterfaces())
                {
                    if (face.IsGenericType && face.GetGenericTypeDefinition() == typeof(IList<>))
                    {
                        this.genericList = face;
                        this.elementType = face.GetGenericArguments()[0];
                        break;
                    }
                }
                if (type.IsArray)
                {
                    this.elementType = type.GetElementType();
                }

                this.list = list as IList;
                if (this.list == null && this.genericList == null)
                {
                    ArrayList copy = new ArrayList();
                    if (list is IEnumerable)
                    {
                        foreach (object item in (IEnumerable)list)
                        {
                            copy.Add(item);
                        }
                    }
                    this.list = copy;
                }
            }

            public bool IsList
            {
                get { return source is IList || genericList != null; }
            }

            public Type ElementType
            {
                get { return elementType; }
            }

            public int Count
            {
                get
                {
                    if (list != null)
                    {
                        return list.Count;
                    }
                    return (int)typeof(ICollection<>).MakeGenericType(elementType).GetProperty("Count").GetValue(source, null);
                }
            }

            public object this[int index]
            {
                get
                {
                    if (list != null)
                    {
                        return list[index];
                    }
                    return genericList.GetProperty("Item").GetValue(source, new object[] { index });
                }
                set
                {
                    if (list != null)
                    {
                        list[index] = value;
                        return;
                    }
                    genericList.GetProperty("Item").SetValue(source, value, new object[] { index });
                }
            }

            /// <summary>
            /// Searches with Count and the indexer only, which every list view supports.
            /// </summary>
            public int IndexOf(object item)
            {
                int count = Count;
                for (int i = 0; i < count; ++i)
                {
                    if (object.Equals(this[i], item))
                    {
                        return i;
                    }
                }
                return -1;
            }
        }

        /// <summary>
        /// The value at binding, or null when a link is missing. An empty binding gives the data
        /// context itself.
        /// </summary>
        public static object GetProperty(object dataContext, string binding)
        {
            return GetProperty(dataContext, binding, typeof(object));
        }

        public static object GetProperty(object dataContext, string binding, Type type)
        {
            if (string.IsNullOrEmpty(binding))
            {
                return ConvertTo(dataContext, type);
            }
            PropertyChain chain = new PropertyChain(dataContext, binding);
            if (chain.HasMissingLinks)
            {
                return null;
            }
            return chain.LastItem.GetProperty(type);
        }

        public static void SetProperty(object dataContext, string binding, object value)
        {
            bool suspended;
            SetProperty(dataContext, binding, value, out suspended);
        }

        /// <summary>
        /// Writes value to every target of binding. suspended tells that nothing was written
        /// because a link of the binding is missing.
        /// </summary>
        public static void SetProperty(object dataContext, string binding, object value, out bool suspended)
        {
            PropertyChain chain = new PropertyChain(dataContext, binding);
            suspended = chain.HasMissingLinks || chain.Chain.Count == 0;
            if (!suspended)
            {
                chain.IterateThroughTargets(delegate(PropertyChain.PropertyLevel level, double rank, object[] args) { level.SetProperty(value); });
            }
        }

        /// <summary>
        /// The attribute of attributeType on the property the binding ends at, or null (also for
        /// a binding that ends at a list item).
        /// </summary>
        public static Attribute GetAttribute(object dataContext, string binding, Type attributeType)
        {
            PropertyChain chain = new PropertyChain(dataContext, binding);
            PropertyChain.PropertyLevel last = chain.LastItem;
            if (last == null || last.Info == null)
            {
                return null;
            }
            return Attribute.GetCustomAttribute(last.Info, attributeType, true);
        }

        /// <summary>
        /// The binding segment for a list index: 3 gives "[3]". The list is not needed to build it.
        /// </summary>
        public static string IndexPropertyString(object list, int index)
        {
            return "[" + index.ToString(CultureInfo.InvariantCulture) + "]";
        }

        internal static string[] Split(string binding)
        {
            List<string> result = new List<string>();
            if (string.IsNullOrEmpty(binding))
            {
                return result.ToArray();
            }
            int depth = 0;
            int start = 0;
            for (int i = 0; i < binding.Length; ++i)
            {
                char c = binding[i];
                if (c == '[')
                {
                    ++depth;
                }
                else if (c == ']')
                {
                    --depth;
                }
                else if (c == '.' && depth == 0)
                {
                    result.Add(binding.Substring(start, i - start));
                    start = i + 1;
                }
            }
            result.Add(binding.Substring(start));
            return result.ToArray();
        }

        private static PropertyInfo FindProperty(Type type, string name)
        {
            // The most derived declaration wins where a property is hidden with "new".
            PropertyInfo found = null;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (PropertyInfo info in t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    if (info.Name == name && info.GetIndexParameters().Length == 0)
                    {
                        found = info;
                        break;
                    }
                }
            }
            return found;
        }

        private static object ConvertTo(object value, Type type)
        {
            if (value == null || type == null || type == typeof(object) || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
            {
                try
                {
                    if (type.IsEnum)
                    {
                        return Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
                    }
                    return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                }
                catch (InvalidCastException)
                {
                }
                catch (FormatException)
                {
                }
                catch (OverflowException)
                {
                }
            }
            return null;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;

namespace Sony.RaldaVo.TextGen.CorePrimitives
{
    /// <summary>
    /// Finds display strings and embedded resources for a type. A resource space is a Type or an
    /// object whose type is used; its resources live in the type's assembly under
    /// "&lt;namespace&gt;.Resources.", and its display strings in the "DisplayStrings" table there.
    /// A namespace without such a table falls back to its parent namespaces.
    /// </summary>
    public static class ResManager
    {
        private static readonly Dictionary<string, ResourceManager> tables = new Dictionary<string, ResourceManager>();

        private static Type SpaceType(object resourceSpace)
        {
            Type type = resourceSpace as Type;
            return type != null ? type : resourceSpace.GetType();
        }

        /// <summary>
        /// The display string for key, or key itself when no table holds it.
        /// </summary>
        public static string GetDisplayString(Type type, string key)
        {
            if (string.IsNullOrEmpty(key) || type == null)
            {
                return key;
            }

            string ns = type.Namespace;
            while (!string.IsNullOrEmpty(ns))
            {
                ResourceManager table = GetTable(type.Assembly, ns + ".Resources.DisplayStrings");
                if (table != null)
                {
                    string value = table.GetString(key);
                    if (value != null)
                    {
                        return value;
                    }
                }
                int dot = ns.LastIndexOf('.');
                ns = dot >= 0 ? ns.Substring(0, dot) : null;
            }
            return key;
        }

        private static ResourceManager GetTable(Assembly assembly, string baseName)
        {
            string id = assembly.FullName + "|" + baseName;
            lock (tables)
            {
                ResourceManager table;
                if (!tables.TryGetValue(id, out table))
                {
                    if (Array.IndexOf(assembly.GetManifestResourceNames(), baseName + ".resources") >= 0)
                    {
                        table = new ResourceManager(baseName, assembly);
                    }
                    tables.Add(id, table);
                }
                return table;
            }
        }

        /// <summary>
        /// Full manifest name of the resource path in the resource space.
        /// </summary>
        public static string ResourcePath(object resourceSpace, string path)
        {
            return SpaceType(resourceSpace).Namespace + ".Resources." + path;
        }

        /// <summary>
        /// The embedded resource, or null when the assembly has none of that name.
        /// </summary>
        public static Stream GetStream(object resourceSpace, string path)
        {
            Assembly assembly = SpaceType(resourceSpace).Assembly;
            Stream stream = assembly.GetManifestResourceStream(ResourcePath(resourceSpace, path));
            if (stream == null)
            {
                stream = assembly.GetManifestResourceStream(path);
            }
            return stream;
        }

        public static string[] GetResourceNames(object resourceSpace)
        {
            return SpaceType(resourceSpace).Assembly.GetManifestResourceNames();
        }
    }
}

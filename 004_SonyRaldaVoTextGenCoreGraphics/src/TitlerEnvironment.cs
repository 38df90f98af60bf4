/*
 * Locates the per-user folder, a fixed subfolder of the application-data folder, where library
 * items and configuration files are kept. It saves or loads one named object there through
 * SerializerCache. Both calls swallow exceptions: a failed save does nothing, and a missing or
 * unreadable file loads as null.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Windows;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics
{
    public class TitlerEnvironment
    {
        public static string PersistencePath
        {
            get
            {
                string basePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                basePath = Path.Combine(basePath, "Sony");
                basePath = Path.Combine(basePath, "Titler 1.0");
                return basePath;
            }
        }
        /// <summary>
        /// Creates the folder when needed; name is a file name relative to PersistencePath.
        /// </summary>
        public static void SaveConfiguration (string name, object obj)
        {
            string basePath = PersistencePath;
            try
            {
                if (!Directory.Exists (basePath))
                {
                    Directory.CreateDirectory (basePath);
                }
                SerializerCache.Serialize(obj, Path.Combine (basePath, name), false);
            }
            catch (Exception)
            {
            }
        }
        public static object LoadConfiguration (string name, Type type)
        {
            string fullPath = Path.Combine (PersistencePath, name);
            try
            {
                if (File.Exists (fullPath))
                {
                    return SerializerCache.Deserialize(null, fullPath, type);
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}

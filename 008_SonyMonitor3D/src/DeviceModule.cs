using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using Sony.RaldaVo.ExternalVideoDevice;

namespace Sony.Monitor3D
{
    /// <summary>
    /// The module's entry: the class the editor's device manager creates to get the module's
    /// device, and the module's strings and images.
    /// </summary>
    [ComVisible(true), Guid("0B1C8D6E-5A3F-4C27-9E41-7D2B6F8A3C15"), ClassInterface(ClassInterfaceType.None)]
    public class DeviceModule
    {
        /// <summary>
        /// Creates the module's one device, with the services the device manager offers.
        /// </summary>
        public IVideoDevice CreateDevice(IVideoDeviceCallback callback)
        {
            return new Monitor3D(callback);
        }

        /// <summary>
        /// A missing resource falls back to the key itself.
        /// </summary>
        public static string LRZ(string rezName)
        {
            string value = RC.GetString(rezName, CultureInfo.CurrentUICulture);
            return (null == value) ? rezName : value;
        }

        /// <summary>
        /// An image embedded in this assembly, by its resource name.
        /// </summary>
        public static Bitmap GetRezBitmap(string rezName)
        {
            using (System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(rezName))
            {
                return new Bitmap(stream);
            }
        }

        private static ResourceManager RC = new ResourceManager("Sony.Monitor3D.Strings", Assembly.GetExecutingAssembly());
    }
}

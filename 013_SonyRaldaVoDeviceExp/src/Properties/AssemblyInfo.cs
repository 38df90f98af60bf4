using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Sony.RaldaVo.Kernel;

[assembly: AssemblyTitle("Sony.RaldaVo.DeviceExp")]
[assembly: AssemblyProduct("DeviceExp")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: ComVisible(false)]
// The explorer's strings, read through ResourceFactory (res/Strings.resx).
[assembly: ResourceFile("Sony.RaldaVo.DeviceExp", "Strings")]

using System.Reflection;
using Sony.RaldaVo.Kernel;

// The ResourceFactory string table of the media manager (res/Strings.resx).
[assembly: ResourceFile("Sony.RaldaVo.MediaMgr", "Strings")]
[assembly: AssemblyVersion("1.0.0.0")]

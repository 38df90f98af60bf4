/*
 * Single-method COM factory that returns a new ISettingsEx through its out parameter.
 */
namespace Sony.RaldaVo
{
using System.Runtime.InteropServices;

[ComImport, Guid("3693B2BC-04F1-46a5-88D0-462965FFBBB7"),
 InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ICreateSettingsEx
{
	void CreateSettingsEx([Out]  out ISettingsEx  settings);
}
}

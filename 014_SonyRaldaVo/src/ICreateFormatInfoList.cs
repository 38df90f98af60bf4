/*
 * Single-method COM factory that returns a new IFormatInfoList through an out parameter.
 */
namespace Sony.RaldaVo
{
using System.Runtime.InteropServices;

[ComImport, Guid("4C7193BC-754F-459c-936D-14662C7B09FC"),
 InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ICreateFormatInfoList
{
	void Create(out IFormatInfoList list);
}
}

/*
 * Exposes three native routines from CoreGraphics.Native.dll through static methods: Report
 * returns the FPU control and status words as hexadecimal text, Status returns the status word
 * alone, and Reset calls the native reset.
 */
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.TextGen.CoreGraphics
{
	public class SystemCheck
	{
		public SystemCheck()
		{
		}

		public class FPU
		{
			[DllImport("CoreGraphics.Native.dll")]
			extern static int FPU_Control(int n, int mask);

			[DllImport("CoreGraphics.Native.dll")]
			extern static int FPU_Status();

			[DllImport("CoreGraphics.Native.dll")]
			extern static void FPU_Reset();

			static public string Report()
			{
				int fcw = FPU_Control(0, 0);
				int fsw = FPU_Status();

				return "SystemCheck: fpu control word = " + fcw.ToString("x") + "status = " + fsw.ToString("x");
			}

			static public string Status()
			{
				int fsw = FPU_Status();
				return "SystemCheck: fpu status = " + fsw.ToString("x");
			}

			static public void Reset()
			{
				FPU_Reset();
			}
		}
	}
}

using System;
using System.IO;
using log4net.ObjectRenderer;

namespace Sony.RaldaVo.XDCAMExp
{
	/// <summary>
	/// Writes an exception for the log: its type, message and stack, then each inner exception.
	/// </summary>
	public class Log4NetExceptionRenderer : IObjectRenderer
	{
		public void RenderObject(RendererMap rendererMap, object obj, TextWriter writer)
		{
			Exception ex = obj as Exception;
			while (ex != null)
			{
				writer.WriteLine("{0}: {1}", ex.GetType().FullName, ex.Message);
				writer.WriteLine(ex.StackTrace);
				ex = ex.InnerException;
			}
		}
	}
}

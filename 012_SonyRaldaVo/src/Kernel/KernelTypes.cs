using System;
using System.Collections;

namespace Sony.RaldaVo.Kernel
{
	/// <summary>
	/// A list whose elements are unique and keep their insertion order.
	/// </summary>
	public interface IOrderedSet : IList
	{
	}

	public class KernelException : ApplicationException
	{
		public KernelException()
		{
		}

		public KernelException(string message)
			: base(message)
		{
		}

		public KernelException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}

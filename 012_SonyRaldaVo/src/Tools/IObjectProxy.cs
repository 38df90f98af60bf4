using System;
using System.Reflection;

namespace Sony.RaldaVo.Tools
{
	/// <summary>
	/// Decides how a call made on a proxy reaches its target.
	/// </summary>
	public delegate object ProxyInvocationHandler(object target, MethodBase method, object[] parameters);

	public interface IObjectProxy
	{
		object Target { get; }
	}
}

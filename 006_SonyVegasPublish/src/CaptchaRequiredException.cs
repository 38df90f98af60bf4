/*
 * Exception type that carries only a message string, passed on to ApplicationException.
 */
using System;
namespace Sony.Vegas.Publish
{
	class CaptchaRequiredException : ApplicationException
	{
		public CaptchaRequiredException(string msg) : base(msg)
		{
		}
	}
}

/*
 * Exception with no message, built on ApplicationException's default constructor.
 */
using System;

namespace Sony.Vegas.Publish
{
	class UserCanceledUploadException : ApplicationException
	{
		public UserCanceledUploadException() : base()
		{
		}
	}
}

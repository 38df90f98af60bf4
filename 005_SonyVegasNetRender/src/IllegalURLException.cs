using System;
using System.Runtime.Serialization;

namespace Sony.Vegas.NetRender
{

	/// <summary>
	/// Thrown when an argument-supplied URL cannot be made to point to its intended location on the network.
	/// </summary>
	[Serializable]
	public class IllegalURLException : ApplicationException
	{
		/// <summary>
		/// The message is passed unchanged to the base exception and becomes its Message text.
		/// </summary>
		public IllegalURLException(string msg) : base(msg)
		{
		}

		/// <summary>
		/// This constructor lets the exception be rebuilt when it is deserialized, for example
		/// after it crosses a remoting boundary.
		/// </summary>
		protected IllegalURLException(SerializationInfo info, StreamingContext context) : base (info, context)
		{
		}
	}
}

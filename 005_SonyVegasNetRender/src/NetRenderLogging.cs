/*-----------------------------------------
* NetRenderLogging.cs
*-----------------------------------------*/

using System;
using System.Runtime.Serialization;
using System.Text;

namespace Sony.Vegas.NetRender
{
	public enum LogWhat
	{
		/// <summary>
		/// Base is 0x400 and each later member counts up by one, so Verbose is 1043. Inserting or
		/// reordering members shifts every later value.
		/// </summary>
		Base = 0x400,               //1024   base
		NoOp,                       //1025
		StateChanged,               //1026
		JobQueued,                  //1027
		JobUpdated,                 //1028
		JobFinished,                //1029
		SegmentQueued,              //1030
		SegmentStarted,             //1031
		SegmentUpdated,             //1032
		SegmentFinished,            //1033
		StitchStarted,              //1034
		StitchUpdated,              //1035
		StitchFinished,             //1036
		JobError,                   //1037
		Log,                        //1038
		Label,                      //1039
		Warning,                    //1040
		Error,                      //1041
		Debug,                      //1042
		Verbose                     //1043
	}

	[Serializable]
	public class LogMessage
	{
		public LogWhat what;
		public long id;
		/// <summary>
		/// Next is left out of serialization, so only the single message travels and a deserialized
		/// message has a null Next.
		/// </summary>
		[NonSerialized]
		public LogMessage Next = null;

		public LogMessage(LogWhat w)
		{
			what = w;
		}

		public override string ToString()
		{
			return what.ToString();
		}
	}

	[Serializable]
	public class StringLogMessage : LogMessage
	{
		public string text;

		public StringLogMessage(LogWhat w, string t)
			: base(w)
		{
			text = t;
		}

		public override string ToString()
		{
			return String.Format("{0}: {1}", what.ToString(), text);
		}
	}

	[Serializable]
	public class ArrayLogMessage : LogMessage
	{
		public object[] data;

		public ArrayLogMessage(LogWhat w, object[] d)
			: base(w)
		{
			data = d;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(what.ToString());
			sb.Append(": ");
			if (null == data)
				sb.Append("<no data>");
			else
			{
				// The separator is written only between items, so data {1, "a"} with Log gives
				// "Log: 1|a". An empty array gives "Log: ", and a null array gives "Log: <no
				// data>".
				int lastIntex = data.Length - 1;
				int index = 0;
				foreach (Object o in data)
				{
					sb.Append(o.ToString());
					if (index < lastIntex)
						sb.Append('|');
					++index;
				}
			}
			return sb.ToString();
		}
	}

	[Serializable]
	public class PeerNotFoundException : NetRenderServiceException
	{
		/// <summary>
		/// msg is used as a format string, and {0} is replaced with the unknown URL.
		/// </summary>
		public PeerNotFoundException(String msg, NetRenderServiceURL unknownURL)
			: base(String.Format(msg, unknownURL))
		{ }

		/// <summary>
		/// Serialization uses this constructor to rebuild the exception on the receiving side.
		/// </summary>
		protected PeerNotFoundException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }
	}

	[Serializable]
	public class InvalidJobIDException : NetRenderServiceException
	{
		/// <summary>
		/// msg is used as a format string, and {0} is replaced with the job ID that was not
		/// recognized.
		/// </summary>
		public InvalidJobIDException(String msg, String jobID)
			: base(String.Format(msg, jobID))
		{ }

		protected InvalidJobIDException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }
	}

	public enum NetRenderServiceState
	{
		Unknown,
		Unavailable,
		NotRunning,
		Ready,
		Starting,
		Working,
		Cleaning
	}//end of NetRenderServiceState
}//end of namespace

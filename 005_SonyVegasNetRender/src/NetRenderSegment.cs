using System;

namespace Sony.Vegas.NetRender
{
	/// <summary>
	/// Routing information for distributing a job across multiple Workers.
	/// </summary>
	/// <remarks>This class is never statically constructed, but IS serialized. I have to reduce overhead in the constructor
	/// for this purpose. If an overridden constructor is required, it must construct the baseline class properly.</remarks>
	[Serializable]
	public class NetRenderSegment : RenderArgs
	{
		private static string LRZ(string rezName) { return RC.LRZ(rezName); }

		#region Private Member Variables
		private int		myIndex;
		private NetRenderServiceURL
						myWorkerURL;
		private RenderStatus
						myRenderStatus = (RenderStatus)(-1);		// initialize to a value that won't compare equal to a valid Status
		private DateTime
						myRenderBeginTime = DateTime.MinValue;
		private DateTime
						myRenderEndTime = DateTime.MinValue;
		#endregion

		/// <summary>
		/// The constructor only records the index, which cannot be changed afterwards, so
		/// FindSegmentByIndex depends on the value given here.
		/// </summary>
		public NetRenderSegment(int index) : base((Project)null)
		{
			myIndex = index;
		}
		public int Index
		{
			get { return myIndex; }
		}

		/// <summary>
		/// The location of the associated Worker and its agent.
		/// </summary>
		public NetRenderServiceURL Worker
		{
			get { return myWorkerURL; }
			set { myWorkerURL = value; }
		}
		public string WorkerName
		{
			get
			{
				if (null == myWorkerURL) { return "(unassigned)"; }
				return String.Format("{0}:{1}", myWorkerURL.HostName, myWorkerURL.Port);
			}
		}

		/// <summary>
		/// The status of this segment.
		/// </summary>
		public RenderStatus RenderStatus
		{
			get { return myRenderStatus; }
			set { myRenderStatus = value; }
		}
		/// <summary>
		/// A string representing the textual value of Status [for compatibility with ToArray() format].
		/// </summary>
		public string Status
		{
			get { return myRenderStatus.ToString(); }
		}
		public object[] ToArray(NetRenderArgs ownerArgs)
		{
			NetRenderServiceURL argsBossURL = ownerArgs.BossURL;
			// This reads ownerArgs.BossURL, so it throws if the owner has no BossURL. The first
			// three elements match NetRenderArgs.ToArray so segments can be grouped by job.
			return new object[7] { argsBossURL.HostName, argsBossURL.Port, ownerArgs.ID, myIndex, base.OutputFileName, WorkerName, myRenderStatus };
		}

		/// <summary>
		/// The (optional) timestamp for the time the render was started.
		/// </summary>
		public DateTime RenderBeginTime
		{
			get { return myRenderBeginTime; }
			set { myRenderBeginTime = value; }
		}
		/// <summary>
		/// The (optional) timestamp for the time the render was completed.
		/// </summary>
		public DateTime RenderEndTime
		{
			get { return myRenderEndTime; }
			set { myRenderEndTime = value; }
		}
		/// <summary>
		/// The increment of time between when the render started and when it finished.
		/// </summary>
		public TimeSpan RenderDuration
		{
			get
			{
				// Unlike NetRenderArgs.RenderDuration, this throws instead of returning a partial
				// or zero span, so only read it after both times are set.
				if (DateTime.MinValue == myRenderBeginTime) { throw new ApplicationException(LRZ("ExSegmentRenderNotStarted")); }
				if (DateTime.MinValue == myRenderEndTime) { throw new ApplicationException(LRZ("ExSegmentRenderNotCompleted")); }
				return myRenderEndTime - myRenderBeginTime;
			}
		}

	}
}

/*
 * Carries the progress of background work: a min/max range, a current value and a percentage
 * derived from them, plus a free-form status object and a description. Every constructor chains to
 * the five-argument one, which computes the percentage. Setting Min, Max or Value recomputes it,
 * so PercentageDone always matches the last values set.
 */
using System;

namespace Sony.RaldaVo.Kernel.Threading
{
	/// <summary>
	/// This EventArgs object contains all variables that define general progress for a
	/// calculation that matches the backgroundworker model.
	/// </summary>
	public class WorkerProgressEventArgs : EventArgs
	{
		#region Class fields
		
		private int m_maxValue;
		private int m_minValue;
		private int m_currentValue;
		private int m_percentageDone;
		private object m_genericStatus;
		private string m_description;

		#endregion

		#region Constructors

		/// <summary>
		/// Defaults to a 0–100 range at 0, which gives 0 percent.
		/// </summary>
		public WorkerProgressEventArgs()
			: this(0, 100, 0, null)
		{
		}

		public WorkerProgressEventArgs(int min, int max, int currentValue)
			: this(min, max, currentValue, null)
		{
		}

		public WorkerProgressEventArgs(int min, int max, int currentValue, object genericStatus)
			: this(min, max, currentValue, genericStatus, null)
		{
		}

		public WorkerProgressEventArgs(int min, int max, int currentValue, object genericStatus, string description)
		{
			m_minValue = min;
			m_maxValue = max;
			m_currentValue = currentValue;
			m_genericStatus = genericStatus;
			m_description = description;
			CalculateProgressPercentage();
		}

		/// <summary>
		/// A current value of -1 marks progress as unknown, so PercentageDone is -1.
		/// </summary>
		public WorkerProgressEventArgs(object genericStatus, string description)
			: this(0, 0, -1, genericStatus, description)
		{
		}

		/// <summary>
		/// Copies through the public properties; the percentage is computed again rather than
		/// copied, and gives the same value.
		/// </summary>
		public WorkerProgressEventArgs(WorkerProgressEventArgs copy)
			: this(copy.Min, copy.Max, copy.Value, copy.GenericStatus, copy.Description)
		{
		}

		#endregion
	
		#region Object properties

		public string Description
		{
			get { return m_description; }
			set { m_description = value; }
		}

		public int Max
		{
			get { return m_maxValue; }
			set
			{
				m_maxValue = value;
				CalculateProgressPercentage();
			}
		}

		public int Min
		{
			get { return m_minValue; }
			set
			{
				m_minValue = value;
				CalculateProgressPercentage();
			}
		}

		public int Value
		{
			get { return m_currentValue; }
			set
			{
				m_currentValue = value;
				CalculateProgressPercentage();
			}
		}

		public int PercentageDone
		{
			get { return m_percentageDone; }
		}

		public object GenericStatus
		{
			get { return m_genericStatus; }
			set { m_genericStatus = value; }
		}

		#endregion

		#region Methods

		private void CalculateProgressPercentage()
		{
			// Any negative current value gives -1 whatever the range.
			if (m_currentValue < 0)
			{
				m_percentageDone = -1;
				return;
			}

			// Equal bounds would divide by zero, so the result is 0 instead.
			if (m_maxValue == m_minValue)
			{
				m_percentageDone = 0;
				return;
			}

			// Integer division truncates and nothing is clamped. For min 10, max 60 and value 35:
			// (25 * 100) / 50 = 50. A value of 70 in the same range gives 120.
			m_percentageDone = ((m_currentValue - m_minValue) * 100) / (m_maxValue - m_minValue);
		}

		#endregion

	}
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Sony.RaldaVo.VideoEffectsUI
{
	public class Animate
	{
		// Animate keeps an internal timer and can animate any property
		// over a defined time. You can animate anything with this.

		public Control Owner;

		public delegate void AnimationHappenedDelegate();

		public event AnimationHappenedDelegate AnimationHappened;

		// Details:
		// Set: Owner - if set, will automatically call control.invalidate
		//		 whenever something changes

		// Internal timer that drives the animation

		System.Windows.Forms.Timer m_Timer = new Timer();

		// Tick count that animation times are measured from, so they stay small enough for float
		int m_BaseTick = Environment.TickCount;

		List<AnimateEntry> Entries = new List<AnimateEntry>();
		List<AnimateEntry> ChangeList = null;

		public Animate()
		{
			// 20 ms between ticks, about 50 updates a second.
			m_Timer.Interval = 20;
			m_Timer.Tick += new EventHandler(m_Timer_Tick);
		}

		private float Now()
		{
			return (float)(Environment.TickCount - m_BaseTick);
		}

		private void AddEntryNow(AnimateEntry entry)
		{
			// First delete old ones that match the same binding

			// Removing while indexing: i is stepped back so the shifted next entry is not skipped.
			// A new entry for the same object and binding replaces the running one.
			for (int i = 0; i < Entries.Count; i++)
			{
				if ((entry.Object == Entries[i].Object) &&
					(entry.Binding == Entries[i].Binding))
				{
					Entries.RemoveAt(i);
					i--;
				}
			}

			Entries.Add(entry);
		}

		private void AddEntry(AnimateEntry entry)
		{
			// While a change description is open, entries are only collected; timing is set and
			// the timer started by BeginChangeAnimation or BeginChangeAnimationScaled.
			if (ChangeList != null)
			{
				// Either start a change or add it to the current one

				ChangeList.Add(entry);
			}
			else
			{
				AddEntryNow(entry);

				m_Timer.Enabled = true;
			}
		}

		public void StartChangeDescription()
		{
			if (ChangeList == null)
			{
				ChangeList = new List<AnimateEntry>();
			}
		}

		public void BeginChangeAnimation(float time)
		{
			if (ChangeList != null)
			{
				// Now() is in ms from m_BaseTick; stored as float, so StartTime, EndTime and Duration share
				// one ms scale.
				float now = Now();

				foreach (AnimateEntry entry in ChangeList)
				{
					entry.StartTime = now;
					entry.Duration = time * 1000;
					entry.EndTime = now + entry.Duration;
					// Grouped changes always use FastIn here, overriding any curve set on the
					// entry.
					entry.CurveType = AnimateCurveType.FastIn;

					AddEntryNow(entry);
				}

				// Clearing the list ends the group, so later Start calls animate at once again.
				ChangeList = null;

				// now actually animate it

				m_Timer.Enabled = true;

			}
		}

		public void BeginChangeAnimationScaled(float time)
		{
			if (ChangeList != null)
			{
				float now = Now();

				foreach (AnimateEntry entry in ChangeList)
				{
					entry.StartTime = now;
					// GetChangeFactor is divided by 200, so a factor of 200 gives the full time;
					// e.g. time 0.5 and factor 100 give 250 ms. A factor of 0 gives zero duration.
					entry.Duration = time * 1000 * entry.GetChangeFactor() / 200;
					entry.EndTime = now + entry.Duration;

					AddEntryNow(entry);
				}

				ChangeList = null;

				// now actually animate it

				m_Timer.Enabled = true;

			}
		}

		/// <summary>
		/// Start an animation
		/// </summary>
		/// <param name="obj">The object that will be animated.</param>
		/// <param name="binding">Name of the variable (public) in the object that should be animated</param>
		/// <param name="endvalue">End value of the animation</param>
		/// <param name="time">Animation time in seconds</param>
		public void Start(Object obj, string binding, float endvalue, float time)
		{
			float starttime = Now();

			AnimateEntryFloat entry = new AnimateEntryFloat(starttime, time * 1000);

			entry.EndValue = endvalue;
			entry.SetupBinding(obj, binding);
			// Reads the current value as the start, so the binding must be set up first.
			entry.GetValue();

			// Range is end minus start; e.g. start 10, end 40 gives 30.
			entry.ValueRange = entry.EndValue - entry.StartValue;

			AddEntry(entry);
		}

		public void Start(Object obj, string binding, RectangleF endvalue, float time)
		{
			float starttime = Now();

			AnimateEntryRectF entry = new AnimateEntryRectF(starttime, time * 1000);

			entry.EndValue = endvalue;
			entry.SetupBinding(obj, binding);
			entry.GetValue();

			entry.ValueRangeX = entry.EndValue.X - entry.StartValue.X;
			entry.ValueRangeY = entry.EndValue.Y - entry.StartValue.Y;
			entry.ValueRangeWidth = entry.EndValue.Width - entry.StartValue.Width;
			entry.ValueRangeHeight = entry.EndValue.Height - entry.StartValue.Height;

			AddEntry(entry);
		}

		private void CleanUpDone()
		{
			// Now, go through all animations and clean up done ones

			int count = Entries.Count;

			for (int i = 0; i < count; i++)
			{

				AnimateEntry entry = Entries[i];

				// An entry is removed only once the clock passes EndTime, and End runs after
				// removal.
				if (entry.EndTime < Now())
				{
					// Done, remove and call end()

					Entries.Remove(entry);

					entry.End();

					i--;
					count--;
				}
			}

			// The timer stops once no entries remain; adding an entry restarts it.
			if (Entries.Count == 0)
			{
				// Nothing left, so shut down timer

				m_Timer.Enabled = false;
				m_BaseTick = Environment.TickCount;
			}
		}

		private void m_Timer_Tick(object sender, EventArgs e)
		{
			// Each tick interpolates every entry before removing finished ones.
			float now = Now();

			bool somethingdone = false;

			foreach (AnimateEntry entry in Entries)
			{
				entry.Interpolate(now);

				somethingdone = true;
			}

			// Now, go through all animations and clean up done ones
			CleanUpDone();

			if (somethingdone)
			{
				if (AnimationHappened != null)
				{ 
					AnimationHappened();
				}
			}

			if (Owner != null)
			{
				Owner.Invalidate();
			}
		}
	}
}

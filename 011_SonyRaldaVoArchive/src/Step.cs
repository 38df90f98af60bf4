/*
 * The base for a unit of archive work that reports progress through begin, update and end events
 * and exposes its percentage, text and cancel state. The owning Steps collection is attached
 * through the internal, write-only SetSteps.
 */
using System;

namespace Sony.RaldaVo.Archive {
  public abstract class Step {
    private Steps m_steps;

    protected Steps Steps { get { return m_steps; } }

    internal Steps SetSteps { set { m_steps = value; } }

    public abstract int PercentComplete { get; }

    public abstract string ProgressText { get; }

    public abstract bool Canceled { get; }

    public event EventHandler StatusBegin;

    public event EventHandler StatusUpdate;

    public event EventHandler StatusEnd;

    /// <summary>
    /// Passes the caller's sender through and does nothing when there are no subscribers.
    /// </summary>
    protected virtual void OnStatusBegin(object s, EventArgs e) {
      if (StatusBegin != null) StatusBegin(s, e);
    }

    protected virtual void OnStatusUpdate(object s, EventArgs e) {
      if (StatusUpdate != null) StatusUpdate(s, e);
    }

    protected virtual void OnStatusEnd(object s, EventArgs e) {
      if (StatusEnd != null) StatusEnd(s, e);
    }
  }
}

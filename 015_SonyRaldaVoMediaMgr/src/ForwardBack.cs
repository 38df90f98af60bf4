using System;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
  /// This class implements a Forward/Backward storage mechanism. The code that does the actual 
  /// visiting is outside (that is, clients of this class) are responsible for invoking the 
  /// Forward() and Back() methods.
  /// 
  // Represents a state, as in a state machine, with a Forward and Back button. It's supposed
  // to be used for visiting some different states. Every time you go to a new state, you
  // call Add() - This stores the new state in Current, and pushes the old state onto the backward
  // stack.
  // Now, every time you press "Back", the current state is pushed onto the Forward stack, and an
  // entry is popped off the Backward stack. The same for Forward.
  // Querying is handled by the parent class via the QueryEvent
	/// </summary>
	public class ForwardBack
  {
		/// <summary>
		/// Only the back history is trimmed to this many entries, oldest first; the forward history
		/// is never trimmed.
		/// </summary>
		private const int MAX_STACK = 20;
		public event ForwardBackQueryEventHandler QueryEvent;
    public event ForwardBackChangeEventHandler ChangeEvent;

		private System.Collections.ArrayList m_StackBackward;
    private System.Collections.ArrayList m_StackForward;
    private ForwardBackBundle m_Current;

    public ForwardBack()
    {
      m_StackBackward = new System.Collections.ArrayList(MAX_STACK);
      m_StackForward = new System.Collections.ArrayList(MAX_STACK);
      m_Current = null;
    }

		private void QueryDatabase(ForwardBackBundle bundle) 
		{
			if(QueryEvent != null)
			{
				ForwardBackQueryEventArgs queryEventArg = new ForwardBackQueryEventArgs(bundle);
				QueryEvent(this, queryEventArg);
			}
		}

    public int CountForward 
    {
      get
      {
        return m_StackForward.Count;
      }
    }

    public int CountBackward 
    {
      get
      {
        return m_StackBackward.Count;
      }
    }

    public void Add(ForwardBackBundle bundle) 
    {
      if(bundle == null)
      {
        throw new System.ArgumentNullException("ForwardBack.Add must be given search state.");
      }
      
      if (m_Current != null) 
      {
        m_StackBackward.Add(m_Current);

        if(m_StackBackward.Count > MAX_STACK)
        {
          m_StackBackward.RemoveAt(0);
        }
      }

      m_Current = bundle;
      // Going to a new state discards the forward history, as a browser does.
      m_StackForward.Clear();

      // ChangeEvent is raised without a null check, so a handler has to be attached before Add,
      // Back, Forward or Clear is called.
      ChangeEvent(this);
    }

    /// <summary>
    /// The caller must make sure CountBackward is greater than 0, otherwise the indexer throws.
    /// </summary>
    public void Back()
    {
      m_StackForward.Add(m_Current);
      int backIndex = m_StackBackward.Count - 1;
      m_Current = (ForwardBackBundle)m_StackBackward[backIndex];
      m_StackBackward.RemoveAt(backIndex);

      QueryDatabase(m_Current);
      ChangeEvent(this);
    }

    /// <summary>
    /// The caller must make sure CountForward is greater than 0.
    /// </summary>
    public void Forward()
    {
      m_StackBackward.Add(m_Current);
      int forwardIndex = m_StackForward.Count - 1;
      m_Current = (ForwardBackBundle)m_StackForward[forwardIndex];
      m_StackForward.RemoveAt(forwardIndex);
      QueryDatabase(m_Current);
      ChangeEvent(this);
    }

    /// <summary>
    /// Current is kept; only the history is cleared.
    /// </summary>
    public void Clear()
    {
      m_StackBackward.Clear();
      m_StackForward.Clear();
      ChangeEvent(this);
    }
  }

  /// <remarks>
  ///    ForwardBackBundle is used to store a search state, that is, everything needed
  ///    to restore the search state involves:
  /// </remarks>
	public class ForwardBackBundle
	{
    public QueryEventArgs QueryArgs; // Just the search parameters to the the query
    public Object SearchUIStateData;      // The state of the search control's UI (which folders are open, etc)
    public Object AdvancedEditorsStateData; // The state of the advanced searching UI controls
  }
}

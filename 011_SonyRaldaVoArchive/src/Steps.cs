using System;
using System.Collections.Generic;
using System.Windows;
using Sony.Vegas;

namespace Sony.RaldaVo.Archive
{
	/// <summary>
	/// Runs queued stages in order. Each stage's progress fills its own slice of 0-100, sized by
	/// ApproximatePercent over the total. Single-threaded steps run one at a time via Dispatch;
	/// multithreaded ones go to the Vegas progress queue.
	/// </summary>
	public class Steps
	{
		private readonly Vegas.Vegas m_vegas;
		private readonly IProgressDisplay m_progress;
		private readonly ArchiveLogger m_logger;
		private readonly ArchiveChoices m_choices;
		private readonly object m_lock = new object();
		private bool m_isCancelled;
		private bool m_isDone;
		
		// The parameters of the current stage, which is a set of simultaneous things all competing for the progress
		
		// The range that we'll represent as the current stage's range
		private double m_stagePctStart;
		private double m_stagePctEnd;
		string m_lastLabel = LocalizedStrings.Label_Progress_Generic;
		
		// The total amount of work in the project (sum of the size of all stages), used to compute the displayed PctDone
		private double m_totalWork;
		
		// The threaded steps in the current stage
		private int m_numSteps;
		private int m_numStepsDone;
		
		// The single-threaded steps that still need to be done in the current stage
		private Queue<SinglethreadStep> m_continuations = new Queue<SinglethreadStep>();
		
		// The stages to start with, updated as stages are executed
		private Queue<Stage> m_stages = new Queue<Stage>();
		
		// The current step, so we can check whether it's cancelled from the other thread
		private Step m_curAsyncStep = null;
		
		private ProjectMediaRenamer m_namer = new ProjectMediaRenamer();

		public event StepsCompletedHandler Completed;

		public Steps(Vegas.Vegas vegas, IProgressDisplay progress, ArchiveChoices choices, ArchiveLogger logger)
		{
			m_vegas = vegas;
			m_progress = progress;
			m_choices = choices;
			m_logger = logger;

			m_progress.Cancelled += Cancel;
		}
		
		public ArchiveLogger Logger { get { return m_logger; } }
		public ArchiveChoices Choices { get { return m_choices; } }
		public ProjectMediaRenamer Namer { get { return m_namer; } }
		public Vegas.Vegas Vegas { get { return m_vegas; } }
		
		public void AddStage(Stage stage) {
			if (stage.Step == null)
				throw new ApplicationException("All stages must have a step");
			
			// A copy is stored so Begin can fill in ApproximatePercent without changing the
			// caller's Stage.
			m_stages.Enqueue(new Stage(stage));
		}
		
		// Use from multithreaded stage
		public void Queue(MultithreadStep step) {
			lock (m_lock)
				m_numSteps += 1;
			
			step.SetSteps = this;
			
			// Recording the running worker step lets IsCancelled, called from the main thread, see
			// that worker's own Canceled flag.
			step.Worker.StatusBegin += delegate { lock(m_lock) { m_curAsyncStep = step; AnnounceProgress(step); } };
			step.Worker.StatusUpdate += delegate { lock(m_lock) { AnnounceProgress(step); } };
			step.Worker.StatusEnd += delegate { lock(m_lock) { AnnounceProgress(step); m_numStepsDone += 1; m_curAsyncStep = null; } };
			
			m_vegas.QueueProgressWorker(step.Worker);
		}
		
		public void Queue(SinglethreadStep step) {
			lock (m_lock) {
				m_numSteps += 1;
				m_continuations.Enqueue(step);
			}
			
			step.SetSteps = this;
			
			step.StatusBegin += delegate { lock(m_lock) { AnnounceProgress(step); } };
			step.StatusUpdate += delegate { lock(m_lock) { AnnounceProgress(step); } };
			step.StatusEnd += delegate { lock(m_lock) { AnnounceProgress(step); m_numStepsDone += 1; } };
		}
		
		private void AnnounceProgress(Step curStep) {
			// Compute global percent
			double range = m_stagePctEnd - m_stagePctStart;
			double percOfStage = m_numSteps == 0 ? 0 : (double)m_numStepsDone / m_numSteps;
			double pct = m_stagePctStart + (percOfStage * range);
			
			// The span is zero once every step is done, so a late update cannot push progress past
			// the stage end.
			double singleStepPctSpan = m_numSteps == 0 || m_numStepsDone == m_numSteps ? 0 : range / m_numSteps;
			int singleStepPct = 0;
			
			// And fetch user presentables
			if (curStep != null) {
				singleStepPct = curStep.PercentComplete;
				string progressText = curStep.ProgressText;
				if (progressText != null)
					m_lastLabel = progressText;
			}
			
			// Example: stage 20-50, 3 steps, 1 done, current step at 50%: pct = 20 + 30/3 = 30,
			// span = 10, shown 30 + 5 = 35.
			int globalPctInt = (int)(pct + (singleStepPct <= 0 ? 0 : singleStepPct >= 100 ? singleStepPctSpan : singleStepPctSpan * singleStepPct / 100));
			m_progress.SetProgress(globalPctInt, singleStepPct, m_lastLabel);
		}
		
		private void Done()
		{
			lock (m_lock) {
				// Abort and the end of NextStage both reach here; Completed fires once.
				if (m_isDone) return;
				m_isDone = true;
			}
			
			// Done, fire the done event
			if (Completed != null)
				Completed();
		}
		
		// Abort everything right now
		public void Abort() {
			Cancel();
			
			m_progress.Abort();
			
			Done();
		}
		
		// Request that things wrap up ASAP
		public void Cancel() {
			lock (m_lock)
				m_isCancelled = true;
		}
		
		public bool IsCancelled() {
			Step step;
			lock (m_lock) {
				if (m_isCancelled)
					return true;
				
				step = m_curAsyncStep;
			}
			
			// Read outside the lock, because Abort fires Completed and that should not run while
			// the lock is held.
			if (step != null && step.Canceled) {
				Abort();
				return true;
			}
			
			return false;
		}
		
		public void Begin() {
			// Fill in the ApproximatePercent on all of the stages that don't have one,
			// using the average of the ones that do
			
			double totalPct = 0;
			int missingCount = 0;
			
			foreach (Stage stage in m_stages)
				if (stage.ApproximatePercent <= 0)
					missingCount += 1;
				else
					totalPct += stage.ApproximatePercent;
			
			// Example: weights 30, 0, 10 give average 20, so the empty stage gets 20, the total is
			// 60, and the slices are 50%, 33.3% and 16.7%.
			if (totalPct == 0) {
				// In the none-have-usable-values case just use the stage count
				foreach (Stage stage in m_stages)
					stage.ApproximatePercent = 1;
				
				totalPct = m_stages.Count;
			}
			else if (missingCount > 0) {
				// For the missing case use the average
				double avg = totalPct / (m_stages.Count - missingCount);
				if (avg <= 0)
					avg = 1;
				totalPct += avg * missingCount;
				
				foreach (Stage stage in m_stages)
					if (stage.ApproximatePercent <= 0)
						stage.ApproximatePercent = avg;
			}
			
			// Remember the total that we're using as 100%
			m_totalWork = totalPct;
			
			m_stagePctStart = m_stagePctEnd = 0;
			
			m_progress.Dispatch(NextStage);
		}
		
		// Called from main thread
		private void NextStage() {

			try {
				if (m_stages.Count == 0) {
					if (!IsCancelled())
						m_progress.Finish();
					
					Done();
				}
				else {
					Stage stage = m_stages.Dequeue();
					
					if (IsCancelled()) {
						Done();
						return;
					}
					
					// Counters are reset before Queue below counts the stage's first step.
					m_numSteps = m_numStepsDone = 0;
					
					double pct = 100.0 * stage.ApproximatePercent / m_totalWork;
					
					m_stagePctStart = m_stagePctEnd;
					m_stagePctEnd = m_stagePctStart + pct;
					
					AnnounceProgress(null);
					
					Queue(stage.Step);
					
					m_progress.Dispatch(NextStep);
				}
			}
			catch (Exception e) {
				Logger.AddLogEntry("Unexpected problem: " + e.ToString());
				Abort();
			}
		}
		
		// Called from main thread
		private void NextStep() {
			
			try {
				// By default the finally moves on to the next stage. That covers cancellation and
				// an empty continuation queue. Only after a step has run does it loop back to
				// NextStep.
				System.Action cont = NextStage;
				try {
					if (IsCancelled())
						return;
				
					m_vegas.WaitForIdle();
					
					if (IsCancelled())
						return;
					
					SinglethreadStep step;
					
					lock (m_lock) {
						if (m_continuations.Count == 0)
							return;
						
						step = m_continuations.Dequeue();
					}
					
					step.Run();
					
					cont = NextStep;
				}
				finally {
					// This still runs if Run throws. The catch then aborts, so the dispatched
					// NextStage sees the cancel flag, and Done has already fired once.
					m_progress.Dispatch(cont);
				}
			}
			catch (Exception e) {
				Logger.AddLogEntry("Unexpected problem: " + e.ToString());
				Abort();
			}
		}
	}
	
	public class Stage {
		public string Title { get; set; }
		public double ApproximatePercent { get; set; }
		public SinglethreadStep Step { get; set; }
		
		public Stage() {}
		public Stage(Stage other) {
			Title = other.Title;
			ApproximatePercent = other.ApproximatePercent;
			Step = other.Step;
		}
	}
}

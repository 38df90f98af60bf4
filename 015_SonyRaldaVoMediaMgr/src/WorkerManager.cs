using System;
using System.Windows.Forms;
using System.Collections;

using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;
using Sony.RaldaVo.MediaMgr.UI;
using Sony.RaldaVo.Tools;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// Summary description for WorkerManager.
	/// </summary>
	public class WorkerManager: IDisposable
	{
		// Controller and storage
		private MediaMgrController m_Controller;
		/// <summary>
		/// Once set, queue change events throw instead of touching the UI.
		/// </summary>
		private bool m_isDisposed;
		private UI.UIStatusControl m_statusControl;

		// Plexiglass stuff
		private IntPtr m_hwndRestoreFocus;
		private IntPtr m_hwndGlassFocus;
		private IList m_glassObjects;
		/// <summary>
		/// True only while the glass overlays are shown; the glass objects can stay alive while
		/// hidden.
		/// </summary>
		private bool m_plexiglassUp;

		private bool m_initialLibraryEventsDone;

		private Control[] m_controlsToPlexiglass;


		private String m_statusText;

		/// <summary>
		/// Progress is only redrawn when the whole percentage changes, to avoid repainting on every
		/// event.
		/// </summary>
		private int m_lastProgressPercentage;


		private Control m_plexyParent;

		/// <summary>
		/// Subscribes to queue changes and shows the state of any worker already active, so Dispose
		/// must be called to unhook.
		/// </summary>
		public WorkerManager(Control plexyParent, UI.UIStatusControl statusControl, Control[] controlsToPlexiglass)
		{
			m_plexyParent = plexyParent;

			// Get things we'll need later
			m_Controller = MediaMgrController.GetInstance();

			// No more calls until we're disposed...
			m_isDisposed = false;

			// Initialize some instance vars
			m_hwndRestoreFocus = IntPtr.Zero;
			m_hwndGlassFocus = IntPtr.Zero;
			m_statusControl = statusControl;
			m_plexiglassUp = false;
			m_initialLibraryEventsDone = false;

			// List of controls to plexiglass
			m_controlsToPlexiglass = controlsToPlexiglass;


			// Get notified when worker queue changes
			m_Controller.WorkerQueueChange += new MediaMgrController.WorkerQueueChangeHandler(this.WorkerManager_WorkerQueueChange);

			// Initial population and handlers
			UpdateUIForNewWorker();
		}

		#region IDisposable implementation

		public void Dispose()
		{
			if (!m_isDisposed) 
			{
				if (m_glassObjects != null) 
				{
					// The counter set inside DestroyPlexiglass stops PlexyDisposing from disposing
					// the same overlays a second time.
					DestroyPlexiglass(m_glassObjects);
					m_glassObjects = null;
				}

				// Unhook event
				m_Controller.WorkerQueueChange -= new MediaMgrController.WorkerQueueChangeHandler(this.WorkerManager_WorkerQueueChange);

				// Decalre object disposed
				m_isDisposed = true;
			}
		}

		#endregion


		#region Create plexiglass and destroy it

		private IList CreatePlexiglass(Control[] controlsToPlexiglass)
		{
			IList l = new ArrayList(controlsToPlexiglass.Length);

			// Make each top level control plexi-able
			foreach (Control c in controlsToPlexiglass) 
			{
				UIPlexyGlass p = new UIPlexyGlass(m_plexyParent, c, this);
				l.Add(p);
			}

			return l;
		}

		/// <summary>
		/// Reentrancy guards: while either is above zero, a glass disposing itself does not trigger
		/// another pass over the list.
		/// </summary>
		private int m_insideDestroyPlexiglass;
		private int m_insidePlexyDisposing;
		private void DestroyPlexiglass(IList glassObjects)
		{
			// Mark as no longer plesi
			m_insideDestroyPlexiglass++;

			// Just happily dispose for all of em
			foreach (UIPlexyGlass p in glassObjects) 
			{
				p.Dispose();
			}
			
			// Mark as no longer pleiglass
			m_plexiglassUp = false;

			m_insideDestroyPlexiglass--;
		}

		private void ShowPlexiglass()
		{
			if (!m_plexiglassUp) 
			{
				// See if already created and layered
				if (m_glassObjects == null) 
				{
					// Overlays are made once and reused; later shows only bring them to the front.
					m_glassObjects = CreatePlexiglass(m_controlsToPlexiglass);
				}

				// Force bounds up to given bounds
				foreach (UIPlexyGlass p in m_glassObjects) 
				{
					// Layout is suspended on parent and glass so the front change and show happen
					// without a layout pass in between.
					p.Parent.SuspendLayout();
					p.SuspendLayout();

					// Bring to front
					p.BringToFront();

					// Show it
					p.Show();

					p.ResumeLayout(false);
					p.Parent.ResumeLayout(false);
				}

				// Mark as plexiglass up
				m_plexiglassUp = true;

				// Initialize 2 handle storages for later
				m_hwndRestoreFocus = IntPtr.Zero;
				m_hwndGlassFocus = IntPtr.Zero;

				// See if foucs is within main application window
				IntPtr focusHandle = NativeWin32.GetFocus();
				// Focus is taken only when it lies inside one of the covered controls; focus
				// elsewhere is left alone.
				for (int i = 0; i < m_controlsToPlexiglass.Length; i++)
				{
					// See if the focus belongs to one of the top level
					// controls that we're plexiglassing
					if (NativeWin32.IsChild(m_controlsToPlexiglass[i].Handle, focusHandle )) 
					{
						// Save this focus so that when the plexiglass goes away, we
						// can put it back to what it was before
						m_hwndRestoreFocus = focusHandle;
				
						// Give current focus to plexiglass (so user cant type in anywindow)
						UIPlexyGlass pg = (UIPlexyGlass)m_glassObjects[0];
						// Only the first overlay takes focus, enough to stop typing into the
						// covered windows.
						if( pg.Focus() )
						{
							m_hwndGlassFocus = pg.Handle;
							break;
						}
						else
						{
							// SetFocus failed, break out and the top level window
							// will because unfocussed - just as it would have been
							// if NativeWin32.IsChild had returned false above
							break;
						}
					}
				}
			}
		}


		private void HidePlexiglass()
		{
			if (m_plexiglassUp) 
			{
				// If we are currently focussed then we need to remove that focus
				// before we can hide - otherwise we'll leave the focus handle
				// pointing at some window that's not currently visible
				IntPtr focusHandle = NativeWin32.GetFocus();
				// Focus is restored only if the glass still holds it; if the user has moved focus
				// elsewhere, that is kept.
				if (focusHandle == this.m_hwndGlassFocus)
				{
					// The saved handle may belong to a window closed meanwhile, so it is checked
					// before use.
					if (m_hwndRestoreFocus != IntPtr.Zero && NativeWin32.IsWindow(m_hwndRestoreFocus))
					{
						NativeWin32.SetFocus(m_hwndRestoreFocus);
					}
					else
					{
						// Put it on the main app window - so that s/he can use our app with the keyboard
						NativeWin32.SetFocus(m_Controller.AppFrameWindow.Handle);
					}

					// We've executed the restore focus - no need to remember the handles any longer
					m_hwndRestoreFocus = IntPtr.Zero;
					m_hwndGlassFocus = IntPtr.Zero;
				}

				// Force bounds down before hide
				foreach (UIPlexyGlass p in m_glassObjects) 
				{
					p.Parent.SuspendLayout();
					p.SuspendLayout();

					// Hide it
					p.Hide();

					p.ResumeLayout(false);
					p.Parent.ResumeLayout(false);
				}
				
				// Mark as no longer up
				m_plexiglassUp = false;
			}
		}

		private void ThrowIfDisposedAlready()
		{
			if (m_isDisposed) 
			{
				String exceptionMessage = ResourceFactory.UT("WorkerManager already disposed - someone is using a stale reference!");
				throw new MediaMgrException(exceptionMessage);
			}
		}

		#endregion


		#region UI Control functions

		private void UpdateUIForNewWorker()
		{
			// Get the active worker
			WorkerQueueItem w = m_Controller.GetActiveWorker();

			// Handlers are attached to each new active worker and removed again in
			// Worker_Complete.
			if (w != null) 
			{
				// Get notified of this worker's progress
				w.Worker.Progress += new WorkerProgressEventHandler(this.Worker_Progress);
				w.Worker.Complete += new WorkerCompleteEventHandler(this.Worker_Complete);

				// Set the status text's
				m_statusText = w.StatusText;
				m_statusControl.StatusTextLeft = w.StatusText;

				// Check if plexiglass should be up or not
				if (w.NeedsPlexiglass) 
				{
					ShowPlexiglass();
				} 
				else 
				{
					HidePlexiglass();
				}
			} 
			else 
			{
				// Bring plesi down, hopefully for good until next time!
				HidePlexiglass();

				// Reset the status labels
				m_statusText = String.Empty;
				m_statusControl.StatusTextLeft = String.Empty;

				// Make sure that the initial "Library changed" UI events are done
				// as soon as possible
				if (m_initialLibraryEventsDone != true) 
				{
					m_initialLibraryEventsDone = true;
					m_Controller.MediaLibraryChanged();
				}
			}
		}

		#endregion


		#region Event handlers


		private void WorkerManager_WorkerQueueChange(object sender, EventArgs e)
		{
			// Make sure we havent been disposed yet
			ThrowIfDisposedAlready();

			UpdateUIForNewWorker();
		}

		public bool IsPlexiglassUp
		{
			get
			{
				return m_plexiglassUp;
			}
		}

		private void Worker_Progress(object sender, WorkerProgressEventArgs e)
		{
			// If we've got a range - and the status isnt the same %-wise as it was the last
			// time we got a progress event
			if (((e.Max - e.Min) > 0) && (m_lastProgressPercentage != e.PercentageDone)) 
			{
				// Another worker may have given us a new status string to use
                if (e.Description != null)
                {
                    // A new description stays in use for later events that carry none.
                    m_statusText = e.Description;
                }

				// Update the text and percentage
				string newStatus = string.Format("{0} ({1}%)", m_statusText, e.PercentageDone.ToString("n0"));
				m_statusControl.StatusTextLeft = newStatus;

				// Force it to repaint right away
				m_statusControl.Refresh();

				// Save the percentange as comparison for next event fire
				m_lastProgressPercentage = e.PercentageDone;
			}
		}

		private void Worker_Complete(object sender, WorkerCompleteEventArgs e)
		{
			WorkerBase w = (WorkerBase)sender;

			// Turn off events and such
			w.Progress -= new WorkerProgressEventHandler(this.Worker_Progress);
			w.Complete -= new WorkerCompleteEventHandler(this.Worker_Complete);
		}

		public void PlexyDisposing(UIPlexyGlass glass)
		{
			// Skipped while DestroyPlexiglass or an earlier call is running, so the loop below
			// does not start itself again.
			if ((m_insideDestroyPlexiglass == 0) && (m_insidePlexyDisposing == 0)) 
			{
				m_insidePlexyDisposing++;

				// A plexiglass thing has been implicitly disposed - just dispose all of them now...
				if (m_glassObjects != null) 
				{
					// Just happily dispose for all of em
					foreach (UIPlexyGlass p in m_glassObjects) 
					{
						// The glass that raised this is already disposing and is skipped.
						if (!Object.ReferenceEquals(glass, p)) 
						{
							p.Dispose();
						}
					}
				
					// Make sure no more references
					m_glassObjects = null;
					m_plexiglassUp = false;
				}

				m_insidePlexyDisposing--;
			}
		}

		#endregion

	}
}

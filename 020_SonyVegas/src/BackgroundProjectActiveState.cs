/*
 * Activates a project's bus tracks on construction and deactivates them at most once, on Dispose
 * or finalization; a failed activation marks the object disposed, so no deactivation follows.
 */
using System;

namespace Sony.Vegas
{
	public class BackgroundProjectActiveState : IDisposable
	{
		/// <summary>
		/// The target project
		/// </summary>
		private Project myProject;

        private bool disposed;

		internal BackgroundProjectActiveState(Project project)
		{
			myProject = project;
			bool activationSuccessful = myProject.ActivateBusTracks();
			if (!activationSuccessful)
			{
				this.disposed = true;
			}
		}

		~BackgroundProjectActiveState()
		{
			Dispose();
		}

		public void Dispose()
		{
			lock(this)
			{
				if(this.disposed)
					return;
				// Setting the flag inside the lock lets only the first caller reach
				// DeactivateBusTracks.
				this.disposed = true;
			}
			myProject.DeactivateBusTracks();
			myProject = null;
		}
	}
}

/*
 * Adapts a caller's IProgressCallback to the COM progress interface, relaying each
 * percent-complete announcement unchanged.
 */
namespace Sony.Vegas
{
    using System;

    internal class ProgressManagerCallback : IProjectProgressUpdateCOM
    {
        private readonly IProgressCallback myUserCallback;

        internal ProgressManagerCallback(IProgressCallback userCallback)
        {
            // Rejecting null here lets later announcements call the user callback without checking
            // it.
            if (userCallback == null)
            {
                throw new ArgumentNullException();
            }
            this.myUserCallback = userCallback;
        }

        public void AnnouncePercentComplete(int val)
        {
            this.myUserCallback.UpdatePercentComplete(val);
        }
    }
}

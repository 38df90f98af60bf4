/*
 * Drives the application's playback transport through its COM interface: cursor, play state, loop
 * region, selection, timing profiles and suspension. Positions cross that interface as nanosecond
 * longs and become Timecode values against whichever project is active at the moment of the call.
 * COM holds loop and selection as start and length pairs, so each getter fetches both and keeps
 * one, and each setter sends one value with a zero and a selector. Suspend and SuspendForFX hand
 * back a disposable that resumes transport when disposed.
 */
namespace Sony.Vegas
{
    using System;

    public class TransportControl
    {
        private readonly IVegasCOM myCOM;

        /// <summary>
        /// The COM reference is fetched once here, and every member of this object uses that
        /// captured instance.
        /// </summary>
        internal TransportControl()
        {
            this.myCOM = Vegas.COM;
        }

        public Timecode CursorPosition
        {
            get
            {
                return ProjectTimecode.FromNanos(Project.ActiveProject, this.myCOM.CursorPosition);
            }
            set
            {
                // Only the nanosecond value is passed, so the Timecode's own project plays no part
                // in the write.
                this.myCOM.CursorPosition = value.Nanos;
            }
        }

        public bool IsPlaying
        {
            get
            {
                return this.myCOM.TransportIsPlaying;
            }
        }

        public bool IsRecording
        {
            get
            {
                return this.myCOM.TransportIsRecording;
            }
        }

        public bool IsRecordMonitoring
        {
            get
            {
                return this.myCOM.TransportIsRecMonitoring;
            }
        }

        public bool LoopMode
        {
            get
            {
                return this.myCOM.TransportLoopMode;
            }
            set
            {
                this.myCOM.TransportLoopMode = value;
            }
        }

        public Timecode LoopRegionLength
        {
            get
            {
                long start;
                long length;
                this.myCOM.GetPlayLoop(out start, out length);
                // Only the length is kept, and it is converted with FromNanos, unlike the start,
                // which goes through FromPositionNanos.
                return ProjectTimecode.FromNanos(Project.ActiveProject, length);
            }
            set
            {
                // Only the length goes across: the start argument is 0 and the third argument is
                // 2, whereas the LoopRegionStart setter sends a zero length with 1.
                this.myCOM.SetPlayLoop(0L, value.Nanos, 2);
            }
        }

        public Timecode LoopRegionStart
        {
            get
            {
                long start;
                long length;
                this.myCOM.GetPlayLoop(out start, out length);
                // The start half of the same pair, converted as a position rather than a length.
                return ProjectTimecode.FromPositionNanos(Project.ActiveProject, start);
            }
            set
            {
                this.myCOM.SetPlayLoop(value.Nanos, 0L, 1);
            }
        }

        public Timecode PlayCursorPosition
        {
            get
            {
                return ProjectTimecode.FromNanos(Project.ActiveProject, this.myCOM.PlayCursorPosition);
            }
        }

        public Timecode SelectionLength
        {
            get
            {
                long start;
                long length;
                this.myCOM.GetSelection(out start, out length);
                return ProjectTimecode.FromNanos(Project.ActiveProject, length);
            }
            set
            {
                // Mirrors the loop setters: a zero start with selector 2 here, and a zero length
                // with selector 1 in SelectionStart.
                this.myCOM.SetSelection(0L, value.Nanos, 2);
            }
        }

        public Timecode SelectionStart
        {
            get
            {
                long start;
                long length;
                this.myCOM.GetSelection(out start, out length);
                return ProjectTimecode.FromPositionNanos(Project.ActiveProject, start);
            }
            set
            {
                this.myCOM.SetSelection(value.Nanos, 0L, 1);
            }
        }

        public void Pause()
        {
            this.myCOM.TransportPause();
        }

        public void Play()
        {
            this.myCOM.TransportPlay();
        }

        public void PlayFromStart()
        {
            this.myCOM.TransportPlayFromStart();
        }

        public void ProfileAtTimestamp(Timecode startTime, Timecode endTime, out double duration, out double framerate)
        {
            // Both timecodes go across as raw nanoseconds, and duration and framerate come back
            // from COM unchanged.
            this.myCOM.TransportProfileAtTimeStamp(startTime.Nanos, endTime.Nanos, out duration, out framerate);
        }

        public void ProfileForMarker(uint startMarkerId, uint endMarkerId, out double duration, out double framerate)
        {
            this.myCOM.TransportProfileForMarker(startMarkerId, endMarkerId, out duration, out framerate);
        }

        public void ProfileForRegion(int index, out double duration, out double framerate)
        {
            this.myCOM.TransportProfileForRegion(index, out duration, out framerate);
        }

        public void ProfileSelection(out double duration, out double framerate)
        {
            this.myCOM.TransportProfileSelection(out duration, out framerate);
        }

        public void Stop()
        {
            this.myCOM.TransportStop();
        }

        public IDisposable Suspend()
        {
            // Transport is already suspended when this returns; disposing the result resumes it.
            return new TransportSuspension(false);
        }

        public IDisposable SuspendForFX()
        {
            return new TransportSuspension(true);
        }

        public void ViewCursor(bool centered)
        {
            this.myCOM.ViewCursor(centered);
        }

        public void ZoomSelection()
        {
            this.myCOM.ZoomSelection();
        }

        /// <summary>
        /// Suspends transport on construction and resumes it on the first Dispose, but only if the
        /// suspend call returned 0.
        /// </summary>
        private class TransportSuspension : IDisposable
        {
            private readonly bool fx;
            private readonly IVegasCOM myCOM;
            /// <summary>
            /// Starts at 1 so that Dispose does nothing unless TransportSuspend returned 0.
            /// </summary>
            private int hr = 1;

            public TransportSuspension(bool forFX)
            {
                this.fx = forFX;
                this.myCOM = Vegas.COM;
                this.hr = this.myCOM.TransportSuspend(this.fx);
            }

            public void Dispose()
            {
                if (this.hr == 0)
                {
                    this.myCOM.TransportResume(this.fx);
                    // Resetting to 1 turns any further Dispose call into a no-op, so transport is
                    // resumed at most once per suspension.
                    this.hr = 1;
                }
            }
        }
    }
}

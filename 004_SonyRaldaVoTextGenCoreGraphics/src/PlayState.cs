/*
 * Moves a playback cursor across a span that starts at CursorAnchor and lasts PlayLength. A
 * one-shot timer re-arms itself on each tick, and a StopWatch measures the time elapsed since the
 * reference tick taken in Play. Play records the span and starts the timer, Stop clears Playing
 * and then seeks, and Seek restarts playback from a new position when called during play. Started,
 * Stopped and Updated are delivered through Invoke on the timer's SynchronizingObject, captured in
 * the constructor.
 */
using System.Timers;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics
{
    public class PlayState
    {
        double interval = 0.01;

        public bool Playing;
        public double CursorAnchor;
        public double PlayLength;
        public double PlayPosition;
        public bool Loop;

        double referenceTick;

        System.Timers.Timer timer;

        StopWatch watch = new StopWatch();

        public System.ComponentModel.ISynchronizeInvoke synchObject;

        public PlayState(System.Timers.Timer timer)
        {
            this.synchObject = timer.SynchronizingObject;
            this.timer = timer;
            // Timer.Interval is in milliseconds, so 0.01 * 30 gives 0.3.
            this.timer.Interval = interval * 30;
            // With AutoReset off the timer fires once; timer_Elapsed re-arms it only while playing
            // and before the end, so no tick follows a stop.
            this.timer.AutoReset = false;
            this.timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
        }

        public void Play(double cursorAnchor, double playLength, bool loop)
        {
            // A Play call during playback is ignored and leaves the current span and anchor in
            // place.
            if (this.Playing) return;
            this.CursorAnchor = cursorAnchor;
            this.PlayPosition = cursorAnchor;
            this.PlayLength = playLength;
            this.Playing = true;
            this.Loop = loop;
            if (this.Started != null)
                this.synchObject.Invoke(this.Started, new object[] { });

            // Positions later advance by QueryTime differences from this reference, so they are in
            // whatever units QueryTime returns.
            this.referenceTick = this.watch.QueryTime(true);
            this.timer.Start();
        }
        public void Stop(bool rewind)
        {
            this.Playing = false;
            if (this.Stopped != null)
                this.synchObject.Invoke(this.Stopped, new object[] { });
            // Rewind returns to the anchor and keeps it, while a plain stop makes the current
            // position the new anchor.
            if (rewind)
                this.Seek(this.CursorAnchor, false);
            else
                this.Seek(this.PlayPosition, true);
        }

        public void Seek(double position, bool moveAnchor)
        {
            // Replays from the new position with the old end kept fixed. For example, with anchor
            // 2, length 5 and a seek to 4, end is 7 and play resumes at 4 with length 3.
            // Stop(false) re-enters Seek with Playing already false, so that inner call only moves
            // the position and raises Updated.
            if (this.Playing)
            {
                double end = this.CursorAnchor + this.PlayLength;
                this.Stop(false);
                this.Play(position, end - position, this.Loop);
            }
            this.PlayPosition = position;
            if (moveAnchor)
                this.CursorAnchor = position;
            if (this.Updated != null)
                this.synchObject.Invoke(this.Updated, new object[] { position });
        }

        public delegate void StartHandler();
        public delegate void StopHandler();
        public delegate void UpdateHandler(double position);

        public event StartHandler Started;
        public event StopHandler Stopped;
        public event UpdateHandler Updated;

        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (Playing)
            {
                //get the current play position
                double currentTime = this.watch.QueryTime(true);

                // Elapsed time is added to the anchor; the Seek restart resets both anchor and
                // reference tick.
                double position = this.CursorAnchor + currentTime - this.referenceTick;

                // Do we need to recycle
                if (this.Loop) position = (position - this.CursorAnchor) % this.PlayLength + this.CursorAnchor;

                this.PlayPosition = position;

                //if over end
                if (this.PlayPosition >= this.CursorAnchor + this.PlayLength + 0.00000001)
                {
                    this.Stop(true);

                }
                else
                {
                    if (this.Updated != null)
                        this.synchObject.Invoke(this.Updated, new object[] { this.PlayPosition });
                    // Re-arms the one-shot timer for the next tick.
                    this.timer.Start();
                }
            }
        }
    }
}

/*
 * Wraps a System.Timers.Timer as a restartable timeout that invokes TimerTimedOutCallback when the
 * interval elapses. Init builds the timer disabled, and Control starts or stops it. Each elapse
 * stops the timer before the callback runs, so one Start gives at most one timeout. Once
 * SharedObjects.programExit is set, Control only stops the timer and the handler does nothing.
 */
using System;
using System.Timers;

namespace GaldaRo
{
    public class TimeoutTimer : System.IDisposable
    {
        #region Public Methods
        public delegate void TimerTimedOutDelegate();										// Declare Delegate to send timeout events

        public TimerTimedOutDelegate TimerTimedOutCallback;									// Create Callback delegate

        /// <summary>
        /// Keeps the field's default timer, which has no Elapsed handler, so Init must be called
        /// before Start can ever raise a timeout.
        /// </summary>
        public TimeoutTimer() { }

        public TimeoutTimer(double timeoutMs)
        {
            Init(timeoutMs);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                timeoutTimer.Dispose();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Init(double timeoutMs)
        {
            // Replaces the field-initialized timer; for example, Init(500) gives a 500 ms
            // interval.
            timeoutTimer = new System.Timers.Timer(timeoutMs);
            timeoutTimer.Elapsed += new ElapsedEventHandler(OnTimeoutEvent);
            // AutoReset would repeat the event, but OnTimeoutEvent stops the timer on each elapse,
            // so the net effect is one-shot.
            timeoutTimer.AutoReset = true;
            timeoutTimer.Enabled = false;
            GC.KeepAlive(timeoutTimer);
        }

        public bool Control(RunCtrl runCtrl)
        {
            bool success = true;

            // If program exits, make sure timer isn't running
            if (SharedObjects.programExit)
            {
                // Returns true without applying runCtrl, so a Start request after exit never
                // restarts the timer.
                this.timeoutTimer.Stop();
                return true;
            }

            switch (runCtrl)
            {
                case RunCtrl.Stop:
                    this.timeoutTimer.Stop();
                    break;
                case RunCtrl.Start:
                    this.timeoutTimer.Start();
                    break;
                default:
                    // Any value cast to RunCtrl other than Stop or Start changes nothing and
                    // reports false.
                    success = false;
                    break;
            }

            return success;
        }
        #endregion Public Methods

        #region Private Methods
        /// Private timeout event handler. Stops the timer and invokes the timeout callback.
        private void OnTimeoutEvent(object source, ElapsedEventArgs e)
        {
            // If program exits, make sure timer isn't running
            if (SharedObjects.programExit)
                return;

            // Stopping first keeps AutoReset from firing again while the callback runs. The
            // callback runs on the thread that raised Elapsed, not the caller's thread.
            Control(RunCtrl.Stop);
            TimerTimedOutCallback();
        }
        #endregion Private methods

        public enum RunCtrl
        {
            Stop = 0,
            Start = 1
        }

        private System.Timers.Timer timeoutTimer = new System.Timers.Timer();
    }
}

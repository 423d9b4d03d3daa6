using System;
using System.Threading;

namespace GaldaRo
{
    /// <summary>
    /// Flags and events by which other threads pause or end a worker thread. The worker waits on
    /// eventExit and eventPause; a pause sets eventPause to wake it, and an exit sets both, which
    /// also releases a paused worker. idleThread is true while the worker is parked or has ended.
    /// </summary>
    public class ThreadControl : IDisposable
    {
        public enum ThreadCtrl
        {
            Pause,
            Exit
        }

        public enum CheckIdleModes
        {
            Paused
        }

        public volatile bool exitThread = false;
        public volatile bool pauseThread = false;
        public volatile bool idleThread = false;

        public EventWaitHandle eventExit = new ManualResetEvent(false);

        /// <summary>
        /// Auto-reset, so a waiter that does not reset it first still blocks on its next wait.
        /// </summary>
        public EventWaitHandle eventPause = new AutoResetEvent(false);

        /// <summary>
        /// Called by the worker as it starts, or by its starter before the thread starts.
        /// </summary>
        public void Init()
        {
            exitThread = false;
            pauseThread = false;
            idleThread = false;
            eventExit.Reset();
            eventPause.Reset();
        }

        /// <summary>
        /// Called by the worker as it ends.
        /// </summary>
        public void Exit()
        {
            idleThread = true;
        }

        public void ExitThread()
        {
            ControlThread(ThreadCtrl.Exit);
        }

        public void ControlThread(ThreadCtrl threadCtrl)
        {
            if (threadCtrl == ThreadCtrl.Pause)
            {
                pauseThread = true;
                eventPause.Set();
            }
            else
            {
                exitThread = true;
                eventExit.Set();
                eventPause.Set();
            }
        }

        public bool CheckForThreadIdle(CheckIdleModes checkIdleMode)
        {
            return pauseThread && idleThread;
        }

        public void Dispose()
        {
            eventExit.Close();
            eventPause.Close();
        }
    }
}

using System.Threading;

namespace GaldaRo
{
    /// <summary>
    /// Owns the three I/O threads: rxParser (raw bytes from the port), rxData (parsed frames) and
    /// txData (frames to send). They start when this object is made; the program attaches its
    /// callbacks and then calls Init, which joins the stop-and-wait path between txData and rxData.
    /// </summary>
    public class IoThreadMgr
    {
        public RxParserThread rxParser = new RxParserThread();
        public RxDataThread rxData = new RxDataThread();
        public TxDataThread txData = new TxDataThread();

        private MtStopWaitHandler mtStopWaitHandler = new MtStopWaitHandler();

        public void Init()
        {
            txData.RxStopWaitCallback = new RxDataThread.RxStopWaitDelegate(rxData.RxStopWait);
            rxData.TxStopWaitCallback = new TxDataThread.TxStopWaitDelegate(txData.TxStopWait);
            rxData.FindStopWaitCallback = new RxDataThread.FindStopWaitDelegate(mtStopWaitHandler.FindStopWait);
        }

        public void ClearQueues()
        {
            rxParser.dataQ.ClearQ();
            rxData.dataQ.ClearQ();
            txData.dataQ.ClearQ();
        }

        public void PauseThreads()
        {
            rxParser.threadCtrl.ControlThread(ThreadControl.ThreadCtrl.Pause);
            rxData.threadCtrl.ControlThread(ThreadControl.ThreadCtrl.Pause);
            txData.threadCtrl.ControlThread(ThreadControl.ThreadCtrl.Pause);
        }

        /// <summary>
        /// Returns once all three threads are parked, or have ended.
        /// </summary>
        public void WaitForPause()
        {
            while (!(rxParser.threadCtrl.CheckForThreadIdle(ThreadControl.CheckIdleModes.Paused) &&
                     rxData.threadCtrl.CheckForThreadIdle(ThreadControl.CheckIdleModes.Paused) &&
                     txData.threadCtrl.CheckForThreadIdle(ThreadControl.CheckIdleModes.Paused)))
            {
                Thread.Sleep(10);
            }
        }

        public void ExitThreads()
        {
            rxParser.threadCtrl.ExitThread();
            rxData.threadCtrl.ExitThread();
            txData.threadCtrl.ExitThread();
        }
    }
}

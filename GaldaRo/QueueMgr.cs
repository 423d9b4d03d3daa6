using System.Collections;
using System.Threading;

namespace GaldaRo
{
    /// <summary>
    /// Thread-safe FIFO between a producer and a consumer thread. qDataReadyEvent is set on every
    /// add and again after a remove that leaves items behind, because consumers reset it and then
    /// take only the head.
    /// </summary>
    public class QueueMgr
    {
        public ManualResetEvent qDataReadyEvent = new ManualResetEvent(false);

        private readonly Queue queue = new Queue();
        private readonly string qName;

        public QueueMgr(string name)
        {
            qName = name;
        }

        public bool AddQTail(object data)
        {
            lock (queue)
            {
                queue.Enqueue(data);
                qDataReadyEvent.Set();
            }

            return true;
        }

        /// <summary>
        /// Returns false, and leaves data as it was, when the queue is empty.
        /// </summary>
        public bool RemoveQHead(ref object data)
        {
            lock (queue)
            {
                if (queue.Count == 0)
                {
                    return false;
                }

                data = queue.Dequeue();
                if (queue.Count > 0)
                {
                    qDataReadyEvent.Set();
                }
            }

            return true;
        }

        public int GetQLength()
        {
            lock (queue)
            {
                return queue.Count;
            }
        }

        public void ClearQ()
        {
            lock (queue)
            {
                queue.Clear();
                qDataReadyEvent.Reset();
            }
        }
    }
}

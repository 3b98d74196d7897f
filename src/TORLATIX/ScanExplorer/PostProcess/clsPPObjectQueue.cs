using System.Collections.Generic;
using System.Collections;
using System.Threading;
using System.Windows.Forms;

namespace TORLATIX.ScanExplorer.PostProcess
{
    /// <summary>
    /// Blocking FIFO between threads. Consume waits until an item exists or its token is
    /// cancelled.
    /// </summary>
    public class clsPPObjectQueue
    {
        private readonly object listLock = new object();

        private Queue queue = new Queue();

        public int Length
        {
            get { return queue.Count; }
        }

        public void Produce(object o)
        {
            lock (listLock)
            {
                queue.Enqueue(o);

                // A pulse only on the empty-to-one step, which wakes a single waiter. That is
                // enough for one consumer, but more than one blocked consumer may not all wake.
                if (queue.Count == 1)
                {
                    // wake up any blocked dequeue
                    Monitor.Pulse(listLock);
                }
            }
        }

        public object Consume(CancellationToken cancellationToken)
        {
            lock (listLock)
            {
                // predicate; the wait wakes every 10 ms, so a cancellation ends it
                while (queue.Count == 0)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    Monitor.Wait(listLock, 10);
                }
                return queue.Dequeue();
            }
        }
    }

}

/*
 * Runs body for each index in a half-open range on thread-pool threads, and can block until every
 * queued item has finished. Items share one exception slot and a counter guarded by a lock. Once
 * an exception is recorded, items that start later skip body but still count, so the wait still
 * ends.
 */
#region Using Directives

using System;
using System.Threading;

#endregion

namespace SimpleGif.GifCore
{
    public static class ParallelNet20
    {
        public static void For(int fromInclusive, int toExclusive, Action<int> body, Action<Exception> onException =
            null, bool wait = true)
        {
            Exception exception = null;
            var count = new Counter();
            // The event exists only when the caller waits; otherwise For returns at once while
            // items run in the background.
            var waitEvent = wait ? new ManualResetEvent(false) : null;
            WaitCallback callback = delegate(object index)
            {
                if (exception == null)
                    try
                    {
                        body((int) index);
                    }
                    catch (Exception e)
                    {
                        exception = e;
                        if (onException != null)
                            onException(e);
                    }
                lock (count)
                {
                    count.counter++;
                    // When the caller waits, the event is set by whichever item is last to finish,
                    // once the count reaches the range length.
                    if (wait && count.counter == toExclusive - fromInclusive)
                        waitEvent.Set();
                }
            };
            for (var j = fromInclusive; j < toExclusive; j++)
                ThreadPool.QueueUserWorkItem(callback, j);
            // An empty range queues nothing, so the count would never reach the length and the
            // event would never be set; the wait is skipped in that case.
            if (wait && toExclusive > fromInclusive)
                waitEvent.WaitOne();
            if (wait)
                waitEvent.Close();
        }

        #region Nested type: Counter
        /// <summary>
        /// Gives the callbacks one shared count and the lock an object to hold.
        /// </summary>
        class Counter
        {
            #region Fields

            public int counter;

            #endregion
        }
        #endregion
    }
}

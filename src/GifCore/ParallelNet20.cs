#region Using Directives

using System;
using System.Threading;

#endregion

namespace SimpleGif.GifCore
{
    public static class ParallelNet20
    {
        /// <summary>
        /// Queues one work item per index. With wait set, it blocks until every item has finished,
        /// including failed ones. After an exception is seen, later items skip body but still
        /// count. The exception field is shared without a lock, so onException can fire more than
        /// once. An empty range returns at once.
        /// </summary>
        public static void For(int fromInclusive, int toExclusive, Action<int> body, Action<Exception> onException =
            null, bool wait = true)
        {
            var start_j = fromInclusive;
            var end_j = toExclusive;
            Exception exception = null;
            var count = new Counter();
            var wait_event = wait ? new ManualResetEvent(false) : null;
            WaitCallback callback = delegate(object b)
            {
                if (exception == null)
                    try
                    {
                        body((int) b);
                    }
                    catch (Exception exception1)
                    {
                        exception = exception1;
                        if (onException != null)
                            onException(exception1);
                    }
                lock (count)
                {
                    var i = count;
                    var i2 = i.counter + 1;
                    i.counter = i2;
                    // When the caller waits, the event is set by whichever item is last to finish,
                    // once the count reaches the range length.
                    if (wait && i2 == end_j - start_j)
                        wait_event.Set();
                }
            };
            for (var j = start_j; j < end_j; j++)
                ThreadPool.QueueUserWorkItem(callback, j);
            if (wait && end_j > start_j)
                wait_event.WaitOne();
            if (wait)
                wait_event.Close();
        }

        #region Nested type: Counter
        class Counter
        {
            #region Fields

            public int counter;

            #endregion
        }
        #endregion
    }
}

/*
 * Checks that ParallelNet20.For runs each index exactly once and has done so when it returns. It
 * also checks that an exception thrown in a body reaches the onException callback as the same
 * object.
 */
#region Using Directives

using System;
using System.Threading;
using SimpleGif.GifCore;
using Xunit;

#endregion

namespace SimpleGif.Tests
{
    public class ParallelNet20Tests
    {
        [Fact]
        public void ForRunsEveryIndexOnceAndWaits()
        {
            var runs = new Int32[100];
            // Interlocked keeps concurrent increments exact, so a count of 2 would reveal a
            // repeated index.
            ParallelNet20.For(0, runs.Length, i => Interlocked.Increment(ref runs[i]));
            Assert.All(runs, count => Assert.Equal(1, count));
        }

        [Fact]
        public void ForHandsABodysExceptionToOnException()
        {
            var thrown = new InvalidOperationException();
            Exception caught = null;
            ParallelNet20.For(0, 10, i =>
            {
                if (i == 3)
                    throw thrown;
            }, exception => caught = exception);
            Assert.Same(thrown, caught);
        }
    }
}

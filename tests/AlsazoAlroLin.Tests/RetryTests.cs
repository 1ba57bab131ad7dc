/*
 * Tests each Retry overload (synchronous, async with a result, async without one, and the ones
 * that wait for true) by counting calls in the shared _calls field. Every fake operation bumps
 * that counter, so the final count shows how many attempts ran, and that none ran after a success
 * or after the last failure. xUnit builds a new instance for each test, so the count starts at
 * zero every time.
 */
using System;
using System.Threading.Tasks;
using Alsazo.AlroLin.Shared.Utils;
using Xunit;

namespace Alsazo.AlroLin.Tests
{
    public class RetryTests
    {
        /// <summary>
        /// Attempt counter that every fake operation bumps. It stays per test, because each test
        /// gets its own instance.
        /// </summary>
        private int _calls;

        /// <summary>
        /// Calls 1 and 2 throw and call 3 on returns result, so it takes three attempts to succeed.
        /// </summary>
        private T FailTwiceThen<T>(T result) => ++_calls <= 2 ? throw new InvalidOperationException() : result;

        /// <summary>
        /// The condition is true after every increment, so this always throws. The int return type
        /// lets it pass as a Func&lt;int&gt;.
        /// </summary>
        private int AlwaysFail() => ++_calls > 0 ? throw new InvalidOperationException() : 0;

        [Fact]
        public void Times_RetriesFailuresAndReturnsTheFirstResult()
        {
            // Calls 1 and 2 throw, then call 3 returns 7, which Times passes back.
            Assert.Equal(7, Retry.Times(3, () => FailTwiceThen(7), true, 0));
            Assert.Equal(3, _calls);
        }

        [Theory, InlineData(true), InlineData(false)]
        public void Times_OnTheLastFailure_RethrowsOrGivesDefault(bool rethrow)
        {
            if (rethrow)
            {
                Assert.Throws<InvalidOperationException>(() => Retry.Times(2, AlwaysFail, true, 0));
            }
            else
            {
                // Without rethrow, the last failure yields default(int), which is 0.
                Assert.Equal(0, Retry.Times(2, AlwaysFail, false, 0));
            }
            // Both attempts ran in either branch, and no third one was made.
            Assert.Equal(2, _calls);
        }

        [Fact]
        public async Task TimesAsync_RetriesFailuresAndReturnsTheFirstResult()
        {
            // Task.Yield returns the task before the body runs, so the failures reach Times as
            // faulted tasks rather than synchronous throws.
            Assert.Equal("done", await Retry.Times(3, async () => { await Task.Yield(); return FailTwiceThen("done"); }, true, 0));
            Assert.Equal(3, _calls);
        }

        [Theory, InlineData(true), InlineData(false)]
        public async Task TimesAsync_OnTheLastFailure_RethrowsOrGivesDefault(bool rethrow)
        {
            // AlwaysFail throws every time, so "never" is never returned. The Yield puts that
            // throw inside the task.
            Func<Task<string>> failing = async () => { await Task.Yield(); AlwaysFail(); return "never"; };
            if (rethrow)
            {
                await Assert.ThrowsAsync<InvalidOperationException>(() => Retry.Times(2, failing, true, 0));
            }
            else
            {
                // Giving up on the last failure yields default(string), which is null.
                Assert.Null(await Retry.Times(2, failing, false, 1));
            }
            Assert.Equal(2, _calls);
        }

        [Fact]
        public void TimesWithoutResult_CallsASucceedingFuncOnce()
        {
            // A repeated call gets a task that never ends, so a retry after success shows here
            // instead of running on.
            Task run = Retry.Times(3, () => ++_calls == 1 ? Task.CompletedTask : new TaskCompletionSource<bool>().Task, true, 0);

            Assert.Equal(1, _calls);
            // The first call's task is already complete, so the returned task is complete without
            // being awaited.
            Assert.True(run.IsCompleted);
        }

        [Theory, InlineData(true), InlineData(false)]
        public async Task TimesWithoutResult_OnTheLastFailure_RethrowsOrEnds(bool rethrow)
        {
            Func<Task> failing = async () => { await Task.Yield(); AlwaysFail(); };
            Task run = Retry.Times(3, failing, rethrow, 0);
            if (rethrow)
            {
                await Assert.ThrowsAsync<InvalidOperationException>(() => run);
            }
            else
            {
                await run;
            }
            // All three attempts ran, whether the last failure was rethrown or swallowed.
            Assert.Equal(3, _calls);
        }

        [Fact]
        public async Task TimesUntilTrue_StopsAtTheFirstTrue()
        {
            // Call 1 gives false and call 2 gives true, which ends the loop.
            Assert.True(await Retry.TimesUntilTrue(5, () => Task.FromResult(++_calls == 2), true, 0));
            Assert.Equal(2, _calls);
        }

        [Fact]
        public async Task TimesUntilTrue_ReturnsTheLastFalse()
        {
            // ++_calls > 3 is false on calls 1 to 3, so the result is the third false.
            Assert.False(await Retry.TimesUntilTrue(3, () => Task.FromResult(++_calls > 3), true, 0));
            Assert.Equal(3, _calls);
        }

        [Fact]
        public async Task UntilTrue_RetriesAFalse()
        {
            // No count is given, so it keeps going past false results: false, false, then true on
            // call 3.
            Assert.True(await Retry.UntilTrue(() => Task.FromResult(++_calls == 3), true, 1));
            Assert.Equal(3, _calls);
        }

        [Theory, InlineData(true), InlineData(false)]
        public async Task UntilTrue_AnExceptionEndsIt_RethrownOrFalse(bool rethrow)
        {
            // The second call throws from the lambda itself, not from a returned task.
            Func<Task<bool>> falseThenFail = () => ++_calls == 1 ? Task.FromResult(false) : throw new InvalidOperationException();
            if (rethrow)
            {
                await Assert.ThrowsAsync<InvalidOperationException>(() => Retry.UntilTrue(falseThenFail, true, 1));
            }
            else
            {
                Assert.False(await Retry.UntilTrue(falseThenFail, false, 1));
            }
            // The exception ends it after the second call, and no third attempt follows.
            Assert.Equal(2, _calls);
        }
    }
}

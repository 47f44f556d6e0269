/*
 * Drives Coroutine.Start with an iterator of ISubroutine steps and checks the order it runs them
 * and how often it advances through a SynchronizationContext. Step runs its action and raises
 * Completed at once. CountingContext counts Send calls and runs them inline. Chain logs "next"
 * each time the iterator resumes after a step, and sets an event when it ends, which each test
 * waits on with a five-second bound.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Valmebex.Threading;
using Xunit;

namespace SydeRex.Tests.Base
{
    public class CoroutineTests
    {
        class Step : ISubroutine
        {
            readonly Action action;
            public Step(Action action) { this.action = action; }
            public SynchronizationContext SyncContext => null;
            public event EventHandler Completed;
            public void Execute() { action(); Completed?.Invoke(this, EventArgs.Empty); }
        }

        class CountingContext : SynchronizationContext
        {
            public int Sends;
            /// <summary>
            /// The theory varies only this flag, and both values expect the same count of sends.
            /// </summary>
            public CountingContext(bool waitNotification = true) { if (waitNotification) SetWaitNotificationRequired(); }
            public override void Send(SendOrPostCallback d, object state) { Interlocked.Increment(ref Sends); d(state); }
        }

        static IEnumerator<ISubroutine> Chain(List<string> log, ManualResetEventSlim done, params ISubroutine[] steps)
        {
            foreach (var step in steps) { yield return step; log.Add("next"); }
            done.Set();
        }

        [Fact]
        public void RunsEachSubroutineInTurnThenEnds()
        {
            var log = new List<string>();
            var done = new ManualResetEventSlim();
            Coroutine.Start(Chain(log, done, new Step(() => log.Add("one")), Coroutine.Get(() => log.Add("two"), false)), null);
            Assert.True(done.Wait(5000));
            // Each "next" follows its step's action, so the iterator resumes only after that step
            // has run.
            Assert.Equal(new[] { "one", "next", "two", "next" }, log);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)] // an ordinary UI context, which requires no wait notification
        public void AdvancesThroughTheContextOnlyWhenSynchronised(bool waitNotification)
        {
            var context = new CountingContext(waitNotification);
            var done = new ManualResetEventSlim();
            Coroutine.Start(Chain(new List<string>(), done, Coroutine.Get(() => { }, false), Coroutine.Get(() => { }, context)), context);
            Assert.True(done.Wait(5000));
            // Two steps give exactly two sends, whether or not the context requires wait
            // notification.
            Assert.Equal(2, context.Sends);
        }
    }
}

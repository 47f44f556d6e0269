/*
 * Tests Mediator dispatch, NavigationService and ContextCollection. Sinks takes messages by
 * MediatorMessageSink key; posting returns at once, and messages arrive in order on another thread
 * even while the poster holds a lock the sink needs. NavigationService delivers only a page whose
 * PreNavigate agrees. ContextCollection makes each change on its SynchronizationContext, and the
 * caller sees it when the call returns.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Valmebex.MVVM;
using Valmebex.MVVM.Messaging;
using Xunit;

namespace SydeRex.Tests.MVVM
{
    public class MvvmTests
    {
        enum Key { Text, Other, Ping, Navigate }

        static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Nothing registers Sinks beyond constructing it, so the tests rely on the ViewModel base
        /// picking up the attributed methods, the private OnText included.
        /// </summary>
        class Sinks : ViewModel
        {
            public readonly ReaderWriterLockSlim Lock = new ReaderWriterLockSlim();
            public readonly ManualResetEvent Pinged = new ManualResetEvent(false);
            public readonly List<object> Got = new List<object>();

            [MediatorMessageSink(Key.Text)]
            void OnText(string text) { Lock.EnterReadLock(); Lock.ExitReadLock(); Got.Add(text); }

            [MediatorMessageSink(Key.Other)]
            public void OnOther(string text) { Got.Add("other"); }

            [MediatorMessageSink(Key.Ping)]
            public void OnPing() { Got.Add("ping"); Pinged.Set(); }

            [MediatorMessageSink(Key.Navigate)]
            public void OnNavigate(TestPage page) { Got.Add(page); Pinged.Set(); }
        }

        class TestPage : ViewModel, INavigable
        {
            public bool Allow;
            public bool PreNavigate() { return Allow; }
        }

        [Fact]
        public void SinksGetTheirKeyWithItsArgumentOffThePostersThreadInOrder()
        {
            var sinks = new Sinks();
            // The poster holds a non-recursive lock the sink needs (as Device does): posting must not run
            // the sink here nor wait for it.
            sinks.Lock.EnterWriteLock();
            Mediator.PostMessage(Key.Text, "hello");
            Mediator.PostMessage<string>(Key.Text, "again");
            Mediator.PostMessage(Key.Ping);
            // Ping is delivered after the two texts, so it stays unset while OnText is blocked.
            Assert.False(sinks.Pinged.WaitOne(200));
            sinks.Lock.ExitWriteLock();

            Assert.True(sinks.Pinged.WaitOne(Wait));
            Assert.Equal(new object[] { "hello", "again", "ping" }, sinks.Got);
        }

        [Fact]
        public void NavigationGoesAheadOnlyWhenThePageAgrees()
        {
            var sinks = new Sinks();
            var nav = new NavigationService<TestPage>(Key.Navigate);
            var refused = new TestPage { Allow = false };
            var allowed = new TestPage { Allow = true };
            // The refused page's PreNavigate returns false, so only the allowed page reaches
            // OnNavigate.
            nav.NavigateTo(refused, true);
            nav.NavigateTo(allowed, true);

            Assert.True(sinks.Pinged.WaitOne(Wait));
            Assert.Equal(new object[] { allowed }, sinks.Got);
        }

        class ThreadContext : SynchronizationContext
        {
            readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
            public readonly Thread Thread;

            public ThreadContext()
            {
                // One background thread runs queued work with this context current, and Send
                // blocks until its work has run, so each collection call returns only after the
                // change.
                Thread = new Thread(() => { SetSynchronizationContext(this); foreach (var a in work.GetConsumingEnumerable()) a(); }) { IsBackground = true };
                Thread.Start();
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                using (var done = new ManualResetEventSlim())
                {
                    work.Add(() => { d(state); done.Set(); });
                    done.Wait();
                }
            }
        }

        [Fact]
        public void CollectionChangesAreMadeOnItsContextAndSeenAtOnce()
        {
            var context = new ThreadContext();
            var collection = new ContextCollection<int>(context);
            var threads = new List<Thread>();
            collection.CollectionChanged += (s, e) => threads.Add(Thread.CurrentThread);

            collection.Add(1);
            collection.AddRange(new[] { 2, 3 });
            Assert.Equal(new[] { 1, 2, 3 }, collection);
            collection.Clear();
            Assert.Empty(collection);
            // Four change events, all on the context's thread: one for Add, two for the two items
            // of AddRange and one for Clear.
            Assert.Equal(new[] { context.Thread, context.Thread, context.Thread, context.Thread }, threads);
        }
    }
}

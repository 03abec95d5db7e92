// Stands in for the phone's main (UI) thread: a loop that runs posted work, with its SynchronizationContext installed.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Stubs.Headless
{
    public static class MainLoop
    {
        static BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread thread;

        /// <summary>Raised on the main thread whenever the posted work is done (the console screen redraws then).</summary>
        public static event Action Idle;

        public static bool IsMainThread => Thread.CurrentThread == thread;

        public static void Post(Action action) => Post(queue, action);

        /// <summary>Work posted to a loop that has stopped is dropped; returns false then.</summary>
        internal static bool Post(BlockingCollection<Action> to, Action action)
        {
            try { to.Add(action); return true; }
            catch (InvalidOperationException) { return false; }
        }

        internal static BlockingCollection<Action> Queue => queue;

        /// <summary>
        /// Runs posted work on the calling thread until Stop. As on Android, an exception that no code catches ends the
        /// process, after the handlers of AppDomain.UnhandledException ran.
        /// </summary>
        public static void Run()
        {
            var q = queue;
            thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new Context(q));
            while (!q.IsAddingCompleted && q.TryTake(out var action, Timeout.Infinite))
            {
                action();
                if (q.Count == 0 && !q.IsAddingCompleted)
                    Idle?.Invoke();
            }
        }

        /// <summary>Ends Run; a later Run starts with an empty queue.</summary>
        public static void Stop()
        {
            var q = queue;
            queue = new BlockingCollection<Action>();
            q.CompleteAdding();
        }

        class Context : SynchronizationContext
        {
            readonly BlockingCollection<Action> q;

            public Context(BlockingCollection<Action> q) { this.q = q; }

            public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(q, () => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread) { d(state); return; }
                using (var done = new ManualResetEventSlim())
                {
                    if (MainLoop.Post(q, () => { try { d(state); } finally { done.Set(); } }))
                        done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}

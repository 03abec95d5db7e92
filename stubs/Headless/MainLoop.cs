// Stands in for the phone's main thread (placeholder until the screen's stand-in lands).
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Stubs.Headless
{
    public static class MainLoop
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread thread;

        public static bool IsMainThread => Thread.CurrentThread == thread;

        public static void Post(Action action) => queue.Add(action);

        public static void Run()
        {
            thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new Context());
            foreach (var action in queue.GetConsumingEnumerable())
                action();
        }

        public static void Stop() => queue.CompleteAdding();

        class Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));
        }
    }
}

// Part of the stand-in device: its one main thread, a queue of posted work (Handler posts,
// BeginInvokeOnMainThread, await continuations) that also counts async void operations.
using System;
using System.Collections.Generic;
using System.Threading;

namespace StandIn
{
    public sealed class MainThread : SynchronizationContext
    {
        private readonly LinkedList<Action> queue = new LinkedList<Action>();
        private int outstanding;
        public Thread Thread { get; private set; }

        public void Post(Action action)
        {
            lock (queue)
            {
                queue.AddLast(action);
                Monitor.PulseAll(queue);
            }
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => d(state);
        public override SynchronizationContext CreateCopy() => this;
        public override void OperationStarted() => Interlocked.Increment(ref outstanding);

        public override void OperationCompleted()
        {
            lock (queue)
            {
                outstanding--;
                Monitor.PulseAll(queue);
            }
        }

        /// <summary>Runs the queue on the calling thread until it is empty and no async operation
        /// is outstanding, or until one waits on the user (waiting tells), or nothing came for a
        /// while.</summary>
        public void RunUntilIdle(Func<bool> waitingOnUser, Action<Exception> onError)
        {
            Thread = Thread.CurrentThread;
            var previous = Current;
            SetSynchronizationContext(this);
            try
            {
                while (true)
                {
                    Action next = null;
                    lock (queue)
                    {
                        if (queue.Count == 0)
                        {
                            if (outstanding <= 0 || waitingOnUser())
                                return;
                            if (!Monitor.Wait(queue, TimeSpan.FromSeconds(10)))
                                return;
                            continue;
                        }
                        next = queue.First.Value;
                        queue.RemoveFirst();
                    }
                    try
                    {
                        next();
                    }
                    catch (Exception e)
                    {
                        onError(e);
                    }
                }
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
        }
    }
}

/*
 * Runs a task-returning delegate on the calling thread. A private synchronization context queues
 * the continuations that are posted to it, and that queue is pumped until the task ends. The
 * previous context is then restored, and the task's result or exception comes back to the caller.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace FenvaRen.DA.Helpers
{
    /// <summary>
    /// Runs an async method to its end on the calling thread. Continuations that the method posts
    /// back to its context run here too, so awaiting on the UI thread does not deadlock.
    /// </summary>
    public static class AsyncHelpers
    {
        public static void RunSync(Func<Task> task)
        {
            // Wraps the delegate so that the generic overload can run it; the true result is
            // discarded.
            RunSync(async () =>
            {
                await task();
                return true;
            });
        }

        public static T RunSync<T>(Func<Task<T>> task)
        {
            var previousContext = SynchronizationContext.Current;
            var context = new ExclusiveSynchronizationContext();
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                var running = task();
                // This runs on the thread pool, not through the queue, so completion is signalled
                // even while this thread is busy pumping.
                running.ContinueWith(t => context.Complete(), TaskScheduler.Default);
                // Blocks and runs the queued continuations in order until Complete has been called
                // and the queue is drained.
                context.RunUntilComplete();
                // GetResult rethrows the task's own exception rather than an AggregateException.
                return running.GetAwaiter().GetResult();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previousContext);
            }
        }

        private sealed class ExclusiveSynchronizationContext : SynchronizationContext
        {
            private readonly BlockingCollection<KeyValuePair<SendOrPostCallback, object>> _queue =
                new BlockingCollection<KeyValuePair<SendOrPostCallback, object>>();

            public override void Post(SendOrPostCallback d, object state)
            {
                // The check and the Add share the lock that Complete takes. So Add never runs
                // after CompleteAdding, which would throw.
                lock (_queue)
                {
                    if (!_queue.IsAddingCompleted)
                    {
                        _queue.Add(new KeyValuePair<SendOrPostCallback, object>(d, state));
                        return;
                    }
                }
                // Work posted after the method ended runs on the thread pool.
                ThreadPool.QueueUserWorkItem(_ => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                d(state);
            }

            public void Complete()
            {
                lock (_queue)
                {
                    _queue.CompleteAdding();
                }
            }

            public void RunUntilComplete()
            {
                foreach (var work in _queue.GetConsumingEnumerable())
                {
                    work.Key(work.Value);
                }
            }
        }
    }
}

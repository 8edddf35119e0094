// Stands in for the host's UI thread: a synchronization context that runs a click and every continuation it posts until all its async work is done.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace ArcGIS.Desktop.Framework
{
    internal sealed class UiThread : SynchronizationContext
    {
        private readonly Queue<(SendOrPostCallback Callback, object State)> _queue = new Queue<(SendOrPostCallback, object)>();
        private int _operations;
        private bool _done;

        /// <summary>
        /// Runs the action with this context as the current one and then runs what it posts (continuations
        /// of awaits in async void handlers such as OnClick) until no operation is outstanding. An exception
        /// of the action or of an async void handler is rethrown here. Nested calls run the action directly;
        /// one that fails leaves no operation counted (its async handler, which failed at once, never runs).
        /// </summary>
        public static void Run(Action action)
        {
            if (Current is UiThread running)
            {
                int operations = Volatile.Read(ref running._operations);
                try
                {
                    action();
                }
                catch
                {
                    Volatile.Write(ref running._operations, operations);
                    throw;
                }
                return;
            }

            SynchronizationContext previous = Current;
            var context = new UiThread();
            SetSynchronizationContext(context);
            Exception failure = null;
            try
            {
                context.OperationStarted();
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    failure = e;
                }
                finally
                {
                    context.OperationCompleted();
                }

                // A click that failed at once (e.g. a type of its body could not be loaded) may leave an
                // async handler counted that never runs: stop pumping and report the failure.
                if (failure != null)
                {
                    context.Stop();
                }

                while (context.Take(out var work))
                {
                    try
                    {
                        work.Callback(work.State);
                    }
                    catch (Exception e)
                    {
                        failure ??= e;
                    }
                }
            }
            finally
            {
                SetSynchronizationContext(previous);
            }

            if (failure != null)
            {
                ExceptionDispatchInfo.Capture(failure).Throw();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_queue)
            {
                if (!_done)
                {
                    _queue.Enqueue((d, state));
                    Monitor.Pulse(_queue);
                    return;
                }
            }

            // Posted after the click finished: nothing pumps this context any more.
            ThreadPool.QueueUserWorkItem(_ => d(state));
        }

        public override void OperationStarted() => Interlocked.Increment(ref _operations);

        public override void OperationCompleted()
        {
            if (Interlocked.Decrement(ref _operations) == 0)
            {
                lock (_queue)
                {
                    Monitor.Pulse(_queue);
                }
            }
        }

        private void Stop()
        {
            lock (_queue)
            {
                _done = true;
                while (_queue.Count > 0)
                {
                    var (callback, state) = _queue.Dequeue();
                    ThreadPool.QueueUserWorkItem(_ => callback(state));
                }
            }
        }

        private bool Take(out (SendOrPostCallback Callback, object State) work)
        {
            lock (_queue)
            {
                while (_queue.Count == 0)
                {
                    if (_done || Volatile.Read(ref _operations) == 0)
                    {
                        _done = true;
                        work = default;
                        return false;
                    }

                    Monitor.Wait(_queue);
                }

                work = _queue.Dequeue();
                return true;
            }
        }
    }
}

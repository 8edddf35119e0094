// Stands in for ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask: the host's single worker thread that runs queued work in order.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace ArcGIS.Desktop.Framework.Threading.Tasks
{
    public static class QueuedTask
    {
        private static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        private static readonly Thread Worker = StartWorker();

        /// <summary>Whether the caller runs on the worker thread.</summary>
        public static bool OnWorker => Thread.CurrentThread == Worker;

        public static Task Run(Action action, TaskCreationOptions creationOptions = TaskCreationOptions.None)
            => Run(action, null, creationOptions);

        public static Task Run(Action action, Progressor progressor, TaskCreationOptions creationOptions = TaskCreationOptions.None)
            => Run(() => { action(); return true; }, progressor, creationOptions);

        public static Task<T> Run<T>(Func<T> function, TaskCreationOptions creationOptions = TaskCreationOptions.None)
            => Run(function, null, creationOptions);

        /// <summary>
        /// Queues the work on the worker thread and returns its result. Work queued from the worker itself runs
        /// at once, so nested calls cannot block each other. The progressor only reports; creation options do not matter here.
        /// </summary>
        public static Task<T> Run<T>(Func<T> function, Progressor progressor, TaskCreationOptions creationOptions = TaskCreationOptions.None)
        {
            // This stub never reads progressor or creationOptions, while in ArcGIS Pro a
            // progressor passed to QueuedTask.Run drives a progress dialog shown as the work runs.
            var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            ExecutionContext context = ExecutionContext.Capture();
            void Work()
            {
                try
                {
                    completion.SetResult(function());
                }
                catch (OperationCanceledException e)
                {
                    completion.SetCanceled(e.CancellationToken);
                }
                catch (Exception e)
                {
                    completion.SetException(e);
                }
            }

            if (OnWorker)
            {
                Work();
            }
            else
            {
                Queue.Add(() =>
                {
                    if (context == null)
                    {
                        Work();
                    }
                    else
                    {
                        ExecutionContext.Run(context, _ => Work(), null);
                    }
                });
            }

            return completion.Task;
        }

        public static Task Run(Func<Task> function, TaskCreationOptions creationOptions = TaskCreationOptions.None)
            => Run(function, null, creationOptions);

        public static Task Run(Func<Task> function, Progressor progressor, TaskCreationOptions creationOptions = TaskCreationOptions.None)
            => Run<Task>(function, progressor, creationOptions).Unwrap();

        public static Task<T> Run<T>(Func<Task<T>> function, TaskCreationOptions creationOptions = TaskCreationOptions.None)
            => Run(function, null, creationOptions);

        public static Task<T> Run<T>(Func<Task<T>> function, Progressor progressor, TaskCreationOptions creationOptions = TaskCreationOptions.None)
            => Run<Task<T>>(function, progressor, creationOptions).Unwrap();

        private static Thread StartWorker()
        {
            var worker = new Thread(() =>
            {
                foreach (Action work in Queue.GetConsumingEnumerable())
                {
                    work();
                }
            })
            {
                IsBackground = true,
                Name = "QueuedTask worker"
            };
            worker.Start();
            return worker;
        }
    }
}

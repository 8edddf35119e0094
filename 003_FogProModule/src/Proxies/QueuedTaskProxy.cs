/*
 * Runs work through the platform's QueuedTask when the module is loaded, and runs it synchronously
 * on the calling thread when FogProArcGisProModule.Current is null. Every overload returns a Task
 * in both cases, so callers await it the same way. Overloads that take a progressor pass the
 * platform progressor along only when it is an IEsriProgressorProvider; otherwise the work runs
 * without one.
 */
using System.Threading.Tasks;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using FogProModule.Common;
using FogProModule.Common.ProgressBars;

namespace FogProModule.Proxies;

public static class QueuedTaskProxy
{
    public static Task<T> Run<T>(System.Func<T> function,
        TaskCreationOptions creationOptions = TaskCreationOptions.None)
    {
        if (FogProArcGisProModule.Current == null)
        {
            // The task runs synchronously here, so it has already finished by the time it is
            // returned.
            var t = new Task<T>(() => function.Invoke());
            t.RunSynchronously();
            return t;
        }

        return QueuedTask.Run(function, creationOptions);
    }

    public static Task<T> Run<T>(System.Func<T> function, IFogProProgressor progressor,
        TaskCreationOptions creationOptions = TaskCreationOptions.None)
    {
        if (FogProArcGisProModule.Current == null)
        {
            var t = new Task<T>(() => function.Invoke());
            t.RunSynchronously();

            return t;
        }

        // Any other IFogProProgressor, or null, falls through to the overload without a
        // progressor.
        if (progressor is IEsriProgressorProvider esriProgressorProvider)
        {
            return QueuedTask.Run(function, esriProgressorProvider.Progressor, creationOptions);
        }

        return QueuedTask.Run(function, creationOptions);
    }

    public static Task Run(System.Action action, TaskCreationOptions creationOptions = TaskCreationOptions.None)
    {
        if (FogProArcGisProModule.Current == null)
        {
            // Same synchronous path as the generic overloads, for work that returns no result.
            var t = new Task(() => action.Invoke());
            t.RunSynchronously();
            return t;
        }

        return QueuedTask.Run(action, creationOptions);
    }

    public static Task Run(System.Action action, IFogProProgressor progressor,
        TaskCreationOptions creationOptions = TaskCreationOptions.None)
    {
        if (FogProArcGisProModule.Current == null)
        {
            var t = new Task(() => action.Invoke());
            t.RunSynchronously();
            return t;
        }

        if (progressor is IEsriProgressorProvider esriProgressorProvider)
        {
            return QueuedTask.Run(action, esriProgressorProvider.Progressor, creationOptions);
        }
            
        return QueuedTask.Run(action, creationOptions);
    }
}

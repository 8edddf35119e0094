/*
 * Adapts a parameterless async delegate to AsyncCommandBase and ignores the command parameter. The
 * two-argument constructor passes no predicate, so CanExecute depends only on whether a run is in
 * progress.
 */
using System;
using System.Threading.Tasks;

namespace FogProModule.Common.UI;

public class AsyncRelayCommand : AsyncCommandBase
{
    private readonly Func<Task> _callback;

    public AsyncRelayCommand(Func<Task> callback, Action<Exception> onException, Predicate<object> canExecute)
        : base(onException, canExecute)
    {
        _callback = callback;
    }

    public AsyncRelayCommand(Func<Task> callback, Action<Exception> onException) : base(onException, null)
    {
        _callback = callback;
    }

    protected override async Task ExecuteAsync(object parameter)
    {
        await _callback();
    }
}

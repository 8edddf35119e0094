/*
 * An ICommand base that awaits a task, refuses re-entry while that task runs, and passes
 * exceptions to a callback.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace FogProModule.Common.UI;

public abstract class AsyncCommandBase : ICommand
{
    private readonly Predicate<object> _canExecute;
    private readonly Action<Exception> _onException;
    private bool _isExecuting;

    protected AsyncCommandBase(Action<Exception> onException,
        Predicate<object> canExecute)
    {
        _onException = onException;
        _canExecute = canExecute;
    }

    /// <summary>
    /// Setting this raises CanExecuteChanged, so bound controls query CanExecute again and turn
    /// disabled while a run is in progress.
    /// </summary>
    public bool IsExecuting
    {
        get => _isExecuting;
        set
        {
            _isExecuting = value;
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public bool CanExecute(object parameter)
    {
        return (_canExecute == null || _canExecute(parameter)) && !IsExecuting;
    }

    /// <summary>
    /// The method is async void because ICommand.Execute returns void. Exceptions from ExecuteAsync
    /// go to _onException and are dropped when it is null; IsExecuting is then reset.
    /// </summary>
    public async void Execute(object parameter)
    {
        IsExecuting = true;

        try
        {
            await ExecuteAsync(parameter);
        }
        catch (Exception e)
        {
            _onException?.Invoke(e);
        }

        IsExecuting = false;
    }
    
    protected abstract Task ExecuteAsync(object parameter);

    public event EventHandler CanExecuteChanged;
}

using System;
using System.Collections.Generic;
using System.Windows.Input;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Common.UI.ViewModels;

/// <summary>
/// Lists the results of a check and asks whether to go on: OK gives DialogResult true, cancel
/// false.
/// </summary>
public class ValidationResultsViewModel
{
    public ValidationResultsViewModel(List<ValidateResult> results)
    {
        Results = results;
    }

    public List<ValidateResult> Results { get; }

    public bool? DialogResult { get; private set; }

    public Action CloseAction { get; set; }

    public ICommand OkCommand => new RelayCommand(_ => Close(true));

    public ICommand CancelCommand => new RelayCommand(_ => Close(false));

    private void Close(bool result)
    {
        DialogResult = result;
        CloseAction?.Invoke();
    }
}

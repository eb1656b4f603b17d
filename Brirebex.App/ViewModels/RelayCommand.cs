/*
 * Wraps a delegate as an ICommand and ignores the command parameter.
 */
using System;
using System.Windows.Input;

namespace Brirebex.App.ViewModels;

public sealed class RelayCommand(Action execute, Func<bool>? canExecute = null) : ICommand
{
    public event EventHandler? CanExecuteChanged;

    /// <summary>
    /// With no predicate the command can always run; CanExecuteChanged fires only when
    /// RaiseCanExecuteChanged is called.
    /// </summary>
    public bool CanExecute(object? parameter) => canExecute?.Invoke() ?? true;

    public void Execute(object? parameter) => execute();

    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}

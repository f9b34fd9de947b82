/*
 * Commands for WPF bindings that wrap delegates. RelayCommand runs a parameterless action behind
 * an optional predicate. AsyncRelayCommand builds on it to run one task at a time and disables
 * itself while busy. RelayCommand<T> casts the binding parameter to T for both the action and the
 * predicate. Only the async command raises CanExecuteChanged by itself; for the others, callers
 * must call RaiseCanExecuteChanged when the predicate's inputs change so bound controls query it
 * again.
 */
using Netpower.Common.NetpowerDev;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace SuperDesktop.Mvvm
{
    public class RelayCommand : ICommand
    {
        public RelayCommand() { }

        public RelayCommand(Action action)
        {
            ExecuteAction = action;
        }

        public RelayCommand(Action action, Func<bool> func)
        {
            ExecuteAction = action;
            CanExecuteFunc = func;
        }

        public event EventHandler CanExecuteChanged;

        public Action ExecuteAction { get; set; }

        public Func<bool> CanExecuteFunc { get; set; }

        public bool CanExecute(object parameter)
        {
            // With no predicate the command is always enabled, and the parameter is ignored.
            return CanExecuteFunc == null || CanExecuteFunc();
        }

        public void Execute(object parameter)
        {
            ExecuteAction?.Invoke();
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public sealed class AsyncRelayCommand : RelayCommand
    {
        private readonly Func<Task> execute;
        private bool isExecuting;

        public AsyncRelayCommand(Func<Task> execute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            CanExecuteFunc = () => !isExecuting;
            // Execute starts ExecuteAsync and returns at once without awaiting it, so failures
            // show up only in the log written by ExecuteAsync.
            ExecuteAction = () => _ = ExecuteAsync();
        }

        public async Task ExecuteAsync()
        {
            // A second call while one is running returns immediately, even when it is made
            // directly rather than through CanExecute.
            if (isExecuting)
                return;

            isExecuting = true;
            RaiseCanExecuteChanged();
            try
            {
                await execute();
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the discarded task started by Execute
                // never faults.
                Logger.Debug($"Async command failed: {ex}", "Command");
            }
            finally
            {
                isExecuting = false;
                RaiseCanExecuteChanged();
            }
        }
    }

    public class RelayCommand<T> : ICommand
    {
        public RelayCommand() { }

        public RelayCommand(Action<T> action)
        {
            ExecuteAction = action;
        }

        public RelayCommand(Action<T> action, Func<T, bool> func)
        {
            ExecuteAction = action;
            CanExecuteFunc = func;
        }

        public event EventHandler CanExecuteChanged;

        public Action<T> ExecuteAction { get; }

        public Func<T, bool> CanExecuteFunc { get; set; }

        public bool CanExecute(object parameter)
        {
            // A null parameter when T is a value type makes this cast throw, here and in Execute.
            return CanExecuteFunc == null || CanExecuteFunc((T)parameter);
        }

        public void Execute(object parameter)
        {
            ExecuteAction?.Invoke((T)parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

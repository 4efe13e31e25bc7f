/*
 * Adapts delegates to WPF's ICommand so that view models can bind controls to methods. The generic
 * class casts the untyped command parameter to T and passes default(T) when the parameter is null
 * or of another type. The non-generic subclass either passes the object through or wraps
 * parameterless delegates.
 */
using System;
using System.Windows.Input;

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    /// <summary>
    /// An ICommand that relays to delegates; CanExecute is asked again on RaiseCanExecuteChanged and whenever WPF requeries commands.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;
        private EventHandler _canExecuteChanged;

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));

            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Each handler is kept in two places: the private list is what RaiseCanExecuteChanged
        /// invokes, and CommandManager.RequerySuggested lets WPF re-query on its own, so remove has
        /// to undo both.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                _canExecuteChanged += value;
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                _canExecuteChanged -= value;
                CommandManager.RequerySuggested -= value;
            }
        }

        public bool CanExecute(object parameter)
        {
            // With no canExecute delegate the command always reports that it can run.
            return _canExecute == null || _canExecute(parameter is T ? (T)parameter : default(T));
        }

        public void Execute(object parameter)
        {
            _execute(parameter is T ? (T)parameter : default(T));
        }

        public void RaiseCanExecuteChanged()
        {
            _canExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute = null)
            : base(execute, canExecute)
        {
        }

        /// <summary>
        /// The command parameter is ignored here, and a null canExecute stays null rather than
        /// being wrapped, so CanExecute keeps returning true.
        /// </summary>
        public DelegateCommand(Action execute, Func<bool> canExecute = null)
            : base(x => execute(), canExecute == null ? (Func<object, bool>)null : x => canExecute())
        {
        }
    }
}

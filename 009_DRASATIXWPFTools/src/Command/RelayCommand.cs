using System;
using System.Diagnostics;
using System.Windows.Input;

namespace DRASATIX.WPF.Tools.Command
{
    /// <summary>
    /// A command whose execution is relayed to delegates; the parameter is cast to T.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        /// <summary>
        /// A null predicate means the command can always execute.
        /// </summary>
        private readonly Predicate<T> _canExecute;
        private readonly Action<T> _execute;

        /// <summary>
        /// A command that can always execute.
        /// </summary>
        public RelayCommand(Action<T> execute) : this(execute, null) { }

        /// <summary>
        /// A command that executes when canExecute (may be null) allows it.
        /// </summary>
        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Handlers go to CommandManager.RequerySuggested, and only when a predicate exists.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (_canExecute != null)
                    CommandManager.RequerySuggested += value;
            }
            remove
            {
                if (_canExecute != null)
                    CommandManager.RequerySuggested -= value;
            }
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return _canExecute == null ? true : _canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }
    }

    /// <summary>
    /// A command without parameter whose execution is relayed to delegates.
    /// </summary>
    public class RelayCommand : ICommand
    {
        /// <summary>
        /// A null predicate means the command can always execute.
        /// </summary>
        private readonly Func<bool> _canExecute;
        private readonly Action _execute;

        /// <summary>
        /// A command that can always execute.
        /// </summary>
        public RelayCommand(Action execute) : this(execute, null) { }

        /// <summary>
        /// A command that executes when canExecute (may be null) allows it.
        /// </summary>
        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Handlers go to CommandManager.RequerySuggested, and only when a predicate exists.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (_canExecute != null)
                    CommandManager.RequerySuggested += value;
            }
            remove
            {
                if (_canExecute != null)
                    CommandManager.RequerySuggested -= value;
            }
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return _canExecute == null ? true : _canExecute();
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }
}

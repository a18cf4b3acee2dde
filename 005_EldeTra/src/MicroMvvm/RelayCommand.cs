using System;
using System.Diagnostics;
using System.Windows.Input;

namespace MicroMvvm
{
    /// <summary>
    ///     A command whose execution can be relayed back to delegates.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        #region Fields

        /// <summary>
        /// A null predicate means the command can always execute, and CanExecuteChanged then never
        /// subscribes anything.
        /// </summary>
        private readonly Predicate<T> _canExecute;
        private readonly Action<T> _execute;

        #endregion // Fields
        //--------------------------------------------------------------------------------------------------------------
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the RelayCommand that can always execute.
        /// </summary>
        /// <param name="execute">The execution logic. Cannot be <see langword="null" />.</param>
        /// <exception cref="ArgumentNullException">
        ///     If the <paramref name="execute" /> dele-
        ///     gate is <see langword="null" />.
        /// </exception>
        public RelayCommand(Action<T> execute) : this(execute, null) { }

        /// <summary>
        ///     Initializes a new instance of the <see cref="RelayCommand{T}" /> type.
        /// </summary>
        /// <param name="execute">The execution logic. Cannot be <see langword="null" />.</param>
        /// <param name="canExecute">The execution status logic. Can be <see langword="null" />.</param>
        /// <exception cref="ArgumentNullException">
        ///     If the <paramref name="execute" />
        ///     delegate is <see langword="null" />.
        /// </exception>
        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            // Rejecting null here means Execute never has to check the delegate.
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }

        #endregion // Constructors
        //--------------------------------------------------------------------------------------------------------------
        #region ICommand Members

        /// <summary>
        ///     Occurs when changes occur that affect whether or not the command should execute.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Handlers go to CommandManager.RequerySuggested, which WPF raises on input and focus
            // changes. Without a predicate the answer is always true, so there is nothing to
            // requery.
            add
            {
                if (_canExecute != null)
                    CommandManager.RequerySuggested += value;
            }
            // This must test the same condition as add, so every handler that add subscribed is
            // also unsubscribed.
            remove
            {
                if (_canExecute != null)
                    CommandManager.RequerySuggested -= value;
            }
        }

        /// <summary>
        ///     Defines the method that determines whether the command can execute in its current state.
        /// </summary>
        /// <param name="parameter">
        ///     Data used by the command.  If the command does not require data to be passed, this object can
        ///     be set to <see langword="null" />.
        /// </param>
        /// <returns><see langword="true" /> if this command can be executed; otherwise, <see langword="false" />.</returns>
        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // The parameter must be a T. Any other type throws InvalidCastException. A null
            // parameter with a value-type T throws NullReferenceException when unboxed.
            return _canExecute == null ? true : _canExecute((T) parameter);
        }

        /// <summary>
        ///     Defines the method to be called when the command is invoked.
        /// </summary>
        /// <param name="parameter">
        ///     Data used by the command.  If the command does not require data to be passed, this object can
        ///     be set to <see langword="null" />.
        /// </param>
        public void Execute(object parameter)
        {
            // This does not check the predicate, so a direct call runs even when CanExecute would
            // return false. It uses the same cast rule as CanExecute.
            _execute((T) parameter);
        }

        #endregion // ICommand Members
    }

    /// <summary>
    ///     A command whose execution can be relayed back to delegates.
    /// </summary>
    public class RelayCommand : ICommand
    {
        #region Fields

        /// <summary>
        /// A null predicate means the command can always execute.
        /// </summary>
        private readonly Func<bool> _canExecute;
        private readonly Action _execute;

        #endregion // Fields
        //--------------------------------------------------------------------------------------------------------------
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the RelayCommand that can always execute.
        /// </summary>
        /// <param name="execute">The execution logic. Cannot be <see langword="null" />.</param>
        /// <exception cref="ArgumentNullException">
        ///     If the <paramref name="execute" /> dele-
        ///     gate is <see langword="null" />.
        /// </exception>
        public RelayCommand(Action execute) : this(execute, null) { }

        /// <summary>
        ///     Initializes a new instance of the <see cref="RelayCommand" /> type.
        /// </summary>
        /// <param name="execute">The execution logic. Cannot be <see langword="null" />.</param>
        /// <param name="canExecute">The execution status logic. Can be <see langword="null" />.</param>
        /// <exception cref="ArgumentNullException">
        ///     If the <paramref name="execute" />
        ///     delegate is <see langword="null" />.
        /// </exception>
        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }

        #endregion // Constructors
        //--------------------------------------------------------------------------------------------------------------
        #region ICommand Members

        /// <summary>
        ///     Occurs when changes occur that affect whether or not the command should execute.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                // Subscribes only when a predicate exists, as in the generic version.
                if (_canExecute != null)
                    CommandManager.RequerySuggested += value;
            }
            remove
            {
                if (_canExecute != null)
                    CommandManager.RequerySuggested -= value;
            }
        }

        /// <summary>
        ///     Defines the method that determines whether the command can execute in its current state.
        /// </summary>
        /// <param name="parameter">
        ///     Data used by the command.  If the command does not require data to be passed, this object can
        ///     be set to <see langword="null" />.
        /// </param>
        /// <returns><see langword="true" /> if this command can be executed; otherwise, <see langword="false" />.</returns>
        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // The command parameter is ignored.
            return _canExecute == null ? true : _canExecute();
        }

        /// <summary>
        ///     Defines the method to be called when the command is invoked.
        /// </summary>
        /// <param name="parameter">
        ///     Data used by the command.  If the command does not require data to be passed, this object can
        ///     be set to <see langword="null" />.
        /// </param>
        public void Execute(object parameter)
        {
            // The parameter is ignored and CanExecute is not consulted.
            _execute();
        }

        #endregion // ICommand Members
    }
}

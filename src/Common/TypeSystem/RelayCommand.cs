using System;
using System.Diagnostics;
using System.Windows.Input;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// This class provides a generic predicate for the ICommand funciton interface which
    /// is bound to the control's Click, Enter, or other event handlers.
	/// </summary>
	public class RelayCommand : ICommand
    {
        #region Fields

        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommand"/> class.
        /// </summary>
        /// <param name="execute">The execution semantics with optional parameter.</param>
        public RelayCommand(Action<object> execute) : this(execute, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommand"/> class.
        /// </summary>
        /// <param name="execute">The execution semantics with optional parameter.</param>
        /// <param name="canExecute">The criteria for execution.</param>
        /// <exception cref="System.ArgumentNullException">When the 'Execute' parameter is NULL.</exception>
        /// <remarks>The canExecute parameter may be null, and is not expected to be handled.</remarks>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");
            _execute = execute;
            _canExecute = canExecute;
        }

        #endregion // Constructors

        #region ICommand Members

        /// <summary>
        /// Delegate to determine if execution is valid.
        /// </summary>
        /// <param name="parameter">A valid object, or null, as a parameter.</param>
        /// <returns>TRUE if execution is possible.</returns>
        /// <remarks>Can be bound to a Predicate</remarks>
        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // A null predicate means the command can always execute.
            return _canExecute == null || _canExecute(parameter);
        }

        /// <summary>
        /// Event handler.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // WPF raises RequerySuggested on input and focus changes, and keeps only weak
            // references to its handlers. Subscribers must keep their handler alive themselves.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Primary execution method.
        /// </summary>
        /// <param name="parameter">An object to enact upon</param>
        public void Execute(object parameter)
        {
            _execute(parameter);
        }
        #endregion // ICommand Members
    }
}

using System;
using System.Diagnostics;
using System.Windows.Input;

namespace C3DReportPointAlignTable.WPFControls
{
    public class RelayCommand : ICommand
    {
        #region Fields

        readonly Action<object> _execute;
        readonly Predicate<object> _canExecute;

        #endregion

        // Summary:
        //              This version of the constructor will be called if null is passed for the canExecute parameter of the constructor.
        //              The base constructor is called which passes null as the canExecute paramter.
        #region Constructors

        public RelayCommand(Action<object> execute) : this(execute, null)
        {
        }

        /// <summary>
        /// execute is required. A null canExecute means the command is always enabled.
        /// </summary>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }
        #endregion

        #region ICommand Members

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return _canExecute == null ? true : _canExecute(parameter);
        }

        /// <summary>
        /// Re-querying is driven by WPF's CommandManager, so CanExecute is re-evaluated on input
        /// events and is not raised by this class.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        #endregion // ICommand Members
    }
}

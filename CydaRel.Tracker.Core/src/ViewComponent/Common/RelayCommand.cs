using System;
using System.Windows.Input;

namespace CydaRel.Tracker.Core.ViewComponent.Common
{
    /// <summary>
    /// A command that runs an action; views bind it and code calls Execute(null). It can always
    /// execute.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Action<object> _executeWithParameter;

        public RelayCommand(Action execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        /// <summary>
        /// A command whose action takes the parameter the view passes (e.g. the minutes of a timed pause).
        /// </summary>
        public RelayCommand(Action<object> execute)
        {
            _executeWithParameter = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            if (_execute != null)
            {
                _execute();
            }
            else
            {
                _executeWithParameter(parameter);
            }
        }
    }
}

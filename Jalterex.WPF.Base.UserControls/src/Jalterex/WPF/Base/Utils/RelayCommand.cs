using System;
using System.Windows.Input;

namespace Jalterex.WPF.Base.Utils
{
    /// <summary>
    /// A command that runs an action. It can always execute.
    /// </summary>
    public class RelayCommand : RelayCommand<object>
    {
        public RelayCommand(Action execute)
            : base(parameter => execute())
        {
        }
    }

    /// <summary>
    /// A command that runs an action with its parameter. It can always execute.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public RelayCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }
    }
}

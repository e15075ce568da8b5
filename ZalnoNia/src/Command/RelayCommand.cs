using System;
using System.Windows.Input;

namespace Command
{
    /// <summary>
    /// An ICommand that runs the given action with the command parameter while the can-execute
    /// predicate (if any) allows it.
    /// </summary>
    public class RelayCommand : ICommand
    {
        readonly Action<object> m_Execute;
        readonly Predicate<object> m_CanExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            m_Execute = execute;
            m_CanExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return m_CanExecute == null || m_CanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            m_Execute(parameter);
        }
    }
}

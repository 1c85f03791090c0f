/*
 * Adapts an execute delegate and an optional can-execute predicate to WPF's ICommand, so view
 * models can bind controls to plain methods. CanExecuteChanged forwards subscriptions to
 * CommandManager.RequerySuggested, so WPF re-queries CanExecute whenever it suggests a requery
 * rather than on an explicit raise.
 */
using System;
using System.Windows.Input;

namespace RenbeTor.Behavior
{
    public class RelayCommand : ICommand
    {
        ExecuteCommandDelegate execute;
        CanExecuteCommandDelegate canExecute;

        public RelayCommand(ExecuteCommandDelegate execute)
            : this(execute, null)
        {
        }

        public RelayCommand(ExecuteCommandDelegate execute, CanExecuteCommandDelegate canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        #region Commands

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        #endregion

        #region Methods

        public bool CanExecute(object parameter)
        {
            // Without a predicate the command is always enabled.
            if (canExecute == null)
                return true;
            return canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }

        #endregion
    }
}

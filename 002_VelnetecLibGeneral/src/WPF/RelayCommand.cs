/*
 * Wraps delegates as a WPF ICommand. Execute casts the command parameter to T and calls the
 * action. CanExecute returns true when no predicate was given. CanExecuteChanged handlers are
 * attached to CommandManager.RequerySuggested, so WPF decides when availability is checked again.
 */
using System;
using System.Windows.Input;

namespace Velnetec.Lib.General.WPF
{
    /// <summary>
    /// Comando che esegue un'azione; CanExecute viene rivalutato da CommandManager
    /// </summary>
    public class RelayCommand : RelayCommand<object>
    {
        /// <summary>
        /// Both delegates drop the parameter. A null canExecute stays null in the base, so
        /// CanExecute then always returns true.
        /// </summary>
        public RelayCommand(Action execute, Func<bool> canExecute)
            : base(parameter => execute(), canExecute == null ? (Func<object, bool>)null : parameter => canExecute())
        {
        }
    }

    /// <summary>
    /// Comando con parametro
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // The parameter is cast to T before the predicate runs, so a parameter of another type
            // throws instead of returning false.
            return canExecute == null || canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            execute((T)parameter);
        }
    }
}

/*
 * Commands that pass the parameter to a stored delegate. They can always execute and never raise
 * CanExecuteChanged.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace mvvm
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;

        public RelayCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        /// <summary>
        /// Empty accessors: handlers are dropped and the event never fires.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> execute;

        public RelayCommand(Action<T> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // Null becomes default(T), so an int command receives 0.
            if (parameter == null || parameter is T)
            {
                execute(parameter == null ? default(T) : (T)parameter);
            }
            else
            {
                // Other values go through T's type converter via their string form, so "5" becomes
                // 5 for int. Text the converter cannot read throws.
                execute((T)TypeDescriptor.GetConverter(typeof(T)).ConvertFrom(parameter.ToString()));
            }
        }
    }
}

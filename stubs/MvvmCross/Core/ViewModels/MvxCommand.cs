// Stand-in for MvvmCross's commands (MvvmCross is not served by any registry here), written from
// Mitatix.App.Common's calls: new MvxCommand(action), new MvxCommand<T>(action), new MvxAsyncCommand(func), used
// as ICommand / IMvxCommand and run through Execute(parameter). Every command can always execute.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MvvmCross.Core.ViewModels
{
    public interface IMvxCommand : ICommand
    {
    }

    public class MvxCommand : IMvxCommand
    {
        private readonly Action _execute;

        public MvxCommand(Action execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }

    public class MvxCommand<T> : IMvxCommand
    {
        private readonly Action<T> _execute;

        public MvxCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>A null parameter arrives as default(T); another type than T throws.</summary>
        public void Execute(object parameter)
        {
            _execute(parameter == null ? default(T) : (T)parameter);
        }
    }

    public class MvxAsyncCommand : IMvxCommand
    {
        private readonly Func<Task> _execute;

        public MvxAsyncCommand(Func<Task> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>Starts the task and returns; a fault is rethrown where the task ends.</summary>
        public async void Execute(object parameter)
        {
            await _execute();
        }
    }
}

/*
 * Wraps a delegate as an ICommand for binding. Both classes always report that they can run, so
 * they never raise CanExecuteChanged.
 */
using System;
using System.Windows.Input;

namespace BaseLibrary.Common
{
    /// <summary>
    /// 引数のないデリゲートを実行するコマンド(常に実行可能)
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action execute;

        public RelayCommand(Action execute)
        {
            this.execute = execute;
        }

        /// <summary>
        /// Handlers are discarded because CanExecute never changes its answer.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            this.execute();
        }
    }

    /// <summary>
    /// コマンドパラメータを受け取るデリゲートを実行するコマンド(常に実行可能)
    /// </summary>
    /// <typeparam name="T">コマンドパラメータの型</typeparam>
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
            // The parameter is cast to T, so it must be a T, or null when T is a reference type.
            this.execute((T)parameter);
        }
    }
}

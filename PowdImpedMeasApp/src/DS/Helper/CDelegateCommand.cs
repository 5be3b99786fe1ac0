/*
 * Wraps a delegate as a WPF command so a bound control can run view-model code, passing the
 * CommandParameter straight to the delegate; the command always reports itself as executable.
 */
using System;
using System.Windows.Input;

namespace DS.Helper
{
    /// <summary>
    /// 処理を渡して作るコマンド（画面のボタンから ViewModel の処理を呼ぶ）
    /// </summary>
    public class CDelegateCommand : ICommand
    {
        #region メンバ変数
        /// <summary>実行する処理（引数は CommandParameter）</summary>
        private readonly Action<object> m_execute;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="execute">実行する処理</param>
        public CDelegateCommand(Action<object> execute)
        {
            // A null delegate is rejected here, so Execute never has to check it.
            m_execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }
        #endregion

        #region ICommand
        /// <summary>
        /// 実行可否の変更イベント
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Handlers go to CommandManager.RequerySuggested, which WPF raises itself after input
            // and focus changes, so nothing here raises the event.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// 実行可否（常に実行可）
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// 実行
        /// </summary>
        public void Execute(object parameter)
        {
            // The parameter is passed through unchanged and may be null.
            m_execute(parameter);
        }
        #endregion
    }
}

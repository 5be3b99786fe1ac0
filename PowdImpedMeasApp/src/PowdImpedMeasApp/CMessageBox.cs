/*
 * Shows message boxes whose text comes from CAppMessage by ID and is formatted with arguments,
 * titled with the app title and owned by App.TopWindow. Every public method funnels into Show,
 * which moves itself onto the UI thread when needed.
 */
using System.Windows;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// メッセージIDで表示するメッセージボックス
    /// </summary>
    public static class CMessageBox
    {
        /// <summary>
        /// 情報メッセージ
        /// </summary>
        public static MessageBoxResult ShowInfoMessage(string id, params object[] args)
        {
            return Show(id, args, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// 警告メッセージ
        /// </summary>
        public static MessageBoxResult ShowWarningMessage(string id, params object[] args)
        {
            return Show(id, args, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// エラーメッセージ
        /// </summary>
        public static MessageBoxResult ShowErrorMessage(string id, params object[] args)
        {
            return Show(id, args, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// 確認メッセージ（はい／いいえ）
        /// </summary>
        /// <param name="id">メッセージID</param>
        /// <param name="arg">メッセージの引数（なければnull）</param>
        /// <param name="image">アイコン</param>
        public static MessageBoxResult ShowCheckMessage(string id, object arg, MessageBoxImage image = MessageBoxImage.Question)
        {
            // A null arg still becomes a one-element array, and string.Format renders a null
            // argument as empty text.
            return Show(id, new[] { arg }, MessageBoxButton.YesNo, image);
        }

        private static MessageBoxResult Show(string id, object[] args, MessageBoxButton button, MessageBoxImage image)
        {
            // Invoke is synchronous: the background caller blocks until the user closes the box,
            // and the re-entrant call then passes this check on the UI thread.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                // タスク・バックグラウンド処理からの表示は UI スレッドで行う
                return Application.Current.Dispatcher.Invoke(() => Show(id, args, button, image));
            }
            // A placeholder such as {1} beyond the supplied arguments makes string.Format throw
            // FormatException.
            string message = string.Format(App.AppMessage.GetMessage(id), args);
            return MessageBox.Show(App.TopWindow, message, CGDefine.AppTitle, button, image);
        }
    }
}

/*
 * Shows the progress of a setup download and lets the user stop it. The caller hands over the
 * WebClient doing the download and feeds it percentages, and closing the window by any route
 * cancels a download still running.
 */
using System.ComponentModel;
using System.Net;
using System.Windows;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// 自動アップデート：セットアップのダウンロード進捗画面
    /// </summary>
    public partial class UpdateWindow : Window
    {
        #region メンバ変数
        /// <summary>ダウンロード中の WebClient（閉じるとダウンロードを取り消す）</summary>
        private WebClient m_webClient;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UpdateWindow()
        {
            InitializeComponent();
        }
        #endregion

        #region 公開メソッド
        /// <summary>
        /// ダウンロード中の WebClient を設定する（null で解除）
        /// </summary>
        public void SetWebClient(WebClient webClient)
        {
            m_webClient = webClient;
        }

        /// <summary>
        /// 進捗を表示する
        /// </summary>
        /// <param name="percentage">進捗[%]</param>
        public void UpdateProgress(int percentage)
        {
            progressBar.Value = percentage;
        }
        #endregion

        #region イベント
        /// <summary>
        /// キャンセル
        /// </summary>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing, rather than cancelling here, sends both the button and the window's close
            // box through the one cancel path in Window_Closing.
            Close();
        }

        /// <summary>
        /// 閉じる前：ダウンロード中なら取り消す
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // After the download ends, or after SetWebClient(null), closing leaves the client
            // untouched.
            if (m_webClient != null && m_webClient.IsBusy)
            {
                m_webClient.CancelAsync();
            }
        }
        #endregion
    }
}

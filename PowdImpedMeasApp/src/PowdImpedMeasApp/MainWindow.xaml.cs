/*
 * The main window sets a fixed default position, size and state, then adds the measurement page
 * and the viewer page as tabs. The menu handlers open modal dialogs and apply follow-up updates
 * once the dialog closes. The measurement page is kept in a field because the calibration dialog
 * needs its controller, and the page's calibration info must be refreshed afterwards.
 */
using System.Windows;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// メインウィンドウ（各ページをタブで表示する）
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>測定ページ</summary>
        private readonly PageMeas m_pageMeas;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainWindow()
        {
            // Must run first so that tabPages and the other XAML elements exist.
            InitializeComponent();
            // Set after InitializeComponent, so these defaults replace any size or position given
            // in XAML.
            Width = CGDefine.DEFAULT_WINDOW_WIDTH;
            Height = CGDefine.DEFAULT_WINDOW_HEIGHT;
            Left = CGDefine.DEFAULT_WINDOW_LEFT;
            Top = CGDefine.DEFAULT_WINDOW_TOP;
            WindowState = CGDefine.DEFAULT_WINDOW_STATE;
            m_pageMeas = new PageMeas();
            tabPages.Items.Add(new System.Windows.Controls.TabItem { Header = m_pageMeas.PageName, Content = m_pageMeas });
            var pageViewer = new Page3_Viewer();
            tabPages.Items.Add(new System.Windows.Controls.TabItem { Header = pageViewer.PageName, Content = pageViewer });
        }

        #region メニュー
        /// <summary>
        /// アプリ設定画面を開く（閉じた後、小数点区切り文字の変更を反映する）
        /// </summary>
        private void MenuAppSettings_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the dialog closes, so the separator check sees the saved
            // settings. SetApp runs only when the setting changed.
            new AppSettingsWindow { Owner = this }.ShowDialog();
            if (CDecimalSeparator.IsChangeApp())
            {
                CDecimalSeparator.SetApp();
            }
        }

        /// <summary>
        /// 計測器通信設定画面を開く
        /// </summary>
        private void MenuCommunicationSettings_Click(object sender, RoutedEventArgs e)
        {
            new CommunicationSettingsWindow { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// 自動アップデートを実行する
        /// </summary>
        private void MenuAutoUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Runs the update with the application log.
            new CAutoUpdate(App.LogManager.App).Execution();
        }

        /// <summary>
        /// 校正画面を開く（閉じた後、測定ページの校正日を更新する）
        /// </summary>
        private void MenuCalib_Click(object sender, RoutedEventArgs e)
        {
            // The dialog works on the measurement page's controller. Once it closes, the page
            // redisplays the calibration date.
            new CalibWindow(m_pageMeas.CtrlMeas) { Owner = this }.ShowDialog();
            m_pageMeas.ShowCalibInfo();
        }
        #endregion
    }
}

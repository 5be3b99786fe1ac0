/*
 * Code-behind for the settings window: builds the visual tree, then binds it to a new
 * CAppSettingsViewModel per window instance.
 */
using System.Windows;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// アプリ設定画面（CSV区切り文字・小数点区切り文字）
    /// </summary>
    public partial class AppSettingsWindow : Window, ICloseable
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AppSettingsWindow()
        {
            InitializeComponent();
            DataContext = new CAppSettingsViewModel();
        }
    }
}

/*
 * Shows the instrument communication settings window, bound to a new
 * CCommunicationSettingsViewModel created each time the window is constructed.
 */
using System.Windows;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// 計測器通信設定画面
    /// </summary>
    public partial class CommunicationSettingsWindow : Window, ICloseable
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CommunicationSettingsWindow()
        {
            InitializeComponent();
            DataContext = new CCommunicationSettingsViewModel();
        }
    }
}

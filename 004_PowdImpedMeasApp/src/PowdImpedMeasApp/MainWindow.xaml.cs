using System.Windows;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// メインウィンドウ（各ページをタブで表示する）
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Width = CGDefine.DEFAULT_WINDOW_WIDTH;
            Height = CGDefine.DEFAULT_WINDOW_HEIGHT;
            Left = CGDefine.DEFAULT_WINDOW_LEFT;
            Top = CGDefine.DEFAULT_WINDOW_TOP;
            WindowState = CGDefine.DEFAULT_WINDOW_STATE;
        }
    }
}

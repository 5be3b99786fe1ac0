/*
 * The R editor window uses an REditLogic as its DataContext and forwards all work to it. The
 * viewer page calls LoadFile, subscribes to REditSaved and then shows the window modally.
 * Calculate recomputes R from the two cursors, and Save writes R to the file's footer and closes
 * the window only on success.
 */
using System;
using System.Windows;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// Rの再編集（閲覧ページから測定ファイル1件について開く）
    /// </summary>
    public partial class PageResultEdit : Window
    {
        #region メンバ
        /// <summary>再編集のロジック</summary>
        private readonly REditLogic m_logic;
        #endregion

        /// <summary>Rを測定ファイルに保存した</summary>
        public event EventHandler<REditEventArgs> REditSaved
        {
            // Subscribers are attached to the logic's own event, so they are called from
            // REditLogic.Save once the footer is written.
            add { m_logic.REditSaved += value; }
            remove { m_logic.REditSaved -= value; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PageResultEdit()
        {
            InitializeComponent();
            m_logic = new REditLogic(App.LogManager.App);
            DataContext = m_logic;
        }

        /// <summary>
        /// 測定ファイルを読み込む
        /// </summary>
        /// <returns>true:成功</returns>
        public bool LoadFile(string measCsvFileName)
        {
            return m_logic.Load(measCsvFileName);
        }

        #region イベント
        /// <summary>
        /// カーソルの区間でRを求め直す
        /// </summary>
        private void ButtonCalculate_Click(object sender, RoutedEventArgs e)
        {
            // A failed calculation leaves IsCalculated false, so Save refuses until a calculation
            // succeeds.
            if (!m_logic.Calculate())
            {
                CMessageBox.ShowErrorMessage("ERR041-001");
            }
        }

        /// <summary>
        /// Rを測定ファイルに保存して閉じる
        /// </summary>
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            // Save fails when R was not recalculated for the current cursors or when writing
            // fails; the window then stays open.
            if (!m_logic.Save())
            {
                CMessageBox.ShowErrorMessage("ERR041-002");
                return;
            }
            Close();
        }
        #endregion
    }
}

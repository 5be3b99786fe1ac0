/*
 * The viewer page connects a CPageViewerViewModel to a file tree and three scatter charts: one
 * basic chart and two compare charts. The view model is built with the app logger and the viewer
 * settings XML path. Adding a folder or files, removing a node, re-editing R and picking compare
 * axes each change the view model's file list, chart data or axis settings, and then call
 * m_vm.Save() to persist the settings. When the checked files change, the view model rebuilds the
 * chart data and any failed paths are reported. The stored axis IDs are then applied again to both
 * compare charts.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// 閲覧ページ（測定ファイルの一覧、概略チャート、比較チャート、解析結果CSVの保存）
    /// </summary>
    public partial class Page3_Viewer : UserControl, IBasePage
    {
        #region メンバ
        /// <summary>ViewModel</summary>
        private readonly CPageViewerViewModel m_vm;
        #endregion

        /// <summary>ページ名</summary>
        public string PageName => "Viewer";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Page3_Viewer()
        {
            InitializeComponent();
            m_vm = new CPageViewerViewModel(App.LogManager.App, CGFunc.GetSettingXmlFilePath(CGDefine.SETTINGS_XML_VIEWER));
            DataContext = m_vm;
            // Each chart gets the app logger here, and its events are registered later in
            // Page3_Viewer_Loaded.
            chartBasic.SetLogger(App.LogManager.App);
            chartFree0.SetLogger(App.LogManager.App);
            chartFree1.SetLogger(App.LogManager.App);
            // Every check change in the file tree goes through Files_ChekedFilesChanged, which
            // feeds the changed files to UpdateChartData.
            m_vm.ViwerData.Files.ChekedFilesChanged += Files_ChekedFilesChanged;
            Loaded += Page3_Viewer_Loaded;
        }

        #region イベント
        /// <summary>
        /// ロード時：チャートに入力データの変更を登録する
        /// </summary>
        private void Page3_Viewer_Loaded(object sender, RoutedEventArgs e)
        {
            // Chart events are registered once the control has loaded, after the constructor has
            // given each chart its logger.
            chartBasic.SetEvents();
            chartFree0.SetEvents();
            chartFree1.SetEvents();
        }

        /// <summary>
        /// 測定ファイルのチェック変更：チャートに追加・削除する
        /// </summary>
        private void Files_ChekedFilesChanged(object sender, DataPageViewerFile.DataPageViewerFileEventAegs e)
        {
            // UpdateChartData returns one result per file and only results whose err_cd is not
            // SUCCESS are kept. For example, if three files are checked and one cannot be read,
            // errors holds one item and only that path is listed in the message.
            var errors = m_vm.UpdateChartData(e.Files)
                .Where(item => item.err_cd != CPageViewerViewModel.E_VIEW_ERR.SUCCESS).ToArray();
            if (0 < errors.Length)
            {
                CMessageBox.ShowErrorMessage("ERR040-001", string.Join(Environment.NewLine, errors.Select(item => item.path)));
            }
            // Rebuilt data can bring new axis lists, so the stored AxisXId and AxisYId are applied
            // again. ApplyCompareAxes does nothing for a chart whose Data is null.
            ApplyCompareAxes(chartFree0, m_vm.ViwerData.CompareChart0Data);
            ApplyCompareAxes(chartFree1, m_vm.ViwerData.CompareChart1Data);
        }

        /// <summary>
        /// フォルダ追加
        /// </summary>
        private void ButtonAddFolder_Click(object sender, RoutedEventArgs e)
        {
            // The WinForms folder dialog is disposed by the using block; any result other than OK
            // leaves the list unchanged.
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                m_vm.ViwerData.Files.AddFolder(dlg.SelectedPath);
                // Only the newly added folder path is passed to SortFileList.
                m_vm.SortFileList(new[] { dlg.SelectedPath });
                m_vm.Save();
            }
        }

        /// <summary>
        /// ファイル追加
        /// </summary>
        private void ButtonAddFiles_Click(object sender, RoutedEventArgs e)
        {
            // Multiselect is on, so FileNames can hold several paths; all of them are added and
            // then passed to the sort.
            var dlg = new OpenFileDialog { Filter = "CSV (*.csv)|*.csv", Multiselect = true };
            if (dlg.ShowDialog() != true)
            {
                return;
            }
            m_vm.ViwerData.Files.AddFiles(dlg.FileNames);
            m_vm.SortFileList(dlg.FileNames);
            m_vm.Save();
        }

        /// <summary>
        /// 選択中のフォルダまたはファイルを一覧とチャートから削除する
        /// </summary>
        private void ButtonRemove_Click(object sender, RoutedEventArgs e)
        {
            // Only a DataPageViewerFile selection is acted on; no selection or any other item type
            // does nothing.
            if (!(treeFiles.SelectedItem is DataPageViewerFile node))
            {
                return;
            }
            // The value that Remove returns for the node is handed to RemoveChartData, so the
            // chart entries are dropped together with the tree entries before the settings are
            // saved.
            m_vm.RemoveChartData(m_vm.ViwerData.Files.Remove(node));
            m_vm.Save();
        }

        /// <summary>
        /// 選択中の測定ファイルのRを再編集する（保存したらチャートを更新し、再編集済みにする）
        /// </summary>
        private void ButtonREdit_Click(object sender, RoutedEventArgs e)
        {
            var node = treeFiles.SelectedItem as DataPageViewerFile;
            DataPageViewerFile[] files = node?.GetFiles();
            // The check passes only when GetFiles returns a one-element array whose item is the
            // selected node itself. A null result, an empty array or several entries show
            // ERR041-003.
            if (files == null || files.Length != 1 || files[0] != node)
            {
                CMessageBox.ShowErrorMessage("ERR041-003");
                return;
            }
            // Owner ties the modal editor to the window that hosts this page.
            var page = new PageResultEdit { Owner = Window.GetWindow(this) };
            if (!page.LoadFile(node.Property.Path))
            {
                CMessageBox.ShowErrorMessage("ERR040-001", node.Property.Path);
                return;
            }
            // The handler is attached only after LoadFile succeeds and runs on each save. It
            // reloads that file's chart data, marks the node as re-edited and persists the
            // settings.
            page.REditSaved += (s, args) =>
            {
                m_vm.ReUpdateChartOneItem(args.MeasCsvFileName);
                node.Property.IsREdit = true;
                m_vm.Save();
            };
            // ShowDialog blocks until the editor closes, so any save has already been handled when
            // this method returns.
            page.ShowDialog();
        }

        /// <summary>
        /// 解析結果CSVファイルの保存
        /// </summary>
        private void ButtonSaveResultCsv_Click(object sender, RoutedEventArgs e)
        {
            // The check runs before the dialog, so the user is not asked for a path when there is
            // nothing to save.
            if (!m_vm.CheckHasResultData())
            {
                CMessageBox.ShowErrorMessage("ERR040-002");
                return;
            }
            // The dialog's own overwrite prompt is off because the overwrite question is asked
            // below with MSG040-001.
            var dlg = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv", OverwritePrompt = false };
            if (dlg.ShowDialog() != true)
            {
                return;
            }
            // The question appears only when the view model reports an existing file, and any
            // answer other than Yes cancels the save.
            if (m_vm.CheckSameResultCsvFileExist(dlg.FileName) &&
                CMessageBox.ShowCheckMessage("MSG040-001", dlg.FileName) != MessageBoxResult.Yes)
            {
                return;
            }
            if (!m_vm.SaveResultCsvFile(dlg.FileName))
            {
                CMessageBox.ShowErrorMessage("ERR040-004");
            }
        }

        /// <summary>
        /// 比較チャートの軸の選択
        /// </summary>
        private void CompareAxis_DropDownClosed(object sender, EventArgs e)
        {
            // Both compare charts are checked on every close; SelectCompareAxes returns early for
            // the chart whose combos did not change.
            SelectCompareAxes(chartFree0, cmbFree0X, cmbFree0Y, m_vm.ViwerData.CompareChart0Data);
            SelectCompareAxes(chartFree1, cmbFree1X, cmbFree1Y, m_vm.ViwerData.CompareChart1Data);
        }
        #endregion

        #region 内部メソッド
        /// <summary>
        /// コンボボックスで選んだ軸を比較チャートに表示し、設定に残す
        /// </summary>
        private void SelectCompareAxes(SimpleScatterPlot chart, ComboBox cmbX, ComboBox cmbY, DataPageViewerChart setting)
        {
            // The method returns when the chart has no data, when either combo has no AxesItem
            // selected, or when both picks already match the chart's current selection. This
            // avoids a Save when nothing changed.
            if (chart.Data == null || !(cmbX.SelectedItem is AxesItem x) || !(cmbY.SelectedItem is AxesItem y) ||
                (x == chart.Data.SelectX && y == chart.Data.SelectY))
            {
                return;
            }
            chart.SelectAxes(x, y);
            // Only the IDs are stored, so ApplyCompareAxes can find the matching items again after
            // the chart data is rebuilt.
            setting.AxisXId = x.Id;
            setting.AxisYId = y.Id;
            m_vm.Save();
        }

        /// <summary>
        /// 設定に残した軸を比較チャートに表示する
        /// </summary>
        private void ApplyCompareAxes(SimpleScatterPlot chart, DataPageViewerChart setting)
        {
            if (chart.Data == null)
            {
                return;
            }
            // Each stored ID is looked up in the current ListX or ListY, and the current SelectX
            // or SelectY is used when no item matches. For example, if AxisXId is found and
            // AxisYId is not, X changes and Y stays as it was.
            chart.SelectAxes(chart.Data.ListX.FirstOrDefault(item => item.Id == setting.AxisXId) ?? chart.Data.SelectX,
                             chart.Data.ListY.FirstOrDefault(item => item.Id == setting.AxisYId) ?? chart.Data.SelectY);
        }
        #endregion
    }
}

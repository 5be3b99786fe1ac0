/*
 * Keeps three chart collections (an overview chart and two free comparison charts) in step with
 * the checked state of files in the viewer's file list, and remembers each shown file's
 * measurement and computed powder parameters in m_exportDatas so they can be written to a result
 * CSV. UpdateChartData is the main path. It rebuilds the sample/mode pair list from m_exportDatas,
 * removes unchecked files, and loads and calculates checked files in parallel tasks. It then drops
 * items past the comparison limit, unchecking their files, and adds the rest to the collections.
 * Load and Save persist the list selection state in ViwerData as XML, and SortFileList reorders a
 * folder's files by creation time. Powder parameter dumps go through a lock because the worker
 * tasks can reach them at the same time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// 測定画面内の<see cref="Page3_Viewer"/>用のViewModel。
    /// </summary>
    class CPageViewerViewModel : DS.Helper.CNotificationObject
    {
        #region メンバ定義

        /// <summary>
        /// Passed on to CMeasCsv, CCalcPowderParams and CResultCsv; this class's own log lines go
        /// through m_wlog instead.
        /// </summary>
        private DS.LogSpace.ILocalLog m_log;
        private CLocalLogWrapper m_wlog;
        /// <summary>
        /// XML path used by Load and Save; when it is null or empty, both return false without
        /// touching the disk.
        /// </summary>
        private string m_saveFileName;
        private CAppIni m_appIni;
        private CResultCsv m_resCsv;
        /// <summary>
        /// Read only by DumpPowderParams, to check whether the CSV dump debug function is selected.
        /// </summary>
        private DataManager m_managerInfo;
        /// <summary>
        /// Shared loader used only by AddChartOneItemSync; GetChartOneItem and ReUpdateChartOneItem
        /// create their own CMeasCsv per call.
        /// </summary>
        private CMeasCsv m_measCsv;

        #endregion

        #region プロパティ

        /// <summary>
        /// 概略チャートの情報を取得/設定する
        /// </summary>
        public ObservableCollection<IDataChartInput> BasicChartInfo
        {
            get { return m_basicChartInfo; }
            // Replacing a whole collection goes through SetProperty, while the methods below only
            // change the contents of the existing collections.
            set { SetProperty(ref m_basicChartInfo, value); }
        }
        /// <summary>
        /// 0番目の自由比較チャートの情報を取得/設定する
        /// </summary>
        public ObservableCollection<IDataChartInput> FreeChartInfo0
        {
            get { return m_freeChartInfo0; }
            set { SetProperty(ref m_freeChartInfo0, value); }
        }
        /// <summary>
        /// 1番目の自由比較チャートの情報を取得/設定する
        /// </summary>
        public ObservableCollection<IDataChartInput> FreeChartInfo1
        {
            get { return m_freeChartInfo1; }
            set { SetProperty(ref m_freeChartInfo1, value); }
        }
        /// <summary>
        /// 閲覧画面全体で扱うリストの選択情報を取得する
        /// </summary>
        public DataPageViewer ViwerData { get; } = App.PageViewerSetting;

        #region フィールド

        /// <summary>
        /// Membership in FreeChartInfo0 is the test for "already shown" throughout. FreeChartInfo1
        /// is always added to and removed from together with FreeChartInfo0, so both stay in the
        /// same order, and ReUpdateChartOneItem relies on that.
        /// </summary>
        private ObservableCollection<IDataChartInput> m_basicChartInfo = new ObservableCollection<IDataChartInput>();
        private ObservableCollection<IDataChartInput> m_freeChartInfo0 = new ObservableCollection<IDataChartInput>();
        private ObservableCollection<IDataChartInput> m_freeChartInfo1 = new ObservableCollection<IDataChartInput>();

        #endregion

        #endregion

        #region 定数定義

        #region ログ用

        /// <summary>
        /// Although readonly, this is reassigned in the constructor to the runtime type name, which
        /// then becomes the module name given to m_wlog.
        /// </summary>
        private readonly string LOG_MOD_NAME = "";

        #endregion

        #endregion

        #region メンバ

        // チャートに対してアップデート/除去処理を行った際のデータを保持しておいて、CSVファイルへ保存する時に参照する
        private Dictionary<string, (IDataMeasCsv Meas, IDataPowderParams Params, E_MEAS_MODE Mode)> m_exportDatas =
            new Dictionary<string, (IDataMeasCsv, IDataPowderParams, E_MEAS_MODE)>();

        /// <summary>
        /// Distinct (sample name, measurement mode) pairs counted against
        /// Viewer_CompareViewMaxCount. CreateSampleMeasModePairList rebuilds it at the start of
        /// each update, and CanAddPair grows it as new items are accepted.
        /// </summary>
        private List<(string SampleName, E_MEAS_MODE MeasMode)> m_sampleMeasModePair
            = new List<(string, E_MEAS_MODE)>();

        DS.Helper.CMeasTime m_mt = new DS.Helper.CMeasTime("ViwerVM");

        // 計算結果ダンプ同時アクセス防止処理用
        private object m_lock = new object();

        #endregion

        #region 内部クラス

        /// <summary>
        /// 戻り値用列挙型
        /// </summary>
        public enum E_VIEW_ERR
        {
            /// <summary>
            /// 成功
            /// </summary>
            SUCCESS = 0,
            /// <summary>
            /// 測定CSVファイル読み込みに失敗しました
            /// </summary>
            ERR_LOAD_MEAS_CSV,
            /// <summary>
            /// 粉体計算パラメータ計算に失敗しました
            /// </summary>
            ERR_CALC_PARAM,
            /// <summary>
            /// 内部エラー
            /// </summary>
            ERR_INTERNAL,
        }

        #endregion

        #region 関数

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        private CPageViewerViewModel()
        { 
        }
        /// <summary>
        /// logger must not be null; fileName may be null or empty, in which case Load and Save
        /// report failure instead of throwing.
        /// </summary>
        public CPageViewerViewModel(DS.LogSpace.ILocalLog logger, string fileName)
        {
            if (logger == null) { throw new ArgumentNullException("Args logger null."); }

            // Set before m_wlog is built, because the wrapper is constructed with this name.
            LOG_MOD_NAME = GetType().Name;

            m_log = logger;
            m_saveFileName = fileName;
            try
            {
                m_wlog = new CLocalLogWrapper(LOG_MOD_NAME,E_LOG_ID.APP);
                m_appIni = App.AppIni;
                m_resCsv = new CResultCsv(logger);
                m_managerInfo = App.ManagerData;
                m_measCsv = new CMeasCsv(logger);
            }
            catch (Exception e)
            {
                // Construction failures are logged and rethrown, so no half-built instance reaches
                // the caller.
                m_wlog.LogErr(e);
                throw;
            }
        }

        /// <summary>
        /// 予約語でこのアプリで活用する内容ではない為、枠だけ残して何もしない。
        /// </summary>
        public void Exit()
        {
        }

        /// <summary>
        /// 対象のページビュアーデータをコピー生成する(保存対象のみ)
        /// </summary>
        public void CopyOnlySaveData(CPageViewerViewModel src)
        {
            // A null source is logged and ignored rather than thrown.
            if (src == null)
            {
                m_wlog.LogErr("Argument src is null.");
                return;
            }

            // Only ViwerData (the list selection state) is copied; chart collections and
            // m_exportDatas stay as they are.
            ViwerData.Copy(src.ViwerData);
        }

        /// <summary>
        /// CPageViewerViewModelの読込メソッド。
        /// </summary>
        /// <returns>読込結果の成否。　成功する時 true。</returns>
        public bool Load()
        {
            // With no file name, nothing is read and false is returned.
            if (string.IsNullOrEmpty(m_saveFileName))
            {
                m_wlog.LogErr("Save file name is empty");
                return false;
            }
            try
            {
                // 閲覧リストのデータが無ければ、ファイル読み込みを行わず成功で返す。
                if (!File.Exists(m_saveFileName))
                {
                    // A missing save file is treated as success, leaving ViwerData unchanged.
                    m_wlog.LogWrn("Not exist page viewer save file.(" + m_saveFileName + ")");
                    return true;
                }

                // The ReadXml result is returned as is; any exception is logged and rethrown by
                // the catch below.
                return ViwerData.ReadXml(m_saveFileName);
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                throw;
            }
        }
        /// <summary>
        /// CPageViewerViewModelの保存メソッド。
        /// </summary>
        /// <returns>保存処理の成否。　成功する時 true。</returns>
        public bool Save()
        {
            if (string.IsNullOrEmpty(m_saveFileName))
            {
                m_wlog.LogErr("Save file name is empty.");
                return false;
            }
            try
            {
                // The WriteXml result is returned as is; exceptions are logged and rethrown.
                return ViwerData.WriteXml(m_saveFileName);
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                throw;
            }
        }

        /// <summary>
        /// グラフデータを更新する(Argument:Chart Index)
        /// </summary>
        /// <param name="files">対象データ配列</param>
        /// <param name="notDispOverView">備考欄の概要表示を表示しない:true</param>
        /// <returns>対象更新データのエラーコード配列</returns>
        public (E_VIEW_ERR err_cd, string path)[] UpdateChartData(DataPageViewerFile[] files ,bool notDispOverView =false)
        {
            // Null or empty input returns a one-element array holding (SUCCESS, ""), not an empty
            // array.
            if (files == null || files.Length == 0)
            {
                return new[] { (E_VIEW_ERR.SUCCESS, "") };
            }

            (E_VIEW_ERR err_cd, string path)[] errCodes = new (E_VIEW_ERR err_cd, string)[files.Length];
            // i is never advanced in the try block, so on an exception the loop below overwrites
            // every entry with ERR_INTERNAL, including entries already processed successfully.
            int i = 0;
            try
            {
                // Rebuilt first so the comparison limit counts the pairs already on the charts
                // before new items are considered.
                CreateSampleMeasModePairList();

                // Fills errCodes in place; an exception escaping it lands in the catch below.
                UpdateChartDataCoreASync(files, errCodes,notDispOverView);

                return errCodes;
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                for (; i < files.Length; i++)
                {
                    // Each entry is tagged with its own path so the caller can still match codes
                    // to files.
                    errCodes[i] = (E_VIEW_ERR.ERR_INTERNAL, files[i].Property.Path);
                }
                return errCodes;
            }
            finally
            {
            }
        }
        /// <summary>
        /// Sequential variant that adds checked files one at a time through AddChartOneItemSync and
        /// removes unchecked ones. Entries whose IsChecked is null are left at the tuple default,
        /// which is SUCCESS with a null path.
        /// </summary>
        private void UpdateChartDataCoreSync(DataPageViewerFile[] files, (E_VIEW_ERR err_cd, string path)[] errCodes,bool notDispOverView =false)
        {
            for (int i = 0; i < files.Length; i++)
            {
                // IsChecked is a nullable bool; null (indeterminate) skips both the add and the
                // remove branch.
                if (files[i].Property.IsChecked.HasValue == true)
                {
                    if (files[i].Property.IsChecked.Value == true)
                    {
                        errCodes[i].path = files[i].Property.Path;
                        errCodes[i].err_cd = AddChartOneItemSync(files[i].Property.Path, notDispOverView);
                        if (errCodes[i].err_cd != E_VIEW_ERR.SUCCESS)
                        {
                            m_wlog.LogErr($"Failed add chart one item.(cd:{errCodes[i].err_cd}, {errCodes[i].path})");
                        }
                    }
                }
                if (files[i].Property.IsChecked.HasValue == true)
                {
                    if (files[i].Property.IsChecked.Value == false)
                    {
                        errCodes[i].path = files[i].Property.Path;
                        RemoveChartOneItem(files[i].Property.Path);
                        errCodes[i].err_cd = E_VIEW_ERR.SUCCESS;
                    }
                }
            }
            return;
        }
        /// <summary>
        /// Works in two passes. The first pass collects checked files and removes unchecked ones
        /// from the charts. The second loads and calculates the collected files in parallel tasks,
        /// maps task results back to errCodes, trims items past the pair limit and adds the rest
        /// together. Exceptions, including those from the tasks, are logged and rethrown to
        /// UpdateChartData.
        /// </summary>
        private void UpdateChartDataCoreASync(DataPageViewerFile[] files, (E_VIEW_ERR err_cd, string path)[] errCodes, bool notDispOverView)
        {
            try
            {
                List<(string fileName, int index, IDataMeasCsv measCsv)> fileTupleList
                    = new List<(string fileName, int index, IDataMeasCsv measCsv)>();

                for (int i = 0; i < files.Length; i++)
                {
                    if (files[i].Property.IsChecked.HasValue == true)
                    {
                        if (files[i].Property.IsChecked.Value == true)
                        {
                            // The path is recorded first, because the error-code mapping after the
                            // tasks finish matches on it.
                            errCodes[i].path = files[i].Property.Path;
                            // Any measurement data already held by the file entry is passed along
                            // so the task can skip reading the CSV.
                            fileTupleList.Add((files[i].Property.Path, i, (IDataMeasCsv)files[i].Property.MeasCsvData));

                            // The preloaded data is cleared on the list entry once it has been
                            // handed over.
                            files[i].Property.MeasCsvData = null;

                            // Provisional result; it is overwritten with the task's result once
                            // the tasks complete.
                            errCodes[i].err_cd = E_VIEW_ERR.SUCCESS;
                        }
                    }
                    if (files[i].Property.IsChecked.HasValue == true)
                    {
                        if (files[i].Property.IsChecked.Value == false)
                        {
                            errCodes[i].path = files[i].Property.Path;
                            // Unchecked files are removed right away from all charts and from
                            // m_exportDatas.
                            RemoveChartOneItem(files[i].Property.Path);
                            errCodes[i].err_cd = E_VIEW_ERR.SUCCESS;
                        }
                    }
                }

                // With nothing checked, no tasks are created and nothing is added.
                if (fileTupleList.Count > 0)
                {
                    List<DataChartInput> chartInDatas = new List<DataChartInput>();
                    List<Task<E_VIEW_ERR>> tasks = new List<Task<E_VIEW_ERR>>();
                    for (int i = 0; i < fileTupleList.Count; i++)
                    {
                        DataChartInput inputData;
                        string fileName = fileTupleList[i].fileName;
                        // Files already on the comparison chart get no task, and their code stays
                        // SUCCESS. chartInDatas and tasks grow together, so tasks[i] always
                        // belongs to chartInDatas[i].
                        if (FreeChartInfo0.Where(item => item.FileName == fileName).Any() == false)
                        {
                            inputData = new DataChartInput
                            {
                                FileName = fileName,
                                MeasData = fileTupleList[i].measCsv,
                            };
                            chartInDatas.Add(inputData);

                            // fileName and inputData are declared inside the loop, so each lambda
                            // captures its own pair. The task writes only into its own inputData,
                            // not into the shared collections.
                            var task = new Task<E_VIEW_ERR>(() => GetChartOneItem(fileName, inputData));
                            task.Start();
                            tasks.Add(task);
                        }
                    }
                    // タスクの終了を待つ
                    Task.WaitAll(tasks.ToArray());

                    // エラーコード更新
                    for (int i = 0; i < chartInDatas.Count; i++)
                    {
                        // Searches errCodes for the path; only the first matching entry receives
                        // the task result because of the break below.
                        for (int k = 0; k < errCodes.Length; k++)
                        {
                            if (errCodes[k].path == chartInDatas[i].FileName)
                            {
                                // Safe to read after WaitAll. If a task had thrown, WaitAll would
                                // already have thrown an AggregateException to the outer catch.
                                errCodes[k].err_cd = tasks[i].Result;
                                if (errCodes[k].err_cd != E_VIEW_ERR.SUCCESS)
                                {
                                    // エラー値更新
                                    m_wlog.LogErr($"Failed add chart one item.(cd:{errCodes[k].err_cd}, {errCodes[k].path})");
                                    // この要素は追加処理を行わないように null を代入しておく
                                    chartInDatas[i] = null;
                                }
                                // Stops at the first matching path.
                                break;
                            }
                        }
                    }

                    // サンプルの上限超えの振り分け
                    if (TrimExcessPair(chartInDatas, files))
                    {
                        // TrimExcessPair, called just above, nulls items that would exceed the
                        // comparison limit and unchecks their files; the message is shown once if
                        // any item was dropped. The surviving items are then added by
                        // AddChartItems.
                        CMessageBox.ShowErrorMessage("ERR040-003");
                    }

                    // 追加
                    AddChartItems(chartInDatas, notDispOverView);
                }
            }
            catch (Exception e)
            {
                // Rethrown so UpdateChartData marks every file as ERR_INTERNAL.
                m_wlog.LogErr(e);
                throw;
            }
            finally
            {
                
            }
        }

        /// <summary>
        /// グラフデータを除去する(Argument:Chart Index)
        /// </summary>
        /// <param name="files">対象データ配列</param>
        public void RemoveChartData(DataPageViewerFile[] files)
        {
            // Null or empty input is ignored.
            if (files == null || files.Length == 0) { return; }

            for (int i = 0; i < files.Length; i++)
            {
                // Removes each file from every chart and from m_exportDatas, whatever its check
                // state.
                RemoveChartOneItem(files[i].Property.Path);
            }
        }

        /// <summary>
        /// グラフに測定データを追加
        /// </summary>
        /// <param name="fileName">  ファイル名</param>
        /// <param name="notDispOverView">  備考欄の概要表示を表示しない:true</param>
        /// <returns>成功：SUCCESS他エラー</returns>
        private E_VIEW_ERR AddChartOneItemSync(string fileName,bool notDispOverView =false)
        {
            // A file already on the comparison chart counts as success and is not read again.
            if (FreeChartInfo0.Where(item => item.FileName == fileName).Any())
            {
                return E_VIEW_ERR.SUCCESS;
            }

            // CSVファイル読込
            E_MEAS_MODE mode;
            IDataMeasCsv data;
            // Uses the shared m_measCsv; mode comes from the loader here, unlike GetChartOneItem,
            // which takes it from the data header.
            CMeasCsv.E_ERR_CD err_cd = m_measCsv.Load(fileName, out mode, out data);
            if (err_cd != CMeasCsv.E_ERR_CD.SUCCESS)
            {
                m_wlog.LogErr($"Load csv failed.(cd:{err_cd}, {fileName})");
                return E_VIEW_ERR.ERR_LOAD_MEAS_CSV;
            }

            // 計算ロジック部作成
            CCalcPowderParams calc = new CCalcPowderParams(m_log);

            //粉体パラメータ計算
            IDataPowderParams calcData;
            // On calculation failure nothing is added to any collection.
            if (calc.Calculate(mode, data, out calcData) == false)
            {
                m_wlog.LogErr("Failed calculate powder params.");
                return E_VIEW_ERR.ERR_CALC_PARAM;
            }

            // デバッグ時の粉体パラメータダンプ
            DumpPowderParams(calc, fileName, calcData, data);

            // 概要用チャートデータ追加
            if (BasicChartInfo.Count < m_appIni.Viewer_OverViewMaxCount &&
                notDispOverView == false)
            {
                // The overview chart only accepts items while below Viewer_OverViewMaxCount.
                // Unlike AddChartItems, no older entry is evicted, so excess files appear only on
                // the comparison charts.
                BasicChartInfo.Add(new DataChartInput
                {
                    FileName = fileName,
                    MeasMode = mode,
                    MeasData = data,
                    CalcData = calcData
                });
            }

            // 0番目比較用チャートデータ追加
            FreeChartInfo0.Add(new DataChartInput
            {
                FileName = fileName,
                MeasMode = mode,
                MeasData = data,
                CalcData = calcData
            });

            // 1番目比較用チャートデータ追加
            FreeChartInfo1.Add(new DataChartInput
            {
                FileName = fileName,
                MeasMode = mode,
                MeasData = data,
                CalcData = calcData
            });

            // 上書きをしない単純な CSV ファイルのエクスポートを行う為にデータを保存しておく
            if (m_exportDatas.ContainsKey(fileName) == true)
            {
                // Re-adding a file replaces its stored export data instead of throwing on the
                // duplicate key.
                m_exportDatas[fileName] = (data, calcData,mode);
            }
            else
            {
                m_exportDatas.Add(fileName, (data, calcData, mode));
            }

            return E_VIEW_ERR.SUCCESS;
        }

        /// <summary>
        /// Worker body run inside a task. It fills inputData and returns a code, changing none of
        /// the chart collections or m_exportDatas, which AddChartItems later updates in one pass.
        /// </summary>
        private E_VIEW_ERR GetChartOneItem(string fileName, DataChartInput inputData)
        {

            // CSVファイル読込
            E_MEAS_MODE mode;
            IDataMeasCsv data;
            // Data preloaded by the file list is reused; otherwise the CSV is read with a fresh
            // CMeasCsv instance.
            if (inputData.MeasData != null)
            {
                data = inputData.MeasData;
            }
            else
            {
                CMeasCsv measCsv = new CMeasCsv(m_log);
                CMeasCsv.E_ERR_CD err_cd = measCsv.Load(fileName, out  mode, out data);
                if (err_cd != CMeasCsv.E_ERR_CD.SUCCESS)
                {
                    m_wlog.LogErr($"Load csv failed.(cd:{err_cd}, {fileName})");
                    return E_VIEW_ERR.ERR_LOAD_MEAS_CSV;
                }
            }
            // The mode always comes from the data header, replacing any mode returned by Load, so
            // preloaded and freshly loaded data are handled the same way.
            mode = data.Header.MeasDevice.GetMeasMode();
            // 計算ロジック部作成
            CCalcPowderParams calc = new CCalcPowderParams(m_log);

            //粉体パラメータ計算
            IDataPowderParams calcData;
            // On failure, inputData keeps a null CalcData and the caller nulls the item anyway
            // because the code is not SUCCESS.
            if (calc.Calculate(mode, data, out calcData) == false)
            {
                m_wlog.LogErr("Failed calculate powder params.");
                return E_VIEW_ERR.ERR_CALC_PARAM;
            }

            // デバッグ時の粉体パラメータダンプ
            DumpPowderParams(calc, fileName, calcData, data);

            // データセット
            inputData.FileName = fileName;
            // The same header-derived mode used for the calculation is stored for the chart and
            // for export.
            inputData.MeasMode = data.Header.MeasDevice.GetMeasMode();
            inputData.MeasData = data;
            inputData.CalcData = calcData;

            // Success means inputData now holds file name, mode, measurement data and calculated
            // parameters.
            return E_VIEW_ERR.SUCCESS;
        }
        /// <summary>
        /// Adds the items that survived loading and trimming. Null entries mark failures or items
        /// over the limit and are skipped. Every non-null item goes to both comparison charts and
        /// m_exportDatas, while the overview chart keeps at most Viewer_OverViewMaxCount entries.
        /// </summary>
        private void AddChartItems(List<DataChartInput> dataList, bool notDispOverView)
        {
            // Only items with both measurement data and calculated parameters are candidates for
            // the overview chart.
            var addData = dataList.Where(item => item != null && item.MeasData != null && item.CalcData != null).ToList();
            if (addData == null || addData.Count <= 0)
            { return; }

            //  概要表示をしない場合は、概要データをスルー
            if (notDispOverView == false)
            {
                // 概要用チャートデータ一括追加
                // 追加する要素数のほうが大きい場合は、最後の上限数のデータだけ追加する
                foreach (var pick in addData.Skip(addData.Count > m_appIni.Viewer_OverViewMaxCount ? addData.Count - m_appIni.Viewer_OverViewMaxCount : 0).ToList())
                {
                    // Example with a maximum of 5, an overview already holding 3 and 7 new items:
                    // the first 2 new items are skipped. The next 2 fill the chart to 5, and each
                    // of the last 3 evicts the oldest entry, leaving the 5 newest items. A maximum
                    // of 0 skips every item.
                    if (m_appIni.Viewer_OverViewMaxCount <= BasicChartInfo.Count)
                    {
                        // データ上限を超えない様にするため、先頭のデータから削除
                        IDataChartInput top = BasicChartInfo[0];
                        BasicChartInfo.Remove(top);
                    }
                    // Each collection gets its own copy made with the copy constructor rather than
                    // sharing pick.
                    BasicChartInfo.Add(new DataChartInput(pick));
                }
            }

            // 比較用チャートデータ一括追加
            foreach (var pick in dataList)
            {
                // Nulls mark items that failed or were trimmed.
                if (pick == null) { continue; }

                // 0番目比較用チャートデータ追加
                FreeChartInfo0.Add(new DataChartInput(pick));

                // 1番目比較用チャートデータ追加
                FreeChartInfo1.Add(new DataChartInput(pick));

                // 上書きをしない単純な CSV ファイルのエクスポートを行う為にデータを保存しておく
                if (m_exportDatas.ContainsKey(pick.FileName) == true)
                {
                    // Existing export entries are overwritten, matching the behavior of
                    // AddChartOneItemSync.
                    m_exportDatas[pick.FileName] = (pick.MeasData, pick.CalcData, pick.MeasMode);
                }
                else
                {
                    m_exportDatas.Add(pick.FileName, (pick.MeasData, pick.CalcData, pick.MeasMode));
                }
            }
        }
        /// <summary>
        /// グラフから測定データを削除
        /// </summary>
        /// <param name="fileName">  ファイル名</param>
        private void RemoveChartOneItem(string fileName)
        {
            // 概要用チャートデータ削除
            var targetBasic = BasicChartInfo.Where((item) => { return item.FileName == fileName; }).ToList();
            // Matches are collected into a list first, because removing while enumerating the live
            // collection is not allowed.
            foreach (var item in targetBasic)
            {
                BasicChartInfo.Remove(item);
            }

            // 0番目比較用チャートデータ削除
            var targetFree0 = FreeChartInfo0.Where((item) => { return item.FileName == fileName; }).ToList();
            foreach (var item in targetFree0)
            {
                FreeChartInfo0.Remove(item);
            }

            // 1番目比較用チャートデータ削除
            var targetFree1 = FreeChartInfo1.Where((item) => { return item.FileName == fileName; }).ToList();
            foreach (var item in targetFree1)
            {
                FreeChartInfo1.Remove(item);
            }

            // 上書きをしない単純な CSV ファイルのエクスポートを行う為に保存した対象データも消す(無かったら無視する)
            if (m_exportDatas.ContainsKey(fileName) == true)
            {
                // Files without an export entry are ignored.
                m_exportDatas.Remove(fileName);
            }
        }

        /// <summary>
        /// Re-reads and recalculates a file that is already shown, replacing its entries in place.
        /// It does nothing if the file is not on the comparison chart. Load or calculation failures
        /// are logged and leave the old entries untouched.
        /// </summary>
        public void ReUpdateChartOneItem(string fileName)
        {
            if (FreeChartInfo0.Where(item => item.FileName == fileName).Any() == false)
            {return;}

            // CSVファイル読込
            E_MEAS_MODE mode;
            IDataMeasCsv data;
            CMeasCsv measCsv = new CMeasCsv(m_log);
            // Unlike GetChartOneItem, this always reads from disk and keeps the mode the loader
            // returns.
            CMeasCsv.E_ERR_CD err_cd = measCsv.Load(fileName, out mode, out data);
            if (err_cd != CMeasCsv.E_ERR_CD.SUCCESS)
            {
                m_wlog.LogErr($"Load csv failed.(cd:{err_cd}, {fileName})");
                return;
            }
            // 計算ロジック部作成
            CCalcPowderParams calc = new CCalcPowderParams(m_log);

            //粉体パラメータ計算
            IDataPowderParams calcData;
            if (calc.Calculate(mode, data, out calcData) == false)
            {
                m_wlog.LogErr("Failed calculate powder params.");
                return;
            }

            // デバッグ時の粉体パラメータダンプ
            DumpPowderParams(calc, fileName, calcData, data);

            // 概要用チャートデータ追加
            for (int i = 0; i < BasicChartInfo.Count; i++)
            {
                // Only the first match is replaced, and it keeps its position in the overview
                // chart; a file absent from the overview is not added.
                if (BasicChartInfo[i].FileName == fileName)
                {
                    BasicChartInfo[i] = new DataChartInput()
                    {
                        FileName = fileName,
                        MeasMode = mode,
                        MeasData = data,
                        CalcData = calcData
                    };
                    break;
                }
            }

            // 0番目比較用チャートデータ追加
            for (int i = 0; i < FreeChartInfo0.Count; i++)
            {
                // The index found in FreeChartInfo0 is reused for FreeChartInfo1, relying on both
                // collections holding the same files in the same order.
                if (FreeChartInfo0[i].FileName == fileName)
                {
                    FreeChartInfo0[i] = new DataChartInput()
                    {
                        FileName = fileName,
                        MeasMode = mode,
                        MeasData = data,
                        CalcData = calcData
                    };

                    FreeChartInfo1[i] = new DataChartInput()
                    {
                        FileName = fileName,
                        MeasMode = mode,
                        MeasData = data,
                        CalcData = calcData
                    };
                    break;
                }
            }
            // 上書きをしない単純な CSV ファイルのエクスポートを行う為にデータを保存しておく
            if (m_exportDatas.ContainsKey(fileName) == true)
            {
                // Only an existing export entry is updated; no new one is added here.
                m_exportDatas[fileName] = (data, calcData, mode);
            }
        }

        /// <summary>
        /// サンプルと計測モードペアの上限を超えるデータを追加対象から除外する
        /// </summary>
        private bool TrimExcessPair(List<DataChartInput> chartInDatas, DataPageViewerFile[] files)
        {
            // Processes items in list order, so earlier items claim free pair slots first. Any
            // null entry passes because CanAddPair accepts null.
            bool isModify = false;
            // サンプルの上限超えの振り分け
            for (int i = 0; i < chartInDatas.Count; i++)
            {
                // CanAddPair also registers the pair when it accepts it, so later items with the
                // same sample and mode pass even at the limit.
                if (CanAddPair(chartInDatas[i]) == false)
                {
                    // 対象サンプル名のファイル数が上限値を満たす場合にに対してファイルリストのチェックを外す
                    IEnumerable<DataPageViewerFile> matchedFiles =
                        files.Where(item => item.Property.Path == chartInDatas[i].FileName);
                    if (matchedFiles.Any() == true)
                    {
                        // Only the first file entry with this path is unchecked.
                        matchedFiles.First().Property.IsChecked = false;
                    }
                    // Nulling the item keeps it out of AddChartItems.
                    chartInDatas[i] = null;
                    isModify = true;
                }
            }

            // True when at least one item was dropped, which makes the caller show the error
            // message.
            return isModify;
        }

        /// <summary>
        /// サンプルと計測モードペアが登録可能かどうか
        /// </summary>
        private bool CanAddPair(DataChartInput chartInData)
        {
            // Null entries are already excluded elsewhere, so they are not counted against the
            // limit.
            if (chartInData == null)
            {
                // null は登録不可能ではないので true
                return true;
            }

            // サンプル名がCSVに入っていなければ旧バーションのCSVである PowdImpedMeasApp2 のものと考えられるので、
            // その場合は後に続くCSV上のヘッダから推測可能となる為、ここで存在判定可能になるようにしておく
            string sample = GetSampleName(chartInData.FileName, chartInData.MeasData);

            // Example with a limit of 3 and registered pairs (A,M1),(B,M1): (A,M1) is already
            // present, so it returns true. (C,M1) fits because 2 < 3 and is added. A further
            // (D,M1) is refused because 3 <= 3.
            if (m_sampleMeasModePair.Contains((sample, chartInData.MeasMode)) == false)
            {
                // 登録していなければ追加可能判定をする
                // (同じものが登録されていたら、登録不可能にする)
                if (m_appIni.Viewer_CompareViewMaxCount <= m_sampleMeasModePair.Count())
                {
                    // 上限値を超えるなら登録を行わせない ※falseで返る
                    return false;
                }
                // 上限値超えでないなら登録可能の印を付ける
                m_sampleMeasModePair.Add((sample, chartInData.MeasMode));
            }
            return true;
        }

        /// <summary>
        /// 登録可能なサンプルと計測モードペアをサンプルのみにしたリストを、登録済みデータから作成
        /// </summary>
        private void CreateSampleMeasModePairList()
        {
            // Starts from empty so pairs of files removed since the last update no longer count.
            m_sampleMeasModePair.Clear();
            // Distinct on the value tuple compares sample and mode by value, so several files with
            // the same pair count once.
            foreach (var data in m_exportDatas
                .Select(dat => (sample: GetSampleName(dat.Key, dat.Value.Meas), mode: dat.Value.Mode)).Distinct())
            {
                m_sampleMeasModePair.Add((data.sample, data.mode));
            }
        }

        /// <summary>
        /// サンプル名取得。なければ測定データから取得する
        /// </summary>
        private string GetSampleName(string filePath, IDataMeasCsv measData)
        {
            // The name is taken from the file path first; the measurement header is used only when
            // the path gives null or empty.
            string ret = CChartEditData.GetSampleNameFromFilePath(filePath);
            if (string.IsNullOrEmpty(ret) == true)
            {
                // サンプル名がCSVに入っていなければ旧バーションのCSVである PowdImpedMeasApp2 のものと考えられるので、
                // その場合は後に続くCSV上のヘッダから推測可能となる
                ret = measData.Header.Sample.SampleName;
            }
            // measData must be non-null whenever the path yields no name, because the header is
            // read without a check.
            return ret;
        }

        /// <summary>
        /// 結果CSVファイルの同一ファイルの存在チェック
        /// </summary>
        /// <param name="fileName">対象ファイル名</param>
        /// <returns>存在：true</returns>
        public bool CheckSameResultCsvFileExist(string fileName)
        {
            try
            {
                // Any exception from the comparison is logged and rethrown to the caller.
                return m_resCsv.IsSameFile(fileName);
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                throw;
            }
        }
        /// <summary>
        /// 結果データの存在チェック
        /// </summary>
        /// <returns>データ有り：true</returns>
        public bool CheckHasResultData()
        {
            // True as soon as at least one file has stored results.
            if (m_exportDatas == null || m_exportDatas.Count <= 0)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 結果CSVファイルの保存
        /// </summary>
        /// <param name="fileName">対象ファイル名</param>
        /// <returns>成功：true</returns>
        public bool SaveResultCsvFile(string fileName)
        {
            try
            {
                // Nothing is written when no results are stored.
                if (m_exportDatas == null || m_exportDatas.Count <= 0)
                {
                    m_wlog.LogErr("Not export data.");
                    return false;
                }
                //CSVファイル保存を高速化するためにファイルの生成作成日でソートする(測定日時ではなく作成日時でソートすればそれより高速になる)
                List<CResultCsv.DataInput> meas = m_exportDatas
                   .Select(x => new CResultCsv.DataInput()
                   {
                       FileName = x.Key,
                       MeasCsvData = x.Value.Meas,
                       CalcData = x.Value.Params,
                       MeasMode = x.Value.Mode,
                   })
                   .OrderBy(item => !File.Exists(item.FileName) ? DateTime.MaxValue : File.GetCreationTimeUtc(item.FileName)).ToList();

                // Entries are ordered by file creation time, and files that no longer exist sort
                // last through DateTime.MaxValue. A failing save code is logged and reported as
                // false.
                CResultCsv.E_ERR_CD ret = m_resCsv.Save(fileName,meas, true);
                if (ret != CResultCsv.E_ERR_CD.SUCCESS)
                {
                    m_wlog.LogErr($"Failed to save result data.({ret}, {fileName})");
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                // Unlike the other public methods, exceptions here are logged and turned into
                // false instead of being rethrown.
                return false;
            }
        }

        /// <summary>
        /// フォルダ名からぺーじビュアーのフォルダインデックスを取得
        /// </summary>
        /// <param name="folderName">フォルダパス</param>
        /// <returns>＞＝０：フォルダインデックス　：ー１：フォルダ名なし</returns>
        public int GetFolderIndexOfFileList(string folderName)
        {
            // Linear search over the top-level folders for an exact path match; the first match
            // wins, and -1 means none.
            int ret = -1;
            for (int i = 0; i < ViwerData.Files.Child.Count; i++)
            {
                if (ViwerData.Files.Child[i].Property.Path == folderName)
                {
                    ret = i;
                    break;
                }
            }
            return ret;
        }
        /// <summary>
        /// 渡したファイルパス又はフォルダパスを含むファイルリストの他ファイルをソートする
        /// </summary>
        /// <param name="fileOrFolderPaths">対象パス配列</param>
        public void SortFileList(string[] fileOrFolderPaths)
        {
            // Null or empty input does nothing.
            if (fileOrFolderPaths == null || fileOrFolderPaths.Length == 0)
            {
                return;
            }
            foreach (var item in fileOrFolderPaths)
            {
                int folderIndex = -1;
                // A file path is mapped to its parent folder, and a folder path is used as is. A
                // path that is neither is skipped, and the same folder may be sorted more than
                // once.
                if (File.Exists(item) == true)
                {
                    // ファイル名があればフォルダパスに置き換え
                    folderIndex = GetFolderIndexOfFileList(Path.GetDirectoryName(item));
                }
                else if (Directory.Exists(item) == true)
                {
                    folderIndex = GetFolderIndexOfFileList(item);
                }
                if (folderIndex >= 0)
                {
                    // フォルダ名の登録有り
                    SortFileList(folderIndex);
                }
            }
        }
        /// <summary>
        /// 指定フォルダのファイルリストをファイルの作成日時でソートする
        /// </summary>
        /// <param name="folderIndex">フォルダインデックス</param>
        public void SortFileList(int folderIndex)
        {
            // An index at or beyond the folder count is ignored.
            if (ViwerData.Files.Child == null || ViwerData.Files.Child.Count <= folderIndex)
            { return; }
            // 高速化のために測定結果のファイルの日付ではなく作成日付でおおざっぱソートし重いデータのロード処理を高速にする
            List<DataHierarchy<DataPageViewerFileProperty>> newOrder = ViwerData.Files.Child[folderIndex].Child
                .OrderBy(item => File.GetCreationTimeUtc(item.Property.Path)).ToList();

            // The existing Child collection is cleared and refilled in the new order rather than
            // replaced, so anything bound to that collection instance keeps it.
            ViwerData.Files.Child[folderIndex].Child.Clear();
            foreach (var item in newOrder)
            {
                ViwerData.Files.Child[folderIndex].Child.Add(item);
            }
        }

        /// <summary>
        /// 粉体計算パラメータのダンプ
        /// </summary>
        private void DumpPowderParams(CCalcPowderParams calcPowder, string fileName, IDataPowderParams calcData, IDataMeasCsv csvData)
        {
            // Dumping is optional debug output; failures are logged and never reach the chart
            // update.
            try
            {
                // Relese時、「ダンプファイル出力動作」が有効でない時は行わない
                if (m_managerInfo.Other.Debug.DebugFunction != E_DEBUG_FUNCTION.FUNC_CSVDUMP ||
                    m_appIni.Debug_DumpAllPointPowderParams <= 0)
                {
                    // Dumps only when the CSV dump debug function is selected and
                    // Debug_DumpAllPointPowderParams is positive.
                    return;
                }
                // Serialized because GetChartOneItem can call this from several tasks at once.
                lock (m_lock)
                {
                    // 粉体計算パラメータをダンプする
                    calcPowder.Dump(fileName, calcData, csvData);
                }
            }
            catch (Exception e)
            {
                // Errors are swallowed after logging.
                m_wlog.LogErr(e);
            }
        }

        #endregion
    }
}

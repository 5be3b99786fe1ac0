/*
 * Shows impedance measurement files as scatter series in an OxyPlot-based chart control, one group
 * of series per file name. Once SetEvents hooks the InputDatas collection, its Add, Remove,
 * Replace and Reset changes drive Add, Delete, Update and a full clear. Those methods build a
 * ChartInfo for the file's measurement mode and register its series with the base plot: Rs against
 * X with frequency for AC sweep, or sample index against a computed parameter for AC continuous
 * and DC. The files shown together must share one mode; a mismatch blanks the chart with ERROR
 * status until deletions leave a single mode, after which UpdateCanDraw rebuilds every file in its
 * stored order. m_seriIdTbl maps each file name to its display order, series id and data, while
 * the static SeriesFreqTbl and SeriesTitleTbl, shared by every instance, follow the base plot's
 * series adds, removals and clears.
 */
using DS.Helper;
using DS.LogSpace;
using DS.Tools;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PowdImpedMeasApp
{
    // チャート部
    internal partial class ChartBasic : SimpleScatterPlot, IChartCommon
    {
        #region フィールド
        /// <summary>
        /// Null until SetLogger runs, then the runtime type name, passed to the log wrapper and to
        /// the raw logger.
        /// </summary>
        private string LOG_MOD_NAME;
        /// <summary>
        /// m_log is only assigned in SetLogger, and m_wlog stays null until that succeeds, which is
        /// why every error path calls it with ?. and logs nothing before the logger is set.
        /// </summary>
        private ILocalLog m_log;
        /// <summary>
        /// ログ出力管理クラス
        /// </summary>
        private CLocalLogWrapper m_wlog;

        /// <summary>
        /// 描画情報
        /// </summary>
        private ChartInfo m_chartInfo;

        /// <summary>
        /// チャート要素識別番号のカレント値
        /// </summary>
        private int m_curSeriId;

        /// <summary>
        /// ファイルの表示順
        /// </summary>
        private UInt32 m_fileOrder;

        /// <summary>
        /// チャートの表示モード
        /// </summary>
        private E_MEAS_MODE m_mode;
        #endregion

        #region 依存プロパティ
        /// <summary>
        /// 入力データ
        /// </summary>
        public static readonly DependencyProperty InputDatasProperty = DependencyProperty.Register(nameof(InputDatas), typeof(ObservableCollection<IDataChartInput>), typeof(ChartBasic), new PropertyMetadata(new ObservableCollection<IDataChartInput>()));
        /// <summary>
        /// 入力データ
        /// </summary>
        public ObservableCollection<IDataChartInput> InputDatas
        {
            get
            {
                // Unless a caller sets InputDatas, this returns the metadata default collection,
                // which WPF shares among every ChartBasic instance that never assigns its own.
                return (ObservableCollection<IDataChartInput>)GetValue(InputDatasProperty);
            }
            set
            {
                // Assigning a new collection does not move the CollectionChanged handler;
                // SetEvents subscribes to whichever collection is current, so call it again after
                // replacing InputDatas.
                SetValue(InputDatasProperty, value);
            }
        }
        #endregion

        #region 静的プロパティ
        /// <summary>
        /// 散布図の測定周波数一覧
        /// </summary>
        public static Dictionary<Series, List<double>> SeriesFreqTbl = new Dictionary<Series, List<double>>();

        /// <summary>
        /// 散布図のタイトル一覧
        /// </summary>
        public static Dictionary<Series, string> SeriesTitleTbl = new Dictionary<Series, string>();
        #endregion

        #region 定数
        /// <summary>
        /// チャート表示設定(交流掃引)の表示項目
        /// </summary>
        private readonly List<E_POWDER_PARAM> DispParamY_CONT = new List<E_POWDER_PARAM>() { E_POWDER_PARAM.RP };

        /// <summary>
        /// チャート表示設定(直流)の表示項目
        /// </summary>
        private readonly List<E_POWDER_PARAM> DispParamY_DC = new List<E_POWDER_PARAM>() { E_POWDER_PARAM.RS_RDC };
        #endregion

        #region メンバ変数
        /// <summary>
        /// データ管理テーブル(Key:ファイル名, Value:tuple< ファイルの表示順, 描画グラフID, データ>)
        /// </summary>
        private Dictionary<string, (UInt32, int, IDataChartInput)> m_seriIdTbl = new Dictionary<string, (UInt32, int, IDataChartInput)>();

        /// <summary>
        /// 経過時間算出用ストップウォッチ(テスト用)
        /// </summary>
        private CMeasTime m_mt = new CMeasTime(nameof(ChartBasic), 0);
        #endregion
        #region 公開メソッド


        public ChartBasic()
        {
            InitializeComponent();
            // The chart starts empty; Status changes only through Add, Delete, UpdateCanDraw and a
            // Reset of InputDatas.
            Status = E_CHART_STAT.NO_DATA;
        }

        protected override void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception from the base load handler is logged and swallowed here, unlike
                // the other handlers in this class, which rethrow.
                base.UserControl_Loaded(sender, e);
            }
            catch (Exception ex)
            {
                m_wlog?.LogErr(ex);
            }

        }

        /// <summary>
        /// コレクション変更時
        /// </summary>
        private void InputDatas_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Move actions and any other action fall to default and are ignored, so reordering
                // InputDatas does not reorder the legend.
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        if (e.NewItems != null)
                        {
                            foreach (var item in e.NewItems)
                            {
                                var newItem = item as IDataChartInput;
                                if (newItem != null)
                                {
                                    // Each item is keyed by its FileName, so two items with the
                                    // same FileName make Add throw on the duplicate dictionary
                                    // key.
                                    Add(newItem.FileName, newItem);
                                }
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        if (e.OldItems != null)
                        {
                            foreach (var item in e.OldItems)
                            {
                                var oldItem = item as IDataChartInput;
                                if (oldItem != null)
                                {
                                    Delete(oldItem.FileName);
                                }
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        // Only NewItems are read; the replaced item is never deleted first, so
                        // Update must find the file name already present or the change is dropped.
                        if (e.NewItems != null)
                        {
                            foreach (var item in e.NewItems)
                            {
                                var newItem = item as IDataChartInput;
                                if (newItem != null)
                                {
                                    Update(newItem.FileName, newItem);
                                }
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        // Reset blanks the chart and forgets every file, but m_curSeriId keeps
                        // counting, so ids issued after a reset never repeat earlier ones.
                        ClearDispChart();
                        m_seriIdTbl.Clear();
                        m_fileOrder = 0;
                        Status = E_CHART_STAT.NO_DATA;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                m_wlog?.LogErr(ex);
                // Rethrown after logging so the code that changed the collection sees the failure.
                throw;
            }
        }

        /// <summary>
        /// DLL専用のログ出力メソッドを登録する
        /// </summary>
        /// <param name="log">ログ出力オブジェクト</param>
        public override void SetLogger(ILocalLog log)
        {
            // The base logger is registered first, so the base class can log even if creating the
            // wrapper below fails.
            base.SetLogger(log);

            LOG_MOD_NAME = this.GetType().Name;
            m_log = log;

            try
            {
                m_wlog = new CLocalLogWrapper(LOG_MOD_NAME, new E_LOG_ID[] { E_LOG_ID.APP });
            }
            catch (Exception ex)
            {
                // The wrapper could not be created, so the raw log passed in is the only way to
                // record the error before rethrowing.
                log.Err(LOG_MOD_NAME, ex);
                throw;
            }
        }

        /// <summary>
        /// イベントを設定する
        /// </summary>
        public void SetEvents()
        {
            // Removing before adding keeps exactly one subscription however many times SetEvents
            // is called on the same collection.
            InputDatas.CollectionChanged -= InputDatas_CollectionChanged;
            InputDatas.CollectionChanged += InputDatas_CollectionChanged;
        }

        /// <summary>
        /// データを追加する
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="inputData">入力データ</param>
        /// <param name="isUpdateChart">プロットエリアを更新するか</param>
        public void Add(string fileName, IDataChartInput inputData, bool isUpdateChart = false)
        {
            try
            {
                // The id is taken and the counter advanced before the input is checked, so a
                // rejected input still uses up one id.
                int seriId = m_curSeriId;
                m_curSeriId++;

                // MeasData and CalcData are both needed later: the mode-specific builders read
                // points from the first and computed Y arrays from the second.
                if (inputData == null || inputData.MeasData == null || inputData.CalcData == null)
                {
                    throw new NullReferenceException("inputData is Null.");
                }

                // チャート表示可能かを判定し、前回と測定モードが変わった場合はチャートをクリアする
                if (CheckMeasMode(inputData.MeasMode))
                {
                    // CheckMeasMode compares the new file only against files already in
                    // m_seriIdTbl, since this file is not added until below.
                    Status = E_CHART_STAT.NORMAL;
                    AddChartData(inputData, fileName, seriId, isUpdateChart); // 描画設定に測定データを追加する
                }
                else
                {
                    // On a mode mismatch the whole chart is dropped, but the file is still
                    // recorded below so UpdateCanDraw can draw it again once the conflicting files
                    // are deleted.
                    ClearDispChart();
                    Status = E_CHART_STAT.ERROR;
                }
                // Dictionary.Add throws ArgumentException for a file name that is already present;
                // the exception is logged and rethrown by the catch below.
                m_seriIdTbl.Add(fileName, (m_fileOrder, seriId, inputData));
                // The file's display order is the counter value before this increment, so files
                // added one after another get 0, 1, 2 and so on.
                IncrementFileOrder();
            }
            catch (Exception ex)
            {
                m_wlog?.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// データを削除する
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        public void Delete(string fileName)
        {
            try
            {
                DeleteChartData(fileName);
                // Deleting may remove the last file with a conflicting mode, so UpdateCanDraw then
                // checks whether an ERROR chart can be drawn again.
                UpdateCanDraw();
            }
            catch (Exception ex)
            {
                m_wlog?.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// データを更新する
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="inputData">入力データ</param>
        /// <param name="isUpdateChart">プロットエリアを更新するか</param>
        public void Update(string fileName, IDataChartInput inputData, bool isUpdateChart = false)
        {
            try
            {
                int seriId = GetSeriId(fileName);
                // A file name that was never added is ignored without error.
                if (seriId < 0)
                {
                    return;
                }

                if (inputData == null || inputData.MeasData == null || inputData.CalcData == null)
                {
                    throw new NullReferenceException("inputData is Null.");
                }

                int serialNo = -1;
                // Only AC sweep updates change the chart; updates for other modes leave both the
                // chart and the stored data in m_seriIdTbl as they were.
                if (inputData.MeasMode == E_MEAS_MODE.AC_SWEEP)
                {
                    var name = CChartEditData.GetLegendTitleFromFileName(fileName);
                    // Only the single DC resistance point series of the file is replaced or
                    // removed; the sweep points themselves are not rebuilt.
                    serialNo = ReplaceRSweep(ref m_chartInfo, inputData, name, seriId);
                    if (0 <= serialNo)
                    {
                        // The entry keeps its original display order; only the stored data is
                        // swapped for the new input.
                        m_seriIdTbl[fileName] = (m_seriIdTbl[fileName].Item1,
                                                   seriId,
                                                   inputData);
                        // Runs only when ReplaceRSweep found or created a series, so a sweep with
                        // no R point before and none now changes nothing.
                        ModifySeries(serialNo, isUpdateChart); // 変更対象のチャート要素情報を削除して、新しいチャート要素情報を追加する
                    }
                }
            }
            catch (Exception ex)
            {
                m_wlog?.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// 散布図グラフを描画する
        /// </summary>
        /// <param name="seri">散布図グラフ情報</param>
        /// <param name="isUpdateChart">プロットエリアを更新するか</param>
        protected override void AddSeries(ChartViewSeries seri, bool isUpdateChart)
        {
            try
            {
                // The base registers the new scatters first, so m_registSeries already holds them
                // when the queries below run.
                base.AddSeries(seri, isUpdateChart);
                if (0 < seri.MeasItems.Count)
                {
                    // items is a lazy query, so each foreach below scans m_registSeries again;
                    // both loops see the same entries because the collection is not changed
                    // between them.
                    var items = m_registSeries.Where(info => info.Item2 == seri.SeriesId);
                    foreach (var item in items) // データ追加
                    {
                        // DCモードのprbは周波数情報なしのため、ヌルと空は退避させない。
                        if (item.Item5 != null && 0 < item.Item5.Count && !Double.IsNaN(item.Item5[0]) && !SeriesFreqTbl.ContainsKey(item.Item3))
                        {
                            // The first scatter stored wins: a series already in the table keeps
                            // its frequencies, and a list that is empty or starts with NaN is
                            // never stored.
                            SeriesFreqTbl.Add(item.Item3, item.Item5);
                        }
                    }
                    foreach (var item in items) // Uチャート作成時に、AまたはTがまだ存在していない時のためにタイトルの退避
                    {
                        // For an untitled scatter, such as the R point registered with an empty
                        // title, the title of the first titled scatter with the same series id is
                        // stored; if none has a title, nothing is stored.
                        if (String.IsNullOrEmpty(item.Item3.Title) && !SeriesTitleTbl.ContainsKey(item.Item3))
                        {
                            string title = "";
                            var scatters = m_registSeries.Where(info => info.Item2 == seri.SeriesId && !String.IsNullOrEmpty(info.Item3.Title)).Select(info => info.Item3);
                            if (scatters.Any())
                            {
                                var titledScatter = scatters.ToArray().First();
                                if (titledScatter != null)
                                {
                                    title = titledScatter.Title;
                                }
                                SeriesTitleTbl.Add(item.Item3, title);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_wlog?.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// 指定のシリーズを削除する
        /// </summary>
        /// <param name="seriId">描画グラフID</param>
        /// <param name="isUpdateChart">プロットエリアを更新するか</param>
        protected override void RemoveSeries(int seriId, bool isUpdateChart)
        {
            try
            {
                // The scatters are collected before the base call removes them from
                // m_registSeries; queried afterwards, the list would be empty and the static
                // tables would keep stale entries.
                List<ScatterSeries> items = m_registSeries.Where(item => item.Item2 == seriId).Select(item => item.Item3).ToList();
                base.RemoveSeries(seriId, isUpdateChart);

                // Uチャート用のデータテーブルの削除
                foreach (var item in items)
                {
                    // ContainsKey is checked first, so scatters that were never stored, such as
                    // those from a DC file without frequencies, are skipped.
                    if (SeriesFreqTbl.ContainsKey(item))
                    {
                        SeriesFreqTbl.Remove(item);
                    }
                    if (SeriesTitleTbl.ContainsKey(item))
                    {
                        SeriesTitleTbl.Remove(item);
                    }
                }
            }
            catch (Exception ex)
            {
                m_wlog?.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// 指定のシリアル番号のシリーズを削除する
        /// </summary>
        /// <param name="serialNo">シリアル番号</param>
        /// <param name="isUpdateChart">プロットエリアを更新するか</param>
        protected override void RemoveSeriesBySerialNo(int serialNo, bool isUpdateChart)
        {
            try
            {
                // Same cleanup as RemoveSeries, but matching on the serial number in the first
                // tuple item rather than the series id.
                List<ScatterSeries> items = m_registSeries.Where(item => item.Item1 == serialNo).Select(item => item.Item3).ToList();
                base.RemoveSeriesBySerialNo(serialNo, isUpdateChart);

                // Uチャート用のデータテーブルの削除
                foreach (var item in items)
                {
                    if (SeriesFreqTbl.ContainsKey(item))
                    {
                        SeriesFreqTbl.Remove(item);
                    }
                    if (SeriesTitleTbl.ContainsKey(item))
                    {
                        SeriesTitleTbl.Remove(item);
                    }
                }
            }
            catch (Exception ex)
            {
                m_wlog?.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// 表示用チャートのクリア
        /// </summary>
        protected override void Clear()
        {
            // base.Clear runs outside the try, so its exceptions reach the caller without being
            // logged here.
            base.Clear();
            try
            {
                // These tables are static, so clearing one chart empties them for every ChartBasic
                // instance.
                SeriesFreqTbl.Clear();
                SeriesTitleTbl.Clear();
            }
            catch (Exception ex)
            {
                m_wlog?.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// 指定ファイル名の測定データを削除する
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        private void DeleteChartData(string fileName)
        {
            // The file may be absent, for example when data that was never stored is deleted, and
            // then nothing changes.
            if (!m_seriIdTbl.ContainsKey(fileName))
            {
                // 未保存のデータから削除ボタンが押して削除した時の対策
                return;
            }

            int seriId = m_seriIdTbl[fileName].Item2;
            // false defers the redraw; UpdateCanDraw or a later update refreshes the plot area.
            RemoveSeries(seriId, false);

            if (m_chartInfo != null)
            {
                // The series are also dropped from m_chartInfo so a later rebuild or redraw does
                // not bring the deleted file back.
                m_chartInfo.Series.RemoveAll(seri => seri.SeriesId == seriId);
            }

            m_seriIdTbl.Remove(fileName);

            // When no files remain, the ChartInfo is discarded so the next Add builds a new one
            // for its own measurement mode.
            if (m_seriIdTbl.Count <= 0)
            {
                Status = E_CHART_STAT.NO_DATA;
                ClearDispChart();
            }
        }

        /// <summary>
        /// 描画可能かを判定して描画を更新する
        /// </summary>
        private void UpdateCanDraw()
        {
            // Only an ERROR chart needs rebuilding; in NORMAL or NO_DATA the remaining series are
            // already correct.
            if (Status != E_CHART_STAT.ERROR)
            {
                return;
            }
            if (m_seriIdTbl.Count <= 0)
            {
                return;
            }
            // CheckMeasMode compares every remaining file with this mode, so it passes only when
            // all share it. Example: a sweep file A and a DC file B give ERROR, and deleting B
            // leaves only sweep files, so drawing resumes.
            var mode = m_seriIdTbl.Values.First().Item3.MeasMode;
            if (CheckMeasMode(mode))
            {
                Status = E_CHART_STAT.NORMAL;
                // m_chartInfo is null after the earlier clear, so the first AddChartData here
                // creates a new ChartInfo; sorting by display order restores the original legend
                // order.
                foreach (var item in m_seriIdTbl.OrderBy(item => item.Value.Item1))
                {
                    AddChartData(item.Value.Item3, item.Key, item.Value.Item2, false); // 描画設定に測定データを追加する
                }
                UpdateDispChart(null, true, false, true, true);
            }
            // m_mode is overwritten even when the modes still conflict, making it follow the first
            // remaining file.
            m_mode = mode;
        }
        #endregion

        #region プロットエリア(散布図)描画
        /// <summary>
        /// 散布図描画情報にデータを追加する
        /// </summary>
        /// <param name="inputData">追加対象情報</param>
        /// <param name="fileName">ファイル名</param>
        /// <param name="seriId">描画グラフID</param>
        /// <param name="isUpdateChart">プロットエリアを更新するか</param>
        private void AddChartData(IDataChartInput inputData, string fileName, int seriId, bool isUpdateChart)
        {
            // A null m_chartInfo is passed by ref so the mode-specific builder can create it and
            // store it back into the field.
            var name = CChartEditData.GetLegendTitleFromFileName(fileName);
            switch (inputData.MeasMode)
            {
                case E_MEAS_MODE.AC_SWEEP:
                    AddSeriSweep(ref m_chartInfo, inputData, name, seriId);
                    break;
                case E_MEAS_MODE.AC_CONT:
                    AddSeriCont(ref m_chartInfo, inputData, name, seriId);
                    break;
                case E_MEAS_MODE.DC:
                    AddSeriDc(ref m_chartInfo, inputData, name, seriId);
                    break;
                default:
                    break;
            }
            // The unknown-mode default case adds no points, yet Data is still assigned and
            // AddSeries still runs for this id.
            Data = m_chartInfo;
            AddSeries(seriId, false); // 初回に呼び出されたチャートが、Dragで再描画した時に複数追加されていた為、追加を最後に実行することにした。Drag中に、この処理が呼ばれないことを確認済。
            if (isUpdateChart)
            {
                UpdateDispChart(null, true, false, true, true);
            }

        }

        /// <summary>
        /// チャートの表示をクリアする
        /// </summary>
        private void ClearDispChart()
        {
            // Both are nulled so the next builder call creates a new ChartInfo with the axes and
            // fit delegates of its mode.
            Data = m_chartInfo = null;
            // This calls the override in this class, so the static frequency and title tables are
            // emptied along with the base plot.
            Clear();
        }

        /// <summary>
        /// チャート表示可能かを判定する
        /// </summary>
        /// <param name="mode">測定モード</param>
        /// <returns>判定結果(true:同じかデータ無し、false:異なる)</returns>
        private bool CheckMeasMode(E_MEAS_MODE mode)
        {
            // With no files loaded, any mode is accepted and recorded as the current one.
            if (m_seriIdTbl.Count <= 0)
            {
                m_mode = mode;
                return true; // データが空なら、常に表示可能
            }
            // A single file with a different mode rejects the new one, and m_mode is left as it
            // was.
            if (m_seriIdTbl.Where(item => item.Value.Item3.MeasMode != mode).Any())
            {
                return false;
            }
            m_mode = mode;
            return true;
        }

        /// <summary>
        /// 指定ファイル名が格納されている描画グラフIDを取得する
        /// </summary>
        /// <param name="fileName">指定するファイル名</param>
        /// <returns>指定ファイルの描画グラフID。未検出は-1を返す</returns>
        private int GetSeriId(string fileName)
        {
            // Dictionary keys are unique, so at most one id matches; -1 tells Update that the file
            // is unknown.
            var items = m_seriIdTbl.Where(item => item.Key == fileName).Select(item => item.Value.Item2);

            if (items.Any())
            {
                return items.First();
            }
            return -1;
        }

        /// <summary>
        /// 散布図描画情報に交流掃引データを追加する
        /// </summary>
        /// <param name="chartInfo">散布図描画情報</param>
        /// <param name="inputData">追加対象情報</param>
        /// <param name="name">表示系列名</param>
        /// <param name="seriId">描画グラフID</param>
        private void AddSeriSweep(ref ChartInfo chartInfo, IDataChartInput inputData, string name, int seriId)
        {
            IDataMeasCsv measData = inputData.MeasData;
            // The ChartInfo is created even when the cast below fails, so the caller always gets a
            // non-null ChartInfo back.
            if (chartInfo == null)
            {
                chartInfo = CreateChartInfoSweep(); // 表示項目が未生成なら生成する
            }
            var meas = measData as DataMeasCsvSweep;
            if (meas == null)
            {
                return;
            }
            List<XYPoint> points = new List<XYPoint>();
            foreach (var record in meas.Records)
            {
                var item = record as DataMeasCsvDataSweep;
                if (item != null)
                {
                    XYPoint point = new XYPoint();
                    // A record is plotted only if its status is a defined enum value that maps to
                    // SUCCESS; others are skipped, so the series may have fewer points than
                    // records.
                    if (Enum.IsDefined(typeof(E_MEAS_VAL_ERR_LCR), item.Data.Status))
                    {
                        E_MEAS_VAL_ERR_LCR status = (E_MEAS_VAL_ERR_LCR)item.Data.Status;
                        if (CDevStatMgr.GetStatus(status) == E_STATUS.SUCCESS)
                        {
                            // X is Rs and Y is X, matching the single axis candidates of
                            // CreateChartInfoSweep; the frequency goes to the optional value
                            // labelled Freq.
                            point.X.ElementData.Add(item.Data.Rs.D);
                            point.Y.ElementData.Add(item.Data.X.D);
                            point.OptValue = item.Data.Freq.D;
                            points.Add(point);
                        }
                    }
                }
            }

            RegistViewSeries(chartInfo, name, points, seriId, E_MEAS_MODE.AC_SWEEP); // 散布図描画情報に測定データを登録する

            double x0Rs = meas.Footer.Common.R;
            // A footer R different from the DCR default value adds a separate untitled one-point
            // series at (R, 0) on the real axis. It shares the file's series id, so it is removed
            // along with the file and can be found by ReplaceRSweep.
            if (CDCRWrapper.GetDcrDefaultValue() != x0Rs)
            {
                List<XYPoint> pointsR = new List<XYPoint>();
                XYPoint pointR = new XYPoint();
                pointR.X.ElementData.Add(x0Rs);
                pointR.Y.ElementData.Add(0);
                pointsR.Add(pointR);
                RegistViewSeries(chartInfo, "", pointsR, seriId, E_MEAS_MODE.AC_SWEEP);

            }
        }

        /// <summary>
        /// 散布図描画情報に交流連続データを追加する
        /// </summary>
        /// <param name="chartInfo">散布図描画情報</param>
        /// <param name="inputData">追加対象情報</param>
        /// <param name="name">表示系列名</param>
        /// <param name="seriId">描画グラフID</param>
        private void AddSeriCont(ref ChartInfo chartInfo, IDataChartInput inputData, string name, int seriId)
        {
            IDataMeasCsv measData = inputData.MeasData;
            IDataPowderParams powderData = inputData.CalcData;
            if (chartInfo == null)
            {
                chartInfo = CreateChartInfoCont(); // 表示項目が未生成なら生成する
            }

            var meas = measData as DataMeasCsvCont;
            if (meas == null)
            {
                return;
            }

            // One array per entry of DispParamY_CONT, in the same order as the Y axis candidates
            // built in CreateChartInfoCont, so Y element k matches axis index k.
            List<double[]> yValueArrays = new List<double[]>();
            foreach (E_POWDER_PARAM param in DispParamY_CONT)
            {
                yValueArrays.Add(powderData.GetDataArray(param));
            }

            List<XYPoint> points = new List<XYPoint>();
            for (int i = 0; i < meas.Records.Count; i++)
            {
                var item = meas.Records[i] as DataMeasCsvDataCont;
                if (item != null)
                {
                    XYPoint point = new XYPoint();
                    if (Enum.IsDefined(typeof(E_MEAS_VAL_ERR_LCR), item.Data.Status))
                    {
                        E_MEAS_VAL_ERR_LCR status = (E_MEAS_VAL_ERR_LCR)item.Data.Status;
                        if (CDevStatMgr.GetStatus(status) == E_STATUS.SUCCESS)
                        {
                            // X is the record index, skipped records included, so gaps remain
                            // visible. Example: five records where record 2 fails give X values 0,
                            // 1, 3, 4.
                            point.X.ElementData.Add(i);
                            foreach (var datas in yValueArrays)
                            {
                                // A computed array shorter than the record list gives NaN for the
                                // missing values instead of an index error.
                                if (i < datas.Length)
                                {
                                    point.Y.ElementData.Add(datas[i]);
                                }
                                else
                                {
                                    point.Y.ElementData.Add(Double.NaN);
                                }
                            }
                            point.OptValue = item.Data.Freq.D;
                            points.Add(point);
                        }
                    }
                }
            }

            RegistViewSeries(chartInfo, name, points, seriId, E_MEAS_MODE.AC_CONT); // 散布図描画情報に測定データを登録する
        }

        /// <summary>
        /// 散布図描画情報に直流データを追加する
        /// </summary>
        /// <param name="chartInfo">散布図描画情報</param>
        /// <param name="inputData">追加対象情報</param>
        /// <param name="name">表示系列名</param>
        /// <param name="seriId">描画グラフID</param>
        private void AddSeriDc(ref ChartInfo chartInfo, IDataChartInput inputData, string name, int seriId)
        {
            IDataMeasCsv measData = inputData.MeasData;
            IDataPowderParams powderData = inputData.CalcData;
            if (chartInfo == null)
            {
                chartInfo = CreateChartInfoDc(); // 表示項目が未生成なら生成する
            }

            var meas = measData as DataMeasCsvDc;
            if (meas == null)
            {
                return;
            }

            List<double[]> yValueArrays = new List<double[]>();
            foreach (E_POWDER_PARAM param in DispParamY_DC)
            {
                yValueArrays.Add(powderData.GetDataArray(param));
            }

            List<XYPoint> points = new List<XYPoint>();
            for (int i = 0; i < meas.Records.Count; i++)
            {
                var item = meas.Records[i] as DataMeasCsvDataDc;
                if (item != null)
                {
                    XYPoint point = new XYPoint();
                    // DC records are checked against E_MEAS_VAL_ERR_RM rather than the LCR status
                    // enum, and no frequency is attached to their points.
                    if (Enum.IsDefined(typeof(E_MEAS_VAL_ERR_RM), item.Data.Status))
                    {
                        E_MEAS_VAL_ERR_RM status = (E_MEAS_VAL_ERR_RM)item.Data.Status;
                        if (CDevStatMgr.GetStatus(status) == E_STATUS.SUCCESS)
                        {
                            // As in AC continuous mode, X is the record index, including skipped
                            // records, and Y comes from the DispParamY_DC arrays, with NaN past
                            // their end.
                            point.X.ElementData.Add(i);
                            foreach (var datas in yValueArrays)
                            {
                                if (i < datas.Length)
                                {
                                    point.Y.ElementData.Add(datas[i]);
                                }
                                else
                                {
                                    point.Y.ElementData.Add(Double.NaN);
                                }
                            }
                            points.Add(point);
                        }
                    }
                }
            }

            RegistViewSeries(chartInfo, name, points, seriId, E_MEAS_MODE.DC); // 散布図描画情報に測定データを登録する
        }

        /// <summary>
        /// ファイルの表示順を更新する
        /// </summary>
        private void IncrementFileOrder()
        {
            // In C#'s default unchecked arithmetic, incrementing past UInt32.MaxValue wraps to 0,
            // which the check below detects.
            m_fileOrder++;
            if (m_fileOrder <= 0 && 0 < m_seriIdTbl.Count)
            {
                // After a wrap, the entries are renumbered from 0 in their current order. Example:
                // orders 5, MaxValue-1 and MaxValue become 0, 1 and 2, and m_fileOrder ends at 3.
                foreach(var fname in m_seriIdTbl.OrderBy(info => info.Value.Item1).Select(info => info.Key).ToArray())
                {
                    var val = m_seriIdTbl[fname];
                    m_seriIdTbl[fname] = (m_fileOrder++, val.Item2, val.Item3);
                }
            }
        }

        /// <summary>
        /// 散布図描画情報の交流掃引データのR点を置き換える。
        /// </summary>
        /// <param name="chartInfo">散布図描画情報</param>
        /// <param name="inputData">更新対象情報</param>
        /// <param name="name">表示系列名</param>
        /// <param name="seriId">描画グラフID</param>
        /// <returns>対象のシリアル番号。未検出は-1を返す</returns>
        private int ReplaceRSweep(ref ChartInfo chartInfo, IDataChartInput inputData, string name, int seriId)
        {
            IDataMeasCsv measData = inputData.MeasData;
            if (chartInfo == null)
            {
                chartInfo = CreateChartInfoSweep(); // 表示項目が未生成なら生成する
            }
            var meas = measData as DataMeasCsvSweep;
            if (meas == null)
            {
                return -1;
            }

            ChartViewSeries newSeri = null;
            // The new footer R decides the result: a non-default value replaces or adds the R
            // point series, while the default value removes it. -1 means there was nothing to
            // remove or the input was not sweep data.
            double xRs = meas.Footer.Common.R;
            int serialNo = -1;
            if (CDCRWrapper.GetDcrDefaultValue() != xRs)
            {
                List<XYPoint> pointsR = new List<XYPoint>();
                XYPoint pointR = new XYPoint();
                pointR.X.ElementData.Add(xRs);
                pointR.Y.ElementData.Add(0);
                pointsR.Add(pointR);
                newSeri = new ChartViewSeries("", pointsR, 0, seriId, E_MEAS_MODE.AC_SWEEP);
                serialNo = ReplaceSeri(chartInfo, newSeri);
            }
            else
            {
                serialNo = DeleteSeri(chartInfo, "", seriId);
            }
            return serialNo;
        }

        /// <summary>
        /// リストから、指定の情報を削除し、新しい情報を追加する。
        /// </summary>
        /// <param name="chartInfo">散布図描画情報</param>
        /// <param name="newSeri">新しい描画系列</param>
        /// <returns>対象のシリアル番号</returns>
        private int ReplaceSeri(ChartInfo chartInfo, ChartViewSeries newSeri)
        {
            // A series matches on both title and series id, so the empty title here picks out this
            // file's R point and not another file's.
            bool registed = false;
            int serialNo = -1;
            for (int i = 0; i < chartInfo.Series.Count; i++)
            {
                if (chartInfo.Series[i].Title == newSeri.Title &&
                         chartInfo.Series[i].SeriesId == newSeri.SeriesId)
                {
                    // Keeping the old serial number lets ModifySeries find and swap the plotted
                    // series that belongs to this entry.
                    serialNo = newSeri.SerialNo = chartInfo.Series[i].SerialNo; // シリアルナンバーを引き継ぐ
                    chartInfo.Series[i] = newSeri;
                    registed = true;
                    break;
                }
            }
            if (!registed)
            {
                // If the file had no R point before, the series is registered as new, and
                // RegistViewSeries returns the serial number it was given.
                serialNo = RegistViewSeries(chartInfo,
                    newSeri.Title, newSeri.MeasItems, newSeri.SeriesId, newSeri.MeasMode);
            }
            return serialNo;
        }

        /// <summary>
        /// 散布図描画設定から、指定の情報を削除する。
        /// </summary>
        /// <param name="chartInfo">散布図描画情報</param>
        /// <param name="title">表示系列名</param>
        /// <param name="seriId">描画グラフID</param>
        /// <returns>削除したシリアル番号。未検出は-1を返す</returns>
        private int DeleteSeri(ChartInfo chartInfo, string title, int seriId)
        {
            // Only the first match is removed; the loop stops at once, so the removal does not
            // shift later indices during the scan.
            int serialNo = -1;
            for (int i = 0; i < chartInfo.Series.Count; i++)
            {
                if (chartInfo.Series[i].Title == title &&
                         chartInfo.Series[i].SeriesId == seriId)
                {
                    serialNo = chartInfo.Series[i].SerialNo;
                    chartInfo.Series.RemoveAt(i);
                    break;
                }
            }
            return serialNo;
        }
        #endregion

        #region 表示項目作成
        /// <summary>
        /// 散布図描画の初期定義を作成する(交流掃引測定用)
        /// </summary>
        /// <returns>散布図描画情報</returns>
        private ChartInfo CreateChartInfoSweep()
        {
            // X軸候補
            List<AxesItem> xLists = new List<AxesItem> { new AxesItem(0, CGFunc.GetResourceDictionaryString("MeasViewer.chartRs")) };
            // Y軸候補
            List<AxesItem> yLists = new List<AxesItem> { new AxesItem(0, CGFunc.GetResourceDictionaryString("MeasViewer.chartX")) };

            // The optional axis labelled Freq receives the per-point frequency values set in
            // AddSeriSweep.
            AxesItem opt = new AxesItem(0, "Freq");
            List<ChartViewSeries> series = new List<ChartViewSeries>();
            ChartInfo info = new ChartInfo(xLists, yLists, series, true, true);
            // Each list holds exactly one candidate, so index 0 always exists.
            info.SelectY = info.ListY[0];   // Y軸表示候補の最初の要素
            info.SelectX = info.ListX[0];
            info.Opt = opt;

            // 軸自動フィットメソッド設定
            FitXAxis = null;
            // Building a ChartInfo also resets the control's axis fit delegates, so sweep mode
            // runs with no custom fitting on either axis.
            FitYAxis = null;

            return info;
        }

        /// <summary>
        /// 散布図描画の初期定義を作成する(交流連続測定用)
        /// </summary>
        /// <returns>散布図描画情報</returns>
        private ChartInfo CreateChartInfoCont()
        {
            // X軸候補
            List<AxesItem> xLists = new List<AxesItem> { new AxesItem(0, "Count") };

            // Y軸候補
            int index = 0;
            // The axis index follows the order of DispParamY_CONT, which AddSeriCont also uses for
            // its Y arrays.
            List<AxesItem> yLists = new List<AxesItem>();
            foreach (var param in DispParamY_CONT)
            {
                yLists.Add(new AxesItem(index++, CChartEditData.GetChartAxesName(param)));
            }

            AxesItem opt = new AxesItem(0, "Freq");
            List<ChartViewSeries> series = new List<ChartViewSeries>();
            ChartInfo info = new ChartInfo(xLists, yLists, series, false, false);
            info.SelectY = info.ListY[0];   // Y軸表示候補の最初の要素
            info.SelectX = info.ListX[0];
            info.Opt = opt;

            // 軸自動フィットメソッド設定
            FitXAxis = CChartMeasModeCustomer.FitXAxisModeACCount;
            // Only the X axis gets a custom fit here, because the control-wide fit delegates are
            // replaced each time a ChartInfo for this mode is built.
            FitYAxis = null;

            return info;
        }

        /// <summary>
        /// 散布図描画の初期定義を作成する(直流測定用)
        /// </summary>
        /// <returns>散布図描画情報</returns>
        private ChartInfo CreateChartInfoDc()
        {
            // X軸候補
            List<AxesItem> xLists = new List<AxesItem> { new AxesItem(0, "Count") };

            // Y軸候補
            int index = 0;
            // The axis index follows the order of DispParamY_DC, which AddSeriDc also uses for its
            // Y arrays.
            List<AxesItem> yLists = new List<AxesItem>();
            foreach (var param in DispParamY_DC)
            {
                yLists.Add(new AxesItem(index++, CChartEditData.GetChartAxesName(param)));
            }

            AxesItem opt = new AxesItem(0, "Freq");
            List<ChartViewSeries> series = new List<ChartViewSeries>();
            ChartInfo info = new ChartInfo(xLists, yLists, series, false, false);
            info.SelectY = info.ListY[0];   // Y軸表示候補の最初の要素
            info.SelectX = info.ListX[0];
            info.Opt = opt;

            // 軸自動フィットメソッド設定
            FitXAxis = CChartMeasModeCustomer.FitXAxisModeDC;
            // DC mode sets its own X fit delegate and clears the Y delegate, replacing whatever
            // the previous mode had set.
            FitYAxis = null;

            return info;
        }
        #endregion
    }
}

/*
 * Shows each loaded measurement file as one point on a shared scatter chart whose X and Y axes can
 * be switched among powder parameters. Files arrive through the InputDatas collection, whose
 * change events are routed to Add, Delete and Update. m_measFileTbl links each file to its sample,
 * input data, series and point, so the chart stays in step with the collection. Points are grouped
 * into one series per sample and measurement mode. Series titles gain a mode suffix only while one
 * sample has series in more than one mode. When ticker output is on, a static table keeps the
 * per-series list of file legend titles shown by the cursor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using DS.Helper;
using DS.LogSpace;
using OxyPlot.Series;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// ChartFreedom.xaml の相互作用ロジック
    /// </summary>
    internal partial class ChartFreedom : SimpleScatterPlot, IChartCommon
    {
        #region Private Fields

        /// <summary>
        /// Used for both the minimum and maximum data margin of the first two chart axes, in
        /// OxyPlot screen units, so edge points are not drawn on the plot border.
        /// </summary>
        private const double PLOT_DATA_AREA_MARGIN_PIX = 10;
        /// <summary>
        /// Set by SetLogger to the runtime class name and used as the module name for both loggers.
        /// </summary>
        private string LOG_MOD_NAME;
        private ILocalLog m_log;
        /// <summary>
        /// Stays null until SetLogger runs, so the null-conditional logging calls below skip errors
        /// raised before that.
        /// </summary>
        private CLocalLogWrapper m_wlog;
        /// <summary>
        /// The per-mode parameter lists are lookup tables keyed by E_MEAS_MODE; the methods in this
        /// class read only the AC_CONT entry when building axes and points.
        /// </summary>
        private readonly List<E_POWDER_PARAM> DispParamX_SWEEP = new List<E_POWDER_PARAM>
        {
            E_POWDER_PARAM.LOAD_KN, E_POWDER_PARAM.PRESS_MPA, E_POWDER_PARAM.BULK_DENSITY, E_POWDER_PARAM.FILL_RATE, E_POWDER_PARAM.VOID_RATION,
            E_POWDER_PARAM.TEMPERATURE_DEG, E_POWDER_PARAM.TEMPERATURE_K
        };
        private readonly List<E_POWDER_PARAM> DispParamY_SWEEP = new List<E_POWDER_PARAM>
        {
            E_POWDER_PARAM.R, E_POWDER_PARAM.THICKNESS, E_POWDER_PARAM.BULK_DENSITY, E_POWDER_PARAM.CONDUCTIVITY, E_POWDER_PARAM.VOLUME_RESISTIVITY,
            E_POWDER_PARAM.ION_CONDUCTIVITY
        };
        private readonly List<E_POWDER_PARAM> DispParamX_CONT = new List<E_POWDER_PARAM>
        {
            E_POWDER_PARAM.LOAD_KN, E_POWDER_PARAM.PRESS_MPA, E_POWDER_PARAM.BULK_DENSITY, E_POWDER_PARAM.FILL_RATE, E_POWDER_PARAM.VOID_RATION,
            E_POWDER_PARAM.TEMPERATURE_DEG, E_POWDER_PARAM.TEMPERATURE_K
        };
        private readonly List<E_POWDER_PARAM> DispParamY_CONT = new List<E_POWDER_PARAM>
        {
            E_POWDER_PARAM.R, E_POWDER_PARAM.THICKNESS, E_POWDER_PARAM.BULK_DENSITY, E_POWDER_PARAM.CONDUCTIVITY, E_POWDER_PARAM.VOLUME_RESISTIVITY,
            E_POWDER_PARAM.ION_CONDUCTIVITY, E_POWDER_PARAM.RELATIVE_DIELECTRIC_CONSTANT, E_POWDER_PARAM.FILL_RATE, E_POWDER_PARAM.VOID_RATION,
        };
        private readonly List<E_POWDER_PARAM> DispParamX_DC = new List<E_POWDER_PARAM>
        {
            E_POWDER_PARAM.LOAD_KN, E_POWDER_PARAM.PRESS_MPA, E_POWDER_PARAM.BULK_DENSITY, E_POWDER_PARAM.FILL_RATE, E_POWDER_PARAM.VOID_RATION,
            E_POWDER_PARAM.TEMPERATURE_DEG, E_POWDER_PARAM.TEMPERATURE_K
        };
        private readonly List<E_POWDER_PARAM> DispParamY_DC = new List<E_POWDER_PARAM>
        {
            E_POWDER_PARAM.R, E_POWDER_PARAM.THICKNESS, E_POWDER_PARAM.BULK_DENSITY, E_POWDER_PARAM.CONDUCTIVITY, E_POWDER_PARAM.VOLUME_RESISTIVITY,
        };
        /// <summary>
        /// Filled by the constructor with one list per measurement mode; indexing a mode that was
        /// never added would throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<E_MEAS_MODE, List<E_POWDER_PARAM>> DispXTbl = new Dictionary<E_MEAS_MODE, List<E_POWDER_PARAM>>();
        private readonly Dictionary<E_MEAS_MODE, List<E_POWDER_PARAM>> DispYTbl = new Dictionary<E_MEAS_MODE, List<E_POWDER_PARAM>>();
        /// <summary>
        /// [Key の説明]
        /// 　Key1：FileName
        /// [値の説明]
        /// 　値1：ファイルの登録順を示す。
        /// 　値2：サンプル名　※Key１のファイルから 「_XXX」が末尾に付与された文字列を除去したもの
        /// 　値3：IDataChartInput
        /// 　値4：ChartViewSeries
        /// 　値5：XYPoint
        /// </summary>
        private Dictionary<string, (uint, string, IDataChartInput, ChartViewSeries, XYPoint)> m_measFileTbl
            = new Dictionary<string, (uint, string, IDataChartInput, ChartViewSeries, XYPoint)>();
        private CMeasTime m_mt = new CMeasTime("ChartFree", 0);
        /// <summary>
        /// Created lazily by AddChartSeries on the first new series and set back to null by
        /// ClearDispChart when the last file is removed.
        /// </summary>
        private ChartInfo m_chartInfo;
        /// <summary>
        /// Serial number given to the next new series; post-incremented, so series get 0, 1, 2 and
        /// so on, and ClearDispChart does not reset it.
        /// </summary>
        private int m_curSeriId;
        /// <summary>
        /// Gates UpdateTickerInfo and RemoveTickerInfo; while false, SeriesTitleTbl is left
        /// untouched.
        /// </summary>
        private bool m_isControlTickerInfo;
        /// <summary>
        /// Registration order stamped on the next table entry; IncrementFileOrder renumbers all
        /// entries if this counter wraps past uint.MaxValue.
        /// </summary>
        private uint m_fileOrder;

        #endregion Private Fields

        #region Public Constructors

        public ChartFreedom()
        {
            this.InitializeComponent();

            // Starts in NO_DATA; Add switches it to NORMAL, and removing the last file switches it
            // back.
            this.Status = E_CHART_STAT.NO_DATA;

            //-----------------------------------------
            // 凡用グラフの表示対象条件
            //-----------------------------------------
            this.DispXTbl.Add(E_MEAS_MODE.AC_SWEEP, DispParamX_SWEEP);
            // Each mode can be added only once; a second Add with the same key would throw
            // ArgumentException.
            this.DispXTbl.Add(E_MEAS_MODE.AC_CONT, DispParamX_CONT);
            this.DispXTbl.Add(E_MEAS_MODE.DC, DispParamX_DC);
            this.DispYTbl.Add(E_MEAS_MODE.AC_SWEEP, DispParamY_SWEEP);
            this.DispYTbl.Add(E_MEAS_MODE.AC_CONT, DispParamY_CONT);
            this.DispYTbl.Add(E_MEAS_MODE.DC, DispParamY_DC);
        }

        #endregion Public Constructors

        #region Private Methods

        /// <summary>
        /// ロードイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Unlike the data handlers, a failure during loading is logged and swallowed here
            // rather than rethrown.
            try
            {
                base.UserControl_Loaded(sender, e);
            }
            catch (Exception ex)
            {
                this.m_wlog?.LogErr(ex);
            }
        }

        /// <summary>
        /// グラフデータが変更される時に発火
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InputDatas_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Move actions fall through to default and are ignored, because the chart does not
                // depend on collection order.
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        if (e.NewItems != null)
                        {
                            foreach (var newItem in e.NewItems)
                            {
                                IDataChartInput data = newItem as IDataChartInput;
                                if (data != null)
                                {
                                    // The file name is the table key, so every IDataChartInput
                                    // must carry a FileName that is unique within the chart.
                                    Add(data.FileName, data);
                                }
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        if (e.OldItems != null)
                        {
                            foreach (var oldItem in e.OldItems)
                            {
                                IDataChartInput data = oldItem as IDataChartInput;
                                if (data != null)
                                {
                                    Delete(data.FileName);
                                }
                            }
                        }
                        break;
                    // Only NewItems are used; the replaced item is found by the new item's
                    // FileName, so a replacement under a different file name leaves the old entry
                    // in place.
                    case NotifyCollectionChangedAction.Replace:
                        if (e.NewItems != null)
                        {
                            foreach (var chgItem in e.NewItems)
                            {
                                IDataChartInput data = chgItem as IDataChartInput;
                                if (data != null)
                                {
                                    Update(data.FileName, data);
                                }
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        // Keys are copied with ToArray first because Delete removes entries from
                        // m_measFileTbl, which would break a live enumeration.
                        foreach (string key in this.m_measFileTbl.Keys.ToArray())
                        {
                            Delete(key);
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                this.m_wlog?.LogErr(ex);
                // Rethrown after logging, so the exception reaches whatever code changed the
                // collection.
                throw;
            }
        }

        /// <summary>
        /// チャートエリアにカーソル出力を設定
        /// </summary>
        /// <param name="isSetTickerInfo"></param>
        public void SetControlTickerOn(bool isSetTickerInfo)
        {
            // Should be set before data is added; series that receive no later Add or Delete after
            // the flag is turned on keep no ticker titles.
            this.m_isControlTickerInfo = isSetTickerInfo;
        }

        /// <summary>
        /// ログの設定
        /// </summary>
        /// <param name="log"></param>
        public override void SetLogger(ILocalLog log)
        {
            base.SetLogger(log);
            this.LOG_MOD_NAME = this.GetType().Name;
            this.m_log = log;
            try
            {
                // If the wrapper cannot be built, the failure is reported through the logger that
                // was passed in, because m_wlog is not available yet.
                this.m_wlog = new CLocalLogWrapper(this.LOG_MOD_NAME, new[] { E_LOG_ID.APP });
            }
            catch (Exception ex)
            {
                log.Err(this.LOG_MOD_NAME, ex);
                throw;
            }
        }

        /// <summary>
        /// 凡用グラフに対するイベント登録
        /// </summary>
        public void SetEvents()
        {
            // Removing the handler before adding it keeps a single subscription even when
            // SetEvents is called more than once; the handler is attached to whatever collection
            // InputDatas holds at the time of the call.
            this.InputDatas.CollectionChanged -= this.InputDatas_CollectionChanged;
            this.InputDatas.CollectionChanged += this.InputDatas_CollectionChanged;
        }

        /// <summary>
        /// データ追加処理
        /// </summary>
        public void Add(string fileName, IDataChartInput inputData, bool isUpdateChart = false)
        {
            try
            {
                // An empty sample name makes Add return without a change, while Delete still runs
                // with it and only matches entries keyed by that file name.
                string sample = CChartEditData.GetSampleNameFromFilePath(fileName);
                if (string.IsNullOrEmpty(sample))
                {
                    //-- ファイルパスからサンプル名が見つからなかった場合、ログファイルと判断してスルー
                    return;
                }
                if (inputData == null || inputData.MeasData == null)
                {
                    // Missing input or measurement data is reported by throwing, which is logged
                    // and rethrown by the catch below.
                    throw new NullReferenceException("inputData is Null.");
                }

                //-- DISPモード変更
                this.Status = E_CHART_STAT.NORMAL;

                // The point is built before the series lookup so that it can either be appended to
                // an existing series or seed a new one.
                XYPoint xyPoint = this.CreateXYPoint(inputData);

                //-- 凡用グラフに測定データを追加
                ChartViewSeries newSeri = this.AddChartData(sample, xyPoint, inputData.MeasMode, isUpdateChart);

                // Dictionary.Add throws ArgumentException when the same file name is added twice;
                // the catch logs and rethrows it.
                this.m_measFileTbl.Add(fileName, (this.m_fileOrder, sample, inputData, newSeri, xyPoint));
                // The order is incremented after the entry is stored, so the new entry keeps the
                // value the counter had before the call.
                this.IncrementFileOrder();

                //-- 凡用グラフのカーソル出力情報を更新
                this.UpdateTickerInfo(newSeri.SerialNo);
            }
            catch (Exception ex)
            {
                this.m_wlog?.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// データ削除処理
        /// </summary>
        public void Delete(string fileName)
        {
            try
            {
                string sample = CChartEditData.GetSampleNameFromFilePath(fileName);
                // All chart and table changes for the file are made in DeleteChartData.
                this.DeleteChartData(fileName, sample);
            }
            catch (Exception ex)
            {
                this.m_wlog?.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// データ更新処理
        /// </summary>
        public void Update(string fileName, IDataChartInput inputData, bool isUpdateChart = false)
        {
            try
            {
                if (inputData == null || inputData.MeasData == null)
                {
                    throw new NullReferenceException("inputData is Null.");
                }

                // An update for a file that was never added is ignored instead of being treated as
                // an add.
                if (!this.m_measFileTbl.ContainsKey(fileName))
                {
                    return;
                }

                var (fileOrder, sample, oldInput, viewSeries, xyPoint) = this.m_measFileTbl[fileName];

                // A change of measurement mode would move the point to another series, so such an
                // update is dropped without any change.
                if (oldInput.MeasMode != inputData.MeasMode)
                {
                    return;
                }

                // The existing XYPoint is changed in place rather than replaced, so the table
                // entry and the series' MeasItems keep pointing at the same object.
                this.SetXYPoint(xyPoint, inputData);

                this.ReplaceChartData(viewSeries, isUpdateChart);

                // Only the input data in the tuple changes; registration order, sample, series and
                // point object are kept.
                this.m_measFileTbl[fileName] = (fileOrder, sample, inputData, viewSeries, xyPoint);
            }
            catch (Exception ex)
            {
                this.m_wlog?.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// 凡用グラフの該当データを削除する
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="sample"></param>
        private void DeleteChartData(string fileName, string sample)
        {
            // Unknown file names return early, so deleting the same file twice does nothing the
            // second time.
            if (!this.m_measFileTbl.ContainsKey(fileName))
            {
                return;
            }

            var fileEntry = this.m_measFileTbl[fileName];
            XYPoint xyPoint = fileEntry.Item5;
            // The serial number is read before any branch because the table entry, and with it the
            // series, may be removed below.
            int seriaNo = fileEntry.Item4.SerialNo;

            // With no chart info the entry stays in m_measFileTbl, and only the ticker title is
            // removed further down.
            if (this.m_chartInfo != null)
            {
                ChartViewSeries chartSeri = fileEntry.Item4;

                // Points are matched with Equals against the point stored for this file, so only
                // that file's point leaves the series.
                chartSeri.MeasItems.RemoveAll(i => { return i.Equals(xyPoint); });

                if (chartSeri.MeasItems.Count <= 0)
                {
                    // When the series has no points left, it is removed from the chart info, from
                    // the plot, and its file entry from the table.
                    this.m_chartInfo.Series.RemoveAll(s => { return s.SerialNo == seriaNo; });
                    this.RemoveSeriesBySerialNo(seriaNo, false);
                    this.m_measFileTbl.Remove(fileName);

                    //-- 系列名称を更新する
                    List<ChartViewSeries> viewSeriList = this.GetViewSeries(sample);
                    // Titles of the sample's remaining series are recomputed after the removal.
                    // For example, sample A has an AC_SWEEP and a DC series, both titled with a
                    // mode suffix; removing the last DC file leaves a single mode, addMeasMode
                    // stays false, and the sweep series is retitled to plain A.
                    bool addMeasMode = false;
                    if (0 < viewSeriList.Count)
                    {
                        ChartViewSeries viewSeri1st = viewSeriList[0];
                        addMeasMode = viewSeriList.Where(item => item.MeasMode != viewSeri1st.MeasMode).Any();
                    }
                    this.ChangeSeriTitle(viewSeriList, sample, addMeasMode);
                }
                else
                {
                    //-- KeyはそのままでPointのみ更新
                    this.UpdateSeriesPoints(seriaNo, chartSeri.MeasItems);
                    // The ticker list is rebuilt while the deleted entry is still in the table;
                    // RemoveTickerInfo below then drops that file's title from the rebuilt list.
                    this.UpdateTickerInfo(seriaNo);
                    this.m_measFileTbl.Remove(fileName);
                }
            }

            string tickerTitle = CChartEditData.GetLegendTitleFromFileName(fileName);
            this.RemoveTickerInfo(seriaNo, tickerTitle);

            // The last file is gone, so the chart goes back to NO_DATA and all chart state is
            // reset.
            if (this.m_measFileTbl.Count <= 0)
            {
                this.Status = E_CHART_STAT.NO_DATA;
                this.ClearDispChart();
            }
        }

        /// <summary>
        /// 凡用グラフにデータを追加する
        /// </summary>
        /// <param name="sample"></param>
        /// <param name="xyPoint"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        private ChartViewSeries AddChartData(string sample, XYPoint xyPoint, E_MEAS_MODE mode, bool isUpdateChart)
        {
            //-- サンプルとモードの組み合わせで「既に登録しているChartViewSeries」を取得する
            List<ChartViewSeries> chartViewSeriList = this.GetViewSeries(sample);
            // chartViewSeriList holds one item per file of the sample, so the same series can
            // appear more than once; the first item with a matching mode is used.
            bool isExistSeri = false;
            ChartViewSeries viewSeries = null;
            foreach (ChartViewSeries viewSeri in chartViewSeriList)
            {
                if (viewSeri.MeasMode == mode)
                {
                    isExistSeri = true;
                    viewSeries = viewSeri;
                    break;
                }
            }
            // An existing series for this sample and mode takes the new point, and no title or
            // serial number changes.
            if (isExistSeri)
            {
                viewSeries.MeasItems.Add(xyPoint);
                this.AddPoint(viewSeries.SerialNo, xyPoint);
            }
            else
            {
                bool addMeasMode = false; //  登録しているViewSeriがモード違いなら「サンプル名_[測定モード]」を系列名称にする
                // Any series already registered for the sample must be in another mode, since a
                // same-mode series would have been reused above.
                if (0 < chartViewSeriList.Count)
                {
                    addMeasMode = true;
                }
                // For example, sample A already has an AC_CONT series titled A; adding a DC file
                // gives the new series a title of A, an underscore and the DC mode text, and
                // ChangeSeriTitle then adds the AC_CONT suffix to the existing series.
                string title = this.GetSeriTitle(sample, mode, addMeasMode);

                // AddChartSeries creates m_chartInfo through the ref argument when none exists
                // yet.
                int serialNo = this.AddChartSeries(ref m_chartInfo, xyPoint, title, mode);
                // The new series is taken as the last element of m_chartInfo.Series.
                viewSeries = this.m_chartInfo.Series[this.m_chartInfo.Series.Count - 1];
                // Assigning Data passes the updated chart info to the base plot control.
                this.Data = m_chartInfo;
                this.AddSeriesSerialNo(serialNo, false);

                // 本サンプルの系列が全て「_サンプル名」の場合、一つめの系列は「_サンプル名」をつける
                // 系列名のみ変更するため、IDは更新しない
                this.ChangeSeriTitle(chartViewSeriList, sample, addMeasMode);

                //---------------------------
                // 凡用グラフのマージン調整
                //---------------------------
                if (DispChartModel != null && 2 <= DispChartModel.Axes.Count)
                {
                    DispChartModel.Axes[0].MaximumDataMargin = PLOT_DATA_AREA_MARGIN_PIX;
                    DispChartModel.Axes[1].MaximumDataMargin = PLOT_DATA_AREA_MARGIN_PIX;
                    DispChartModel.Axes[0].MinimumDataMargin = PLOT_DATA_AREA_MARGIN_PIX;
                    DispChartModel.Axes[1].MinimumDataMargin = PLOT_DATA_AREA_MARGIN_PIX;
                }
            }

            // When isUpdateChart is false, the display is not redrawn here; a later update has to
            // do it.
            if (isUpdateChart)
            {
                UpdateDispChart(null);
            }

            return viewSeries;
        }

        private void ClearDispChart()
        {
            // Setting m_chartInfo to null makes the next added file build fresh chart info with
            // the first or backed-up axis selections.
            this.Data = this.m_chartInfo = null;
            // SeriesTitleTbl is static, so clearing it also clears ticker titles held for any
            // other instance.
            SeriesTitleTbl.Clear();
            this.m_fileOrder = 0;
            this.Clear();
        }

        private void ReplaceChartData(ChartViewSeries viewSeries, bool isUpdateChart)
        {
            // The series' MeasItems already hold the points changed in place, so the whole point
            // list is pushed back to the plot under the same serial number.
            this.UpdateSeriesPoints(viewSeries.SerialNo, viewSeries.MeasItems);

            if (isUpdateChart)
            {
                UpdateDispChart(null);
            }
        }

        private int AddChartSeries(ref ChartInfo chartInfo, XYPoint xyPoint, string name, E_MEAS_MODE mode)
        {
            // A null point returns -1 and registers no series.
            if (xyPoint == null)
            {
                return -1;
            }
            if (chartInfo == null)
            {
                // New chart info always gets the AC_CONT parameter lists as axes, whatever the
                // mode of the first file.
                chartInfo = this.CreateChartInfo(this.DispXTbl[E_MEAS_MODE.AC_CONT], this.DispYTbl[E_MEAS_MODE.AC_CONT]);
            }

            List<XYPoint> xyPoints = new List<XYPoint> { xyPoint };
            // The field is post-incremented, so the value passed here is the current counter and
            // the next series gets one more.
            int newSeriId = this.m_curSeriId++;
            return RegistViewSeries(chartInfo, name, xyPoints, newSeriId, mode);
        }

        private XYPoint CreateXYPoint(IDataChartInput inputData)
        {
            XYPoint xyPoint = new XYPoint();

            this.SetXYPoint(xyPoint, inputData);

            return xyPoint;
        }

        /// <summary>
        /// Null arguments return without a change, so an existing point keeps its old values.
        /// </summary>
        private void SetXYPoint(XYPoint xyPoint, IDataChartInput inputData)
        {
            if (xyPoint == null || inputData == null)
            {
                return;
            }

            IDataPowderParams dataPow = inputData.CalcData;
            E_MEAS_MODE mode = inputData.MeasMode;

            // Values are cleared and refilled in the order of the AC_CONT parameter lists, so
            // element index n matches the axis item with id n built by CreateChartInfo: 7 X values
            // and 9 Y values.
            xyPoint.X.ElementData.Clear();
            foreach (E_POWDER_PARAM dispPrm in this.DispXTbl[E_MEAS_MODE.AC_CONT])
            {
                xyPoint.X.ElementData.Add(dataPow.GetDataAverage(dispPrm, true));
            }

            xyPoint.Y.ElementData.Clear();
            foreach (E_POWDER_PARAM dispPrm in this.DispYTbl[E_MEAS_MODE.AC_CONT])
            {
                xyPoint.Y.ElementData.Add(dataPow.GetDataAverage(dispPrm, true));
            }
        }

        private ChartInfo CreateChartInfo(List<E_POWDER_PARAM> dispParamX, List<E_POWDER_PARAM> dispParamY)
        {
            var xItems = new List<AxesItem>();
            // Ids run from 0 in list order, matching the element positions written by SetXYPoint.
            int id = 0;
            foreach (E_POWDER_PARAM item in dispParamX)
            {
                xItems.Add(new AxesItem(id++, CChartEditData.GetChartAxesName(item)));
            }
            var yItems = new List<AxesItem>();
            id = 0;
            foreach (E_POWDER_PARAM item in dispParamY)
            {
                yItems.Add(new AxesItem(id++, CChartEditData.GetChartAxesName(item)));
            }
            List<ChartViewSeries> views = new List<ChartViewSeries>();
            var chartInfo = new ChartInfo(xItems, yItems, views);

            // The first X and Y parameters are the default selection, replaced below by the base
            // class's backed-up ids when an axis item with that id exists.
            chartInfo.SelectY = chartInfo.ListY[0];
            chartInfo.SelectX = chartInfo.ListX[0];
            IEnumerable<AxesItem> backXItem = xItems.Where(item => item.Id == SimpleScatterPlot.BackupXId);
            if (backXItem.Any())
            {
                chartInfo.SelectX = backXItem.First();
            }
            IEnumerable<AxesItem> backYItem = yItems.Where(item => item.Id == SimpleScatterPlot.BackupYId);
            if (backYItem.Any())
            {
                chartInfo.SelectY = backYItem.First();
            }
            chartInfo.Opt = null;   //--- 個別オプションは未使用

            return chartInfo;
        }

        private void ChangeSeriTitle(List<ChartViewSeries> viewSeriList, string sample, bool addMeasMode = false)
        {
            // The same series can occur more than once in the list, one item per file, which only
            // sets the same title again.
            foreach (ChartViewSeries item in viewSeriList)
            {
                string title = this.GetSeriTitle(sample, item.MeasMode, addMeasMode);
                item.Title = title;
                this.UpdateSeriTitle(item.SerialNo, title);
            }
        }

        private void UpdateTickerInfo(int serialNo)
        {
            if (!this.m_isControlTickerInfo)
            {
                return;
            }

            //-----------------------------
            // ChartAをSeries単位で制御
            //-----------------------------
            var series = m_registSeries.Where(info => info.Item1 == serialNo);
            if (series.Any())
            {
                var recent = series.First();
                ScatterSeries sery = recent.Item3;
                if (SeriesTitleTbl.ContainsKey(sery))
                {
                    // The series' title list is replaced with an empty list and rebuilt in full,
                    // so repeated calls do not collect duplicate titles.
                    SeriesTitleTbl[sery] = (recent.Item1, new List<string>());
                }
                else
                {
                    SeriesTitleTbl.Add(sery, (recent.Item1, new List<string>()));
                }

                // Files in this series are sorted by registration order; for example, entries with
                // orders 3 and 1 give the title for order 1 first and order 3 second.
                var items = m_measFileTbl.Where(info => info.Value.Item4.SerialNo == serialNo).OrderBy(info => info.Value.Item1);
                if (items.Any())
                {
                    foreach (var item in items)
                    {
                        string tickerTitle = CChartEditData.GetLegendTitleFromFileName(item.Key);
                        SeriesTitleTbl[sery].Item2.Add(tickerTitle);
                    }
                }
            }
        }

        private void RemoveTickerInfo(int serilaNo, string tickerTitle)
        {
            if (!this.m_isControlTickerInfo)
            {
                return;
            }

            // The entry is found by serial number, not by the series object.
            var targetSeries = SeriesTitleTbl.Where(item => item.Value.Item1 == serilaNo);
            if (!targetSeries.Any())
            {
                return;
            }

            Series sery = targetSeries.First().Key;
            List<string> seriTitles = targetSeries.First().Value.Item2;
            var delTitles = seriTitles.Where(t => t == tickerTitle);
            if (!delTitles.Any())
            {
                return;
            }
            // The matches are copied with ToArray before removal because seriTitles is changed
            // inside the loop.
            foreach (var item in delTitles.ToArray())
            {
                seriTitles.Remove(item);
            }

            // A series with no remaining ticker titles loses its entry completely.
            if (seriTitles.Count <= 0)
            {
                //-- 凡例自体を削除
                SeriesTitleTbl.Remove(sery);
            }
        }

        private List<ChartViewSeries> GetViewSeries(string sample)
        {
            // Returns one series per file entry of the sample, so the result can repeat a series;
            // an empty list means the sample has no files yet.
            var targeyViewSeries = m_measFileTbl.Where(item => item.Value.Item2 == sample);
            if (targeyViewSeries.Any())
            {
                return targeyViewSeries.Select(item => item.Value.Item4).ToList();
            }
            else
            {
                return new List<ChartViewSeries>();
            }
        }

        private ChartViewSeries GetViewSeries(string sample, E_MEAS_MODE mode)
        {
            // Returns the series of the first entry, in dictionary enumeration order, that matches
            // both sample and mode, or null when none matches.
            var targeyViewSeries = m_measFileTbl.Where(item => (item.Value.Item2 == sample && item.Value.Item3.MeasMode == mode));
            if (targeyViewSeries.Any())
            {
                return targeyViewSeries.Select(item => item.Value.Item4).First();
            }
            else
            {
                return null;
            }
        }

        private string GetSeriTitle(string sample, E_MEAS_MODE mode, bool useMode)
        {
            if (useMode)
            {
                // The mode text comes from CGDefine.MeasModeToCsvStrTbl; a mode missing from that
                // table would throw KeyNotFoundException.
                return sample + "_" + CGDefine.MeasModeToCsvStrTbl[mode];
            }
            else
            {
                return sample;
            }
        }

        /// <summary>
        /// メモリに保有するxyPointの順番を示すm_fileOrderをインクリメントする。
        /// unit32の最大値を超える場合は登録順を振り直す
        /// </summary>
        private void IncrementFileOrder()
        {
            // m_fileOrder is a uint, so the "<= 0" test is true only when the increment has
            // wrapped from uint.MaxValue to 0.
            this.m_fileOrder++;
            if (this.m_fileOrder <= 0)
            {
                if (0 < m_measFileTbl.Count)
                {
                    // Entries are renumbered from 0 in their old order; the entry just stored with
                    // uint.MaxValue sorts last and gets the highest new number, and m_fileOrder
                    // ends one above it.
                    var contents = m_measFileTbl.OrderBy(info => info.Value.Item1).Select(info => info.Key);
                    foreach (string key in contents.ToArray())
                    {
                        var value = this.m_measFileTbl[key];
                        this.m_measFileTbl[key] = (this.m_fileOrder++, value.Item2, value.Item3, value.Item4, value.Item5);
                    }
                }
            }
        }

        #endregion Private Methods

        #region Public Properties

        #region プロパティ定義

        /// <summary>
        /// The default ObservableCollection in the metadata is a single instance, shared by every
        /// ChartFreedom that does not set its own InputDatas.
        /// </summary>
        public static readonly DependencyProperty InputDatasProperty = DependencyProperty.Register(
            "InputDatas",
            typeof(ObservableCollection<IDataChartInput>),
            typeof(ChartFreedom),
            new PropertyMetadata(
                new ObservableCollection<IDataChartInput>())
        );

        /// <summary>
        /// Static, so all instances share it; each OxyPlot series maps to its serial number and the
        /// legend titles of its files in registration order.
        /// </summary>
        public static Dictionary<Series, (int, List<string>)> SeriesTitleTbl = new Dictionary<Series, (int, List<string>)>();

        public ObservableCollection<IDataChartInput> InputDatas
        {
            get { return (ObservableCollection<IDataChartInput>)this.GetValue(InputDatasProperty); }
            set { this.SetValue(InputDatasProperty, value); }
        }

        #endregion プロパティ定義

        #endregion Public Properties
    }
}

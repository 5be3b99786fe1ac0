/*
 * WPF user control that shows scatter series in an OxyPlot PlotModel. Series definitions live in
 * the ChartInfo held by Data. RegistViewSeries gives each one a serial number, and AddSeries turns
 * it into a ScatterSeries tracked in m_registSeries with its graph ID, source series and per-point
 * values. Every plotted point is read from the point's X and Y ElementData, using the Ids of the
 * currently selected axes, so SelectAxes or UpdateDispChart recomputes all points. The model, the
 * axes and the controller are created lazily by EnsureModel, and Refresh either rebuilds
 * everything or only refits the ranges and redraws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DS.LogSpace;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// チャートの表示状態
    /// </summary>
    public enum E_CHART_STAT
    {
        /// <summary>データなし</summary>
        NO_DATA,
        /// <summary>表示中</summary>
        NORMAL,
        /// <summary>表示できない（測定モードが混在）</summary>
        ERROR,
    }

    /// <summary>
    /// 散布図チャートの基底（PlotModel に散布図の系列を持ち、PlotView の Model として表示する）
    /// </summary>
    public class SimpleScatterPlot : UserControl
    {
        #region 依存プロパティ
        /// <summary>表示するモデル</summary>
        public static readonly DependencyProperty DispChartModelProperty =
            DependencyProperty.Register(nameof(DispChartModel), typeof(PlotModel), typeof(SimpleScatterPlot));

        /// <summary>操作のコントローラ</summary>
        public static readonly DependencyProperty DispChartControllerProperty =
            DependencyProperty.Register(nameof(DispChartController), typeof(IPlotController), typeof(SimpleScatterPlot));

        /// <summary>描画情報</summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register(nameof(Data), typeof(ChartInfo), typeof(SimpleScatterPlot));

        /// <summary>表示状態</summary>
        public static readonly DependencyProperty StatusProperty =
            DependencyProperty.Register(nameof(Status), typeof(E_CHART_STAT), typeof(SimpleScatterPlot));

        /// <summary>表示するモデル</summary>
        public PlotModel DispChartModel
        {
            get { return (PlotModel)GetValue(DispChartModelProperty); }
            // Only EnsureModel and Clear assign this, so a binding sees null until the first
            // series is added and again after Clear.
            private set { SetValue(DispChartModelProperty, value); }
        }

        /// <summary>操作のコントローラ</summary>
        public IPlotController DispChartController
        {
            get { return (IPlotController)GetValue(DispChartControllerProperty); }
            // Created only together with a new model, so a later change to Data.IsSameRatio takes
            // effect only after Clear and the next AddSeries.
            private set { SetValue(DispChartControllerProperty, value); }
        }

        /// <summary>描画情報</summary>
        public ChartInfo Data
        {
            get { return (ChartInfo)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        /// <summary>表示状態</summary>
        public E_CHART_STAT Status
        {
            get { return (E_CHART_STAT)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }
        #endregion

        #region 静的プロパティ
        /// <summary>最後に選択したX軸のID（描画情報を作り直すときに引き継ぐ）</summary>
        public static int BackupXId { get; set; }

        /// <summary>最後に選択したY軸のID（描画情報を作り直すときに引き継ぐ）</summary>
        public static int BackupYId { get; set; }
        #endregion

        #region プロパティ
        /// <summary>X軸の表示範囲の調整（null:自動）。引数は軸、データの最小値、最大値</summary>
        public Action<Axis, double, double> FitXAxis { get; set; }

        /// <summary>Y軸の表示範囲の調整（null:自動）。引数は軸、データの最小値、最大値</summary>
        public Action<Axis, double, double> FitYAxis { get; set; }
        #endregion

        #region フィールド
        /// <summary>
        /// 登録済みの系列（シリアル番号, 描画グラフID, 散布図系列, 描画系列, 点ごとの付加値）
        /// </summary>
        protected List<(int, int, ScatterSeries, ChartViewSeries, List<double>)> m_registSeries =
            new List<(int, int, ScatterSeries, ChartViewSeries, List<double>)>();

        /// <summary>モデル作成</summary>
        private CChartPartsCreator m_creator;

        /// <summary>シリアル番号のカレント値</summary>
        private int m_curSerialNo;

        /// <summary>ログ</summary>
        private CLocalLogWrapper m_wlogBase;
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SimpleScatterPlot()
        {
            // Redraws the existing model on every load; before any series is added the model is
            // null and nothing happens.
            Loaded += UserControl_Loaded;
        }

        #region 公開メソッド
        /// <summary>
        /// ログ出力メソッドを登録する
        /// </summary>
        public virtual void SetLogger(ILocalLog log)
        {
            // The wrapper is used only by the catch in UpdateDispChart; until this is called,
            // errors there are rethrown without being logged.
            m_wlogBase = new CLocalLogWrapper(nameof(SimpleScatterPlot), E_LOG_ID.APP);
        }

        /// <summary>
        /// 表示する軸を選択する
        /// </summary>
        public void SelectAxes(AxesItem x, AxesItem y)
        {
            // Skipping an unchanged pair avoids rebuilding the axes and every series' points.
            if (Data == null || x == null || y == null || (Data.SelectX == x && Data.SelectY == y))
            {
                return;
            }
            Data.SelectX = x;
            Data.SelectY = y;
            // These statics are shared by every instance of the control; nothing in this class
            // reads them back.
            BackupXId = x.Id;
            BackupYId = y.Id;
            // Passing null keeps the current Data; the axes get the new names and every series is
            // recomputed from the new Ids. With no registered series it returns without touching
            // the model.
            UpdateDispChart(null);
        }
        #endregion

        #region 派生クラス向けメソッド
        /// <summary>
        /// ロード時（表示中のモデルを描画し直す）
        /// </summary>
        protected virtual void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            DispChartModel?.InvalidatePlot(false);
        }

        /// <summary>
        /// 描画情報に系列を登録する
        /// </summary>
        /// <returns>登録した系列のシリアル番号</returns>
        protected int RegistViewSeries(ChartInfo chartInfo, string title, List<XYPoint> points, int seriId, E_MEAS_MODE mode)
        {
            // Post-increment per instance: the first series gets 0, then 1, 2 and so on, and
            // numbers are never reused, even after removal.
            int serialNo = m_curSerialNo++;
            // Only records the series in ChartInfo; nothing is drawn until AddSeries or
            // AddSeriesSerialNo registers it.
            chartInfo.Series.Add(new ChartViewSeries(title, points, serialNo, seriId, mode));
            return serialNo;
        }

        /// <summary>
        /// 描画グラフIDの系列をチャートに追加する
        /// </summary>
        protected void AddSeries(int seriId, bool isUpdateChart)
        {
            if (Data == null) { return; }
            foreach (var seri in Data.Series.Where(item => item.SeriesId == seriId).ToList())
            {
                // Series already registered under the same serial number are skipped, so repeated
                // calls for one graph ID add no duplicates.
                if (!m_registSeries.Any(item => item.Item1 == seri.SerialNo))
                {
                    // False here so the chart is refreshed once after the loop rather than once
                    // per series.
                    AddSeries(seri, false);
                }
            }
            Refresh(isUpdateChart);
        }

        /// <summary>
        /// シリアル番号の系列をチャートに追加する
        /// </summary>
        protected void AddSeriesSerialNo(int serialNo, bool isUpdateChart)
        {
            // Returns silently when there is no Data or the serial number is not in Data.Series.
            var seri = Data?.Series.FirstOrDefault(item => item.SerialNo == serialNo);
            if (seri == null) { return; }
            AddSeries(seri, false);
            Refresh(isUpdateChart);
        }

        /// <summary>
        /// 散布図の系列を作ってチャートに追加する
        /// </summary>
        protected virtual void AddSeries(ChartViewSeries seri, bool isUpdateChart)
        {
            PlotModel model = EnsureModel();
            // Colour is chosen by serial number. For example, if GetSeriColorNoMax returned 7,
            // serial 9 would get colour 9 % 8 = 1, and serial 8 would wrap to 0.
            ScatterSeries scatter = m_creator.CreateSeriesScatter(seri.Title, seri.SerialNo % (m_creator.GetSeriColorNoMax() + 1));
            SetPoints(scatter, seri.MeasItems);
            model.Series.Add(scatter);
            // Item5 holds OptValue for every input point, including points that ToScatterPoint
            // drops, so its indices follow MeasItems rather than scatter.Points.
            m_registSeries.Add((seri.SerialNo, seri.SeriesId, scatter, seri, seri.MeasItems.Select(p => p.OptValue).ToList()));
            Refresh(isUpdateChart);
        }

        /// <summary>
        /// 描画グラフIDの系列をチャートから削除する
        /// </summary>
        protected virtual void RemoveSeries(int seriId, bool isUpdateChart)
        {
            // Copied with ToList because RemoveRegisted removes entries from m_registSeries while
            // walking the list.
            RemoveRegisted(m_registSeries.Where(item => item.Item2 == seriId).ToList());
            Refresh(isUpdateChart);
        }

        /// <summary>
        /// シリアル番号の系列をチャートから削除する
        /// </summary>
        protected virtual void RemoveSeriesBySerialNo(int serialNo, bool isUpdateChart)
        {
            RemoveRegisted(m_registSeries.Where(item => item.Item1 == serialNo).ToList());
            Refresh(isUpdateChart);
        }

        /// <summary>
        /// シリアル番号の系列を削除し、描画情報の系列で追加し直す
        /// </summary>
        protected void ModifySeries(int serialNo, bool isUpdateChart)
        {
            // Removing without a redraw avoids an intermediate frame. The re-add reads the series
            // from Data again, so its title and points are refreshed, and because the serial
            // number is kept, so is its colour.
            RemoveSeriesBySerialNo(serialNo, false);
            AddSeriesSerialNo(serialNo, isUpdateChart);
        }

        /// <summary>
        /// 系列に点を追加する
        /// </summary>
        protected void AddPoint(int serialNo, XYPoint point)
        {
            foreach (var item in m_registSeries.Where(regist => regist.Item1 == serialNo))
            {
                // A point with a missing or non-finite value is not plotted, but its OptValue is
                // still appended below so Item5 stays aligned with the input points.
                ScatterPoint scatterPoint = ToScatterPoint(point);
                if (scatterPoint != null)
                {
                    item.Item3.Points.Add(scatterPoint);
                }
                item.Item5.Add(point.OptValue);
            }
            // False only refits the ranges and redraws; the axes are kept.
            Refresh(false);
        }

        /// <summary>
        /// 系列の点を置き換える
        /// </summary>
        protected void UpdateSeriesPoints(int serialNo, List<XYPoint> points)
        {
            foreach (var item in m_registSeries.Where(regist => regist.Item1 == serialNo))
            {
                // Only the scatter points and Item5 change. Item4.MeasItems keeps the old list,
                // and the next UpdateDispChart rebuilds from Item4.MeasItems.
                SetPoints(item.Item3, points);
                item.Item5.Clear();
                item.Item5.AddRange(points.Select(p => p.OptValue));
            }
            Refresh(false);
        }

        /// <summary>
        /// 系列名を変更する
        /// </summary>
        protected void UpdateSeriTitle(int serialNo, string title)
        {
            foreach (var item in m_registSeries.Where(regist => regist.Item1 == serialNo))
            {
                // Only the ScatterSeries title changes; ModifySeries would restore the title
                // stored in Data.
                item.Item3.Title = title;
            }
            Refresh(false);
        }

        /// <summary>
        /// チャートの表示をクリアする
        /// </summary>
        protected virtual void Clear()
        {
            // Data and the serial counter are kept. The next AddSeries builds a new model and
            // controller through EnsureModel.
            m_registSeries.Clear();
            DispChartModel = null;
            DispChartController = null;
        }

        /// <summary>
        /// 描画情報で軸と全系列の点を作り直して表示を更新する
        /// </summary>
        /// <param name="info">新しい描画情報（null:今の描画情報）</param>
        /// <param name="isUpdateData">系列のデータを更新するか</param>
        /// <param name="isResetAxes">拡大縮小を解除するか</param>
        /// <param name="isFitX">X軸の表示範囲を調整するか</param>
        /// <param name="isFitY">Y軸の表示範囲を調整するか</param>
        protected void UpdateDispChart(ChartInfo info, bool isUpdateData = true, bool isResetAxes = false,
            bool isFitX = true, bool isFitY = true)
        {
            try
            {
                if (info != null)
                {
                    Data = info;
                }
                // With no registered series, this returns before any model is created or changed.
                if (Data == null || m_registSeries.Count <= 0)
                {
                    return;
                }

                PlotModel model = EnsureModel();
                CreateAxes(model);
                foreach (var item in m_registSeries)
                {
                    // Recomputed from each source series, using the axis Ids that CreateAxes just
                    // labelled.
                    SetPoints(item.Item3, item.Item4.MeasItems);
                }

                // The fit runs first; isResetAxes then discards the user's zoom and pan on the
                // freshly fitted axes.
                FitAxes(model, isFitX, isFitY);
                if (isResetAxes)
                {
                    model.ResetAllAxes();
                }
                model.InvalidatePlot(isUpdateData);
            }
            catch (Exception ex)
            {
                m_wlogBase?.LogErr(ex);
                // Logged, then rethrown so the caller still sees the failure.
                throw;
            }
        }
        #endregion

        #region 内部メソッド
        /// <summary>
        /// モデルがなければ描画情報の軸で作る
        /// </summary>
        private PlotModel EnsureModel()
        {
            if (m_creator == null)
            {
                // One creator is reused for every model this control builds.
                m_creator = new CChartPartsCreator();
            }
            if (DispChartModel == null)
            {
                m_creator.CreateModelBase();
                CreateAxes(m_creator.TargetModel);
                // The zoom mode is fixed when the model is created, based on Data.IsSameRatio at
                // that moment, and defaults when Data is null.
                DispChartController = m_creator.CreateController(Data != null && Data.IsSameRatio ?
                    CChartPartsCreator.E_SW_ZOOM_TYPE.E_ZOOM_SAME_RATION : CChartPartsCreator.E_SW_ZOOM_TYPE.E_ZOOM_DEFALT);
                DispChartModel = m_creator.TargetModel;
            }
            return DispChartModel;
        }

        /// <summary>
        /// 選択中の軸を作る（[0]:Y軸、[1]:X軸）
        /// </summary>
        private void CreateAxes(PlotModel model)
        {
            // Rebuilt in a fixed order, index 0 the left Y axis and index 1 the bottom X axis;
            // FitAxes relies on these indices.
            model.Axes.Clear();
            bool isExtra = Data != null && Data.IsDispExtraGridLine;
            model.Axes.Add(m_creator.CreateAxisLine(AxisPosition.Left, Data?.SelectY?.Name ?? "", isExtra));
            model.Axes.Add(m_creator.CreateAxisLine(AxisPosition.Bottom, Data?.SelectX?.Name ?? "", isExtra));
        }

        /// <summary>
        /// 選択中の軸の値で系列の点を置き換える
        /// </summary>
        private void SetPoints(ScatterSeries scatter, List<XYPoint> points)
        {
            scatter.Points.Clear();
            // Failed conversions are dropped, so scatter.Points can be shorter than the input
            // list.
            scatter.Points.AddRange(points.Select(ToScatterPoint).Where(p => p != null));
        }

        /// <summary>
        /// 選択中の軸の値の点（値がない、または数値でない場合はnull）
        /// </summary>
        private ScatterPoint ToScatterPoint(XYPoint point)
        {
            // Without a selection, Id 0 is used, which reads the first element.
            int xId = Data?.SelectX?.Id ?? 0;
            int yId = Data?.SelectY?.Id ?? 0;
            // For example, with three X elements and xId 3, 3 <= 3 is true and the point is
            // skipped.
            if (point.X.ElementData.Count <= xId || point.Y.ElementData.Count <= yId)
            {
                return null;
            }
            double x = point.X.ElementData[xId];
            double y = point.Y.ElementData[yId];
            if (double.IsNaN(x) || double.IsInfinity(x) || double.IsNaN(y) || double.IsInfinity(y))
            {
                return null;
            }
            // Tag carries OptValue, so each plotted point keeps its own value even when earlier
            // points were dropped.
            return new ScatterPoint(x, y) { Tag = point.OptValue };
        }

        /// <summary>
        /// 登録済みの系列を削除する
        /// </summary>
        private void RemoveRegisted(List<(int, int, ScatterSeries, ChartViewSeries, List<double>)> items)
        {
            foreach (var item in items)
            {
                DispChartModel?.Series.Remove(item.Item3);
                m_registSeries.Remove(item);
            }
        }

        /// <summary>
        /// 表示を更新する（isUpdateChart:軸も作り直す）
        /// </summary>
        private void Refresh(bool isUpdateChart)
        {
            if (isUpdateChart)
            {
                // True rebuilds the axes and all points through UpdateDispChart.
                UpdateDispChart(null);
            }
            else if (DispChartModel != null)
            {
                // This path always fits both axes, whatever flags an earlier UpdateDispChart call
                // used.
                FitAxes(DispChartModel, true, true);
                DispChartModel.InvalidatePlot(true);
            }
        }

        /// <summary>
        /// 全系列の点の範囲で軸の表示範囲を調整する（調整メソッドがある軸のみ）
        /// </summary>
        private void FitAxes(PlotModel model, bool isFitX, bool isFitY)
        {
            // Only points that were actually plotted count; dropped NaN or missing values do not
            // affect the range.
            var points = m_registSeries.SelectMany(item => item.Item3.Points).ToList();
            // The axis count check guards the Axes[1] and Axes[0] lookups below.
            if (points.Count <= 0 || model.Axes.Count < 2)
            {
                return;
            }
            if (isFitX && FitXAxis != null)
            {
                // For example, plotted X values 2, 5 and 3 give FitXAxis(bottom axis, 2, 5).
                FitXAxis(model.Axes[1], points.Min(p => p.X), points.Max(p => p.X));
            }
            if (isFitY && FitYAxis != null)
            {
                FitYAxis(model.Axes[0], points.Min(p => p.Y), points.Max(p => p.Y));
            }
        }
        #endregion
    }
}

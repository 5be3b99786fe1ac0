/*
 * The R editor loads one measurement CSV through CMeasCsv and picks the points the two cursors
 * move over. It draws measurement, cursor, R and, for sweeps, pseudo-circle series with
 * CChartPartsCreator into an OxyPlot model. Calculate recomputes R: sweeps use DCR fitting with
 * the cursors as F1 and F2, while continuous and DC files use the average or a single point. Save
 * writes R and the range into the footer, saves the file and raises REditSaved. IsCalculated gates
 * Save; it is cleared on load, on a calculation-type change and on a cursor move. Cursor indexes
 * point into m_points, which equals Records outside sweep mode.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CalcDCR;
using DS.Helper;
using DS.LogSpace;
using OxyPlot;
using OxyPlot.Series;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// 測定ファイル1件のRの再編集（<see cref="PageResultEdit"/> のロジック）
    /// 2つのカーソルの区間でRを求め直し、測定CSVファイルのフッターに保存する
    /// </summary>
    class REditLogic : CNotificationObject
    {
        #region 定数
        /// <summary>系列の並び（CChartPartsCreator の系列番号）</summary>
        private const int SERI_MEAS = 0;
        private const int SERI_CURSOR = 1;
        private const int SERI_R = 2;
        private const int SERI_CIRCLE = 3;
        #endregion

        #region フィールド
        private readonly ILocalLog m_log;
        private readonly CLocalLogWrapper m_wlog;
        private readonly CMeasCsv m_measCsv;
        private readonly CChartPartsCreator m_creator = new CChartPartsCreator();
        /// <summary>
        /// This is the loaded CSV; Save changes its Footer in memory and then writes it back.
        /// </summary>
        private IDataMeasCsv m_data;
        /// <summary>カーソルで選ぶ点（掃引：DCR計算が使う有効点を周波数順、連続・直流：全レコード）</summary>
        private List<IDataMeasRecord> m_points = new List<IDataMeasRecord>();
        /// <summary>掃引のDCR計算結果</summary>
        private DataCalcDcrResult m_dcrResult;
        private double m_r;
        private bool m_isCalculated;
        private E_REDIT_COMMON_CALC_TYPE m_calcType;
        private PlotModel m_model;
        private PlotController m_controller;
        private string m_fileName;
        private List<E_REDIT_COMMON_CALC_TYPE> m_calcTypes = new List<E_REDIT_COMMON_CALC_TYPE>();
        #endregion

        #region プロパティ
        /// <summary>測定CSVファイル</summary>
        public string FileName
        {
            get { return m_fileName; }
            private set { SetProperty(ref m_fileName, value); }
        }

        /// <summary>測定モード</summary>
        public E_MEAS_MODE MeasMode { get; private set; }

        /// <summary>カーソル（[0]:A、[1]:B）</summary>
        public ObservableCollection<CREditCursorInfo> Cursors { get; } =
            new ObservableCollection<CREditCursorInfo> { new CREditCursorInfo(), new CREditCursorInfo() };

        /// <summary>選べる計算方法（掃引：フィッティング、連続・直流：平均または1点）</summary>
        public List<E_REDIT_COMMON_CALC_TYPE> CalcTypes
        {
            get { return m_calcTypes; }
            private set { SetProperty(ref m_calcTypes, value); }
        }

        /// <summary>計算方法</summary>
        public E_REDIT_COMMON_CALC_TYPE CalcType
        {
            get { return m_calcType; }
            set
            {
                // SetProperty returns true only for a real change, so picking the same method
                // keeps an existing result saveable.
                if (SetProperty(ref m_calcType, value))
                {
                    IsCalculated = false;
                }
            }
        }

        /// <summary>R（読み込んだ値、または求め直した値）</summary>
        public double R
        {
            get { return m_r; }
            private set { SetProperty(ref m_r, value); }
        }

        /// <summary>今のカーソルでRを求め直したか（保存できるか）</summary>
        public bool IsCalculated
        {
            get { return m_isCalculated; }
            private set { SetProperty(ref m_isCalculated, value); }
        }

        /// <summary>Rs-X（連続・直流は回数-R）の散布図</summary>
        public PlotModel Model
        {
            get { return m_model; }
            private set { SetProperty(ref m_model, value); }
        }

        /// <summary>散布図の操作（掃引は縦横比を保ったズーム）</summary>
        public PlotController Controller
        {
            get { return m_controller; }
            private set { SetProperty(ref m_controller, value); }
        }
        #endregion

        #region イベント
        /// <summary>Rを保存した</summary>
        public event EventHandler<REditEventArgs> REditSaved;
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public REditLogic(ILocalLog logger)
        {
            m_log = logger;
            m_wlog = new CLocalLogWrapper(GetType().Name, E_LOG_ID.APP);
            m_measCsv = new CMeasCsv(logger);
            // The two cursors are subscribed once, so every later Index change runs
            // Cursor_PropertyChanged.
            foreach (var cursor in Cursors)
            {
                cursor.PropertyChanged += Cursor_PropertyChanged;
            }
        }

        #region 公開メソッド
        /// <summary>
        /// 測定CSVファイルを読み込み、フッターのRと区間をカーソルに設定する
        /// </summary>
        public bool Load(string fileName)
        {
            CMeasCsv.E_ERR_CD err = m_measCsv.Load(fileName, out E_MEAS_MODE mode, out IDataMeasCsv data);
            if (err != CMeasCsv.E_ERR_CD.SUCCESS)
            {
                m_wlog.LogErr($"Load csv failed.(cd:{err}, {fileName})");
                return false;
            }
            FileName = fileName;
            MeasMode = mode;
            m_data = data;
            // The points are set before the cursors, because SetCursorValues clamps against
            // m_points.Count.
            m_points = GetEditPoints(data, mode);

            // Sweeps offer only FITTING. The other modes offer AVERAGE and ONE_POINT, with AVERAGE
            // first as the fallback.
            CalcTypes = mode == E_MEAS_MODE.AC_SWEEP ?
                new List<E_REDIT_COMMON_CALC_TYPE> { E_REDIT_COMMON_CALC_TYPE.FITTING } :
                new List<E_REDIT_COMMON_CALC_TYPE> { E_REDIT_COMMON_CALC_TYPE.AVERAGE, E_REDIT_COMMON_CALC_TYPE.ONE_POINT };
            DataMeasCsvFooterCommon footer = data.Footer.Common;
            // This is a reverse lookup of the footer's status text. If no entry matches, Key is
            // the enum's default value, and any type not offered for this mode falls back to
            // CalcTypes[0].
            var loadedType = CGDefine.CalcTypeToStrTbl.FirstOrDefault(item => item.Value == footer.CalcStatus).Key;
            CalcType = CalcTypes.Contains(loadedType) ? loadedType : CalcTypes[0];
            R = footer.R;

            // Model is null while the footer indexes are assigned, so the cursor handler clamps
            // them but UpdatePlots returns early. The explicit SetCursorValues calls then fill
            // Frequency, Rs and X after the model exists.
            Model = null;
            Cursors[0].Index = footer.IndexA;
            Cursors[1].Index = footer.IndexB;
            CreateModel();
            SetCursorValues(Cursors[0]);
            SetCursorValues(Cursors[1]);
            // After a load R holds the footer value, and Save refuses until Calculate succeeds.
            IsCalculated = false;
            UpdatePlots();
            return true;
        }

        /// <summary>
        /// カーソルの区間でRを求め直す（掃引：DCR、連続・直流：平均または1点）
        /// </summary>
        public bool Calculate()
        {
            // The cursor order does not matter: A at 7 and B at 3 give the range 3 to 7.
            int indexA = Math.Min(Cursors[0].Index, Cursors[1].Index);
            int indexB = Math.Max(Cursors[0].Index, Cursors[1].Index);
            bool isSucceeded;
            double r;
            if (MeasMode == E_MEAS_MODE.AC_SWEEP)
            {
                isSucceeded = CalcDcr(indexA, indexB, out r);
            }
            else
            {
                if (CalcType == E_REDIT_COMMON_CALC_TYPE.ONE_POINT)
                {
                    // One-point mode uses cursor A only, whatever B points to.
                    indexA = indexB = Cursors[0].Index;
                }
                isSucceeded = CalcCommonR(m_data, MeasMode, indexA, indexB, CalcType, out r);
            }
            // R is shown even when the calculation fails (0 from CalcCommonR, or the result's
            // DCR), but IsCalculated stays false so it cannot be saved.
            R = r;
            IsCalculated = isSucceeded;
            UpdatePlots();
            return isSucceeded;
        }

        /// <summary>
        /// 求め直したRを測定CSVファイルのフッターに保存し、保存を知らせる
        /// </summary>
        public bool Save()
        {
            if (!IsCalculated)
            {
                return false;
            }
            IDataMeasCsvFooter footer = m_data.Footer;
            bool isSet;
            if (MeasMode == E_MEAS_MODE.AC_SWEEP)
            {
                // The sweep footer takes F1Index and F2Index and the method details from the last
                // CalcDcr result, not from the cursors.
                isSet = m_measCsv.SetFooter(footer, R, E_REDIT_MODE.EDIT, m_dcrResult.F1Index, m_dcrResult.F2Index,
                    E_REDIT_COMMON_CALC_TYPE.FITTING, m_dcrResult.ExtraStatus, m_dcrResult.CalcStatus,
                    (int)m_dcrResult.ExtractMethodNo, (int)m_dcrResult.FittingMethodNo, m_dcrResult.DllVersion);
            }
            else
            {
                // The same index rules as Calculate apply, so the saved range matches the range
                // used to compute R.
                int indexA = Math.Min(Cursors[0].Index, Cursors[1].Index);
                int indexB = Math.Max(Cursors[0].Index, Cursors[1].Index);
                if (CalcType == E_REDIT_COMMON_CALC_TYPE.ONE_POINT)
                {
                    indexA = indexB = Cursors[0].Index;
                }
                isSet = m_measCsv.SetFooter(footer, R, E_REDIT_MODE.EDIT, indexA, indexB, CalcType);
            }
            if (!isSet)
            {
                return false;
            }

            // SetFooter changes the footer only in memory; this call writes the file, and the
            // event is raised only after it succeeds.
            CMeasCsv.E_ERR_CD err = m_measCsv.UpdateAndSaveFooter(m_data, FileName, MeasMode);
            if (err != CMeasCsv.E_ERR_CD.SUCCESS)
            {
                m_wlog.LogErr($"Failed to save R.(cd:{err}, {FileName})");
                return false;
            }
            REditSaved?.Invoke(this, new REditEventArgs(FileName));
            return true;
        }

        /// <summary>
        /// 連続・直流のR：区間[indexA, indexB]の有効なレコードの平均（連続はRp、直流はRdc）。1点は indexA の値
        /// </summary>
        /// <returns>区間に有効なレコードがあれば true</returns>
        public static bool CalcCommonR(IDataMeasCsv data, E_MEAS_MODE mode, int indexA, int indexB,
            E_REDIT_COMMON_CALC_TYPE calcType, out double r)
        {
            r = 0;
            if (calcType == E_REDIT_COMMON_CALC_TYPE.ONE_POINT)
            {
                indexB = indexA;
            }
            // A negative start or a reversed range is rejected. An end past the last record just
            // yields fewer items through Take: with 10 records, the range 8 to 12 reads records 8
            // and 9.
            if (indexA < 0 || indexB < indexA)
            {
                return false;
            }
            // Only records for which CheckRecordError returns true are kept, and NaN or infinite
            // values are dropped. For example, Rp values of 10, 12 and NaN average to 11.
            var values = data.Records.Skip(indexA).Take(indexB - indexA + 1)
                .Where(record => CMeasCsv.CheckRecordError(record, mode))
                .Select(record => GetRecordR(record, mode))
                .Where(value => !double.IsNaN(value) && !double.IsInfinity(value))
                .ToList();
            if (values.Count <= 0)
            {
                return false;
            }
            r = values.Average();
            return true;
        }
        #endregion

        #region 内部メソッド
        /// <summary>
        /// 掃引のR：カーソルの点を F1/F2 とした DCR（REDIT 抽出）
        /// </summary>
        private bool CalcDcr(int indexA, int indexB, out double r)
        {
            // The arrays come from m_points, so F1Pos and F2Pos index the same status-filtered,
            // frequency-sorted points as the cursors.
            var points = m_points.OfType<DataMeasCsvDataSweep>().ToList();
            var wrapper = new CDCRWrapper(m_log);
            var src = new DataMeasCalcDcr
            {
                Freqs = points.Select(p => p.Data.Freq.D).ToArray(),
                Rss = points.Select(p => p.Data.Rs.D).ToArray(),
                Xs = points.Select(p => p.Data.X.D).ToArray(),
                Stats = points.Select(p => p.Data.Status).ToArray(),
            };
            DataSettingCalcDcr settings = wrapper.GetSettingDefault();
            settings.ExtraMethodNo = E_DCR_EXTRA_METHOD.REDIT;
            settings.F1Pos = indexA;
            settings.F2Pos = indexB;

            // m_dcrResult is overwritten even on failure, and Save later reads its indexes and
            // methods.
            bool isSucceeded = wrapper.CalcDcr(src, settings, out m_dcrResult, true);
            r = m_dcrResult.DCR;
            if (!isSucceeded)
            {
                m_wlog.LogWrn($"Failed calc DCR in R edit.(F1:{indexA}, F2:{indexB}, {FileName})");
            }
            return isSucceeded;
        }

        /// <summary>
        /// カーソルで選ぶ点：掃引は DCR 計算と同じ有効点（CalcDCR の有効ステータス）を周波数順、連続・直流は全レコード
        /// </summary>
        private static List<IDataMeasRecord> GetEditPoints(IDataMeasCsv data, E_MEAS_MODE mode)
        {
            // Outside sweep mode every record is a point, so a cursor index equals the record
            // index that CalcCommonR uses.
            if (mode != E_MEAS_MODE.AC_SWEEP)
            {
                return data.Records.ToList();
            }
            // Only sweep records whose Status is a defined CTypes.EnmMeasStat value are kept,
            // sorted by ascending frequency.
            return data.Records.OfType<DataMeasCsvDataSweep>()
                .Where(record => Enum.IsDefined(typeof(CTypes.EnmMeasStat), record.Data.Status))
                .OrderBy(record => record.Data.Freq.D)
                .Cast<IDataMeasRecord>().ToList();
        }

        /// <summary>
        /// レコードのR（連続：Rp、直流：Rdc）
        /// </summary>
        private static double GetRecordR(IDataMeasRecord record, E_MEAS_MODE mode)
        {
            // The cast follows the mode; any non-DC record is expected to be a
            // DataMeasCsvDataCont.
            if (mode == E_MEAS_MODE.DC)
            {
                return ((DataMeasCsvDataDc)record).Data.Rdc.D;
            }
            var lcr = ((DataMeasCsvDataCont)record).Data;
            return CCalcPowderParams.GetRp(lcr.Rs.D, lcr.X.D);
        }

        /// <summary>
        /// 点の座標（掃引：Rs-X、連続・直流：回数-R）
        /// </summary>
        private ScatterPoint ToScatterPoint(int index)
        {
            // The index must lie inside m_points; cursor indexes are kept there by
            // SetCursorValues.
            IDataMeasRecord record = m_points[index];
            switch (record)
            {
                case DataMeasCsvDataSweep sweep:
                    // Sweep points are drawn as Rs against X; the other modes are drawn as the
                    // point index against R.
                    return new ScatterPoint(sweep.Data.Rs.D, sweep.Data.X.D);
                case DataMeasCsvDataDc dc:
                    return new ScatterPoint(index, dc.Data.Rdc.D);
                default:
                    return new ScatterPoint(index, GetRecordR(record, MeasMode));
            }
        }

        /// <summary>
        /// カーソルの番号が変わったら点の値を表示し、チャートを更新する
        /// </summary>
        private void Cursor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A clamped index returns here, but SetCursorValues then sets Index again. For
            // example, 50 with 20 points becomes 19, and that change runs this handler with a
            // valid index, which does the update.
            if (e.PropertyName != nameof(CREditCursorInfo.Index) || !SetCursorValues((CREditCursorInfo)sender))
            {
                return;
            }
            IsCalculated = false;
            UpdatePlots();
        }

        /// <summary>
        /// カーソルの番号を点の範囲に収め、その点の周波数・Rs（直流はRdc）・Xを設定する
        /// </summary>
        /// <returns>番号が範囲内だったとき true（範囲外は収めた番号で設定し直す）</returns>
        private bool SetCursorValues(CREditCursorInfo cursor)
        {
            // With no points the cursor is left unchanged.
            if (m_points.Count <= 0)
            {
                return false;
            }
            // The index is clamped to the range 0 to Count-1: -3 becomes 0.
            int index = Math.Max(0, Math.Min(m_points.Count - 1, cursor.Index));
            if (index != cursor.Index)
            {
                cursor.Index = index;
                return false;
            }
            IDataMeasRecord record = m_points[index];
            // Sweep and continuous records carry LCR data. DC records do not, so Frequency and X
            // become NaN and Rs holds Rdc.
            var lcr = (record as DataMeasCsvDataSweep)?.Data ?? (record as DataMeasCsvDataCont)?.Data;
            cursor.Frequency = lcr?.Freq.D ?? double.NaN;
            cursor.Rs = lcr?.Rs.D ?? ((DataMeasCsvDataDc)record).Data.Rdc.D;
            cursor.X = lcr?.X.D ?? double.NaN;
            return true;
        }

        /// <summary>
        /// チャートのモデルと操作を作る
        /// </summary>
        private void CreateModel()
        {
            bool isSweep = MeasMode == E_MEAS_MODE.AC_SWEEP;
            m_creator.CreateModelBase();
            // Sweeps use the MeasViewer.chartX resource for Y and a sweep resource for X. DC and
            // continuous files use their own Y title and "Count" for X.
            string titleY = isSweep ? CGFunc.GetResourceDictionaryString("MeasViewer.chartX") :
                CGFunc.GetResourceDictionaryString(MeasMode == E_MEAS_MODE.DC ?
                    "REditControl.plotViewREdit.Dc.AxisY.Title" : "REditControl.plotViewREdit.Cont.AxisY.Title");
            string titleX = isSweep ? CGFunc.GetResourceDictionaryString("REditControl.plotViewREdit.Sweep.AxisX.Title") : "Count";
            m_creator.AddAxis(m_creator.CreateAxisLine(OxyPlot.Axes.AxisPosition.Left, titleY, isSweep));
            m_creator.AddAxis(m_creator.CreateAxisLine(OxyPlot.Axes.AxisPosition.Bottom, titleX, isSweep));
            // Sweeps zoom with the same ratio on both axes, so the Rs-X plot keeps its shape.
            Controller = m_creator.CreateController(isSweep ?
                CChartPartsCreator.E_SW_ZOOM_TYPE.E_ZOOM_SAME_RATION : CChartPartsCreator.E_SW_ZOOM_TYPE.E_ZOOM_DEFALT);
            Model = m_creator.TargetModel;
        }

        /// <summary>
        /// 測定点、カーソル、R、疑似円（掃引）の系列を更新する
        /// </summary>
        private void UpdatePlots()
        {
            if (Model == null || m_points.Count <= 0)
            {
                return;
            }
            bool isSweep = MeasMode == E_MEAS_MODE.AC_SWEEP;
            // Sweep points are all drawn, since GetEditPoints already filtered them. The other
            // modes drop records that fail CheckRecordError but keep their index as X, so gaps
            // stay visible.
            var measPoints = Enumerable.Range(0, m_points.Count)
                .Where(i => isSweep || CMeasCsv.CheckRecordError(m_points[i], MeasMode))
                .Select(ToScatterPoint).ToList();
            int indexA = Math.Min(Cursors[0].Index, Cursors[1].Index);
            int indexB = Math.Max(Cursors[0].Index, Cursors[1].Index);
            var cursorPoints = Cursors.Select(cursor => ToScatterPoint(cursor.Index)).ToList();
            // No R marker is drawn when R equals the DCR default value. Sweeps mark R on the real
            // axis at (R, 0); the other modes draw a level line at R from indexA to indexB.
            var rPoints = R == CDCRWrapper.GetDcrDefaultValue() ? new List<ScatterPoint>() :
                isSweep ? new List<ScatterPoint> { new ScatterPoint(R, 0) } :
                new List<ScatterPoint> { new ScatterPoint(indexA, R), new ScatterPoint(indexB, R) };

            m_creator.RegistPlots(SERI_MEAS, measPoints, CChartEditData.GetLegendTitleFromFileName(FileName), SERI_MEAS);
            m_creator.RegistPlots(SERI_CURSOR, cursorPoints, "A, B", SERI_CURSOR);
            m_creator.RegistPlots(SERI_R, rPoints, CGFunc.GetResourceDictionaryString("REditControl.plotViewREdit.R.Text"), SERI_R);
            if (isSweep)
            {
                // 疑似円：カーソルの区間の点に最小二乗で当てはめた円（中心・半径は CreateVirtualCircle が求める）
                var range = Enumerable.Range(indexA, indexB - indexA + 1).Select(ToScatterPoint).ToList();
                // A circle needs at least 3 points. Cursors at 2 and 3 give two points and an
                // empty list, which still replaces any earlier circle.
                var circle = 3 <= range.Count ? new PseudoCircle(0, 0, 0).CreateVirtualCircle(range) : new List<ScatterPoint>();
                m_creator.RegistPlots(SERI_CIRCLE, circle, "Pseudo circle", SERI_CIRCLE);
            }
            m_creator.Disp(true);
        }
        #endregion
    }
}

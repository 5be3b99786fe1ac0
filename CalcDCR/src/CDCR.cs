/*
 * Estimates a DCR value from frequency-swept Rs/X measurement points by fitting a circle to them
 * in the Rs–X plane. Calc first reorders the input arrays by frequency. It then picks the
 * frequency window f1..f2 either from the caller's positions or, in AUTO mode, from the X peak and
 * X valley, trimming one side of the data when the peak lies above the valley. The points inside
 * the window feed a least-squares fit of Rs² + X² + a·Rs + b·X + c = 0, and DCR is the larger Rs
 * where that circle crosses X = 0. Statuses, intermediate matrices and the fitted circle are kept
 * in instance fields, so each Calc call overwrites the previous run's results and the getters read
 * them afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using CalcDCR.DS.Helper;

namespace CalcDCR
{
    /// <summary>
    /// One instance holds a single run's state: every step communicates through the m_ fields, so
    /// two Calc calls on the same instance at once would share and overwrite them.
    /// </summary>
    public class CDCR
    {
        // ------------ 抽出処理ステータス ------------------------
        public const int EXTRA_STAT_OTHER = -1;  //その他
        /// <summary>
        /// These public codes equal the E_EXTRA_STATUS values one for one, so the extraStatus out
        /// value of Calc can be compared with them directly.
        /// </summary>
        public const int EXTRA_STAT_SUCCESS = 0;  //抽出成功
        public const int EXTRA_STAT_ERR_CONSISTENCY = 1;  //データ抽出エラーとした場合の整合性エラー
        public const int EXTRA_STAT_ERR_NOT_ENOUGH_NUM = 2;  //データ抽出エラーとした場合の点数不足
        public const int EXTRA_STAT_ERR_NOT_ENOUGH_LEFT = 3;  //ノイズ削除後にf1/f2が再抽出された場合の点数不足（残り点数）
        public const int EXTRA_STAT_ERR_F1_GRATE_F2 = 4;  //データ抽出エラーとした場合でF1 > F2
        public const int EXTRA_STAT_ERR_F1_EQUAL_F2 = 5;  //データ抽出エラーとした場合でF1 == F2

        // ------------ 計算処理ステータス ------------------------
        public const int CALC_STAT_OTHER = -1;  //その他
        /// <summary>
        /// Same mapping for E_CALC_STATUS; OTHER and INTERNAL_ERR both equal -1, so a caller cannot
        /// tell them apart by value.
        /// </summary>
        public const int CALC_STAT_SUCCESS = 0;  //計算成功
        public const int CALC_STAT_ERR_CONSISTENCY = 1;  //計算エラーとした場合の整合性エラー
        public const int CALC_STAT_ERR_DET_A_0 = 2;  //計算エラーとした場合の行列式がゼロ
        public const int CALC_STAT_ERR_AVG_X_0 = 3;  //計算エラーとした場合の残差平均がゼロ
        public const int CALC_STAT_ERR_D_LESS_EQUAL_0 = 4;  //計算エラーとした場合の判別式Dが0以下
        public const int CALC_STAT_ERR_INTERNAL_ERR = -1;  // その他内部エラー;

        // ------------ 演算用フィッティング方法 ----------------------
        private const int FITTING_METHOD_NO = 0;  // 円当てはめ法；

        // ------------ 演算用周波数指定方法 ----------------------
        private const int FREQ_CALC_METHOD_NO = 0;  // 0即値＝適正点がなくて,F1/F2参照

        // ------------ 抽出点数閾値 ------------------------------
        private const int POINT_MIN = 20;
        /// <summary>
        /// ExtractData rejects the run with ERR_CONSIS_COUNT_OUT_RANGE unless the number of points
        /// with a valid measurement status lies between POINT_MIN and POINT_MAX inclusive, e.g. 19
        /// or 1000 valid points fail while 20 pass.
        /// </summary>
        private const int POINT_MAX = 999;

        // ------------ DCR演算エラー値 --------------------------
        private const int DCR_ERR_VAL = -2000;  // DCR演算エラー値

        // ------------ 擬似円点数 ------------------------------
        private const int PSEUDO_PLOT_NUM = 64;

        // ------------ Dump 関連 --------------------------
        private const string DUMP_FILE_TARGET_POINTS = @".\target_points.csv";
        /// <summary>
        /// The dump paths are relative, so the CSV files land in the process's current directory,
        /// and each dump overwrites the previous files.
        /// </summary>
        private const string DUMP_FILE_CALC_RESULT = @".\calc_result.csv";
        private const string DUMP_FILE_PSEUDO = @".\pseudo.csv";

        /// <summary>
        /// Extraction and calculation statuses are written by several methods and read back in
        /// their finally blocks; CalcCore also relies on the m_extraStatus left by the extraction
        /// step.
        /// </summary>
        private E_EXTRA_STATUS m_extraStatus;
        /// <summary>
        /// Set only by ExtractData when it rejects the input arrays, and reported to callers as
        /// ExtraConsistDtlStatus.
        /// </summary>
        private E_EXTRA_CONSIS_DTL m_consisDtlCd;
        private E_CALC_STATUS m_calcStatus;
        /// <summary>
        /// Normal-equation matrix, its inverse, right-hand vector and solution from the last fit;
        /// m_vecotrU holds the circle coefficients (a, b, c) read by the beta, DCR and
        /// pseudo-circle steps, so CalcInvAV must run before them.
        /// </summary>
        private Matrix<double> m_matrixA;
        private Matrix<double> m_invertA;
        private Vector<double> m_vectorV;
        private Vector<double> m_vecotrU;
        private bool m_isDump = false;
        /// <summary>
        /// m_thresh_count is the minimum number of points in the closed range [f1, f2];
        /// m_thresh_remain is the minimum number of filtered points that must survive
        /// RemoveNoisePoint before f1/f2 are searched again.
        /// </summary>
        private int m_thresh_count = 10;
        private int m_thresh_remain = 10;
        /// <summary>
        /// Copy of the sorted input arrays, used only to print the input table in Dump.
        /// </summary>
        private DataDcrInput m_inDataBk = new DataDcrInput();
        private DataDcrOutput m_dcrOutput = new DataDcrOutput();
        private DataDcrAnalysisInfo m_analysisInfo = new DataDcrAnalysisInfo();
        private OutputData m_output = new OutputData();
        private DataDcrPseudoCircle m_pseudoCircle = new DataDcrPseudoCircle();

        /// <summary>
        /// Pos is the point's index in the status-filtered list built by ExtractData, not its index
        /// in the caller's arrays, because positions are counted only for points that pass
        /// IsValidMeasStat.
        /// </summary>
        public class InPoint
        {
            public int Pos { get; set; }
            public double Freq { get; set; }
            public double Rs { get; set; }
            public double X { get; set; }
            public int Status { get; set; }
        }

        /// <summary>
        /// Compared with DataExtraMethodNo: REDIT is 0 and AUTO is 1, and Calc sends any value
        /// other than 1 down the caller-specified f1/f2 path.
        /// </summary>
        private enum E_EXTRACT_METHOD
        {
            REDIT,
            AUTO,
        }

        private enum E_EXTRA_STATUS
        {
            SUCCESS = 0,  //抽出成功
            EXCEPTION_OTHER = -1,  //その他
            ERR_CONSISTENCY = 1,  //データ抽出エラーとした場合の整合性エラー
            NOT_ENOUGH_NUM = 2,  //データ抽出エラーとした場合の点数不足
            NOT_ENOUGH_LEFT = 3,  //ノイズ削除後にf1/f2が再抽出された場合の点数不足（残り点数）
            F1_GRATE_F2 = 4,  //データ抽出エラーとした場合でF1 > F2
            F1_EQUAL_F2 = 5,  //データ抽出エラーとした場合でF1 = F2
        }

        /// <summary>
        /// Detail codes start at 101, so they do not overlap the plain extraction status values.
        /// </summary>
        private enum E_EXTRA_CONSIS_DTL
        {
            SUCCESS = 0,  //成功
            ERR_CONSIS_NOT_SET = 101,  //いずれかの配列に要素なし
            ERR_CONSIS_COUNT_MISMATCH = 102,  //パラメータ数不一致
            ERR_CONSIS_COUNT_OUT_RANGE = 103,  //パラメータ数レンジ外
            ERR_CONSIS_NON_NUMERIC = 104,  // 数値が非数か無限大
        }

        private enum E_CALC_STATUS
        {
            SUCCESS = 0,  //計算成功
            EXCEPTION_OTHER = -1,  //その他
            ERR_CONSISTENCY = 1,  //計算エラーとした場合の整合性エラー
            DET_A_0 = 2,  //計算エラーとした場合の行列式がゼロ
            AVG_X_0 = 3,  //計算エラーとした場合の残差平均がゼロ
            D_LESS_EQUAL_0 = 4,  //計算エラーとした場合の判別式Dが0以下
            INTERNAL_ERR = -1,  //その他内部エラー
        }

        /// <summary>
        /// メイン処理
        /// </summary>
        /// <param name="isPseudoCircle">疑似円フラグ（false:疑似円無、true:疑似円有）</param>
        public bool Calc(DataDcrInput inData, DataDcrOutput outData, out int extraStatus, out int calcStatus, bool isPseudoCircle = false)
        {
            // Sorting also remaps F1Pos/F2Pos, so the positions used below refer to
            // ascending-frequency order.
            inData = SortInputData(inData);

            // AUTO derives f1/f2 from the X extremes; every other method number uses the caller's
            // F1Pos/F2Pos via SetCore, whose positions are echoed into outData before any check.
            if (inData.DataExtraMethodNo == (int)E_EXTRACT_METHOD.AUTO)
            {
                ExtractCore(inData, out extraStatus, out calcStatus);
            }
            else
            {
                SetCore(inData, out extraStatus);
                outData.F1Index = inData.F1Pos;
                outData.F2Index = inData.F2Pos;
            }

            //抽出処理がエラーなら計算処理はスルー
            if (extraStatus != (int)E_EXTRA_STATUS.SUCCESS)
            {
                // An exception during extraction maps to calc status EXCEPTION_OTHER, and every
                // other extraction failure maps to ERR_CONSISTENCY; DCR is then set to the -2000
                // error value without fitting.
                if (extraStatus == (int)E_EXTRA_STATUS.EXCEPTION_OTHER)
                {
                    calcStatus = (int)E_CALC_STATUS.EXCEPTION_OTHER;
                }
                else
                {
                    calcStatus = (int)E_CALC_STATUS.ERR_CONSISTENCY;
                }
                m_output.ExtraStatus = extraStatus;
                m_output.ExtraConsistDtlStatus = (int)m_consisDtlCd;
                m_output.CalcStatus = calcStatus;
                outData.StatusCode = calcStatus;
                outData.DCR = DCR_ERR_VAL;
                return false;
            }

            bool ret;
            // CalcCore copies f1/f2 and their indices from m_output into outData, then runs the
            // fit; its result is the result of Calc.
            ret = CalcCore(outData, out calcStatus, isPseudoCircle);

            // These three fields are filled only on the path that reaches CalcCore, whether or not
            // the fit succeeds.
            outData.DllVersion = GetDllVersion();
            outData.FittingMethodNo = FITTING_METHOD_NO;
            outData.FreqMethodNo = FREQ_CALC_METHOD_NO;

            return ret;
        }

        /// <summary>
        /// 計算結果取得
        /// </summary>
        public DataDcrAnalysisInfo GetAnalysisInfo()
        {
            // Returns the field itself, which CalcMatrixA, CalcVectorV, CalcInvAV and CalcCore
            // fill in place, so its contents change on the next Calc.
            return m_analysisInfo;
        }

        public DataDcrPseudoCircle GetPseudoCircle()
        {
            // Holds the circle from the latest run that built one, which happens when
            // isPseudoCircle is true or dump is enabled; otherwise it keeps an earlier value or
            // the initial empty object.
            return m_pseudoCircle;
        }

        public OutputData GetInterData()
        {
            // Intermediate record of statuses, f1/f2, fit coefficients and point lists, updated by
            // every extraction and calculation step.
            return m_output;
        }

        /// <summary>
        /// 抽出点数閾値セット
        /// </summary>
        public void SetJudgeThresh(int threshCount, int threshRemain)
        {
            // Read during extraction, so new thresholds apply from the next Calc call.
            m_thresh_count = threshCount;
            m_thresh_remain = threshRemain;
        }

        /// <summary>
        /// Dump有効
        /// </summary>
        public void EnableDump(bool isDump)
        {
            // When enabled, a successful fit writes three CSV files and also builds the pseudo
            // circle.
            m_isDump = isDump;
        }


        /// <summary>
        /// 外部指定のf1/f2による抽出処理
        /// </summary>
        private void SetCore(DataDcrInput inData, out int status)
        {
            // Extraction for caller-given positions: it validates and filters the arrays, orders
            // the two frequencies, then requires enough points between them. The finally block
            // publishes m_extraStatus to the out parameter and to m_output on every exit path.
            status = (int)E_EXTRA_STATUS.SUCCESS;
            m_extraStatus = E_EXTRA_STATUS.SUCCESS;
            try
            {
                //データ抽出
                CopyInData(inData);
                // ExtractData has already recorded the detail code; here only the top-level status
                // becomes ERR_CONSISTENCY.
                if (!ExtractData(inData))
                {
                    m_extraStatus = E_EXTRA_STATUS.ERR_CONSISTENCY;
                    return;
                }

                double f1 = 0.0f;
                double f2 = 0.0f;
                int f1pos = 0;
                int f2pos = 0;
                // Positions index the filtered list m_siftDataList; a position outside it throws,
                // and the catch turns that into EXCEPTION_OTHER.
                f1 = m_siftDataList[inData.F1Pos].Freq;
                f2 = m_siftDataList[inData.F2Pos].Freq;
                f1pos = inData.F1Pos;
                f2pos = inData.F2Pos;

                //F1、F2関係チェック
                if (f2 < f1)
                {
                    // Swap so f1 is the lower frequency, moving the positions with their
                    // frequencies; e.g. positions 30 and 5 with frequencies 900 and 100 become
                    // f1=100 at 5 and f2=900 at 30.
                    var tmp = f2;
                    f2 = f1;
                    f1 = tmp;
                    var tmppos = f2pos;
                    f2pos = f1pos;
                    f1pos = tmppos;
                }

                // On failure CheckPointDataF1gtF2 has already set m_extraStatus, and m_output
                // keeps its previous f1/f2.
                if (!CheckPointDataF1gtF2(f1, f2))
                {
                    return;
                }

                m_output.F1 = f1;
                m_output.F2 = f2;
                m_output.F1Index = f1pos;
                m_output.F2Index = f2pos;
                return;
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Debug.Write(e.ToString());
                m_extraStatus = E_EXTRA_STATUS.EXCEPTION_OTHER;
            }
            finally
            {
                // Runs after the returns above too, so status reflects whatever the checks stored.
                status = (int)m_extraStatus;
                m_output.ExtraStatus = (int)m_extraStatus;
                m_output.ExtraConsistDtlStatus = (int)m_consisDtlCd;
            }
        }

        /// <summary>
        /// 入力データ整列
        /// </summary>
        private DataDcrInput SortInputData(DataDcrInput inData)
        {
            // Returns a new input whose four arrays are reordered by ascending frequency in step,
            // with F1Pos/F2Pos moved to follow their points.
            DataDcrInput sortedInput = new DataDcrInput();

            if (inData == null)
            {
                return null;
            }

            // Zero or one frequency cannot be out of order, so a plain copy is returned.
            if (inData.FreqsList == null || inData.FreqsList.Length <= 1)
            {
                sortedInput.Copy(inData);
                return sortedInput;
            }

            sortedInput.Copy(inData);

            // インデックス付きのFreqsListを生成し、Freqの値でソート
            var sortedFreqs = inData.FreqsList
                .Select((value, index) => new { Frequency = value, OriginalIndex = index })
                .OrderBy(item => item.Frequency)
                .ToArray();

            // ソート後のFreqsListを生成
            double[] sortedFreqsList = sortedFreqs.Select(item => item.Frequency).ToArray();

            // すでにソート済みの場合はそのまま返す
            if (sortedFreqsList.SequenceEqual(inData.FreqsList))
            {
                return sortedInput;
            }

            // Companion arrays that are missing or differ in length cannot be reordered with the
            // frequencies, so the copy is returned unsorted and ExtractData later rejects it.
            if (inData.RsList == null || inData.XList == null || inData.StatList == null ||
                inData.RsList.Length != inData.FreqsList.Length ||
                inData.XList.Length != inData.FreqsList.Length ||
                inData.StatList.Length != inData.FreqsList.Length)
            {
                return sortedInput;
            }

            // 残りの配列もソートされた順序に基づいて並び替える
            sortedInput.FreqsList = sortedFreqsList;
            // LINQ OrderBy is stable, so equal frequencies keep their input order, and each array
            // is gathered through the same OriginalIndex so rows stay aligned.
            sortedInput.RsList = sortedFreqs.Select(item => inData.RsList[item.OriginalIndex]).ToArray();
            sortedInput.XList = sortedFreqs.Select(item => inData.XList[item.OriginalIndex]).ToArray();
            sortedInput.StatList = sortedFreqs.Select(item => inData.StatList[item.OriginalIndex]).ToArray();

            // F1Pos goes to the first sorted slot holding its frequency and F2Pos (below) to the
            // last, so duplicated frequencies widen the window; e.g. frequencies [3, 1, 2] with
            // F1Pos 1 and F2Pos 0 become [1, 2, 3] with F1Pos 0 and F2Pos 2.
            if (0 <= sortedInput.F1Pos && sortedInput.F1Pos < inData.FreqsList.Length)
            {
                // インデックスをソート後の位置に移動する
                var cur = Array.IndexOf(sortedFreqsList, inData.FreqsList[sortedInput.F1Pos]);
                if (cur >= 0)
                {
                    sortedInput.F1Pos = cur;
                }
            }

            if (0 <= sortedInput.F2Pos && sortedInput.F2Pos < inData.FreqsList.Length)
            {
                // インデックスをソート後の位置に移動する
                var cur = Array.LastIndexOf(sortedFreqsList, inData.FreqsList[sortedInput.F2Pos]);
                if (cur >= 0)
                {
                    sortedInput.F2Pos = cur;
                }
            }

            return sortedInput;
        }

        /// <summary>
        /// m_siftDataList holds the status-filtered points and may be trimmed by RemoveNoisePoint;
        /// m_targetDataList holds the points inside [f1, f2] that the fit uses.
        /// </summary>
        private List<InPoint> m_siftDataList = new List<InPoint>();
        private List<InPoint> m_targetDataList = new List<InPoint>();
        private List<InPoint> m_targetDataListBkup = new List<InPoint>();
        /// <summary>
        /// Automatic extraction: it filters the input, takes f1 at the X peak and f2 at the X
        /// valley, and when the peak lies at a higher frequency than the valley, trims noise and
        /// searches again. Results go to m_output and m_targetDataList; the returned DataDcrInput
        /// mirrors the filtered arrays and chosen positions.
        /// </summary>
        private DataDcrInput ExtractCore(DataDcrInput inData, out int extraStatus, out int calcStatus)
        {
            DataDcrInput outInput = new DataDcrInput();

            extraStatus = 0; calcStatus = 0;
            m_extraStatus = E_EXTRA_STATUS.SUCCESS;
            m_calcStatus = E_CALC_STATUS.SUCCESS;

            outInput.DataExtraMethodNo = inData.DataExtraMethodNo;
            outInput.FittingMethodNo = inData.FittingMethodNo;
            outInput.F1Pos = inData.F1Pos;
            outInput.F2Pos = inData.F2Pos;

            try
            {
                //データの抽出
                CopyInData(inData);
                if (!ExtractData(inData))
                {
                    m_extraStatus = E_EXTRA_STATUS.ERR_CONSISTENCY;
                    return outInput;
                }

                // A new list is taken here, so later RemoveNoisePoint calls do not shrink
                // InAllPoints.
                m_output.InAllPoints = new List<CDCR.InPoint>(m_siftDataList);

                outInput.FreqsList = m_siftDataList.Select(item => item.Freq).ToArray();
                outInput.RsList = m_siftDataList.Select(item => item.Rs).ToArray();
                outInput.XList = m_siftDataList.Select(item => item.X).ToArray();
                outInput.StatList = m_siftDataList.Select(item => item.Status).ToArray();

                double f1 = 0.0;
                double f2 = 0.0;
                int f1pos = 0;
                int f2pos = 0;

                // f1/f2 are computed from X when the method is AUTO or either position is negative
                // or greater than the filtered count; Calc calls this method only in AUTO mode.
                if (inData.DataExtraMethodNo == (int)E_EXTRACT_METHOD.AUTO ||
                    inData.F1Pos < 0 || inData.F2Pos < 0 ||
                    inData.F1Pos > m_siftDataList.Count || inData.F2Pos > m_siftDataList.Count)
                { //外部指定しなかった場合はXからf1/f2を算出
                    (var f1p, var f2p) = CalcF1F2(m_siftDataList);
                    // When the peak frequency is not above the valley frequency, the window is
                    // simply [peak, valley]; e.g. a peak at 100 and a valley at 400 give f1=100
                    // and f2=400.
                    f1 = f1p.Freq;
                    f2 = f2p.Freq;
                    if (f1 <= f2)
                    {
                        if (!CheckPointDataF1gtF2(f1, f2))
                        {
                            return outInput;
                        }
                    }
                    else
                    {
                        // Peak above valley: CheckPointDataF2gtF1 trims one side of the data and
                        // picks new extremes, returning them through the ref parameters, so f1/f2
                        // are read again below.
                        if (!CheckPointDataF2gtF1(ref f1p, ref f2p))
                        {
                            return outInput;
                        }
                        f1 = f1p.Freq;
                        f2 = f2p.Freq;
                    }
                    // Positions come from the chosen InPoint objects, so they are indices into the
                    // filtered list.
                    outInput.F1Pos = f1pos = f1p.Pos;
                    outInput.F2Pos = f2pos = f2p.Pos;
                }
                else
                { //外部指定があった場合
                    f1 = m_siftDataList[inData.F1Pos].Freq;
                    f2 = m_siftDataList[inData.F2Pos].Freq;
                    f1pos = inData.F1Pos;
                    f2pos = inData.F2Pos;

                    //f1/f2の関係チェック
                    if (f2 < f1)
                    {
                        var tmp = f2;
                        f2 = f1;
                        f1 = tmp;
                        var tmppos = f2pos;
                        f2pos = f1pos;
                        f1pos = tmppos;
                    }

                    if (!CheckPointDataF1gtF2(f1, f2))
                    {
                        return outInput;
                    }
                }

                // Reached only after the point-count check has passed, so the f1/f2 stored here
                // match the window held in m_targetDataList.
                m_output.F1 = f1;
                m_output.F2 = f2;
                m_output.F1Index = f1pos;
                m_output.F2Index = f2pos;
                return outInput;
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Debug.Write(e.ToString());
                // A status already set by a check is kept; only an untouched SUCCESS becomes
                // EXCEPTION_OTHER.
                if (m_extraStatus == E_EXTRA_STATUS.SUCCESS)
                {
                    m_extraStatus = E_EXTRA_STATUS.EXCEPTION_OTHER;
                }
                return outInput;
            }
            finally
            {
                // Also derives the calc status from a failed extraction, using the same mapping as
                // Calc.
                extraStatus = (int)m_extraStatus;
                m_output.ExtraStatus = extraStatus;
                m_output.ExtraConsistDtlStatus = (int)m_consisDtlCd;
                if (m_extraStatus != E_EXTRA_STATUS.SUCCESS)
                {
                    if(m_extraStatus == E_EXTRA_STATUS.EXCEPTION_OTHER)
                    {
                        m_calcStatus = E_CALC_STATUS.EXCEPTION_OTHER;
                    }
                    else
                    {
                        m_calcStatus = E_CALC_STATUS.ERR_CONSISTENCY;
                    }
                    calcStatus = (int)m_calcStatus;
                    m_output.CalcStatus = calcStatus;
                }
            }
        }

        #region 入力データコピー
        /// <summary>
        /// 入力データコピー
        /// </summary>
        /// <param name="src">コピー元</param>
        private void CopyInData(DataDcrInput src)
        {
            // ToArray creates new arrays, so later changes to the caller's arrays do not alter the
            // dump table; null arrays stay null.
            m_inDataBk.FreqsList = src.FreqsList?.ToArray();
            m_inDataBk.RsList = src.RsList?.ToArray();
            m_inDataBk.XList = src.XList?.ToArray();
            m_inDataBk.StatList = src.StatList?.ToArray();

            m_inDataBk.DataExtraMethodNo = src.DataExtraMethodNo;
            m_inDataBk.FittingMethodNo = src.FittingMethodNo;
            m_inDataBk.F1Pos = src.F1Pos;
            m_inDataBk.F2Pos = src.F2Pos;
        }
        #endregion

        /// <summary>
        /// ノイズ点削除
        /// </summary>
        private void RemoveNoisePoint(double f1, double f2)
        {
            // Called when f1 > f2, so left (below f1) and right (above f2) overlap; the side with
            // fewer points is removed, and a tie removes the left. E.g. frequencies 1..10 with
            // f1=7 and f2=3: left has 6 points and right has 7, so frequencies below 7 are removed
            // and 7..10 remain.
            var left = m_siftDataList.Where(pos => f1 > pos.Freq);
            var right = m_siftDataList.Where(pos => f2 < pos.Freq);
            // Both queries are lazy and are evaluated here and in the count comparison, before
            // RemoveAll changes the list; if nothing lies outside, the list is kept.
            if (!left.Any() && !right.Any())
            {
                return; //削除点数ゼロにするような削除は無視する
            }

            // 削除点数が少ない方を削除するが、同点の場合は左方から削除
            if (left.Count() <= right.Count())
                m_siftDataList.RemoveAll(pos => pos.Freq < f1);
            else
                m_siftDataList.RemoveAll(pos => pos.Freq > f2);
        }

        /// <summary>
        /// F1f2点数チェック
        /// </summary>
        private bool CheckPointDataF1gtF2(double f1, double f2)
        {
            // Equal frequencies only record F1_EQUAL_F2 and counting still runs: a later shortage
            // overwrites it with NOT_ENOUGH_NUM, while a passing count returns true with
            // F1_EQUAL_F2 still stored, which Calc treats as an extraction failure.
            if (f1 == f2)
            {
                m_extraStatus = E_EXTRA_STATUS.F1_EQUAL_F2;
            }

            //targetとなる点をカウント
            var tmpData = m_siftDataList.Where(pos => f1 <= pos.Freq && pos.Freq <= f2);
            // Bounds are inclusive; Any() makes an empty window fail even with a threshold of zero
            // or less.
            if (tmpData.Any() && tmpData.Count() >= m_thresh_count)
            {
                // Materialised into a list, so the fit works on a fixed snapshot of the window.
                m_targetDataList = tmpData.ToList();
                return true;
            }
            m_extraStatus = E_EXTRA_STATUS.NOT_ENOUGH_NUM;
            return false;
        }

        /// <summary>
        /// F1f2点数チェック（ノイズ除去時：Fシフト対応）
        /// </summary>
        /// <param name="f1p">入力f1ポイント</param>
        /// <param name="f2p">入力f2ポイント</param>
        private bool CheckPointDataF2gtF1(ref InPoint f1p, ref InPoint f2p)
        {
            // Trimming changes m_siftDataList itself, so the target window and the dump's Remain
            // column see only the kept side.
            RemoveNoisePoint(f1p.Freq, f2p.Freq);

            // If fewer than m_thresh_remain points are left, the run stops with NOT_ENOUGH_LEFT
            // before searching again.
            if (m_siftDataList.Count < m_thresh_remain)
            {
                m_extraStatus = E_EXTRA_STATUS.NOT_ENOUGH_LEFT;
                return false;
            }

            //残った点の中から極値を取得し、再度f1/f2を算出
            var (outF1p, outF2p) = CalcF1F2(m_siftDataList);

            //f1/f2が同じ場合はエラーにする
            if (outF1p.Freq == outF2p.Freq)
            {
                m_extraStatus = E_EXTRA_STATUS.F1_EQUAL_F2;
                return false;
            }

            //F1>F2の場合はエラーにする
            if (outF2p.Freq < outF1p.Freq)
            {
                // The new extremes must now be in ascending order; an order that is still reversed
                // ends the run with F1_GRATE_F2 rather than trimming again.
                m_extraStatus = E_EXTRA_STATUS.F1_GRATE_F2;
                return false;
            }

            if (!CheckPointDataF1gtF2(outF1p.Freq, outF2p.Freq))
            {
                //m_extraStatus設定はF1gtF2Checkで実施済み
                return false;
            }

            // The caller's points are replaced only on success, so the caller then reads the new
            // frequencies and positions.
            f1p = outF1p;
            f2p = outF2p;

            return true;
        }

        /// <summary>
        /// Picks the X maximum as f1 and the X minimum as f2, each tie broken toward the higher
        /// frequency; on an empty list both are null.
        /// </summary>
        private (InPoint, InPoint) CalcF1F2(List<InPoint> pointData)
        {
            var f1 = pointData.OrderByDescending(pos => pos.X).ThenByDescending(pos => pos.Freq).FirstOrDefault(); //Xのピーク／複数あれば大きいほうの周波数
            var f2 = pointData.OrderBy(pos => pos.X).ThenByDescending(pos => pos.Freq).FirstOrDefault(); //Xの谷／複数あれば大きいほうの周波数
            return (f1, f2);
        }

        #region 入力データ取得
        /// <summary>
        /// Rebuilds m_siftDataList from scratch. It checks that the four arrays exist and share a
        /// length, and that Freq, Rs and X are finite, then keeps only points with an accepted
        /// status and checks how many remain. Each failure sets m_consisDtlCd and returns false.
        /// </summary>
        private bool ExtractData(DataDcrInput inData)
        {
            m_siftDataList.Clear();

            if (inData.FreqsList == null || inData.FreqsList.Length == 0 ||
                inData.RsList == null || inData.RsList.Length == 0 ||
                inData.XList == null || inData.XList.Length == 0 ||
                inData.StatList == null || inData.StatList.Length == 0
                )
            { //配列要素がnullか要素ゼロの場合はここでスルー
                m_consisDtlCd = E_EXTRA_CONSIS_DTL.ERR_CONSIS_NOT_SET;
                return false;
            }

            if (inData.FreqsList.Length != inData.RsList.Length ||
                inData.FreqsList.Length != inData.XList.Length ||
                inData.FreqsList.Length != inData.StatList.Length
                )
            { //配列長が一致しない場合はここでスルー
                m_consisDtlCd = E_EXTRA_CONSIS_DTL.ERR_CONSIS_COUNT_MISMATCH;
                return false;
            }

            for (int idx = 0; idx < inData.FreqsList.Length; idx++)
            {
                // StatList holds ints, so only the three double arrays are checked for NaN and
                // infinity; the whole input is rejected on the first bad value.
                if (double.IsNaN(inData.FreqsList[idx]) || double.IsInfinity(inData.FreqsList[idx]) ||
                    double.IsNaN(inData.RsList[idx]) || double.IsInfinity(inData.RsList[idx]) ||
                    double.IsNaN(inData.XList[idx]) || double.IsInfinity(inData.XList[idx])
                    )
                { // いずれかが非数か無限大の場合はエラー
                    m_consisDtlCd = E_EXTRA_CONSIS_DTL.ERR_CONSIS_NOT_SET; // Notsetのまま行く；
                    return false;
                }
            }

            // pos counts only kept points, so Pos values run 0..n-1 over the filtered list.
            int pos = 0;
            for (int i = 0; i < inData.FreqsList.Length; i++)
            {
                if (IsValidMeasStat(inData.StatList[i]))
                { //測定ステータスが有効な点のみ追加
                    m_siftDataList.Add(new InPoint() { Pos = pos++, Freq = inData.FreqsList[i], Rs = inData.RsList[i], X = inData.XList[i], Status = inData.StatList[i] });
                }
            }
            if (m_siftDataList.Count < POINT_MIN || POINT_MAX < m_siftDataList.Count)
            {
                m_consisDtlCd = E_EXTRA_CONSIS_DTL.ERR_CONSIS_COUNT_OUT_RANGE;
                return false;
            }

            return true;
        }
        /// <summary>
        /// Six measurement statuses count as usable; any other value drops the point before f1/f2
        /// selection and fitting.
        /// </summary>
        private bool IsValidMeasStat(int measStatus)
        {
            switch (measStatus)
            {
                case (int)CTypes.EnmMeasStat.NORMAL:
                case (int)CTypes.EnmMeasStat.BAND_ERR:
                case (int)CTypes.EnmMeasStat.TH_MIN:
                case (int)CTypes.EnmMeasStat.TH_MAX:
                case (int)CTypes.EnmMeasStat.RESTART:
                case (int)CTypes.EnmMeasStat.TRIG_ERR:
                    return true;
                default:
                    break;
            }
            return false;
        }
        #endregion

        #region Rs-X対応円計算処理
        /// <summary>
        /// Rs-X対応円計算処理
        /// </summary>
        /// <param name="outData">出力データ</param>
        /// <param name="status">計算ステータス</param>
        /// <param name="isPseudoCircle">疑似円フラグ</param>
        private bool CalcCore(DataDcrOutput outData, out int status, bool isPseudoCircle=false)
        {
            try
            {
                // f1/f2 are copied to outData before any check, so they are reported even when the
                // fit fails.
                outData.F1 = m_output.F1;
                outData.F2 = m_output.F2;
                outData.F1Index = m_output.F1Index;
                outData.F2Index = m_output.F2Index;

                m_output.InTargetPoints = m_targetDataList;

                m_calcStatus = E_CALC_STATUS.SUCCESS;
                // Guards against a call after a failed extraction, using the same status mapping
                // as Calc.
                if (m_extraStatus != E_EXTRA_STATUS.SUCCESS)
                {
                    if (E_EXTRA_STATUS.EXCEPTION_OTHER == m_extraStatus)
                    {
                        m_calcStatus = E_CALC_STATUS.EXCEPTION_OTHER;
                    }
                    else
                    {
                        m_calcStatus = E_CALC_STATUS.ERR_CONSISTENCY;
                    }

                    return false;
                }

                double detA = 0;
                // A equals MᵀM for rows (Rs, X, 1), which is singular when all target points are
                // collinear; a zero determinant stops the run with DET_A_0 before inversion.
                CalcMatrixA(m_targetDataList, out detA);
                if (0 == detA)
                {
                    m_calcStatus = E_CALC_STATUS.DET_A_0;
                    return false;
                }
                // Order matters: CalcInvAV reads the m_matrixA and m_vectorV set by the two calls
                // before it.
                CalcVectorV(m_targetDataList);
                CalcInvAV();

                // u = (a, b, c) are the coefficients of Rs² + X² + a·Rs + b·X + c = 0.
                outData.A = m_output.A = m_vecotrU[0];
                outData.B = m_output.B = m_vecotrU[1];
                outData.C = m_output.C = m_vecotrU[2];

                double avgRs = GetAvgRs(m_targetDataList);
                // A zero Rs average would divide by zero in the beta formula; the status named
                // AVG_X_0 reports it.
                if (0 == avgRs)
                {
                    m_calcStatus = E_CALC_STATUS.AVG_X_0;
                    return false;
                }
                double beta, j;
                beta = CalcMatchBeta(m_targetDataList, avgRs, out j);

                outData.Beta = m_output.Beta = beta;
                outData.J = m_output.J = j;

                double dcr, discrD;
                dcr = CalcDcr(out discrD);

                // D is stored before its sign is checked, so the analysis info shows it even when
                // this run fails.
                m_analysisInfo.D = m_analysisInfo.D = discrD;

                // D ≤ 0 means the fitted circle does not cross the Rs axis at two points, so no
                // DCR is reported.
                if (discrD <= 0)
                {
                    m_calcStatus = E_CALC_STATUS.D_LESS_EQUAL_0;
                    return false;
                }

                outData.DCR = m_output.DCR = dcr;

                // The circle is built only after a valid DCR; with dump enabled, Dump builds it
                // again.
                if (isPseudoCircle)
                {
                    m_pseudoCircle = CalcPseudoCircle();
                }

                // Must precede Dump, which prints J, beta and DCR from m_dcrOutput.
                m_dcrOutput = outData;

                if (m_isDump)
                {
                    Dump(m_output);
                }

                return true;
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Debug.Write(e.ToString());
                if (m_calcStatus == E_CALC_STATUS.SUCCESS)  //計算失敗した最初のエラーを残しておく
                {
                    m_calcStatus = E_CALC_STATUS.EXCEPTION_OTHER;
                }
                return false;
            }
            finally
            {
                // Runs on every exit: it copies the status to outData and m_output and replaces
                // DCR with -2000 on any failure, including ones that return before DCR is
                // computed.
                status = (int)m_calcStatus;
                m_output.ExtraStatus = (int)m_extraStatus;
                m_output.ExtraConsistDtlStatus = (int)m_consisDtlCd;
                m_output.CalcStatus = status;
                outData.StatusCode = status;
                if (m_calcStatus != E_CALC_STATUS.SUCCESS)
                {
                    outData.DCR = m_output.DCR = DCR_ERR_VAL;
                }
            }
        }

        #region 最小二乗法：行列Aの導出
        /// <summary>
        /// 最小二乗法：行列Aを導く
        /// </summary>
        /// <param name="points">対象点</param>
        /// <param name="detA">行列Aの行列式</param>
        private void CalcMatrixA(List<InPoint> points, out double detA)
        {
            // The sums form the least-squares normal matrix for fitting Rs² + X² + a·Rs + b·X + c
            // = 0; it is symmetric, and A[2,2] equals the point count.
            var calcMatA = Matrix<double>.Build.DenseOfArray(new double[3, 3]);

            foreach (var point in points)
            {
                calcMatA[0, 0] += point.Rs * point.Rs;
                calcMatA[0, 1] += point.Rs * point.X;
                calcMatA[0, 2] += point.Rs;

                calcMatA[1, 0] += point.Rs * point.X;
                calcMatA[1, 1] += point.X * point.X;
                calcMatA[1, 2] += point.X;

                calcMatA[2, 0] += point.Rs;
                calcMatA[2, 1] += point.X;
                calcMatA[2, 2] += 1;
            }

            detA = calcMatA.Determinant();
            m_matrixA = calcMatA;
            m_analysisInfo.MatrixA = calcMatA.ToArray();
            return;
        }
        #endregion

        #region 最小二乗法：ベクトルV
        /// <summary>
        /// 最小二乗法：ベクトルⅤを導く
        /// </summary>
        /// <param name="points">対象点</param>
        private void CalcVectorV(List<InPoint> points)
        {
            // Right-hand side of the normal equations: minus the sums of (Rs² + X²) times Rs, X
            // and 1, matching the rows of matrix A.
            Vector<double> calcVecV = Vector<double>.Build.DenseOfArray(new double[] { 0.0f, 0.0f, 0.0f });

            foreach (var point in points)
            {
                calcVecV[0] += (point.Rs * point.Rs * point.Rs + point.X * point.X * point.Rs);
                calcVecV[1] += (point.Rs * point.Rs * point.X + point.X * point.X * point.X);
                calcVecV[2] += (point.Rs * point.Rs + point.X * point.X);
            }

            calcVecV[0] = calcVecV[0] * (-1);
            calcVecV[1] = calcVecV[1] * (-1);
            calcVecV[2] = calcVecV[2] * (-1);

            m_vectorV = calcVecV;
            m_analysisInfo.VectorV = calcVecV.ToArray();
            return;
        }
        #endregion

        #region 最小二乗法：逆行列Ainvを導き、逆行列×ベクトルvを計算→ベクトルuを求める
        /// <summary>
        /// 最小二乗法：逆行列Ainvを導き、逆行列×ベクトルvを計算　→　ベクトルuを求める
        /// </summary>
        private void CalcInvAV()
        {
            // Solves A·u = v by explicit inversion; CalcCore has already rejected a zero
            // determinant.
            var calcInvA = m_matrixA.Inverse();
            var calcU = calcInvA * m_vectorV;

            m_invertA = calcInvA;
            m_vecotrU = calcU;
            m_analysisInfo.InverseA = calcInvA.ToArray();
            m_analysisInfo.VectorU = calcU.ToArray();
            return;
        }
        #endregion

        #region 平均Rs
        /// <summary>
        /// Rs平均値
        /// </summary>
        /// <param name="points">対象点</param>
        private double GetAvgRs(List<InPoint> points)
        {
            // Mean Rs of the target window, used only as the scale for beta.
            return points.Average(pos => pos.Rs);
        }
        #endregion

        #region 一致度βおよび最小二乗誤差Jを求める
        /// <summary>
        /// 一致度βおよび最小二乗誤差を求める
        /// </summary>
        /// <param name="points">対象点</param>
        /// <param name="avgRs">Rs平均値</param>
        /// <param name="j">最小二乗誤差J</param>
        private double CalcMatchBeta(List<InPoint> points, double avgRs, out double j)
        {
            double tmp_j = 0.0f;

            foreach (var point in points)
            {
                // Algebraic residual of the fitted circle at this point; it is zero for a point
                // exactly on the circle.
                var tmpXi = point.Rs * point.Rs + point.X * point.X + m_vecotrU[0] * point.Rs + m_vecotrU[1] * point.X + m_vecotrU[2];
                tmp_j += System.Math.Pow(tmpXi, 2);
            }
            // J is the mean squared residual over the target points.
            tmp_j /= points.Count();
            // The residual has units of Rs², so J is scaled by avgRs⁴; a perfect fit gives J=0 and
            // beta=1, and beta falls as J grows.
            var beta = 1 - (tmp_j / System.Math.Pow(avgRs, 4));

            j = tmp_j;
            return beta;
        }
        #endregion

        #region 判別式D
        /// <summary>
        /// 判別式D
        /// </summary>
        private double CalcDiscrimeinateD()
        {
            // Discriminant of Rs² + a·Rs + c = 0, which is the circle equation at X=0: a² − 4c.
            return System.Math.Pow(m_vecotrU[0], 2) - m_vecotrU[2] * 4.0f;
        }
        #endregion

        #region %4.DCR算出　＝　(-U0 ＋ sqrt(判別式D)) / 2
        /// <summary>
        /// %4.DCR算出　＝　(-U0 ＋ sqrt(判別式D)) / 2
        /// </summary>
        /// <param name="d">判別式D</param>
        private double CalcDcr(out double d)
        {
            d = CalcDiscrimeinateD();
            // Larger root of that quadratic, i.e. the higher Rs where the circle meets X=0. E.g.
            // center (5, 0) and radius 3 give a=−10, c=16, D=36 and DCR=(10+6)/2=8.
            return (-m_vecotrU[0] + System.Math.Sqrt(d)) / 2.0f;
        }
        #endregion
        #endregion

        /// <summary>
        /// DLLバージョン取得
        /// </summary>
        /// <returns>Assembly Version：DCR演算特性評価ソースのバージョン</returns>
        public string GetDllVersion()
        {
            // Read from the helper's assembly information and stored in outData by Calc.
            return CalcDCR.DS.Helper.CAssemblyPropertyInfo.AssemblyVersion;
        }

        /// <summary>
        /// Writes the target points and the full calculation trace to CSV, then rebuilds the pseudo
        /// circle, which writes its own CSV and replaces m_pseudoCircle.
        /// </summary>
        private void Dump(OutputData output)
        {
            var targetPoints = m_targetDataList.Select(item => new string[] { item.Freq.ToString(), item.Rs.ToString(), item.X.ToString() }).ToArray();

            using (var csv = new CCsv(DUMP_FILE_TARGET_POINTS, "w"))
            {
                csv.Write(targetPoints);
            }

            using (var csv = new CCsv(DUMP_FILE_CALC_RESULT, "w"))
            {
                // Records the thresholds used, so the dump can be read without knowing how
                // SetJudgeThresh was called.
                csv.WriteLine("[threshCount/threshRemain]");
                csv.WriteLine($"{m_thresh_count},{m_thresh_remain}");
                csv.WriteLine("");
                string fmt = "";
                csv.WriteLine("[f1/f2]");
                csv.WriteLine($"{output.F1},{output.F2}");
                csv.WriteLine("");
                csv.WriteLine("[matrixA]");
                csv.WriteLine(m_matrixA[0, 0].ToString(fmt) + "," +
                              m_matrixA[0, 1].ToString(fmt) + "," +
                              m_matrixA[0, 2].ToString(fmt));

                csv.WriteLine(m_matrixA[1, 0].ToString(fmt) + "," +
                              m_matrixA[1, 1].ToString(fmt) + "," +
                              m_matrixA[1, 2].ToString(fmt));

                csv.WriteLine(m_matrixA[2, 0].ToString(fmt) + "," +
                              m_matrixA[2, 1].ToString(fmt) + "," +
                              m_matrixA[2, 2].ToString(fmt));
                csv.WriteLine("");
                csv.WriteLine("[vector v]");
                csv.WriteLine(m_vectorV[0].ToString());
                csv.WriteLine(m_vectorV[1].ToString());
                csv.WriteLine(m_vectorV[2].ToString());
                csv.WriteLine("");
                csv.WriteLine("[invA]");
                csv.WriteLine(m_invertA[0, 0].ToString(fmt) + "," +
                              m_invertA[0, 1].ToString(fmt) + "," +
                              m_invertA[0, 2].ToString(fmt));

                csv.WriteLine(m_invertA[1, 0].ToString(fmt) + "," +
                              m_invertA[1, 1].ToString(fmt) + "," +
                              m_invertA[1, 2].ToString(fmt));

                csv.WriteLine(m_invertA[2, 0].ToString(fmt) + "," +
                              m_invertA[2, 1].ToString(fmt) + "," +
                              m_invertA[2, 2].ToString(fmt));
                csv.WriteLine("");
                csv.WriteLine("[invA*v (vector u)]");
                csv.WriteLine(m_vecotrU[0].ToString(fmt));
                csv.WriteLine(m_vecotrU[1].ToString(fmt));
                csv.WriteLine(m_vecotrU[2].ToString(fmt));
                csv.WriteLine("");
                csv.WriteLine("[J]");
                csv.WriteLine(m_dcrOutput.J.ToString(fmt));
                csv.WriteLine("");
                csv.WriteLine("[一致度β]");
                csv.WriteLine(m_dcrOutput.Beta.ToString(fmt));
                csv.WriteLine("");
                csv.WriteLine("[判別式D]");
                csv.WriteLine(m_analysisInfo.D.ToString(fmt));
                csv.WriteLine("");
                csv.WriteLine("[DCR]");
                csv.WriteLine(m_dcrOutput.DCR.ToString(fmt));
                csv.WriteLine("");
                // The input table covers every raw point, including ones dropped by status
                // filtering.
                if (m_inDataBk.FreqsList != null)
                {
                    csv.WriteLine("[input datas]");
                    csv.WriteLine("Freq,Rs,X,Stat,Remain,Target");
                    for (int i = 0; i < m_inDataBk.FreqsList.Length; i++)
                    {
                        var tmpStr = $"{m_inDataBk.FreqsList[i]},{m_inDataBk.RsList[i]},{m_inDataBk.XList[i]},{m_inDataBk.StatList[i]}";

                        // A row is marked ○ when the filtered or target list holds a point whose
                        // Pos equals the row index i, and × otherwise.
                        var iPos = m_siftDataList.Where(item => item.Pos == i);
                        var iTgt = m_targetDataList.Where(item => item.Pos == i);
                        tmpStr += "," + (iPos.Any() ? "○" : "×");
                        tmpStr += "," + (iTgt.Any() ? "○" : "×");
                        csv.WriteLine(tmpStr);
                    }
                }
            }

            //疑似円
            m_pseudoCircle = CalcPseudoCircle();
        }

        /// <summary>
        /// Center (−a/2, −b/2) and radius √(a²/4 + b²/4 − c) follow from completing the squares;
        /// a=−10, b=0, c=16 give center (5, 0) and radius 3. A negative value under the root yields
        /// NaN.
        /// </summary>
        private DataDcrPseudoCircle CalcPseudoCircle()
        {
            var centerX = -0.5 * m_vecotrU[0];
            var centerY = -0.5 * m_vecotrU[1];
            var radius = Math.Sqrt(0.25 * m_vecotrU[0] * m_vecotrU[0] + 0.25 * m_vecotrU[1] * m_vecotrU[1] - m_vecotrU[2]);

            var theta = GetPseudoCircleTheta();

            // X coordinates come from the Rs center and Y from the X center, so the outline lies
            // in the Rs–X plane.
            var coordX = theta.Select(item => centerX + radius * Math.Cos(item)).ToArray();
            var coordY = theta.Select(item => centerY + radius * Math.Sin(item)).ToArray();

            // The CSV is written only when m_isDump is set; the circle is returned either way.
            if (m_isDump)
            using (var csv = new CCsv(DUMP_FILE_PSEUDO, "w"))
            {
                csv.WriteLine("[pseudo]");
                csv.WriteLine($"Center X,{centerX}");
                csv.WriteLine($"Center Y,{centerY}");
                csv.WriteLine($"Radius,{radius}");
                for(int i=0; i<coordX.Length; i++)
                {
                    csv.WriteLine($"{coordX[i]:0.00e+000},{coordY[i]:0.00e+000}");
                }
            }

            return new DataDcrPseudoCircle
            {
                CenterCoordinateX = centerX,
                CenterCoordinateY = centerY,
                Radius = radius,
                OuterCoordinateX = coordX,
                OuterCoordinateY = coordY,
            };
        }

        private double[] GetPseudoCircleTheta()
        {
            var outTheta = new double[PSEUDO_PLOT_NUM];

            // Gives 64 angles from 0 up to but not including 2π, each 2π/64 apart, so the first
            // point is not repeated at the end.
            var thetaSplit = 2 * Math.PI / PSEUDO_PLOT_NUM;
            for (int i = 0; i < PSEUDO_PLOT_NUM; i++)
            {
                outTheta[i] = thetaSplit * i;
            }

            return outTheta;
        }

        /// <summary>
        /// Exposed by GetInterData with the point lists and status codes alongside the fit results,
        /// for inspection after Calc.
        /// </summary>
        public class OutputData
        {
            public List<CDCR.InPoint> InAllPoints { get; set; }
            public List<CDCR.InPoint> InTargetPoints { get; set; }
            public double F1 { get; set; }
            public double F2 { get; set; }
            public int F1Index { get; set; }
            public int F2Index { get; set; }
            public double DCR { get; set; }
            public double A { get; set; }
            public double B { get; set; }
            public double C { get; set; }
            public double Beta { get; set; }
            public double J { get; set; }
            public int FreqMethodNo { get; set; }
            public int FittingMethodNo { get; set; }
            public string DllVersion { get; set; } = "";
            public int ExtraStatus { get; set; }
            public int ExtraConsistDtlStatus { get; set; }
            public int CalcStatus { get; set; }
        }
    }
}

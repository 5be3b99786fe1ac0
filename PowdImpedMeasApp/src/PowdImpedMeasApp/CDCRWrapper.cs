/*
 * Bridges the app to the CalcDCR library, which extracts a DCR value from an impedance sweep.
 * GetDataMeasIn turns measurement rows into four parallel arrays, and the settings come from
 * GetSettingDefault or the caller. CalcDcr maps enums to library method numbers through two
 * tables, sets the judge thresholds, runs the library and copies its output into a
 * DataCalcDcrResult. GetPseudoCircle reads circle data from the same CDCR instance. DumpCalcDcr
 * appends a result row to a daily debug CSV, writing a header first when the file is new.
 */
using CalcDCR;
using DS.Helper;
using DS.LogSpace;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// 測定データ
    /// </summary>
    class DataMeasCalcDcr
    {
        /// <summary>
        /// Freqs, Rss, Xs and Stats are parallel arrays: index i of each belongs to the same
        /// measurement point. They stay null when built from a null or empty list.
        /// </summary>
        public double[] Freqs { get; set; }
        public double[] Rss { get; set; }
        public double[] Xs { get; set; }
        public int[] Stats { get; set; }
    }

    /// <summary>
    /// dll計算を行うための設定値
    /// </summary>
    class DataSettingCalcDcr
    {
        /// <summary>
        /// Both thresholds are handed to the library through SetJudgeThresh before each
        /// calculation.
        /// </summary>
        public int ThreshCount { get; set; } = 10;
        public int ThreshRemain { get; set; } = 10;
        public E_DCR_EXTRA_METHOD ExtraMethodNo { get; set; }   // DCR抽出方法NO
        public E_DCR_FITTING_METHOD FittingMethodNo { get; set; }  // 近似手法NO
        /// <summary>
        /// -1 is what remains when no manual position is given, and it is passed to the library
        /// unchanged.
        /// </summary>
        public int F1Pos { get; set; } = -1;  // F1マニュアル値
        public int F2Pos { get; set; } = -1;  // F2マニュアル値
    }

    /// <summary>
    /// DCR計算結果データ
    /// </summary>
    class DataCalcDcrResult
    {
        /// <summary>
        /// The DCR property starts at this value and keeps it whenever library output is not copied
        /// in. Callers can compare against GetDcrDefaultValue to detect a failed calculation.
        /// </summary>
        public const double DCR_DEFAULT_VALUE = -2000.0;  // DCR計算エラー時に返す値

        // 各種プロパティ
        public double DCR { get; set; } = DCR_DEFAULT_VALUE;
        public double F1 { get; set; }
        public double F2 { get; set; }
        public int F1Index { get; set; }
        public int F2Index { get; set; }

        /// <summary>
        /// These stay -1 when the calculation failed before the library call returned, because
        /// CalcDcr copies them from locals that start at -1.
        /// </summary>
        public int ExtraStatus { get; set; } = -1;  // 抽出メソッドの呼び出し結果ステータス
        public int CalcStatus { get; set; } = -1;  // dll経由でCalc実行時の結果ステータス
        public double A { get; set; }
        public double B { get; set; }
        public double C { get; set; }
        public double Beta { get; set; }  // 写し絵との近似度合い
        public double J { get; set; }  // JUDGE用の値
        public E_DCR_EXTRA_METHOD ExtractMethodNo { get; set; }   // DCR抽出方法NO
        public int FreqMethodNo { get; set; }  // 周波数抽出方法NO
        public E_DCR_FITTING_METHOD FittingMethodNo { get; set; }  // 近似手法NO

        public string DllVersion { get; set; } = "";   // dllのバージョン(サポート用)

    }

    // 計算で求めた各プロパティはいったん値をそのまま入れることとし、随時適した表記に変更できることとする。

    /// <summary>
    /// 近似円データ
    /// </summary>
    public class DataCalcDcrPseudoCircle
    {
        public double CenterCoordinateX { get; set; }  // 中心座標X
        public double CenterCoordinateY { get; set; }  // 中心座標Y
        public double Radius { get; set; }             // 半径
        public double[] OuterCoordinateX { get; set; }  // 前方外挿線座標X(今回必要)
        public double[] OuterCoordinateY { get; set; }  // 前方外挿線座標Y(いずれ必要かもしれない)
    }

    /// <summary>
    /// Holds one CDCR library object for its lifetime, so every CalcDcr and GetPseudoCircle call on
    /// an instance uses the same object.
    /// </summary>
    class CDCRWrapper
    {

        private ILocalLog m_log;
        private CLocalLogWrapper m_wlog;
        private CalcDCR.CDCR m_dcrCalc;
        private CAppIni m_appIni;

        /// <summary>
        /// Maps app extraction modes to library numbers: AUTO is 1 and REDIT is 0. The conversion
        /// helpers fall back to 0 for unlisted modes, so an unmapped mode is sent as 0, the same
        /// number as REDIT.
        /// </summary>
        private readonly Dictionary<E_DCR_EXTRA_METHOD, int> ExtraMethodNoTbl = new Dictionary<E_DCR_EXTRA_METHOD, int>
        {
            {E_DCR_EXTRA_METHOD.AUTO, 1},
            {E_DCR_EXTRA_METHOD.REDIT, 0},
        };
        /// <summary>
        /// Only NORMAL is mapped, to 0; any other library fitting number turns back into the enum
        /// value 0.
        /// </summary>
        private readonly Dictionary<E_DCR_FITTING_METHOD, int> FittingMethodNoTbl = new Dictionary<E_DCR_FITTING_METHOD, int>
        {
            {E_DCR_FITTING_METHOD.NORMAL, 0},
        };

        /// <summary>
        /// Filled with the type name in the constructor and used as the module name for both
        /// loggers.
        /// </summary>
        private readonly string LOG_MOD_NAME = "";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="logger"></param>
        public CDCRWrapper(ILocalLog logger)
        {
            LOG_MOD_NAME = GetType().Name;
            // This logger is used only to report a constructor failure, when m_wlog may not exist
            // yet.
            m_log = logger;
            try
            {
                m_wlog = new CLocalLogWrapper(LOG_MOD_NAME, E_LOG_ID.APP);
                m_dcrCalc = new CalcDCR.CDCR();

                m_appIni = App.AppIni;
            }
            catch (Exception ex)
            {
                m_log.Err(LOG_MOD_NAME, ex);
                throw;
            }

        }

        /// <summary>
        /// Dcr算出エラー時の既定値取得
        /// </summary>
        /// <returns></returns>
        public static double GetDcrDefaultValue()
        {
            return DataCalcDcrResult.DCR_DEFAULT_VALUE;
        }

        /// <summary>
        /// Dcr算出
        /// </summary>
        public bool CalcDcr(DataMeasCalcDcr measData, DataSettingCalcDcr settings,
                            out DataCalcDcrResult result,
                            bool isPseudoCircle = false)
        {
            // Assigned before the try so the finally block can always write the statuses, even if
            // an exception occurs before the second assignment.
            result = new DataCalcDcrResult();

            int extraRet = -1;
            int calcRet = -1;
            try
            {
                // dll用入力値作成
                DataDcrInput calcInput = ConvertDcrInput(measData, settings);
                result = new DataCalcDcrResult();
                // Round-trips the setting through the table: AUTO becomes 1 and then AUTO again,
                // and REDIT becomes 0 and then REDIT again.
                result.ExtractMethodNo = ConvertToMethodEnum(ExtraMethodNoTbl, calcInput.DataExtraMethodNo);
                result.DllVersion = m_dcrCalc.GetDllVersion();  // dllのバージョン取得

                // 処理内容が変わる場合は調査効果保持のため、dllバージョン更新時はdllバージョンと合わせて見直すこと

                if (result.ExtractMethodNo == E_DCR_EXTRA_METHOD.REDIT)
                {   // 再編集の場合、DCR計算前に受け取った情報を結果データにセット
                    // For a re-edit, these manual positions stay in the result if Calc fails. On
                    // success, ConvertDcrOutput overwrites them with the indices the library
                    // reports.
                    result.F1Index = settings.F1Pos;
                    result.F2Index = settings.F2Pos;
                }

                // DCR計算
                m_dcrCalc.SetJudgeThresh(settings.ThreshCount, settings.ThreshRemain);
                DataDcrOutput calcResult = new DataDcrOutput();
                // extraRet and calcRet receive the library statuses. On a false return, the result
                // keeps DCR_DEFAULT_VALUE, and the finally block still copies the statuses in.
                if (!m_dcrCalc.Calc(calcInput, calcResult, out extraRet, out calcRet, isPseudoCircle))
                {
                    m_wlog.LogWrn(message: $"Failed calc DCR. (stat:{calcRet})");
                    return false;   // dllのcalcメソッドがfalseを返したということ
                }
                ConvertDcrOutput(result, calcResult);

                return true;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return false;
            }
            finally
            {
                // Runs on every path after the return value is chosen, so the caller always sees
                // the last statuses, or -1 when the library was not reached.
                result.ExtraStatus = extraRet;
                result.CalcStatus = calcRet;
            }
        }

        /// <summary>
        /// dll計算用測定値作成
        /// </summary>
        /// <param name="measDataList"></param>
        /// <returns></returns>
        public DataMeasCalcDcr GetDataMeasIn(List<DataCtrlMeas> measDataList)
        {
            DataMeasCalcDcr measData = new DataMeasCalcDcr();
            // Null or empty input returns an object whose arrays are all null.
            if (measDataList == null || measDataList.Count <= 0) { return measData; }

            // Points without LCR data or values are dropped. All four arrays below come from the
            // same filtered sequence, so they have equal length and matching order; the lazy query
            // is enumerated once per array.
            var filteredList = measDataList.Where(item => (item.LcrData != null && item.LcrData.Values != null));
            measData.Freqs = filteredList.Select(item => item.LcrData.Values.Frequency).ToArray();
            measData.Rss = filteredList.Select(item => item.LcrData.Values.Rs).ToArray();
            measData.Xs = filteredList.Select(item => item.LcrData.Values.X).ToArray();
            measData.Stats = filteredList.Select(item => item.LcrData.Values.Status).ToArray();

            return measData;
        }

        /// <summary>
        /// dll計算用設定値作成(デフォルト)
        /// </summary>
        /// <returns></returns>
        public DataSettingCalcDcr GetSettingDefault()
        {
            // 初期値セット
            return new DataSettingCalcDcr
            {
                ThreshCount = App.ManagerData.Dcr.ExtractedDataCount.Value,
                ThreshRemain = App.ManagerData.Dcr.RemainingDataCount.Value,
                ExtraMethodNo = E_DCR_EXTRA_METHOD.AUTO,
                FittingMethodNo = E_DCR_FITTING_METHOD.NORMAL,
            };
        }

        /// <summary>
        /// 前方外挿線・近似円情報取得
        /// </summary>
        /// <returns></returns>
        public DataCalcDcrPseudoCircle GetPseudoCircle()
        {
            try
            {
                if (m_dcrCalc == null)
                {
                    m_wlog.LogErr(message: "Not set DCR dll object.");
                    return null;
                }

                // Asks the CDCR object that CalcDcr uses; a null answer or an exception is logged
                // and returned to the caller as null.
                DataDcrPseudoCircle dcrPseudoCircle = m_dcrCalc.GetPseudoCircle();
                if (dcrPseudoCircle == null)
                {
                    m_wlog.LogErr(message: "Not get pseudo circle info.");
                    return null;
                }

                // Copies the values into the app's own type so callers do not depend on the
                // library class; the coordinate arrays are assigned by reference, not copied
                // element by element.
                return new DataCalcDcrPseudoCircle
                {
                    CenterCoordinateX = dcrPseudoCircle.CenterCoordinateX,
                    CenterCoordinateY = dcrPseudoCircle.CenterCoordinateY,
                    Radius = dcrPseudoCircle.Radius,
                    OuterCoordinateX = dcrPseudoCircle.OuterCoordinateX,
                    OuterCoordinateY = dcrPseudoCircle.OuterCoordinateY,
                };
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return null;
            }

        }


        /// <summary>
        /// DCR計算用データの変換(AppDataFormat → dll)
        /// </summary>
        /// <param name="measData"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        private DataDcrInput ConvertDcrInput(DataMeasCalcDcr measData, DataSettingCalcDcr settings)
        {
            // Measurement arrays are passed as they are, so null arrays from an empty measurement
            // list reach the library unchanged; the enums become method numbers through the
            // tables.
            return new DataDcrInput
            {
                FreqsList = measData.Freqs,
                RsList = measData.Rss,
                XList = measData.Xs,
                StatList = measData.Stats,
                DataExtraMethodNo = ConvertToMethodNumber(ExtraMethodNoTbl, settings.ExtraMethodNo),
                FittingMethodNo = ConvertToMethodNumber(FittingMethodNoTbl, settings.FittingMethodNo),
                F1Pos = settings.F1Pos,
                F2Pos = settings.F2Pos,
            };
        }

        /// <summary>
        /// DCR計算結果の変換(dll → AppDataFormat)
        /// </summary>
        /// <param name="dst"></param>
        /// <param name="calcData"></param>
        private void ConvertDcrOutput(DataCalcDcrResult dst,
                                            DataDcrOutput calcData)
        {
            dst.F1 = calcData.F1;
            dst.F2 = calcData.F2;
            dst.F1Index = calcData.F1Index;
            dst.F2Index = calcData.F2Index;
            dst.DCR = calcData.DCR;
            dst.A = calcData.A;
            dst.B = calcData.B;
            dst.C = calcData.C;
            dst.Beta = calcData.Beta;
            dst.J = calcData.J;
            dst.FreqMethodNo = calcData.FreqMethodNo;
            // The fitting method comes back as a library number and is turned into the enum
            // through FittingMethodNoTbl, while FreqMethodNo is kept as the raw number.
            dst.FittingMethodNo = ConvertToMethodEnum(FittingMethodNoTbl, calcData.FittingMethodNo);
        }

        /// <summary>
        /// 識別モード番号取得
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="tbl"></param>
        /// <param name="eMethod"></param>
        /// <returns></returns>
        private int ConvertToMethodNumber<T>(Dictionary<T, int> tbl, T eMethod)
        {
            // Keys not in the table give 0 instead of throwing.
            if (tbl.ContainsKey(eMethod))
                return tbl[eMethod];
            return 0;
        }

        /// <summary>
        /// 識別モード列挙型取得
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="tbl"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        private T ConvertToMethodEnum<T>(Dictionary<T, int> tbl, int method) where T : struct
        {
            // The first entry with a matching number wins; a number missing from the table gives
            // default(T), the enum value 0.
            if (tbl.ContainsValue(method))
                return tbl.Where(item => item.Value == method).Select(item => item.Key).FirstOrDefault();
            return default(T);
        }

        /// <summary>
        /// DCR計算の内容をdumpする
        /// </summary>
        /// <param name="measCsvFilePath"></param>
        /// <param name="resultData"></param>
        /// <returns></returns>
        public bool DumpCalcDcr(string measCsvFilePath, DataCalcDcrResult resultData)
        {
            try
            {
                DateTime now = DateTime.Now;
                // One dump file per day, named after its year, month and day.
                string fileName = $"{now.ToString("yyyyMMdd")}_DCR.csv";
                // Uses the same folder rule as the thickness dump: leading dots and backslashes
                // are stripped so Path.Combine keeps AppDataPath in front.
                string debugDataFolder = m_appIni.Debug_DebugDataFolder.TrimStart('.', '\\');

                string path = Path.Combine(CGDefine.AppDataPath, debugDataFolder);
                if (!Directory.Exists(path)) { Directory.CreateDirectory(path); }

                string dumpFileName = Path.Combine(path, fileName);

                // The header is attempted only for a new file, and a header failure returns before
                // any record is written.
                if (!File.Exists(dumpFileName) && !WriteDumpClacDcrHeader(dumpFileName)) { return false; }
                if (!WriteDumpCalcDcrRecord(dumpFileName, measCsvFilePath, now, resultData)) { return false; }

                return true;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return false;
            }
        }

        private bool WriteDumpClacDcrHeader(string fileName)
        {
            try
            {
                // The column order here must match the record array in WriteDumpCalcDcrRecord;
                // both arrays hold 17 fields.
                string[] headers = new string[] {
                    Quote("calculation time"),  //DateTime
                    Quote("measurement file name"), //filename
                    Quote("f1 index"),  //F1Index
                    Quote("f2 index"),  //F2Index
                    Quote("f1 value"),  //F1
                    Quote("f2 value"),  //F2
                    Quote("DCR"),// DCR
                    Quote("a"), //A
                    Quote("b"), //B
                    Quote("c"), //C
                    Quote("extraction status"), //ExtraStatus
                    Quote("calculation status"),  // CalcStatus
                    Quote("matching degree beta"),  //Beta
                    Quote("J"), //J
                    Quote("extraction method"), //ExtractMethodNo
                    Quote("fitting method"),  //FittingMethodNo
                    Quote("calc dll version"),  //DllVersion
                };

                // Opened with "w" because this runs only when the file does not exist yet; the
                // record writer then appends with "a".
                using (CAppCsv csv = new CAppCsv(fileName, "w"))
                {
                    // ヘッダー書き込み
                    if (!csv.WriteLine(headers))
                    {
                        m_wlog.LogErr(message: $"Failed dump DCR calculation header.({fileName})");
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return false;
            }
        }

        private bool WriteDumpCalcDcrRecord(string fileName, string measCsvFileName, DateTime saveTime, DataCalcDcrResult resultData)
        {
            try
            {
                // The method enums are written as library numbers, e.g. AUTO as 1 and REDIT or
                // NORMAL as 0.
                int extractMethodNo = ConvertToMethodNumber(ExtraMethodNoTbl, resultData.ExtractMethodNo);
                int fittingMethodNo = ConvertToMethodNumber(FittingMethodNoTbl, resultData.FittingMethodNo);

                // double.ToString follows the calling thread's culture, so after
                // CDecimalSeparator.SetApp on that thread, decimals may use a comma; the quotes
                // keep such a value in one CSV field.
                string[] records = new string[] {
                    Quote(saveTime.ToString("yyyyMMdd HH:mm:ss")),  //DateTime
                    Quote(measCsvFileName), //filename
                    Quote(resultData.F1Index.ToString()),  //F1Index
                    Quote(resultData.F2Index.ToString()),  //F2Index
                    Quote(resultData.F1.ToString()),  //F1
                    Quote(resultData.F2.ToString()),  //F2
                    Quote(resultData.DCR.ToString()),// DCR
                    Quote(resultData.A.ToString()), //A
                    Quote(resultData.B.ToString()), //B
                    Quote(resultData.C.ToString()), //C
                    Quote(resultData.ExtraStatus.ToString()), //ExtraStatus
                    Quote(resultData.CalcStatus.ToString()),  // CalcStatus
                    Quote(resultData.Beta.ToString()),  //Beta
                    Quote(resultData.J.ToString()), //J
                    Quote(extractMethodNo.ToString()), //ExtractMethodNo
                    Quote(fittingMethodNo.ToString()),  //FittingMethodNo
                    Quote(resultData.DllVersion),  //DllVersion

                       };

                // データ書き込み
                using (CAppCsv csv = new CAppCsv(fileName, "a"))
                {
                    if (!csv.WriteLine(records))
                    {
                        m_wlog.LogErr(message: $"Failed dump DCR calculation parameters.({measCsvFileName})");
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return false;
            }

        }

        private string Quote(string str)
        {
            // Wraps the text in double quotes to form one CSV field.
            return "\"" + str + "\"";
        }



    }
}

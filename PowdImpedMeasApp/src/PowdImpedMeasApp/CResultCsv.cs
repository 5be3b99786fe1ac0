/*
 * Writes the analysis results of one or more measurement files to a result CSV. Save opens a
 * CAppCsv in overwrite or append mode and keeps it in m_csv. It turns each DataInput into a
 * DataResultCsvRecord with BuildRecord, which quotes the text and formats the averaged values.
 * SaveCore then writes the version line, the title row and all records, in that order. SaveHeader
 * and SaveRecord rely on m_csv, which exists only during a Save call and is disposed and cleared
 * in its finally block. Every Save writes the version and title lines again, so appending to an
 * existing file repeats them before the new records.
 */
#region Using

using DS.Helper;
using DS.LogSpace;
using DS.Tools;
using Microsoft.Win32;
using PowdImpedMeasApp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

#endregion Using

namespace PowdImpedMeasApp
{
    /// <summary>解析結果CSVファイル管理クラス</summary>
    /// <remarks>複数の測定ファイルにて以下のように記載する
    /// "APPVERSION","1.3.0.0"  #<--バージョンヘッダ(1行)
    /// "Filename","Sample name","Comment","Mode","Diameter[mm]","Load[kN]","Pressure[MPa]","Thickness[mm]","Mass[g]","True density[g/cm^3]","Temperature[deg]","Temperature[K]","Bulk density[g/cm^3]","Filling Factor[%]","Porosity[%]","R[ohm]","Volume resistivity[ohm cm]","Conductivity[S/cm]","Ionic Conductivity[S/cm]","Relative Permittivity"  #<--タイトル行(1行)
    /// "file001", ... #<---csvファイルの内容毎に1行出力
    /// "file002", ...
    /// 
    ///</remarks>
    internal class CResultCsv
    {
        /// <summary>
        /// 解析結果CSVファイルの保存状態を示すEnum
        /// </summary>
        public enum E_ERR_CD
        {
            /// <summary>
            /// Of these codes, the shown code returns SUCCESS, ERR_MEAS_FILE_EMPTY, ERR_SAVE_FILE,
            /// ERR_MEAS_NOT_SET, ERR_CALC_NOT_SET and ERR_OTHER.
            /// </summary>
            SUCCESS = 0,               // 成功時
            ERR_ARGUMENT_NULL = 1,     // メソッドの引数null
            ERR_DATA_TYPE = 2,         // データ型が不正
            ERR_MEAS_FILE_EMPTY = 3,  // 測定ファイル名が空
            /// <summary>
            /// Returned when CAppCsv reports a failed write of the version line, the title row or
            /// the record batch.
            /// </summary>
            ERR_SAVE_FILE = 101,      // ファイル保存
            ERR_MEAS_NOT_SET = 201,    // 測定データが設定されていなかった場合
            ERR_CALC_NOT_SET = 301,    // 計算データが設定されていなかった場合
            /// <summary>
            /// Used for any exception caught in Save or BuildRecord.
            /// </summary>
            ERR_OTHER = 100001
        }

        /// <summary>
        /// 解析結果CSVファイル保存処理の引数向けDTOクラス
        /// </summary>
        public class DataInput
        {
            /// <summary>
            /// 測定CSVファイルの名称
            /// </summary>
            public string FileName { set; get; }

            /// <summary>
            /// 測定CSVファイルの内容
            /// </summary>
            public IDataMeasCsv MeasCsvData { set; get; }

            /// <summary>
            /// 計算後のパラメータ
            /// </summary>
            public IDataPowderParams CalcData { set; get; }

            /// <summary>
            /// 測定モード
            /// </summary>
            public E_MEAS_MODE MeasMode { set; get; }
        }

        #region コンスト（解析結果CSVファイル保存でのみ使用）

        /// <summary>指定小数点桁数を設定</summary>
        private readonly int SIGNIFICANT_DIGITS_NUM;

        /// <summary>解析結果CSVファイル内で指定桁数付きの指数表記の数値文字列作成時に使用するフォーマット</summary>
        private readonly string FORMAT_SIGNIF_DIGITS_E;

        /// <summary>アプリケーションバージョンを保持</summary>
        private readonly string ASSEM_VERSION;

        #endregion コンスト（解析結果CSVファイル保存でのみ使用）

        #region メンバ変数

        /// <summary>
        /// 測定モードと測定モード名称のDic
        /// </summary>
        private readonly Dictionary<E_MEAS_MODE, string> MeasModeToStringTbl = new Dictionary<E_MEAS_MODE, string>()
        {
            { E_MEAS_MODE.AC_SWEEP , "ACSweep" },
            { E_MEAS_MODE.AC_CONT , "ACCont" },
            { E_MEAS_MODE.DC , "DC" }
        };

        #endregion メンバ変数

        #region コンポーネント

        #region ログ

        /// <summary>WPFアプリの呼出し記録出力用クラス</summary>
        private ILocalLog m_log;

        /// <summary>ログに必ず書き出すメソッド用ロガーラップクラス</summary>
        private CLocalLogWrapper m_wlog;

        /// <summary>DLL内クラス名</summary>
        private readonly string LOG_MOD_NAME = "";

        #endregion ログ

        #region データ管理

        /// <summary>データ管理クラス</summary>
        private DataManager m_manager;

        #endregion データ管理

        #region CSVファイル出力

        /// <summary>結果CSVファイル出力クラス</summary>
        private CAppCsv m_csv;

        /// <summary>結果CSVファイル出力データクラス
        /// <para> CSVファイルのヘッダー、データを保持</para>
        /// </summary>
        private DataResultCsv m_resultCsv = new DataResultCsv();

        #endregion CSVファイル出力

        #endregion コンポーネント

        /// <summary>コンストラクタ
        /// <para>
        /// 各コンポーネントを初期化する.
        /// </para>
        /// </summary>
        /// <param name="logger">アプリケーションのログ出力管理</param>
        /// <exception cref="Exception">コンポーネント初期化で発生した何らかの不備を報告する例外</exception>
        public CResultCsv(ILocalLog logger)
        {
            // The runtime type name tags every log line written by this instance.
            LOG_MOD_NAME = GetType().Name;
            // The logger is stored before the try block so that the catch below can log with it.
            m_log = logger;
            try
            {
                // The wrapper is bound to the APP log id, and all error logging after construction
                // goes through it.
                m_wlog = new CLocalLogWrapper(LOG_MOD_NAME, new E_LOG_ID[] { E_LOG_ID.APP });
                m_manager = App.ManagerData;

                // 解析結果CSVファイル保存で使用するフィールドの初期化
                SIGNIFICANT_DIGITS_NUM = m_manager.App.Display.DisplayDigits.Value;
                // The display digit setting is read only once, here, so later changes to
                // DisplayDigits do not change how this instance formats the electrical values.
                FORMAT_SIGNIF_DIGITS_E = CTools.CreateSignifDigitExponentFormat(SIGNIFICANT_DIGITS_NUM);
                // The version read here becomes the value of the APPVERSION line at the top of
                // every save.
                ASSEM_VERSION = CAssemblyPropertyInfo.AssemblyVersion;
            }
            catch (Exception e)
            {
                // A construction failure is logged and rethrown, so the caller never receives an
                // instance with unset fields.
                m_log.Err(LOG_MOD_NAME, e);
                throw;
            }
        }

        /// <summary>
        /// 解析結果ファイルかどうかを返す
        /// </summary>
        /// <param name="resultFileName">解析結果ファイル名</param>
        /// <returns>保存対象の解析結果ファイルが存在する場合、true</returns>
        public bool IsSameFile(string resultFileName)
        {
            // 事前に解析結果保存用ファイルが存在するかを判定
            if (File.Exists(resultFileName))
            {
                // 存在する場合、trueを返す
                return true;
            }

            // 存在しない場合、falseを返す
            return false;
        }

        /// <summary>
        /// 解析結果CSVファイル保存主処理
        /// </summary>
        /// <param name="resultFileName">保存先の解析結果CSVファイル名</param>
        /// <param name="datas">解析結果CSVファイル保存対象のリスト</param>
        /// <param name="append">指定した列数を上書きか追加の判別するbool</param>
        /// <returns>解析結果CSVファイル保存に成功した場合、<see cref="CResultCsv.E_ERR_CD.SUCCESS"/>、失敗した場合、<see cref="CResultCsv.E_ERR_CD"/>のどれか</returns>
        public E_ERR_CD Save(string resultFileName, List<DataInput> datas, bool append = true)
        {
            try
            {
                // "w" overwrites the file and "a" appends to it; append defaults to true.
                string strAppendFlag = "w";
                if (append)
                {
                    strAppendFlag = "a";
                }
                // The writer is stored in a field because SaveHeader and SaveRecord use it rather
                // than taking it as a parameter.
                m_csv = new CAppCsv(resultFileName, strAppendFlag);

                // 出力するCSVファイルデータ作成
                DataResultCsv resultCsv = new DataResultCsv()
                {
                    AppVersion = ASSEM_VERSION,
                };

                // ret starts as SUCCESS, so an empty datas list goes straight to SaveCore and
                // writes only the version and title lines.
                E_ERR_CD ret = E_ERR_CD.SUCCESS;
                foreach (var data in datas)
                {
                    DataResultCsvRecord csvRecord;
                    // All records are built before anything is written. If the second of three
                    // entries has a null CalcData, ERR_CALC_NOT_SET is returned and no line is
                    // written for any entry.
                    ret = BuildRecord(data.FileName, data.MeasCsvData, data.CalcData, data.MeasMode, out csvRecord);
                    if (ret != E_ERR_CD.SUCCESS)
                    {
                        m_wlog.LogErr($"Failed to build result csv record.({ret})");
                        return ret;
                    }
                    resultCsv.Records.Add(csvRecord);
                }

                // Writing begins only after every record has been built successfully.
                ret = this.SaveCore(resultCsv);
                if (ret != E_ERR_CD.SUCCESS)
                {
                    m_wlog.LogErr($"Failed to save result csv core.({ret})");
                    return ret;
                }

                return E_ERR_CD.SUCCESS;
            }
            catch (Exception e)
            {
                // Any exception ends here as ERR_OTHER, including a null datas list and the
                // exceptions rethrown by SaveHeader or SaveRecord (which are then logged twice).
                m_wlog.LogErr(e);
                return E_ERR_CD.ERR_OTHER;
            }
            finally
            {
                // Runs on every exit path, including the early returns. The null check covers a
                // CAppCsv constructor that threw. Clearing the field keeps a disposed writer from
                // being reused.
                m_csv?.Dispose();
                m_csv = null;
            }
        }

        /// <summary>
        /// 解析結果CSVファイル保存実処理
        /// </summary>
        /// <param name="data">解析結果CSVファイルに記載するデータクラス</param>
        /// <returns>解析結果CSVファイル保存に成功した場合、<see cref="CResultCsv.E_ERR_CD.SUCCESS"/>、システムエラー等で失敗した場合、<see cref="CResultCsv.E_ERR_CD"/>のどれか</returns>
        private E_ERR_CD SaveCore(DataResultCsv data)
        {
            // ヘッダ出力
            E_ERR_CD ret = this.SaveHeader(data);
            // If the header fails, the records are not attempted, which keeps the title row from
            // being missing above the data.
            if (ret != E_ERR_CD.SUCCESS)
            {
                m_wlog.LogErr($"Failed to save result csv header.({ret})");
                return ret;
            }

            // レコードを出力
            ret = this.SaveRecord(data.Records);
            // A record write failure leaves the header lines already written in the file.
            if (ret != E_ERR_CD.SUCCESS)
            {
                m_wlog.LogErr($"Failed to save result csv record.({ret})");
                return ret;
            }

            return E_ERR_CD.SUCCESS;
        }

        /// <summary>
        /// 解析結果CSVファイルにヘッダを出力する.
        /// </summary>
        /// <param name="data">解析結果CSVファイルに記載するデータ</param>
        /// <returns>処理の成否</returns>
        private E_ERR_CD SaveHeader(DataResultCsv data)
        {
            // Exceptions are logged and rethrown so that Save turns them into ERR_OTHER.
            try
            {
                // ヘッダ生成処理
                var headerLines = new List<string[]>()
                {
                    new string[]{ Quote("APPVERSION"), Quote(data.AppVersion) }, // アプリケーションバージョン
                };

                // ヘッダを書き込む
                foreach (var header in headerLines)
                {
                    // Header lines are written one at a time, and the first failed line stops the
                    // save with ERR_SAVE_FILE.
                    if (!m_csv.WriteLine(header))
                    {
                        // エラー処理
                        m_wlog.LogErr(GetCsvErrMsg(m_csv, "Failed to save appversion to result csv."));

                        return E_ERR_CD.ERR_SAVE_FILE;
                    }
                }

                // These 20 titles must stay in the same order and count as the columns assembled
                // in SaveRecord, or the values will fall under the wrong headings.
                string[] titles = new string[] {
                    Quote("Filename"),
                    Quote("Sample name"),
                    Quote("Comment"),
                    Quote("Mode"),
                    Quote("Diameter[mm]"),
                    Quote("Load[kN]"),
                    Quote("Pressure[MPa]"),
                    Quote("Thickness[mm]" ),
                    Quote("Mass[g]"),
                    Quote("True density[g/cm^3]"),
                    Quote("Temperature[deg]"),
                    Quote("Temperature[K]"),
                    Quote("Bulk density[g/cm^3]"),
                    Quote("Filling Factor[%]"),
                    Quote("Porosity[%]"),
                    Quote("R[ohm]"),
                    Quote("Volume resistivity[ohm cm]"),
                    Quote("Conductivity[S/cm]"),
                    Quote("Ionic Conductivity[S/cm]"),
                    Quote("Relative Permittivity"),
                };

                // The title row is written separately from the version line, so a failure here
                // leaves only the version line in the file.
                if (!m_csv.WriteLine(titles))
                {
                    // エラー処理
                    m_wlog.LogErr(GetCsvErrMsg(m_csv, "Failed to save record titles to result csv."));

                    return E_ERR_CD.ERR_SAVE_FILE;
                }

                return E_ERR_CD.SUCCESS;
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                throw;
            }
        }

        /// <summary>
        /// 解析結果CSVファイルにレコードを出力する.
        /// </summary>
        /// <param name="recordDatas">解析結果CSVファイルに記載するレコードのリスト</param>
        /// <returns>処理の成否</returns>
        /// <exception cref="Exception">異常値の読み込み検知時にスローされる</exception>
        private E_ERR_CD SaveRecord(List<DataResultCsvRecord> recordDatas)
        {
            // As in SaveHeader, exceptions are logged and rethrown so that Save turns them into
            // ERR_OTHER.
            try
            {
                List<string[]> csvRecordList = new List<string[]>();

                foreach (var record in recordDatas)
                {
                    // Column order must match the title row in SaveHeader one for one. The content
                    // of each field comes from the assignments and Set calls in BuildRecord.
                    string[] csvRecord = new string[] {
                        record.FileName,                        // 測定ファイル名
                        record.SampleName,                      // サンプル名
                        record.Comment,                         // コメント
                        record.MeasMode,                        // 測定モード
                        record.DiameterMM,                      // サンプル直径mm
                        record.LoadKN.Raw,                      // 荷重（kN）
                        record.PressureMPa.Raw,                 // 加圧力（MPa）
                        record.ThicknessMM.Raw,                 // 測定厚み（mm）
                        record.MassG.Raw,                       // サンプル質量（g）
                        record.TrueDensityGCm3.Raw,             // 真密度（g/cm3）
                        record.TemperatureDeg.Raw,              // 温度（℃）
                        record.TemperatureKelvin.Raw,           // 温度（K）
                        record.BulkDensityGCm3.Raw,             // 嵩密度（g/cm3）
                        record.FillRatePct.Raw,                 // 充填率（%）
                        record.VoidRationPct.Raw,               // 空隙率（%）
                        record.ROhm.Raw,                        // 体積抵抗（Ω）
                        record.VolumeResistivity.Raw,           // 体積抵抗率（Ω・cm）
                        record.Conductivity.Raw,                // 導電率(S/cm)
                        record.IonConductivity.Raw,             // イオン伝導率(S/cm)
                        record.RelativeDielectricConstant.Raw,  // 誘電率
                    };

                    // Rows are collected first so that the whole batch can go to the writer in one
                    // call.
                    csvRecordList.Add(csvRecord);
                }

                // One Write call covers all records, so a failure is reported once as
                // ERR_SAVE_FILE for the whole batch, not per row.
                if (!m_csv.Write(csvRecordList.ToArray()))
                {
                    // エラー処理
                    m_wlog.LogErr(GetCsvErrMsg(m_csv, "Failed to save records to result csv."));

                    return E_ERR_CD.ERR_SAVE_FILE;
                }

                return E_ERR_CD.SUCCESS;
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                throw;
            }
        }

        /// <summary>
        /// 解析結果CSVファイルに記載する1測定ファイル分のデータを作成する.
        /// </summary>
        /// <param name="fileName">測定CSVファイルのファイル名</param>
        /// <param name="measCsvData">測定CSVファイルのデータ</param>
        /// <param name="calcData">計算したデータ</param>
        /// <param name="mode">測定モード</param>
        /// <param name="record">解析結果CSVファイル出力に用いる出力データレコード</param>
        /// <returns>
        /// データ作成の成否
        /// </returns>
        private E_ERR_CD BuildRecord(string fileName, IDataMeasCsv measCsvData, IDataPowderParams calcData, E_MEAS_MODE mode, out DataResultCsvRecord record)
        {
            // record stays null on every failure path, so callers must check the return code
            // before using it.
            record = null;
            try
            {
                // The checks run in the order file name, measurement data, calculated data, and
                // the first missing item decides the code.
                if (string.IsNullOrEmpty(fileName))
                {
                    return E_ERR_CD.ERR_MEAS_FILE_EMPTY;
                }
                else if (measCsvData == null)
                {
                    return E_ERR_CD.ERR_MEAS_NOT_SET;
                }
                else if (calcData == null)
                {
                    return E_ERR_CD.ERR_CALC_NOT_SET;
                }

                // Path.GetFileName drops the directory: "data\file001.csv" becomes "file001.csv".
                // A mode missing from MeasModeToStringTbl, or a null Header or Sample, throws here
                // and ends as ERR_OTHER.
                record = new DataResultCsvRecord()
                {
                    FileName = Quote(Path.GetFileName(fileName)),
                    SampleName = Quote(measCsvData.Header.Sample.SampleName),
                    Comment = Quote(measCsvData.Header.Sample.Comment),
                    MeasMode = Quote(MeasModeToStringTbl[mode]),
                };

                // Only the Average item of the calculated parameters is exported, so each
                // measurement file yields exactly one row.
                DataPowderParamItem data = calcData.Average;
                // The diameter uses the default ToString with no fixed digit count, unlike the
                // other numeric columns.
                record.DiameterMM = Quote(data.DiameterMM.ToString());
                // Fixed-point formats set the decimals per column. F2 turns a load of 1.5 into
                // "1.50". F0 rounds a pressure of 123.6 to "124". F4 writes four decimals for
                // thickness and mass.
                record.LoadKN.Set(data.LoadKN, Quote(data.LoadKN.ToString("F2")), "");
                record.PressureMPa.Set(data.PressureMPa, Quote(data.PressureMPa.ToString("F0")), "");
                record.ThicknessMM.Set(data.ThicknessMM, Quote(data.ThicknessMM.ToString("F4")), "");
                record.MassG.Set(data.MassG, Quote(data.MassG.ToString("F4")), "");
                // G4 keeps four significant digits, so a true density of 2.34567 becomes "2.346".
                record.TrueDensityGCm3.Set(data.TrueDensityGCm3, Quote(data.TrueDensityGCm3.ToString("G4")), "");

                // Both temperature columns use two decimals, so 25 is written as "25.00".
                record.TemperatureDeg.Set(data.TemperatureDeg, Quote(data.TemperatureDeg.ToString("F2")), "");
                record.TemperatureKelvin.Set(data.TemperatureKelvin, Quote(data.TemperatureKelvin.ToString("F2")), "");


                // Bulk density uses four significant digits like true density. Fill rate and void
                // ratio get one decimal, so 63.27 becomes "63.3".
                record.BulkDensityGCm3.Set(data.BulkDensityGCm3, Quote(data.BulkDensityGCm3.ToString("G4")), "");
                record.FillRatePct.Set(data.FillRatePct, Quote(data.FillRatePct.ToString("F1")), "");
                record.VoidRationPct.Set(data.VoidRationPct, Quote(data.VoidRationPct.ToString("F1")), "");

                // The electrical values use the exponent format built in the constructor from the
                // display digit setting, since their magnitudes can vary widely.
                record.ROhm.Set(data.ROhm, Quote(data.ROhm.ToString(FORMAT_SIGNIF_DIGITS_E)), "");
                record.VolumeResistivity.Set(data.VolumeResistivity, Quote(data.VolumeResistivity.ToString(FORMAT_SIGNIF_DIGITS_E)), "");
                record.Conductivity.Set(data.Conductivity, Quote(data.Conductivity.ToString(FORMAT_SIGNIF_DIGITS_E)), "");
                record.IonConductivity.Set(data.IonConductivity, Quote(data.IonConductivity.ToString(FORMAT_SIGNIF_DIGITS_E)), "");
                // Relative permittivity is written with two decimals rather than in exponent form.
                record.RelativeDielectricConstant.Set(data.RelativeDielectricConstant, Quote(data.RelativeDielectricConstant.ToString("F2")), "");

                return E_ERR_CD.SUCCESS;
            }
            catch (Exception e)
            {
                // Exceptions are returned as ERR_OTHER instead of thrown, so Save can log the code
                // and stop.
                m_wlog.LogErr(e);
                return E_ERR_CD.ERR_OTHER;
            }
        }

        /// <summary>
        /// 解析結果CSVファイルに記載するデータを""で括る
        /// </summary>
        /// <param name="str">括りたいデータ（文字列）</param>
        /// <returns>文字列を""で囲んだ形の文字列</returns>
        private string Quote(string str)
        {
            // A null argument yields two quote characters, because C# string concatenation treats
            // null as empty.
            return "\"" + str + "\"";
        }

        /// <summary>
        /// CSVの実行エラー理由とエラーメッセージを合わせた文字列を返す関数
        /// </summary>
        /// <param name="csv">エラー理由を取得するCSV出力クラス</param>
        /// <param name="message">エラーメッセージ</param>
        /// <returns>エラーメッセージとエラー理由を合わせた文字列</returns>
        private string GetCsvErrMsg(CAppCsv csv, string message)
        {
            // Default reason used when the writer recorded no exception for the failed operation.
            string reason = $"not occur exception";
            if (csv.LastException != null)
            {
                // Otherwise the writer's last exception message is appended in parentheses after
                // the caller's message.
                reason = $"{csv.LastException.Message}";
            }

            // エラー処理
            return $"{message}({reason})";
        }
    }
}

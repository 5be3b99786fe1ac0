/*
 * Writes and reads the measurement CSV files of three modes (AC sweep, AC continuous and DC). Each
 * file has a fixed-order header of label/value rows, one row per measurement, and a footer that
 * starts with an "R" row. For live measurement, SetHeaderInfo builds the header into the container
 * for the current mode. Each Save(DataCtrlMeas) appends one converted row, creating the folder,
 * file name and header on its first call, and SetFooter plus SaveFooter finish the file. For R
 * editing, Save(fileName, ...) rewrites a whole file from a container, and UpdateAndSaveFooter
 * keeps an existing file's header and records but replaces its footer. Load reads all rows into
 * memory, takes the mode from the fifth row and moves one shared cursor through the header, record
 * and footer parsers of that mode; the save and load paths all share m_mode, the per-mode
 * containers and m_savePath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PowdImpedMeasApp
{
    internal class CMeasCsv
    {
        #region Const

        /// <summary>
        /// Minimum cell count of an LCR data row, the same as the 11 titles written by
        /// WriteRecordLcrHeader; in LoadRecordSweep and LoadRecordCont a row with fewer cells ends
        /// the record loop and is handed on as the first footer row.
        /// </summary>
        private const int RECORD_LCR_FIELD_NUM = 11;
        /// <summary>
        /// Minimum cell count of a DC data row, the same as the 7 titles written by
        /// WriteRecordRmHeader; a shorter row ends the loop in LoadRecordDc.
        /// </summary>
        private const int RECORD_RM_FIELD_NUM = 7;

        /// <summary>
        /// Display digit count read from the application settings in the constructor; it is only
        /// used there to build FORMAT_SIGNIF_DIGITS_E.
        /// </summary>
        private readonly int SIGNIFICANT_DIGITS_NUM;

        /// <summary>
        /// Numeric format for the footer R value, built by CTools.CreateSignifDigitExponentFormat
        /// from the display digit count, so the saved R follows the display precision of the time
        /// the instance was created.
        /// </summary>
        private readonly string FORMAT_SIGNIF_DIGITS_E;

        /// <summary>
        /// Rows before the first data row of an AC sweep file: 1 APPVERSION row, 10 LCR device rows
        /// (MODEL, SERIALNO, VERSION, MODE, level, RANGE, SPEED, OPEN, SHORT, CABLE), 5 sample rows
        /// and 1 column-title row, so 1+10+5+1 = 17. LoadCore and SearchFooterLineIndex rely on
        /// this count, so it has to change together with the header writers.
        /// </summary>
        private const int HEADER_LINE_NUM_SWEEP = 17;
        /// <summary>
        /// Continuous files use the same LCR header layout as sweep files, so they have the same 17
        /// rows.
        /// </summary>
        private const int HEADER_LINE_NUM_CONT = 17;
        /// <summary>
        /// DC header: 1 APPVERSION row, 7 resistance-meter rows (MODEL, SERIALNO, VERSION, MODE,
        /// RANGE, SPEED, 0 ADJ), 5 sample rows and 1 column-title row, so 1+7+5+1 = 14.
        /// </summary>
        private const int HEADER_LINE_NUM_DC = 14;

        #endregion Const

        #region PublicMember

        /// <summary>
        /// Result codes returned by the save and load methods. 0 means success, and most other
        /// codes are numbered in bands of a hundred, e.g. 3xx for load failures and 4xx for the
        /// R-edit save.
        /// </summary>
        public enum E_ERR_CD
        {
            SUCCESS = 0,
            ERR_ARGUMENT_NULL = 1,
            ERR_DATA_TYPE = 2,          // data instance type is not DataMeasCsvSweep, DataMeasCsvCont or DataMeasCsvDc.
            ERR_INIT_CH = 101,
            ERR_NOT_EXIST_BASE_FOLDER = 102,
            ERR_NOT_EXIST_SAVE_FOLDER = 103,
            ERR_EXIST_SAVE_FOLDER = 104,
            ERR_SAVE_FILE = 105,
            ERR_MEAS_NOT_SET = 201,
            ERR_MEAS_PARSE = 202,
            ERR_MEAS_PARSE_NO_RECORD = 206,
            ERR_NOT_MEAS_RECORD = 207,
            ERR_LOAD_HEADER = 301,      // Failed load header from csv file
            ERR_LOAD_DATA = 302,        // Failed load record from csv file
            ERR_LOAD_FOOTER = 303,      // Failed load footer from csv file
            /// <summary>
            /// Returned by Load before anything is opened, when the path does not name an existing
            /// file.
            /// </summary>
            ERR_LOAD_FILE_NOT_EXIST = 304,
            /// <summary>
            /// Returned by LoadCore when the CSV helper reports an exception from reading the file
            /// through LastException.
            /// </summary>
            ERR_LOAD_EXCEPTION = 305,
            /// <summary>
            /// Returned by Load when an exception escapes LoadCore. The footer loaders also return
            /// it when the container's footer is not of the type the mode expects.
            /// </summary>
            ERR_LOAD_INTERNAL = 310,
            /// <summary>
            /// Returned by the R-edit save methods when the folder part of the target path does not
            /// exist; those methods never create it.
            /// </summary>
            ERR_SAVECSV_NOT_FOLDER_EXIST = 401,
            /// <summary>
            /// Returned for any exception caught in Save, UpdateAndSaveFooter or SaveLines, so the
            /// details of the exception are only in the log.
            /// </summary>
            ERR_OTHER = 100001,
        }

        #endregion PublicMember

        #region privateMember

        /// <summary>
        /// Module name for log output; the constructor sets it to the runtime class name.
        /// </summary>
        private readonly string LOG_MOD_NAME = "";

        /// <summary>
        /// Root folder from the save settings, copied here by CreateSavePath.
        /// </summary>
        private string m_baseFolder = "";                       // root folder
        /// <summary>
        /// Folder of the current file. For live saves it is RootPath joined with the sample name;
        /// for R-edit saves it is the directory part of the given path.
        /// </summary>
        private string m_samplFolderPath = "";                  // sample folder path
        /// <summary>
        /// Target of every write. The writers open this path themselves, so it must be set before
        /// SaveHeader, SaveRecord or SaveFooter runs. MeasSavePath exposes it.
        /// </summary>
        private string m_savePath = "";                         // save file path

        // record info for save
        private DateTime m_startTime = DateTime.MinValue;      // file saved start time

        /// <summary>
        /// True until the first live Save has created the file and written its header. Only the
        /// constructor sets it back to true. After one successful header, every later
        /// Save(DataCtrlMeas) on this instance appends to the same file, even after a new
        /// SetHeaderInfo.
        /// </summary>
        private bool m_first = true;

        /// <summary>
        /// Mode-specific loader (LoadCsvSweep, LoadCsvCont or LoadCsvDc) picked by GetMeasCsvData.
        /// LoadCore runs it after the five common header rows are parsed; it returns a status and
        /// the diagnostic row count at the point of failure.
        /// </summary>
        private Func<IDataMeasCsv, (E_ERR_CD Status, int LineNo)> m_funcLoad = null;

        private DS.Helper.CMeasTime m_mt = new DS.Helper.CMeasTime("MeasCsv", 0);

        #endregion

        /// <summary>
        /// Reads the display digits and setup data from App, so App must be initialised first.
        /// Errors go through m_log instead of m_wlog because m_wlog is created inside the same try
        /// and may not exist yet. The exception is rethrown, so no half-built instance reaches the
        /// caller.
        /// </summary>
        public CMeasCsv(DS.LogSpace.ILocalLog logger)
        {
            LOG_MOD_NAME = GetType().Name;
            m_log = logger;

            try
            {
                m_wlog = new CLocalLogWrapper(LOG_MOD_NAME, new E_LOG_ID[] { E_LOG_ID.APP });
                m_appIni = App.AppIni;
                m_measSetup = App.MeasSetupData;
                m_first = true;

                // The digit count is read once here; a later change in the display settings does
                // not change how this instance formats R.
                SIGNIFICANT_DIGITS_NUM = App.ManagerData.App.Display.DisplayDigits.Value;
                FORMAT_SIGNIF_DIGITS_E = DS.Tools.CTools.CreateSignifDigitExponentFormat(SIGNIFICANT_DIGITS_NUM);
            }
            catch (Exception ex)
            {
                m_log.Err(LOG_MOD_NAME, ex);
                throw;
            }
        }

        #region PublicStaticMethod

        /// <summary>
        /// 計測値が有効値か判定する。
        /// </summary>
        /// <param name="record">判定対象の値。</param>
        /// <param name="mode">インスタンスの種別を判断するための計測モード。</param>
        /// <returns>一件の値でも有効値でない場合にFalseを返す。</returns>
        public static bool CheckRecordError(IDataMeasRecord record, E_MEAS_MODE mode)
        {
            E_MEAS_VAL_ERR_LCR statLcr = E_MEAS_VAL_ERR_LCR.STAT_VALID;
            E_MEAS_VAL_ERR_RM statRm = E_MEAS_VAL_ERR_RM.STAT_VALID;

            // The record must have the concrete type that matches the mode: sweep, continuous or
            // DC. A null record or a type mismatch makes the cast yield null and returns false,
            // and so does any other mode.
            switch (mode)
            {
                case E_MEAS_MODE.AC_SWEEP:
                    DataMeasCsvDataSweep recordSweep = record as DataMeasCsvDataSweep;
                    if (recordSweep == null) { return false; }

                    // Status is stored as an int. Enum.IsDefined rejects numbers outside
                    // E_MEAS_VAL_ERR_LCR before the cast, so an unknown code counts as invalid
                    // instead of being passed to CDevStatMgr. Only the status code is checked, not
                    // the measured values themselves.
                    if (!Enum.IsDefined(typeof(E_MEAS_VAL_ERR_LCR), recordSweep.Data.Status)) { return false; }
                    statLcr = (E_MEAS_VAL_ERR_LCR)recordSweep.Data.Status;
                    // CDevStatMgr decides which status codes are usable; any code it does not map
                    // to E_STATUS.SUCCESS makes the record invalid.
                    if (CDevStatMgr.GetStatus(statLcr) != E_STATUS.SUCCESS) { return false; }
                    break;

                case E_MEAS_MODE.AC_CONT:
                    DataMeasCsvDataCont recordCont = record as DataMeasCsvDataCont;
                    if (recordCont == null) { return false; }

                    if (!Enum.IsDefined(typeof(E_MEAS_VAL_ERR_LCR), recordCont.Data.Status)) { return false; }
                    statLcr = (E_MEAS_VAL_ERR_LCR)recordCont.Data.Status;
                    if (CDevStatMgr.GetStatus(statLcr) != E_STATUS.SUCCESS) { return false; }
                    break;

                case E_MEAS_MODE.DC:
                    DataMeasCsvDataDc recordDc = record as DataMeasCsvDataDc;
                    if (recordDc == null) { return false; }

                    // DC records are checked against the resistance-meter status enum
                    // E_MEAS_VAL_ERR_RM instead of the LCR one.
                    if (!Enum.IsDefined(typeof(E_MEAS_VAL_ERR_RM), recordDc.Data.Status)) { return false; }
                    statRm = (E_MEAS_VAL_ERR_RM)recordDc.Data.Status;
                    if (CDevStatMgr.GetStatus(statRm) != E_STATUS.SUCCESS) { return false; }
                    break;

                default:
                    return false;
            }
            return true;
        }

        #endregion PublicStaticMethod

        #region SaveInfo

        /// <summary>
        /// 保存する情報を作成する
        /// </summary>
        /// <returns>成功/失敗</returns>
        public bool SetHeaderInfo(DataDevInfo devInfo,
                                    DataMeasModeInfo modeInfo,
                                    IDataDevReq reqDevInfo,
                                    DataMaterialInfo matInfo,
                                    DataSaveIn saveInfo)
        {
            try
            {
                // All three containers are cleared first, whatever the new mode is, so none of
                // them keeps a header from an earlier measurement or load.
                m_infSweep.Clear();
                m_infCont.Clear();
                m_infDc.Clear();
                m_mode = modeInfo.MeasMode;
                // These are kept for later. Save(DataCtrlMeas) needs m_saveInfo for the root
                // folder, sample name and file name, and the record converters take the
                // temperature of each row from m_materialInfo.
                m_saveInfo = saveInfo;
                m_materialInfo = matInfo;

                // Header情報を生成する。
                IDataMeasCsv data;
                // The default label shares the AC_SWEEP branch, so an unknown mode builds a sweep
                // header. reqDevInfo is cast to the settings type of the mode; a mismatch throws
                // InvalidCastException, which is logged and rethrown. After the switch, the
                // application version is added to the header, and it becomes the first row of the
                // file.
                switch (m_mode)
                {
                    case E_MEAS_MODE.AC_SWEEP:
                    default:
                        data = m_infSweep;
                        data.Header = GetCsvHeaderSweep(devInfo, (DataReqLcrSettings)reqDevInfo, matInfo, saveInfo);
                        break;
                    case E_MEAS_MODE.AC_CONT:
                        data = m_infCont;
                        data.Header = GetCsvHeaderCont(devInfo, (DataReqLcrSettings)reqDevInfo, matInfo, saveInfo);
                        break;
                    case E_MEAS_MODE.DC:
                        data = m_infDc;
                        data.Header = GetCsvHeaderDc(devInfo, (DataReqRmSettings)reqDevInfo, matInfo, saveInfo);
                        break;
                }

                // AppVersion
                data.Header.AppVersion = DS.Helper.CAssemblyPropertyInfo.AssemblyVersion;

                return true;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// Footer setter for continuous and DC measurements. It fills the common part of the footer
        /// in the container for m_mode. In AC sweep mode it logs and returns false, because sweep
        /// footers go through the overload that also takes the fitting values.
        /// </summary>
        public bool SetFooter(double r
                            , E_REDIT_MODE reMode
                            , int indexA
                            , int indexB
                            , E_REDIT_COMMON_CALC_TYPE calcType)
        {
            IDataMeasCsvFooter info;
            switch (m_mode)
            {
                case E_MEAS_MODE.AC_CONT:
                    info = m_infCont.Footer;
                    break;
                case E_MEAS_MODE.DC:
                    info = m_infDc.Footer;
                    break;
                default:
                    m_wlog.LogErr(string.Format("Failed meas mode.({0})", m_mode));
                    return false;
            }
            return SetFooter(info, r, reMode, indexA, indexB, calcType);
        }

        /// <summary>
        /// Fills only the common part (R, edit mode, indexes A and B, calculation status) of the
        /// given footer, whatever its type. Any exception, such as one from a null footer, is
        /// logged and rethrown.
        /// </summary>
        public bool SetFooter(IDataMeasCsvFooter footer
                    , double r
                    , E_REDIT_MODE reMode
                    , int indexA
                    , int indexB
                    , E_REDIT_COMMON_CALC_TYPE calcType)
        {
            try
            {
                footer.Common = GetCsvFooterCommon(r, reMode, indexA, indexB, calcType);

                return true;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// Sweep counterpart of the first overload. Outside AC sweep mode it changes nothing and
        /// still returns true, so callers can call it in any mode. In sweep mode it forwards to the
        /// footer of m_infSweep.
        /// </summary>
        public bool SetFooter(double r
                    , E_REDIT_MODE reMode
                    , int indexA
                    , int indexB
                    , E_REDIT_COMMON_CALC_TYPE calcType
                    , int fitStatus1
                    , int fitStatus2
                    , int extractMethod
                    , int fittingMethod
                    , string dllVersion)
        {
            try
            {
                if (m_mode != E_MEAS_MODE.AC_SWEEP) { return true; }

                return SetFooter(m_infSweep.Footer, r
                    , reMode
                    , indexA
                    , indexB
                    , calcType
                    , fitStatus1, fitStatus2, extractMethod, fittingMethod, dllVersion);
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// Writes the common part and, when the footer is a DataMeasCsvFooterSweep, also the
        /// fitting statuses, the methods and the calculation DLL version. Outside AC sweep mode, or
        /// with a null footer, nothing changes and the result is still true.
        /// </summary>
        public bool SetFooter(IDataMeasCsvFooter footer
                    , double r
                    , E_REDIT_MODE reMode
                    , int indexA
                    , int indexB
                    , E_REDIT_COMMON_CALC_TYPE calcType
                    , int fitStatus1
                    , int fitStatus2
                    , int extractMethod
                    , int fittingMethod
                    , string dllVersion = "")
        {
            try
            {
                if (m_mode != E_MEAS_MODE.AC_SWEEP || footer == null) { return true; }

                footer.Common = GetCsvFooterCommon(r, reMode, indexA, indexB, calcType);

                DataMeasCsvFooterSweep footerSweep = footer as DataMeasCsvFooterSweep;
                if (footerSweep != null)
                {
                    footerSweep.FittingStatus1 = fitStatus1;
                    footerSweep.FittingStatus2 = fitStatus2;
                    footerSweep.ExtractionMethod = extractMethod;
                    footerSweep.FittingMethod = fittingMethod;
                    // An empty or null dllVersion keeps the version already in the footer, such as
                    // one read by Load, instead of blanking it.
                    if (!string.IsNullOrEmpty(dllVersion))
                    {
                        footerSweep.CallDllVersion = dllVersion;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// ファイルのヘッダ情報を取得
        /// </summary>
        /// <param name="devInfo">装置情報データ</param>
        /// <param name="reqDevInfo">装置要求データ</param>
        /// <param name="matInfo">材料情報データ</param>
        /// <param name="saveInfo">保存情報データ</param>
        /// <returns></returns>
        private DataMeasCsvHeaderSweep GetCsvHeaderSweep(DataDevInfo devInfo
            , DataReqLcrSettings reqDevInfo
            , DataMaterialInfo matInfo
            , DataSaveIn saveInfo)
        {
            DataMeasCsvHeaderSweep data = new DataMeasCsvHeaderSweep();
            data.MeasDevice = GetCsvHeaderInfoLcr(devInfo, reqDevInfo);
            data.Sample = GetCsvHeaderSample(matInfo, saveInfo);

            return data;
        }

        /// <summary>
        /// Same as GetCsvHeaderSweep but returns the continuous header type; the LCR device part
        /// and the sample part are built the same way.
        /// </summary>
        private DataMeasCsvHeaderCont GetCsvHeaderCont(DataDevInfo devInfo
            , DataReqLcrSettings reqDevInfo
            , DataMaterialInfo matInfo
            , DataSaveIn saveInfo)
        {
            DataMeasCsvHeaderCont data = new DataMeasCsvHeaderCont();
            data.MeasDevice = GetCsvHeaderInfoLcr(devInfo, reqDevInfo);
            data.Sample = GetCsvHeaderSample(matInfo, saveInfo);

            return data;
        }

        /// <summary>
        /// DC variant: the device part comes from the resistance-meter settings instead of the LCR
        /// settings.
        /// </summary>
        private DataMeasCsvHeaderDc GetCsvHeaderDc(DataDevInfo devInfo
            , DataReqRmSettings reqDevInfo
            , DataMaterialInfo matInfo
            , DataSaveIn saveInfo)
        {
            DataMeasCsvHeaderDc data = new DataMeasCsvHeaderDc();
            data.MeasDevice = GetCsvHeaderInfoRm(devInfo, reqDevInfo);
            data.Sample = GetCsvHeaderSample(matInfo, saveInfo);

            return data;
        }

        /// <summary>
        /// LCR 装置要求データ格納
        /// </summary>
        /// <param name="devInfo">装置情報</param>
        /// <param name="lcrInfo">装置要求情報</param>
        /// <returns></returns>
        private DataMeasCsvDevLcr GetCsvHeaderInfoLcr(DataDevInfo devInfo, DataReqLcrSettings lcrInfo)
        {
            DataMeasCsvDevLcr data = new DataMeasCsvDevLcr();

            data.IDs = GetCsvDevInfo(devInfo);

            // The signal mode becomes the first cell of the level row, which has no label;
            // LoadDevLcr reads it back from cell 0.
            data.SignalMode = lcrInfo.Lev;

            // Lev also picks which level setting is saved: "V" takes LevVolt and "CV" takes
            // LevCVolt, both in volts, and "CC" takes LevCCurr in amperes. Any other Lev leaves
            // LevelValue and LevelValueUnit as the new object holds them.
            switch (lcrInfo.Lev)
            {
                case "V":
                    data.LevelValue = lcrInfo.LevVolt;
                    data.LevelValueUnit = "V";
                    break;
                case "CV":
                    data.LevelValue = lcrInfo.LevCVolt;
                    data.LevelValueUnit = "V";
                    break;
                case "CC":
                    data.LevelValue = lcrInfo.LevCCurr;
                    data.LevelValueUnit = "A";
                    break;
            }

            // Only the exact text "ON" counts as auto range; any other value, including "on" or
            // null, is written as AUTO OFF.
            if ("ON" == lcrInfo.RangAuto)
            {
                data.Range = "AUTO ON";
            }
            else
            {
                data.Range = "AUTO OFF";
            }

            // The range name stays empty unless the device option object is a DataLcrType with a
            // range whose Value equals the requested Range. The first match wins, so two entries
            // with the same Value give the name of the earlier one.
            data.RangeName = "";
            DataLcrType lcrType = devInfo.OptionObject as DataLcrType;
            if (lcrType != null)
            {
                var matchRangeInfo = from item in lcrType.Ranges
                                     where item.Value == lcrInfo.Range
                                     select item;
                if (matchRangeInfo.Any())
                {
                    data.RangeName = matchRangeInfo.First().Name;
                }
            }
            data.Speed = lcrInfo.Speed;

            data.Open = lcrInfo.CorrOpen;
            data.Short = lcrInfo.CorrShort;
            data.Cabel = lcrInfo.CorrCabl;

            return data;
        }

        /// <summary>
        /// Resist 装置要求データ格納
        /// </summary>
        /// <param name="devInfo">装置情報</param>
        /// <param name="rmInfo">装置要求情報</param>
        /// <returns></returns>
        private DataMeasCsvDevRm GetCsvHeaderInfoRm(DataDevInfo devInfo, DataReqRmSettings rmInfo)
        {
            DataMeasCsvDevRm data = new DataMeasCsvDevRm();

            data.IDs = GetCsvDevInfo(devInfo);

            // As for the LCR meter, only the exact text "ON" means auto range.
            if ("ON" == rmInfo.RangAuto)
            {
                data.Range = "AUTO ON";
            }
            else
            {
                data.Range = "AUTO OFF";
            }

            // The range name is looked up as in the LCR version, but against the ranges of a
            // DataRmType.
            data.RangeName = "";
            DataRmType rmType = devInfo.OptionObject as DataRmType;
            if (rmType != null)
            {
                var matchRangeInfo = from item in rmType.Ranges
                                     where item.Value == rmInfo.Range
                                     select item;
                if (matchRangeInfo.Any())
                {
                    data.RangeName = matchRangeInfo.First().Name;
                }
            }
            data.Speed = rmInfo.Speed;

            // AdjStat is written as the value of the 0 ADJ row.
            data.Adj0 = rmInfo.AdjStat;

            return data;
        }

        /// <summary>
        /// Sample material infomation
        /// </summary>
        /// <param name="matInfo">Sample material data.</param>
        /// <returns>material data on header.</returns>
        private DataMeasCsvSample GetCsvHeaderSample(DataMaterialInfo matInfo, DataSaveIn saveInfo)
        {
            // Values become text here, and the header stores exactly these strings. Mass has four
            // decimals and true density three, both in the current culture: e.g. 1.5 gives
            // "1.5000" and 2.3 gives "2.300". The diameter comes from the electrode setup, not
            // from matInfo, and uses default formatting.
            return new DataMeasCsvSample()
            {
                Diameter = m_measSetup.Electrode.Diameter.Value.ToString(),
                Mass = matInfo.MeasInfoMassG.Value.ToString("F4"),
                TrueDensity = matInfo.MeasTrueDensity.Value.ToString("F3"),
                SampleName = saveInfo.SampleName,
                Comment = saveInfo.Comment,
            };
        }

        /// <summary>
        /// 装置情報を格納する
        /// </summary>
        /// <param name="devInfo">装置情報</param>
        /// <returns>装置情報格納データ</returns>
        private DataMeasCsvDevInfo GetCsvDevInfo(DataDevInfo devInfo)
        {
            // Model is taken from DtlName. The three values become the MODEL, SERIALNO and VERSION
            // rows and are read back by LoadCore from cell 1 of rows 2 to 4.
            return new DataMeasCsvDevInfo()
            {
                Model = devInfo.DtlName,
                SerialNo = devInfo.SerialNo,
                Version = devInfo.Version,
            };
        }

        private DataMeasCsvFooterCommon GetCsvFooterCommon(double r
                    , E_REDIT_MODE reMode
                    , int indexA
                    , int indexB
                    , E_REDIT_COMMON_CALC_TYPE calcType)
        {
            var data = new DataMeasCsvFooterCommon();
            data.R = r;
            data.REditMode = reMode;
            data.IndexA = indexA;
            data.IndexB = indexB;
            // CalcStatus is stored as the text from CGDefine.CalcTypeToStrTbl, not as the enum, so
            // the file holds that text and LoadFooterCommon reads it back as a plain string.
            data.CalcStatus = CGDefine.CalcTypeToStrTbl[calcType];
            return data;
        }

        #endregion

        /// <summary>
        /// Save measurement meter data.
        /// </summary>
        /// <param name="data">Control meter data from device.</param>
        /// <returns>E_ERR_CD.SUCCESS : success, other then 0 : failed.</returns>
        public E_ERR_CD Save(DataCtrlMeas data)
        {
            // Both checks throw instead of returning a code, and they sit outside the try, so the
            // caller gets the exception. m_saveInfo is only set by SetHeaderInfo, which must run
            // first.
            if (data == null) { throw new ArgumentNullException("Argument data is null."); }
            if (m_saveInfo == null) { throw new NullReferenceException("Class member m_saveInfo is null."); }

            E_ERR_CD status = E_ERR_CD.SUCCESS;
            try
            {
                // check save base folder.
                status = CheckBeforeSave(data);
                // The root folder is checked on every call, so removing it between records makes
                // each further save return ERR_NOT_EXIST_BASE_FOLDER.
                if (status != E_ERR_CD.SUCCESS) { return status; }

                // On the first call the file is set up: the folder, a name with the current time,
                // and the header rows. m_first is cleared only after the header is written, so a
                // failure leaves it true and the next call starts again with a new file name.
                if (m_first)
                {
                    // create save folder and save file path.
                    status = CreateSavePath(m_saveInfo, data, out m_savePath);
                    if (status != E_ERR_CD.SUCCESS) { return status; }

                    // save file header.
                    status = SaveHeader();
                    if (status != E_ERR_CD.SUCCESS) { return status; }

                    m_first = false;
                }

                // save a measurement data.
                status = SaveRecord(data);
                // SaveRecord has converted and appended one row. The converter has already
                // advanced m_recordCnt, which numbers the rows from 0 and lets SaveFooter run
                // later; a failed write still returns ERR_SAVE_FILE with the counter advanced.
                if (status != E_ERR_CD.SUCCESS) { return status; }
            }
            catch (Exception ex)
            {
                // Any exception, e.g. from creating the folder or from a header cast in
                // SaveHeader, is logged and reported as ERR_OTHER.
                m_wlog.LogErr(ex);
                return E_ERR_CD.ERR_OTHER;
            }
            return status;
        }

        /// <summary>
        /// R編集が保存する
        /// </summary>
        public E_ERR_CD Save(string fileName, E_MEAS_MODE mode, IDataMeasCsv csvData)
        {
            try
            {
                // Rewrites a complete file from a container, e.g. after R editing. m_recordCnt is
                // reset and counted up per row written because SaveFooter refuses to write when it
                // is 0. A container without records therefore ends with ERR_NOT_MEAS_RECORD after
                // the header is written.
                m_recordCnt = 0;
                m_savePath = fileName;
                m_samplFolderPath = Path.GetDirectoryName(fileName);
                // The folder must already exist; unlike the live save, nothing is created here.
                if (!Directory.Exists(m_samplFolderPath))
                {
                    return E_ERR_CD.ERR_SAVECSV_NOT_FOLDER_EXIST;
                }
                m_mode = mode;
                // The caller's container replaces the stored one for its mode, so SaveHeader,
                // SaveRecord and SaveFooter, which read the stored containers, write the caller's
                // object. A container of the wrong type returns ERR_DATA_TYPE before the file is
                // touched.
                switch (mode)
                {
                    case E_MEAS_MODE.AC_SWEEP:
                        m_infSweep = csvData as DataMeasCsvSweep;
                        if (m_infSweep == null) { return E_ERR_CD.ERR_DATA_TYPE; }
                        break;
                    case E_MEAS_MODE.AC_CONT:
                        m_infCont = csvData as DataMeasCsvCont;
                        if (m_infCont == null) { return E_ERR_CD.ERR_DATA_TYPE; }
                        break;
                    case E_MEAS_MODE.DC:
                        m_infDc = csvData as DataMeasCsvDc;
                        if (m_infDc == null) { return E_ERR_CD.ERR_DATA_TYPE; }
                        break;
                    default: break;
                }
                // SaveHeader writes the first row with a "w" open and appends all later rows with
                // "a".
                E_ERR_CD status = SaveHeader();   // save file header.
                if (status != E_ERR_CD.SUCCESS)
                {
                    m_wlog.LogErr("Failed save meas csv header.");
                    return status;
                }
                // Records are written in list order. A failed row stops the loop and leaves a file
                // with the header and the rows written so far, but no footer.
                foreach (var record in csvData.Records)
                {
                    status = SaveRecord(record);
                    if (status != E_ERR_CD.SUCCESS)
                    {
                        m_wlog.LogErr(string.Format("Failed save meas csv record. (index:{0}, file:{1})",
                                                    record.Index,
                                                    m_savePath));
                        return status;
                    }
                    m_recordCnt++;
                }

                status = SaveFooter();
                if (status != E_ERR_CD.SUCCESS)
                {
                    m_wlog.LogErr("Failed save meas csv footer.");
                    return status;
                }
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return E_ERR_CD.ERR_OTHER;
            }

            return E_ERR_CD.SUCCESS;
        }

        /// <summary>
        /// R編集が保存する
        /// </summary>
        public E_ERR_CD UpdateAndSaveFooter(IDataMeasCsv csvData, string fileName, E_MEAS_MODE mode)
        {
            try
            {
                // Replaces only the footer of an existing file. The file is read back and cut
                // before its R row, and then the footer from csvData is appended. Header and
                // record rows are written back from the cells as read, not from csvData, so only
                // the footer values in csvData reach the file.
                m_savePath = fileName;
                m_samplFolderPath = Path.GetDirectoryName(fileName);
                if (!Directory.Exists(m_samplFolderPath))
                {
                    return E_ERR_CD.ERR_SAVECSV_NOT_FOLDER_EXIST;
                }
                m_mode = mode;
                switch (mode)
                {
                    case E_MEAS_MODE.AC_SWEEP:
                        m_infSweep = csvData as DataMeasCsvSweep;
                        if (m_infSweep == null) { return E_ERR_CD.ERR_DATA_TYPE; }
                        break;
                    case E_MEAS_MODE.AC_CONT:
                        m_infCont = csvData as DataMeasCsvCont;
                        if (m_infCont == null) { return E_ERR_CD.ERR_DATA_TYPE; }
                        break;
                    case E_MEAS_MODE.DC:
                        m_infDc = csvData as DataMeasCsvDc;
                        if (m_infDc == null) { return E_ERR_CD.ERR_DATA_TYPE; }
                        break;
                    default: break;
                }
                m_savePath = fileName;

                // LoadAllLine returns null on a read error. SearchFooterLineIndex then returns -1,
                // and the method ends with ERR_LOAD_FOOTER.
                string[][] lines = LoadAllLine(fileName);
                int endRecordIdx = SearchFooterLineIndex(lines, mode, out int headerLineNum);

                if (endRecordIdx < 0)
                {
                    m_wlog.LogErr("Failed to update measurement csv file in R Edit." + "(" + fileName + ")");
                    return E_ERR_CD.ERR_LOAD_FOOTER;
                }

                // Rows 0 to endRecordIdx-1, the header and the records, are written back, and the
                // old footer rows are dropped.
                E_ERR_CD status = SaveLines(fileName, lines, endRecordIdx);
                if (status != E_ERR_CD.SUCCESS)
                {
                    m_wlog.LogErr(string.Format("Failed save back lines.(err:{0}, {1})",
                                                        status,
                                                        fileName));
                    return status;
                }

                // The record count comes from row positions, not from csvData. E.g. an AC sweep
                // file with 17 header rows and its R row at index 47 gives 47 - 17 = 30. The count
                // must be above 0 for SaveFooter to write.
                m_recordCnt = endRecordIdx - headerLineNum;

                status = SaveFooter();   // save file footer.
                if (status != E_ERR_CD.SUCCESS)
                {
                    m_wlog.LogErr(string.Format("Failed save meas csv footer.(err:{0})", status));
                    return status;
                }
                return E_ERR_CD.SUCCESS;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return E_ERR_CD.ERR_OTHER;
            }
        }

        /// <summary>
        /// Writes the first lineNum rows of lines to fileName, opened with "w". A lineNum larger
        /// than the array makes the indexing throw, which becomes ERR_OTHER; a failed row write
        /// stops there with ERR_SAVE_FILE.
        /// </summary>
        public E_ERR_CD SaveLines(string fileName, string[][] lines, int lineNum)
        {
            try
            {
                using (DS.Helper.CAppCsv csv = new DS.Helper.CAppCsv(fileName, "w"))
                {
                    for (int i = 0; i < lineNum; i++)
                    {
                        if (!csv.WriteLine(lines[i]))
                        {
                            return E_ERR_CD.ERR_SAVE_FILE;
                        }
                    }
                }
                return E_ERR_CD.SUCCESS;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return E_ERR_CD.ERR_OTHER;
            }
        }

        /// <summary>
        /// Write header to csv file. (Create csv file.)
        /// </summary>
        /// <returns>E_ERR_CD.SUCCESS : success, other then 0 : failed.</returns>
        private E_ERR_CD SaveHeader()
        {
            DataMeasCsvHeaderSweep hdSweep;
            DataMeasCsvHeaderCont hdCont;
            DataMeasCsvHeaderDc hdDc;

            // Header rows and the column-title row are written in the order the loaders read them.
            // Each Header is cast to the concrete type of the mode, so a container with another
            // header type throws InvalidCastException to the caller's catch. A mode outside the
            // three writes nothing and still returns SUCCESS.
            switch (m_mode)
            {
                case E_MEAS_MODE.AC_SWEEP:
                    hdSweep = (DataMeasCsvHeaderSweep)m_infSweep.Header;
                    if (!WriteHeaderSweep(hdSweep)) { return E_ERR_CD.ERR_SAVE_FILE; }
                    if (!WriteRecordLcrHeader()) { return E_ERR_CD.ERR_SAVE_FILE; }
                    break;

                case E_MEAS_MODE.AC_CONT:
                    hdCont = (DataMeasCsvHeaderCont)m_infCont.Header;
                    if (!WriteHeaderCont(hdCont)) { return E_ERR_CD.ERR_SAVE_FILE; }
                    if (!WriteRecordLcrHeader()) { return E_ERR_CD.ERR_SAVE_FILE; }
                    break;

                case E_MEAS_MODE.DC:
                    hdDc = (DataMeasCsvHeaderDc)m_infDc.Header;
                    if (!WriteHeaderDc(hdDc)) { return E_ERR_CD.ERR_SAVE_FILE; }
                    if (!WriteRecordRmHeader()) { return E_ERR_CD.ERR_SAVE_FILE; }
                    break;
            }
            return E_ERR_CD.SUCCESS;
        }
        /// <summary>
        /// Converts a live measurement to the CSV record type of m_mode and appends it as one row.
        /// </summary>
        private E_ERR_CD SaveRecord(DataCtrlMeas measData)
        {
            switch (m_mode)
            {
                case E_MEAS_MODE.AC_SWEEP:
                    DataMeasCsvDataSweep recordSweep = ConvertRecordToCsvSweep(measData);

                    if (!WriteRecordSweep(recordSweep)) { return E_ERR_CD.ERR_SAVE_FILE; }
                    break;

                case E_MEAS_MODE.AC_CONT:
                    DataMeasCsvDataCont recordCont = ConvertRecordToCsvCont(measData);

                    if (!WriteRecordCont(recordCont)) { return E_ERR_CD.ERR_SAVE_FILE; }
                    break;

                case E_MEAS_MODE.DC:
                    DataMeasCsvDataDc recordDc = ConvertRecordToCsvDc(measData);

                    if (!WriteRecordDc(recordDc)) { return E_ERR_CD.ERR_SAVE_FILE; }
                    break;
            }
            return E_ERR_CD.SUCCESS;
        }
        /// <summary>
        /// Appends a record that is already in CSV form, as when a loaded file is rewritten. A
        /// record of another type becomes null through as, and the writer then throws while reading
        /// its fields; the callers' catch blocks turn that into ERR_OTHER.
        /// </summary>
        private E_ERR_CD SaveRecord(IDataMeasRecord record)
        {
            switch (m_mode)
            {
                case E_MEAS_MODE.AC_SWEEP:
                    {
                        DataMeasCsvDataSweep recordSweep = record as DataMeasCsvDataSweep;
                        if (!WriteRecordSweep(recordSweep)) { return E_ERR_CD.ERR_SAVE_FILE; }
                    }
                    break;
                case E_MEAS_MODE.AC_CONT:
                    {
                        DataMeasCsvDataCont recordDataCont = record as DataMeasCsvDataCont;
                        if (!WriteRecordCont(recordDataCont)) { return E_ERR_CD.ERR_SAVE_FILE; }
                    }
                    break;
                case E_MEAS_MODE.DC:
                    {
                        DataMeasCsvDataDc recordDataDc = record as DataMeasCsvDataDc;
                        if (!WriteRecordDc(recordDataDc)) { return E_ERR_CD.ERR_SAVE_FILE; }
                    }
                    break;
            }
            return E_ERR_CD.SUCCESS;
        }

        /// <summary>
        /// Appends the footer of the container for m_mode. The guard on m_recordCnt, which is
        /// counted by the save paths, means a footer is only written after at least one data row.
        /// </summary>
        public E_ERR_CD SaveFooter()
        {
            if (m_recordCnt <= 0) { return E_ERR_CD.ERR_NOT_MEAS_RECORD; }

            switch (m_mode)
            {
                case E_MEAS_MODE.AC_SWEEP:
                    if (!WriteFooterSweep((DataMeasCsvFooterSweep)m_infSweep.Footer)) { return E_ERR_CD.ERR_SAVE_FILE; }
                    break;
                case E_MEAS_MODE.AC_CONT:
                    if (!WriteFooterCont((DataMeasCsvFooterCont)m_infCont.Footer)) { return E_ERR_CD.ERR_SAVE_FILE; }
                    break;
                case E_MEAS_MODE.DC:
                    if (!WriteFooterDc((DataMeasCsvFooterDc)m_infDc.Footer)) { return E_ERR_CD.ERR_SAVE_FILE; }
                    break;
            }
            return E_ERR_CD.SUCCESS;
        }

        /// <summary>
        /// Only the root folder is checked; the sample folder below it is created later by
        /// CreateSavePath.
        /// </summary>
        private E_ERR_CD CheckBeforeSave(DataCtrlMeas data)
        {
            // check base folder
            if (!Directory.Exists(m_saveInfo.RootPath))
            {
                m_wlog.LogErr("Not exist base folder.(" + m_saveInfo.RootPath + ")");
                return E_ERR_CD.ERR_NOT_EXIST_BASE_FOLDER;
            }
            return E_ERR_CD.SUCCESS;
        }

        /// <summary>
        /// Create save folder and set save file path.
        /// </summary>
        /// <param name="saveInfo">Save folder info.</param>
        /// <param name="measData">Measure information data.</param>
        /// <param name="savePath">Save file path.</param>
        /// <returns>E_ERR_CD.SUCCESS : success, other then 0 : failed.</returns>
        private E_ERR_CD CreateSavePath(DataSaveIn saveInfo, DataCtrlMeas measData, out string savePath)
        {
            // The sample name is used as a folder under the root and again as the start of the
            // file name. The pressure of the current record also goes into the name, so it shows
            // the load at the time saving started. Any exception from Path.Combine or
            // Directory.CreateDirectory reaches the catch in Save.
            m_baseFolder = saveInfo.RootPath;

            // create sample folder
            m_samplFolderPath = Path.Combine(m_baseFolder, saveInfo.SampleName);
            if (!Directory.Exists(m_samplFolderPath))
            {
                Directory.CreateDirectory(m_samplFolderPath);
            }

            // file name
            string fileName = GetSaveFileName(saveInfo.SampleName, m_mode, measData.PressData.Value);

            // create file path.
            savePath = Path.Combine(m_samplFolderPath, fileName);

            return E_ERR_CD.SUCCESS;
        }

        /// <summary>
        /// ファイル名を取得する
        /// </summary>
        /// <param name="mode">測定モード</param>
        /// <returns>ファイル名</returns>
        private string GetSaveFileName(string sample, E_MEAS_MODE mode, double pressValue)
        {
            // The cast truncates toward zero, so 12.9 kN gives 12 and -0.7 gives 0.
            int pressure = (int)pressValue;

            // A mode missing from CGDefine.MeasModeToCsvStrTbl is named UNKNOWN instead of causing
            // an exception.
            string modeTxt = "UNKNOWN";
            if (CGDefine.MeasModeToCsvStrTbl.ContainsKey(mode))
            {
                modeTxt = CGDefine.MeasModeToCsvStrTbl[mode];
            }

            // The result is <sample>_<mode text>_<pressure>kN_<local time as yyyyMMddHHmmss>.csv,
            // so sample S1 at 12 kN gives S1_<mode text>_12kN_ followed by a 14-digit time stamp.
            // Two saves with the same inputs in the same second produce the same name.
            return string.Format("{0}_{1}_{2}kN_{3}.csv",
                                sample,
                                modeTxt,
                                pressure.ToString(),
                                DateTime.Now.ToString("yyyyMMddHHmmss"));
        }

        /// <summary>
        /// Diagnostic position for log messages. The Parse helpers advance m_lineNo when called
        /// with isSameLine false, and the record loaders advance it for the title row. m_lineStr
        /// holds the last such row joined with ", ".
        /// </summary>
        private int m_lineNo = 0;
        private string m_lineStr = "";

        /// <summary>
        /// Per-mode containers. SetHeaderInfo fills them for saving, Load replaces one through
        /// GetMeasCsvData, and the R-edit saves replace one with the caller's object; GetLoadInfo
        /// hands out whichever instance is current.
        /// </summary>
        private DataMeasCsvSweep m_infSweep = new DataMeasCsvSweep();
        private DataMeasCsvCont m_infCont = new DataMeasCsvCont();
        private DataMeasCsvDc m_infDc = new DataMeasCsvDc();

        /// <summary>
        /// ファイルの読込
        /// </summary>
        /// <param name="filePath">読込ファイルパス</param>
        /// <param name="measMode">読み込んだcsvの測定モード　成功時のみ有効</param>
        /// <param name="loadData">読み込んだデータ　成功時のみ有効</param>
        /// <returns>処理結果</returns>
        public E_ERR_CD Load(string filePath, out E_MEAS_MODE measMode, out IDataMeasCsv loadData)
        {
            // An empty m_nanStr lets the parsers learn this file's NaN text from the first value
            // that parses to NaN, so the text learned from a previous file is not carried over.
            m_nanStr = string.Empty;

            loadData = null;
            try
            {
                E_ERR_CD status = E_ERR_CD.SUCCESS;
                if (!File.Exists(filePath))
                {
                    m_wlog.LogErr("Not exist csv file. (" + filePath + ")");
                    return E_ERR_CD.ERR_LOAD_FILE_NOT_EXIST;
                }

                m_lineNo = 0;
                m_lineStr = "";
                // The whole file is read inside LoadCore while this using keeps the helper open;
                // m_loadCsv refers to it only for the duration of the call.
                using (DS.Helper.CAppCsv csv = new DS.Helper.CAppCsv(filePath, "r"))
                {
                    m_loadCsv = csv;
                    status = LoadCore(csv, out loadData);
                }
                // m_lineNo and m_lineStr still hold the last parsed row, so the log names where
                // parsing stopped.
                if (status != E_ERR_CD.SUCCESS)
                {
                    m_wlog.LogErr(string.Format("Failed load csv. (err:{0}, file:{1}, line[{2}]:{3})",
                                status, filePath, m_lineNo, m_lineStr));
                    return status;
                }
                return E_ERR_CD.SUCCESS;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return E_ERR_CD.ERR_LOAD_INTERNAL;
            }
            finally
            {
                // measMode is set in finally, so it is assigned even on failure. In that case it
                // is whatever m_mode holds, which can be the mode of an earlier operation if the
                // mode row was never parsed. The row buffer and cursor are released so that a
                // later Load starts clean.
                measMode = m_mode;
                m_allRecords = null;
                m_lineIdx = 0;
                m_loadCsv = null;
            }
        }

        /// <summary>
        /// Each overload returns the current container of its mode. After Load, only the container
        /// for the returned measMode holds the file's content. The caller gets the same object that
        /// this instance keeps using.
        /// </summary>
        public void GetLoadInfo(out DataMeasCsvSweep data) { data = m_infSweep; }
        public void GetLoadInfo(out DataMeasCsvCont data) { data = m_infCont; }
        public void GetLoadInfo(out DataMeasCsvDc data) { data = m_infDc; }

        public void LoadTimeDump() { }

        /// <summary>
        /// Cursor over the rows read by LoadCore. It returns the row at m_lineIdx and advances, or
        /// returns null when no buffer is loaded or the rows are used up. A null row surfaces later
        /// as a NullReferenceException in a Parse helper, which the loaders report as a missing
        /// row.
        /// </summary>
        private string[] GetCsvLine()
        {
            if (m_allRecords == null) { return null; }
            if (m_allRecords.Length <= m_lineIdx) { return null; }
            return m_allRecords[m_lineIdx++];
        }

        /// <summary>
        /// Read all records in csv.
        /// </summary>
        /// <param name="csv">Load csv wrapper.</param>
        /// <returns></returns>
        private E_ERR_CD LoadCore(DS.Helper.CAppCsv csv, out IDataMeasCsv loadData)
        {
            IDataMeasCsv parseResult = null;
            loadData = null;

            parseResult = null;
            try
            {
                // load all lines
                m_lineIdx = 0;
                // csv.Read returns every row at once as arrays of cells, and the helper reports
                // failures through LastException instead of throwing. A null result makes the
                // Length check throw, which ends in the outer catch with ERR_LOAD_HEADER.
                m_allRecords = csv.Read();
                if (csv.LastException != null)
                {
                    m_wlog.LogErr("Failed to load measurement csv. (" + csv.LastException.Message + ")");
                    return E_ERR_CD.ERR_LOAD_EXCEPTION;
                }
                // check line number
                if (m_allRecords.Length < 5)
                {
                    // Five rows are the least needed to reach the MODE row, the fifth row of every
                    // layout, which decides how the rest is parsed.
                    m_wlog.LogErr(string.Format("Too few lines on header of measurement csv. (line num:{0})", m_allRecords.Length));
                    return E_ERR_CD.ERR_LOAD_HEADER;
                }

                // read each lines.
                string[] line_00 = GetCsvLine();
                string[] line_01 = GetCsvLine();
                string[] line_02 = GetCsvLine();
                string[] line_03 = GetCsvLine();
                string[] line_MeasMode = GetCsvLine();

                try
                {
                    // Cell 1 of each of the first five rows holds the app version, model, serial
                    // number, device version and mode text. Cell 0 holds a label that is never
                    // checked.
                    string appVersion = ParseStr(line_00, 1, false);
                    string model = ParseStr(line_01, 1, false);
                    string serial = ParseStr(line_02, 1, false);
                    string version = ParseStr(line_03, 1, false);
                    string strMeasMode = ParseStr(line_MeasMode, 1, false);
                    // Sets m_mode and m_funcLoad from the mode text and returns a new, empty
                    // container of that mode.
                    parseResult = GetMeasCsvData(strMeasMode);

                    // The full header length is checked only once the mode is known. E.g. a 16-row
                    // sweep file fails here with ERR_LOAD_HEADER even though its first five rows
                    // parsed.
                    switch (m_mode)
                    {
                        case E_MEAS_MODE.AC_SWEEP:
                            if (m_allRecords.Length < HEADER_LINE_NUM_SWEEP)
                            {
                                m_wlog.LogErr(string.Format("Too few lines on header of AC Sweep measurement csv. (line num:{0})", m_allRecords.Length));
                                return E_ERR_CD.ERR_LOAD_HEADER;
                            }
                            break;
                        case E_MEAS_MODE.AC_CONT:
                            if (m_allRecords.Length < HEADER_LINE_NUM_CONT)
                            {
                                m_wlog.LogErr(string.Format("Too few lines on header of AC Continuous measurement csv. (line num:{0})", m_allRecords.Length));
                                return E_ERR_CD.ERR_LOAD_HEADER;
                            }
                            break;
                        case E_MEAS_MODE.DC:
                        default:
                            if (m_allRecords.Length < HEADER_LINE_NUM_CONT)
                            {
                                m_wlog.LogErr(string.Format("Too few lines on header of DC measurement csv. (line num:{0})", m_allRecords.Length));
                                return E_ERR_CD.ERR_LOAD_HEADER;
                            }
                            break;
                    }

                    // The common values go into the container that GetMeasCsvData just created,
                    // and only after the length check passes.
                    parseResult.Header.AppVersion = appVersion;
                    var ids = parseResult.Header.MeasDevice.IDs;
                    ids.Model = model;
                    ids.SerialNo = serial;
                    ids.Version = version;
                    parseResult.Header.MeasDevice.MeasMode = strMeasMode;
                }
                catch (NullReferenceException ex)
                {
                    // A NullReferenceException here comes from a null row or cell reaching
                    // ParseStr. The IndexOutOfRangeException below comes from a row that has a
                    // label but no value cell.
                    m_wlog.LogErr(string.Format("Not read record on common header. (line:{0})", m_lineNo));
                    m_wlog.LogErr(ex);
                    return E_ERR_CD.ERR_LOAD_HEADER;
                }
                catch (IndexOutOfRangeException ex)
                {
                    m_wlog.LogErr(string.Format("Too few columns in record on common header. (line[{0}]:{1})", m_lineNo, m_lineStr));
                    m_wlog.LogErr(ex);
                    return E_ERR_CD.ERR_LOAD_HEADER;
                }
                catch (Exception ex)
                {
                    m_wlog.LogErr(ex);
                    return E_ERR_CD.ERR_LOAD_HEADER;
                }
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return E_ERR_CD.ERR_LOAD_HEADER;
            }

            // load each status data.
            var res = m_funcLoad?.Invoke(parseResult);
            // The delegate chosen in GetMeasCsvData parses the header, records and footer of the
            // mode, continuing from the cursor after the fifth row. A null delegate gives a null
            // result, which counts as success; a failing status becomes the load result.
            if (res != null)
            {
                if (res?.Status != E_ERR_CD.SUCCESS) { return (E_ERR_CD)(res?.Status); }
            }
            // loadData is set only on full success, so callers get null on any error.
            loadData = parseResult;
            return E_ERR_CD.SUCCESS;
        }

        /// <summary>
        /// read AC Sweep measurement status.
        /// </summary>
        /// <returns>load result.</returns>
        private (E_ERR_CD Status, int LineNo) LoadCsvSweep(IDataMeasCsv csvData)
        {
            // Each phase (device and sample header, records, footer) has its own try, so an
            // exception maps to the code of that phase: ERR_LOAD_HEADER, ERR_LOAD_DATA or
            // ERR_LOAD_FOOTER. A failure returns m_lineNo for diagnostics, and success returns 0
            // as the row number. The device block follows the five common rows, so the cursor must
            // still be at row 5 on entry.
            E_ERR_CD status = E_ERR_CD.SUCCESS;
            string[] nextLine;

            try
            {
                IDataMeasCsvHeader csvHeader = csvData.Header;

                // read LCR mode header.
                status = LoadDevLcr(csvHeader.MeasDevice as DataMeasCsvDevLcr);
                if (status != E_ERR_CD.SUCCESS)
                {
                    m_wlog.LogErr(string.Format("Failed load csv header. (err:{0}, line:{1}, mode:{2})",
                                                    status, m_lineNo, m_mode));
                    return (status, m_lineNo);
                }

                // read sample header
                status = LoadSample(csvHeader.Sample);
                if (status != E_ERR_CD.SUCCESS)
                {
                    m_wlog.LogErr(string.Format("Failed load csv header. (err:{0}, line:{1}, mode:{2})",
                                                    status, m_lineNo, m_mode));
                    return (status, m_lineNo);
                }
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return (E_ERR_CD.ERR_LOAD_HEADER, m_lineNo);
            }

            // The record loader hands back in nextLine the first row that is not a data row,
            // normally the R row. The footer loader uses that row instead of reading it again.
            try
            {
                // read records
                status = LoadRecordSweep(csvData.Records, out nextLine);
                if (status != E_ERR_CD.SUCCESS)
                {
                    m_wlog.LogErr(string.Format("Failed load csv. (err:{0}, line:{1}, mode:{2})",
                                                    status, m_lineNo, m_mode));
                    return (status, m_lineNo);
                }
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return (E_ERR_CD.ERR_LOAD_DATA, m_lineNo);
            }

            try
            {
                // read footer
                status = LoadFooterSweep(csvData.Footer, nextLine);
                if (status != E_ERR_CD.SUCCESS)
                {
                    m_wlog.LogErr(string.Format("Failed load csv footer. (err:{0}, line:{1}, mode:{2})",
                                                    status, m_lineNo, m_mode));
                    return (status, m_lineNo);
                }
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return (E_ERR_CD.ERR_LOAD_FOOTER, m_lineNo);
            }
            return (E_ERR_CD.SUCCESS, 0);
        }

        /// <summary>
        /// read AC Continuous measurement  status.
        /// </summary>
        /// <returns>load result.</returns>
        private (E_ERR_CD Status, int LineNo) LoadCsvCont(IDataMeasCsv csvData)
        {
            // Same phases and error mapping as LoadCsvSweep, but with the continuous record and
            // footer loaders; the continuous footer has only the common part.
            E_ERR_CD status = E_ERR_CD.SUCCESS;
            string[] nextLine;

            try
            {
                IDataMeasCsvHeader csvHeader = csvData.Header;

                // read LCR mode header.
                status = LoadDevLcr(csvHeader.MeasDevice as DataMeasCsvDevLcr);
                if (status != E_ERR_CD.SUCCESS)
                {
                    m_wlog.LogErr(string.Format("Failed load csv header. (err:{0}, line:{1}, mode:{2})",
                                                    status, m_lineNo, m_mode));
                    return (status, m_lineNo);
                }

                // read sample header
                status = LoadSample(csvHeader.Sample);
                if (status != E_ERR_CD.SUCCESS)
                {
                    m_wlog.LogErr(string.Format("Failed load csv header. (err:{0}, line:{1}, mode:{2})",
                                                    status, m_lineNo, m_mode));
                    return (status, m_lineNo);
                }
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return (E_ERR_CD.ERR_LOAD_HEADER, m_lineNo);
            }

            try
            {
                // read records
                status = LoadRecordCont(csvData.Records, out nextLine);
                if (status != E_ERR_CD.SUCCESS)
                {
                    m_wlog.LogErr(string.Format("Failed load csv. (err:{0}, line:{1}, mode:{2})",
                                                    status, m_lineNo, m_mode));
                    return (status, m_lineNo);
                }
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return (E_ERR_CD.ERR_LOAD_DATA, m_lineNo);
            }

            try
            {
                // read footer
                status = LoadFooterCont(csvData.Footer, nextLine);
                if (status != E_ERR_CD.SUCCESS)
                {
                    m_wlog.LogErr(string.Format("Failed load csv footer. (err:{0}, line:{1}, mode:{2})",
                                                    status, m_lineNo, m_mode));
                    return (status, m_lineNo);
                }
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return (E_ERR_CD.ERR_LOAD_FOOTER, m_lineNo);
            }
            return (E_ERR_CD.SUCCESS, 0);
        }

        /// <summary>
        /// read DC measurement status
        /// </summary>
        /// <returns>load result.</returns>
        private (E_ERR_CD Status, int LineNo) LoadCsvDc(IDataMeasCsv csvData)
        {
            // DC counterpart of LoadCsvSweep. The device block has three resistance-meter rows
            // instead of six LCR rows, the records have 7 cells, and the footer has only the
            // common part.
            E_ERR_CD status = E_ERR_CD.SUCCESS;
            string[] nextLine;

            try
            {
                IDataMeasCsvHeader csvHeader = csvData.Header;

                // read RM mode header.
                status = LoadDevRm(csvHeader.MeasDevice as DataMeasCsvDevRm);
                if (status != E_ERR_CD.SUCCESS)
                {
                    m_wlog.LogErr(string.Format("Failed load csv header. (err:{0}, line:{1}, mode:{2})",
                                                    status, m_lineNo, m_mode));
                    return (status, m_lineNo);
                }

                // read sample header
                status = LoadSample(csvHeader.Sample);
                if (status != E_ERR_CD.SUCCESS)
                {
                    m_wlog.LogErr(string.Format("Failed load csv header. (err:{0}, line:{1}, mode:{2})",
                                                    status, m_lineNo, m_mode));
                    return (status, m_lineNo);
                }
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return (E_ERR_CD.ERR_LOAD_HEADER, m_lineNo);
            }

            try
            {
                // read records
                status = LoadRecordDc(csvData.Records, out nextLine);
                if (status != E_ERR_CD.SUCCESS)
                {
                    m_wlog.LogErr(string.Format("Failed load csv. (err:{0}, line:{1}, mode:{2})",
                                                    status, m_lineNo, m_mode));
                    return (status, m_lineNo);
                }
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return (E_ERR_CD.ERR_LOAD_DATA, m_lineNo);
            }

            try
            {
                // read footer
                status = LoadFooterDc(csvData.Footer, nextLine);
                if (status != E_ERR_CD.SUCCESS)
                {
                    m_wlog.LogErr(string.Format("Failed load csv footer. (err:{0}, line:{1}, mode:{2})",
                                                    status, m_lineNo, m_mode));
                    return (status, m_lineNo);
                }
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return (E_ERR_CD.ERR_LOAD_FOOTER, m_lineNo);
            }
            return (E_ERR_CD.SUCCESS, 0);
        }

        private E_ERR_CD LoadDevLcr(DataMeasCsvDevLcr info)
        {
            try
            {
                // Six device rows must remain after the cursor. With the cursor at 5 after the
                // common rows, the file needs at least 11 rows.
                if (m_allRecords.Length < m_lineIdx + 6)
                {
                    m_wlog.LogErr(string.Format("Too few lines on header of measurement csv. (line num:{0})", m_allRecords.Length));
                    return E_ERR_CD.ERR_LOAD_HEADER;
                }

                // read each lines.
                string[] lineLev = GetCsvLine();
                string[] lineRange = GetCsvLine();
                string[] lineSpeed = GetCsvLine();
                string[] lineOpen = GetCsvLine();
                string[] lineShort = GetCsvLine();
                string[] lineCable = GetCsvLine();

                // The level row has no label: cell 0 is the signal mode itself, cell 1 the level
                // and cell 2 its unit. Later cells of the same row are parsed with isSameLine
                // true, so the row is counted once in m_lineNo.
                info.SignalMode = ParseStr(lineLev, 0, false);
                info.LevelValue = ParseStr(lineLev, 1, true);
                info.LevelValueUnit = ParseStr(lineLev, 2, true);
                info.Range = ParseStr(lineRange, 1, false);
                // Cell 2 of the range row is the range name written after the range setting.
                info.RangeName = ParseStr(lineRange, 2, true);
                info.Speed = ParseStr(lineSpeed, 1, false);
                info.Open = ParseStr(lineOpen, 1, false);
                info.Short = ParseStr(lineShort, 1, false);
                info.Cabel = ParseStr(lineCable, 1, false);
                return E_ERR_CD.SUCCESS;
            }
            catch (NullReferenceException ex)
            {
                m_wlog.LogErr(string.Format("Not read record on LCR header. (line:{0})", m_lineNo));
                m_wlog.LogErr(ex);
                return E_ERR_CD.ERR_LOAD_HEADER;
            }
            catch (IndexOutOfRangeException ex)
            {
                m_wlog.LogErr(string.Format("Too few columns in record on LCR header. (line[{0}]:{1})", m_lineNo, m_lineStr));
                m_wlog.LogErr(ex);
                return E_ERR_CD.ERR_LOAD_HEADER;
            }
            catch (InvalidCastException ex)
            {
                m_wlog.LogErr(string.Format("Failed LCR header parse item. ({0}, line[{1}]:{2})", ex.Message, m_lineNo, m_lineStr));
                m_wlog.LogErr(ex);
                return E_ERR_CD.ERR_LOAD_HEADER;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return E_ERR_CD.ERR_LOAD_HEADER;
            }
        }

        private E_ERR_CD LoadDevRm(DataMeasCsvDevRm info)
        {
            try
            {
                // Three rows must remain: RANGE, SPEED and 0 ADJ. With the cursor at 5, the file
                // needs at least 8 rows.
                if (m_allRecords.Length < m_lineIdx + 3)
                {
                    m_wlog.LogErr(string.Format("Too few lines on header of measurement csv. (line num:{0})", m_allRecords.Length));
                    return E_ERR_CD.ERR_LOAD_HEADER;
                }

                // read each lines.
                string[] lineRange = GetCsvLine();
                string[] lineSpeed = GetCsvLine();
                string[] lineAdj0 = GetCsvLine();

                // Cell 1 of the range row is the range setting and cell 2 the range name.
                info.Range = ParseStr(lineRange, 1, false);
                info.RangeName = ParseStr(lineRange, 2, false);
                info.Speed = ParseStr(lineSpeed, 1, false);
                info.Adj0 = ParseStr(lineAdj0, 1, false);
                return E_ERR_CD.SUCCESS;
            }
            catch (NullReferenceException ex)
            {
                m_wlog.LogErr(string.Format("Not read record on RM header. (line:{0})", m_lineNo));
                m_wlog.LogErr(ex);
                return E_ERR_CD.ERR_LOAD_HEADER;
            }
            catch (IndexOutOfRangeException ex)
            {
                m_wlog.LogErr(string.Format("Too few columns in record on RM header. (line[{0}]:{1})", m_lineNo, m_lineStr));
                m_wlog.LogErr(ex);
                return E_ERR_CD.ERR_LOAD_HEADER;
            }
            catch (InvalidCastException ex)
            {
                m_wlog.LogErr(string.Format("Failed RM header parse item. ({0}, line[{1}]:{2})", ex.Message, m_lineNo, m_lineStr));
                m_wlog.LogErr(ex);
                return E_ERR_CD.ERR_LOAD_HEADER;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return E_ERR_CD.ERR_LOAD_HEADER;
            }
        }

        private E_ERR_CD LoadSample(DataMeasCsvSample sample)
        {
            try
            {
                // Five sample rows must remain. After the LCR block the cursor is at 11, so 16
                // rows are needed; after the DC block it is at 8, so 13 are needed.
                if (m_allRecords.Length < m_lineIdx + 5)
                {
                    m_wlog.LogErr(string.Format("Too few lines on header of measurement csv. (line num:{0})", m_allRecords.Length));
                    return E_ERR_CD.ERR_LOAD_HEADER;
                }

                // read each lines.
                string[] lineDiameter = GetCsvLine();
                string[] lineMass = GetCsvLine();
                string[] lineTrueDensity = GetCsvLine();
                string[] lineSampleName = GetCsvLine();
                string[] lineComment = GetCsvLine();

                // The values stay the text written by GetCsvHeaderSample, so diameter, mass and
                // density are saved back without reformatting.
                sample.Diameter = ParseStr(lineDiameter, 1, false);
                sample.Mass = ParseStr(lineMass, 1, false);
                sample.TrueDensity = ParseStr(lineTrueDensity, 1, false);
                sample.SampleName = ParseStr(lineSampleName, 1, false);
                sample.Comment = ParseStr(lineComment, 1, false);
                return E_ERR_CD.SUCCESS;
            }
            catch (NullReferenceException ex)
            {
                m_wlog.LogErr(string.Format("Not read record on sample header. (line:{0})", m_lineNo));
                m_wlog.LogErr(ex);
                return E_ERR_CD.ERR_LOAD_HEADER;
            }
            catch (IndexOutOfRangeException ex)
            {
                m_wlog.LogErr(string.Format("Too few columns in record on sample header. (line[{0}]:{1})", m_lineNo, m_lineStr));
                m_wlog.LogErr(ex);
                return E_ERR_CD.ERR_LOAD_HEADER;
            }
            catch (InvalidCastException ex)
            {
                m_wlog.LogErr(string.Format("Failed sample header parse item. ({0}, line[{1}]:{2})", ex.Message, m_lineNo, m_lineStr));
                m_wlog.LogErr(ex);
                return E_ERR_CD.ERR_LOAD_HEADER;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return E_ERR_CD.ERR_LOAD_HEADER;
            }
        }

        /// <summary>
        /// Read record on AC Sweep data.
        /// </summary>
        /// <returns></returns>
        private E_ERR_CD LoadRecordSweep(List<IDataMeasRecord> records, out string[] nextLine)
        {
            // The caller's list is emptied first, so on a parse failure it keeps only the rows
            // parsed before the bad one.
            records.Clear();
            nextLine = null;

            // The column-title row and at least one more row must remain. For a sweep file the
            // cursor is at 16 here, so 18 rows are needed.
            if (m_allRecords.Length < m_lineIdx + 2)
            {
                m_wlog.LogErr(string.Format("Too few lines on records of AC Sweep measurement csv. (line num:{0})", m_allRecords.Length));
                return E_ERR_CD.ERR_LOAD_DATA;
            }

            // The title row is skipped without comparing it with the expected names, and it is
            // counted in m_lineNo by hand because no Parse helper sees it.
            GetCsvLine();    // ignore record header.
            m_lineNo++;

            try
            {
                string[] items = GetCsvLine();
                // Rows are read while they have at least 11 cells and start with an integer index.
                // The first row that fails either test ends the loop and comes back in nextLine;
                // this is normally the R row, with its few cells. A null at the end of data ends
                // the loop too, and cells beyond the eleventh are ignored.
                while (items != null && RECORD_LCR_FIELD_NUM <= items.Length)
                {
                    if (!IsParseInteger(items, 0)) { break; }   // when last line, result statu record.
                    DataMeasCsvDataSweep rec = new DataMeasCsvDataSweep();
                    // Only the index parse passes isSameLine false, so each data row advances
                    // m_lineNo once. The cells are: 0 index, 1 time, 2 pressure, 3 thickness, 4
                    // frequency, 5 Rs, 6 X, 7 temperature, 8 Vmoni, 9 Imoni, 10 status.
                    rec.Index = ParseInteger(items, 0, false);
                    rec.MeasTime = ParseDateTime(items, 1, true);
                    DataMeasCsvDataLcr recSw = rec.Data;
                    LoadPressure(recSw.Pressure, items, 2, true);
                    LoadThickness(recSw.Thickness, items, 3, true);
                    // Each measured value keeps both the parsed number and the cell text. The
                    // writers output the text (Raw) for these columns, so the values are saved
                    // back exactly as they were read.
                    recSw.Freq.Set(ParseDouble(items, 4, true), ParseStr(items, 4, true));
                    recSw.Rs.Set(ParseDouble(items, 5, true), ParseStr(items, 5, true));
                    recSw.X.Set(ParseDouble(items, 6, true), ParseStr(items, 6, true));
                    // The temperature belongs to the record itself, not to the LCR data, which is
                    // also where the converters and writers keep it.
                    rec.Temp.Set(ParseDouble(items, 7, true), ParseStr(items, 7, true));
                    recSw.Vmoni.Set(ParseDouble(items, 8, true), ParseStr(items, 8, true));
                    recSw.Imoni.Set(ParseDouble(items, 9, true), ParseStr(items, 9, true));
                    recSw.Status = ParseInteger(items, 10, true);
                    records.Add(rec);

                    items = GetCsvLine();
                }
                nextLine = items;
                return E_ERR_CD.SUCCESS;
            }
            catch (InvalidCastException ex)
            {
                // A cell that cannot be parsed ends the load with ERR_LOAD_DATA. Other exceptions
                // are rethrown to LoadCsvSweep, which maps them to ERR_LOAD_DATA as well.
                m_wlog.LogErr(string.Format("Failed sweep record parse item. ({0}, line[{1}]:{2})", ex.Message, m_lineNo, m_lineStr));
                m_wlog.LogErr(ex);
                return E_ERR_CD.ERR_LOAD_DATA;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// Read record on AC Continuous measurement data.
        /// </summary>
        /// <returns></returns>
        private E_ERR_CD LoadRecordCont(List<IDataMeasRecord> records, out string[] nextLine)
        {
            // Same row layout and stop rule as LoadRecordSweep; only the record type differs.
            records.Clear();
            nextLine = null;
            if (m_allRecords.Length < m_lineIdx + 2)
            {
                m_wlog.LogErr(string.Format("Too few lines on records of AC Continuous measurement csv. (line num:{0})", m_allRecords.Length));
                return E_ERR_CD.ERR_LOAD_DATA;
            }

            GetCsvLine();    // ignore record header.
            m_lineNo++;

            try
            {
                string[] items = GetCsvLine();
                while (items != null && RECORD_LCR_FIELD_NUM <= items.Length)
                {
                    if (!IsParseInteger(items, 0)) { break; }   // when last line, result statu record.
                    DataMeasCsvDataCont rec = new DataMeasCsvDataCont();
                    rec.Index = ParseInteger(items, 0, false);
                    rec.MeasTime = ParseDateTime(items, 1, true);
                    DataMeasCsvDataLcr recCont = rec.Data;
                    LoadPressure(recCont.Pressure, items, 2, true);
                    LoadThickness(recCont.Thickness, items, 3, true);
                    recCont.Freq.Set(ParseDouble(items, 4, true), ParseStr(items, 4, true));
                    recCont.Rs.Set(ParseDouble(items, 5, true), ParseStr(items, 5, true));
                    recCont.X.Set(ParseDouble(items, 6, true), ParseStr(items, 6, true));
                    rec.Temp.Set(ParseDouble(items, 7, true), ParseStr(items, 7, true));
                    recCont.Vmoni.Set(ParseDouble(items, 8, true), ParseStr(items, 8, true));
                    recCont.Imoni.Set(ParseDouble(items, 9, true), ParseStr(items, 9, true));
                    recCont.Status = ParseInteger(items, 10, true);
                    records.Add(rec);

                    items = GetCsvLine();
                }
                nextLine = items;
                return E_ERR_CD.SUCCESS;
            }
            catch (InvalidCastException ex)
            {
                m_wlog.LogErr(string.Format("Failed continuous record parse item. ({0}, line[{1}]:{2})", ex.Message, m_lineNo, m_lineStr));
                m_wlog.LogErr(ex);
                return E_ERR_CD.ERR_LOAD_DATA;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// Read record on DC measurement data.
        /// </summary>
        /// <returns></returns>
        private E_ERR_CD LoadRecordDc(List<IDataMeasRecord> records, out string[] nextLine)
        {
            records.Clear();
            nextLine = null;
            if (m_allRecords.Length < m_lineIdx + 2)
            {
                m_wlog.LogErr(string.Format("Too few lines on records of DC measurement csv. (line num:{0})", m_allRecords.Length));
                return E_ERR_CD.ERR_LOAD_DATA;
            }

            GetCsvLine();    // ignore record header.
            m_lineNo++;

            try
            {
                string[] items = GetCsvLine();
                // DC rows need 7 cells: 0 index, 1 time, 2 pressure, 3 thickness, 4 resistance, 5
                // temperature, 6 status. The R row, which has fewer cells and a non-integer first
                // cell, ends the loop.
                while (items != null && RECORD_RM_FIELD_NUM <= items.Length)
                {
                    if (!IsParseInteger(items, 0)) { break; }    // when last line, result statu record.
                    DataMeasCsvDataDc rec = new DataMeasCsvDataDc();
                    rec.Index = ParseInteger(items, 0, false);
                    rec.MeasTime = ParseDateTime(items, 1, true);
                    DataMeasCsvDataRm recDc = rec.Data;
                    LoadPressure(recDc.Pressure, items, 2, true);
                    LoadThickness(recDc.Thickness, items, 3, true);
                    recDc.Rdc.Set(ParseDouble(items, 4, true), ParseStr(items, 4, true));
                    // For DC, the temperature is kept in the resistance data, unlike the LCR
                    // records.
                    recDc.Temp.Set(ParseDouble(items, 5, true), ParseStr(items, 5, true));
                    recDc.Status = ParseInteger(items, 6, true);
                    records.Add(rec);

                    items = GetCsvLine();
                }
                nextLine = items;
                return E_ERR_CD.SUCCESS;
            }
            catch (InvalidCastException ex)
            {
                m_wlog.LogErr(string.Format("Failed DC record parse item. ({0}, line[{1}]:{2})", ex.Message, m_lineNo, m_lineStr));
                m_wlog.LogErr(ex);
                return E_ERR_CD.ERR_LOAD_DATA;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// Read footer on AC Sweep measurement status.
        /// </summary>
        /// <param name="footerInfo">Footer container instance.</param>
        /// <returns>load result.</returns>
        private E_ERR_CD LoadFooterSweep(IDataMeasCsvFooter footerInfo, string[] firstRecord)
        {
            try
            {
                // The container must hold a sweep footer. Any other type means the wrong container
                // was passed, and the result is ERR_LOAD_INTERNAL.
                DataMeasCsvFooterSweep footer = footerInfo as DataMeasCsvFooterSweep;
                if (footer == null)
                {
                    m_wlog.LogErr("Not set footer instance of AC Sweep.");
                    return E_ERR_CD.ERR_LOAD_INTERNAL;
                }

                // The common rows are read first, starting with firstRecord when the record loop
                // has already consumed the R row.
                E_ERR_CD status = LoadFooterCommon(footer.Common, firstRecord);
                if (status != E_ERR_CD.SUCCESS)
                {
                    m_wlog.LogErr(string.Format("Failed load csv footer. (err:{0}, line:{1})",
                                                    status, m_lineNo));
                    return status;
                }
                // Five more rows must remain for the fitting values; only cell 1 of each is read.
                if (m_allRecords.Length < m_lineIdx + 5)
                {
                    m_wlog.LogErr(string.Format("Too few lines on footers of AC Sweep measurement csv. (line num:{0})", m_allRecords.Length));
                    return E_ERR_CD.ERR_LOAD_DATA;
                }

                // common footer status.
                string[] line_fitStat1 = GetCsvLine();    // fitting status1
                string[] line_fitStat2 = GetCsvLine();    // fitting status2
                string[] line_extMethod = GetCsvLine();    // extraction method
                string[] line_fitMethod = GetCsvLine();    // fitting method
                string[] line_dllVer = GetCsvLine();    // call dll version

                // The fitting statuses and methods must be integers. Any other text throws
                // InvalidCastException, which is reported as ERR_LOAD_FOOTER.
                footer.FittingStatus1 = ParseInteger(line_fitStat1, 1, false);
                footer.FittingStatus2 = ParseInteger(line_fitStat2, 1, false);
                footer.ExtractionMethod = ParseInteger(line_extMethod, 1, false);
                footer.FittingMethod = ParseInteger(line_fitMethod, 1, false);
                footer.CallDllVersion = ParseStr(line_dllVer, 1, false);

                return E_ERR_CD.SUCCESS;
            }
            catch (NullReferenceException ex)
            {
                m_wlog.LogErr(string.Format("Not read record on sweep footer. (line:{0})", m_lineNo));
                m_wlog.LogErr(ex);
                return E_ERR_CD.ERR_LOAD_FOOTER;
            }
            catch (IndexOutOfRangeException ex)
            {
                m_wlog.LogErr(string.Format("Too few columns in record on sweep footer. (line[{0}]:{1})",
                                                 m_lineNo, m_lineStr));
                m_wlog.LogErr(ex);
                return E_ERR_CD.ERR_LOAD_FOOTER;
            }
            catch (InvalidCastException ex)
            {
                m_wlog.LogErr(string.Format("Failed sweep footer parse item. ({0}, line[{1}]:{2})", ex.Message, m_lineNo, m_lineStr));
                m_wlog.LogErr(ex);
                return E_ERR_CD.ERR_LOAD_FOOTER;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return E_ERR_CD.ERR_LOAD_FOOTER;
            }
        }

        /// <summary>
        /// Read footer on AC Continuous measurement status.
        /// </summary>
        /// <param name="footerInfo">Footer container instance.</param>
        /// <returns>load result.</returns>
        private E_ERR_CD LoadFooterCont(IDataMeasCsvFooter footerInfo, string[] firstRecord)
        {
            try
            {
                // Continuous footers consist only of the common part.
                DataMeasCsvFooterCont footer = footerInfo as DataMeasCsvFooterCont;
                if (footer == null)
                {
                    m_wlog.LogErr("Not set footer instance of AC Sweep.");
                    return E_ERR_CD.ERR_LOAD_INTERNAL;
                }

                E_ERR_CD status = LoadFooterCommon(footer.Common, firstRecord);
                if (status != E_ERR_CD.SUCCESS)
                {
                    m_wlog.LogErr(string.Format("Failed load csv footer. (err:{0}, line:{1})",
                                                    status, m_lineNo));
                    return status;
                }

                return E_ERR_CD.SUCCESS;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return E_ERR_CD.ERR_LOAD_FOOTER;
            }
        }

        /// <summary>
        /// Read footer on DC measurement status.
        /// </summary>
        /// <param name="footerInfo">Footer container instance.</param>
        /// <returns>load result.</returns>
        private E_ERR_CD LoadFooterDc(IDataMeasCsvFooter footerInfo, string[] firstRecord)
        {
            try
            {
                // DC footers also consist only of the common part.
                DataMeasCsvFooterDc footer = footerInfo as DataMeasCsvFooterDc;
                if (footer == null)
                {
                    m_wlog.LogErr("Not set footer instance of AC Sweep.");
                    return E_ERR_CD.ERR_LOAD_INTERNAL;
                }

                E_ERR_CD status = LoadFooterCommon(footer.Common, firstRecord);
                if (status != E_ERR_CD.SUCCESS)
                {
                    m_wlog.LogErr(string.Format("Failed load csv footer. (err:{0}, line:{1})",
                                                    status, m_lineNo));
                    return status;
                }

                return E_ERR_CD.SUCCESS;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return E_ERR_CD.ERR_LOAD_FOOTER;
            }
        }

        /// <summary>
        /// 共通の末尾部をよみこむ *1
        /// </summary>
        /// <returns>E_ERR_CD.SUCCESS : success, other then 0 : failed.</returns>
        private E_ERR_CD LoadFooterCommon(DataMeasCsvFooterCommon footerCommon, string[] firstRecord)
        {
            try
            {
                // Three rows must remain after the R row: IndexA, IndexB and the calculation
                // status. If the record loop reached the end of data and firstRecord is null, the
                // R row is also read here, so four rows are needed. The first cell of the R row is
                // not checked.
                int lineNum = 3;
                if (firstRecord == null)
                {
                    lineNum++;
                }

                if (m_allRecords.Length < m_lineIdx + lineNum)
                {
                    m_wlog.LogErr(string.Format("Too few lines on footers of measurement csv. (line num:{0})", m_allRecords.Length));
                    return E_ERR_CD.ERR_LOAD_DATA;
                }

                if (firstRecord == null)
                {
                    firstRecord = GetCsvLine();
                }

                // Cell 1 of the R row is the R value. Cell 2, written by WriteFooterCommon as the
                // integer of the edit mode, is optional: if it is missing or empty the mode is
                // NON_EDIT, so a row holding only "R" and a value loads as not edited. A present
                // number goes through CTools.EnumCast with NON_EDIT as the fallback argument.
                footerCommon.R = ParseDouble(firstRecord, 1, false);
                footerCommon.REditMode = E_REDIT_MODE.NON_EDIT;
                if (3 <= firstRecord.Length && !string.IsNullOrEmpty(firstRecord[2]))
                {
                    footerCommon.REditMode = DS.Tools.CTools.EnumCast(ParseInteger(firstRecord, 2, false), E_REDIT_MODE.NON_EDIT);
                }

                // common footer status.
                string[] line_IndexA = GetCsvLine();    // A TERM
                string[] line_IndexB = GetCsvLine();    // B TERM
                string[] line_calcStat = GetCsvLine();    // Calc status

                // Only cell 1 of each row is read and the labels are not checked, so the rows must
                // come in this order.
                footerCommon.IndexA = ParseInteger(line_IndexA, 1, false);
                footerCommon.IndexB = ParseInteger(line_IndexB, 1, false);
                footerCommon.CalcStatus = ParseStr(line_calcStat, 1, false);

                return E_ERR_CD.SUCCESS;
            }
            catch (NullReferenceException ex)
            {
                m_wlog.LogErr(string.Format("Not read record on common footer. (line:{0})", m_lineNo));
                m_wlog.LogErr(ex);
                return E_ERR_CD.ERR_LOAD_FOOTER;
            }
            catch (IndexOutOfRangeException ex)
            {
                m_wlog.LogErr(string.Format("Too few columns in record on common footer. (line[{0}]:{1})", m_lineNo, m_lineStr));
                m_wlog.LogErr(ex);
                return E_ERR_CD.ERR_LOAD_FOOTER;
            }
            catch (InvalidCastException ex)
            {
                m_wlog.LogErr(string.Format("Failed common footer parse item. ({0}, line[{1}]:{2})", ex.Message, m_lineNo, m_lineStr));
                m_wlog.LogErr(ex);
                return E_ERR_CD.ERR_LOAD_FOOTER;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return E_ERR_CD.ERR_LOAD_FOOTER;
            }
        }

        /// <summary>
        /// Text that stands for NaN in the current file. It starts as "NaN", Load empties it, and
        /// the first value that parses to NaN while it is empty sets it to that value's text. It is
        /// passed to CTools.TryParseDoubleSupportUniqNaN on every numeric parse.
        /// </summary>
        private string m_nanStr = "NaN";
        /// <summary>
        /// A pressure cell holds either a number or a status message. A number, or the file's NaN
        /// text, is stored with its cell text. Otherwise, if CDevStatMgr maps the text to a
        /// non-valid pressure status, the text is kept as both raw and error text with the value
        /// NaN; the writers put Pressure.Err in this column when IsErr is true. Any other text
        /// throws InvalidCastException with a 1-based column, e.g. index 2 is reported as col 3.
        /// </summary>
        private void LoadPressure(HoldDouble pressure, string[] items, int idx, bool isSameLine = false)
        {
            if (!isSameLine)
            {
                m_lineNo++;
                m_lineStr = "";
                if (items != null)
                {
                    m_lineStr = string.Join(", ", items);
                }
            }

            string preStr = DelQuote(items[idx]);
            if (DS.Tools.CTools.TryParseDoubleSupportUniqNaN(preStr, out double dbVal, m_nanStr))
            {
                // The NaN text is learned only while m_nanStr is empty and only from a NaN result.
                // A text other than the standard "NaN" is logged as information.
                if (string.IsNullOrEmpty(m_nanStr) && double.IsNaN(dbVal))
                {
                    m_nanStr = preStr;
                    if (m_nanStr != "NaN")
                    {
                        m_wlog.LogInf("Loaded unique 'NaN' string.(double.NaN = " + m_nanStr + ")");
                    }
                }
                pressure.Set(dbVal, preStr);
                return;
            }

            if (CDevStatMgr.GetStatMsgToMeasCodePm(preStr) != E_MEAS_VAL_ERR_PM.STAT_VALID)
            {
                pressure.Set(double.NaN, preStr, preStr);
                return;
            }

            throw new InvalidCastException(string.Format("Cannot convert to Double type.({0}, line:{1}, col:{2})",
                                                            items[idx], m_lineNo, idx + 1));
        }

        /// <summary>
        /// Same rules as LoadPressure, but error texts are checked with GetStatMsgToMeasCodeDm
        /// against E_MEAS_VAL_ERR_DM.
        /// </summary>
        private void LoadThickness(HoldDouble thickness, string[] items, int idx, bool isSameLine = false)
        {
            if (!isSameLine)
            {
                m_lineNo++;
                m_lineStr = "";
                if (items != null)
                {
                    m_lineStr = string.Join(", ", items);
                }
            }

            string preStr = DelQuote(items[idx]);
            if (DS.Tools.CTools.TryParseDoubleSupportUniqNaN(preStr, out double dbVal, m_nanStr))
            {
                if (string.IsNullOrEmpty(m_nanStr) && double.IsNaN(dbVal))
                {
                    m_nanStr = preStr;
                    if (m_nanStr != "NaN")
                    {
                        m_wlog.LogInf("Loaded unique 'NaN' string.(double.NaN = " + m_nanStr + ")");
                    }
                }
                thickness.Set(dbVal, preStr);
                return;
            }

            if (CDevStatMgr.GetStatMsgToMeasCodeDm(preStr) != E_MEAS_VAL_ERR_DM.STAT_VALID)
            {
                thickness.Set(double.NaN, preStr, preStr);
                return;
            }

            throw new InvalidCastException(string.Format("Cannot convert to Double type.({0}, line:{1}, col:{2})",
                                                            items[idx], m_lineNo, idx + 1));
        }

        /// <summary>
        /// Reads every row of a file for UpdateAndSaveFooter. Any exception is logged and gives
        /// null instead of propagating. Unlike LoadCore, it does not look at LastException.
        /// </summary>
        private string[][] LoadAllLine(string fileName)
        {
            try
            {
                using (DS.Helper.CAppCsv csv = new DS.Helper.CAppCsv(fileName, "r"))
                {
                    return csv.Read();
                }
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return null;
            }
        }

        /// <summary>
        /// Finds the R row that starts the footer. Scanning from the first row after the header, it
        /// takes the first row whose first cell is not an integer and accepts it only if that cell,
        /// without quotes and trimmed, is R. E.g. a DC file with 14 header rows and 5 records gives
        /// index 19. Any other first non-integer row, or none at all, gives -1. A mode outside the
        /// three uses the sweep header length.
        /// </summary>
        private int SearchFooterLineIndex(string[][] lines, E_MEAS_MODE mode, out int headerLineNum)
        {
            // search first footer line from mode and items.
            headerLineNum = HEADER_LINE_NUM_SWEEP;
            switch (mode)
            {
                case E_MEAS_MODE.AC_SWEEP:
                    headerLineNum = HEADER_LINE_NUM_SWEEP;
                    break;
                case E_MEAS_MODE.AC_CONT:
                    headerLineNum = HEADER_LINE_NUM_CONT;
                    break;
                case E_MEAS_MODE.DC:
                    headerLineNum = HEADER_LINE_NUM_DC;
                    break;
            }
            // A null array from a read error, or a file shorter than its header, gives -1.
            if (lines == null || lines.Length < headerLineNum) { return -1; }

            int footerIdx = -1;
            for (int i = headerLineNum; i < lines.Length; i++)
            {
                if (!int.TryParse(DelQuote(lines[i][0]), out _))
                {
                    footerIdx = i;
                    break;
                }
            }

            if (0 <= footerIdx && DelQuote(lines[footerIdx][0]).Trim() == "R")
            {
                return footerIdx;
            }
            return -1;
        }

        /// <summary>
        /// Decides whether a row is a data row from its first cell. int.TryParse accepts
        /// surrounding whitespace and a sign, so " 3" and "-1" pass, while "R" or "1.5" do not.
        /// </summary>
        private bool IsParseInteger(string[] items, int idx)
        {
            if (int.TryParse(DelQuote(items[idx]), out _)) { return true; }
            return false;
        }

        /// <summary>
        /// All Parse helpers share this pattern. With isSameLine false the row counts as a new row
        /// for diagnostics: m_lineNo is advanced and m_lineStr is set. Then the cell is stripped of
        /// quotes. A null row or a short row throws NullReferenceException or
        /// IndexOutOfRangeException, which the callers turn into load error codes.
        /// </summary>
        private string ParseStr(string[] items, int idx, bool isSameLine = false)
        {
            if (!isSameLine)
            {
                m_lineNo++;
                m_lineStr = "";
                if (items != null)
                {
                    m_lineStr = string.Join(", ", items);
                }
            }

            return DelQuote(items[idx]);
        }

        /// <summary>
        /// Throws InvalidCastException instead of returning defVal. The message gives the raw cell,
        /// the row count and the 1-based column.
        /// </summary>
        private int ParseInteger(string[] items, int idx, bool isSameLine = false, int defVal = 0)
        {
            if (!isSameLine)
            {
                m_lineNo++;
                m_lineStr = "";
                if (items != null)
                {
                    m_lineStr = string.Join(", ", items);
                }
            }

            if (int.TryParse(DelQuote(items[idx]), out int ret)) { return ret; }

            throw new InvalidCastException(string.Format("Cannot convert to Integer type.({0}, line:{1}, col:{2})",
                                                            items[idx], m_lineNo, idx + 1));
        }

        /// <summary>
        /// Uses the same NaN learning as LoadPressure, so the NaN text first learned in any numeric
        /// column is passed on for all later columns and rows of the file.
        /// </summary>
        private double ParseDouble(string[] items, int idx, bool isSameLine = false, double defVal = 0d)
        {
            if (!isSameLine)
            {
                m_lineNo++;
                m_lineStr = "";
                if (items != null)
                {
                    m_lineStr = string.Join(", ", items);
                }
            }

            string prestr = DelQuote(items[idx]);
            if (DS.Tools.CTools.TryParseDoubleSupportUniqNaN(prestr, out double dblval, m_nanStr))
            {
                if (string.IsNullOrEmpty(m_nanStr) && double.IsNaN(dblval))
                {
                    m_nanStr = prestr;
                    if (m_nanStr != "NaN")
                    {
                        m_wlog.LogInf("Loaded unique 'NaN' string.(double.NaN = " + m_nanStr + ")");
                    }
                }
                return dblval;
            }

            throw new InvalidCastException(string.Format("Cannot convert to Double type.({0}, line:{1}, col:{2})",
                                                            items[idx], m_lineNo, idx + 1));
        }

        /// <summary>
        /// DateTime.TryParse uses the current culture, so a time written as yyyy/MM/dd HH:mm:ss
        /// only reads back where that culture accepts this order. A failure throws
        /// InvalidCastException.
        /// </summary>
        private DateTime ParseDateTime(string[] items, int idx, bool isSameLine = false, DateTime defVal = default)
        {
            if (!isSameLine)
            {
                m_lineNo++;
                m_lineStr = "";
                if (items != null)
                {
                    m_lineStr = string.Join(", ", items);
                }
            }

            if (DateTime.TryParse(DelQuote(items[idx]), out DateTime ret)) { return ret; }

            throw new InvalidCastException(string.Format("Cannot convert to DateTime type.({0}, line:{1}, col:{2})",
                                                            items[idx], m_lineNo, idx + 1));
        }

        #region ConvertRecord

        /// <summary>
        /// Summary :   Execute value copy from record data in Control meter to record data in Csv.
        /// Return  :   Csv record data.
        /// </summary>
        private DataMeasCsvDataSweep ConvertRecordToCsvSweep(DataCtrlMeas measData)
        {
            // Index takes m_recordCnt and then advances it, so the rows of a live file are
            // numbered 0, 1, 2 and so on, and SaveFooter later sees the count. The temperature is
            // the value held in m_materialInfo at conversion time, not a meter reading.
            DataMeasCsvDataSweep csvRec = new DataMeasCsvDataSweep()
            {
                Index = m_recordCnt++,
                MeasTime = measData.Time
            };

            csvRec.Temp.Set(m_materialInfo.Temperature.Value, m_materialInfo.Temperature.ToString());
            csvRec.Data = ConvertRecordToCsvLcr(measData);
            return csvRec;
        }

        /// <summary>
        /// Summary :   Execute value copy from record data in Control meter to record data in Csv.
        /// Return  :   Csv record data.
        /// </summary>
        private DataMeasCsvDataCont ConvertRecordToCsvCont(DataCtrlMeas measData)
        {
            // Continuous variant, with the same numbering and the same temperature source.
            DataMeasCsvDataCont csvRec = new DataMeasCsvDataCont()
            {
                Index = m_recordCnt++,
                MeasTime = measData.Time
            };
            csvRec.Temp.Set(m_materialInfo.Temperature.Value, m_materialInfo.Temperature.ToString());
            csvRec.Data = ConvertRecordToCsvLcr(measData);
            return csvRec;
        }

        /// <summary>
        /// Summary :   Execute value copy from record data in Control meter to record data in Csv.
        /// Return  :   Csv record data.
        /// </summary>
        private DataMeasCsvDataDc ConvertRecordToCsvDc(DataCtrlMeas measData)
        {
            // DC variant. ConvertRecordToCsvRm also stores the temperature inside the resistance
            // data, which is where the DC writer reads it.
            DataMeasCsvDataDc csvRec = new DataMeasCsvDataDc()
            {
                Index = m_recordCnt++,
                MeasTime = measData.Time
            };
            csvRec.Temp.Set(m_materialInfo.Temperature.Value, m_materialInfo.Temperature.ToString());
            csvRec.Data = ConvertRecordToCsvRm(measData);
            return csvRec;
        }

        /// <summary>
        /// Summary :   Execute value copy from record data in Control meter to record data in Csv.
        /// Return  :   Csv record Component Analizer data.
        /// </summary>
        private DataMeasCsvDataLcr ConvertRecordToCsvLcr(DataCtrlMeas measData)
        {
            // Each value keeps the meter's number and its text. The writers output the text for
            // frequency, Rs, X, Vmoni and Imoni, so the file shows the meter's own formatting.
            DataMeasCsvDataLcr record = new DataMeasCsvDataLcr();
            SetPressure(record.Pressure, measData.PressData);
            SetThickness(record.Thickness, measData.DispData);
            record.Freq.Set(measData.LcrData.Values.Frequency, measData.LcrData.Values.FrequencyStr);
            record.Rs.Set(measData.LcrData.Values.Rs, measData.LcrData.Values.RsStr);
            record.X.Set(measData.LcrData.Values.X, measData.LcrData.Values.XStr);
            record.Vmoni.Set(measData.LcrData.Moni.Vmoni, measData.LcrData.Moni.VmoniStr);
            record.Imoni.Set(measData.LcrData.Moni.Imoni, measData.LcrData.Moni.ImoniStr);
            record.Status = measData.LcrData.Values.Status;
            return record;
        }

        /// <summary>
        /// Summary :   Execute value copy from record data in Control meter to record data in Csv.
        /// Return  :   Csv record Resistance data.
        /// </summary>
        private DataMeasCsvDataRm ConvertRecordToCsvRm(DataCtrlMeas measData)
        {
            // The status is stored as the int of the resistance meter's status, matching the
            // integer cell that LoadRecordDc reads back.
            DataMeasCsvDataRm record = new DataMeasCsvDataRm();
            SetPressure(record.Pressure, measData.PressData);
            SetThickness(record.Thickness, measData.DispData);
            record.Rdc.Set(measData.ResistData.Value, measData.ResistData.ValueStr);
            record.Temp.Set(m_materialInfo.Temperature.Value, m_materialInfo.Temperature.ToString());
            record.Status = (int)measData.ResistData.Status;
            return record;
        }

        /// <summary>
        /// Adds an error text only when the meter status is not valid. The writers print Err
        /// instead of the number when IsErr is true.
        /// </summary>
        private void SetPressure(HoldDouble pressure, DataMeasPressMeter pressData)
        {
            string err = "";
            if (pressData.Status != E_MEAS_VAL_ERR_PM.STAT_VALID)
            {
                err = CDevStatMgr.GetMeasStatMsg(pressData.Status);
            }
            pressure.Set(pressData.Value, pressData.ValueStr, err);
        }

        /// <summary>
        /// Stores the corrected value, with its default ToString as the raw text rather than a text
        /// from the meter.
        /// </summary>
        private void SetThickness(HoldDouble thickness, DataMeasDispMeter dispData)
        {
            string err = "";
            if (dispData.Status != E_MEAS_VAL_ERR_DM.STAT_VALID)
            {
                err = CDevStatMgr.GetMeasStatMsg(dispData.Status);
            }
            thickness.Set(dispData.CorrectValue, dispData.CorrectValue.ToString(), err);
        }

        #endregion ConvertRecord

        #region WriteCsv
        ///////////////////////////////////////////////////////////////////////////
        // Header parts.

        /// <summary>
        /// AC Sweep のヘッダ情報を書き込む
        /// </summary>
        private bool WriteHeaderSweep(DataMeasCsvHeaderSweep headerInfo)
        {
            // Header writers run in file order: top row, device rows, then sample rows. Each step
            // reopens the file, and the first failure is logged and stops the rest, which leaves a
            // partial header.
            if (!WriteHeaderTop(headerInfo))
            {
                m_wlog.LogErr("Failed write meas csv header top info of AC Sweep.");
                return false;
            }
            // The mode texts written here (ACSWEEP, ACContinuous and DC) are the ones
            // GetMeasCsvData maps back on load, so they must stay in step with it.
            if (!WriteHeaderDevLcr("ACSWEEP", (DataMeasCsvDevLcr)headerInfo.MeasDevice))
            {
                m_wlog.LogErr("Failed write meas csv header LCR meter info of AC Sweep.");
                return false;
            }
            if (!WriteHeaderDevSample(headerInfo.Sample))
            {
                m_wlog.LogErr("Failed write meas csv header sample powder info of AC Sweep.");
                return false;
            }

            return true;
        }
        private bool WriteHeaderCont(DataMeasCsvHeaderCont headerInfo)
        {
            if (!WriteHeaderTop(headerInfo))
            {
                m_wlog.LogErr("Failed write meas csv header top info of AC Cont.");
                return false;
            }
            if (!WriteHeaderDevLcr("ACContinuous", (DataMeasCsvDevLcr)headerInfo.MeasDevice))
            {
                m_wlog.LogErr("Failed write meas csv header LCR meter info by AC Cont.");
                return false;
            }
            if (!WriteHeaderDevSample(headerInfo.Sample))
            {
                m_wlog.LogErr("Failed write meas csv header sample powder info of AC Cont.");
                return false;
            }
            return true;
        }
        private bool WriteHeaderDc(DataMeasCsvHeaderDc headerInfo)
        {
            if (!WriteHeaderTop(headerInfo))
            {
                m_wlog.LogErr("Failed write meas csv header top info of DC.");
                return false;
            }
            if (!WriteHeaderDevRm("DC", (DataMeasCsvDevRm)headerInfo.MeasDevice))
            {
                m_wlog.LogErr("Failed write meas csv header Resist meter info by DC.");
                return false;
            }
            if (!WriteHeaderDevSample(headerInfo.Sample))
            {
                m_wlog.LogErr("Failed write meas csv header sample powder info of DC.");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Writes the APPVERSION row. It is the only header writer that opens the file with "w";
        /// every later row uses "a", so SaveHeader calls it first.
        /// </summary>
        private bool WriteHeaderTop(IDataMeasCsvHeader header)
        {
            try
            {
                List<string[]> lines = new List<string[]>()
                {
                    new string[] { Quote("APPVERSION"), Quote(header.AppVersion) },
                };

                using (DS.Helper.CAppCsv csv = new DS.Helper.CAppCsv(m_savePath, "w"))
                {
                    foreach (var line in lines)
                    {
                        if (!csv.WriteLine(line))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
        }

        private bool WriteHeaderDevLcr(string mode, DataMeasCsvDevLcr meterInfo)
        {
            try
            {
                // Ten rows in the order LoadCore and LoadDevLcr read them. MODEL, SERIALNO,
                // VERSION and MODE are the common rows; then come the level row, RANGE, SPEED,
                // OPEN, SHORT and CABLE[m].
                List<string[]> lines = new List<string[]>()
                {
                    new string[] { Quote("MODEL"), Quote(meterInfo.IDs.Model) },
                    new string[] { Quote("SERIALNO"), Quote(meterInfo.IDs.SerialNo) },
                    new string[] { Quote("VERSION"), Quote(meterInfo.IDs.Version) },

                    new string[] { Quote("MODE"), Quote(mode) },
                    new string[] {   Quote(meterInfo.SignalMode)
                                    ,Quote(meterInfo.LevelValue)
                                    ,Quote(meterInfo.LevelValueUnit) },
                    new string[] {   Quote("RANGE")
                                    ,Quote(meterInfo.Range)
                                    ,Quote(meterInfo.RangeName) },
                    new string[] { Quote("SPEED"), Quote(meterInfo.Speed) },
                    new string[] { Quote("OPEN"), Quote(meterInfo.Open) },
                    new string[] { Quote("SHORT"), Quote(meterInfo.Short) },
                    new string[] { Quote("CABLE[m]"), Quote(meterInfo.Cabel) },
                };

                using (DS.Helper.CAppCsv csv = new DS.Helper.CAppCsv(m_savePath, "a"))
                {
                    foreach (var line in lines)
                    {
                        if (!csv.WriteLine(line))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
        }

        private bool WriteHeaderDevRm(string mode, DataMeasCsvDevRm meterInfo)
        {
            try
            {
                // Seven rows: the four common rows, then RANGE, SPEED and 0 ADJ, which LoadDevRm
                // reads back.
                List<string[]> lines = new List<string[]>()
                {
                    new string[] { Quote("MODEL"), Quote(meterInfo.IDs.Model) },
                    new string[] { Quote("SERIALNO"), Quote(meterInfo.IDs.SerialNo) },
                    new string[] { Quote("VERSION"), Quote(meterInfo.IDs.Version) },

                    new string[] { Quote("MODE"), Quote(mode) },

                    new string[] {   Quote("RANGE")
                                    ,Quote(meterInfo.Range)
                                    ,Quote(meterInfo.RangeName) },
                    new string[] { Quote("SPEED"), Quote(meterInfo.Speed) },
                    new string[] { Quote("0 ADJ"), Quote(meterInfo.Adj0) },
                };

                using (DS.Helper.CAppCsv csv = new DS.Helper.CAppCsv(m_savePath, "a"))
                {
                    foreach (var line in lines)
                    {
                        if (!csv.WriteLine(line))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
        }

        private bool WriteHeaderDevSample(DataMeasCsvSample sampInfo)
        {
            try
            {
                // Five rows that LoadSample reads back in the same order. Loading uses only cell
                // 1, so the row order matters but the labels are not compared.
                List<string[]> lines = new List<string[]>()
                {                    
                    new string[] { Quote("DIAMITER[mm]"), Quote(sampInfo.Diameter) },
                    new string[] { Quote("MASS[g]"), Quote(sampInfo.Mass) },
                    new string[] { Quote("TRUE DENSITY[g/cm3]"), Quote(sampInfo.TrueDensity) },
                    new string[] { Quote("SAMPLE NAME"), Quote(sampInfo.SampleName) },
                    new string[] { Quote("COMMENT"), Quote(sampInfo.Comment) },
                };

                using (DS.Helper.CAppCsv csv = new DS.Helper.CAppCsv(m_savePath, "a"))
                {
                    foreach (var line in lines)
                    {
                        if (!csv.WriteLine(line))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
        }

        ///////////////////////////////////////////////////////////////////////////
        // Record parts.
        private bool WriteRecordLcrHeader()
        {
            // Column titles of the LCR data rows. The 11 titles match RECORD_LCR_FIELD_NUM, and
            // the loader skips this row without checking it.
            string[] record = new string[]
            {    
                Quote("Index"),
                Quote("DateTime"),
                Quote("Pressure[kN]"),
                Quote("Thickness[mm]"),
                Quote("Freq[Hz]"),
                Quote("Rs[ohm]"),
                Quote("X[ohm]"),
                Quote("Temp[℃]"),
                Quote("Vmoni[V]"),
                Quote("Imoni[A]"),
                Quote("Status"),
            };

            //計測結果ヘッダ作成
            try
            {
                using (DS.Helper.CAppCsv csv = new DS.Helper.CAppCsv(m_savePath, "a"))
                {
                    if (!csv.WriteLine(record))
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
            return true;
        }

        private bool WriteRecordRmHeader()
        {
            // Seven titles for DC rows, matching RECORD_RM_FIELD_NUM.
            string[] record = new string[]
                                {
                Quote("Index")
                , Quote("DateTime")
                , Quote("Pressure[kN]")
                , Quote("Thickness[mm]")
                , Quote("R[ohm]")
                , Quote("Temp[℃]")
                , Quote("Status")
                };

            //計測結果ヘッダ作成
            try
            {
                using (DS.Helper.CAppCsv csv = new DS.Helper.CAppCsv(m_savePath, "a"))
                {
                    if (!csv.WriteLine(record))
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
            return true;
        }

        /// <summary>
        /// Writes the common footer rows, then the five fitting rows that LoadFooterSweep reads
        /// back. Unlike the header and record writers, the footer writers return false on an
        /// exception instead of rethrowing.
        /// </summary>
        private bool WriteFooterSweep(DataMeasCsvFooterSweep footerInfo)
        {
            try
            {
                if (!WriteFooterCommon(footerInfo.Common))
                {
                    m_wlog.LogErr("Failed write meas csv footer common of AC Sweep.(" + m_savePath + ")");
                    return false;
                }

                List<string[]> lines = new List<string[]>()
                {
                    new string[] { Quote("Fitting status1"), Quote(footerInfo.FittingStatus1.ToString()) },
                    new string[] { Quote("Fitting status2"), Quote(footerInfo.FittingStatus2.ToString()) },
                    new string[] { Quote("Extraction method"), Quote(footerInfo.ExtractionMethod.ToString()) },
                    new string[] { Quote("Fitting method"), Quote(footerInfo.FittingMethod.ToString()) },
                    new string[] { Quote("Calc dll version"), Quote(footerInfo.CallDllVersion) },
                };

                using (DS.Helper.CAppCsv csv = new DS.Helper.CAppCsv(m_savePath, "a"))
                {
                    foreach (var line in lines)
                    {
                        if (!csv.WriteLine(line))
                        {
                            m_wlog.LogErr("Failed write meas csv footer. (" + string.Join(",", line) + ")");
                            return false;
                        }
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

        /// <summary>
        /// Continuous footers have only the common rows.
        /// </summary>
        private bool WriteFooterCont(DataMeasCsvFooterCont footerInfo)
        {
            try
            {
                if (!WriteFooterCommon(footerInfo.Common))
                {
                    m_wlog.LogErr("Failed write meas csv footer common of AC Cont.(" + m_savePath + ")");
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return false;
            }
        }

        private bool WriteFooterDc(DataMeasCsvFooterDc footerInfo)
        {
            try
            {
                if (!WriteFooterCommon(footerInfo.Common))
                {
                    m_wlog.LogErr("Failed write meas csv footer common of DC.(" + m_savePath + ")");
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return false;
            }
        }

        private bool WriteFooterCommon(DataMeasCsvFooterCommon footerCommon)
        {
            try
            {
                // The R row holds the label, R in the precision format from the constructor, and
                // the edit mode as an integer, which LoadFooterCommon turns back into
                // E_REDIT_MODE. SearchFooterLineIndex finds the footer by the text R in the first
                // cell.
                List<string[]> lines = new List<string[]>()
                {
                    new string[] { Quote("R"), Quote(footerCommon.R.ToString(FORMAT_SIGNIF_DIGITS_E))
                                        , Quote(((int)footerCommon.REditMode).ToString()) },
                    new string[] { Quote("IndexA"), Quote(footerCommon.IndexA.ToString()) },
                    new string[] { Quote("IndexB"), Quote(footerCommon.IndexB.ToString()) },
                    new string[] { Quote("Calc status"),  Quote(footerCommon.CalcStatus) },
                };

                using (DS.Helper.CAppCsv csv = new DS.Helper.CAppCsv(m_savePath, "a"))
                {
                    foreach (var line in lines)
                    {
                        if (!csv.WriteLine(line))
                        {
                            return false;
                        }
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

        /// <summary>
        /// Write AC Sweep measurement data to csv
        /// </summary>
        /// <param name="record">record data</param>
        /// <returns></returns>
        private bool WriteRecordSweep(DataMeasCsvDataSweep record)
        {
            // The row layout must match LoadRecordSweep. Pressure and thickness print the error
            // text when IsErr is true, otherwise the number with two or four decimals, so 12.3
            // gives "12.30" and 1.5 gives "1.5000". Temperature prints NaN when its raw text is
            // empty, otherwise two decimals. The other measured values are written as their raw
            // text, and the / in the time format is the culture's date separator.
            string[] items = new string[] {
                Quote(record.Index.ToString()),
                Quote(record.MeasTime.ToString("yyyy/MM/dd HH:mm:ss")),
                record.Data.Pressure.IsErr() ? Quote(record.Data.Pressure.Err) : Quote(record.Data.Pressure.D.ToString("F2")),
                record.Data.Thickness.IsErr() ? Quote(record.Data.Thickness.Err) : Quote(record.Data.Thickness.D.ToString("F4")),
                Quote(record.Data.Freq.Raw),
                Quote(record.Data.Rs.Raw),
                Quote(record.Data.X.Raw),
                string.IsNullOrEmpty(record.Temp.Raw) ? Quote("NaN") : Quote(record.Temp.D.ToString("F2")),
                Quote(record.Data.Vmoni.Raw),
                Quote(record.Data.Imoni.Raw),
                Quote(record.Data.Status.ToString()),
            };

            // The file is opened and closed again for every row.
            try
            {
                using (DS.Helper.CAppCsv csv = new DS.Helper.CAppCsv(m_savePath, "a"))
                {
                    if (!csv.WriteLine(items))
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
            return true;
        }

        /// <summary>
        /// Write AC Continuous measurement data to csv
        /// </summary>
        /// <param name="record">record data</param>
        /// <returns></returns>
        private bool WriteRecordCont(DataMeasCsvDataCont record)
        {
            // Same layout as the sweep row; LoadRecordCont reads it back.
            string[] items = new string[] {
                Quote(record.Index.ToString()),
                Quote(record.MeasTime.ToString("yyyy/MM/dd HH:mm:ss")),
                record.Data.Pressure.IsErr() ? Quote(record.Data.Pressure.Err) : Quote(record.Data.Pressure.D.ToString("F2")),
                record.Data.Thickness.IsErr() ? Quote(record.Data.Thickness.Err) : Quote(record.Data.Thickness.D.ToString("F4")),
                Quote(record.Data.Freq.Raw),
                Quote(record.Data.Rs.Raw),
                Quote(record.Data.X.Raw),
                string.IsNullOrEmpty(record.Temp.Raw) ? Quote("NaN") : Quote(record.Temp.D.ToString("F2")),
                Quote(record.Data.Vmoni.Raw),
                Quote(record.Data.Imoni.Raw),
                Quote(record.Data.Status.ToString()),
            };

            try
            {
                using (DS.Helper.CAppCsv csv = new DS.Helper.CAppCsv(m_savePath, "a"))
                {
                    if (!csv.WriteLine(items))
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
            return true;
        }

        /// <summary>
        /// Write DC measurement data to csv
        /// </summary>
        /// <param name="record">record data</param>
        /// <returns></returns>
        private bool WriteRecordDc(DataMeasCsvDataDc record)
        {
            //data
            string[] items = new string[] {
                Quote(record.Index.ToString()),
                Quote(record.MeasTime.ToString("yyyy/MM/dd HH:mm:ss")),
                record.Data.Pressure.IsErr() ? Quote(record.Data.Pressure.Err) : Quote(record.Data.Pressure.D.ToString("F2")),
                record.Data.Thickness.IsErr() ? Quote(record.Data.Thickness.Err) : Quote(record.Data.Thickness.D.ToString("F4")),
                Quote(record.Data.Rdc.Raw),
                string.IsNullOrEmpty(record.Data.Temp.Raw) ? Quote("NaN") : Quote(record.Data.Temp.D.ToString("F2")),
                Quote(record.Data.Status.ToString()),
            };

            // DC rows have the 7 cells LoadRecordDc expects. The temperature comes from the
            // resistance data and prints NaN when its raw text is empty, and the resistance is
            // written as its raw text.
            try
            {
                using (DS.Helper.CAppCsv csv = new DS.Helper.CAppCsv(m_savePath, "a"))
                {
                    if (!csv.WriteLine(items))
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Wraps a value in double quotes without escaping. A null value becomes "" because string
        /// concatenation treats null as empty.
        /// </summary>
        private string Quote(string str)
        {
            return "\"" + str + "\"";
        }

        /// <summary>
        /// Removes every leading and trailing double quote, so a cell "12" with quotes becomes 12,
        /// while quotes inside the text stay. A null cell throws NullReferenceException, which the
        /// loaders report as a missing value.
        /// </summary>
        private string DelQuote(string str)
        {
            return str.Trim(new char[] { '"' });
        }

        #region Private member

        /// <summary>
        /// Mode shared by all save and load paths. It is set by SetHeaderInfo, by the R-edit saves
        /// and by GetMeasCsvData during Load, and every mode switch in the class reads it.
        /// </summary>
        private E_MEAS_MODE m_mode;
        private DataSaveIn m_saveInfo;
        private DataMaterialInfo m_materialInfo;
        private DataMeasSetup m_measSetup;

        /// <summary>
        /// Logger passed to the constructor and used only for constructor errors; all other logging
        /// goes through m_wlog.
        /// </summary>
        private DS.LogSpace.ILocalLog m_log;
        private CLocalLogWrapper m_wlog;
        private CAppIni m_appIni;

        /// <summary>
        /// Number of data rows written or counted for the current file; SaveFooter requires it to
        /// be above 0.
        /// </summary>
        private int m_recordCnt = 0;

        private DS.Helper.CAppCsv m_loadCsv;
        /// <summary>
        /// Rows of the file being loaded and the cursor into them. Both live only during Load and
        /// are cleared in its finally.
        /// </summary>
        private string[][] m_allRecords = null;
        private int m_lineIdx = 0;

        #endregion Private member

        #region Public method

        /// <summary>
        /// Path of the current file; it stays empty until a save path is set.
        /// </summary>
        public string MeasSavePath
        {
            get { return m_savePath; }
        }

        public bool IsHasSaveData { get; set; } = false;

        #endregion

        /// <summary>
        /// Maps the MODE text to a mode. The match is case-sensitive, and any unknown text, such as
        /// "dc", is treated as AC sweep, so that file is parsed with the sweep layout.
        /// </summary>
        private IDataMeasCsv GetMeasCsvData(string modeStr)
        {
            switch (modeStr)
            {
                case "ACSWEEP":
                    m_mode = E_MEAS_MODE.AC_SWEEP;
                    break;
                case "ACContinuous":
                    m_mode = E_MEAS_MODE.AC_CONT;
                    break;
                case "DC":
                    m_mode = E_MEAS_MODE.DC;
                    break;
                default:
                    m_mode = E_MEAS_MODE.AC_SWEEP;
                    break;
            }
            return GetMeasCsvData(m_mode);
        }

        /// <summary>
        /// Picks the loader delegate and replaces the stored container of the mode with a new one,
        /// which LoadCore then fills; the containers of the other modes keep their content. A mode
        /// outside the three returns null and leaves no loader.
        /// </summary>
        private IDataMeasCsv GetMeasCsvData(E_MEAS_MODE mode)
        {
            m_funcLoad = null;
            switch (mode)
            {
                case E_MEAS_MODE.AC_SWEEP:
                    m_funcLoad = LoadCsvSweep;
                    m_infSweep = new DataMeasCsvSweep();
                    return m_infSweep;
                case E_MEAS_MODE.AC_CONT:
                    m_funcLoad = LoadCsvCont;
                    m_infCont = new DataMeasCsvCont();
                    return m_infCont;
                case E_MEAS_MODE.DC:
                    m_funcLoad = LoadCsvDc;
                    m_infDc = new DataMeasCsvDc();
                    return m_infDc;
            }
            return null;
        }
    }
}

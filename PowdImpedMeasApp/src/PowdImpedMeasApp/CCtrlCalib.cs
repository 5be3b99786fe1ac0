/*
 * Keeps a table of measuring devices keyed by device type and builds calibration commands for
 * them. Devices must be registered through ResisterDevice before the create methods can return
 * anything but null. The per-device helpers all forward to CreateCalibCmd, and only the LCR helper
 * passes calibration data through. IsEnableCancel reads the registered LCR's type option to decide
 * whether calibration may be cancelled. The static helpers build "label: date" strings from
 * App.CalibData, using a resource label with an English fallback and a dashed placeholder for
 * dates that were never set.
 */
using DS.LogSpace;
using System;
using System.Collections.Generic;

namespace PowdImpedMeasApp
{
    internal class CCtrlCalib
    {
        /// <summary>ローカルログ</summary>
        private ILocalLog m_log;

        /// <summary>ローカルログ</summary>
        private CLocalLogWrapper m_wlog;

        /// <summary>対象測定器テーブル</summary>
        private Dictionary<E_DEVTYP_NO, IDevBase> m_devTbl = new Dictionary<E_DEVTYP_NO, IDevBase>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="logger">ローカルログ</param>
        public CCtrlCalib(ILocalLog logger)
        {
            string name;

            name = this.GetType().Name;
            m_log = logger;

            // If creating the log wrapper fails, the error is logged under the type name and the
            // exception is rethrown.
            try
            {
                m_wlog = new CLocalLogWrapper(name);
            }
            catch (Exception e)
            {
                logger.Err(name, e);
                throw;
            }
        }

        /// <summary>
        /// 対象測定器の登録
        /// </summary>
        /// <param name="dev">対象測定器</param>
        public void ResisterDevice(IDevBase dev)
        {
            // Registering a second device with the same DevNo replaces the first, so the table
            // holds at most one device per type.
            if (this.m_devTbl.ContainsKey(dev.DevNo))
            {
                this.m_devTbl.Remove(dev.DevNo);
            }
            this.m_devTbl.Add(dev.DevNo, dev);
        }

        /// <summary>
        /// LCRメーターのキャリブレーション有指令の生成
        /// </summary>
        /// <param name="calibInfo">キャリブレーション情報</param>
        /// <param name="commandInfo">コマンド情報</param>
        /// <returns>指令</returns>
        public IDevCmd CreateCalibCmdLcr(CInductanceMeterBase.DataCalibraton calibInfo, CDevCommandInfo commandInfo = null)
        {
            // The LCR meter is the only device that passes calibration data; the other helpers
            // pass null for inData.
            return CreateCalibCmd(E_DEVTYP_NO.DNO_LCR_MET, calibInfo, commandInfo);
        }

        /// <summary>
        /// 抵抗計のキャリブレーション有指令の生成
        /// </summary>
        /// <param name="commandInfo">コマンド情報</param>
        /// <returns>指令</returns>
        public IDevCmd CreateCalibCmdRm(CDevCommandInfo commandInfo = null)
        {
            return CreateCalibCmd(E_DEVTYP_NO.DNO_RES_MET, null, commandInfo);
        }

        /// <summary>
        /// ディスプレスメントメーターのキャリブレーション有指令の生成
        /// </summary>
        /// <param name="commandInfo">コマンド情報</param>
        /// <returns>指令</returns>
        public IDevCmd CreateCalibCmdDm(CDevCommandInfo commandInfo = null)
        {
            return CreateCalibCmd(E_DEVTYP_NO.DNO_DISP_MET, null, commandInfo);
        }

        /// <summary>
        /// 圧力メーターのキャリブレーション有指令の生成
        /// </summary>
        /// <param name="commandInfo">コマンド情報</param>
        /// <returns>指令</returns>
        public IDevCmd CreateCalibCmdPm(CDevCommandInfo commandInfo = null)
        {
            return CreateCalibCmd(E_DEVTYP_NO.DNO_PRESS_MET, null, commandInfo);
        }

        /// <summary>
        /// キャリブレーション有指令の生成
        /// </summary>
        /// <param name="devNo">デバイスタイプ</param>
        /// <param name="inData">入力データ</param>
        /// <param name="commandInfo">コマンド情報</param>
        /// <returns>初期化済み指令/失敗時null</returns>
        public IDevCmd CreateCalibCmd(E_DEVTYP_NO devNo, object inData, CDevCommandInfo commandInfo)
        {
            try
            {
                // An unregistered device type yields null instead of an exception, so every caller
                // must check the result.
                if (!m_devTbl.ContainsKey(devNo)) return null;

                // Each call builds a new command, named after the registered device.
                IDevCmd cmd = new CDevCmdCalib(m_log, m_devTbl[devNo], "Calibration " + m_devTbl[devNo].Name);

                // A command whose Init fails is discarded, so a non-null result is always an
                // initialised command.
                if (!cmd.Init(inData, commandInfo))
                {
                    m_wlog.LogErr("Failed init command.(" + cmd.GetName() + ")");
                    return null;
                }
                return cmd;
            }
            catch (Exception e)
            {
                // Exceptions are logged and mapped to the same null result as the other failures.
                m_wlog.LogErr(e);
                return null;
            }
        }

        /// <summary>
        /// 機器のキャリブレーション終了設定可否
        /// </summary>
        /// <returns>機器のキャリブレーション終了設定不可可否</returns>
        public bool IsEnableCancel(E_DEVTYP_NO devNo)
        {
            bool ret = false;
            switch (devNo)
            {
                case (E_DEVTYP_NO.DNO_LCR_MET):
                    // For the LCR meter the default is true; it is replaced only when the device
                    // is registered and its option object is a DataLcrType, in which case that
                    // type's IsCalibCancel decides.
                    ret = true;
                    if (this.m_devTbl.ContainsKey(devNo))
                    {
                        if (this.m_devTbl[devNo].DevInfo.OptionObject is DataLcrType info)
                        {
                            ret = info.IsCalibCancel;
                        }
                    }
                    break;
                case (E_DEVTYP_NO.DNO_DISP_MET):
                case (E_DEVTYP_NO.DNO_PRESS_MET):
                case (E_DEVTYP_NO.DNO_RES_MET):
                // Displacement, pressure and resistance meters, and any other type, never allow
                // cancellation.
                default:
                    ret = false;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// キャリブレーション完了日取得文字列
        /// </summary>
        /// <returns>出力文字列</returns>
        public static string GetCalibOpenString()
        {
            // Reads the shared App.CalibData each time, so the string reflects the latest stored
            // calibration.
            DataCalib calibInfo = App.CalibData;
            string ret = CGFunc.GetResourceDictionaryString("MeasPage.ritchTextMonitorInfo.CalibOpen.Content");
            // A missing or empty resource string falls back to a fixed English label; the other
            // helpers below follow the same pattern.
            ret = string.IsNullOrEmpty(ret) ? "OPEN" : ret;
            return ret + ": " + GetCalibDateStr(calibInfo.LcrOpen.ExecDateTime);
        }

        /// <summary>
        /// キャリブレーション完了日取得文字列
        /// </summary>
        /// <returns>出力文字列</returns>
        public static string GetCalibShortString()
        {
            DataCalib calibInfo = App.CalibData;
            string ret = CGFunc.GetResourceDictionaryString("MeasPage.ritchTextMonitorInfo.CalibShort.Content");
            ret = string.IsNullOrEmpty(ret) ? "SHORT" : ret;
            return ret + ": " + GetCalibDateStr(calibInfo.LcrShort.ExecDateTime);
        }

        /// <summary>
        /// キャリブレーション完了日取得文字列(ロードセル)
        /// </summary>
        /// <returns>出力文字列</returns>
        public static string GetCalibLoadCellString()
        {
            DataCalib calibInfo = App.CalibData;
            string ret = CGFunc.GetResourceDictionaryString("MeasPage.ritchTextMonitorInfo.CalibLoadCell.Content");
            ret = string.IsNullOrEmpty(ret) ? "Load cell" : ret;
            return ret + ": " + GetCalibDateStr(calibInfo.LoadCell.ExecDateTime);
        }

        /// <summary>
        /// キャリブレーション文字列(重量物厚さ測定器)
        /// </summary>
        /// <returns>出力文字列</returns>
        public static string GetCalibThicknessString()
        {
            DataCalib calibInfo = App.CalibData;
            string ret = CGFunc.GetResourceDictionaryString("MeasPage.ritchTextMonitorInfo.CalibThick.Content");
            ret = string.IsNullOrEmpty(ret) ? "Thickness" : ret;
            return ret + ": " + GetCalibDateStr(calibInfo.ThicknessHeavy.ExecDateTime);
        }

        /// <summary>
        /// キャリブレーション文字列(抵抗計)
        /// </summary>
        /// <returns>出力文字列</returns>
        public static string GetCalibResistMeterString()
        {
            DataCalib calibInfo = App.CalibData;
            string ret = CGFunc.GetResourceDictionaryString("MeasPage.ritchTextMonitorInfo.CalibRm.Content");
            ret = string.IsNullOrEmpty(ret) ? "RM" : ret;
            return ret + ": " + GetCalibDateStr(calibInfo.Rm.ExecDateTime);
        }

        private static string GetCalibDateStr(DateTime date)
        {
            string ret;
            // DateTime.MinValue marks a calibration that never ran and is shown as dashes instead
            // of year one.
            if (DateTime.MinValue == date)
            {
                ret = "----/--/--";
            }
            else
            {
                // In a .NET custom format, "/" is replaced by the current culture's date
                // separator, so the output can differ between cultures.
                ret = date.ToString("yyyy/MM/dd");
            }
            return ret;
        }
    }
}

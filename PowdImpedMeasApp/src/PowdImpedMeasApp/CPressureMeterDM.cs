/*
 * Stands in for the pressure meter: each override forwards to CPressureMeter when the port is real
 * and otherwise fakes the device, logging with a [dummy] tag. IdentifyPort and Connect set
 * m_isDummy from CComManager.IsDummyPort, and the other overrides read it, so it stays true until
 * one of those two runs. Dummy measurements are random values whose Status comes from err.txt
 * under .\DmyPm. The sensitive calibration value lives only in two fields of this instance, so a
 * write is seen by later reads on the same object.
 */
namespace PowdImpedMeasApp
{
    using DS.LogSpace;
    using System;
    using System.Diagnostics;

    /// <summary>
    /// 圧力計データ計測ダミークラス
    /// </summary>
    class CPressureMeterDM : CPressureMeter
    {
        /// <summary>
        /// ダミー用固定文字列定義
        /// </summary>
        const string DUMMY_COM_NAME = "COM901";

        /// <summary>
        /// エラーファイル格納位置
        /// </summary>
        const string ERR_FOLDER = @".\DmyPm";

        /// <summary>
        /// エラーファイル受け取り用の処理クラス
        /// </summary>
        CCtrlDmyDev<E_MEAS_VAL_ERR_PM> m_devErr;

        /// <summary>
        /// 乱数
        /// </summary>
        System.Random m_rand = new System.Random();

        /// <summary>
        /// 感圧校正値
        /// </summary>
        double m_calibValue = 2.0;

        /// <summary>
        /// 感圧校正値フォーマット
        /// </summary>
        string m_calibFormat = "+4000";

        /// <summary>
        /// ダミー使用フラグ
        /// </summary>
        bool m_isDummy = true;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="comLogger">通信ログクラスインスタンス</param>
        public CPressureMeterDM(ILocalLog logger, string name, CCommLog commLogger = null) : base(logger, name, commLogger)
        {
            // IF check
            if (logger == null) { throw new System.ArgumentNullException("logger is NULL."); }
            // local init
            string modName = this.GetType().Name;
            // process
            try
            {
                // The module name is kept in a local, so LOG_MOD_NAME is not set here. The wrapper
                // created here is the logger all overrides use.
                m_wlog = new CLocalLogWrapper(modName, new E_LOG_ID[] { E_LOG_ID.APP });
                m_devErr = new CCtrlDmyDev<E_MEAS_VAL_ERR_PM>(ERR_FOLDER);
            } 
            catch(Exception ex)
            {
                // error final process
                logger.Err(modName, ex);
                // rethrow
                throw;
            }
        }

        /// <summary>
        /// ポート番号から装置を特定
        /// </summary>
        /// <param name="port">通信ポート</param>
        /// <returns>成否</returns>
        public override DataDevInfo IdentifyPort(string port)
        {
            // On a dummy port only the exact name COM901 is recognised. Any other dummy name
            // returns null without storing a port name.
            if (CComManager.IsDummyPort(port))
            {
                // ダミー
                m_isDummy = true;
            }
            else
            {
                // リアル
                m_isDummy = false;
                return base.IdentifyPort(port);
            }

            // check
            if (DUMMY_COM_NAME == port)
            {
                // Stored so that Connect can rerun the dummy check from it.
                m_serialSettings.PortName = port;
                return new DataDevInfo { Port=port };
            }
            else { return null; }
        }

        /// <summary>
        /// 接続実施
        /// </summary>
        /// <returns>成否</returns>
        /// <remarks>
        /// デバイス固有の内容以外は、本クラスで処理し、
        /// processCoreを呼出している。
        /// </remarks>
        public override bool Connect()
        {
            // local init
            bool ret = true;

            // The dummy/real choice is made again from the stored port name, so it can differ from
            // IdentifyPort's choice if the name changed in between.
            if (CComManager.IsDummyPort(m_serialSettings.PortName))
            {
                //ダミー
                m_isDummy = true;
            }
            else
            {
                //リアル
                m_isDummy = false;
                return base.Connect();
            }

            try
            {

                // call log
                m_wlog.LogAct("call Connect. [dummy]");

                // trace log
                m_wlog.LogTrc("  [port   ] " + m_serialSettings.PortName);
                m_wlog.LogTrc($"  [timeout] {m_serialSettings.Timeout}");

                // processing
                IsConnect = ret;

                // return
                return ret;
            }
            catch (System.Exception ex)
            {
                // error final process
                m_wlog.LogErr(ex);

                // rethorow
                throw;
            }
        }

        /// <summary>
        /// 接続を切断する
        /// </summary>
        /// <returns>成否</returns>
        public override bool Disconnect()
        {
            // m_isDummy keeps its initial true if neither IdentifyPort nor Connect has run, so
            // Disconnect then takes the dummy path.
            if (m_isDummy == false)
            {
                return base.Disconnect();
            }
            try
            {
                // call log
                m_wlog.LogAct("call Disconnect. [dummy]");

                // processing
                this.IsConnect = false;

                // return
                return true;
            }
            catch (System.Exception ex)
            {
                // error final process
                m_wlog.LogErr(ex);

                // rethorow
                throw;
            }
        }

        /// <summary>
        /// 接続を確認する
        /// </summary>
        /// <returns>成否</returns>
        public override bool CheckConnect()
        {
            // local init
            bool ret = true;

            // A dummy connection check always succeeds and sets IsConnect to true.
            if (m_isDummy == false)
            {
                return base.CheckConnect();
            }

            // call log
            m_wlog.LogAct("call CheckConnect. [dummy]");

            return IsConnect = ret;
        }

        /// <summary>
        /// 計測器の初期化
        /// </summary>
        /// <returns>成否</returns>
        public override bool Init()
        {
            // local init
            bool ret = true;

            if (m_isDummy == false)
            {
                return base.Init();
            }

            // call log
            m_wlog.LogAct("call Init [dummy]");

            return ret;
        }
        /// <summary>
        /// 計測条件を設定する
        /// </summary>
        /// <param name="measSettings">計測条件</param>
        /// <returns>成否</returns>
        public override bool SetParam(DataMeasCondition measSettings, object option = null)
        {
            if (m_isDummy == false)
            {
                return base.SetParam(measSettings, option);
            }
            try
            {
                // call log
                m_wlog.LogAct("call SetParam. [dummy]");

                // return
                return true;
            }
            catch (System.Exception ex)
            {
                // error final process
                m_wlog.LogErr(ex);

                // rethorow
                throw;
            }
        }

        /// <summary>
        /// 計測する
        /// </summary>
        /// <param name="data">計測データ</param>
        /// <returns>成否</returns>
        public override bool Measure(object data)
        {
            if (m_isDummy == false)
            {
                return base.Measure(data);
            }

            DataMeasPressMeter measData;

            m_wlog.LogAct("call Measure. [dummy]");

            // IF Check
            if (data == null)
            { throw new System.ArgumentNullException("Argument(data) null."); }

            // Process
            measData = (DataMeasPressMeter)data;
            // The cast above throws InvalidCastException for another type of data before the try
            // is entered.
            measData.Clear();

            try
            {
                // Next(0, 200) gives 0..199, so the value is 0.0..19.9 in steps of 0.1, e.g. 137
                // gives 13.7. ValueStr uses default double formatting.
                measData.Value = m_rand.Next(0, 200) / 10d;
                measData.ValueStr = measData.Value.ToString();
                // Reread from err.txt on every call. A non-default code is logged and placed in
                // Status, while the method still returns true.
                var err = m_devErr.GetErr("Value");
                if (err != default(E_MEAS_VAL_ERR_PM))
                {
                    m_wlog.LogErr($"Error occur. ({err})");
                }
                measData.Status = err;
                measData.TimeStamp = DateTime.Now;

                // return
                return true;
            }
            catch (System.Exception ex)
            {
                // error final process
                m_wlog.LogErr(ex);

                // rethorow
                throw;
            }
        }

        /// <summary>
        /// 校正実行
        /// </summary>
        /// <param name="data">校正データ</param>
        /// <returns>成否</returns>
        /// <remarks>ゼロ校正相当とする</remarks>
        public override bool Calibration(object data = null)
        {
            // A dummy calibration only logs and reports success, and no state changes.
            if (m_isDummy == false)
            {
                return base.Calibration(data);
            }

            // call log
            m_wlog.LogAct("call Calibration. [dummy]");

            // return
            return true;
        }

        /// <summary>
        /// 感圧校正値読込を実行する
        /// </summary>
        /// <param name="value">実数値</param>
        /// <param name="format">文字列値</param>
        /// <returns>成否</returns>
        public override bool ReadSensitiveCalibrationValue(out double value, out string format)
        {
            // On a dummy port the pair comes from m_calibValue and m_calibFormat: the last values
            // written on this instance, or 2.0 and "+4000" before any write.
            if (m_isDummy == false)
            {
                return base.ReadSensitiveCalibrationValue(out value, out format);
            }

            // call log
            m_wlog.LogAct("ReadSensitiveCalibrationValue " + Name + ". [dummy]");

            // retsult return
            value = m_calibValue;
            format = m_calibFormat;

            // return
            return true;
        }

        /// <summary>
        /// 感圧校正値書込を実行する
        /// </summary>
        /// <param name="value">実数値</param>
        /// <param name="format">文字列値</param>
        /// <returns>成否</returns>
        public override bool WriteSensitiveCalibrationValue(double value, string format)
        {
            // A dummy write only replaces the two fields, with no check of value or format and no
            // log entry. The pair is not kept beyond this instance.
            if (m_isDummy == false)
            {
                return base.WriteSensitiveCalibrationValue(value, format);
            }

            // set
            m_calibValue = value;
            m_calibFormat = format;

            // return
            return true;
        }

        /// <summary>
        /// 通信停止
        /// </summary>
        public override void StopExecuteCommand()
        {
            // For a dummy port nothing is stopped.
            if (m_isDummy == false)
            {
                base.StopExecuteCommand();
            }
            return;
        }
    }
}

/*
 * Stands in for the LCR inductance meter: each override forwards to CInductanceMeterBase when the
 * port is real and otherwise fakes the device. m_isDummy, set by IdentifyPort and Connect from
 * CComManager.IsDummyPort, picks the path for all other calls. A dummy Measure returns small
 * random impedance values plus fixed monitor values, with a Status read from err.txt under
 * .\DmyLcr. Calibration is simulated by elapsed time: Calibration records a start,
 * IsCalibrationFinished reports done after CALIB_TIME_MS, and CheckCalibration returns the success
 * flag that the finishing poll set.
 */
namespace PowdImpedMeasApp
{
    using DS.LogSpace;
    using System;
    using System.Diagnostics;

    /// <summary>
    /// インダクタンス計測ダミークラス
    /// </summary>
    class CInductanceMeterDM : CInductanceMeterBase
    {
        /// <summary>
        /// ダミー用固定文字列定義
        /// </summary>
        const string DUMMY_COM_NAME = "COM11";

        /// <summary>
        /// 校正開始後にラップする時間(ms)
        /// </summary>
        const int CALIB_TIME_MS = 10000;

        /// <summary>
        /// 校正成功時のフラグ
        /// </summary>
        bool m_isCalibSuccess = false;

        /// <summary>
        /// 校正待ち開始時の時間
        /// </summary>
        DateTime m_calibStartTime = DateTime.MinValue;

        /// <summary>
        /// エラーファイル格納位置
        /// </summary>
        const string ERR_FOLDER = @".\DmyLcr";

        /// <summary>
        /// エラーファイル受け取り用の処理クラス
        /// </summary>
        CCtrlDmyDev<E_MEAS_VAL_ERR_LCR> m_devErr;

        /// <summary>
        /// 乱数
        /// </summary>
        System.Random m_rand = new System.Random();

        /// <summary>
        /// ダミー使用フラグ
        /// </summary>
        bool m_isDummy = true;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="comLogger">通信ログクラスインスタンス</param>
        public CInductanceMeterDM(ILocalLog logger, string name, CCommLog commLogger=null) : base(logger, name, commLogger)
        {
            // IF check
            if (logger == null) { throw new System.ArgumentNullException("logger is NULL."); }
            // local init
            LOG_MOD_NAME = this.GetType().Name;
            // process
            try
            {
                // The log wrapper created here, named after the runtime type, is what every
                // override writes to.
                m_wlog = new CLocalLogWrapper(LOG_MOD_NAME, new E_LOG_ID[] { E_LOG_ID.APP });
                m_devErr = new CCtrlDmyDev<E_MEAS_VAL_ERR_LCR>(ERR_FOLDER);
            }
            catch (System.Exception ex)
            {
                // error final process
                logger.Err(LOG_MOD_NAME, ex);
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
            // initial set
            m_serialSettings.PortName = port;

            // dummy? or real?
            if (CComManager.IsDummyPort(port))
            {
                // ダミー
                m_isDummy = true;
            }
            else
            {
                // リアル
                m_isDummy = false;
                // PortName was stored above for every port, so Connect, which decides from it,
                // sees the last identified port on both paths. A dummy port of any name falls
                // through to the fixed device info below, with fixed model, serial and version
                // strings.
                return base.IdentifyPort(port);
            }

            // return info
            return new DataDevInfo { Port=port, DtlName="IM3533", SerialNo="ABCDEFG", Version="44444" };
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

            // Recomputed from the stored port name, so a real port here goes to base.Connect even
            // if an earlier call chose the dummy path.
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
                m_wlog.LogAct("call Connect.");

                // trace log
                m_wlog.LogTrc("  [port   ] " + m_serialSettings.PortName);
                m_wlog.LogTrc($"  [timeout] {m_serialSettings.Timeout}");

                // processing
                var type = GetLcrTypeInfo(DevInfo);
                // The previous OptionObject, cast to DataLcrType (null if it is another type), and
                // the newly obtained type are passed together before the new type replaces it on
                // the next line, so these three lines must keep this order.
                ConvertSetupByLcrType(DevInfo.OptionObject as DataLcrType, type);
                DevInfo.OptionObject = type;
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
            if (m_isDummy == false)
            {
                return base.Disconnect();
            }
            // The finally below belongs only to this dummy path. It passes the current option with
            // null and resets DevInfo even when logging throws. A real port returns from
            // base.Disconnect before reaching it.
            try
            {
                // call log
                m_wlog.LogAct("call Disconnect.");

                // process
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
            finally
            {
                // 確保しているオプションを設定
                ConvertSetupByLcrType(DevInfo.OptionObject as DataLcrType, null);
                // 初期化
                DevInfo.Initialize();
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

            // Dummy connection checks always succeed and also mark the device as connected.
            if (m_isDummy == false)
            {
                return base.CheckConnect();
            }

            // call log
            m_wlog.LogAct("call CheckConnect.");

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
            m_wlog.LogAct("call Init");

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
                m_wlog.LogAct("call SetParam.");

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
        /// 事前計測
        /// </summary>
        public override bool PreMeasure()
        {
            // A dummy port skips the pre-measurement and reports success.
            return m_isDummy ? true: base.PreMeasure();
        }

        /// <summary>
        /// 計測
        /// </summary>
        /// <param name="data">計測データ</param>
        /// <returns>成否</returns>
        public override bool Measure(object data)
        {
            if (m_isDummy == false)
            {
                return base.Measure(data);
            }

            DataMeasLCR lcrData;

            m_wlog.LogAct("call Measure.");

            // IF Check
            lcrData = data as DataMeasLCR;
            if (data == null)
            { throw new System.ArgumentNullException("Argument(data) null."); }

            // Process
            lcrData.ClearOut();

            try
            {
                // The reported frequency is the requested InValue.Frequency plus 0.0001, e.g. 1000
                // gives 1000.0001.
                lcrData.Values.Frequency = lcrData.InValue.Frequency + 0.0001;
                lcrData.Values.FrequencyStr = $"{lcrData.Values.Frequency}";
                // Next(0, 100) gives 0..99, so Z, Theta, Rs and X each fall in 0.000..0.099 in
                // steps of 0.001, e.g. 42 gives 0.042. The string fields use default double
                // formatting.
                lcrData.Values.Z = m_rand.Next(0, 100) / 1000d;
                lcrData.Values.ZStr = $"{lcrData.Values.Z}";
                lcrData.Values.Theta = m_rand.Next(0, 100) / 1000d;
                lcrData.Values.ThetaStr = $"{lcrData.Values.Theta}";
                lcrData.Values.Rs = m_rand.Next(0, 100) / 1000d;
                lcrData.Values.RsStr = $"{lcrData.Values.Rs}";
                lcrData.Values.X = m_rand.Next(0, 100) / 1000d;
                lcrData.Values.XStr = $"{lcrData.Values.X}";
                lcrData.TimeStamp = DateTime.Now;
                // err.txt under .\DmyLcr is reread on every call, and the default value means no
                // error. The method still returns true, with the code only in Status.
                var err = m_devErr.GetErr("Value");
                if (err != default(E_MEAS_VAL_ERR_LCR))
                {
                    m_wlog.LogErr($"Error occur. ({err})");
                }
                lcrData.Status = err;
                // The stored response text is taken after the values and their strings above are
                // filled in.
                lcrData.Values.OrgAsciiResponse = lcrData.Values.ToString();
                // The monitor voltage and current are fixed constants rather than random.
                lcrData.Moni.Vmoni = 0.003500061;
                lcrData.Moni.VmoniStr = $"{lcrData.Moni.Vmoni}";
                lcrData.Moni.Imoni = 0.01015322;
                lcrData.Moni.ImoniStr = $"{lcrData.Moni.Imoni}";
                lcrData.Moni.OrgAsciiResponse = lcrData.Moni.ToString();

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
        public override bool Calibration(object data = null)
        {
            // For a dummy port, calibration only stamps the start time and clears the cancel flag.
            // m_isCalibSuccess is left as it was, so a success from an earlier run still reads
            // true in CheckCalibration until CancelCalibration clears it.
            if (m_isDummy == false)
            {
                return base.Calibration(data);
            }

            // call log
            m_wlog.LogAct("call Calibration.");

            //校正開始時の時間を記録する
            m_calibStartTime = DateTime.Now;

            // CancelFlagをクリア
            IsCancelCalibration = false;

            // return
            return true;
        }

        /// <summary>
        /// 校正待ち(終了チェック)
        /// </summary>
        public override bool IsCalibrationFinished(out bool isErr)
        {
            if (m_isDummy == false)
            {
                return base.IsCalibrationFinished(out isErr);
            }

            // The dummy never reports a calibration error, only finished or not yet.
            isErr = false;

            // Compares the time elapsed since Calibration with CALIB_TIME_MS (10000 ms). For
            // example, a poll 9.5 s after the start returns false, while one at 10 s returns true
            // and sets the success flag.
            var diff = DateTime.Now - m_calibStartTime;
            if (CALIB_TIME_MS <= diff.TotalMilliseconds)
            {
                // 終了で成功
                this.m_isCalibSuccess = true;
                return true;
            }

            return false;

        }

        /// <summary>
        /// 校正キャンセル
        /// </summary>
        public override bool CancelCalibration(object data)
        {
            if (m_isDummy == false)
            {
                return base.CancelCalibration(data);
            }

            // キャンセルでは、失敗でクリア
            this.m_isCalibSuccess = false;
            // With the start at DateTime.MinValue, as also before any Calibration, the elapsed
            // time is huge, so a later poll reports finished and successful at once unless
            // Calibration runs again.
            m_calibStartTime = DateTime.MinValue;

            // CancelFlagをセット
            IsCancelCalibration = true;

            return true;
        }

        /// <summary>
        /// 校正結果チェック
        /// </summary>
        /// <param name="data">校正データ</param>
        /// <returns>成否</returns>
        public override bool CheckCalibration(object data, out int errCode)
        {
            if (m_isDummy == false)
            {
                return base.CheckCalibration(data, out errCode);
            }

            errCode = 0;
            // errCode is always 0 here. The result is true only after a poll has reported finished
            // and no CancelCalibration has run since.
            return m_isCalibSuccess;
        }

        /// <summary>
        /// 通信停止
        /// </summary>
        public override void StopExecuteCommand()
        {
            if (m_isDummy == false)
            {
                base.StopExecuteCommand();
            }
            return;
        }

        /// <summary>
        /// A dummy port returns a fixed set of settings with IsSuccess true. Each call builds a new
        /// object and logs the meter's Name.
        /// </summary>
        public override IDataDevReq RequestSettings()
        {
            if (m_isDummy == false)
            { return base.RequestSettings(); }

            // call log
            m_wlog.LogAct("call RequestSettings " + Name + ".");

            // process
            return new DataReqLcrSettings
            {
                Lev = "CV",
                LevCVolt = "1,234",
                RangAuto = "OFF",
                Range = "2",
                Speed = "FAST",
                CorrCabl = "4",
                CorrOpen = "OFF",
                CorrShort = "ON",
                IsSuccess = true
            };
        }

        /// <summary>
        /// On a dummy port the voltage is ignored and success is reported.
        /// </summary>
        public override bool SetVoltCV(double volt)
        {
            if (m_isDummy == false)
            { return base.SetVoltCV(volt); }
            else
            { return true; }
        }
    }
}

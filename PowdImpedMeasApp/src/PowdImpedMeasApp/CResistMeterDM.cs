/*
 * Resistance-meter driver that either simulates the instrument or defers to CResistMeter,
 * depending on whether CComManager.IsDummyPort accepts the serial port name. IdentifyPort and
 * Connect make that choice and record it in m_isDummy. Every other override checks the flag: it
 * calls the base class when the flag is false, and otherwise logs and returns fixed results. The
 * flag starts true, so calls made before either choosing method take the simulated path. Simulated
 * readings are random, with their status taken from a CCtrlDmyDev helper built over ERR_FOLDER.
 */
namespace PowdImpedMeasApp
{
    using DS.LogSpace;
    using System;

    /// <summary>
    /// 抵抗計データ計測ダミークラス
    /// </summary>
    class CResistMeterDM : CResistMeter
    {
        /// <summary>
        /// エラーファイル格納位置
        /// </summary>
        const string ERR_FOLDER = @".\DmyRm";

        /// <summary>
        /// エラーファイル受け取り用の処理クラス
        /// </summary>
        CCtrlDmyDev<E_MEAS_VAL_ERR_RM> m_devErr;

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
        public CResistMeterDM(ILocalLog logger, string name, CCommLog commLogger = null) : base(logger, name, commLogger)
        {
            // IF check
            if (logger == null) { throw new System.ArgumentNullException("logger is NULL."); }
            // local init
            string modName = this.GetType().Name;
            // process
            try
            {
                // Failures are reported through the logger argument, not m_wlog, since m_wlog is
                // being created in this same block.
                m_wlog = new CLocalLogWrapper(modName, new E_LOG_ID[] { E_LOG_ID.APP });
                m_devErr = new CCtrlDmyDev<E_MEAS_VAL_ERR_RM>(ERR_FOLDER);
            }
            catch (Exception ex)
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
                // For a real port the base class identifies the device; the port name was already
                // stored above, so a later Connect sees it either way.
                return base.IdentifyPort(port);
            }

            // return info
            return new DataDevInfo { Port = port, DtlName = "RM3548", SerialNo = "ABCDEFG", Version = "44444" };
        }

        /// <summary>
        /// 接続実施
        /// </summary>
        /// <returns>成否</returns>
        public override bool Connect()
        {
            // local init
            bool ret = true;

            // Re-derives the flag from the stored port name, so the flag follows any port change
            // made since IdentifyPort.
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
                var type = GetRmTypeInfo(DevInfo);
                // The previous OptionObject is handed to ConvertSetupByRmType before it is
                // overwritten with the new type info, so these two steps cannot swap.
                ConvertSetupByRmType(DevInfo.OptionObject as DataRmType, type);
                DevInfo.OptionObject = type;
                // The dummy connection always succeeds, since ret is never set to false.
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
                // The real path returns before the try, so the finally cleanup below runs only on
                // the dummy path.
                return base.Disconnect();
            }
            // On the dummy path the finally block runs on success and on exception alike: it
            // passes the stored type option with null, then resets DevInfo.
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
            finally
            {
                // 確保しているオプションを設定
                ConvertSetupByRmType(DevInfo.OptionObject as DataRmType, null);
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
            if (m_isDummy == false)
            {
                return base.CheckConnect();
            }

            // call log
            m_wlog.LogAct("call CheckConnect. [dummy]");

            // Reports whatever Connect or Disconnect last stored; no device is queried.
            return IsConnect;
        }

        /// <summary>
        /// 計測器の初期化
        /// </summary>
        /// <returns>成否</returns>
        public override bool Init()
        {
            if (m_isDummy == false)
            {
                return base.Init();
            }

            // call log
            m_wlog.LogAct("call Init [dummy]");

            return true;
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

            // call log
            m_wlog.LogAct("call SetParam. [dummy]");

            // On the dummy path, Init, SetParam and Calibration only log and report success, and
            // the conditions passed to SetParam are discarded.
            return true;
        }

        /// <summary>
        /// 事前計測
        /// </summary>
        public override bool PreMeasure()
        {
            // Same flag dispatch as the other overrides, written as one expression and without
            // logging.
            return m_isDummy ? true : base.PreMeasure();
        }

        /// <summary>
        /// 計測する
        /// </summary>
        /// <param name="data">計測データ</param>
        /// <returns>成否</returns>
        public override bool Measure(object data)
        {
            // The null check comes after this branch, so on a real port data goes to the base
            // class without being checked here.
            if (m_isDummy == false)
            {
                return base.Measure(data);
            }

            m_wlog.LogAct("call Measure. [dummy]");

            // IF Check
            if (data == null)
            { throw new System.ArgumentNullException("Argument(data) null."); }

            // Process
            var measData = (DataMeasResist)data;
            // The cast sits outside the try, so a data object of another type throws
            // InvalidCastException without being logged here.
            measData.Clear();

            try
            {
                // Next(1, 1000) returns 1 to 999, so Value lies between 0.001 and 0.999; for
                // example, 437 gives 0.437.
                measData.Value = m_rand.Next(1, 1000) / 1000d;
                measData.ValueStr = measData.Value.ToString();
                var err = m_devErr.GetErr("Value");
                // default(E_MEAS_VAL_ERR_RM) is NORMAL (0). Any other status is logged, but
                // Measure still returns true, and the status travels in measData.Status for the
                // caller to check.
                if (err != default(E_MEAS_VAL_ERR_RM))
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
        /// 校正実行（ゼロアジャスト）
        /// </summary>
        /// <param name="data">校正データ</param>
        /// <returns>成否</returns>
        public override bool Calibration(object data = null)
        {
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
        /// 型固有設定値取得リクエスト
        /// </summary>
        /// <returns>取得データオブジェクト</returns>
        public override IDataDevReq RequestSettings()
        {
            // The dummy settings are fixed strings with IsSuccess true, so callers see a
            // successful read regardless of earlier SetParam calls.
            if (m_isDummy == false)
            { return base.RequestSettings(); }

            // call log
            m_wlog.LogAct("call RequestSettings " + Name + ". [dummy]");

            // process
            return new DataReqRmSettings
            {
                RangAuto = "ON",
                Range = "3.000000E+0",
                Speed = "FAST",
                AdjStat = "ON",
                IsSuccess = true
            };
        }
    }
}

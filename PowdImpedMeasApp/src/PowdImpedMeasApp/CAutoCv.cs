/*
 * Runs an automatic voltage-reduction measurement loop on the LCR meter behind IAutoCV, and also
 * provides a variant that touches no device. CAutoCv takes the LCR device and a measurement
 * command from the measurement controller once. It reads its retry count, voltage decrement and
 * monitor threshold percentage from the measurement-level setup. Set must be called first: it
 * fixes frequency and start voltage and resets the attempt count. Each Check call then applies the
 * current voltage and measures once; it either returns true with the measured Rs, or lowers the
 * voltage for the next call. The loop ends when the voltage leaves the allowed range or the
 * attempt count reaches RepeatMax.
 */
using DS.LogSpace;
using System;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// IAutoCV implementation that does no device work: RepeatMax is 0, Set and CheckStop return
    /// true, and Check returns true with SUCCESS and every out value zero.
    /// </summary>
    internal class CAutoCVNon : IAutoCV
    {
        public int RepeatMax
        {
            get { return 0; }
        }

        public CAutoCVNon()
        {
        }

        public bool Set(double freq, double startVolt)
        {
            return true;
        }

        public bool Check(out E_AUTO_CV_ERR errDtl, out int remainCount, out double measRs, out double volt)
        {
            errDtl = E_AUTO_CV_ERR.SUCCESS;
            remainCount = 0;
            measRs = 0.0;
            volt = 0.0;

            return true;
        }

        public bool CheckStop()
        {
            return true;
        }
    }

    /// <summary>
    /// AUTO_CV機能クラス
    /// </summary>
    internal class CAutoCv : IAutoCV
    {
        /// <summary>AUTOCV処理で利用する回数</summary>
        public int RepeatMax
        {
            get { return this.m_repeatNum; }
        }
        /// <summary>
        /// The constructor replaces this default, and the decrement and threshold defaults below,
        /// with setup values before any method can run.
        /// </summary>
        private int m_repeatNum = 20;

        /// <summary>設定電圧低下量</summary>
        private double m_cvDecrement = 0.01;

        /// <summary>閾値</summary>
        private double m_moniVThresh = 80.0;

        /// <summary>ローカルログ</summary>
        private ILocalLog m_log;

        /// <summary>ローカルログ</summary>
        private CLocalLogWrapper m_wlog;

        /// <summary>対象測定器</summary>
        private CInductanceMeterBase m_devLcr;

        /// <summary>周波数</summary>
        private double m_frequency;

        /// <summary>印加電圧</summary>
        private double m_volt;

        /// <summary>処理実施回数</summary>
        private int m_execCnt;

        // 対象測定器のデフォルト初期電圧
        private double m_startVolt;

        /// <summary>測定指令</summary>
        private IDevCmd m_measCmd;

        /// <summary>印加電圧設定定義</summary>
        private IDevCmd m_setVCmd;

        /// <summary>測定指令パラメータ</summary>
        private CDevCmdMeas.CDevMeasCommandParam m_measParam;

        /// <summary>測定開始設定有効</summary>
        private bool m_isSetOn;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="logger">ローカルログ</param>
        /// <exception cref="ArgumentNullException">logger/measがnull</exception>
        /// <exception cref="NullReferenceException">測定器LCRが登録されていない</exception>
        public CAutoCv(ILocalLog logger, CCtrlMeas meas)
        {
            // Both arguments are checked before anything else, because the catch block below needs
            // the logger and every later step reads from meas.
            if (logger == null)
                throw new ArgumentNullException("logger is null.");
            if (meas == null)
                throw new ArgumentNullException("meas is null.");

            // The as-cast gives null both when no LCR device is registered and when the device is
            // not a CInductanceMeterBase; either case ends in the NullReferenceException below.
            CInductanceMeterBase devLcr = meas.GetDevice(E_DEVTYP_NO.DNO_LCR_MET) as CInductanceMeterBase;

            if (devLcr == null)
                throw new NullReferenceException("devLcr is null.");

            string name = this.GetType().Name;
            m_log = logger;

            // Any failure while creating the log wrapper or the commands, or while reading the
            // setup, is logged through the passed logger and rethrown, so the caller never
            // receives a partly built object.
            try
            {
                m_wlog = new CLocalLogWrapper(name);

                this.m_devLcr = devLcr;
                // This measurement command is created once and reused for every run; Set
                // re-initialises it each time with a fresh parameter object.
                this.m_measCmd = meas.CreateMeasCmd(E_DEVTYP_NO.DNO_LCR_MET, null);
                this.m_setVCmd = new CDevCmdSetCV(logger, devLcr, "Set Volt " + devLcr.Name);

                this.m_repeatNum = App.ManagerData.MeasSetup.MeasLevel.AutoCvRetryCount.Value;
                this.m_cvDecrement = App.ManagerData.MeasSetup.MeasLevel.AutoCvDecrementValueOfVoltage.Value;
                // The threshold is a percentage of the set voltage, compared in CheckMonitorVolt;
                // for example, 80 means the monitor must read at least 80% of the setting.
                this.m_moniVThresh = App.ManagerData.MeasSetup.MeasLevel.AutoCvJudgmentThreshold.Value;

            }
            catch (Exception e)
            {
                logger.Err(name, e);
                throw;
            }
        }

        /// <summary>
        /// AUTO_CVに登録されている動作の初期化処理
        /// </summary>
        /// <param name="freq">周波数</param>
        /// <param name="startVolt">開始電圧</param>
        public bool Set(double freq, double startVolt)
        {
            // The voltage range is checked before any field changes, so a rejected start voltage
            // leaves the previous run's values in place.
            try
            {
                // 印加電圧の範囲チェック
                if (!CDevCmdSetCV.CheckVoltRange(startVolt))
                {
                    m_wlog.LogErr(string.Format("Failed set volt because out of range volt.({0})", startVolt));
                    return false;
                }

                // パラメータ設定
                m_frequency = freq;
                // m_volt is the working level that Check lowers step by step; both fields start
                // from the same value.
                m_startVolt = m_volt = startVolt;
                // Resetting the counter gives a new run the full RepeatMax budget.
                m_execCnt = 0;

                // 測定の環境設定
                this.m_measParam = new CDevCmdMeas.CDevMeasCommandParam();
                // A new parameter object with an adapter for this LCR device is built for each Set
                // call before the command is initialised with it.
                m_measParam.Adapter = CDevAdapterCreator.Create(m_devLcr);

                if (!m_measCmd.Init(this.m_measParam))
                {
                    m_wlog.LogErr("Failed measure command Init() on AutoCV.");
                    return false;
                }

                m_measCmd.SetOption(m_frequency);
                // Check refuses to run with INTERNAL until this flag has been set.
                m_isSetOn = true;

                return true;
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                return false;
            }
        }

        /// <summary>
        /// AUTO_CVで登録されている動作の実行チェック
        /// </summary>
        /// <param name="errDtl">詳細エラー</param>
        /// <param name="remainCount">残り実行回数</param>
        /// <param name="measRs">測定Rs</param>
        /// <param name="volt">印加電圧[V]</param>
        /// <returns>測定成功/失敗</returns>
        public bool Check(out E_AUTO_CV_ERR errDtl, out int remainCount, out double measRs, out double volt)
        {
            try
            {
                // The out values get defaults here so that every return path has them assigned;
                // each exit below overwrites remainCount.
                errDtl = E_AUTO_CV_ERR.SUCCESS;
                remainCount = m_execCnt;
                volt = m_volt;
                measRs = 0.0;

                // 設定済みか
                if (!m_isSetOn)
                {
                    errDtl = E_AUTO_CV_ERR.INTERNAL;
                    remainCount = 0;
                    m_wlog.LogErr("Not set frequency and voltage on AutoCV.");
                    return false;// Errorで戻す
                }

                // 印加電圧が範囲外となったら終了
                if (!CDevCmdSetCV.CheckVoltRange(m_volt))
                {
                    // The voltage can leave the range only through repeated decrements in this
                    // method, so this case is reported as REACH_MIN.
                    errDtl = E_AUTO_CV_ERR.REACH_MIN;
                    remainCount = 0;
                    m_wlog.LogErr(string.Format("Terminate AutoCV due to volt over range. (volt:{0})", m_volt));
                    return false;
                }

                // 指定回数分処理したら戻す
                if (this.m_repeatNum <= m_execCnt)
                {
                    // With RepeatMax 20, this branch is reached on the call made after 20 attempts
                    // that produced a measurement result.
                    errDtl = E_AUTO_CV_ERR.REACH_UPPER_LIMIT;
                    remainCount = 0;
                    m_wlog.LogWrn("Reached upper limit exec count on AutoCV.");
                    return false;
                }

                // 設定処理できるか
                if (!m_setVCmd.CanExecute())
                {
                    errDtl = E_AUTO_CV_ERR.NOT_CONNECT;
                    remainCount = 0;
                    m_wlog.LogErr("Can't set volt on AutoCV.");
                    return false;// Errorで戻す
                }

                // The current, possibly lowered, voltage is sent to the device before each
                // measurement, so every attempt measures at the new level.
                m_setVCmd.SetOption(m_volt);

                // 設定処理失敗したら戻す
                if (!m_setVCmd.Execute())
                {
                    errDtl = E_AUTO_CV_ERR.FAILED_SET_VOLT;
                    remainCount = 0;
                    m_wlog.LogErr(string.Format("Failed execute set volt on AutoCV.({0})", m_volt));
                    return false;
                }

                // 測定処理できるか
                if (!m_measCmd.CanExecute())
                {
                    errDtl = E_AUTO_CV_ERR.NOT_CONNECT;
                    remainCount = 0;
                    m_wlog.LogErr("Can't measure on AutoCV.");
                    return false;// Errorで戻す
                }

                // 測定処理失敗したら戻す
                if (!m_measCmd.Execute())
                {
                    errDtl = E_AUTO_CV_ERR.FAILED_MEAS;
                    remainCount = 0;
                    m_wlog.LogErr("Failed execute measure on AutoCV.");
                    return false;
                }
                //測定値取得
                CDevCmdBase.DataOutput devOut = m_measCmd.Output() as CDevCmdBase.DataOutput;

                // A null here means the command output was not a DataOutput.
                if (devOut == null)
                {
                    errDtl = E_AUTO_CV_ERR.FAILED_GET_MEAS;
                    remainCount = 0;
                    m_wlog.LogErr("Not get measure result on AutoCV.");
                    return false;
                }

                //実施回数を記録しておく
                m_execCnt++;
                // Only attempts that produced a measurement result count; with RepeatMax 20, the
                // first such attempt gives m_execCnt 1 and remainCount 19.
                remainCount = m_repeatNum - m_execCnt;

                //実電圧値が設定値と一定以上の差があった場合
                if (!CheckMonitorVolt(devOut.MeasData.LcrData.Moni.Vmoni, m_volt))
                {
                    //印加電圧を設定電圧低下量分減らす
                    m_wlog.LogTrc(string.Format("Monitor voltage is abnormal on AutoCV.(set:{0}V, mon:{1}V)", m_volt, devOut.MeasData.LcrData.Moni.Vmoni));
                    // Rounding to two decimals keeps steps exact: 1.00 V with a 0.01 decrement
                    // becomes 0.99 V. errDtl stays SUCCESS, which separates this retry case from
                    // the stop cases above, where it is set to an error code.
                    m_volt = Math.Round(m_volt - m_cvDecrement, 2);
                    return false;
                }

                //測定成功
                measRs = devOut.MeasData.LcrData.Values.Rs;
                // measRs is filled only here, when the monitor voltage passed the threshold check.
                return true;
            }
            catch (Exception e)
            {
                errDtl = E_AUTO_CV_ERR.INTERNAL;
                m_wlog.LogErr(e);
                // Exceptions are logged and propagated instead of being turned into a false
                // return.
                throw;
            }
        }

        /// <summary>
        /// 動作中の測定終了要求チェック
        /// </summary>
        /// <returns>測定指令の停止要求チェック結果/取得不可時false</returns>
        public bool CheckStop()
        {
            // Returns false when there is no command, and also on any exception, including the
            // null dereference that occurs when Output is not a DataOutput.
            try
            {
                if (this.m_measCmd == null)
                {
                    return false;
                }

                return (this.m_measCmd.Output() as CDevCmdBase.DataOutput).CheckStop();
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                return false;
            }
        }

        /// <summary>
        /// モニター電圧のチェック
        /// </summary>
        ///<param name="monitorV"> モニター電圧</param>
        ///<param name="settingCV">設定電圧</param>
        ///<returns>判定結果</returns>
        private bool CheckMonitorVolt(double monitorV, double settingCV)
        {
            //閾値 => 設定値に対してここまで実電圧がある場合はＯＫ 判定する閾値のこと。
            if (settingCV * m_moniVThresh / 100 <= monitorV)
            {
                // Example: with a setting of 1.0 V and a threshold of 80, a monitor reading of 0.8
                // V or more passes and 0.79 V fails.
                return true;
            }
            return false;
        }


    }
}

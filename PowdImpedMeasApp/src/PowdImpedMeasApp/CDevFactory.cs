/*
 * Builds the device objects for the four device types and decides, once per factory, whether they
 * get a communication dump logger. The constructor reads App.AppIni and the debug setting to fix
 * EnableCommLog. CreateDevice switches on the device number and calls one private builder. Each
 * builder looks up the device name, creates a CCommLog under the local log's directory and drops
 * it when dumping is off. It then returns either the dummy or the real class, chosen by that
 * device's debug flag in the ini. Any exception while building is logged and turned into a null
 * result.
 */
using DS.Tools;
using System;

namespace PowdImpedMeasApp
{
    internal class CDevFactory
    {
        #region -- 変数定義 --
        /// <summary>
        /// Set to the runtime class name in the constructor and used as the module name for the log
        /// wrapper.
        /// </summary>
        private readonly string LOG_MOD_NAME = "";
        private DS.LogSpace.ILocalLog m_log;
        private CAppIni m_appIni;
        private CLocalLogWrapper m_wlog;
        #endregion

        #region -- プロパティ定義 --
        /// <summary>
        /// The initializer's true survives only if the constructor throws before it reaches the
        /// flag test; otherwise the constructor overwrites it. Because the setter is public, a
        /// caller's change affects only devices created after it.
        /// </summary>
        public bool EnableCommLog { get; set; } = true;
        #endregion

        #region -- メソッド定義 --

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="logger">ローカルログ</param>
        public CDevFactory(DS.LogSpace.ILocalLog logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("Argument logger is null.");
            }

            LOG_MOD_NAME = this.GetType().Name;
            m_log = logger;
            m_appIni = App.AppIni;
            try
            {
                m_wlog = new CLocalLogWrapper(LOG_MOD_NAME, new E_LOG_ID[] { E_LOG_ID.APP });

                //通信ダンプの出力フラグを設定
                if (m_appIni.EnableCommLog == true && App.ManagerData.Other.Debug.DebugFunction == E_DEBUG_FUNCTION.NONE)
                {
                    // Dumping needs both the ini switch on and no debug function selected. Any
                    // other debug function turns dumping off even when the ini enables it.
                    EnableCommLog = true;
                }
                else
                {
                    EnableCommLog = false;
                }


            }
            catch (Exception exception)
            {
                m_wlog.LogErr(exception);
            }
        }

        /// <summary>
        /// 機器を生成する
        /// </summary>
        /// <param name="devNo">機器番号</param>
        /// <returns>接続プロトコルのインスタンス</returns>
        public IDevBase CreateDevice(E_DEVTYP_NO devNo)
        {
            // Null is returned both for a device number with no case and for any exception thrown
            // while building. Callers must check for null; exceptions do not reach them.
            IDevBase dev = null;

            try
            {
                switch (devNo)
                {
                    // 変位計
                    case E_DEVTYP_NO.DNO_DISP_MET:
                        dev = CreateDispMeter();
                        break;

                    // 圧力計
                    case E_DEVTYP_NO.DNO_PRESS_MET:
                        dev = CreatePressMeter();
                        break;

                    // インダクタンス計
                    case E_DEVTYP_NO.DNO_LCR_MET:
                        dev = CreateLcrMeter();
                        break;

                    // 抵抗値計
                    case E_DEVTYP_NO.DNO_RES_MET:
                        dev = CreateResistMeter();
                        break;

                    // A device number outside the four listed cases produces no device and is not
                    // logged.
                    default:
                        dev = null;
                        break;
                }

            }
            catch (Exception exception)
            {
                m_wlog.LogErr(exception);
                dev = null;
            }

            return dev;
        }

        /// <summary>
        /// 変位計を生成する
        /// </summary>
        /// <returns>変位計のインスタンス</returns>
        private CDisplacementMeter CreateDispMeter()
        {
            string deviceName = CGDefine.DevNoToNameTbl[E_DEVTYP_NO.DNO_DISP_MET];
            // The CCommLog is built even when dumping is disabled and is then dropped, so its
            // constructor runs on every call.
            var comlog = new CCommLog(m_log.LogDirPath, deviceName);
            if (EnableCommLog == false)
                comlog = null;

            // The debug flag picks the dummy class. Both classes receive the same logger, name and
            // dump logger. Since the return type is CDisplacementMeter, the dummy must be usable
            // as one.
            if (m_appIni.Debug_UseDummyDeviceDM)
            {
                return new CDisplacementMeterDM(m_log, deviceName, comlog);
            }
            else
            {
                return new CDisplacementMeter(m_log, deviceName, comlog);
            }
        }

        /// <summary>
        /// キーエンス圧力計を生成する
        /// </summary>
        /// <returns>キーエンス圧力計のインスタンス</returns>
        private CPressureMeter CreatePressMeter()
        {
            string deviceName = CGDefine.DevNoToNameTbl[E_DEVTYP_NO.DNO_PRESS_MET];
            var comlog = new CCommLog(m_log.LogDirPath, deviceName);
            if (EnableCommLog == false)
                comlog = null;

            // Each device type has its own dummy switch in the ini, so real and dummy devices can
            // be mixed in one run.
            if (m_appIni.Debug_UseDummyDevicePM)
            {
                return new CPressureMeterDM(m_log, deviceName, comlog);
            }
            else
            {
                return new CPressureMeter(m_log, deviceName, comlog);
            }
        }

        /// <summary>
        /// HIOKIインダクタンス計を生成する
        /// </summary>
        /// <returns>HIOKIインダクタンス計のインスタンス</returns>
        private CInductanceMeterBase CreateLcrMeter()
        {
            string deviceName = CGDefine.DevNoToNameTbl[E_DEVTYP_NO.DNO_LCR_MET];
            var comlog = new CCommLog(m_log.LogDirPath, deviceName);
            if (EnableCommLog == false)
                comlog = null;

            if (m_appIni.Debug_UseDummyDeviceLCR)
            {
                return new CInductanceMeterDM(m_log, deviceName, comlog);
            }
            else
            {
                // Unlike the other builders, the real LCR device is CInductanceMeterBase itself.
                // That is the same type CDevAdapterCreator tests for.
                return new CInductanceMeterBase(m_log, deviceName, comlog);
            }
        }

        /// <summary>
        /// HIOKI抵抗値計を生成する
        /// </summary>
        /// <returns>HIOKI抵抗値計のインスタンス</returns>
        private CResistMeter CreateResistMeter()
        {
            string deviceName = CGDefine.DevNoToNameTbl[E_DEVTYP_NO.DNO_RES_MET];
            var comlog = new CCommLog(m_log.LogDirPath, deviceName);
            if (EnableCommLog == false)
                comlog = null;

            // The resistance meter's dummy choice depends only on its own RM switch.
            if (m_appIni.Debug_UseDummyDeviceRM)
            {
                return new CResistMeterDM(m_log, deviceName, comlog);
            }
            else
            {
                return new CResistMeter(m_log, deviceName, comlog);
            }
        }

        #endregion
    }

}

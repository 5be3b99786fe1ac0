/*
 * Sets the measuring voltage of an LCR meter within an inclusive 0.01 V to 1.0 V range. SetOption
 * validates and stores a new voltage, and Execute sends the stored value to the device under a
 * lock on the device object. The voltage stays at 1.0 V until a valid option is applied. Unlike
 * CDevCmdSet and CDevCmdReq, Execute catches every exception, logs it and returns false, and it
 * never calls a PostProc callback.
 */
using System;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// LCRの測定電圧を設定するデバイスコマンドを扱うクラスです。
    /// </summary>
    internal class CDevCmdSetCV : CDevCmdBase
    {
        /// <summary>
        /// 設定値の範囲の最小値（V）
        /// </summary>
        public const double VOLT_MIN = 0.01;
        /// <summary>
        /// 設定値の範囲の最大値（V）
        /// </summary>
        public const double VOLT_MAX = 1.0;

        /// <summary>
        /// 与えられた値は範囲内か判定する。
        /// </summary>
        /// <param name="volt">判定する値</param>
        /// <returns>true:範囲内、　false:範囲外</returns>
        public static bool CheckVoltRange(double volt)
        {
            // Both limits are inclusive: 0.01 and 1.0 pass, while 0.009 or 1.01 return false.
            if (volt < CDevCmdSetCV.VOLT_MIN || CDevCmdSetCV.VOLT_MAX < volt)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 電圧
        /// </summary>
        private double m_volt = CDevCmdSetCV.VOLT_MAX;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="logger">ロガー</param>
        /// <param name="name">コマンド名</param>
        public CDevCmdSetCV(DS.LogSpace.ILocalLog logger, IDevBase dev, string name)
            : base(logger, dev)
        {
            m_commandName = name;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="inData">必要とする情報が異なる場合のデータ</param>
        /// <param name="info">デバイスコマンド情報</param>
        /// <returns>成功／失敗</returns>
        override public bool Init(object inData = null, CDevCommandInfo info = null)
        {
            // No input data is used here; only the command info is stored, and the voltage comes
            // from SetOption.
            m_commandInfo = info;
            return true;
        }

        /// <summary>
        /// コマンドを実行します。
        /// </summary>
        /// <returns>実行結果</returns>
        override public bool Execute()
        {
            try
            {
                // The command only works on CInductanceMeterBase devices. Any other device, or a
                // null device, is logged and reported as an internal error.
                CInductanceMeterBase targetDev = m_dev as CInductanceMeterBase;
                if (targetDev == null)
                {
                    m_wlog.LogErr("Not set LCR meter device in command.(" + this.GetName() + ")");
                    this.SetErr(E_DEV_CMD_ERR.ERR_INTERNAL);
                    return false;
                }
                lock (m_dev)
                {
                    // On failure the device's LastErrCode is only written to the log. No command
                    // error code is set on this path.
                    if (!targetDev.SetVoltCV(m_volt))
                    {
                        m_wlog.LogErr(String.Format("Failed set volt.({0}" + ", " + "dtl:{1})", m_volt, targetDev.LastErrCode));
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                return false;
            }
        }

        /// <summary>
        /// 設定オプションを適用します。
        /// </summary>
        /// <param name="option">設定オプション</param>
        override public void SetOption(object option)
        {
            try
            {
                // Unboxing needs a boxed double. A boxed int or any other type throws
                // InvalidCastException, and null throws NullReferenceException; both are logged
                // and rethrown.
                double volt = (double)option;
                // An out-of-range value is logged and ignored, so the previous voltage stays. For
                // example, 1.5 after construction leaves m_volt at 1.0.
                if (false == CheckVoltRange(volt))
                {
                    m_wlog.LogErr(string.Format("Out of range volt.({0})", volt));
                    return;
                }
                m_volt = volt;
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                throw;
            }
        }
    }
}
